// Stands in for the host framework's view-model attributes (NationalInstruments.InstrumentFramework.Converters):
// bindable wrappers of model attributes that push each valid edit to the model through a change strategy (which also
// applies update actions, as undo and redo do), and the action lists that raise PropertyChanged when the model tells of
// changed attributes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.Converters
{
    public interface IViewModelAttributeActionList
    {
        /// <summary>Raise PropertyChanged for the property named by <paramref name="property"/> when <paramref name="attribute"/> changes.</summary>
        void Add(IAttribute attribute, Expression<Func<object>> property);

        void NotifyChangedAttributeObservers(IReadOnlyCollection<IAttribute> changedAttributes);
    }

    public static class AttributeActionListFactory
    {
        public static IViewModelAttributeActionList CreateViewModelAttributeActionList(Action<string> notifyPropertyChanged) =>
            new ViewModelAttributeActionList(notifyPropertyChanged);

        private sealed class ViewModelAttributeActionList : IViewModelAttributeActionList
        {
            private readonly Action<string> _notifyPropertyChanged;
            private readonly List<(IAttribute Attribute, string PropertyName)> _actions = new List<(IAttribute, string)>();

            public ViewModelAttributeActionList(Action<string> notifyPropertyChanged)
            {
                _notifyPropertyChanged = notifyPropertyChanged;
            }

            public void Add(IAttribute attribute, Expression<Func<object>> property)
            {
                var body = property.Body is UnaryExpression conversion ? conversion.Operand : property.Body;
                _actions.Add((attribute, ((MemberExpression)body).Member.Name));
            }

            public void NotifyChangedAttributeObservers(IReadOnlyCollection<IAttribute> changedAttributes)
            {
                foreach (var (attribute, propertyName) in _actions.Where(a => changedAttributes.Contains(a.Attribute)))
                {
                    _notifyPropertyChanged(propertyName);
                }
            }
        }
    }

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

    public interface IViewModelAttribute : INotifyPropertyChanged
    {
        IEnumerable<IViewModelAttributeActionList> CreateViewModelAttributeActionLists();
    }

    public interface IStringViewModelAttribute : IViewModelAttribute
    {
        string CurrentValue { get; set; }
    }

    public interface IBooleanViewModelAttribute : IViewModelAttribute
    {
        bool CurrentValue { get; set; }
    }

    public interface IEnumViewModelAttribute : IViewModelAttribute
    {
        object CurrentValue { get; set; }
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

    /// <summary>Holds the value being edited; a value the check refuses stays here, reported as an error, and does not reach the model.</summary>
    public class ViewModelAttribute<T> : BaseViewModel, IDataErrorInfo
    {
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
    }
}
