/*
 * Backs the SC10 main view. A ControllerModel caches device state, and the read-side properties
 * expose that cache to bindings. A GetDeviceValueArgs message starts a refresh that reads each
 * value from SC10DataService and stores it through these properties. The RunMode, TriggerMode,
 * NewOpenTimeString, NewCloseTimeString and NewRepeatCountString setters send user changes
 * straight to the device and leave the cache to the next refresh. Other messages update the
 * connection flags and status text, or start loading or saving XML profiles; loaded profiles are
 * checked against SC10Product limits and then applied while the data service's lock is held.
 */
using CommonServiceLocator;
using Unity.ServiceLocation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Thorlabs.WPF.SC10.Common;
using Thorlabs.WPF.SC10.Extension;
using Thorlabs.WPF.SC10.MessengerArgs;
using Thorlabs.WPF.SC10.Model;
using Thorlabs.WPF.SharedLibrary.Common;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using Thorlabs.WPF.SharedLibrary;
using Thorlabs.WPF.SharedLibrary.DataServices;
using Thorlabs.WPF.SharedLibrary.Localization;
using Thorlabs.WPF.SharedLibrary.Logger;
using Thorlabs.WPF.SharedLibrary.MessengerArgs;
using Thorlabs.WPF.SharedLibrary.PoolingService;
using Microsoft.Win32;

namespace Thorlabs.WPF.SC10.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        private SC10DataService dataService;
        private IPoolingService poolingService;
        private ILocalizationService localizationService;
        private IMessenger messenger;
        private bool _isStandAlone;
        #region fields

        /// <summary>
        /// Cache of the last device values. The refresh handler and a few setters write it, and
        /// most bound properties read from it.
        /// </summary>
        private ControllerModel model;
        /// <summary>
        /// Text last entered for the new open time. It is stored when it parses and differs from
        /// the cached value, and replaced by the cached value when it does not parse.
        /// </summary>
        private string _newOpenTimeString;
        private string _newCloseTimeString;
        private string _newRepeatCountString;
        private UnityServiceLocator _localServiceLocator;
        private readonly object _timerLock = new object();

        #endregion fields

        #region Properties

        public int RunMode
        {
            get { return model.Mode; }

            set
            {
                // Modes outside 1 to 5 are ignored silently; IsValidProfile enforces the same
                // range for profiles.
                if (value < 1 || value > 5)
                {
                    return;
                }

                // Writing the cached mode again sends nothing. Otherwise a running shutter is
                // disabled first. ToggleEnable does not change model.IsEnabled, so the second
                // check still sees true, and the 500 ms pause runs only when a toggle was sent.
                if (value == model.Mode) return;
                if (IsEnabled) dataService.ToggleEnable();
                if (IsEnabled) System.Threading.Thread.Sleep(500);
                // Clearing IsEnabled also broadcasts ShutterRunningArgs with IsRunning false. The
                // new mode is not cached, so RunMode returns the old mode until the next refresh
                // reads it back.
                IsEnabled = false;
                dataService.SetMode(value);
            }
        }

        public int TriggerMode
        {
            get { return model.TriggerMode; }
            set
            {
                // Only 0 and 1 are accepted; other values return without touching the device. A
                // running shutter is disabled the same way as for RunMode.
                if (value < 0 || value > 1)
                {
                    return;
                }

                if (value == model.TriggerMode) return;
                if (IsEnabled) dataService.ToggleEnable();
                if (IsEnabled) System.Threading.Thread.Sleep(500);
                IsEnabled = false;
                dataService.SetTriggerMode(value);
            }
        }

        public string NewOpenTimeString
        {
            get { return _newOpenTimeString; }
            set
            {
                int openTime;
                // Example: with a cached open time of 200, entering "500" stores the text and
                // calls SetOpenTime(500), while entering "200" returns without storing it. Valid
                // input raises no change notification, so callers such as profile loading raise it
                // themselves.
                if (Int32.TryParse(value, out openTime))
                {
                    if (openTime == model.OpenTime) return;
                    _newOpenTimeString = value;
                    dataService.SetOpenTime(openTime);
                }
                else
                {
                    // Unparseable text, such as "abc" or an empty box, is replaced by the cached
                    // value, and the change is raised so the box shows that value again.
                    _newOpenTimeString = model.OpenTime.ToString();
                    RaisePropertyChanged("NewOpenTimeString");
                }
            }
        }

        public string NewCloseTimeString
        {
            get { return _newCloseTimeString; }
            set
            {
                int closeTime;
                if (Int32.TryParse(value, out closeTime))
                {
                    if (closeTime == model.CloseTime) return;
                    _newCloseTimeString = value;
                    dataService.SetCloseTime(closeTime);
                }
                else
                {
                    _newCloseTimeString = model.CloseTime.ToString();
                    RaisePropertyChanged("NewCloseTimeString");
                }
            }
        }

        public string NewRepeatCountString
        {
            get { return _newRepeatCountString; }
            set
            {
                int repeatCount;
                if (Int32.TryParse(value, out repeatCount))
                {
                    if (repeatCount == model.RepeatCount) return;
                    _newRepeatCountString = value;
                    dataService.SetRepeatCount(repeatCount);
                }
                else
                {
                    _newRepeatCountString = model.RepeatCount.ToString();
                    RaisePropertyChanged("NewRepeatCountString");
                }
            }
        }

        /// <summary>
        /// Shows the cached open time. The refresh handler writes through the setter, which raises
        /// a change on every parsed write, even when the value is the same.
        /// </summary>
        public string OpenTimeString
        {
            get
            {
                return model.OpenTime.ToString();
            }
            set
            {
                int openTime;
                // Text that does not parse leaves the cache unchanged and raises nothing.
                if (!Int32.TryParse(value, out openTime)) return;
                model.OpenTime = openTime;
                RaisePropertyChanged("OpenTimeString");
            }
        }

        public string CloseTimeString
        {
            get
            {
                return model.CloseTime.ToString();
            }
            set
            {
                int closeTime;
                if (!Int32.TryParse(value, out closeTime)) return;
                model.CloseTime = closeTime;
                RaisePropertyChanged("CloseTimeString");
            }
        }

        public string RepeatCountString
        {
            get
            {
                return model.RepeatCount.ToString();
            }
            set
            {
                int repeatCount;
                if (!Int32.TryParse(value, out repeatCount)) return;
                model.RepeatCount = repeatCount;
                RaisePropertyChanged("RepeatCountString");
            }
        }

        public bool IsShutterOpen
        {
            get
            {
                // Reports closed while disconnected, whatever the cache holds.
                return IsConnected && !model.IsShutterClosed;
            }
            set
            {
                // The model stores the closed state, so the value is inverted on both read and
                // write.
                if (model.IsShutterClosed == !value) return;
                model.IsShutterClosed = !value;
                RaisePropertyChanged("IsShutterOpen");
            }
        }

        public bool IsInterlockTripped
        {
            get { return model.IsInterlockTripped; }
            set
            {
                if (model.IsInterlockTripped == value) return;
                model.IsInterlockTripped = value;
                // AllowChange and AllowPress depend on this flag, so their bindings are refreshed
                // as well.
                RaisePropertyChanged("IsInterlockTripped");
                RaisePropertyChanged("AllowChange");
                RaisePropertyChanged("AllowPress");
            }
        }

        public bool IsShutterAlarm
        {
            get { return model.IsStatusAlarm; }
            set
            {
                if (model.IsStatusAlarm == value) return;
                model.IsStatusAlarm = value;
                RaisePropertyChanged("IsShutterAlarm");
            }
        }

        public bool IsEnabled
        {
            get { return model.IsEnabled; }

            set
            {
                if (model.IsEnabled == value) return;
                model.IsEnabled = value;

                // Every real change of the enabled state is broadcast as ShutterRunningArgs,
                // whether it comes from a device refresh or from the mode setters.
                var msg = new ShutterRunningArgs();
                msg.IsRunning = model.IsEnabled;
                messenger.Send(msg);

                RaisePropertyChanged("IsEnabled");
                RaisePropertyChanged("AllowChange");
            }
        }

        /// <summary>
        /// AllowChange and AllowPress use the same condition: connected, with the interlock not
        /// tripped.
        /// </summary>
        public bool AllowChange
        {
            get
            {
                return !IsInterlockTripped && IsConnected;
            }
        }

        public bool AllowPress
        {
            get
            {
                return IsConnected && !IsInterlockTripped;
            }
        }

        public UnityServiceLocator localServiceLocator
        {
            set
            {
                _localServiceLocator = value;
            }

            get
            {
                return _localServiceLocator;
            }
        }

        private bool _isConnected;
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }

            set
            {
                // Connection state arrives through DeviceConnectedArgs messages. A change also
                // refreshes the two permission properties that depend on it.
                if (_isConnected == value) return;
                _isConnected = value;
                RaisePropertyChanged("IsConnected");
                RaisePropertyChanged("AllowChange");
                RaisePropertyChanged("AllowPress");

            }
        }

        private bool _isConnecting;
        public bool IsConnecting
        {
            get
            {
                return _isConnecting;
            }

            set
            {
                if (_isConnecting == value) return;
                _isConnecting = value;
                RaisePropertyChanged("IsConnecting");
            }
        }

        private String _statusMessage;
        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                if (_statusMessage == value) return;
                _statusMessage = value;
                RaisePropertyChanged(() => StatusMessage);
            }
        }


        /// <summary>
        /// Gets the ToggleEnableCommand.
        /// </summary>
        public ICommand ToggleEnableCommand { get; private set; }
        public ICommand SetOpenTimeCommand { get; private set; }
        public ICommand SetCloseTimeCommand { get; private set; }
        public ICommand SetRepeatCountCommand { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel(bool isStandAlone, UnityServiceLocator LocalServiceLocator)
        {
            _isStandAlone = isStandAlone;
            localServiceLocator = LocalServiceLocator;
            // The located DataService is cast with as, so it must be registered as an
            // SC10DataService.
            dataService = localServiceLocator.GetInstance<DataService>() as SC10.Extension.SC10DataService;
            messenger = localServiceLocator.GetInstance<IMessenger>();
            poolingService = localServiceLocator.GetInstance<IPoolingService>();
            localizationService = LocalServiceLocator.GetInstance<ILocalizationService>();

            // The model is created before the handlers are registered, because each handler reads
            // or writes it.
            model = new ControllerModel();
            SetCommand();
            RegistMesserger();
        }

        private void GetDeviceValue(GetDeviceValueArgs e)
        {
            try
            {
                // IsCanceled is checked before each device query, so a cancelled refresh stops
                // between reads. Values read before the cancel stay applied.
                if (e.IsCanceled) return;
                IsShutterOpen = !dataService.GetClosedState();
                if (e.IsCanceled) return;
                IsInterlockTripped = dataService.GetInterlockTripped();
                if (e.IsCanceled) return;
                IsEnabled = dataService.GetEnableState();
                if (e.IsCanceled) return;
                // The mode is read only while connected. It is assigned straight to the cache,
                // bypassing the RunMode setter, which would send it back to the device, so the
                // change is raised by hand.
                if (IsConnected)
                {
                    model.Mode = dataService.GetMode();
                    RaisePropertyChanged("RunMode");
                }
                if (e.IsCanceled) return;
                OpenTimeString = dataService.GetOpenTime().ToString();
                if (e.IsCanceled) return;
                CloseTimeString = dataService.GetCloseTime().ToString();
                if (e.IsCanceled) return;
                RepeatCountString = dataService.GetRepeatCount().ToString();

                if (e.IsCanceled) return;
                // Trigger mode and baud rate are also cached directly. No property of this class
                // exposes the baud rate.
                model.TriggerMode = dataService.GetTriggerMode();
                model.BaudRate = dataService.GetBaudRate();
                RaisePropertyChanged("TriggerMode");
                if (e.IsCanceled) return;
                IsShutterAlarm = dataService.GetAlarmStatus();
            }
            catch (DeviceException)
            {
                // A device error ends the refresh and reports the connection as lost through the
                // message object.
                e.IsConnected = false;
            }
        }

        #endregion Methods

        #region Commands

        private void SetCommand()
        {
            // Each command parses its text property again and sends the result. Text that is null
            // or unparseable, as before any entry, sends nothing.
            ToggleEnableCommand = new RelayCommand(ToggleEnable);
            SetOpenTimeCommand = new RelayCommand(SetOpenTime);
            SetCloseTimeCommand = new RelayCommand(SetCloseTime);
            SetRepeatCountCommand = new RelayCommand(SetRepeatCount);
        }

        private void ToggleEnable()
        {
            // Flips the device's enabled state; the cached IsEnabled catches up at the next
            // refresh.
            dataService.ToggleEnable();
        }

        private void SetOpenTime()
        {
            int openTime;
            var canConvert = Int32.TryParse(NewOpenTimeString, out openTime);
            if (canConvert)
                dataService.SetOpenTime(openTime);
        }

        private void SetCloseTime()
        {
            int closeTime;
            var canConvert = Int32.TryParse(NewCloseTimeString, out closeTime);
            if (canConvert)
                dataService.SetCloseTime(closeTime);
        }

        private void SetRepeatCount()
        {
            int repeatCount;
            var canConvert = Int32.TryParse(NewRepeatCountString, out repeatCount);
            if (canConvert)
                dataService.SetRepeatCount(repeatCount);
        }

        #endregion Commands

        #region Messengers

        private void RegistMesserger()
        {
            // Each handler is registered with this view model as recipient. Refresh requests,
            // profile requests, connection changes and status text from other components arrive
            // through these handlers.
            messenger.Register<GetDeviceValueArgs>(this, GetDeviceValue);
            messenger.Register<LoadProfileEventArgs>(this, OnLoadProfile);
            messenger.Register<SaveProfileEventArgs>(this, OnSaveProfile);
            messenger.Register<DeviceConnectedArgs>(this, ApplyIsConnected);
            messenger.Register<DeviceConnectingArgs>(this, ApplyIsConnecting);
            messenger.Register<StatusMessageArgs>(this, OnStatusMessageReceived);
        }

        private void OnSaveProfile(SaveProfileEventArgs e)
        {
            // Every value comes from the cache, so a value just sent to the device is saved only
            // after a refresh has read it back.
            var profile = new DeviceProfileModel
            {
                ProductName = ThorlabsProduct.ProductName,
                Mode = RunMode,
                Trigger = TriggerMode,
                OpenTime = model.OpenTime,
                CloseTime = model.CloseTime,
                RepeatCount = model.RepeatCount,

            };

            // SaveProfile returns a boolean, which selects the localized status text.
            if (RepositoryManager.SaveProfile(profile))
            {
                StatusMessage = localizationService.GetString("SaveProfileSuccess");
            }
            else
            {
                StatusMessage = localizationService.GetString("SaveProfileFailed");
            }
        }

        private void OnLoadProfile(LoadProfileEventArgs e)
        {
            // Loading is refused, with no message, while disconnected or while the interlock is
            // tripped.
            if (!AllowChange) return;

            DeviceProfileModel profile;
            var loadResult = LoadProfile(out profile);
            // LoadProfile returns -1 when the dialog is cancelled, which ends the load silently.
            // It returns 1 when the file could not be deserialized.
            if (loadResult == -1)
            {
                return;
            }
            if (loadResult == 1 || profile == null)
            {
                System.Windows.MessageBox.Show(localizationService.GetString("LoadProfileWrongParameter"));
                StatusMessage = localizationService.GetString("LoadProfileWrongParameter");
                return;
            }

            // IsValidProfile returns 1 for another product and 2 for an out-of-range value. Both
            // cases are shown in a message box and on the status line.
            int profileValidation = IsValidProfile(profile);
            if (profileValidation == 1)
            {
                System.Windows.MessageBox.Show(localizationService.GetString("LoadProfileWrongProduct"));
                StatusMessage = localizationService.GetString("LoadProfileWrongProduct");
                return;
            }
            if (profileValidation == 2)
            {
                System.Windows.MessageBox.Show(localizationService.GetString("LoadProfileWrongParameter"));
                StatusMessage = localizationService.GetString("LoadProfileWrongParameter");
                return;
            }

            try
            {
                // The data service lock is held for the whole write sequence and released in
                // finally, even when a setter throws.
                dataService.GetLocker();

                // Mode and trigger are written first, and each setter disables a running shutter.
                // The times and count then go through the text setters, which send only values
                // that differ from the cache. The explicit notifications are needed because those
                // setters raise nothing for valid input.
                RunMode = profile.Mode;
                RaisePropertyChanged("RunMode");
                // A trigger outside 0 and 1 passes validation, and the setter then ignores it.
                TriggerMode = profile.Trigger;
                RaisePropertyChanged("TriggerMode");
                NewOpenTimeString = profile.OpenTime.ToString();
                RaisePropertyChanged("NewOpenTimeString");
                NewCloseTimeString = profile.CloseTime.ToString();
                RaisePropertyChanged("NewCloseTimeString");
                NewRepeatCountString = profile.RepeatCount.ToString();                
                RaisePropertyChanged("NewRepeatCountString");

                StatusMessage = localizationService.GetString("LoadProfileSuccess");
            }
            catch (Exception ex)
            {
                // Any failure while writing sets the failed status and is logged; settings already
                // sent stay on the device.
                StatusMessage = localizationService.GetString("LoadProfileFailed");
                LogHelper.Error("OnLoadProfile() failed. " + ex.Message);
            }
            finally
            {
                dataService.ReleaseLocker();
            }
        }

        private int LoadProfile(out DeviceProfileModel profile)
        {
            // Returns 0 on success, -1 on cancel and 1 on a deserialization error. The dialog
            // opens in the remembered folder, or in the user's documents folder.
            string iniDir = GetCurrentDirectory();

            var serializer = new XmlSerializer(typeof(DeviceProfileModel));
            // DTD processing is prohibited and no resolver is set, so the reader neither processes
            // a DOCTYPE nor fetches external resources.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            var ofd = new OpenFileDialog()
            {
                InitialDirectory = iniDir,
                Filter = "Xml files (*.xml)|*.xml;"
            };

            // ShowDialog returns a nullable bool, and false is treated as cancel.
            if (!ofd.ShowDialog().Value)
            {
                profile = null;

                return -1;
            }

            using (var fileStream = new FileStream(ofd.FileName, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read))
            {
                try
                {
                    // Any exception from deserialization, such as malformed XML or a wrong root
                    // element, gives 1.
                    profile = (DeviceProfileModel)serializer.Deserialize(XmlReader.Create(fileStream, readerSettings));
                }
                catch (Exception)
                {
                    profile = null;

                    return 1;
                }
            }

            // The folder is remembered only after a successful load, by cutting the path at its
            // last backslash: D:\data\p.xml becomes D:\data.
            iniDir = ofd.FileName.Substring(0, ofd.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(iniDir);

            return 0;
        }

        private string GetCurrentDirectory()
        {
            string path;

            // A stored folder is used only if it exists and passes HasWritePrivilege; otherwise
            // the user's documents folder is the start.
            if (ThorlabsProduct.PersonalizationConfig.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                var tempDirectory = ThorlabsProduct.PersonalizationConfig.AppSettings.Settings["currentDirectory"].Value;

                if (HasWritePrivilege(tempDirectory))
                    path = tempDirectory;
                else
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
                path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            return path;
        }

        private bool HasWritePrivilege(string dirpath)
        {
            bool allow = false;
            bool deny = false;

            // A null or missing folder counts as not writable.
            if (dirpath == null || !Directory.Exists(dirpath)) return false;

            DirectoryInfo dinfo = new DirectoryInfo(dirpath);
            System.Security.AccessControl.DirectorySecurity dSecurity = dinfo.GetAccessControl();
            if (dSecurity == null) return false;

            // A rule counts only if it grants all three rights. A rule granting Write alone fails
            // the mask test, because CreateFiles and CreateDirectories are missing.
            const int WRITE_RIGHTS = (int)(System.Security.AccessControl.FileSystemRights.CreateDirectories
                                                            | System.Security.AccessControl.FileSystemRights.CreateFiles
                                                            | System.Security.AccessControl.FileSystemRights.Write);


            // Both explicit and inherited rules are read, with identities given as security
            // identifiers.
            var rules = dSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier)).Cast<System.Security.AccessControl.FileSystemAccessRule>()
                                   .Where(rule => (WRITE_RIGHTS & (int)rule.FileSystemRights) == WRITE_RIGHTS);

            foreach (var rule in rules)
            {
                switch (rule.AccessControlType)
                {
                    case System.Security.AccessControl.AccessControlType.Allow:
                        allow = true;
                        break;
                    case System.Security.AccessControl.AccessControlType.Deny:
                        deny = true;
                        break;
                };
            }
            // Returns true only with at least one matching Allow and no matching Deny. A folder
            // with no matching rule counts as not writable.
            return (allow && !deny);
        }

        private void SetCurrentDirectory(string currentDirectory)
        {
            var config = ThorlabsProduct.PersonalizationConfig;
            // The key is updated when present and added otherwise, so only one currentDirectory
            // entry exists.
            if (config.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                config.AppSettings.Settings["currentDirectory"].Value = currentDirectory;
            }
            else
            {
                config.AppSettings.Settings.Add("currentDirectory", currentDirectory);
            }

            try
            {
                // Only modified settings are written. A save failure is logged, not thrown, so the
                // load still counts as successful.
                config.Save(System.Configuration.ConfigurationSaveMode.Modified);
            }
            catch (Exception e)
            {
                LogHelper.Error("Configuration Save Failed!", e);
            }
        }

        private int IsValidProfile(DeviceProfileModel profile)
        {
            // A missing or different product name gives 1; this is checked before the ranges.
            if (profile.ProductName == null || !profile.ProductName.Equals(ThorlabsProduct.ProductName))
            {
                return 1;
            }

            // Examples: OpenTime 0, CloseTime 1000000 or RepeatCount 100 gives 2, since the limits
            // are 1 to 999999 and 1 to 99. Trigger is not checked here.
            if (profile.Mode < 1 || profile.Mode > 5 || profile.OpenTime < SC10Product.MinOpenCloseTime || profile.OpenTime > SC10Product.MaxOpenCloseTime || profile.CloseTime < SC10Product.MinOpenCloseTime || profile.CloseTime > SC10Product.MaxOpenCloseTime
                || profile.RepeatCount < SC10Product.MinRepeatCount || profile.RepeatCount > SC10Product.MaxRepeatCount)
            {
                return 2;
            }

            return 0;
        }

        private void ApplyIsConnected(DeviceConnectedArgs e)
        {
            // Copies the flag from the message; the setter raises a change only when the value
            // differs.
            IsConnected = e.IsConnected;         
        }

        private void ApplyIsConnecting(DeviceConnectingArgs e)
        {
            IsConnecting = e.IsConnecting;
        }

        private void OnStatusMessageReceived(StatusMessageArgs e)
        {
            StatusMessage = e.Message;
        }
        #endregion
    }
}
