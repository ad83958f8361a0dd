using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NationalInstruments.Controls;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.Core;
using NationalInstruments.DataManagement.Design;
using NationalInstruments.InstrumentFramework.Document.Resources;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
	/// <summary>
	/// Card Item ViewModel
	/// </summary>
	public sealed class SelectableItemViewModel : ViewModelBase, ICardViewModel, IViewModelAttributeActionListProvider, IGraphPlotBinderObserver
	{
		private readonly ISelectableItemViewModel instrumentSelectableItemViewModel;
		private readonly IInstrumentViewModel instrumentViewModel;

		#region MEMBER_VARIABLES
		private FrameworkElement valueVisual, valueVisualInStoppedMode;
		private FrameworkElement cursorVisualInStoppedMode;

		private FrameworkElement descriptionFrameworkElement;
		private FrameworkElement sourceFrameworkElement;

		private GraphPlotBinder graphPlotBinder;
		private readonly FrameworkElement disabledBodyView = new TextBlock { Text = Strings.Disabled, FontSize = 25, HorizontalAlignment = HorizontalAlignment.Center };

		private IViewModelAttributeActionList viewModelAttributeActionList;

		private FrameworkElement headerView;
		private FrameworkElement bodyViewFrameworkElement;
		private FrameworkElement footerView;
		#endregion MEMBER_VARIABLES

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectableItemViewModel"/> class.
		/// </summary>
		/// <param name="selectableItemViewModel"></param>
		/// <param name="viewModel"></param>
		public SelectableItemViewModel(ISelectableItemViewModel selectableItemViewModel, IInstrumentViewModel viewModel)
		{
			this.instrumentSelectableItemViewModel = selectableItemViewModel;
			
			// An item without a binder starts unbound; OnBinderChanged attaches one later.
			if (this.instrumentSelectableItemViewModel.GraphPlotBinder != null)
			{
				this.graphPlotBinder = this.instrumentSelectableItemViewModel.GraphPlotBinder;
				this.graphPlotBinder.PropertyChanged += GraphPlotBinderOnPropertyChanged;
			}
			// instrumentViewModel is assigned after registering the observer, so a binder callback
			// raised during registration would run before it is set.
			this.instrumentSelectableItemViewModel.AddGraphPlotBinderObserver(this);
			this.instrumentViewModel = viewModel;
		}

		#region IViewModelAttributeActionListProvider
		/// <summary>
		/// Provides acces to the data-bound actions of this item
		/// </summary>
		public IViewModelAttributeActionList ViewModelAttributeActionList => viewModelAttributeActionList ?? (viewModelAttributeActionList = CreateViewModelAttributeActionLists().First());

		#endregion
		#region ICardViewModel Members
		/// <summary>
		/// Gets the name of this instrument item
		/// </summary>
		public string Label => instrumentSelectableItemViewModel.Name.CurrentValue;

		/// <summary>
		/// Returns true bound to a graph
		/// </summary>
		public bool IsBoundToGraphPlot => this.graphPlotBinder != null;

		/// <summary>
		/// Gets or sets whether the member is selected, in this case if this channel is plotted
		/// </summary>
		public bool IsSelected
		{
			get { return InstrumentSelectableItemViewModel.Selected; }
			set
			{
				if (value != InstrumentSelectableItemViewModel.Selected)
				{
					InstrumentSelectableItemViewModel.Selected = value;
					NotifyPropertyChanged("IsSelected");
					// The selected plot is drawn at z-index 1 and the rest at 0, so a selected
					// plot sits on top of unselected ones.
					if (this.graphPlotBinder != null)
					{
						if (this.instrumentSelectableItemViewModel.Selected)
						{
							this.graphPlotBinder.SetPlotZIndex(1);
						}
						else
						{
							this.graphPlotBinder.SetPlotZIndex(0);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the plot color to be used for the thumbnail display
		/// </summary>
		public SolidColorBrush Color
		{
			get
			{
				if (!IsBoundToGraphPlot)
				{
					// Default need plot colors applied as selectable items are added
					object convertedColor = ColorConverter.ConvertFromString(InstrumentSelectableItemViewModel.PlotColor.CurrentValue);
					return convertedColor != null ? new SolidColorBrush((System.Windows.Media.Color)convertedColor) : Brushes.Black;
				}

				return this.graphPlotBinder.Color; 
			}
			set
			{
				if (!IsBoundToGraphPlot)
				{
					return;
				}

				this.graphPlotBinder.Color = value;
				NotifyPropertyChanged("Color");
			}
		}

		/// <summary>
		/// Gets or sets the Thickness of the plot
		/// </summary>
		public double Thickness
		{
			get
			{
				// Not setting a value.  Return 0
				if (!IsBoundToGraphPlot)
				{
					// Unbound cards report zero thickness and ignore any value set.
					return 0;
				}

				return this.graphPlotBinder.Thickness;
			}
			set
			{
				if (!IsBoundToGraphPlot)
				{
					return;
				}

				this.graphPlotBinder.Thickness = value;
				NotifyPropertyChanged("Thickness");
			}
		}

		/// <summary>
		/// Gets or sets whether the plot is visible
		/// </summary>
		public bool IsPlotVisible
		{
			get
			{
				if (!IsBoundToGraphPlot)
				{
					return false;
				}

				return this.graphPlotBinder.IsVisible;
			}
			set
			{
				if (!IsBoundToGraphPlot)
				{
					return;
				}

				// Both stop and start need updating here
				this.InstrumentSelectableItemViewModel.IsPlotVisible = value;
				NotifyPropertyChanged("IsPlotVisible");
				// Color is raised too because its value can depend on visibility.
				NotifyPropertyChanged("Color");
			}
		}

		#region Visual Heights

		/// <summary>
		/// Returns the height of this card
		/// </summary>
		public double CardHeight => 160;

		#endregion

		#region Card Visuals

		/// <summary>
		/// See <see cref="NationalInstruments.DataManagement.Design.ICardViewModel.HeaderView" />
		/// </summary>
		public FrameworkElement HeaderView
		{
			get
			{
				if (headerView is null)
				{
					headerView = new CardHeaderView();
					headerView.DataContext = this;
				}
				return headerView;
			}
		}

		/// <summary>
		/// Gets the body view for the control
		/// </summary>
		public FrameworkElement BodyView
		{
			get
			{
				if (bodyViewFrameworkElement == null)
				{
					// RefreshVisual sets the backing field through the setter, so the first read
					// also raises BodyView changed.
					RefreshVisual();
				}
				return bodyViewFrameworkElement;
			}
			private set
			{
				bodyViewFrameworkElement = value;
				NotifyPropertyChanged("BodyView");
			}
		}

		/// <summary>
		/// See <see cref="NationalInstruments.DataManagement.Design.ICardViewModel.FooterView" />
		/// </summary>
		public FrameworkElement FooterView
		{
			get
			{
				if (footerView is null)
				{
					footerView = CreateFooterView();
				}
				return footerView;
			}
		}
		#endregion

		/// <summary>
		/// See <see cref="NationalInstruments.DataManagement.Design.ICardViewModel.ViewMode" />
		/// </summary>
		public string ViewMode
		{
			// The card panel must not read or set ViewMode; either access throws.
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}
		#endregion  ICardViewModel Members

		/// <summary>
		/// Gets the backing instrument items view model
		/// </summary>
		public ISelectableItemViewModel InstrumentSelectableItemViewModel => this.instrumentSelectableItemViewModel;

		/// <summary>
		/// Gets the attribute view for the value attribute bound to this object
		/// </summary>
		private FrameworkElement ValueVisual
		{
			get
			{
				if (valueVisual is null)
				{
					valueVisual = AttributeViewModelToViewContentConverter.GetViewModelControlForSelectableItem(InstrumentSelectableItemViewModel.Value);
					valueVisual.HorizontalAlignment = HorizontalAlignment.Center;
				}

				return valueVisual;
			}
		}

		/// <summary>
		/// Value visual to be used when an instrument is in a stopped state
		/// </summary>
		private FrameworkElement ValueVisualInStoppedMode
		{
			get
			{
				if (valueVisualInStoppedMode is null)
				{
					// This is a second control separate from ValueVisual, so greying it leaves the
					// running view unchanged.
					valueVisualInStoppedMode = AttributeViewModelToViewContentConverter.GetViewModelControlForSelectableItem(InstrumentSelectableItemViewModel.Value);
					valueVisualInStoppedMode.HorizontalAlignment = HorizontalAlignment.Center;
				}
				var stoppedViewTextBlock = valueVisualInStoppedMode as TextBlock;

				if (stoppedViewTextBlock != null)
				{
					// Only change the color in the case of a TextBlock
					stoppedViewTextBlock.Foreground = Brushes.Gray;
				}

				return valueVisualInStoppedMode;
			}
		}

		/// <summary>
		/// Plot Cursor visual to be used when an instrument is in the stopped select
		/// </summary>
		private FrameworkElement CursorVisualInStoppedMode
		{
			get
			{
				if (cursorVisualInStoppedMode is null)
				{
					// Needs a bound plot; RefreshVisual shows an unbound card's value instead.
					cursorVisualInStoppedMode = new CardPlotCursorView(this.graphPlotBinder.Cursor1Binding, this.graphPlotBinder.Cursor2Binding);
				}

				return cursorVisualInStoppedMode;
			}
		}

		/// <summary>
		/// Gets the view element for the description attribute
		/// </summary>
		private FrameworkElement DescriptionFrameworkElement
		{
			get
			{
				if (descriptionFrameworkElement is null)
				{
					descriptionFrameworkElement = AttributeViewModelToViewContentConverter.GetViewModelControlForSelectableItem(InstrumentSelectableItemViewModel.Description);
				}
				return descriptionFrameworkElement;
			}
		}

		/// <summary>
		/// Gets the view element for the source attribute
		/// </summary>
		private FrameworkElement SourceFrameworkElement
		{
			get
			{
				if (sourceFrameworkElement is null)
				{
					sourceFrameworkElement = AttributeViewModelToViewContentConverter.GetViewModelControlForSelectableItem(InstrumentSelectableItemViewModel.Source);
				}
				return sourceFrameworkElement;
			}
		}

		#region IGraphPlotBinderObserver

		/// <summary>
		/// Handle's a new graph plot binder, starts listening to it for updates
		/// </summary>
		/// <param name="binder"></param>
		public void OnBinderChanged(GraphPlotBinder binder)
		{
			// The old binder is detached first so its changes no longer reach this card.
			if (graphPlotBinder != null)
			{
				// Stop listening to the old binder
				graphPlotBinder.PropertyChanged -= GraphPlotBinderOnPropertyChanged;
			}

			if (binder != null)
			{
				//Start listening to the new graph plot binder
				binder.PropertyChanged += GraphPlotBinderOnPropertyChanged;
			}

			this.graphPlotBinder = binder;
			// Recreate the Cursor Visual.
			this.cursorVisualInStoppedMode = null;
			NotifyPropertyChanged("IsBoundToGraphPlot");
			NotifyPropertyChanged("Color");
			NotifyPropertyChanged("Thickness");
			NotifyPropertyChanged("IsPlotVisible");
		}
		#endregion

		/// <summary>
		/// Updates our own selected state when the instrument changes it
		/// </summary>
		public void OnSelectionChanged()
		{
			NotifyPropertyChanged("IsSelected");
		}

		#region IViewModelAttributeActionListProvider

		/// <summary>
		/// Creates the action list for this instance
		/// </summary>
		public IEnumerable<IViewModelAttributeActionList> CreateViewModelAttributeActionLists()
		{
			var cardActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
			// Renaming the instrument item raises Label changed on the card.
			cardActionList.Add(InstrumentSelectableItemViewModel.Name, () => Label);

			return new List<IViewModelAttributeActionList> { cardActionList };
		}

		/// <summary>
		/// Creates the throttled action list for this instance, this is never needed for these cards
		/// </summary>
		public IEnumerable<IViewModelAttributeActionList> CreateThrottledViewModelAttributeActionLists()
		{
			throw new NotSupportedException();
		}
		#endregion

		/// <summary>
		/// Updates the body view for this object's current state
		/// </summary>
		/// <remarks>
		/// If the instrument is running, this is the value attribute
		/// </remarks>
		public void RefreshVisual(bool? goalStateIsStarted = null)
		{
			//Check to see if we're transitioning to a started state
			bool isTransitioningToStartState = goalStateIsStarted != null && goalStateIsStarted.Value;
			// Stopped, with no restart pending: with the graph hidden or no plot bound, the greyed
			// value is shown; otherwise the plot cursor readouts are shown.
			if (instrumentViewModel.Instrument.IsStopped && !isTransitioningToStartState)
			{
				BodyView = instrumentViewModel.HideGraph || graphPlotBinder is null ? ValueVisualInStoppedMode : CursorVisualInStoppedMode;
				return;
			}

			// Check for instrument error.
			if (instrumentViewModel.Instrument.IsErrored)
			{
				// An errored instrument shows the greyed value even while not stopped.
				BodyView = ValueVisualInStoppedMode;
				return;
			}

			BodyView = ValueVisual;
		}

		/// <summary>
		/// Handles graphplotbinder properties change
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="propertyChangedEventArgs"></param>
		private void GraphPlotBinderOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			// Binder property names are raised as this card's own, so names the binder shares with
			// the card (such as Color, Thickness) update its bindings.
			NotifyPropertyChanged(propertyChangedEventArgs.PropertyName);
		}

		private FrameworkElement CreateFooterView()
		{
			var footerStackPanel = new StackPanel();

			if (DescriptionFrameworkElement != null)
			{
				footerStackPanel.Children.Add(DescriptionFrameworkElement);
				// The shared element is aligned after it is added to the panel; each property
				// returns the same cached instance.
				DescriptionFrameworkElement.HorizontalAlignment = HorizontalAlignment.Center;
			}

			if (SourceFrameworkElement != null)
			{
				footerStackPanel.Children.Add(SourceFrameworkElement);
				SourceFrameworkElement.HorizontalAlignment = HorizontalAlignment.Center;
			}

			footerStackPanel.Margin = new System.Windows.Thickness(12, 0, 12, 12);
			return footerStackPanel;
		}
	}
}
