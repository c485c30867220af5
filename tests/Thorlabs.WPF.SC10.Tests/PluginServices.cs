/*
 * Sets up the plugin's services in a Unity container and publishes that container through a
 * process-wide service locator, then builds the toolbar and main view models from it. Tests
 * connect through the toolbar view model, poll with WaitFor, and dispose to stop pooling and
 * release the device. Parallel test runs are disabled for the assembly because the locator
 * provider is shared static state.
 */
using System;
using System.Diagnostics;
using System.Threading;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Thorlabs.WPF.SC10.Extension;
using Thorlabs.WPF.SC10.ViewModel;
using Thorlabs.WPF.SharedLibrary.DataServices;
using Thorlabs.WPF.SharedLibrary.Localization;
using Thorlabs.WPF.SharedLibrary.Option;
using Thorlabs.WPF.SharedLibrary.PoolingService;
using Unity;
using Unity.ServiceLocation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Thorlabs.WPF.SC10.Tests
{
    /// <summary>
    /// The services as SC10Plugin.InitializeService makes them, and the view models that its views make, without the views.
    /// </summary>
    internal sealed class PluginServices : IDisposable
    {
        public PluginServices()
        {
            var container = new UnityContainer();
            Locator = new UnityServiceLocator(container);
            // This provider is global, so each new instance replaces the locator for all code that
            // reads ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => Locator);
            container.RegisterInstance<ILocalizationService>(LocalizationService.GetInstance());
            var messenger = new Messenger();
            container.RegisterInstance<IMessenger>(messenger);
            // The pooling service gets the same messenger that is registered as IMessenger, so its
            // messages reach whoever resolves IMessenger.
            PoolingService = new PoolingService(messenger);
            container.RegisterInstance<IPoolingService>(PoolingService);
            DataService = new SC10DataService(GenericDeviceCommandProvider.Instance);
            // This is registered under the base type, so resolving DataService returns this SC10
            // instance.
            container.RegisterInstance<DataService>(DataService);
            container.RegisterInstance(new OptionService());
            // The view models are created only after every registration, because they receive the
            // locator.
            ToolBar = new ToolBarViewModel(false, Locator);
            Main = new MainViewModel(false, Locator);
        }

        public UnityServiceLocator Locator { get; private set; }

        public SC10DataService DataService { get; private set; }

        public IPoolingService PoolingService { get; private set; }

        public ToolBarViewModel ToolBar { get; private set; }

        public MainViewModel Main { get; private set; }

        public void Connect()
        {
            string error;
            // If the connection fails, the returned error text becomes the assertion message.
            Assert.True(ToolBar.Connect("COM3", 115200, out error), error);
        }

        public static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // This polls every 50 ms for up to 5 seconds. The final check then fails the test if
            // the condition is still false.
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// As SC10Plugin.Dispose does.
        /// </summary>
        public void Dispose()
        {
            PoolingService.Dispose();
            DataService.TryCloseDevice();
            DataService.Dispose();
        }
    }
}
