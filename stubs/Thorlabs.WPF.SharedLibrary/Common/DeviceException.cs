// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): the error of a failed device call.
using System;

namespace Thorlabs.WPF.SharedLibrary.Common
{
    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message)
        {
        }
    }
}
