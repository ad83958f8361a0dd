// Stands in for the host framework's data viewer (NationalInstruments.DataManagement.Design.GraphDataView):
// the identifiers of its view modes.
namespace NationalInstruments.DataManagement.Design
{
    public class GraphDataView
    {
        public const string EmptyModeIdentifier = "EmptyMode";

        public const string TimeDomainModeIdentifier = "TimeDomainMode";

        public const string StatisticsModeIdentifier = "StatisticsMode";
    }
}
