/*
 * Multi-value WPF converter that decides whether the entry for a view type is shown. It collapses
 * the entry when the selected view is a FascadeView or StarterView, unless the entry is one of
 * those itself or was added by the user.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NationalInstruments.InstrumentFramework.Document.Resources
{
    [ValueConversion(typeof(ViewType), typeof(Visibility))]
    public class SupportedViewsToVisibilityValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any unexpected input shape falls back to Visible, so the entry stays shown.
            if (values.Length != 2 || !(values[0] is ViewType) || !(values[1] is bool) || !(parameter is ViewType))
            {
                return Visibility.Visible;
            }

            var selectedView = (ViewType)values[0];
            var isUserAddedView = (bool)values[1];
            var viewToCheck = (ViewType)parameter;

            // FascadeView and StarterView can't be disabled
            if (((viewToCheck & ViewType.FascadeView) != 0) || 
                ((viewToCheck & ViewType.StarterView) != 0) ||
                (isUserAddedView))
            {
                return Visibility.Visible;
            }

            // The flags are tested with bitwise AND. For example, a selected StarterView with a
            // non-user-added other view gives Collapsed.
            return ((selectedView & ViewType.FascadeView) != 0 || (selectedView & ViewType.StarterView) != 0) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The conversion only runs one way.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
