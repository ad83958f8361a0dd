// Stands in for the host framework's view-model attributes (NationalInstruments.InstrumentFramework.Converters):
// bindable wrappers of model attributes that push each valid edit to the model through a change strategy (which also
// applies update actions, as undo and redo do; a string's pending state and font style are set); their interfaces and action lists are in NationalInstruments.Core's
// InstrumentFramework/ViewModelAttributeInterfaces.cs and ChannelViewModels.cs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.Converters
{
    /// <summary>Writes each edit (or update action) to the model attribute at once and tells the observer.</summary>
    public sealed class AttributeImmediateUpdateStrategy : IAttributeUpdateStrategy
    {
        private readonly IAttributeObserver _observer;

        public AttributeImmediateUpdateStrategy(IAttributeObserver observer)
        {
            _observer = observer;
        }

        public void Update<T>(IAttribute<T> attribute, T value)
        {
            attribute.CurrentValue = value;
            _observer.OnChangeAttributes(attribute.HelpSource?.Owner as IAttributeUpdater, new[] { attribute });
        }

        public void UpdateAttribute(IUpdateAction updateAction, IAttribute attribute)
        {
            updateAction.Execute();
            _observer.OnChangeAttributes(attribute.HelpSource?.Owner as IAttributeUpdater, new[] { attribute });
        }
    }

    public static class ViewModelAttributeExtensions
    {
        public static IStringViewModelAttribute CreateStringViewModelAttribute(this IStringAttribute attribute,
            AttributeImmediateUpdateStrategy changeStrategy, Func<string, bool> isValid = null) =>
            new StringViewModelAttribute(attribute, changeStrategy, isValid);

        public static IBooleanViewModelAttribute CreateBooleanViewModelAttribute(this IBooleanAttribute attribute,
            AttributeImmediateUpdateStrategy changeStrategy) => new BooleanViewModelAttribute(attribute, changeStrategy);

        public static IEnumViewModelAttribute CreateEnumViewModelAttribute<T>(this IEnumAttribute<T> attribute,
            AttributeImmediateUpdateStrategy changeStrategy) => new EnumViewModelAttribute<T>(attribute, changeStrategy);
    }

    /// <summary>
    /// Holds the value being edited; a value the check refuses stays here, reported as an error, and does not reach the model.
    /// Named after its model attribute; how it is shown in tables and panes is set by its maker.
    /// </summary>
    public class ViewModelAttribute<T> : BaseViewModel, IDataErrorInfo
    {
        private string _columnGroupingName;
        private readonly IAttribute<T> _attribute;
        private readonly AttributeImmediateUpdateStrategy _changeStrategy;
        private readonly Func<T, bool> _isValid;
        private T _currentValue;

        public ViewModelAttribute(IAttribute<T> attribute, AttributeImmediateUpdateStrategy changeStrategy, Func<T, bool> isValid)
        {
            _attribute = attribute;
            _changeStrategy = changeStrategy;
            _isValid = isValid ?? (value => true);
            _currentValue = attribute.CurrentValue;
        }

        public T CurrentValue
        {
            get => _currentValue;
            set
            {
                _currentValue = value;
                if (_isValid(value))
                {
                    _changeStrategy.Update(_attribute, value);
                }
                NotifyPropertyChanged();
            }
        }

        public string Name => _attribute.HelpSource?.Name;

        public IHelpSource HelpSource => _attribute.HelpSource;

        public bool Available { get; set; } = true;

        public bool ShowInTable { get; set; } = true;

        public bool ShowInConfigurationPane { get; set; } = true;

        public string ColumnGroupingName
        {
            get => _columnGroupingName ?? Name;
            set => _columnGroupingName = value;
        }

        public double ColumnWeight { get; set; } = 1;

        public AttributeAccess Access { get; set; }

        public bool IsCellInlineEditable { get; set; }

        public bool LiveUpdate { get; set; }

        public bool ParticipatesInMultiselect { get; set; } = true;

        public Type ValueType => typeof(T);

        public object CurrentValueAsObject
        {
            get => CurrentValue;
            set => CurrentValue = (T)value;
        }

        public IEnumerable<IAttribute> GetModelAttributes() => new IAttribute[] { _attribute };

        public string Error => this[nameof(CurrentValue)];

        public string this[string columnName] =>
            columnName == nameof(CurrentValue) && !_isValid(_currentValue) ? $"'{_currentValue}' is not a valid value." : null;

        public IEnumerable<IViewModelAttributeActionList> CreateViewModelAttributeActionLists()
        {
            var actionList = AttributeActionListFactory.CreateViewModelAttributeActionList(propertyName =>
            {
                _currentValue = _attribute.CurrentValue;
                NotifyPropertyChanged(propertyName);
            });
            actionList.Add(_attribute, () => CurrentValue);
            return new[] { actionList };
        }
    }

    public sealed class StringViewModelAttribute : ViewModelAttribute<string>, IStringViewModelAttribute
    {
        public StringViewModelAttribute(IStringAttribute attribute, AttributeImmediateUpdateStrategy changeStrategy, Func<string, bool> isValid)
            : base(attribute, changeStrategy, isValid)
        {
        }

        /// <summary>Whether a value written is not yet the one the instrument holds.</summary>
        public bool Pending { get; set; }

        public FontStyle FontStyle { get; set; }
    }

    public sealed class BooleanViewModelAttribute : ViewModelAttribute<bool>, IBooleanViewModelAttribute
    {
        public BooleanViewModelAttribute(IBooleanAttribute attribute, AttributeImmediateUpdateStrategy changeStrategy)
            : base(attribute, changeStrategy, null)
        {
        }
    }

    public sealed class EnumViewModelAttribute<T> : ViewModelAttribute<T>, IEnumViewModelAttribute
    {
        public EnumViewModelAttribute(IEnumAttribute<T> attribute, AttributeImmediateUpdateStrategy changeStrategy)
            : base(attribute, changeStrategy, null)
        {
            Choices = attribute.Choices;
        }

        /// <summary>The values offered, each with its display name.</summary>
        public IDictionary<T, string> Choices { get; }

        object IEnumViewModelAttribute.CurrentValue
        {
            get => CurrentValue;
            set => CurrentValue = (T)value;
        }

        public string CurrentValueAsString
        {
            get => Choices[CurrentValue];
            set => CurrentValue = Choices.First(choice => choice.Value == value).Key;
        }

        public IEnumerable<IEnumValueInformation> SupportedValuesAndInformation =>
            Choices.Values.Select(name => new EnumValueInformation { ValueAsString = name, Enabled = true }).ToList();

        public bool AcceptsUserInput { get; set; }

        public ValueState State { get; set; }
    }
}
