/*
 * Lists SC10 ports for the host and creates plugin instances. GetPorts reads a comma-separated
 * list from the generic device command provider and filters it. GetAvailableDevices joins the kept
 * entries back into one comma-separated string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Thorlabs.PluginInterfaces;
using Thorlabs.WPF.SC10.Extension;

namespace Thorlabs.WPF.SC10.Plugin
{
    public class SC10PluginEntry : PluginEntry
    {
        public override int GetAvailableDevices(out string devices)
        {
            var ports = GetPorts();

            devices = "";
            foreach (var port in ports)
            {
                devices = devices + port + ",";
            }
            devices = devices.TrimEnd(',');

            // Returns 1 in every case, even when no port is found and devices is empty.
            return 1;
        }

        public override DevicePlugin CreatePlugin()
        {
            return new SC10Plugin(false);
        }

        private List<string> GetPorts()
        {
            var portList = new List<string>();
            string[] resultArray = null;
            try
            {
                var data = new byte[2048];
                GenericDeviceCommandProvider.Instance.List(data, 2048);
                // Only the first 2047 bytes are decoded, and trailing nulls are trimmed. An
                // exception from List is swallowed and gives an empty list.
                resultArray = Encoding.UTF8.GetString(data, 0, 2047).TrimEnd('\0').Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch { }
            if (resultArray == null || resultArray.Length == 0) return portList;

            var result = resultArray.Where(result_ => !result_.StartsWith("\0", StringComparison.Ordinal)).ToList();
            if (result != null)
            {
                // Keeps every second entry, starting from the first: for a,b,c,d only a and c are
                // reported.
                for (var i = 0; i < result.Count; i += 2)
                {
                    portList.Add(result[i]);
                }
            }

            return portList;
        }
    }
}
