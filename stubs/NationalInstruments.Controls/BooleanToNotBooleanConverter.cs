// Stands in for the host framework's NationalInstruments.Controls.BooleanToNotBooleanConverter: a Boolean turned to its
// opposite, both ways.
using System;
using System.Globalization;
using System.Windows.Data;

namespace NationalInstruments.Controls
{
    public sealed class BooleanToNotBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
    }
}
