// Stands in for the host framework's data viewer cards (NationalInstruments.DataManagement.Design): what a card of the
// card panel gives (its label, selection and views), the header that shows a card's plot color and label, and the
// readouts of a plot's two cursors.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

namespace NationalInstruments.DataManagement.Design
{
    public interface ICardViewModel
    {
        string Label { get; }

        bool IsSelected { get; set; }

        double CardHeight { get; }

        FrameworkElement HeaderView { get; }

        FrameworkElement BodyView { get; }

        FrameworkElement FooterView { get; }
    }

    /// <summary>A card's plot color beside its label; the data context is the card.</summary>
    public class CardHeaderView : StackPanel
    {
        public CardHeaderView()
        {
            Orientation = Orientation.Horizontal;
            var swatch = new Rectangle { Width = 12, Height = 12, Margin = new Thickness(0, 0, 4, 0) };
            swatch.SetBinding(Shape.FillProperty, new Binding("Color"));
            var label = new TextBlock();
            label.SetBinding(TextBlock.TextProperty, new Binding(nameof(ICardViewModel.Label)));
            Children.Add(swatch);
            Children.Add(label);
        }
    }

    /// <summary>The values a plot's two cursors read, one above the other.</summary>
    public class CardPlotCursorView : StackPanel
    {
        public CardPlotCursorView(Binding cursor1Binding, Binding cursor2Binding)
        {
            foreach (var binding in new[] { cursor1Binding, cursor2Binding })
            {
                var readout = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
                readout.SetBinding(TextBlock.TextProperty, binding);
                Children.Add(readout);
            }
        }
    }
}
