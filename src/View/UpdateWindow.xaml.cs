using System.Windows;

namespace Thorlabs.WPF.SC10.View
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow()
        {
            // Carries no logic of its own. The toolbar shows it modally.
            this.InitializeComponent();
        }
    }
}
