using NationalInstruments.Controls;
using NationalInstruments.DataManagement.Design;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
	/// <summary>
	/// Adapter class for <see cref="IPlotAxisInfo"/>, which has no value without PlotInfo layer of <see cref="IGraphPanelViewModel"/>
	/// </summary>
	public class PlotAxisInfoShim: IPlotAxisInfo
	{
		private readonly IChannelViewModel backingChannelViewModel;

		/// <summary>
		/// Creates a new instance of PlotAxisInfoShim
		/// </summary>
		/// <param name="channelViewModel">backing channel used for storing values</param>
		public PlotAxisInfoShim(IChannelViewModel channelViewModel)
		{
			this.backingChannelViewModel = channelViewModel;
		}

		#region IPlotAxisInfo Implementation

		/// <summary>
		/// Returns whether or not the plot adhering to this information is visible
		/// </summary>
		public bool IsPlotVisible
		{
			get
			{
				// Currently graph plot binder is the only mechanism for plot visibility
				return this.backingChannelViewModel.GraphPlotBinder != null && this.backingChannelViewModel.GraphPlotBinder.IsVisible;
			}
		}

		/// <summary>
		/// Provides the axis range of the plot adhering to this information
		/// </summary>
		public Range<double>? PlotRange => this.backingChannelViewModel.CreateRange();

		/// <summary>
		/// Provides the units of the plot adhering to this information
		/// </summary>
		public string Units 
		{
			get
			{
				var maximumValue = this.backingChannelViewModel.Maximum;
				// Units are empty unless the maximum value has non-blank formatted units; the raw
				// unit is returned only in that case.
				if (maximumValue == null || string.IsNullOrWhiteSpace(maximumValue.FormattedUnits))
				{
					return string.Empty;
				}

				return maximumValue.RawUnit;
			}
		}
		#endregion
	}
}
