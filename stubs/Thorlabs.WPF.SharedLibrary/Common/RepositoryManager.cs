// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): saves a device profile as an XML file.
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;
using Thorlabs.WPF.SharedLibrary.Logger;

namespace Thorlabs.WPF.SharedLibrary.Common
{
    public static class RepositoryManager
    {
        public static bool SaveProfile(object profile)
        {
            var dialog = new SaveFileDialog { Filter = "Xml files (*.xml)|*.xml", DefaultExt = ".xml" };
            if (dialog.ShowDialog() != true)
            {
                return false;
            }
            try
            {
                using (var stream = File.Create(dialog.FileName))
                {
                    new XmlSerializer(profile.GetType()).Serialize(stream, profile);
                }
                return true;
            }
            catch (Exception e)
            {
                LogHelper.Error("SaveProfile failed.", e);
                return false;
            }
        }
    }
}
