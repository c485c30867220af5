/*
 * Serializable profile of a product's mode, trigger, open time, close time and repeat count, with
 * no validation.
 */
using System;

namespace Thorlabs.WPF.SC10.Model
{
    [Serializable()]
    public class DeviceProfileModel
    {
        public String ProductName { get; set; }

        public int Mode { get; set; }

        public int Trigger { get; set; }

        public int OpenTime { get; set; }

        public int CloseTime { get; set; }

        public int RepeatCount { get; set; }
    }
}
