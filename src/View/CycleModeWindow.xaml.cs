using Unity.ServiceLocation;
using Thorlabs.WPF.SC10.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Thorlabs.WPF.SC10.View
{
    /// <summary>
    /// Interaction logic for CycleModeWindow.xaml
    /// </summary>
    public partial class CycleModeWindow : Window
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="CycleModeWindow"/> class.
        /// </summary>
        public CycleModeWindow()
        {
            // These settings run after InitializeComponent, so they override the same values set
            // in XAML. CenterOwner has effect only when Owner is set before showing.
            this.InitializeComponent();
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
            this.Height = 220;
            this.Width = 240;
        }
    }
}
