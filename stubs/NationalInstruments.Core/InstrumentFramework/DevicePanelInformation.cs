// Stands in for the host's instrument plug-in framework (NationalInstruments.InstrumentFramework.Plugins): what a
// device tells of its panel of one type besides its name: the model-specific panel it has, if any (the model and
// category it is shown under; default when it has none), and whether the panel takes other devices in.
using System;

namespace NationalInstruments.InstrumentFramework.Plugins
{
    public readonly struct SpecializedModelInformation : IEquatable<SpecializedModelInformation>
    {
        public SpecializedModelInformation(string displayModel, string displayCategory)
        {
            DisplayModel = displayModel;
            DisplayCategory = displayCategory;
        }

        public string DisplayModel { get; }

        public string DisplayCategory { get; }

        public bool Equals(SpecializedModelInformation other) => DisplayModel == other.DisplayModel && DisplayCategory == other.DisplayCategory;

        public override bool Equals(object obj) => obj is SpecializedModelInformation other && Equals(other);

        public override int GetHashCode() => (DisplayModel, DisplayCategory).GetHashCode();

        public static bool operator ==(SpecializedModelInformation left, SpecializedModelInformation right) => left.Equals(right);

        public static bool operator !=(SpecializedModelInformation left, SpecializedModelInformation right) => !left.Equals(right);
    }

    /// <summary>Whether a device's panel takes other devices in: as the master of the panel, or as one more member.</summary>
    public enum ExpansionSupportType
    {
        None,
        Master,
        Member
    }
}
