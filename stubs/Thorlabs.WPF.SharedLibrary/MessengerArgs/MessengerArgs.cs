// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): the messages between the product's parts.
namespace Thorlabs.WPF.SharedLibrary.MessengerArgs
{
    public class ConnectionDropedArgs
    {
    }

    public class DeviceConnectingArgs
    {
        public bool IsConnecting { get; set; }
    }

    public class DeviceConnectedArgs
    {
        public bool IsConnected { get; set; }
    }

    public class StatusMessageArgs
    {
        public StatusMessageArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public class SaveProfileEventArgs
    {
    }

    public class LoadProfileEventArgs
    {
    }

    public class GetDeviceValueArgs
    {
        public GetDeviceValueArgs()
        {
            IsConnected = true;
        }

        public bool IsCanceled { get; set; }

        public bool IsConnected { get; set; }
    }
}
