// Stands in for the host framework's NationalInstruments.Core.PlatformVisual: the visual content a page or
// editor hands to the shell, made from any WPF element (or none).
using System.Windows;

namespace NationalInstruments.Core
{
    public readonly struct PlatformVisual
    {
        private PlatformVisual(DependencyObject visual)
        {
            Visual = visual;
        }

        public DependencyObject Visual { get; }

        /// <summary>No visual.</summary>
        public static PlatformVisual NullVisual => default;

        public static implicit operator PlatformVisual(DependencyObject visual) => new PlatformVisual(visual);
    }
}
