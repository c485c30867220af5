/*
 * Exposes the SC10 device commands as synchronous methods that either return a value or throw
 * DeviceException. Each public method wraps one SC10CommandProvider call in a lambda and passes it
 * to invoke. invoke queues the call on SerialQueue, signals _autoResetEve and blocks until the
 * queued object yields a result. Only a result of 0 counts as success. invoke also returns -1
 * without queuing when the device is disconnected or the handle is negative, so those cases throw
 * as well. Getters pass captured locals or buffers that the queued call fills before invoke
 * returns, and read them afterward.
 */
using System;
using System.Text;

using Thorlabs.WPF.SharedLibrary.Common;
using Thorlabs.WPF.SharedLibrary.DataServices;

namespace Thorlabs.WPF.SC10.Extension
{
    public class SC10DataService : DataService
    {
        #region Constants
        /// <summary>
        /// Size of the byte buffers passed to the ID and status calls. Decoding reads only the
        /// first 255 bytes, so the final byte is never part of the text.
        /// </summary>
        private const int MAX_BUFFER = 256;
        #endregion

        /// <summary>
        /// Hands the command provider to DataService. _deviceHandle, IsConnected, SerialQueue and
        /// _autoResetEve are used below but not declared in this class, so they come from that
        /// base.
        /// </summary>
        public SC10DataService(IGenericDeviceCommandProvider iGenericDeviceCommandProvider) : base(iGenericDeviceCommandProvider) { }

        #region Methods
        public string GetId()
        {
            /*Get the Product ID*/
            byte[] buffer = new byte[MAX_BUFFER];

            // The lambda captures buffer, and the native call fills it in place. Because invoke
            // blocks until the call finishes, the bytes are ready on the next line. The first 255
            // bytes are decoded as UTF-8, and NUL and carriage-return characters are trimmed from
            // both ends, which drops the zero tail; NULs between characters are kept.
            var res = this.invoke(() =>
            {
                return SC10CommandProvider.GetId(_deviceHandle, buffer);
            });
            if (res != 0)
                throw new DeviceException("GetDeviceId Failed");
            else
                return Encoding.UTF8.GetString(buffer, 0, 255).Trim('\0', '\r');
        }       

        public int GetBaudRate()
        {
            int value = 0;

            // value is captured by the lambda and passed by ref, so the native call writes into
            // the same variable that is returned after invoke. On failure the method throws
            // instead of returning the initial 0.
            var res = this.invoke(() =>
            {
                return SC10CommandProvider.GetBaudRate(_deviceHandle, ref value);
            });
            if (res != 0)
                throw new DeviceException("GetBaudRate Failed");
            else
                return value;
        }

        public int GetMode()
        {
            int value = 0;

            var res = this.invoke(() =>
            {
                return SC10CommandProvider.GetMode(_deviceHandle, ref value);
            });
            if (res != 0)
                throw new DeviceException("GetMode Failed");
            else
                return value;
        }

        public bool GetEnableState()
        {
            int value = 0;

            var res = this.invoke(() =>
            {
                return SC10CommandProvider.GetEnableState(_deviceHandle, ref value);
            });
            if (res != 0)
                throw new DeviceException("GetEnableState Failed");
            else
            {
                // Only 1 maps to true; 0 and any other code map to false.
                if (value == 1)
                    return true;
                else
                    return false;
            }
        }

        public bool GetClosedState()
        {
            int value = 0;

            var res = this.invoke(() =>
            {
                return SC10CommandProvider.GetClosedState(_deviceHandle, ref value);
            });
            if (res != 0)
                throw new DeviceException("GetClosedState Failed");
            else
            {
                // Same mapping as GetEnableState: only 1 reports closed.
                if (value == 1)
                    return true;
                else
                    return false;
            }
        }

        public bool GetInterlockTripped()
        {
            int value = 0;

            var res = this.invoke(() =>
            {
                return SC10CommandProvider.GetInterlockTripped(_deviceHandle, ref value);
            });
            if (res != 0)
                throw new DeviceException("GetInterlockTripped Failed");
            else
            {
                // Same mapping: only 1 reports a tripped interlock, and every other code reports
                // none.
                if (value == 1)
                    return true;
                else
                    return false;
            }
        }

        public int GetTriggerMode()
        {
            int value = 0;

            var res = this.invoke(() =>
            {
                return SC10CommandProvider.GetTriggerMode(_deviceHandle, ref value);
            });
            if (res != 0)
                throw new DeviceException("GetTriggerMode Failed");
            else
                return value;
        }

        public int GetExTriggerMode()
        {
            int value = 0;

            var res = this.invoke(() =>
            {
                // Calls the provider's GetExternalTriggerMode. The raw integer is returned
                // unchanged, with no conversion to ExTriggerModeEnum here.
                return SC10CommandProvider.GetExternalTriggerMode(_deviceHandle, ref value);
            });
            if (res != 0)
                throw new DeviceException("GetExTriggerMode Failed");
            else
                return value;
        }

        public int GetRepeatCount()
        {
            int value = 0;

            var res = this.invoke(() =>
            {
                return SC10CommandProvider.GetRepeatCount(_deviceHandle, ref value);
            });
            if (res != 0)
                throw new DeviceException("GetRepeatCount Failed");
            else
                return value;
        }

        public int GetOpenTime()
        {
            int value = 0;

            var res = this.invoke(() =>
            {
                return SC10CommandProvider.GetOpenTime(_deviceHandle, ref value);
            });
            if (res != 0)
                throw new DeviceException("GetOpenTime Failed");
            else
                return value;
        }

        public int GetCloseTime()
        {
            int value = 0;

            var res = this.invoke(() =>
            {
                return SC10CommandProvider.GetCloseTime(_deviceHandle, ref value);
            });
            if (res != 0)
                throw new DeviceException("GetCloseTime Failed");
            else
                return value;
        }

        /// <summary>
        /// Sends the toggle without reading the current state first. It returns true on success and
        /// throws otherwise, never returning false. Read GetEnableState afterward to learn the
        /// resulting state.
        /// </summary>
        public bool ToggleEnable()
        {
            var res = this.invoke(() =>
            {
                return SC10CommandProvider.ToggleEnable(_deviceHandle);
            });
            if (res != 0)
                throw new DeviceException("ToggleEnable Failed");
            else
                return true;
        }

        public bool GetAlarmStatus()
        {
            byte[] buffer = new byte[MAX_BUFFER];

            var res = this.invoke(() =>
            {
                return SC10CommandProvider.GetStat(_deviceHandle, buffer);
            });
            if (res != 0)
                throw new DeviceException("GetStat Failed");
            else
            {
                // The trimmed reply is split at carriage returns, and index 1 is the second
                // segment.
                var array = Encoding.UTF8.GetString(buffer, 0, 255).Trim('\0', '\r').Split('\r');
                // A second segment shorter than five characters is treated as no alarm.
                if (array[1].Length < 5)
                    return false;
                // The single character at position 2 of the segment is parsed as the state code.
                // For example, the segment "ab3cd" yields 3.
                var state_repr = Convert.ToInt32(array[1].Substring(2, 1));
                // Codes 2, 3 and 6 report an alarm; every other code, including 0, reports none.
                if (state_repr == 2 || state_repr == 3 || state_repr == 6)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Setters pass value straight to the device with no range check here. They return true on
        /// success and throw on any nonzero code, so they never return false.
        /// </summary>
        public bool SetBaudRate(int value)
        {
            var res = this.invoke(() =>
            {
                return SC10CommandProvider.SetBaudRate(_deviceHandle, value);
            });
            if (res != 0)
                throw new DeviceException("SetBaudRate Failed");
            else
                return true;
        }

        public bool SetMode(int value)
        {
            var res = this.invoke(() =>
            {
                return SC10CommandProvider.SetMode(_deviceHandle, value);
            });
            if (res != 0)
                throw new DeviceException("SetMode Failed");
            else
                return true;
        }

        public bool SetRepeatCount(int value)
        {
            var res = this.invoke(() => 
            {
                return SC10CommandProvider.SetRepeatCount(_deviceHandle, value);
            });
            if (res != 0)
                throw new DeviceException("SetRepeatCount Failed");
            else
                return true;
        }

        public bool SetTriggerMode(int value)
        {
            var res = this.invoke(() =>
            {
                return SC10CommandProvider.SetTriggerMode(_deviceHandle, value);
            });
            if (res != 0)
                throw new DeviceException("SetTriggerMode Failed");
            else
                return true;
        }


        public bool SetExTriggerMode(int value)
        {
            var res = this.invoke(() =>
            {
                return SC10CommandProvider.SetExternalTriggerMode(_deviceHandle, value);
            });
            if (res != 0)
                throw new DeviceException("SetExTriggerMode Failed");
            else
                return true;
        }

        public bool SetOpenTime(int value)
        {
            var res = this.invoke(() =>
            {
                return SC10CommandProvider.SetOpenTime(_deviceHandle, value);
            });
            if (res != 0)
                throw new DeviceException("SetOpenTime Failed");
            else
                return true;
        }

        public bool SetCloseTime(int value)
        {
            var res = this.invoke(() =>
            {
                return SC10CommandProvider.SetCloseTime(_deviceHandle, value);
            });
            if (res != 0)
                throw new DeviceException("SetCloseTime Failed");
            else
                return true;
        }

        /// <summary>
        /// SaveSettings, StoreConfiguration and LoadConfiguration send only the handle and follow
        /// the same true-or-throw rule as the setters.
        /// </summary>
        public bool SaveSettings()
        {
            var res = this.invoke(() =>
            {
                return SC10CommandProvider.SaveSettings(_deviceHandle);
            });
            if (res != 0)
                throw new DeviceException("SaveSettings Failed");
            else
                return true;
        }

        public bool StoreConfiguration()
        {
            var res = this.invoke(() =>
            {
                return SC10CommandProvider.StoreConfiguration(_deviceHandle);
            });
            if (res != 0)
                throw new DeviceException("StoreConfiguration Failed");
            else
                return true;
        }

        public bool LoadConfiguration()
        {
            var res = this.invoke(() =>
            {
                return SC10CommandProvider.LoadConfiguration(_deviceHandle);
            });
            if (res != 0)
                throw new DeviceException("LoadConfiguration Failed");
            else
                return true;
        }

        #endregion

        #region Invoke
        /// <summary>
        /// Builds the work item first, then returns -1 without queuing when disconnected or the
        /// handle is negative, which every caller treats as failure. The object from WaitResult is
        /// unboxed to int, so func must produce a boxed int or the cast throws.
        /// </summary>
        private int invoke(Func<object> func)
        {
            var da = new ExecutionObject(func);
            if (!IsConnected || _deviceHandle < 0)
                return -1;

            // Enqueuing comes before Set, so the item is already in SerialQueue when the event
            // wakes whatever drains it.
            SerialQueue.Enqueue(da);
            _autoResetEve.Set();
            return (int)da.WaitResult();
        }

        /// <summary>
        /// Queues the call like invoke but returns at once without reading the result. When
        /// disconnected or the handle is negative, the call is dropped with no error.
        /// </summary>
        private void invokeAsync(Func<object> func)
        {
            var da = new ExecutionObject(func);
            if (!IsConnected || _deviceHandle < 0)
                return ;

            SerialQueue.Enqueue(da);
            _autoResetEve.Set();
        }
        #endregion
    }
}
