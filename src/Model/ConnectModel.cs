/*
 * Bindable holder for connection details that raises PropertyChanged after every assignment; port,
 * description, serial number and baud rate are all kept as text.
 */
using System.ComponentModel;

namespace Thorlabs.WPF.SC10.Model
{
    public class ConnectModel : INotifyPropertyChanged
    {
        private string _port;

        public string Port
        {
            get { return _port; }
            set
            {
                // The notification fires even when the new value equals the old one, so bound
                // views refresh on every set.
                _port = value;
                RaisePropertyChanged("Port");
            }
        }

        private string _description;

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        private string _serialNo;

        public string SerialNo
        {
            get { return _serialNo; }
            set
            {
                _serialNo = value;
                RaisePropertyChanged("SerialNo");
            }
        }
        /// <summary>
        /// Baud rate is a string here, unlike the int BaudRate in ControllerModel.
        /// </summary>
        private string _baudRate;

        public string BaudRate
        {
            get { return _baudRate; }
            set
            {
                _baudRate = value;
                RaisePropertyChanged("BaudRate");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so other code can raise a notification for any property name; the null check
        /// skips the call when nobody has subscribed.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
