/*
 * Maps a CollectionViewGroup to Visible when the first PickerLayoutInformationViewModel among its
 * items is remote. Null, non-group values, groups with no such item, and non-remote items give
 * Hidden rather than Collapsed. Converting back throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    internal sealed class ConfigureRemotePanelButtonVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (IsRemoteDevice(value as CollectionViewGroup))
                return Visibility.Visible;
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private bool IsRemoteDevice(CollectionViewGroup group)
        {
            var viewModel = (group?.Items)?.OfType<PickerLayoutInformationViewModel>().FirstOrDefault();
            return viewModel is { IsRemote: true };
        }
    }
}
