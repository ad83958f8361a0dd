// Stands in for the host framework's name validation (NationalInstruments.Core): what a driver's name validator
// answers about a name of a given kind, and which characters it refuses.
using System.Collections.Generic;

namespace NationalInstruments.Core
{
    public enum NameValidationType
    {
        Component
    }

    public enum NameValidationResult
    {
        Valid,
        Invalid
    }

    public interface INameValidator
    {
        NameValidationResult ValidateName(string name, NameValidationType validationType);

        IEnumerable<char> GetInvalidNameCharacters(NameValidationType validationType);
    }
}
