using System;
using System.Globalization;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.InstrumentFramework.Converters;


namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Table Data Mock Numeric Value.
    /// </summary>
    public class TableDataMockNumericValue : BaseViewModel, ITableDataNumericValue, IComparable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TableDataMockNumericValue"/> class.
        /// </summary>
        /// <param name="tableDataNumericValue">TableDataNumericValue.</param>
        public TableDataMockNumericValue(ITableDataNumericValue tableDataNumericValue)
        {
            // Every member is copied once at construction; later changes on the source are not
            // seen here.
            TableDataNumericValue = tableDataNumericValue.TableDataNumericValue;
            TableDataNumericDefaultValue = tableDataNumericValue.TableDataNumericDefaultValue;
            TableDataNumericMaximumValue = tableDataNumericValue.TableDataNumericMaximumValue;
            TableDataNumericMinimumValue = tableDataNumericValue.TableDataNumericMinimumValue;
            FormattedUnits = tableDataNumericValue.FormattedUnits;
            TableDataValueFormatter = tableDataNumericValue.TableDataValueFormatter;
            TableDataNumericCoercionMode = tableDataNumericValue.TableDataNumericCoercionMode;
        }

        /// <summary>
        /// Gets or sets the Read/Write (and visible) numeric value that should bind to the visible numeric control for the table value.
        /// </summary>
        public object TableDataNumericValue { get; set; }

        /// <summary>
        /// Gets the Units associated with the values.
        /// </summary>
        public string FormattedUnits { get; private set; }

        /// <summary>
        /// Gets Default Numeric Control value as an object.
        /// </summary>
        public object TableDataNumericDefaultValue { get; private set; }

        /// <summary>
        /// Gets Maximum Numeric Control value as an object.
        /// </summary>
        public object TableDataNumericMaximumValue { get; private set; }

        /// <summary>
        /// Gets Minimum Numeric Control value as an object.
        /// </summary>
        public object TableDataNumericMinimumValue { get; private set; }

        /// <summary>
        /// Gets the explicit ValueFormatter that is used when displaying the value.
        /// </summary>
        public IValueFormatter TableDataValueFormatter { get; private set; }

        /// <summary>
        /// Gets control's NumericCoercionMode property configured to display using engineering notation and
        /// 3 digits of precision.
        /// </summary>
        public NumericCoercionMode TableDataNumericCoercionMode { get; private set; }

        /// <inheritdoc/>
        public int CompareTo(object obj)
        {
            // When either side has no comparable value, the result is -1, so this instance always
            // sorts first and CompareTo is not symmetric for such values.
            var rtnVal = -1;
            var left = TableDataNumericValue as IComparable;
            var right = (obj is ITableDataNumericValue valueInfo)
                ? valueInfo.TableDataNumericValue as IComparable
                : null;
            if (left != null && right != null)
            {
                rtnVal = left.CompareTo(right);
                return rtnVal;
            }

            return rtnVal;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="obj"> The object to compare with the current object.</param>
        /// <returns>
        /// <see langword="true"/> if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            var tableDataNumericValue = obj as ITableDataNumericValue;
            // Values are compared by value, so two boxed numbers equal in value are equal; the
            // default value, formatter and coercion mode are ignored.
            return tableDataNumericValue != null
                && tableDataNumericValue.TableDataNumericValue != null
                && Equals(TableDataNumericValue, tableDataNumericValue.TableDataNumericValue)
                && Equals(TableDataNumericMaximumValue, tableDataNumericValue.TableDataNumericMaximumValue)
                && Equals(TableDataNumericMinimumValue, tableDataNumericValue.TableDataNumericMinimumValue)
                && FormattedUnits == tableDataNumericValue.FormattedUnits;
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>Formatted hash code.</returns>
        public override int GetHashCode()
        {
            // Throws if the minimum or maximum is null; shifting the maximum keeps min and max
            // swapped from always hashing the same.
            return TableDataNumericMinimumValue.GetHashCode()
                ^ (TableDataNumericMaximumValue.GetHashCode() << 1)
                ^ ((TableDataNumericValue == null) ? 0 : TableDataNumericValue.GetHashCode());
        }

        /// <summary>
        /// Gets the Formatted value.
        /// </summary>
        /// <returns>Formatted value.</returns>
        public override string ToString()
        {
            // Needs a formatter; the number is written in the current culture, then a space and
            // the units, e.g. "1.5 V".
            return string.Format(CultureInfo.CurrentCulture, "{0} {1}", TableDataValueFormatter.Format(TableDataNumericValue, new ValuePresenterArgs(this, CultureInfo.CurrentCulture)), FormattedUnits);
        }

        /// <inheritdoc/>
        public static bool operator ==(TableDataMockNumericValue left, TableDataMockNumericValue right)
        {
            // Two nulls are equal; a null never equals a non-null instance.
            if (left is null)
                return right is null;

            return left.Equals(right);
        }

        /// <inheritdoc/>
        public static bool operator !=(TableDataMockNumericValue left, TableDataMockNumericValue right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public static bool operator <(TableDataMockNumericValue left, TableDataMockNumericValue right)
        {
            // Null sorts before any instance, matching the ordering of the <= operator.
            return left is null ? !(right is null) : left.CompareTo(right) < 0;
        }

        /// <inheritdoc/>
        public static bool operator <=(TableDataMockNumericValue left, TableDataMockNumericValue right)
        {
            // A null left side is always less than or equal, even to another null.
            return left is null || left.CompareTo(right) <= 0;
        }

        /// <inheritdoc/>
        public static bool operator >(TableDataMockNumericValue left, TableDataMockNumericValue right)
        {
            // Defined as the inverse of <= so the four ordering operators stay consistent with one
            // another.
            return !(left <= right);
        }

        /// <inheritdoc/>
        public static bool operator >=(TableDataMockNumericValue left, TableDataMockNumericValue right)
        {
            return !(left < right);
        }

    }
}
