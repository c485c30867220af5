// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): the Language page of the options window.
using System.Windows.Controls;

namespace Thorlabs.WPF.SharedLibrary.Localization
{
    public class LocalizationOption : UserControl
    {
        public LocalizationOption()
        {
            var service = LocalizationService.GetInstance();
            var languages = new ListBox { ItemsSource = service.Languages, DisplayMemberPath = "LanguageName", SelectedItem = service.CurrentLanguage };
            languages.SelectionChanged += (sender, e) => service.SetLanguage(((Language)languages.SelectedItem).LanguageName);
            Content = languages;
        }
    }
}
