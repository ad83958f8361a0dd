/*
 * Keeps a numeric table value's value, default, range, units, formatter and coercion mode, each
 * read once from the source in the constructor, and afterwards only Value can be reassigned.
 * Equality and hashing use the value, the bounds and, for equality, the units. CompareTo orders
 * instances by Value alone, and ToString renders the value through the copied formatter.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Tables.Model;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// A table data value that captures a snapshot of a <see cref="T:NationalInstruments.Controls.Tables.Model.ITableDataNumericValue`1"/>'s current
    /// state.
    /// </summary>
    /// <typeparam name="T">The underlying value's data type.</typeparam>
    public class TableDataMockNumericValue<T> : BaseViewModel, ITableDataNumericValue<T>, IComparable
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="TableDataMockNumericValue{T}"/> class.
        /// </summary>
        public TableDataMockNumericValue(ITableDataNumericValue<T> tableDataNumericValue)
        {
            // Public setters are limited to Value, so the other six properties stay as they were
            // read here for the life of the instance.
            Value = tableDataNumericValue.Value;
            DefaultValue = tableDataNumericValue.DefaultValue;
            MaximumValue = tableDataNumericValue.MaximumValue;
            MinimumValue = tableDataNumericValue.MinimumValue;
            FormattedUnits = tableDataNumericValue.FormattedUnits;
            ValueFormatter = tableDataNumericValue.ValueFormatter;
            NumericCoercionMode = tableDataNumericValue.NumericCoercionMode;
        }

        /// <inheritdoc/>
        public T Value
        {
            get;
            set;
        }

        /// <inheritdoc/>
        public string FormattedUnits
        {
            get;
            private set;
        }

        /// <inheritdoc/>
        public T DefaultValue
        {
            get;
            private set;
        }

        /// <inheritdoc/>
        public T MaximumValue
        {
            get;
            private set;
        }

        /// <inheritdoc/>
        public T MinimumValue
        {
            get;
            private set;
        }

        /// <inheritdoc/>
        public IValueFormatter ValueFormatter
        {
            get;
            private set;
        }

        /// <inheritdoc/>
        public NumericCoercionMode NumericCoercionMode
        {
            get;
            private set;
        }

        /// <inheritdoc/>
        public int CompareTo(object obj)
        {
            // Falls back to -1, so this instance sorts first whenever either value cannot be
            // compared, including when obj is not an ITableDataNumericValue<T>.
            int result = -1;
            var value = Value as IComparable;
            // Values of int, double and other built-in numeric types are boxed into IComparable,
            // so ordinary numeric T compares directly; a null Value gives null here.
            var otherValue = obj is ITableDataNumericValue<T> other ? other.Value as IComparable : null;

            if (value != null && otherValue != null)
                result = value.CompareTo(otherValue);

            return result;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            var other = obj as ITableDataNumericValue<T>;
            // Any ITableDataNumericValue<T> may match, not only another snapshot, while
            // DefaultValue, ValueFormatter and NumericCoercionMode are not compared.
            return other != null
                    && EqualityComparer<T>.Default.Equals(Value, other.Value)
                    && EqualityComparer<T>.Default.Equals(MaximumValue, other.MaximumValue)
                    && EqualityComparer<T>.Default.Equals(MinimumValue, other.MinimumValue)
                    && FormattedUnits == other.FormattedUnits;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Shifting the maximum's hash keeps swapped bounds apart: with int hashes, min 1, max
            // 2, value 0 gives 1^4^0 = 5, while min 2, max 1 gives 2^2^0 = 0. Units are left out,
            // which still lets equal instances hash alike.
            return MinimumValue.GetHashCode()
                    ^ (MaximumValue.GetHashCode() << 1)
                    ^ Value.GetHashCode();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Uses the current culture, then a single space and the units, so empty units leave a
            // trailing space.
            return string.Format("{0} {1}",
                ValueFormatter.Format(Value, new ValuePresenterArgs(this, CultureInfo.CurrentCulture)),
                FormattedUnits);
        }
    }
}
