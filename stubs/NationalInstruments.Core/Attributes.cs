// Stands in for the host framework's model attributes (NationalInstruments.Core): typed values that a
// preferences object exposes for editing, made by AttributeFactory (an enum's values with how each is shown), and the
// observer/updater pair that tells of changed values.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NationalInstruments.InstrumentFramework;

namespace NationalInstruments.Core
{
    public enum AttributeAccessBehavior
    {
        AlwaysReadWrite,
        MonitorModeReadOnly
    }

    public enum UpdateBehavior
    {
        AutomaticallyApplied,
        CommitChanges,
        Implicit,
        NotReentrant
    }

    /// <summary>Names the object an attribute belongs to and the attribute's name in it; none for a bare help source.</summary>
    public sealed class HelpSource : IHelpSource
    {
        public HelpSource()
        {
        }

        public HelpSource(string name)
            : this(null, name)
        {
        }

        public HelpSource(object owner, string name)
        {
            Owner = owner;
            Name = name;
        }

        public object Owner { get; }

        public string Name { get; }

        public string Identifier => Name;

        /// <summary>The help domain the identifier belongs to.</summary>
        public string Domain { get; set; }
    }

    public interface IAttribute
    {
        HelpSource HelpSource { get; }
    }

    public interface IAttribute<T> : IAttribute
    {
        T CurrentValue { get; set; }
    }

    public interface IStringAttribute : IAttribute<string>
    {
    }

    public interface IBooleanAttribute : IAttribute<bool>
    {
    }

    public interface IEnumAttribute<T> : IAttribute<T>
    {
        /// <summary>The values offered, each with its display name.</summary>
        IDictionary<T, string> Choices { get; }

        /// <summary>The values offered, each with how it is shown.</summary>
        ReadOnlyDictionary<T, IEnumValueInformation> SupportedEnumValueInformationPairs { get; }

        /// <summary>How the current value is shown.</summary>
        string CurrentValueAsString { get; }
    }

    public interface IAttributeObserver
    {
        void OnChangeAttributes(IAttributeUpdater sender, IReadOnlyCollection<IAttribute> changedAttributes);
    }

    public interface IAttributeUpdater
    {
        IAttributeObserver AttributeObserver { get; set; }

        void CommitChanges();

        void ResetToDefaults();
    }

    public static class AttributeFactory
    {
        public static IStringAttribute CreateStringAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior,
            HelpSource helpSource, string value) => new StringAttribute { HelpSource = helpSource, CurrentValue = value };

        public static IBooleanAttribute CreateBooleanAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior,
            HelpSource helpSource, bool value) => new BooleanAttribute { HelpSource = helpSource, CurrentValue = value };

        public static IEnumAttribute<T> CreateEnumAttribute<T>(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior,
            HelpSource helpSource, IDictionary<T, string> choices, T value) =>
            new EnumAttribute<T>
            {
                HelpSource = helpSource, Choices = choices, CurrentValue = value,
                SupportedEnumValueInformationPairs = new ReadOnlyDictionary<T, IEnumValueInformation>(
                    choices.ToDictionary(pair => pair.Key, pair => (IEnumValueInformation)new EnumValueInformation { ValueAsString = pair.Value, Enabled = true }))
            };

        public static IEnumAttribute<T> CreateEnumAttribute<T>(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior,
            HelpSource helpSource, IDictionary<T, IEnumValueInformation> valueInformation, T value) =>
            new EnumAttribute<T>
            {
                HelpSource = helpSource, Choices = valueInformation.ToDictionary(pair => pair.Key, pair => pair.Value.ValueAsString), CurrentValue = value,
                SupportedEnumValueInformationPairs = new ReadOnlyDictionary<T, IEnumValueInformation>(valueInformation)
            };

        private class Attribute<T> : IAttribute<T>
        {
            public HelpSource HelpSource { get; set; }

            public T CurrentValue { get; set; }
        }

        private sealed class StringAttribute : Attribute<string>, IStringAttribute
        {
        }

        private sealed class BooleanAttribute : Attribute<bool>, IBooleanAttribute
        {
        }

        private sealed class EnumAttribute<T> : Attribute<T>, IEnumAttribute<T>
        {
            public IDictionary<T, string> Choices { get; set; }

            public ReadOnlyDictionary<T, IEnumValueInformation> SupportedEnumValueInformationPairs { get; set; }

            public string CurrentValueAsString => Choices.TryGetValue(CurrentValue, out var name) ? name : CurrentValue?.ToString();
        }
    }
}
