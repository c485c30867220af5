/*
 * Creates and wires the plugin's services when the host constructs it. The constructor first fixes
 * the working and install directories. InitializeService then builds a Unity container, points the
 * global ServiceLocator at it, and registers localization, messaging, pooling, data and option
 * services before the UI is created with that locator. In stand-alone mode only the UI and a
 * language option are added; otherwise an SDK and a controller are built as well. Dispose shuts
 * services down through the same locator.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using Unity;
using Unity.ServiceLocation;
using Microsoft.Win32;
using Thorlabs.PluginInterfaces;
using Thorlabs.WPF.SC10.Common;
using Thorlabs.WPF.SC10.Extension;
using Thorlabs.WPF.SC10.View;
using Thorlabs.WPF.SharedLibrary;
using Thorlabs.WPF.SharedLibrary.DataServices;
using Thorlabs.WPF.SharedLibrary.Localization;
using Thorlabs.WPF.SharedLibrary.Option;
using Thorlabs.WPF.SharedLibrary.PoolingService;

namespace Thorlabs.WPF.SC10.Plugin
{
    /// <summary>
    /// Exported as DevicePlugin so that a MEF catalog can discover it.
    /// </summary>
    [Export(typeof (DevicePlugin))]
    public class SC10Plugin : DevicePlugin
    {
        #region Fields

        private UnityServiceLocator _localServiceLocator;

        private SC10PluginControler _pluginControler;
        private SC10PluginUI _pluginUI;
        private SC10SDK _pluginSDK;

        #endregion

        #region private method

        private void InitializeService(bool IsStandAlone)
        {
            var container = new UnityContainer();
            _localServiceLocator = new UnityServiceLocator(container);
            // Sets the process-wide locator provider, so code using ServiceLocator.Current
            // resolves from this plugin's container; each construction replaces the provider for
            // the whole process.
            ServiceLocator.SetLocatorProvider(() => _localServiceLocator);

            //Localization
            container.RegisterInstance<ILocalizationService>(LocalizationService.GetInstance());

            //Messenger
            var messager = new Messenger();
            // The same Messenger instance is registered and also handed to PoolingService, so both
            // use one messaging channel.
            container.RegisterInstance<IMessenger>(messager);

            //PoolingService
            container.RegisterInstance<IPoolingService>(new PoolingService(messager));

            //Data Service
            container.RegisterInstance<DataService>(new SC10DataService(GenericDeviceCommandProvider.Instance));
            var optionService = new OptionService();
            container.RegisterInstance(optionService);

            // Created after the services are registered, because it receives the locator that
            // holds them.
            _pluginUI = new SC10PluginUI(IsStandAlone, _localServiceLocator);

            if (IsStandAlone)
            {
                //Localization Options
                optionService.Add(new OptionModel
                {
                    DisplayName = "Language",
                    ViewType = typeof (LocalizationOption)
                });
            }
            else
            {
                // Built only outside stand-alone mode, so GetControler and GetDeviceSDK return
                // null when stand-alone.
                _pluginSDK = new SC10SDK(_localServiceLocator);
                _pluginControler = new SC10PluginControler(_pluginUI, _localServiceLocator);
            }

            //settings Option 
            optionService.Add(new OptionModel
            {
                DisplayName = "Settings",
                ViewType = typeof (SettingsView),
                Params = new[] {_pluginUI.GetMainView().DataContext}
            });
        }

        #endregion

        public SC10Plugin(bool IsStandAlone)
        {
            ThorlabsProduct.WorkDirectory = Environment.CurrentDirectory;

            if (IsStandAlone)
            {
                // In stand-alone mode the install directory is the folder of the running
                // executable.
                ThorlabsProduct.InstallDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            }
            else
            {
                // Reads the 32-bit registry view under HKLM, so the same key is found whether the
                // process runs as 32-bit or 64-bit.
                var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"Software\Thorlabs\" + ThorlabsProduct.ProductName);
                if (key != null)
                {
                    // A missing AppPath value gives null, which Convert.ToString turns into an
                    // empty string; Directory.Exists then returns false and InstallDirectory keeps
                    // its previous value.
                    var path = Convert.ToString(key.GetValue("AppPath"));
                    if (Directory.Exists(path))
                    {
                        ThorlabsProduct.InstallDirectory = path;
                    }
                }
            }
            InitializeService(IsStandAlone);
        }

        #region PluginInterfaces

        public override PluginControler GetControler()
        {
            return _pluginControler;
        }

        public override IPluginUI GetPluginUI()
        {
            return _pluginUI;
        }

        public override DeviceSDK GetDeviceSDK()
        {
            return _pluginSDK;
        }

        #endregion

        public override void Dispose()
        {
            // The pooling service is disposed first, then the device is closed and the data
            // service disposed.
            _localServiceLocator.GetInstance<IPoolingService>().Dispose();

            var dataService = _localServiceLocator.GetInstance<DataService>() as SC10DataService;
            dataService.TryCloseDevice();
            dataService.Dispose();
        }
    }
}
