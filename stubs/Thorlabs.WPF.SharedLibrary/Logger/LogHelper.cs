// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): appends errors to log.txt in the product's folder.
using System;
using System.IO;

namespace Thorlabs.WPF.SharedLibrary.Logger
{
    public static class LogHelper
    {
        private static readonly object _lock = new object();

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
                File.AppendAllText(Path.Combine(ThorlabsProduct.GetLocalApplicationDataDir(), "log.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ERROR " + text + Environment.NewLine);
            }
        }
    }
}
