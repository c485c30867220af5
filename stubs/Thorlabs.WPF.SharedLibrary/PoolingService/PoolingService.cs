// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): asks the receivers for the device's values
// about every half second, and tells them when the device is gone.
using System;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using Thorlabs.WPF.SharedLibrary.MessengerArgs;

namespace Thorlabs.WPF.SharedLibrary.PoolingService
{
    public interface IPoolingService : IDisposable
    {
        void StartPooling();

        void StopPooling();
    }

    public class PoolingService : IPoolingService
    {
        private const int INTERVAL = 500;
        private readonly IMessenger _messenger;
        private readonly object _lock = new object();
        private int _generation;
        private bool _isPooling;
        private GetDeviceValueArgs _current;

        public PoolingService(IMessenger messenger)
        {
            _messenger = messenger;
        }

        public void StartPooling()
        {
            lock (_lock)
            {
                if (_isPooling)
                {
                    return;
                }
                _isPooling = true;
                var generation = ++_generation;
                new Thread(() => Pool(generation)) { IsBackground = true }.Start();
            }
        }

        public void StopPooling()
        {
            lock (_lock)
            {
                _isPooling = false;
                _generation++;
                if (_current != null)
                {
                    _current.IsCanceled = true;
                }
            }
        }

        public void Dispose()
        {
            StopPooling();
        }

        private void Pool(int generation)
        {
            while (true)
            {
                var args = new GetDeviceValueArgs();
                lock (_lock)
                {
                    if (generation != _generation)
                    {
                        return;
                    }
                    _current = args;
                }
                _messenger.Send(args);
                if (!args.IsConnected && !args.IsCanceled)
                {
                    StopPooling();
                    _messenger.Send(new ConnectionDropedArgs());
                    return;
                }
                Thread.Sleep(INTERVAL);
            }
        }
    }
}
