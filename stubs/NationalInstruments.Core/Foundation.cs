// Stands in for the host framework's NationalInstruments.Foundation: the mark that keeps a type's members from
// being trimmed away.
using System;

namespace NationalInstruments.Foundation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}
