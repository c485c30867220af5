// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): the product's name and version, and the
// connected device's serial number and hardware version.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Thorlabs.WPF.SharedLibrary.Control
{
    public class AboutWindow : Window
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AboutWindow()
        {
            Title = "Thorlabs " + ThorlabsProduct.ProductName;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            Content = new TextBlock
            {
                Margin = new Thickness(20),
                Text = "Thorlabs " + ThorlabsProduct.ProductName
                    + "\nVersion " + Assembly.GetCallingAssembly().GetName().Version
                    + "\nSerial No: " + ThorlabsProduct.SerialNo
                    + "\nHardware Version: " + ThorlabsProduct.HardwareVersion
            };
        }
    }
}
