/*
 * Defines the external-trigger, operating-mode and trigger choices as integer-backed enums whose
 * XmlEnum names set the text used when they are XML-serialized.
 */
using System;
using System.Xml.Serialization;

namespace Thorlabs.WPF.SC10.Common
{
    #region Enumerators
    
    [Serializable]
    public enum ExTriggerModeEnum
    {
        [XmlEnumAttribute(Name = "ShutterOutput")]
        ShutterOutput = 0,
        [XmlEnumAttribute(Name = "ControllerOutput")]
        ControllerOutput = 1
    }

    [Serializable]
    public enum ModeEnum
    {
        /// <summary>
        /// Invalid has no XmlEnum attribute, so XmlSerializer uses its member name for it. Because
        /// it is 0, an unset ModeEnum field also holds Invalid.
        /// </summary>
        Invalid = 0,
        [XmlEnumAttribute(Name = "Manual")]
        Manual = 1,
        [XmlEnumAttribute(Name = "Auto")]
        Auto = 2,
        [XmlEnumAttribute(Name = "Single")]
        Single = 3,
        [XmlEnumAttribute(Name = "Repeat")]
        Repeat = 4,
        [XmlEnumAttribute(Name = "External")]
        External = 5
    }

    [Serializable]
    public enum TriggerModeEnum
    {
        [XmlEnumAttribute(Name = "Internal")]
        Internal = 0,
        [XmlEnumAttribute(Name = "External")]
        External = 1
    }

    #endregion
}
