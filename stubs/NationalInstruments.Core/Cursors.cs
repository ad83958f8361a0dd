// Stands in for the host framework's graph cursor modes (NationalInstruments.Core.Cursors).
namespace NationalInstruments.Core
{
    public static class Cursors
    {
        public enum Mode
        {
            Time,
            Track,
            Voltage,
            Manual
        }
    }
}
