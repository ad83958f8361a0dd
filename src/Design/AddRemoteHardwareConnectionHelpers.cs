using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Helpers of the instrument pickers' remote connections.
    /// </summary>
    internal static class AddRemoteHardwareConnectionHelpers
    {
        private const int TooltipDurationInMilliseconds = 3000;

        /// <summary>
        /// Shows <paramref name="tooltipText"/> under <paramref name="target"/> for a few seconds.
        /// </summary>
        public static async Task DisplayTooltipAsync(FrameworkElement target, string tooltipText)
        {
            var toolTip = new ToolTip
            {
                Content = tooltipText,
                PlacementTarget = target,
                Placement = PlacementMode.Bottom,
                IsOpen = true
            };
            await Task.Delay(TooltipDurationInMilliseconds);
            toolTip.IsOpen = false;
        }
    }
}
