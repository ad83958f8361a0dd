/*
 * Presents one selectable instrument item as a card and mirrors its selection, name and plot
 * settings. The card reads and writes selection, name and plot visibility through the wrapped
 * item. Color, thickness and visibility come from a graph plot binder while one is attached;
 * without one, the card falls back to defaults. The wrapped item reports binder swaps through
 * OnBinderChanged, which moves the property-changed subscription to the new binder. Changes raised
 * by the binder and by the item's name attribute are re-raised as this card's own property
 * notifications.
 */
using NationalInstruments.Core;
using NationalInstruments.DataManagement.Design;
using System.ComponentModel;
using System.Windows.Media;

namespace NationalInstruments.InstrumentFramework.Document.Design.Minimal
{
    public sealed class SelectableItemViewModel : ViewModelBase, IGraphPlotBinderObserver
    {
        #region Private Fields

        /// <summary>
        /// Null while the card is not bound to a plot; each binder-dependent property checks this
        /// before using it.
        /// </summary>
        private GraphPlotBinder graphPlotBinder;
        /// <summary>
        /// Created on first read of ViewModelAttributeActionList and kept, so later reads return
        /// the same instance.
        /// </summary>
        private IViewModelAttributeActionList viewModelAttributeActionList;
        #endregion

        /// <summary>
        /// Subscribes to a binder the item already has, then registers as an observer so binders
        /// attached, replaced or removed later arrive through OnBinderChanged.
        /// </summary>
        public SelectableItemViewModel(ISelectableItemViewModel selectableItemViewModel)
        {
            this.InstrumentSelectableItemViewModel = selectableItemViewModel;

            if (this.InstrumentSelectableItemViewModel.GraphPlotBinder != null)
            {
                graphPlotBinder = this.InstrumentSelectableItemViewModel.GraphPlotBinder;
                graphPlotBinder.PropertyChanged += this.GraphPlotBinderOnPropertyChanged;
            }

            this.InstrumentSelectableItemViewModel.AddGraphPlotBinderObserver(this);
        }

        /// <summary>
        /// The owning control adds and removes this same cached list with the instrument, so
        /// removal matches the instance that was added.
        /// </summary>
        public IViewModelAttributeActionList ViewModelAttributeActionList
        {
            get
            {
                if (viewModelAttributeActionList == null)
                {
                    viewModelAttributeActionList = this.CreateViewModelAttributeActionList();
                }

                return viewModelAttributeActionList;
            }
        }

        public string Label => InstrumentSelectableItemViewModel.Name.CurrentValue;

        #region Card Properties

        public bool IsBoundToGraphPlot => this.graphPlotBinder != null;

        /// <summary>
        /// The value lives on the wrapped item; OnSelectionChanged re-raises this property when the
        /// item's selection is changed elsewhere.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.InstrumentSelectableItemViewModel.Selected;
            }
            set
            {
                // Writing only on a real change avoids a notification and a z-index update when
                // the value is set to what it already is.
                if (value != this.InstrumentSelectableItemViewModel.Selected)
                {
                    this.InstrumentSelectableItemViewModel.Selected = value;
                    NotifyPropertyChanged();
                    // Z-index is 1 for a selected card's plot and 0 otherwise; nothing happens
                    // when no binder is attached.
                    graphPlotBinder?.SetPlotZIndex(this.InstrumentSelectableItemViewModel.Selected ? 1 : 0);
                }
            }
        }

        public SolidColorBrush Color
        {
            get
            {
                var brush = System.Windows.Media.Brushes.Black;
                // When unbound, the item's plot color string is parsed by the WPF ColorConverter,
                // so a name such as "Red" or a hex value such as "#FF0000" gives a brush of that
                // color, and a string it rejects with a FormatException leaves black.
                if (!this.IsBoundToGraphPlot)
                {
                    try
                    {
                        if (System.Windows.Media.ColorConverter.ConvertFromString(this.InstrumentSelectableItemViewModel.PlotColor.CurrentValue) is Color bindableColor)
                        {
                            brush = new SolidColorBrush(bindableColor);
                        }
                    }
                    catch (System.FormatException)
                    {
                    }

                    return brush;
                }

                return graphPlotBinder.Color;
            }
            set
            {
                // Without a binder there is nowhere to store a color, so the set is ignored and no
                // notification is raised.
                if (this.IsBoundToGraphPlot)
                {
                    graphPlotBinder.Color = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double Thickness
        {
            get
            {
                // An unbound card reports a thickness of 0.
                return graphPlotBinder != null ? graphPlotBinder.Thickness : default;
            }
            set
            {
                if (this.IsBoundToGraphPlot)
                {
                    graphPlotBinder.Thickness = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsPlotVisible
        {
            get
            {
                // An unbound card always reports its plot as hidden.
                return (this.IsBoundToGraphPlot && this.graphPlotBinder.IsVisible);
            }
            set
            {
                if (this.IsBoundToGraphPlot)
                {
                    // The value is stored on the wrapped item, not on the binder; Color is
                    // re-raised as well so bindings on it re-read.
                    this.InstrumentSelectableItemViewModel.IsPlotVisible = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Color));
                }
            }
        }
        #endregion

        #region Sizing and positioning

        public double CardHeight => 160;
        #endregion

        public ISelectableItemViewModel InstrumentSelectableItemViewModel { get; }

        #region IGraphPlotBinderObserver Methods

        /// <summary>
        /// The old binder is unsubscribed before the field is replaced; otherwise it would keep
        /// forwarding its changes to this card. Passing null unbinds the card, and every
        /// binder-dependent property is re-raised so the view re-reads them.
        /// </summary>
        public void OnBinderChanged(GraphPlotBinder binder)
        {
            if (graphPlotBinder != null)
            {
                graphPlotBinder.PropertyChanged -= this.GraphPlotBinderOnPropertyChanged;
            }

            if (binder != null)
            {
                binder.PropertyChanged += this.GraphPlotBinderOnPropertyChanged;
            }

            graphPlotBinder = binder;
            NotifyPropertyChanged(nameof(IsBoundToGraphPlot));
            NotifyPropertyChanged(nameof(Color));
            NotifyPropertyChanged(nameof(Thickness));
            NotifyPropertyChanged(nameof(IsPlotVisible));
        }
        #endregion

        #region Public methods

        public void OnSelectionChanged()
        {
            NotifyPropertyChanged(nameof(IsSelected));
        }

        public void RefreshVisual(bool goalStateIsStarted = false)
        {
        }
        #endregion

        #region Private methods

        private IViewModelAttributeActionList CreateViewModelAttributeActionList()
        {
            // The list raises notifications through this card's NotifyPropertyChanged; registering
            // Name with a Label accessor lets a name change refresh the card's label.
            var actionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);

            actionList.Add(this.InstrumentSelectableItemViewModel.Name, () => Label);

            return actionList;
        }
        #endregion

        #region Graph Interaction Event Handlers

        /// <summary>
        /// The binder's property name is re-raised unchanged, so it reaches the view only where a
        /// card property of the same name exists.
        /// </summary>
        private void GraphPlotBinderOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            NotifyPropertyChanged(propertyChangedEventArgs.PropertyName);
        }
        #endregion
    }
}
