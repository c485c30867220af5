using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Thorlabs.PluginInterfaces;
using Thorlabs.WPF.SC10.Model;
using Thorlabs.WPF.SC10.Plugin;
using Thorlabs.WPF.SC10.ViewModel;
using Thorlabs.WPF.SharedLibrary;
using Thorlabs.WPF.SharedLibrary.Common;
using Thorlabs.WPF.SharedLibrary.Localization;
using Thorlabs.WPF.SharedLibrary.SoftwareUpdate;
using Xunit;

namespace Thorlabs.WPF.SC10.Tests
{
    public class JobTests
    {
        [Fact]
        public void FindDevicesListsBothSimulatedPorts()
        {
            string devices;
            // The call returns 1 even though two ports are found. The ports come back in one
            // comma-separated string.
            Assert.Equal(1, new SC10PluginEntry().GetAvailableDevices(out devices));
            Assert.Equal("COM3,COM4", devices);

            // the connect window lists each device as a ConnectModel, and its binding listens through INotifyPropertyChanged
            var changed = new List<string>();
            var device = new ConnectModel();
            ((INotifyPropertyChanged)device).PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            device.Port = "COM3";
            device.Description = "SC10";
            // Notifications must arrive in the order the properties were assigned. A setter that
            // raised nothing would be missing from the list.
            Assert.Equal(new[] { "Port", "Description" }, changed);
        }

        [Fact]
        public void ConnectChecksTheIdKeepsTheHardwareVersionAndStartsPolling()
        {
            using (var plugin = new PluginServices())
            {
                plugin.Connect();
                Assert.True(plugin.ToolBar.IsConnected);
                // Connect stores the port name as SerialNo and the device's id reply as
                // HardwareVersion.
                Assert.Equal("COM3", ThorlabsProduct.SerialNo);
                Assert.Equal("THORLABS SC10 VERSION 1.0.7", ThorlabsProduct.HardwareVersion);
                // The main view model learns of the connection only through polling. RunMode != 0
                // shows that at least one poll has filled in the values.
                PluginServices.WaitFor(() => plugin.Main.IsConnected && plugin.Main.RunMode != 0);
            }
        }

        [Fact]
        public void ConnectFailsOnAnUnknownOrMissingPort()
        {
            using (var plugin = new PluginServices())
            {
                string error;
                // COM9 is not one of the simulated ports, COM3 and COM4.
                Assert.False(plugin.ToolBar.Connect("COM9", 115200, out error));
                Assert.Equal("Open COM9 failed", error);
                // A null port gives a different message than an unknown one.
                Assert.False(plugin.ToolBar.Connect(null, 115200, out error));
                Assert.Equal("PortNumber not found", error);
                Assert.False(plugin.ToolBar.IsConnected);
            }
        }

        [Fact]
        public void PollingShowsTheDeviceValues()
        {
            using (var plugin = new PluginServices())
            {
                plugin.Connect();
                var device = plugin.DataService;
                // The enable state expected after the toggle below.
                var enabled = !device.GetEnableState();
                device.ToggleEnable();
                device.SetMode(4);
                device.SetOpenTime(120);
                device.SetCloseTime(340);
                device.SetRepeatCount(7);
                device.SetTriggerMode(1);
                var vm = plugin.Main;
                // Every value is written to the device directly, so the view model can only see
                // them through polling.
                PluginServices.WaitFor(() => vm.RunMode == 4 && vm.OpenTimeString == "120" && vm.CloseTimeString == "340"
                    && vm.RepeatCountString == "7" && vm.TriggerMode == 1 && vm.IsEnabled == enabled && vm.IsShutterOpen == enabled);
                Assert.Equal(enabled, plugin.ToolBar.IsRunning);
            }
        }

        [Fact]
        public void RunModeIsSetWithinOneToFiveAndDisablesTheShutterFirst()
        {
            using (var plugin = new PluginServices())
            {
                plugin.Connect();
                var device = plugin.DataService;
                device.SetMode(1);
                if (!device.GetEnableState())
                {
                    device.ToggleEnable();
                }
                PluginServices.WaitFor(() => plugin.Main.RunMode == 1 && plugin.Main.IsEnabled);
                // Setting RunMode writes to the device at once and disables the shutter, without
                // waiting for a poll.
                plugin.Main.RunMode = 5;
                Assert.Equal(5, device.GetMode());
                Assert.False(device.GetEnableState());
                PluginServices.WaitFor(() => plugin.Main.RunMode == 5);
                // 6 and 0 are outside 1..5 and leave the device's mode at 5.
                plugin.Main.RunMode = 6;
                plugin.Main.RunMode = 0;
                Assert.Equal(5, device.GetMode());
            }
        }

        [Fact]
        public void TriggerModeIsSetWithinZeroToOne()
        {
            using (var plugin = new PluginServices())
            {
                plugin.Connect();
                plugin.DataService.SetTriggerMode(0);
                // Waits for a poll first, so a later poll can't overwrite the value set next with
                // an older one.
                PluginServices.WaitFor(() => plugin.Main.TriggerMode == 0 && plugin.Main.RunMode != 0);
                plugin.Main.TriggerMode = 1;
                Assert.Equal(1, plugin.DataService.GetTriggerMode());
                // 2 is outside 0..1, so the device keeps 1.
                plugin.Main.TriggerMode = 2;
                Assert.Equal(1, plugin.DataService.GetTriggerMode());

                // as a profile loads: run mode, then trigger mode, on an enabled shutter before the polling reads it again
                if (!plugin.DataService.GetEnableState())
                {
                    plugin.DataService.ToggleEnable();
                }
                PluginServices.WaitFor(() => plugin.Main.IsEnabled && plugin.Main.TriggerMode == 1);
                // With polling stopped, the view model still believes the shutter is enabled, as
                // during a profile load.
                plugin.PoolingService.StopPooling();
                // Always a mode in 1..5 that differs from the current one, e.g. 5 gives 1 and 3
                // gives 4.
                plugin.Main.RunMode = plugin.Main.RunMode % 5 + 1;
                plugin.Main.TriggerMode = 0;
                Assert.Equal(0, plugin.DataService.GetTriggerMode());
                // The mode change disabled the shutter, and the trigger mode still reached the
                // device.
                Assert.False(plugin.DataService.GetEnableState());
            }
        }

        [Fact]
        public void OpenAndCloseTimesAreSetAndTextIsRefused()
        {
            using (var plugin = new PluginServices())
            {
                plugin.Connect();
                var device = plugin.DataService;
                var vm = plugin.Main;
                device.SetOpenTime(100);
                device.SetCloseTime(100);
                PluginServices.WaitFor(() => vm.OpenTimeString == "100" && vm.CloseTimeString == "100");
                // Each accepted new value is written to the device immediately.
                vm.NewOpenTimeString = "250";
                vm.NewCloseTimeString = "650";
                Assert.Equal(250, device.GetOpenTime());
                Assert.Equal(650, device.GetCloseTime());

                // Changes the device behind the view model. The Set commands must resend the
                // pending new values, 250 and 650.
                device.SetOpenTime(100);
                device.SetCloseTime(100);
                vm.SetOpenTimeCommand.Execute(null);
                vm.SetCloseTimeCommand.Execute(null);
                Assert.Equal(250, device.GetOpenTime());
                Assert.Equal(650, device.GetCloseTime());

                PluginServices.WaitFor(() => vm.OpenTimeString == "250" && vm.CloseTimeString == "650");
                // Text that is not a number, including an empty string, is refused. The last
                // accepted value stays.
                vm.NewOpenTimeString = "abc";
                vm.NewCloseTimeString = "";
                Assert.Equal("250", vm.NewOpenTimeString);
                Assert.Equal("650", vm.NewCloseTimeString);
            }
        }

        [Fact]
        public void RepeatCountIsSetAndTextIsRefused()
        {
            using (var plugin = new PluginServices())
            {
                plugin.Connect();
                var device = plugin.DataService;
                var vm = plugin.Main;
                device.SetRepeatCount(1);
                PluginServices.WaitFor(() => vm.RepeatCountString == "1");
                // Same rules as the open and close times: written at once, resent by the command,
                // text refused.
                vm.NewRepeatCountString = "12";
                Assert.Equal(12, device.GetRepeatCount());
                device.SetRepeatCount(1);
                vm.SetRepeatCountCommand.Execute(null);
                Assert.Equal(12, device.GetRepeatCount());
                PluginServices.WaitFor(() => vm.RepeatCountString == "12");
                vm.NewRepeatCountString = "x";
                Assert.Equal("12", vm.NewRepeatCountString);
            }
        }

        [Fact]
        public void EnableTogglesTheShutter()
        {
            using (var plugin = new PluginServices())
            {
                plugin.Connect();
                var enabled = !plugin.DataService.GetEnableState();
                plugin.Main.ToggleEnableCommand.Execute(null);
                Assert.Equal(enabled, plugin.DataService.GetEnableState());
                PluginServices.WaitFor(() => plugin.Main.IsEnabled == enabled && plugin.Main.IsShutterOpen == enabled);
            }
        }

        [Fact]
        public void SdkListsTheActionsAndEnables()
        {
            using (var plugin = new PluginServices())
            {
                plugin.Connect();
                var sdk = new SC10SDK(plugin.Locator);
                var actions = JsonConvert.DeserializeObject<List<DeviceAction>>(sdk.GetActions());
                // SetOpenTime's bounds match the 1..999999 the main view model clamps to.
                Assert.Equal(14, actions.Count);
                var openTime = actions.Single(a => a.Name == "SetOpenTime").Parameters.Single();
                Assert.Equal(new[] { 1.0, 999999.0 }, new[] { openTime.Min, openTime.Max });
                Assert.Equal(BaseType.Enum, actions.Single(a => a.Name == "GetMode").ReturnType);

                double before, after;
                sdk.InvokeQueryAction("GetEnable", out before);
                // "Enable" toggles the shutter and needs no argument. GetEnable reports 1 or 0, so
                // 1 - before is the toggled state, e.g. 0 gives 1.
                sdk.InvokeNonQueryAction("Enable", "");
                sdk.InvokeQueryAction("GetEnable", out after);
                Assert.Equal(1 - before, after);
                Assert.Equal(plugin.DataService.GetEnableState() ? 1 : 0, after);

                // An unknown action throws a plain Exception whatever the parameter type.
                // Assert.Throws needs the exact type, so a subclass would fail here.
                Assert.Throws<Exception>(() => sdk.InvokeNonQueryAction("Fly", 1));
                Assert.Throws<Exception>(() => sdk.InvokeNonQueryAction("Fly", ""));
                Assert.Throws<Exception>(() => sdk.InvokeQueryAction("Fly", out before));
            }
        }

        [Theory]
        [InlineData("SetMode", "GetMode", 3)]
        [InlineData("SetOpenTime", "GetOpenTime", 500)]
        [InlineData("SetCloseTime", "GetCloseTime", 700)]
        [InlineData("SetTriggerMode", "GetTriggerMode", 1)]
        [InlineData("SetExTriggerMode", "GetExTriggerMode", 1)]
        [InlineData("SetRepeatCount", "GetRepeatCount", 42)]
        public void SdkSetThenGetReturnsTheValue(string set, string get, double value)
        {
            using (var plugin = new PluginServices())
            {
                plugin.Connect();
                var sdk = new SC10SDK(plugin.Locator);
                double read;
                // Each value lies within its action's bounds.
                sdk.InvokeNonQueryAction(set, value);
                sdk.InvokeQueryAction(get, out read);
                Assert.Equal(value, read);
            }
        }

        [Fact]
        public void UpdateCheckReportsTheFeedsNewerVersionAndVersionNotFoundWithoutAFeed()
        {
            using (new PluginServices())
            {
                var localization = LocalizationService.GetInstance();
                var settings = ThorlabsProduct.PersonalizationConfig.AppSettings.Settings;
                var feed = Path.GetTempFileName();
                // A newer version than the test assembly's, so an update must be offered.
                File.WriteAllText(feed, "<Update Version=\"99.0.0.0\" Installer=\"setup.exe\" />");
                // This changes only the in-memory config, which is shared by every test. It is
                // removed in finally so later checks find no feed.
                settings.Add(SoftwareUpdateService.FeedSetting, feed);
                try
                {
                    var update = new UpdateViewModel();
                    // Waited on because the check may finish after the constructor returns.
                    PluginServices.WaitFor(() => update.LatestSoftwareVersion == "99.0.0.0");
                    // Compared with the localized string, so the test holds whatever language is
                    // current.
                    Assert.Equal(localization.GetString("CanUpdate"), update.SoftwareStatus);
                    Assert.True(update.IsDownloadSoftwareEnable);
                    // The version of the assembly that created the update service.
                    Assert.Equal("1.0.0.0", update.CurrentSoftwareVersion);
                }
                finally
                {
                    settings.Remove(SoftwareUpdateService.FeedSetting);
                    File.Delete(feed);
                }

                // With no feed setting, the check throws. The view model must report
                // VersionNotFound and keep download off.
                var noFeed = new UpdateViewModel();
                PluginServices.WaitFor(() => noFeed.SoftwareStatus == localization.GetString("VersionNotFound"));
                Assert.False(noFeed.IsDownloadSoftwareEnable);
            }
        }
    }

    public class RuleTests
    {
        [Fact]
        public void DeviceCallsFailWithoutAnOpenDevice()
        {
            using (var plugin = new PluginServices())
            {
                // Without Connect, every device call throws DeviceException.
                Assert.Throws<DeviceException>(() => plugin.DataService.GetMode());
                Assert.Throws<DeviceException>(() => plugin.DataService.SetOpenTime(5));
                Assert.Throws<DeviceException>(() => plugin.DataService.GetAlarmStatus());
                double value;
                // Through the SDK, a failure shows up as a plain Exception named "<action>
                // Failed".
                var error = Assert.Throws<Exception>(() => new SC10SDK(plugin.Locator).InvokeQueryAction("GetMode", out value));
                Assert.Equal("GetMode Failed", error.Message);
            }
        }

        [Fact]
        public void MainViewModelShowsValuesWithinTheControllerBounds()
        {
            using (var plugin = new PluginServices())
            {
                var vm = plugin.Main;
                // Out-of-range values are clamped: times to 1..999999, repeat count to 1..99. So
                // 1000000 gives 999999, and -5 or 0 gives 1.
                vm.OpenTimeString = "1000000";
                vm.CloseTimeString = "1000000";
                vm.RepeatCountString = "100";
                Assert.Equal(new[] { "999999", "999999", "99" }, new[] { vm.OpenTimeString, vm.CloseTimeString, vm.RepeatCountString });
                vm.OpenTimeString = "-5";
                vm.CloseTimeString = "0";
                vm.RepeatCountString = "0";
                Assert.Equal(new[] { "1", "1", "1" }, new[] { vm.OpenTimeString, vm.CloseTimeString, vm.RepeatCountString });
            }
        }
    }
}
