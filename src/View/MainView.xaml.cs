/*
 * Code-behind for the main control: it creates a MainViewModel as its DataContext and pushes user
 * input into it. The time and repeat-count text boxes commit their text to the view model only
 * when Return is released, then reselect the text for the next entry. Text boxes select all their
 * text on focus and use Tag as a flag so the following mouse click does not undo that selection.
 * Run-mode radio buttons are translated into RunMode values 1 to 5. A save-dialog helper loops
 * until a writable path is chosen or the dialog is cancelled.
 */
using Thorlabs.WPF.SC10.ViewModel;
using Thorlabs.WPF.SharedLibrary.Control;
using Unity.ServiceLocation;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Thorlabs.WPF.SC10.View
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        private MainViewModel vm;

        public MainView(bool isStandAlone, UnityServiceLocator LocalServiceLocator)
        {
            this.InitializeComponent();
            vm = new MainViewModel(isStandAlone, LocalServiceLocator);
            this.DataContext = vm;
        }

        /// <summary>
        /// The dialog opens at the user's Desktop folder and shows only the caller's filter, for
        /// example "Text|*.txt".
        /// </summary>
        public SaveFileDialog CreateFileDialog(string filter)
        {
            var saveFiledialog = new SaveFileDialog
            {
                Filter = filter,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };
            return saveFiledialog;
        }

        /// <summary>
        /// Keeps reopening the same dialog while the chosen file fails IsFileGoodForWriting. It
        /// returns true with the path, or false with path left null once the user cancels.
        /// </summary>
        private bool GetAndCheckPath(string filter, out string path)
        {
            bool ret = false;
            bool isChecked = false;
            var saveFiledialog = this.CreateFileDialog(filter);
            path = null;

            while (!isChecked)
            {
                if (saveFiledialog.ShowDialog() == true)
                {
                    if (IsFileGoodForWriting(saveFiledialog.FileName))
                    {
                        path = saveFiledialog.FileName;
                        isChecked = true;
                        ret = true;
                    }
                    else
                    {
                        MessageBox.Show("File is inaccesible for writing or you can not create file in this location, please choose another one.");
                    }
                }
                else
                {
                    isChecked = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Probes the file by opening it with FileShare.None, so a file held open elsewhere throws
        /// and the method returns false. Because of OpenOrCreate, a file that does not exist yet is
        /// created empty by this check.
        /// </summary>
        public static bool IsFileGoodForWriting(String filePath)
        {
            FileStream stream = null;
            FileInfo fileInfo = new FileInfo(filePath);

            try
            {
                stream = fileInfo.Open(FileMode.OpenOrCreate, FileAccess.Read, FileShare.None);
            }
            catch (Exception)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                return false;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return true;
        }

        private void OpenTimeTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only Return commits the text; any other key leaves the view model unchanged.
            if (e.Key == Key.Return)
            {
                TextBox tb = sender as TextBox;
                vm.NewOpenTimeString = tb.Text;
                tb.SelectAll();
            }
            base.OnPreviewKeyUp(e);
        }

        private void CloseTimeTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tb = sender as TextBox;
                vm.NewCloseTimeString = tb.Text;
                tb.SelectAll();
            }
            base.OnPreviewKeyUp(e);
        }

        private void RepeatCountTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tb = sender as TextBox;
                vm.NewRepeatCountString = tb.Text;
                tb.SelectAll();
            }
            base.OnPreviewKeyUp(e);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).Tag = true;
            (sender as TextBox).SelectAll();
        }

        private void TextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // TextBox may cancel the focus event before the mouse up evnet, and cause the "select all" to fail
            TextBox tb = sender as TextBox;
            // Tag is true only for the click that gave the box focus, so later clicks place the
            // caret normally instead of reselecting.
            if ((bool)tb.Tag)
            {
                tb.SelectAll();
            }
            tb.Tag = false;
        }

        /// <summary>
        /// Gives the switch keyboard focus on click, which moves focus away from any text box being
        /// edited.
        /// </summary>
        private void ThorlabsToggleSwitch_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        { 
            (sender as ThorlabsToggleSwitch).Focus();
        }

        private void OnRunModeChanged(object sender, RoutedEventArgs e)
        {
            // The buttons are checked in this order and the first checked one wins: Manual 1, Auto
            // 2, Single 3, Repeat 4, External 5. If none is checked, RunMode is left unchanged.
            if (ManualModeRadioButton.IsChecked == true)
            {
                vm.RunMode = 1;
            }
            else if (AutoModeRadioButton.IsChecked == true)
            {
                vm.RunMode = 2;
            }
            else if (SingleModeRadioButton.IsChecked == true)
            {
                vm.RunMode = 3;
            }
            else if (RepeatModeRadioButton.IsChecked == true)
            {
                vm.RunMode = 4;
            }
            else if (ExternalModeRadioButton.IsChecked == true)
            {
                vm.RunMode = 5;
            }
        }

    }
}
