/*
 * Turns a bound number into a uniform CornerRadius, optionally scaled by the converter parameter.
 * ConvertBack throws, so it works only in one-way bindings.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace SSDScopeApp.Utils
{
    public class CornerRadiusValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both texts are parsed with the binding culture, so value 10 with parameter "0.5"
            // gives CornerRadius(5) under a dot-decimal culture.
            double d = double.Parse(value.ToString(), culture);
            if (parameter != null)
                d *= Double.Parse(parameter.ToString(), culture);
            return new CornerRadius(d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
