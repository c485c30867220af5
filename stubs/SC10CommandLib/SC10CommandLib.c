/*
 * Stand-in for Thorlabs' SC10CommandLib_win32.dll, the driver of the SC10 shutter controller on a serial port,
 * and for the device itself: it simulates two SC10 units, on COM3 and COM4, each with its own state.
 * Built with gcc into libSC10CommandLib_win32.so, which Mono finds for SC10CommandLib_win32.dll.
 * Every call returns 0 on success; a handle that is not open fails.
 */
#include <stdio.h>
#include <string.h>

typedef struct
{
    const char *port;
    int open;
    int baud_rate;
    int mode;
    int open_time;
    int close_time;
    int repeat_count;
    int trigger_mode;
    int external_trigger_mode;
    int enabled;
    int interlock;
} sc10_unit;

static sc10_unit units[] = {
    { "COM3", 0, 0, 1, 100, 100, 1, 0, 0, 0, 0 },
    { "COM4", 0, 0, 1, 100, 100, 1, 0, 0, 0, 0 },
};

#define UNIT_COUNT ((int)(sizeof(units) / sizeof(units[0])))

static sc10_unit *unit_of(int hdl)
{
    return hdl >= 0 && hdl < UNIT_COUNT && units[hdl].open ? &units[hdl] : NULL;
}

int List(char *b, int size)
{
    int used = 0;
    for (int i = 0; i < UNIT_COUNT; i++)
    {
        used += snprintf(b + used, size - used, "%s%s,SC10 Shutter Controller'USB Serial Port (%s)'",
                         i ? "," : "", units[i].port, units[i].port);
        if (used >= size)
        {
            return -1;
        }
    }
    return 0;
}

int Open(const char *serialNo, int nBaud, int timeout)
{
    (void)timeout;
    for (int i = 0; serialNo && i < UNIT_COUNT; i++)
    {
        if (strcmp(units[i].port, serialNo) == 0 && !units[i].open)
        {
            units[i].open = 1;
            units[i].baud_rate = nBaud;
            return i;
        }
    }
    return -1;
}

int Close(int hdl)
{
    sc10_unit *unit = unit_of(hdl);
    if (!unit)
    {
        return -1;
    }
    unit->open = 0;
    return 0;
}

int GetId(int hdl, char *d)
{
    if (!unit_of(hdl))
    {
        return -1;
    }
    strcpy(d, "id?\rTHORLABS SC10 VERSION 1.0.7\r> ");
    return 0;
}

/* The status line is "0x" followed by the state digit (1: enabled, 2: interlock tripped) and two zeros. */
int GetStat(int hdl, char *d)
{
    sc10_unit *unit = unit_of(hdl);
    if (!unit)
    {
        return -1;
    }
    sprintf(d, "stat?\r0x%d00\r> ", unit->enabled | unit->interlock << 1);
    return 0;
}

int ToggleEnable(int hdl)
{
    sc10_unit *unit = unit_of(hdl);
    if (!unit)
    {
        return -1;
    }
    unit->enabled = !unit->enabled;
    return 0;
}

#define GETTER(name, expression)                 \
    int name(int hdl, int *value)                \
    {                                            \
        sc10_unit *unit = unit_of(hdl);          \
        if (!unit)                               \
        {                                        \
            return -1;                           \
        }                                        \
        *value = (expression);                   \
        return 0;                                \
    }

#define SETTER(name, field)                      \
    int name(int hdl, int value)                 \
    {                                            \
        sc10_unit *unit = unit_of(hdl);          \
        if (!unit)                               \
        {                                        \
            return -1;                           \
        }                                        \
        unit->field = value;                     \
        return 0;                                \
    }

GETTER(GetBaudRate, unit->baud_rate)
GETTER(GetEnableState, unit->enabled)
GETTER(GetClosedState, !unit->enabled)
GETTER(GetInterlockTripped, unit->interlock)
GETTER(GetMode, unit->mode)
SETTER(SetMode, mode)
GETTER(GetOpenTime, unit->open_time)
SETTER(SetOpenTime, open_time)
GETTER(GetCloseTime, unit->close_time)
SETTER(SetCloseTime, close_time)
GETTER(GetTriggerMode, unit->trigger_mode)
SETTER(SetTriggerMode, trigger_mode)
GETTER(GetExternalTriggerMode, unit->external_trigger_mode)
SETTER(SetExternalTriggerMode, external_trigger_mode)
GETTER(GetRepeatCount, unit->repeat_count)
SETTER(SetRepeatCount, repeat_count)
