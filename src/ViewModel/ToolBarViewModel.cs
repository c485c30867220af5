/*
 * Binds the toolbar buttons to device connection, profile messages and helper windows. The
 * constructor resolves its services from the supplied Unity locator, subscribes to
 * connection-dropped and shutter-running messages, and then builds the commands. Connecting shows
 * a modal port dialog, then opens and identifies the device on a background task; on success it
 * records the port and hardware version, sets IsConnected and starts the pooling service. A user
 * disconnect and a dropped connection run the same teardown, which ends either in a message box
 * (stand-alone) or in a DeviceDisconnectArgs broadcast to the host. The profile commands only send
 * messages, and the remaining commands open windows.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using Unity.ServiceLocation;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Thorlabs.PluginInterfaces.MessengerArgs;
using Thorlabs.WPF.SC10.Extension;
using Thorlabs.WPF.SC10.MessengerArgs;
using Thorlabs.WPF.SC10.View;
using Thorlabs.WPF.SharedLibrary;
using Thorlabs.WPF.SharedLibrary.Control;
using Thorlabs.WPF.SharedLibrary.DataServices;
using Thorlabs.WPF.SharedLibrary.Localization;
using Thorlabs.WPF.SharedLibrary.MessengerArgs;
using Thorlabs.WPF.SharedLibrary.Option;
using Thorlabs.WPF.SharedLibrary.PoolingService;

namespace Thorlabs.WPF.SC10.ViewModel
{
    public class ToolBarViewModel : ViewModelBase
    {
        #region Field
        /// <summary>
        /// Kept so that each ConnectWindow can be built from the same locator.
        /// </summary>
        private UnityServiceLocator localServiceLocator;
        /// <summary>
        /// Resolved as DataService and narrowed with 'as' to SC10DataService, whose TryOpenDevice,
        /// GetId and TryCloseDevice the connection methods use.
        /// </summary>
        private SC10DataService dataService;
        private ILocalizationService localizationService;
        private IPoolingService poolingService;
        private IMessenger messenger;
        private OptionService optionService;
        #endregion

        #region Command
        public ICommand ConnectCommand { get; private set; }
        public ICommand SaveProfileCommand { get; private set; }
        public ICommand LoadProfileCommand { get; private set; }
        public ICommand ViewHelpCommand { get; private set; }
        public ICommand CheckforUpdatesCommand { get; private set; }
        public ICommand TechSupportCommand { get; private set; }
        public ICommand AbouProductCommand { get; private set; }
        public ICommand OptionsCommand { get; private set; }

        /// <summary>
        /// No command is given a CanExecute, so every button stays enabled. OnConnect and
        /// OnTechSupport return early instead while a connection attempt is running.
        /// </summary>
        private void SetCommand()
        {
            ConnectCommand = new RelayCommand(OnConnect);
            SaveProfileCommand = new RelayCommand(OnSaveProfile);
            LoadProfileCommand = new RelayCommand(OnLoadProfile);
            ViewHelpCommand = new RelayCommand(OnViewHelp);
            CheckforUpdatesCommand = new RelayCommand(OnCheckforUpdates);
            TechSupportCommand = new RelayCommand(OnTechSupport);
            AbouProductCommand = new RelayCommand(OnAbouProduct);
            OptionsCommand = new RelayCommand(OnOptions);
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Holds the port name of the current connection. Disconnect sends it in
        /// DeviceDisconnectArgs and then resets it to an empty string.
        /// </summary>
        string _serialNo;

        /// <summary>
        /// The services are resolved before the messenger registrations, because both handlers use
        /// poolingService, dataService and localizationService. SetCommand runs last.
        /// </summary>
        public ToolBarViewModel(bool isStandAlone, UnityServiceLocator LocalServiceLocator)
        {
            IsStandAlone = isStandAlone;
            localServiceLocator = LocalServiceLocator;
            optionService = localServiceLocator.GetInstance<OptionService>();
            dataService = localServiceLocator.GetInstance<DataService>() as SC10DataService;
            localizationService = LocalServiceLocator.GetInstance<ILocalizationService>();
            poolingService = localServiceLocator.GetInstance<IPoolingService>();
            messenger = localServiceLocator.GetInstance<IMessenger>();
            messenger.Register<ConnectionDropedArgs>(this, ConnectionDroped);
            messenger.Register<ShutterRunningArgs>(this, RunningStatusChanged);
            SetCommand();
        }
        #endregion

        bool _isStandAlone = false;
        public bool IsStandAlone
        {
            get { return _isStandAlone; }
            set
            {
                _isStandAlone = value;
                RaisePropertyChanged("IsStandAlone");
            }
        }

        bool _isConnecting = false;
        /// <summary>
        /// The setter has no equality check and raises no PropertyChanged. Every assignment sends
        /// DeviceConnectingArgs, including the one made from the background connect task, which is
        /// then sent on that task's thread.
        /// </summary>
        public bool IsConnecting
        {
            get { return _isConnecting; }
            set
            {
                _isConnecting = value;
                messenger.Send(new DeviceConnectingArgs() { IsConnecting = IsConnecting });
            }
        }

        bool _isConnected = false;
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                // Because of this guard, DeviceConnectedArgs and PropertyChanged go out only on a
                // real change. A second Disconnect while already disconnected resends neither.
                if (_isConnected == value)
                    return;
                _isConnected = value;
                messenger.Send(new DeviceConnectedArgs() { IsConnected = IsConnected });
                RaisePropertyChanged("IsConnected");
            }
        }

        bool _isRunning = false;
        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                if (_isRunning == value)
                    return;
                _isRunning = value;
                RaisePropertyChanged("IsRunning");
            }
        }

        private void OnConnect()
        {
            string error;
            // Ignores clicks while a background connection attempt is running.
            if (_isConnecting)
                return;
            // The same command toggles: when already connected, a click disconnects.
            if (IsConnected)
            {
                Disconnect();
                return;
            }

            ConnectWindow connectWindow = new ConnectWindow(localServiceLocator);
            connectWindow.Owner = Application.Current.MainWindow;
            connectWindow.Icon = new BitmapImage(new Uri(ThorlabsProduct.ProductIcoUri));
            connectWindow.SetBinding(Window.TitleProperty, ServiceLocator.Current.GetInstance<ILocalizationService>().GetBindingExpress("NewConnection"));
            connectWindow.ShowInTaskbar = false;
            // Continues only when the dialog closes with a true result and a device was selected.
            if (connectWindow.ShowDialog().Value)
            {
                if (connectWindow.SelectDevice != null)
                {
                    string portNumber = connectWindow.SelectDevice.Port;
                    // "1" or "115200" select 115200, and any other text selects 9600. For example,
                    // "2" gives 9600.
                    int baudRate = (connectWindow.SelectDevice.BaudRate.Equals("1") || connectWindow.SelectDevice.BaudRate.Equals("115200")) ? 115200 : 9600;
                    // Set before the task starts, so a second click during the attempt returns at
                    // the guard above.
                    IsConnecting = true;
                    // Connect runs off the UI thread, so the main window title is changed through
                    // the UI dispatcher. The status text shows the baud rate, for example
                    // "(115200)".
                    Task task = new Task(() =>
                     {
                         if (Connect(portNumber, baudRate, out error))
                         {
                             messenger.Send(new StatusMessageArgs(localizationService.GetString("InitializationCompleted") + " (" + baudRate.ToString() + ")"));
                             DispatcherHelper.UIDispatcher.Invoke(() =>
                             {
                                 Application.Current.MainWindow.Title = "Thorlabs " + ThorlabsProduct.ProductShortDisplayName + " (" + portNumber + ")";
                             });
                         }
                         else
                         {
                             SharedLibrary.Logger.LogHelper.Error(error);
                             messenger.Send(new StatusMessageArgs(localizationService.GetString("ConnectFailed") + " with " + baudRate.ToString()));
                         }
                         // Reset after both success and failure, which re-enables the connect and
                         // support commands.
                         IsConnecting = false;
                     });
                    task.Start();
                }
            }
        }

        /// <summary>
        /// Returns false with a message in error when the port is missing, the open fails (error
        /// then comes from TryOpenDevice), or the device does not identify as this product. The
        /// device is closed again on the last two id failures.
        /// </summary>
        public bool Connect(string portNumber, int baudRate, out string error)
        {
            error = null;
            if (portNumber == null)
            {
                error = "PortNumber not found";
                return false;
            }
            if (!dataService.TryOpenDevice(portNumber, out error, baudRate, 3))
                return false;

            string id = null;
            try
            {
                // Any exception and the result of this first read are discarded. Only the second
                // read below decides the outcome.
                id = dataService.GetId();
            }
            catch
            { }

            try
            {
                id = dataService.GetId();
            }
            catch (Exception)
            {
                error = "Device not found";
                // Closes the device that was just opened, so a failed attempt does not leave the
                // port open.
                dataService.TryCloseDevice();
                return false;
            }
            // A case-insensitive substring match against the product short name. A null id is
            // rejected as well.
            if (id == null || !id.ToLower().Contains(ThorlabsProduct.ProductShortDisplayName.ToLower()))
            {
                error = "Device not found";
                dataService.TryCloseDevice();
                return false;
            }

            ThorlabsProduct.SerialNo = portNumber;
            // The hardware version is taken from the second segment only when there are at least
            // three. "A\rB\rC" gives "B", while "A\rB" leaves HardwareVersion unchanged.
            string[] ids = id.Split('\r');
            if (ids != null && ids.Length > 2)
                ThorlabsProduct.HardwareVersion = ids[1];
            _serialNo = portNumber;

            // Set before the pooling service starts. When called from OnConnect, this runs on the
            // background task's thread.
            IsConnected = true;
            poolingService.StartPooling();

            return true;
        }

        public void Disconnect()
        {
            // Stops the pooling service before closing the device and clearing IsConnected.
            poolingService.StopPooling();
            dataService.TryCloseDevice();
            IsConnected = false;
            // Stand-alone mode restores the plain title and shows a message box. Otherwise the
            // host is told through the default MvvmLight messenger, not the injected one, with the
            // port name.
            if (_isStandAlone)
            {
                DispatcherHelper.UIDispatcher.Invoke(() =>
                {
                    Application.Current.MainWindow.Title = "Thorlabs " + ThorlabsProduct.ProductShortDisplayName;
                });
                MessageBox.Show(localizationService.GetString("DeviceDisconnected"));
            }
            else
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DeviceDisconnectArgs(_serialNo));
            }
            // Cleared only after DeviceDisconnectArgs has been built, so the message still carries
            // the old port name.
            _serialNo = "";
            messenger.Send(new StatusMessageArgs(localizationService.GetString("DeviceDisconnected")));
        }

        /// <summary>
        /// Handles ConnectionDropedArgs with the same steps as Disconnect, so a change to one
        /// teardown should be made in both.
        /// </summary>
        private void ConnectionDroped(ConnectionDropedArgs e)
        {
            poolingService.StopPooling();
            dataService.TryCloseDevice();
            IsConnected = false;
            if (_isStandAlone)
            {
                DispatcherHelper.UIDispatcher.Invoke(() =>
                {
                    Application.Current.MainWindow.Title = "Thorlabs " + ThorlabsProduct.ProductShortDisplayName;
                });
                MessageBox.Show(localizationService.GetString("DeviceDisconnected"));
            }
            else
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DeviceDisconnectArgs(_serialNo));
            }
            _serialNo = "";
            messenger.Send(new StatusMessageArgs(localizationService.GetString("DeviceDisconnected")));
        }

        /// <summary>
        /// IsRunning raises PropertyChanged only when the running state actually changes.
        /// </summary>
        private void RunningStatusChanged(ShutterRunningArgs e)
        {
            IsRunning = e.IsRunning;
        }

        /// <summary>
        /// Only sends a message on the injected messenger, and any subscribers there do the saving.
        /// Loading works the same way.
        /// </summary>
        private void OnSaveProfile()
        {
            messenger.Send(new SaveProfileEventArgs());
        }

        private void OnLoadProfile()
        {
            messenger.Send(new LoadProfileEventArgs());
        }

        /// <summary>
        /// Runs on a thread-pool thread. HelpDocUri is checked as a directory and opened in
        /// Explorer, and any exception is logged rather than rethrown.
        /// </summary>
        private void OnViewHelp()
        {
            System.Threading.ThreadPool.QueueUserWorkItem((object w) =>
            {
                try
                {                    
                    if (!Directory.Exists(ThorlabsProduct.HelpDocUri))
                    {
                        MessageBox.Show("Help file was not installed");
                        return;
                    }


                    System.Diagnostics.Process.Start("explorer.exe", ThorlabsProduct.HelpDocUri);
                }
                catch (Exception e)
                {
                    SharedLibrary.Logger.LogHelper.Error(e);
                }
            });
        }

        /// <summary>
        /// Modal. The title is bound to the "Update" localization entry, so it follows language
        /// changes.
        /// </summary>
        private void OnCheckforUpdates()
        {
            UpdateWindow updateWindow = new UpdateWindow();
            updateWindow.Owner = Application.Current.MainWindow;
            updateWindow.Icon = new BitmapImage(new Uri(ThorlabsProduct.ProductIcoUri));
            updateWindow.SetBinding(Window.TitleProperty, ServiceLocator.Current.GetInstance<ILocalizationService>().GetBindingExpress("Update"));
            updateWindow.ShowInTaskbar = false;
            updateWindow.ShowDialog();
        }

        private void OnTechSupport()
        {
            // Skipped while a connection attempt is running. The support window is modeless, so
            // the main window stays usable.
            if (_isConnecting)
                return;
            SupportWindowParameters supportWindowParameters = new SupportWindowParameters();
            supportWindowParameters.TitleString = "Support";
            supportWindowParameters.MoreButtonString = "More";
            supportWindowParameters.TextLabelString = "ClickHint";
            supportWindowParameters.CopyButtonString = "CopyToClipboard";
            supportWindowParameters.SaveButtonString = "SaveAsLog";
            Window techSuppor = new SupportWindow(supportWindowParameters);
            techSuppor.Owner = Application.Current.MainWindow;
            techSuppor.Show();

        }

        /// <summary>
        /// The log file lives in the product's local application-data directory, for example
        /// "&lt;dir&gt;\log.txt".
        /// </summary>
        public string GetLogPath()
        {
            return Path.Combine(ThorlabsProduct.GetLocalApplicationDataDir(), @"log.txt");
        }

        private void OnAbouProduct()
        {
            // Modeless, owned by the main window.
            Window about = new AboutWindow();
            about.Owner = Application.Current.MainWindow;
            about.Show();
        }

        private void OnOptions()
        {
            // Modal. The window receives the same OptionService instance that was resolved in the
            // constructor.
            OptionWindow optionWindow = new OptionWindow(optionService);
            optionWindow.Owner = Application.Current.MainWindow;
            optionWindow.SetBinding(Window.TitleProperty, ServiceLocator.Current.GetInstance<ILocalizationService>().GetBindingExpress("Option"));
            optionWindow.ShowDialog();
        }
    }
}
