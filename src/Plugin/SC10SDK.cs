/*
 * Exposes device operations to a host by action name. The constructor loads an action catalog from
 * an embedded XML resource, then resolves the SC10DataService and the messenger from the plugin's
 * locator. GetActions serializes that catalog to indented JSON. Each Invoke method maps an action
 * name to one data-service call and turns unknown names into exceptions.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using Unity.ServiceLocation;
using Newtonsoft.Json;
using Thorlabs.PluginInterfaces;
using Thorlabs.WPF.SC10.Common;
using Thorlabs.WPF.SC10.Extension;
using Thorlabs.WPF.SharedLibrary;
using Thorlabs.WPF.SharedLibrary.Common;
using Thorlabs.WPF.SharedLibrary.DataServices;
using Thorlabs.WPF.SharedLibrary.Logger;

namespace Thorlabs.WPF.SC10.Plugin
{
    public class SC10SDK : DeviceSDK
    {
        public SC10SDK(UnityServiceLocator LocalServiceLocator)
        {
            InitializeActions();
            dataService = LocalServiceLocator.GetInstance<DataService>() as SC10DataService;
            messenger = LocalServiceLocator.GetInstance<IMessenger>();
        }

        #region Private member

        private SC10DataService dataService;
        private IMessenger messenger;
        private List<DeviceAction> actions;

        #endregion


        #region Private method

        private void InitializeActions()
        {
            // The resource name must match the embedded file's namespace-qualified name exactly;
            // otherwise stream is null and actions stays null, which GetActions serializes as the
            // JSON literal null.
            var stream = GetType().Assembly.GetManifestResourceStream("Thorlabs.WPF.SC10.Plugin.SC10Actions.xml");

            if (stream == null) return;
            var doc = XDocument.Load(stream);

            actions = new List<DeviceAction>();

            foreach (var node in doc.Descendants("SC10Actions").Elements("Action"))
            {
                var action = new DeviceAction();
                // Each required attribute is read through .Value, so a missing attribute throws
                // NullReferenceException and aborts the constructor.
                action.Name = node.Attribute("Name").Value;
                // Enum.Parse is case-sensitive here, so ReturnType text that does not match a
                // BaseType member name throws ArgumentException.
                action.ReturnType = (BaseType)Enum.Parse(typeof(BaseType), node.Attribute("ReturnType").Value);
                action.Unit = node.Attribute("Unit").Value;

                if (action.ReturnType == BaseType.Enum)
                {
                    action.EnumDefinition = node.Attribute("EnumDefinition").Value;
                }

                // Parameters is assigned only when the Action node has child elements; a node
                // without any leaves it at DeviceAction's default.
                if (node.HasElements)
                {
                    action.Parameters = new List<ActionParameter>();
                    foreach (var para in node.Elements("Parameters").Elements("parameter"))
                    {
                        // Max and Min are parsed with double.Parse under the current culture, so
                        // the decimal separator in the XML must match that culture.
                        var actionPara = new ActionParameter
                        {
                            Name = para.Attribute("Name").Value,
                            ParamType = (BaseType)Enum.Parse(typeof(BaseType), para.Attribute("ParamType").Value),
                            Max = double.Parse(para.Attribute("Max").Value),
                            Min = double.Parse(para.Attribute("Min").Value),
                            Unit = para.Attribute("Unit").Value
                        };

                        if (actionPara.ParamType == BaseType.Enum)
                        {
                            actionPara.EnumDefinition = para.Attribute("EnumDefinition").Value;
                        }

                        action.Parameters.Add(actionPara);
                    }
                }
                actions.Add(action);
            }
        }

        #endregion

        #region Public method

        public override String GetActions()
        {
            return JsonConvert.SerializeObject(actions, Newtonsoft.Json.Formatting.Indented);
        }

        public override void InvokeQueryAction(string actionName, out double value)
        {
            try
            {
                // Each name maps to one data-service getter; GetEnable converts the bool state to
                // 1 or 0.
                switch (actionName)
                {
                    case "GetMode":
                        value = dataService.GetMode();
                        break;
                    case "GetOpenTime":
                        value = dataService.GetOpenTime();
                        break;
                    case "GetCloseTime":
                        value = dataService.GetCloseTime();
                        break;
                    case "GetTriggerMode":
                        value = dataService.GetTriggerMode();
                        break;
                    case "GetExTriggerMode":
                        value = dataService.GetExTriggerMode();
                        break;
                    case "GetRepeatCount":
                        value = dataService.GetRepeatCount();
                        break;
                    case "GetEnable":
                        value = dataService.GetEnableState() ? 1 : 0;
                        break;
                    default:
                        // value must be assigned before throwing because it is an out parameter;
                        // this plain Exception is not a DeviceException, so it escapes the catch
                        // below without being logged.
                        value = 0;
                        throw new Exception();
                }
            }
            catch (DeviceException de)
            {
                // A DeviceException from the data service is logged and rethrown as a plain
                // Exception carrying only its message, so callers lose the original type and
                // stack.
                value = 0;
                LogHelper.Error(de.Message);
                throw new Exception(de.Message);
            }
        }

        public override void InvokeQueryAction(string actionName, out string value)
        {
            // No string-valued query exists; this overload assigns the out value and always
            // throws.
            value = "";
            throw new Exception();
        }

        public override void InvokeNonQueryAction(string actionName, double paramValue)
        {
            switch (actionName)
            {
                case "SetMode":
                    // The (int) cast truncates toward zero: 12.9 becomes 12 and -0.7 becomes 0.
                    // Data-service exceptions are not caught here and propagate to the caller.
                    dataService.SetMode((int)paramValue);
                    break;
                case "SetOpenTime":
                    dataService.SetOpenTime((int)paramValue);
                    break;
                case "SetCloseTime":
                    dataService.SetCloseTime((int)paramValue);
                    break;
                case "SetTriggerMode":
                    dataService.SetTriggerMode((int)paramValue);
                    break;
                case "SetExTriggerMode":
                    dataService.SetExTriggerMode((int)paramValue);
                    break;
                case "SetRepeatCount":
                    dataService.SetRepeatCount((int)paramValue);
                    break;
                default:
                    throw new Exception();
            }
        }

        public override void InvokeNonQueryAction(string actionName, string multiParams)
        {
            // multiParams is ignored, and Enable toggles the current state rather than setting a
            // given one.
            if (actionName == "Enable")
            {
                dataService.ToggleEnable();
            }
            else
            {
                throw new Exception();
            }
        }
        #endregion
    }
}
