namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Where a connection to a remote device server stands.
    /// </summary>
    public enum RemoteConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected
    }
}
