// Stand-in for Thorlabs.PluginInterfaces (the host's plug-in contract): the message a plug-in sends when its device goes.
namespace Thorlabs.PluginInterfaces.MessengerArgs
{
    public class DeviceDisconnectArgs
    {
        public DeviceDisconnectArgs(string serialNo)
        {
            SerialNo = serialNo;
        }

        public string SerialNo { get; private set; }
    }
}
