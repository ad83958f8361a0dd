/*
 * Maps a RemoteConnectionStatus value to a pack URI string for a 16x16 status icon in the plugin's
 * Resources/Images folder, for one-way bindings. The file name is built from a status part, an
 * optional "Selected" suffix and a fixed size-and-extension suffix. Converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Converts value of type RemoteConnectionStatus to a string representing the path to the corresponding status icon.
    /// </summary>
    internal sealed class
        RemoteConnectionStatusToImageConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast throws if the bound value is null or is not a
            // RemoteConnectionStatus.
            var connectionStatus = (RemoteConnectionStatus)value;
            var imagesFolderPath = "/NationalInstruments.InstrumentFramework.Document.Plugin;component/Resources/Images/";

            // Any status other than Connected or Connecting, including an undefined enum value,
            // falls through to the Disconnected icon.
            var imagePathWithoutSizeAndExtension = connectionStatus switch
            {
                RemoteConnectionStatus.Connected => "Connected",
                RemoteConnectionStatus.Connecting => "InProgress",
                _ => "Disconnected"
            };

            // With the parameter "IsSelected", Connected yields ".../ConnectedSelected_16x16.png".
            // A null or any other parameter leaves the plain name.
            if (parameter != null && parameter.ToString() == "IsSelected")
            {
                imagePathWithoutSizeAndExtension += "Selected";
            }

            imagePathWithoutSizeAndExtension += "_16x16.png";

            return imagesFolderPath + imagePathWithoutSizeAndExtension;
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
