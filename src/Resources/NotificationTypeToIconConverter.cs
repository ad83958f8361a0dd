/*
 * Converts a NotificationType value into a 16x16 icon for WPF binding. A warning gets the warning
 * image, an error gets the error image, and any other notification value gets an empty icon. The
 * images are loaded again on every call.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using NationalInstruments.PlatformFramework;

namespace NationalInstruments.InstrumentFramework.Document.Resources
{
    [ValueConversion(typeof(NotificationType), typeof(System.Windows.Media.Brush))]
    public class NotificationTypeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var warningImage = NationalInstruments.ResourceHelpers.LoadImage(typeof(ResourceKey), "SourceModel/Shell/Images/warning_16x16.png").Image;
            var errorImage = NationalInstruments.ResourceHelpers.LoadImage(typeof(ResourceKey), "SourceModel/Shell/Images/error_16x16.png").Image;

            BitmapImage emptyImage = Images.emptyicon_16x16;
            // A null value or a value of any other type shows the error icon instead of the empty
            // one.
            if (!(value is NotificationType))
            {
                return errorImage;
            }

            var notificationType = (NotificationType)value;
            if (notificationType == NotificationType.Warning)
            {
                return warningImage;
            }

            if (notificationType == NotificationType.Error)
            {
                return errorImage;
            }

            // Any NotificationType other than Warning or Error, such as a default or informational
            // value, ends here.
            return emptyImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way binding is supported, because an image cannot be mapped back to a
            // notification type.
            throw new NotImplementedException();
        }
    }
}
