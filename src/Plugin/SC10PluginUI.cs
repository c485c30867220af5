/*
 * Builds the SC10 user interface for the host. It prepares the MVVM Light dispatcher helper and
 * merges the SC10 and shared-library theme dictionaries into the application resources. It then
 * creates the tool bar and main view, whose data contexts the plugin controller later reads.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using Unity.ServiceLocation;
using Thorlabs.PluginInterfaces;
using Thorlabs.WPF.SC10.MessengerArgs;
using Thorlabs.WPF.SC10.View;
using Thorlabs.WPF.SharedLibrary.Localization;

namespace Thorlabs.WPF.SC10.Plugin
{
    public class SC10PluginUI : IPluginUI
    {
        ToolBar _toolBar;
        MainView _mainView;
        public SC10PluginUI(bool IsStandAlone, UnityServiceLocator LocalServiceLocator)
        {
            // Initialize captures the dispatcher of the calling thread, so this constructor must
            // run on the UI thread.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();

            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/Thorlabs.WPF.SC10;component/Resources/Theme.xaml") });
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/Thorlabs.WPF.SharedLibrary;component/Resources/Theme.xaml") });

            _toolBar = new View.ToolBar(IsStandAlone, LocalServiceLocator);
            _mainView = new View.MainView(IsStandAlone, LocalServiceLocator);
        }

        public FrameworkElement GetTopView()
        {
            return _toolBar;
        }

        public FrameworkElement GetMainView()
        {
            return _mainView;
        }
    }
}
