// Stands in for the host's instrument framework (NationalInstruments.InstrumentFramework): the channels an
// instrument view model shows as cards (selectable items) and table rows, the observers of their selection, the
// action lists that tell views of changed attributes (and who provides them), the views that show an instrument, the locks on channel selection and instrument writes; a plain
// instrument view model and channel (as a driver gives them) that keep what they are given: selecting channels marks
// them and tells the observers and the configuration pane; it starts and stops its instrument, removes, shows and
// hides the selected channels and counts the channels it is asked to add and duplicate. A channel's pin map site (or system pin) and the
// filter that keeps a chosen site's channels. (NationalInstruments.DataManagement.Design) the binder of a channel to its graph plot.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.DataManagement.Design;

namespace NationalInstruments.InstrumentFramework
{
    public interface IViewModelAttributeActionList
    {
        /// <summary>Raise PropertyChanged for the property named by <paramref name="property"/> when <paramref name="attribute"/> changes.</summary>
        void Add(IAttribute attribute, Expression<Func<object>> property);

        /// <summary>Raise PropertyChanged for the property named by <paramref name="property"/> when a model attribute of <paramref name="attribute"/> changes.</summary>
        void Add(IViewModelAttribute attribute, Expression<Func<object>> property);

        /// <summary>Run <paramref name="action"/> when a model attribute of <paramref name="attribute"/> changes.</summary>
        void Add(IViewModelAttribute attribute, Action action);

        void NotifyChangedAttributeObservers(IReadOnlyCollection<IAttribute> changedAttributes);
    }

    public static class AttributeActionListFactory
    {
        public static IViewModelAttributeActionList CreateViewModelAttributeActionList(Action<string> notifyPropertyChanged) =>
            new ViewModelAttributeActionList(notifyPropertyChanged);

        public static IViewModelAttributeActionList CreateViewModelAttributeActionList() => new ViewModelAttributeActionList(null);

        private sealed class ViewModelAttributeActionList : IViewModelAttributeActionList
        {
            private readonly Action<string> _notifyPropertyChanged;
            private readonly List<(Func<IEnumerable<IAttribute>> Attributes, Action Action)> _actions = new List<(Func<IEnumerable<IAttribute>>, Action)>();

            public ViewModelAttributeActionList(Action<string> notifyPropertyChanged)
            {
                _notifyPropertyChanged = notifyPropertyChanged;
            }

            public void Add(IAttribute attribute, Expression<Func<object>> property) => _actions.Add((() => new[] { attribute }, Notify(property)));

            public void Add(IViewModelAttribute attribute, Expression<Func<object>> property) => _actions.Add((attribute.GetModelAttributes, Notify(property)));

            public void Add(IViewModelAttribute attribute, Action action) => _actions.Add((attribute.GetModelAttributes, action));

            public void NotifyChangedAttributeObservers(IReadOnlyCollection<IAttribute> changedAttributes)
            {
                foreach (var (attributes, action) in _actions.Where(a => a.Attributes().Any(changedAttributes.Contains)).ToList())
                {
                    action();
                }
            }

            private Action Notify(Expression<Func<object>> property)
            {
                var body = property.Body is UnaryExpression conversion ? conversion.Operand : property.Body;
                var propertyName = ((MemberExpression)body).Member.Name;
                return () => _notifyPropertyChanged(propertyName);
            }
        }
    }

    /// <summary>Gives the action lists that tell it of changed attributes.</summary>
    public interface IViewModelAttributeActionListProvider
    {
        IViewModelAttributeActionList ViewModelAttributeActionList { get; }

        IEnumerable<IViewModelAttributeActionList> CreateViewModelAttributeActionLists();

        IEnumerable<IViewModelAttributeActionList> CreateThrottledViewModelAttributeActionLists();
    }

    /// <summary>A view that shows an instrument view model.</summary>
    public interface IInstrumentView
    {
    }

    public interface IFinalizeViewModelObserver
    {
        /// <summary>The view model is going away: let go of what it observes.</summary>
        void FinalizeViewModel();
    }

    [Flags]
    public enum ViewType
    {
        None = 0,
        Graph = 1,
        Chart = 2,
        Table = 4,
        Panels = 8,
        FascadeView = 16,
        StarterView = 32
    }

    public interface IChannelViewModel
    {
        /// <summary>The binder of the channel's plot on the graph; null while it has none.</summary>
        GraphPlotBinder GraphPlotBinder { get; }

        IDoubleViewModelAttribute Maximum { get; }

        /// <summary>The range the channel's values span; null when unknown.</summary>
        Range<double>? CreateRange();
    }

    public interface IGraphPlotBinderObserver
    {
        void OnBinderChanged(GraphPlotBinder binder);
    }

    /// <summary>A channel shown as a card.</summary>
    public interface ISelectableItemViewModel : IChannelViewModel
    {
        IStringViewModelAttribute Name { get; }

        IStringViewModelAttribute PlotColor { get; }

        IViewModelAttribute Value { get; }

        IViewModelAttribute Description { get; }

        IViewModelAttribute Source { get; }

        bool Selected { get; set; }

        bool IsPlotVisible { get; set; }

        void AddGraphPlotBinderObserver(IGraphPlotBinderObserver observer);
    }

    /// <summary>A model channel.</summary>
    public interface IChannel
    {
        /// <summary>The attribute whose value groups the channels' rows in the table; null for no grouping.</summary>
        IAttribute GetGroupByAttributeForTable();

        /// <summary>The site the pin map assigns the channel to.</summary>
        int Site { get; }

        /// <summary>Whether the pin map makes the channel a system pin (of no site).</summary>
        bool IsSystemPin { get; }
    }

    public static class ChannelExtensions
    {
        /// <summary>The site a site selector gives for all sites.</summary>
        public const int AllSites = -32768;

        /// <summary>Whether the channel is of the site chosen (any, for all sites) or a system pin.</summary>
        public static bool IsSelectedSiteOrSystemPin(this IChannel channel, int selectedSite) =>
            channel.IsSystemPin || selectedSite == AllSites || channel.Site == selectedSite;
    }

    /// <summary>A channel shown as a table row.</summary>
    public interface ITableRowViewModel : IChannelViewModel
    {
        bool Selected { get; set; }

        IChannel Channel { get; }

        IEnumerable<IViewModelAttribute> ChannelSpecificAttributeCollection { get; }
    }

    /// <summary>The channels of an instrument view model.</summary>
    public interface IChannelViewModelCollection
    {
        IEnumerable<IChannelViewModel> SelectedChannels { get; }
    }

    public interface IChannelViewModelObserver
    {
        void OnSelectChannels(IChannelViewModelCollection channelCollection);

        void OnAddChannels(IChannelViewModelCollection channelCollection, IEnumerable<IChannelViewModel> added);

        void OnRemoveChannels(IChannelViewModelCollection channelCollection, IEnumerable<IChannelViewModel> removed);
    }

    public interface IInstrumentInteractionObserver
    {
        void OnInteractionChanged(IInstrument instrument, bool isNewInteractionEnabled);
    }

    /// <summary>While held, channel selections given to the instrument view model are not taken.</summary>
    public sealed class ChannelSelectionUpdateLock : IDisposable
    {
        private static readonly List<IInstrumentViewModel> Held = new List<IInstrumentViewModel>();
        private readonly IInstrumentViewModel viewModel;

        public ChannelSelectionUpdateLock(IInstrumentViewModel viewModel)
        {
            this.viewModel = viewModel;
            lock (Held)
            {
                Held.Add(viewModel);
            }
        }

        public static bool IsHeld(IInstrumentViewModel viewModel)
        {
            lock (Held)
            {
                return Held.Contains(viewModel);
            }
        }

        public void Dispose()
        {
            lock (Held)
            {
                Held.Remove(viewModel);
            }
        }
    }

    /// <summary>Lets one writer at a time reach the instrument.</summary>
    public sealed class InstrumentUpdateLock : IDisposable
    {
        private readonly IInstrument instrument;

        public InstrumentUpdateLock(IInstrument instrument)
        {
            this.instrument = instrument;
            Monitor.Enter(instrument);
        }

        public void Dispose() => Monitor.Exit(instrument);
    }

    /// <summary>
    /// An instrument view model as a driver gives one: it keeps the channels, observers and action lists it is given;
    /// selecting channels marks those given (and no others) selected and tells the channel observers; changed model
    /// attributes are told to the action lists.
    /// </summary>
    public class InstrumentViewModel : BaseViewModel, IInstrumentViewModel, IChannelViewModelCollection
    {
        private readonly List<IFinalizeViewModelObserver> finalizeObservers = new List<IFinalizeViewModelObserver>();
        private readonly List<IChannelViewModelObserver> channelObservers = new List<IChannelViewModelObserver>();
        private string configuration;

        public string Configuration
        {
            get => configuration;
            set
            {
                configuration = value;
                NotifyPropertyChanged();
            }
        }

        public string DeviceList { get; set; }

        public bool IsStopped { get; set; }

        public bool CanConfigureChannel { get; set; }

        public IInstrument Instrument { get; set; }

        public ViewType SupportedViewTypes { get; set; }

        public bool HideGraph { get; set; }

        public bool SupportsCapture { get; set; }

        public HideGraphOptions ShouldHideGraph { get; set; }

        public bool IsInitialized { get; private set; }

        public ObservableCollection<ISelectableItemViewModel> SelectableItems { get; } = new ObservableCollection<ISelectableItemViewModel>();

        public ObservableCollection<ITableRowViewModel> TableRows { get; } = new ObservableCollection<ITableRowViewModel>();

        public List<IInstrumentStateObserver> StateObservers { get; } = new List<IInstrumentStateObserver>();

        public List<IViewModelAttributeActionList> AttributeActionLists { get; } = new List<IViewModelAttributeActionList>();

        public IEnumerable<IChannelViewModel> SelectedChannels =>
            SelectableItems.Where(item => item.Selected).Cast<IChannelViewModel>().Union(TableRows.Where(row => row.Selected)).ToList();

        public void AddFinalizeObserver(IFinalizeViewModelObserver observer) => finalizeObservers.Add(observer);

        public void AddStateObserver(IInstrumentStateObserver observer)
        {
            StateObservers.Add(observer);
            Instrument?.AddStateObserver(observer);
        }

        public void AddChannelViewModelObserver(IChannelViewModelObserver observer) => channelObservers.Add(observer);

        public void AddAttributeActionList(IViewModelAttributeActionList actionList) => AttributeActionLists.Add(actionList);

        public void RemoveAttributeActionList(IViewModelAttributeActionList actionList) => AttributeActionLists.Remove(actionList);

        public void SelectChannels(IEnumerable<IChannelViewModel> channels)
        {
            if (ChannelSelectionUpdateLock.IsHeld(this))
            {
                return;
            }
            var selected = channels.ToList();
            foreach (var item in SelectableItems)
            {
                item.Selected = selected.Contains(item);
            }
            foreach (var row in TableRows)
            {
                row.Selected = selected.Contains(row);
            }
            channelObservers.ToList().ForEach(observer => observer.OnSelectChannels(this));
            RaiseSelectionChangedDelegateForConfigurationPane?.Invoke();
        }

        public bool SupportsRecording { get; set; }

        public string ChannelType { get; set; } = "Channel";

        public IEnumerable<IViewModelAttribute> ConfigurationPaneViewModelAttributesForSelectedChannels =>
            SelectedChannels.OfType<ChannelViewModel>().SelectMany(channel => channel.ChannelSpecificAttributeCollection).Where(attribute => attribute.ShowInConfigurationPane).ToList();

        public Action RaiseSelectionChangedDelegateForConfigurationPane { get; set; }

        public Action RedrawItemConfigurationPaneDelegate { get; set; }

        public Action RedrawDocumentConfigurationPaneDelegate { get; set; }

        public Action RefreshConfigurationPaneDelegate { get; set; }

        public bool CanAddChannel { get; set; }

        public bool CanRemoveChannel { get; set; }

        public bool CanDuplicateChannel { get; set; }

        public bool CanShowChannel { get; set; }

        public bool CanHideChannel { get; set; }

        /// <summary>How many channels the driver was asked to add, and to duplicate.</summary>
        public int AddChannelRequests { get; private set; }

        public int DuplicateChannelRequests { get; private set; }

        public void AddChannel() => AddChannelRequests++;

        public void DuplicateSelectedChannels() => DuplicateChannelRequests += SelectedChannels.Count();

        /// <summary>The selected channels leave the cards and the table; the channel observers are told.</summary>
        public void RemoveSelectedChannels()
        {
            var removed = SelectedChannels.ToList();
            SelectableItems.Where(removed.Contains).ToList().ForEach(item => SelectableItems.Remove(item));
            TableRows.Where(removed.Contains).ToList().ForEach(row => TableRows.Remove(row));
            channelObservers.ToList().ForEach(observer => observer.OnRemoveChannels(this, removed));
        }

        public void ShowSelectedChannels() => SelectedChannels.OfType<ChannelViewModel>().ToList().ForEach(channel => channel.IsPlotVisible = true);

        public void HideSelectedChannels() => SelectedChannels.OfType<ChannelViewModel>().ToList().ForEach(channel => channel.IsPlotVisible = false);

        /// <summary>Tells the action lists that the instrument changed these model attributes.</summary>
        public void NotifyChangedAttributes(params IAttribute[] attributes) =>
            AttributeActionLists.ToList().ForEach(list => list.NotifyChangedAttributeObservers(attributes));

        public void Initialize() => IsInitialized = true;

        public void StartInstrument() => (Instrument as Instrument)?.Start();

        public void StopInstrument() => (Instrument as Instrument)?.Stop();

        public void FinalizeViewModel() => finalizeObservers.ToList().ForEach(observer => observer.FinalizeViewModel());
    }

    /// <summary>A channel as a driver gives one: shown as a card and as a table row, with the attributes it is given.</summary>
    public class ChannelViewModel : IChannel, ISelectableItemViewModel, ITableRowViewModel
    {
        private readonly List<IGraphPlotBinderObserver> binderObservers = new List<IGraphPlotBinderObserver>();
        private GraphPlotBinder graphPlotBinder;
        private bool isPlotVisible = true;

        public ChannelViewModel(IStringViewModelAttribute name, params IViewModelAttribute[] channelSpecificAttributes)
        {
            Name = name;
            ChannelSpecificAttributeCollection = channelSpecificAttributes;
        }

        public IStringViewModelAttribute Name { get; }

        public IStringViewModelAttribute PlotColor { get; set; }

        public IViewModelAttribute Value { get; set; }

        public IViewModelAttribute Description { get; set; }

        public IViewModelAttribute Source { get; set; }

        public IDoubleViewModelAttribute Maximum { get; set; }

        public Range<double>? PlotRange { get; set; }

        public IAttribute GroupByAttribute { get; set; }

        public int Site { get; set; }

        public bool IsSystemPin { get; set; }

        public bool Selected { get; set; }

        public IChannel Channel => this;

        public IEnumerable<IViewModelAttribute> ChannelSpecificAttributeCollection { get; }

        public bool IsPlotVisible
        {
            get => graphPlotBinder?.IsVisible ?? isPlotVisible;
            set
            {
                isPlotVisible = value;
                if (graphPlotBinder != null)
                {
                    graphPlotBinder.IsVisible = value;
                }
            }
        }

        /// <summary>The binder of the channel's plot; a new one is told to the observers.</summary>
        public GraphPlotBinder GraphPlotBinder
        {
            get => graphPlotBinder;
            set
            {
                graphPlotBinder = value;
                binderObservers.ToList().ForEach(observer => observer.OnBinderChanged(value));
            }
        }

        public Range<double>? CreateRange() => PlotRange;

        public IAttribute GetGroupByAttributeForTable() => GroupByAttribute;

        public void AddGraphPlotBinderObserver(IGraphPlotBinderObserver observer) => binderObservers.Add(observer);
    }
}

namespace NationalInstruments.DataManagement.Design
{
    /// <summary>Formats the values a plot's cursors read.</summary>
    public interface IMeasurementValueFormatter
    {
        string Format(double value);
    }

    public interface IGraphPlotBinder : System.ComponentModel.INotifyPropertyChanged
    {
        string Label { get; set; }

        System.Windows.Media.SolidColorBrush Color { get; set; }

        double Thickness { get; set; }

        bool IsVisible { get; set; }

        System.Windows.Data.Binding Cursor1Binding { get; }

        System.Windows.Data.Binding Cursor2Binding { get; }

        IMeasurementValueFormatter CustomYValueFormatter { get; set; }

        void SetPlotZIndex(int index);
    }

    /// <summary>
    /// Binds a channel to its plot on a graph: the plot's label, color, thickness, visibility, drawing order and the values
    /// its two cursors read, each change told by PropertyChanged.
    /// </summary>
    public class GraphPlotBinder : BaseViewModel, IGraphPlotBinder
    {
        private string label;
        // Held as an object so that the binder loads where WPF's PresentationCore does not (Mono).
        private object color;
        private double thickness = 1;
        private bool isVisible = true;
        private IMeasurementValueFormatter customYValueFormatter;

        public GraphPlotBinder(string label)
        {
            this.label = label;
        }

        public string Label
        {
            get => label;
            set => Set(ref label, value);
        }

        public System.Windows.Media.SolidColorBrush Color
        {
            get => (System.Windows.Media.SolidColorBrush)color;
            set => Set(ref color, value);
        }

        public double Thickness
        {
            get => thickness;
            set => Set(ref thickness, value);
        }

        public bool IsVisible
        {
            get => isVisible;
            set => Set(ref isVisible, value);
        }

        public int ZIndex { get; private set; }

        public double Cursor1Value { get; set; }

        public double Cursor2Value { get; set; }

        public System.Windows.Data.Binding Cursor1Binding => new System.Windows.Data.Binding(nameof(Cursor1Value)) { Source = this };

        public System.Windows.Data.Binding Cursor2Binding => new System.Windows.Data.Binding(nameof(Cursor2Value)) { Source = this };

        public IMeasurementValueFormatter CustomYValueFormatter
        {
            get => customYValueFormatter;
            set => Set(ref customYValueFormatter, value);
        }

        public void SetPlotZIndex(int index)
        {
            ZIndex = index;
            NotifyPropertyChanged(nameof(ZIndex));
        }

        private void Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            field = value;
            NotifyPropertyChanged(propertyName);
        }
    }
}
