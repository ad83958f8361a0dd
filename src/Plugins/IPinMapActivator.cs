using System.Threading.Tasks;

namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
    /// <summary>
    /// Lets the user pick a pin map and makes it the active project's active pin map.
    /// </summary>
    public interface IPinMapActivator
    {
        Task BrowseForPinMapAndActivateAsync();
    }
}
