using System.Windows;
using System.Windows.Media;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Contains a set of static methods to aid when working within the Document display space.
    /// </summary>
    public static class DisplayUtility
    {
        /// <summary>
        /// Adjusts the placement of a window such that it appears near the desired toolbar.
        /// Overcomes limitations of WPF window placement when dealing with screen real estate
        /// by positioning the window near the desired toolbar, adjustable in the case where the
        /// window would extend beyond the edge of the screen.
        /// </summary>
        /// <param name="window">The window to position.</param>
        /// <param name="commandSource">The command source to position near.</param>
        public static void SetWindowPosition(Window window, FrameworkElement commandSource)
        {
            // A command source not connected to a presentation source cannot be mapped to screen
            // coordinates, so the window keeps its current position.
            if (PresentationSource.FromVisual(commandSource) == null)
            {
                return;
            }

            // convert physical pixel coordinates into device-independent coordinates
            Point point = ConvertScreenPointToWpfPoint(commandSource.PointToScreen(new Point(0, 0)));

            // push the window just under the insert button
            double childControlTop = point.Y + commandSource.ActualHeight;

            // but shift it to the left so it aligns with the right side of the insert button
            double childControlLeft = point.X - window.Width + commandSource.ActualWidth;

            // confirm the left and top are on screen
            if (childControlTop + window.Height > SystemParameters.VirtualScreenTop +
                SystemParameters.VirtualScreenHeight)
            {
                // Compute an alternate top.
                // Position the fly-out window over the top of the command, by the height of the child control.
                var alternateTop = point.Y - window.Height;
                // Flipping above the button is used only when the window's top would stay below
                // the top of the virtual screen.
                if (alternateTop > SystemParameters.VirtualScreenTop)
                {
                    childControlTop = alternateTop;
                }
                else
                {
                    // not enough screen height to still position the childControl near the commandSource; place it at the top of the screen
                    childControlTop = SystemParameters.VirtualScreenTop;

                    // and to differentiate and make it less likely to mask the incoming
                    // window, indent it to the left a bit further
                    childControlLeft -= commandSource.ActualWidth;
                }
            }

            // Only the left edge is clamped; a window wider than the space to its right is not
            // shifted back.
            if (childControlLeft < SystemParameters.VirtualScreenLeft)
            {
                childControlLeft = SystemParameters.VirtualScreenLeft;
            }

            window.Top = childControlTop;
            window.Left = childControlLeft;
        }

        /// <summary>
        /// Converts a <see cref="Point"/> from screen coordinates to device independent ones.
        /// </summary>
        /// <param name="screenPoint">The screen point to convert.</param>
        /// <returns>Returns the converted Point.</returns>
        private static Point ConvertScreenPointToWpfPoint(Point screenPoint)
        {
            // The main window's DPI is used for every conversion, so a button on a monitor with a
            // different scale may be placed slightly off. Each axis is divided separately, for
            // example 300 physical pixels at scale 1.5 give 200 units.
            var dpiScale = VisualTreeHelper.GetDpi(Application.Current.MainWindow);
            var scaleX = dpiScale.DpiScaleX;
            var scaleY = dpiScale.DpiScaleY;
            return new Point(screenPoint.X / scaleX, screenPoint.Y / scaleY);
        }
    }
}
