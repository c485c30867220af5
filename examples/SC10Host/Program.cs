// Example host: does the part of Thorlabs' host application that loads the SC10 plug-in, and no more.
// "SC10Host" loads it as the host does; "SC10Host --standalone" runs it stand-alone.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Thorlabs.PluginInterfaces;
using Thorlabs.PluginInterfaces.MessengerArgs;
using Thorlabs.WPF.SC10.Plugin;

namespace SC10Host
{
    /// <summary>
    /// Builds a WPF window from the SC10 plug-in's top and main views, creating the plug-in
    /// directly in stand-alone mode or through its entry point after asking it for devices. In host
    /// mode it then connects the first listed device, logs disconnects and the SDK's actions to the
    /// console, and disposes the plug-in on application exit.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new Application();
            var window = new Window { Width = 800, Height = 600, Title = "SC10 host" };
            app.MainWindow = window;
            var standAlone = args.Contains("--standalone");
            string devices = "";
            DevicePlugin plugin;
            if (standAlone)
            {
                plugin = new SC10Plugin(true);
            }
            else
            {
                var entry = new SC10PluginEntry();
                entry.GetAvailableDevices(out devices);
                plugin = entry.CreatePlugin();
            }

            var top = plugin.GetPluginUI().GetTopView();
            // Docked to the top, this view leaves the main view, added last, to fill the rest, as
            // DockPanel's LastChildFill is true by default.
            DockPanel.SetDock(top, Dock.Top);
            var panel = new DockPanel();
            panel.Children.Add(top);
            panel.Children.Add(plugin.GetPluginUI().GetMainView());
            window.Content = panel;

            if (!standAlone)
            {
                Messenger.Default.Register<DeviceDisconnectArgs>(window, e => Console.WriteLine("Disconnected: " + e.SerialNo));
                // Skips empty pieces from leading or doubled commas, so ",A,B" gives "A"; with no
                // non-empty piece, device is null.
                var device = devices.Split(',').FirstOrDefault(d => d.Length > 0);
                // A failed connect is only logged, so the window still opens.
                try
                {
                    plugin.GetControler().Connect(device);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Connect " + device + " failed: " + e.Message);
                }
                Console.WriteLine(plugin.GetDeviceSDK().GetActions());
            }
            app.Exit += (sender, e) => plugin.Dispose();
            app.Run(window);
        }
    }
}
