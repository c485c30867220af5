/*
 * Exposes the native command library to managed code in two layers: SC10CommandProvider declares
 * static P/Invoke entry points into the DLL named by LibraryPath, and GenericDeviceCommandProvider
 * is a process-wide singleton implementing IGenericDeviceCommandProvider that forwards each
 * interface call unchanged to the matching static entry point. Callers get an int handle from
 * Open, pass it to Read, Write, Set, Get, Timeout and Purge, and release it with Close. The handle
 * is produced by the native side and is never inspected in this code.
 */
using System;
using System.Runtime.InteropServices;
using Thorlabs.WPF.SharedLibrary.DataServices;

namespace Thorlabs.WPF.SC10.Extension
{
    /// <summary>
    /// Only the members of IGenericDeviceCommandProvider are forwarded; the other native functions,
    /// such as IsOpen or GetStat, can be called only through SC10CommandProvider's statics.
    /// </summary>
    public class GenericDeviceCommandProvider : IGenericDeviceCommandProvider
    {
        /// <summary>
        /// volatile so that a thread reading instance outside the lock sees either null or a fully
        /// constructed object, which the unlocked first check in Instance depends on.
        /// </summary>
        private static volatile GenericDeviceCommandProvider instance;
        /// <summary>
        /// Lock object for the creation path; it is private, so no outside code can contend for it.
        /// </summary>
        private static object syncRoot = new Object();
        /// <summary>
        /// Private so that Instance is the only way to obtain an object.
        /// </summary>
        private GenericDeviceCommandProvider()
        {

        }

        public static GenericDeviceCommandProvider Instance
        {
            get
            {
                // The first check avoids taking the lock on every access once the instance exists.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Second check inside the lock: two threads that both saw null queue here,
                        // and only the first creates the object; the second finds it set and
                        // returns the same instance.
                        if (instance == null)
                            instance = new GenericDeviceCommandProvider();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// A byte array is pinned for the call, so anything the native code writes into b is
        /// visible to the caller afterwards; var is passed as the native size argument.
        /// </summary>
        public int List(byte[] b, int var)
        {
            return SC10CommandProvider.List(b, var);
        }

        /// <summary>
        /// The int result is passed back unchanged, so whatever the native call uses to signal
        /// failure reaches the caller as is.
        /// </summary>
        public int Open(string serialNo, int nBaud, int timeout)
        {
            return SC10CommandProvider.Open(serialNo, nBaud, timeout);
        }

        public int Close(int hdl)
        {
            return SC10CommandProvider.Close(hdl);
        }

        /// <summary>
        /// limit is forwarded alongside b without being checked against b.Length, so callers must
        /// keep it within the buffer.
        /// </summary>
        public int Read(int hdl, byte[] b, int limit)
        {
            return SC10CommandProvider.Read(hdl, b, limit);
        }

        public int Write(int hdl, byte[] b, int size)
        {
            return SC10CommandProvider.Write(hdl, b, size);
        }

        /// <summary>
        /// The string is marshaled to the native side as an ANSI string, the default DllImport
        /// character set.
        /// </summary>
        public int Set(int hdl, string b, int var)
        {
            return SC10CommandProvider.Set(hdl, b, var);
        }

        public int Get(int hdl, string str, byte[] b)
        {
            return SC10CommandProvider.Get(hdl, str, b);
        }

        /// <summary>
        /// The interface names this Timeout, but it forwards to the native SetTimeout entry point.
        /// </summary>
        public int Timeout(int hdl, int time)
        {
            return SC10CommandProvider.SetTimeout(hdl, time);
        }

        public int Purge(int hdl, int flag)
        {
            return SC10CommandProvider.Purge(hdl, flag);
        }
    }

    public class SC10CommandProvider
    {
        /// <summary>
        /// The file is found by the normal DLL search at the first call to any extern below, so a
        /// missing file surfaces as DllNotFoundException at that call rather than at startup.
        /// </summary>
        public const string LibraryPath = "SC10CommandLib_win32.dll";
       
        /// <summary>
        /// Every import uses Cdecl, which must match how the library exports its functions; a
        /// mismatch corrupts the stack on 32-bit calls.
        /// </summary>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int List(byte[] b, int size);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Open(String serialNo, int nBaud, int timeout);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsOpen(String serialNo);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Close(int hdl);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Read(int hdl, byte[] b, int limit);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Write(int hdl, byte[] b, int size);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Set(int hdl, string b, int size);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Get(int hdl, string str, byte[] b);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Purge(int hdl, int flag);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetTimeout(int hdl, int timeout);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetBaudRate(int hdl, int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetMode(int hdl, int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ToggleEnable(int hdl);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetOpenTime(int hdl, int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetCloseTime(int hdl, int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetTriggerMode(int hdl, int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetExternalTriggerMode(int hdl, int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetRepeatCount(int hdl, int value);

        /// <summary>
        /// The Get functions taking ref int pass a pointer to the caller's variable, so the read
        /// value arrives through value while the returned int is the call's own result.
        /// </summary>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetBaudRate(int hdl, ref int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetMode(int hdl, ref int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetEnableState(int hdl, ref int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetClosedState(int hdl, ref int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetInterlockTripped(int hdl, ref int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetOpenTime(int hdl, ref int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetCloseTime(int hdl, ref int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetTriggerMode(int hdl, ref int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetExternalTriggerMode(int hdl, ref int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetRepeatCount(int hdl, ref int value);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SaveSettings(int hdl);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int StoreConfiguration(int hdl);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LoadConfiguration(int hdl);

        /// <summary>
        /// GetId and GetStat fill a caller-supplied byte array with no size argument, so the buffer
        /// must be large enough for whatever the library writes.
        /// </summary>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetId(int hdl, byte[] d);

        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetStat(int hdl, byte[] d);
    }

}
