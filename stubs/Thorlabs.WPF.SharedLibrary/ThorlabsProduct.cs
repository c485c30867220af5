// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): the product's names, folders and settings.
using System;
using System.Configuration;
using System.IO;

namespace Thorlabs.WPF.SharedLibrary
{
    public static class ThorlabsProduct
    {
        private static readonly Lazy<Configuration> _personalizationConfig = new Lazy<Configuration>(() =>
            ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(GetLocalApplicationDataDir(), "Personalization.config") },
                ConfigurationUserLevel.None));

        public static string WorkDirectory { get; set; }

        public static string InstallDirectory { get; set; }

        public static string SerialNo { get; set; }

        public static string HardwareVersion { get; set; }

        public static string ProductName
        {
            get { return "SC10"; }
        }

        public static string ProductShortDisplayName
        {
            get { return "SC10"; }
        }

        public static string ProductIcoUri
        {
            get { return "pack://application:,,,/Thorlabs.WPF.SC10;component/Resources/SC10.ico"; }
        }

        public static string HelpDocUri
        {
            get { return Path.Combine(InstallDirectory ?? string.Empty, "Help"); }
        }

        public static Configuration PersonalizationConfig
        {
            get { return _personalizationConfig.Value; }
        }

        public static string GetLocalApplicationDataDir()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Thorlabs", ProductName);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
