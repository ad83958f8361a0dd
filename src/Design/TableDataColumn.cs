using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using NationalInstruments.Controls.Tables;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// A table column that is inline editable in the table editor
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1600:ElementsMustBeDocumented", Justification = Justifications.InternalClass)]
    public class TableDataColumn : DataColumn
    {
        public TableDataColumn([NotNull] XName name, string localizedName, [NotNull] Type type)
            : base(name, localizedName, type, false)
        {
            // Default comparer; TableColumnManager.CreateColumn replaces it for string columns.
            Comparer = new NameComparer();
            IsInlineEditable = false;
            // Filled with group values as rows are grouped or reset. A group's column filter shows
            // only columns whose set holds that group's name, so a column with an empty set
            // appears in no named group.
            ApplicableGroups = new HashSet<string>();
        }

        /// <summary>
        /// Gets a value indicating if cells in this column can be edited directly in the grid.
        /// </summary>
        public bool IsInlineEditable { get; internal set; }

        /// <summary>
        /// Gets the values that are available to select for this column.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers", Justification = Justifications.FromExistingCodeBase)]
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = Justifications.FromExistingCodeBase)]
        public override IEnumerable<string> AvailableValues { get; set; }

        /// <summary>
        /// The groups that this column is applicable for
        /// </summary>
        internal HashSet<string> ApplicableGroups { get; private set; }
    }
}
