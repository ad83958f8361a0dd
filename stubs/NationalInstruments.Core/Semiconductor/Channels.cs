// Stands in for the host's semiconductor specifications (NationalInstruments.Semiconductor.Specifications.Interfaces):
// a channel of an instrument as a pin map assigns it, to a site or as a system pin, and the filter that keeps the
// channels of a chosen site (all of them for the all-sites choice) and the system pins.
namespace NationalInstruments.Semiconductor.Specifications.Interfaces
{
    public interface IChannel
    {
        string Name { get; }

        int Site { get; }

        bool IsSystemPin { get; }
    }

    public static class ChannelExtensions
    {
        /// <summary>The site a site selector gives for all sites.</summary>
        public const int AllSites = -32768;

        public static bool IsSelectedSiteOrSystemPin(this IChannel channel, int selectedSite) =>
            channel.IsSystemPin || selectedSite == AllSites || channel.Site == selectedSite;
    }
}
