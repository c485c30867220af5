// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): appends errors to log.txt in the product's folder.
using System;
using System.IO;

namespace Thorlabs.WPF.SharedLibrary.Logger
{
    public static class LogHelper
    {
        private static readonly object _lock = new object();

        internal static string LogPath
        {
            get { return Path.Combine(ThorlabsProduct.GetLocalApplicationDataDir(), "log.txt"); }
        }

        public static void Error(string message)
        {
            Write(message);
        }

        public static void Error(Exception exception)
        {
            Write(exception.ToString());
        }

        public static void Error(string message, Exception exception)
        {
            Write(message + Environment.NewLine + exception);
        }

        private static void Write(string text)
        {
            lock (_lock)
            {
                File.AppendAllText(LogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ERROR " + text + Environment.NewLine);
            }
        }
    }
}
