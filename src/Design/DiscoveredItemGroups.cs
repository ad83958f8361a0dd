namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// The outer groups of the instrument picker's discovered items.
    /// </summary>
    public enum DiscoveredItemGroups
    {
        Measurements,
        LocalInstruments,
        RemoteInstruments,
        AddOns
    }
}
