// Stands in for the host shell's popup menus (NationalInstruments.Shell): a menu item that runs its command with a
// command parameter that may be checked (and given an image), and that shows as checked when asked to highlight a checked parameter.
using System.Windows.Controls;
using NationalInstruments.Composition;

namespace NationalInstruments.Shell
{
    public sealed class CheckableCommandParameter : ICommandParameter
    {
        public object Parameter { get; set; }

        public bool IsChecked { get; set; }

        public ICompositionHost Host { get; set; }

        public DocumentEditSite EditSite { get; set; }

        public bool Visible { get; set; } = true;

        public object AssociatedVisual { get; set; }

        public System.Collections.Generic.IEnumerable<T> QueryService<T>() => System.Linq.Enumerable.OfType<T>(new[] { Parameter });

        // Held as an object so that parameters load where WPF's PresentationCore does not (Mono).
        private object smallImageSource;

        public System.Windows.Media.ImageSource SmallImageSource
        {
            get => (System.Windows.Media.ImageSource)smallImageSource;
            set => smallImageSource = value;
        }
    }

    public class PopupMenuItem : MenuItem
    {
        private bool _highlightCheckedStyle;

        /// <summary>Gets or sets a value indicating whether the item shows as checked when its parameter is checked.</summary>
        public bool HighlightCheckedStyle
        {
            get => _highlightCheckedStyle;
            set
            {
                _highlightCheckedStyle = value;
                IsChecked = value && CommandParameter is CheckableCommandParameter { IsChecked: true };
            }
        }
    }
}
