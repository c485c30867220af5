/*
 * Code-behind for the settings view: it shares the caller's MainViewModel as its DataContext and
 * maps the trigger-mode selection onto that view model.
 */
using System.Windows;
using System.Windows.Controls;
using Thorlabs.WPF.SC10.ViewModel;

namespace Thorlabs.WPF.SC10.View
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        private MainViewModel _mainViewModel;

        public SettingsView(MainViewModel mainViewModel)
        {
            this.InitializeComponent();
            _mainViewModel = mainViewModel;
            this.DataContext = mainViewModel;
        }

        private void OnTriggerModeChanged(object sender, RoutedEventArgs e)
        { 
            // Index 0 gives TriggerMode 0, and every other index gives 1, including -1 when
            // nothing is selected.
            if(TriggerModeSelection.SelectedIndex == 0 )
            { 
                _mainViewModel.TriggerMode = 0;
                 
            }
            else
            {
                _mainViewModel.TriggerMode = 1;
            }

        }
    }
}
