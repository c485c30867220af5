/*
 * Connects the SC10 views to the host's plugin interface. The constructor takes the localization
 * service from the plugin's own service locator. It takes the tool bar and main view models from
 * the data contexts of the views. Connect, disconnect and the connection query are then handed to
 * the tool bar view model. The UI object must be built first, with its views bound to those view
 * model types, because the `as` casts otherwise leave the fields null.
 */
using System;
using CommonServiceLocator;
using Unity.ServiceLocation;
using GalaSoft.MvvmLight.Messaging;
using Thorlabs.PluginInterfaces;
using Thorlabs.WPF.SC10.MessengerArgs;
using Thorlabs.WPF.SC10.View;
using Thorlabs.WPF.SC10.ViewModel;
using Thorlabs.WPF.SharedLibrary.DataServices;
using Thorlabs.WPF.SharedLibrary.Localization;
using Thorlabs.WPF.SharedLibrary.PoolingService;

namespace Thorlabs.WPF.SC10.Plugin
{
    public class SC10PluginControler : PluginControler
    {
        private DataService dataService;
        private ILocalizationService locService;
        private IPoolingService poolingService;
        private ToolBarViewModel _toolBarViewModel;
        private MainViewModel _mainViewModel;
        private IMessenger messenger;


        public SC10PluginControler(IPluginUI pluginUi, UnityServiceLocator LocalServiceLocator)
        {
            locService = LocalServiceLocator.GetInstance<ILocalizationService>();
            dataService = LocalServiceLocator.GetInstance<DataService>();
            poolingService = LocalServiceLocator.GetInstance<IPoolingService>();
            messenger = LocalServiceLocator.GetInstance<IMessenger>();



            _toolBarViewModel = pluginUi.GetTopView().DataContext as ToolBarViewModel;

            _mainViewModel = pluginUi.GetMainView().DataContext as MainViewModel;
        }

        public override void Connect(string id)
        {              
            string msg = null;
            // The baud rate is fixed at 115200 for every device. A failed connect reports the view
            // model's message as a plain Exception.
            if (!_toolBarViewModel.Connect(id, 115200, out msg))
            {
                throw new Exception(msg);
            }
        }


        public override void Disconnect()
        {
            _toolBarViewModel.Disconnect();
        }


        public override bool IsConnected()
        {
            return _toolBarViewModel.IsConnected;
        }


        public override void SetLocalization(string lanId)
        { 
            // Switching is skipped when the language is already current, so choosing the same
            // language again does nothing.
            if (locService.CurrentLanguage.LanguageName != lanId)
            {
                locService.SetLanguage(lanId);
            }
        }
    }
}
