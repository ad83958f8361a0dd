// Stands in for the host's instrument converters (NationalInstruments.InstrumentFramework.Converters): a numeric value
// shown in a table cell, with its default, range, units, formatter and coercion.
using NationalInstruments.Controls;

namespace NationalInstruments.InstrumentFramework.Converters
{
    public interface ITableDataNumericValue
    {
        object TableDataNumericValue { get; set; }

        object TableDataNumericDefaultValue { get; }

        object TableDataNumericMaximumValue { get; }

        object TableDataNumericMinimumValue { get; }

        string FormattedUnits { get; }

        IValueFormatter TableDataValueFormatter { get; }

        NumericCoercionMode TableDataNumericCoercionMode { get; }
    }
}
