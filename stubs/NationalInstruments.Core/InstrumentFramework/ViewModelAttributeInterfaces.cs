// Stands in for the host's instrument framework (NationalInstruments.InstrumentFramework): what the view-model
// attributes of an instrument's channels and settings tell their editors (how each is shown in the table and the
// configuration pane, its value as an object and the model attributes behind it), by kind of value, and the enum
// choices with their information, a string's pending state and font style; (NationalInstruments.Core) help sources and images (a WPF image's taken as one, both ways).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework
{
    public enum AttributeAccess
    {
        ReadWrite,
        ReadOnly
    }

    public interface IViewModelAttribute : INotifyPropertyChanged
    {
        string Name { get; }

        IHelpSource HelpSource { get; }

        bool Available { get; }

        bool ShowInTable { get; }

        bool ShowInConfigurationPane { get; }

        /// <summary>The name of the table column the attribute shares with those of the same name in other channels.</summary>
        string ColumnGroupingName { get; }

        double ColumnWeight { get; }

        AttributeAccess Access { get; }

        bool IsCellInlineEditable { get; }

        /// <summary>Whether the value changes as the instrument runs (measured values).</summary>
        bool LiveUpdate { get; }

        bool ParticipatesInMultiselect { get; }

        Type ValueType { get; }

        object CurrentValueAsObject { get; set; }

        /// <summary>The model attributes the view-model attribute shows.</summary>
        IEnumerable<IAttribute> GetModelAttributes();

        IEnumerable<IViewModelAttributeActionList> CreateViewModelAttributeActionLists();
    }

    public interface IStringViewModelAttribute : IViewModelAttribute
    {
        string CurrentValue { get; set; }

        /// <summary>Whether a value written is not yet the one the instrument holds.</summary>
        bool Pending { get; }

        /// <summary>How the value's text is shown.</summary>
        FontStyle FontStyle { get; }
    }

    public enum FontStyle
    {
        Normal,
        Italic
    }

    public interface IBooleanViewModelAttribute : IViewModelAttribute
    {
        bool CurrentValue { get; set; }
    }

    public interface IEnumViewModelAttribute : IViewModelAttribute
    {
        object CurrentValue { get; set; }

        string CurrentValueAsString { get; set; }

        IEnumerable<IEnumValueInformation> SupportedValuesAndInformation { get; }

        /// <summary>Whether a value typed by the user is taken besides the choices.</summary>
        bool AcceptsUserInput { get; }

        /// <summary>Whether the value shown is the one the instrument holds.</summary>
        ValueState State { get; }
    }

    public enum ValueState
    {
        Current,
        Pending
    }

    public interface IKeyedEnumViewModelAttribute : IViewModelAttribute
    {
        string DisplayString { get; }

        IEnumerable<IKeyedEnumValueInformation> SupportedKeyedValuesAndInformation { get; }

        string CurrentValueKeyString { get; set; }
    }

    public interface IColorViewModelAttribute : IViewModelAttribute
    {
        /// <summary>The color as text, "#AARRGGBB".</summary>
        string CurrentValue { get; }

        string ColorBoxText { get; }
    }

    public interface IRangedViewModelAttribute<T> : IViewModelAttribute
    {
        T Minimum { get; }

        T Maximum { get; }

        T Interval { get; }
    }

    public interface IDoubleViewModelAttribute : IRangedViewModelAttribute<double>
    {
        double CurrentValue { get; set; }

        string FormattedValueWithUnits { get; }

        string FormattedUnits { get; }

        string RawUnit { get; }

        IValueFormatter ValueFormatter { get; }

        NumericTextBoxInteractionModes InteractionModes { get; }

        IEnumerable<SIPrefix> SupportedEntryPrefixes { get; }
    }

    public interface IIntegerViewModelAttribute : IRangedViewModelAttribute<long>
    {
        long CurrentValue { get; set; }

        string FormattedValueWithUnits { get; }

        string FormattedUnits { get; }

        IValueFormatter ValueFormatter { get; }
    }

    public interface ITimestampViewModelAttribute : IViewModelAttribute
    {
    }

    public interface IGroupViewModelAttribute : IViewModelAttribute
    {
        IEnumerable<IViewModelAttribute> Children { get; }

        /// <summary>Whether the group holds the links to the device's documentation.</summary>
        bool IsDocumentation { get; }

        /// <summary>Whether the group is the unnamed one of the settings that belong to no group.</summary>
        bool IsDefault { get; }
    }

    public interface IPinoutViewModelAttribute : IViewModelAttribute
    {
        PinoutInformation CurrentValue { get; }
    }

    public sealed class PinoutInformation
    {
        public PinoutInformation(object systemModelContent)
        {
            SystemModelContent = systemModelContent;
        }

        /// <summary>The system model element of the device; null when there is none (a task without channels).</summary>
        public object SystemModelContent { get; }
    }

    public interface IEnumValueInformation
    {
        string ValueAsString { get; }

        bool Enabled { get; }

        bool Hidden { get; }

        /// <summary>The group the value is listed in; a separator stands between groups.</summary>
        object Group { get; }

        PlatformImage Icon { get; }
    }

    public interface IKeyedEnumValueInformation : IEnumValueInformation
    {
        string Key { get; }
    }

    public class EnumValueInformation : IEnumValueInformation
    {
        public string ValueAsString { get; set; }

        public bool Enabled { get; set; }

        public bool Hidden { get; set; }

        public object Group { get; set; }

        public PlatformImage Icon { get; set; }
    }

    public static class ViewModelAttributeUtility
    {
        /// <summary>The first of the interfaces given that the attribute implements; null when none.</summary>
        public static Type GetImplementedInterface(IViewModelAttribute viewModelAttribute, IEnumerable<Type> interfaces)
        {
            foreach (var candidate in interfaces)
            {
                if (candidate.IsInstanceOfType(viewModelAttribute))
                {
                    return candidate;
                }
            }
            return null;
        }

    }
}

namespace NationalInstruments.Core
{
    public interface IHelpSource
    {
        string Domain { get; }

        string Identifier { get; }
    }

    /// <summary>An image the shell shows, from any image source.</summary>
    public sealed class PlatformImage
    {
        public PlatformImage(object source)
        {
            Source = source;
        }

        public object Source { get; }

        /// <summary>The image, when its source is a WPF image.</summary>
        public System.Windows.Media.ImageSource Image => Source as System.Windows.Media.ImageSource;

        public static implicit operator PlatformImage(System.Windows.Media.ImageSource image) => new PlatformImage(image);

        public static implicit operator System.Windows.Media.ImageSource(PlatformImage image) => image?.Image;
    }
}
