// Stands in for the host's instrument framework (NationalInstruments.InstrumentFramework): the SFP types the instrument
// manager can lay out in a unified task: those of the instruments it was told support it.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework
{
    public partial interface IInstrumentManager
    {
        IEnumerable<string> GetSfpTypesForUnifiedLayout();
    }

    public sealed partial class InstrumentManager
    {
        public IEnumerable<string> GetSfpTypesForUnifiedLayout() =>
            GetAllInstrumentFactoryInformation().Where(instrument => instrument.SupportsUnifiedLayout).Select(instrument => instrument.InstrumentName);
    }
}
