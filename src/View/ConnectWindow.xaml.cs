/*
 * Lets the user pick a serial device to connect to. Ports are read from the SC10 data service on a
 * background task and turned into ConnectModel rows in DeviceInfos, and the first row becomes
 * SelectDevice. RefreshPort runs once from the constructor and again from the Refresh button.
 * While a scan is in progress, isRefreshing makes further clicks do nothing. OK and Cancel close
 * the dialog with DialogResult true or false, and the caller reads SelectDevice afterwards.
 */
using Thorlabs.WPF.SC10.Extension;
using Thorlabs.WPF.SC10.Model;
using Thorlabs.WPF.SharedLibrary.DataServices;
using Unity.ServiceLocation;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Thorlabs.WPF.SC10.View
{
    public partial class ConnectWindow : Window
    {
        /// <summary>
        /// Registered as a dependency property so the XAML list can bind to it; the constructor
        /// gives it an empty collection before the first scan fills it.
        /// </summary>
        public static readonly DependencyProperty DeviceInfosProperty = DependencyProperty.Register("DeviceInfos", typeof(ObservableCollection<ConnectModel>), typeof(ConnectWindow));
        public ObservableCollection<ConnectModel> DeviceInfos
        {
            get { return (ObservableCollection<ConnectModel>)GetValue(DeviceInfosProperty); }
            set { SetValue(DeviceInfosProperty, value); }
        }

        public static readonly DependencyProperty SelectDeviceProperty = DependencyProperty.Register("SelectDevice", typeof(ConnectModel), typeof(ConnectWindow));
        public ConnectModel SelectDevice
        {
            get { return (ConnectModel)GetValue(SelectDeviceProperty); }
            set { SetValue(SelectDeviceProperty, value); }
        }

        SC10DataService dataService;
        bool isRefreshing = false;

        public ConnectWindow(UnityServiceLocator localServiceLocator)
        {
            InitializeComponent();
            // The as cast yields null if the registered DataService is not an SC10DataService.
            dataService = localServiceLocator.GetInstance<DataService>() as SC10DataService;
            this.DeviceInfos = new ObservableCollection<ConnectModel>();

            // The scan runs off the UI thread so the window can appear while ports are being
            // enumerated.
            var task = new Task(() =>
            {
                RefreshPort();
            });
            task.Start();
        }

        private void RefreshPort()
        {
            isRefreshing = true;
            var ports = dataService.GetPorts();
            // A null or empty result leaves the previous rows in place, because Clear is only
            // reached inside this branch.
            if (ports != null && ports.Count > 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.DeviceInfos.Clear();
                });
                // Entries come in pairs: index i holds the port name and i+1 its description text.
                // For example, ["COM3", "USB Serial'X"] gives a row with Port and SerialNo "COM3"
                // and Description "USB Serial", the text before the first apostrophe.
                for (int i = 0; i < ports.Count; i = i + 2)
                {
                    string desription = "";
                    string serial = "";
                    string port;
                    string baud;
                    if (!ports[i].Equals(""))
                    {
                        desription = "";
                        serial = "";
                        // Pairs whose name is blank or "HID" are skipped, so no row is added for
                        // them.
                        if(!ports[i].Equals("HID"))
                        {
                            string[] split = ports[i + 1].Split(new char[] { '\'' });
                            desription = split[0];
                            serial = ports[i];
                             
                            port = ports[i];
                            baud = "115200";                           
                            // DeviceInfos is bound to the UI, so each add is marshalled onto the
                            // dispatcher thread.
                            this.Dispatcher.Invoke(() =>
                            {
                                this.DeviceInfos.Add(new ConnectModel() { Description = desription, SerialNo = serial, BaudRate = baud, Port = port }); 
                            });
                        }
                    }
                }
            }
            // Picks the first row, or null when the list is empty, so every refresh replaces any
            // earlier choice.
            this.Dispatcher.Invoke(() =>
            {
                this.SelectDevice = DeviceInfos.FirstOrDefault();
            });
            isRefreshing = false;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // A click during a scan is ignored, not queued.
            if (isRefreshing)
            {
                return;
            }
            var task = new Task(() =>
            {
                RefreshPort();
            });
            task.Start();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
