// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary). It stands in for the vendor's update server,
// which can't be reached: the latest version and its installer come from a local feed file,
// <Update Version="x.y.z.w" Installer="path" />, that the setting "updateFeed" of PersonalizationConfig names.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Thorlabs.WPF.SharedLibrary.SoftwareUpdate
{
    public class SoftwareUpdateService
    {
        public const string FeedSetting = "updateFeed";
        private string _installer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SoftwareUpdateService()
        {
            CurVersion = Assembly.GetCallingAssembly().GetName().Version.ToString();
        }

        public string CurVersion { get; private set; }

        public string LatestVersion { get; private set; }

        public bool IsUpdateAvailable()
        {
            var feed = ThorlabsProduct.PersonalizationConfig.AppSettings.Settings[FeedSetting];
            if (feed == null)
            {
                throw new FileNotFoundException("No update feed is set: " + FeedSetting);
            }
            var update = XDocument.Load(feed.Value).Root;
            LatestVersion = update.Attribute("Version").Value;
            _installer = update.Attribute("Installer").Value;
            return new Version(LatestVersion) > new Version(CurVersion);
        }

        public void DownloadUpdate()
        {
            Process.Start(_installer);
        }
    }
}
