/*
 * Wraps a GraphPlotBinder behind IGraphPlotBinder. Every property and SetPlotZIndex pass straight
 * through to the wrapped binder, which holds all the state. Its PropertyChanged events are
 * re-raised by the shim with the same property name, so bindings to the shim see changes made
 * through either object.
 */
using NationalInstruments.DataManagement.Design;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Shim for <see cref="GraphPlotBinder"/>
    /// </summary>
    public sealed class GraphPlotBinderShim : BaseViewModel, IGraphPlotBinder
    {
        private readonly GraphPlotBinder realBinder;

        /// <summary>
        /// Creates a shim for <see cref="GraphPlotBinder"/>
        /// </summary>
        public GraphPlotBinderShim(GraphPlotBinder realBinder)
        {
            this.realBinder = realBinder;
            // The handler stays attached for the shim's lifetime, so the wrapped binder's event
            // holds a reference to the shim.
            this.realBinder.PropertyChanged += ForwardRealBinderPropertyChanged;
        }

        #region IGraphPlotBinder
        public string Label
        {
            get => realBinder.Label;
            set => realBinder.Label = value;
        }

        public System.Windows.Media.SolidColorBrush Color
        {
            get => realBinder.Color;
            set => realBinder.Color = value;
        }

        public double Thickness
        {
            get => realBinder.Thickness;
            set => realBinder.Thickness = value;
        }

        public bool IsVisible
        {
            get => realBinder.IsVisible;
            set => realBinder.IsVisible = value;
        }

        /// <summary>
        /// Both cursor bindings are read-only here and return whatever the wrapped binder currently
        /// returns.
        /// </summary>
        public System.Windows.Data.Binding Cursor1Binding => realBinder.Cursor1Binding;

        public System.Windows.Data.Binding Cursor2Binding => realBinder.Cursor2Binding;

        public IMeasurementValueFormatter CustomYValueFormatter
        {
            get => realBinder.CustomYValueFormatter;
            set => realBinder.CustomYValueFormatter = value;
        }

        public void SetPlotZIndex(int index)
        {
            realBinder.SetPlotZIndex(index);
        }
        #endregion

        private void ForwardRealBinderPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only the property name is passed on, not the original sender.
            NotifyPropertyChanged(propertyChangedEventArgs.PropertyName);
        }
    }
}
