/*
 * Multiplies a bound number by the converter parameter and divides by it on the way back, so
 * two-way bindings round-trip.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;


namespace SSDScopeApp.Utils
{
    public class ScalarValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double d = double.Parse(value.ToString(), culture);
            if (parameter != null)
                d *= Double.Parse(parameter.ToString(), culture);
            return d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For example, value 10 with parameter "2" converts to 20 and back to 10. Without a
            // parameter, both directions pass the number through unchanged.
            double d = double.Parse(value.ToString(), culture);
            if (parameter != null)
                d /= double.Parse(parameter.ToString(), culture);
            return d;
        }
    }
}
