/*
 * Code-behind for the tool bar: it sets up a ToolBarViewModel and, when running standalone, sets
 * the main window's title and icon. It also shows the overflow area only when some items do not
 * fit.
 */
using Thorlabs.WPF.SC10.ViewModel;
using Thorlabs.WPF.SharedLibrary;
using Unity.ServiceLocation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Thorlabs.WPF.SC10.View
{
    /// <summary>
    /// Interaction logic for ToolBar
    /// </summary>
    public partial class ToolBar : UserControl
    {
        public ToolBar(bool isStandAlone, UnityServiceLocator LocalServiceLocator)
        {
            this.InitializeComponent();
            {
                this.DataContext = new ToolBarViewModel(isStandAlone, LocalServiceLocator);
                // When the control is not standalone, the main window's title and icon are left as
                // they are.
                if (isStandAlone)
                {
                    Application.Current.MainWindow.Title = "Thorlabs " + ThorlabsProduct.ProductShortDisplayName;
                    Application.Current.MainWindow.Icon = new BitmapImage(new Uri(ThorlabsProduct.ProductIcoUri));
                }
            }
        }

        private void toolbar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The overflow grid lives inside the control template, so it is looked up by name; if
            // the template has no such element, this handler does nothing.
            var overflowGrid = toolbar.Template.FindName("OverflowGrid", toolbar) as FrameworkElement;
            if (overflowGrid != null)
            {
                // The grid is collapsed when nothing overflows, so an empty overflow button is
                // hidden.
                overflowGrid.Visibility = toolbar.HasOverflowItems ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
