// Stand-in for GalaSoft.MvvmLight.Threading.DispatcherHelper (MvvmLightLibs is not served here).
using System.Windows.Threading;

namespace GalaSoft.MvvmLight.Threading
{
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        public static void Initialize()
        {
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }
    }
}
