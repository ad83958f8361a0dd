using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NationalInstruments.Controls;
using NationalInstruments.DataManagement.Design;
using NationalInstruments.InstrumentFramework.Document.Resources;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
	/// <summary>
	/// Interaction logic for GraphView.xaml
	/// </summary>
	public partial class GraphView : IGraphDataView, IInstrumentView
	{
		/// <summary>
		/// Identifies the <see cref="FrameRate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FrameRateProperty = DependencyProperty.Register(
			"FrameRate",
			typeof(double),
			typeof(GraphView),
			new PropertyMetadata(0d));

		/// <summary>
		/// Identifies the <see cref="FrameRateEnabled"/> dependency property. 
		/// </summary>
		public static readonly DependencyProperty FrameRateEnabledProperty = DependencyProperty.Register("FrameRateEnabled",
			typeof(bool),
			typeof(GraphView),
			new PropertyMetadata(false));

		private readonly IInstrumentViewModel instrumentViewModel;

		/// <summary>
		/// Initializes a new instance of the <see cref="GraphView"/> class.
		/// </summary>
		/// <param name="instrumentViewModel"></param>
		public GraphView(IInstrumentViewModel instrumentViewModel)
		{
			// InitializeComponent runs first so Thumbnail and the axis text blocks exist before
			// any data context change can reach the handlers below.
			InitializeComponent();
			this.instrumentViewModel = instrumentViewModel;
			// Axis label bindings are built only after the graph has processed data, so the
			// thumbnail's horizontal axis exists by the time they are attached.
			DataContextChanged += GraphDataView_DataContextChanged;
		}

		#region IGraphDataView implementation

		/// <summary>
		/// Always returns null.  This view does not display an attribute view.
		/// </summary>
		public CardPanelView CardPanelView => null;

		/// <summary>
		/// Gets the Thumbnail Graph.
		/// </summary>
		public GraphThumbnail ThumbnailGraph => Thumbnail;

		#region Dependency Properties

		/// <summary>
		/// Gets or sets the <see cref="FrameRate"/> value.
		/// </summary>
		public double FrameRate
		{
			get { return (double)GetValue(FrameRateProperty); }
			set { SetValue(FrameRateProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether frame rate is enabled
		/// </summary>
		public bool FrameRateEnabled
		{
			get { return (bool)GetValue(FrameRateEnabledProperty); }
			set { SetValue(FrameRateEnabledProperty, value); }
		}

		#endregion

		#endregion

		/// <summary>
		/// Gets the content container.  
		/// </summary>
		public ContentControl ContentContainer => ActiveContent;

		/// <summary>
		/// Gets the view model.
		/// </summary>
		public IGraphPanelViewModel ViewModel => DataContext as IGraphPanelViewModel;

		/// <summary>
		/// Gets the instrument view model.
		/// </summary>
		public IInstrumentViewModel InstrumentViewModel => instrumentViewModel;

		/// <summary>
		/// Updates the axis minimum and maximum displayed values.
		/// </summary>
		/// <remarks>
		/// Call this after the InstrumentState property has been updated.
		/// </remarks>
		public void RefreshAxis()
		{
			// Both bindings only exist once HandleTimeGraphDataProcessed has run at least once;
			// before that this method does nothing.
			var minBindingExpression = BindingOperations.GetBindingExpression(AxisMinimumTextBlock, TextBlock.TextProperty);
			var maxBindingExpression = BindingOperations.GetBindingExpression(AxisMaximumTextBlock, TextBlock.TextProperty);
			if (minBindingExpression != null && maxBindingExpression != null)
			{
				// The converters read state from the view model rather than only from Range, so a
				// state change needs a forced re-read even when the axis range is unchanged.
				minBindingExpression.UpdateTarget();
				maxBindingExpression.UpdateTarget();
			}
		}

		#region Event handlers

		private void GraphDataView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The handler leaves the old view model's graph, so it runs once per processed frame.
			if (e.OldValue is IGraphPanelViewModel oldViewModel)
			{
				oldViewModel.TimeDomainGraph.DataProcessed -= HandleTimeGraphDataProcessed;
			}

			// The ViewModel should not be null when the data context changes
			// Hooking up the graph processed event handler to update the axis labels
			if (ViewModel != null)
			{
				ViewModel.TimeDomainGraph.DataProcessed += HandleTimeGraphDataProcessed;
			}
		}

		private void HandleTimeGraphDataProcessed(object sender, NationalInstruments.Controls.Primitives.DataProcessedEventArgs dataProcessedEventArgs)
		{
			if (ViewModel != null)
			{
				// First throws if the thumbnail has no horizontal axis, and the cast assumes that
				// axis is an Axis<double>.
				Axis<double> domainAxis = (Axis<double>)Thumbnail.GraphAdapter.Axes.First(a => a.Orientation == Orientation.Horizontal);
				// The bindings are rebuilt on every processed frame, which also picks up the
				// current view model for the converters.
				Binding axisMinimumBinding = new Binding("Range")
				{
					Source = domainAxis,
					Mode = BindingMode.OneWay,
					Converter = new MinimumAxisRangeConverter(ViewModel)
				};
				AxisMinimumTextBlock.SetBinding(TextBlock.TextProperty, axisMinimumBinding);
				Binding axisMaximumBinding = new Binding("Range")
				{
					Source = domainAxis,
					Mode = BindingMode.OneWay,
					Converter = new MaximumAxisRangeConverter(ViewModel)
				};
				AxisMaximumTextBlock.SetBinding(TextBlock.TextProperty, axisMaximumBinding);
			}
		}

		#endregion
	}
}
