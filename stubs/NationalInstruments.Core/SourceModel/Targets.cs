// Stands in for the host framework's targets: the policy by which a target's envoy says which definition types
// it can hold, and the keyword that native targets carry.
using NationalInstruments.Core;

namespace NationalInstruments.SourceModel.Envoys
{
    public interface ITargetDefinitionTypeSupportPolicy
    {
        bool SupportsModelDefinitionType(BindingKeyword modelDefinitionType, BindingKeyword overridingModelDefinitionType);
    }
}

namespace NationalInstruments.NativeTarget
{
    public class NativeTargetDefinition
    {
        public static readonly BindingKeyword ModelDefinitionTypeKeyword = new BindingKeyword("NativeTarget");
    }
}
