using System;
using System.Globalization;
using System.Windows.Data;

namespace Thorlabs.WPF.SC10.View
{
    /// <summary>
    /// True when the bound value equals the parameter: checks a mode radio button from the polled RunMode.
    /// </summary>
    public class EqualsParameterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a string. A null value never matches, and the text comparison
            // is ordinal.
            return value != null && value.ToString() == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: the source is left untouched when a radio button changes.
            return Binding.DoNothing;
        }
    }
}
