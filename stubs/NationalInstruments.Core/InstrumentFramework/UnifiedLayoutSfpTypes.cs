// Stands in for the host's instrument framework (NationalInstruments.InstrumentFramework): the SFP types the instrument
// manager can lay out in a unified task: those of its instruments whose factory information says they support it.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework
{
    public sealed partial class InstrumentFactoryInformation
    {
        public bool SupportsUnifiedLayout { get; set; }
    }

    public partial interface IInstrumentManager
    {
        IEnumerable<string> GetSfpTypesForUnifiedLayout();
    }

    public sealed partial class InstrumentManager
    {
        public IEnumerable<string> GetSfpTypesForUnifiedLayout() => GetSupportedSfpTypes().Where(sfpType => GetInstrumentFactoryInformation(sfpType).SupportsUnifiedLayout);
    }
}
