// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): the device connection, with one thread that runs
// the device calls queued by the product's data service, one at a time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;

namespace Thorlabs.WPF.SharedLibrary.DataServices
{
    public interface IGenericDeviceCommandProvider
    {
        int List(byte[] b, int var);

        int Open(string serialNo, int nBaud, int timeout);

        int Close(int hdl);
    }

    public class DataService : IDisposable
    {
        private const int LIST_BUFFER = 2048;
        private readonly IGenericDeviceCommandProvider _provider;
        private readonly object _locker = new object();
        private volatile bool _disposed;

        protected readonly ConcurrentQueue<ExecutionObject> SerialQueue = new ConcurrentQueue<ExecutionObject>();
        protected readonly AutoResetEvent _autoResetEve = new AutoResetEvent(false);
        protected int _deviceHandle = -1;

        public DataService(IGenericDeviceCommandProvider provider)
        {
            _provider = provider;
            new Thread(Run) { IsBackground = true }.Start();
        }

        public bool IsConnected { get; private set; }

        public bool TryOpenDevice(string port, out string error, int baudRate, int timeout)
        {
            lock (_locker)
            {
                var handle = _provider.Open(port, baudRate, timeout);
                if (handle < 0)
                {
                    error = "Open " + port + " failed";
                    return false;
                }
                error = null;
                _deviceHandle = handle;
                IsConnected = true;
                return true;
            }
        }

        public bool TryCloseDevice()
        {
            lock (_locker)
            {
                if (!IsConnected)
                {
                    return false;
                }
                IsConnected = false;
                _provider.Close(_deviceHandle);
                _deviceHandle = -1;
                return true;
            }
        }

        public List<string> GetPorts()
        {
            var buffer = new byte[LIST_BUFFER];
            _provider.List(buffer, LIST_BUFFER);
            var list = Encoding.UTF8.GetString(buffer).TrimEnd('\0');
            return list.Length == 0 ? new List<string>() : list.Split(',').ToList();
        }

        public void GetLocker()
        {
            Monitor.Enter(_locker);
        }

        public void ReleaseLocker()
        {
            Monitor.Exit(_locker);
        }

        public void Dispose()
        {
            _disposed = true;
            _autoResetEve.Set();
        }

        private void Run()
        {
            while (!_disposed)
            {
                _autoResetEve.WaitOne();
                ExecutionObject execution;
                while (SerialQueue.TryDequeue(out execution))
                {
                    execution.Execute();
                }
            }
        }
    }

    public class ExecutionObject
    {
        private readonly Func<object> _func;
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private object _result;
        private ExceptionDispatchInfo _error;

        public ExecutionObject(Func<object> func)
        {
            _func = func;
        }

        internal void Execute()
        {
            try
            {
                _result = _func();
            }
            catch (Exception e)
            {
                _error = ExceptionDispatchInfo.Capture(e);
            }
            _done.Set();
        }

        public object WaitResult()
        {
            _done.WaitOne();
            if (_error != null)
            {
                _error.Throw();
            }
            return _result;
        }
    }
}
