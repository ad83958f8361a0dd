// Stands in for the host framework's data viewer (NationalInstruments.DataManagement.Design.GraphDataView):
// only the identifier of its empty view mode.
namespace NationalInstruments.DataManagement.Design
{
    public class GraphDataView
    {
        public const string EmptyModeIdentifier = "EmptyMode";
    }
}
