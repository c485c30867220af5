// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): the strings of the product in en-US and zh-CN,
// read from Resources/Languages.xml.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Xml.Linq;

namespace Thorlabs.WPF.SharedLibrary.Localization
{
    public interface ILocalizationService
    {
        Language CurrentLanguage { get; }

        string GetString(string key);

        void SetLanguage(string languageName);
    }

    public static class LocalizationServiceExtensions
    {
        public static Binding GetBindingExpress(this ILocalizationService service, string key)
        {
            return new Binding("[" + key + "]") { Source = service, Mode = BindingMode.OneWay };
        }
    }

    public class Language
    {
        public string LanguageName { get; set; }

        public Dictionary<string, string> Strings { get; set; }
    }

    public class LocalizationService : ILocalizationService, INotifyPropertyChanged
    {
        private static readonly LocalizationService _instance = new LocalizationService();

        private LocalizationService()
        {
            using (var stream = GetType().Assembly.GetManifestResourceStream("Thorlabs.WPF.SharedLibrary.Resources.Languages.xml"))
            {
                Languages = XDocument.Load(stream).Root.Elements("Language").Select(language => new Language
                {
                    LanguageName = language.Attribute("Name").Value,
                    Strings = language.Elements("String").ToDictionary(s => s.Attribute("Key").Value, s => s.Value)
                }).ToList();
            }
            CurrentLanguage = Languages[0];
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<Language> Languages { get; private set; }

        public Language CurrentLanguage { get; private set; }

        public string this[string key]
        {
            get { return GetString(key); }
        }

        public static LocalizationService GetInstance()
        {
            return _instance;
        }

        public string GetString(string key)
        {
            string value;
            return CurrentLanguage.Strings.TryGetValue(key, out value) ? value : key;
        }

        public void SetLanguage(string languageName)
        {
            var language = Languages.FirstOrDefault(l => l.LanguageName == languageName);
            if (language == null)
            {
                return;
            }
            CurrentLanguage = language;
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("Item[]"));
            }
        }
    }
}
