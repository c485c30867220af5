/*
 * Message payload holding a single running flag, IsRunning.
 */
namespace Thorlabs.WPF.SC10.MessengerArgs
{
    class ShutterRunningArgs
    {
        public bool IsRunning { get; set; }
    }
}
