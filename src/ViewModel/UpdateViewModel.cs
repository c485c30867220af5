using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Thorlabs.WPF.SharedLibrary.Localization;
using Thorlabs.WPF.SharedLibrary.Logger;
using Thorlabs.WPF.SharedLibrary.SoftwareUpdate;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Thorlabs.WPF.SC10.ViewModel
{
    public class UpdateViewModel : ViewModelBase
    {
        private ILocalizationService _localizationService;
        SoftwareUpdateService softwareUpdateService;

        /// <summary>
        ///  The status, if it already send updata request
        /// </summary>
        private bool _isrequesting = false;

        /// <summary>
        ///  The status, if software update is enable
        /// </summary>
        private bool _isDownloadSoftwareEnable = false;
        public bool IsDownloadSoftwareEnable
        {
            get { return _isDownloadSoftwareEnable; }
            set
            {
                if (_isDownloadSoftwareEnable == value) return;
                _isDownloadSoftwareEnable = value;
                RaisePropertyChanged("IsDownloadSoftwareEnable");
            }
        }

        /// <summary>
        /// The content showed in UI
        /// </summary>
        private string _softwareStatus;
        public string SoftwareStatus
        {
            get { return _softwareStatus; }
            set
            {
                if (_softwareStatus == value) return;
                _softwareStatus = value;
                RaisePropertyChanged("SoftwareStatus");
            }
        }

        /// <summary>
        /// The current software version
        /// </summary>
        private string _currentSoftwareVersion;
        public string CurrentSoftwareVersion
        {
            get { return _currentSoftwareVersion; }
            set
            {
                if (_currentSoftwareVersion == value) return;
                _currentSoftwareVersion = value;
                RaisePropertyChanged("CurrentSoftwareVersion");
            }
        }

        /// <summary>
        /// The latest software version
        /// </summary>
        private string _latestSoftwareVersion;
        public string LatestSoftwareVersion
        {
            get { return _latestSoftwareVersion; }
            set
            {
                if (_latestSoftwareVersion == value) return;
                _latestSoftwareVersion = value;
                RaisePropertyChanged("LatestSoftwareVersion");
            }
        }

        /// <summary>
        /// When click "Check now", the check software update request will send
        /// </summary>
        public ICommand CheckSoftwareUpdateCommand { get; private set; }

        /// <summary>
        ///  When click "Update Now", the download software update request will send
        /// </summary>
        public ICommand DownloadSoftwareUpdateCommand { get; private set; }

        public UpdateViewModel()
        {
            CheckSoftwareUpdateCommand = new RelayCommand(this.OnCheckSoftwareUpdate);
            DownloadSoftwareUpdateCommand = new RelayCommand(this.OnDownloadSoftwareUpdate);

            softwareUpdateService = new SoftwareUpdateService();
            _localizationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILocalizationService>();

            //when open software update UI , check the software version
            OnCheckSoftwareUpdate();
        }

        /// <summary>
        /// the check software update request triger function
        /// </summary>
        private void OnCheckSoftwareUpdate()
        {
            //if already sent, return
            if (_isrequesting)
            {
                return;
            }
            _isrequesting = true;

            //if not sent, check it.
            Task.Factory.StartNew(() =>
            {
                //get the current software version
                CurrentSoftwareVersion = softwareUpdateService.CurVersion;

                if (softwareUpdateService.IsUpdateAvailable())
                {

                    SoftwareStatus = _localizationService.GetString("CanUpdate");
                    IsDownloadSoftwareEnable = true;
                    
                }
                else
                {

                    SoftwareStatus = _localizationService.GetString("LatestVersionMsg");
                    IsDownloadSoftwareEnable = false;

                }
                LatestSoftwareVersion = softwareUpdateService.LatestVersion;
                _isrequesting = false;

            }).ContinueWith((t) =>
            {
                // Network unavailable
                SoftwareStatus = _localizationService.GetString("VersionNotFound");
                IsDownloadSoftwareEnable = false;
                LatestSoftwareVersion = "";
                _isrequesting = false;
                t.Exception.Handle(x => true);
            }, TaskContinuationOptions.NotOnRanToCompletion);
        }



        /// <summary>
        /// the download software update request triger function
        /// </summary>
        private void OnDownloadSoftwareUpdate() 
        {

            
            ThreadPool.QueueUserWorkItem(x =>
            {
                try
                {
                    softwareUpdateService.DownloadUpdate();
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            });

         }
    }
}
