/*
 * Keeps one shared table column per attribute grouping name. Each column is created the first time
 * any row's attribute with that name is seen, and reused after that. Rows call GetColumn or
 * GetColumnDescriptor while building their contents, and the data source reads ColumnsToDisplay
 * once rows exist. UpdateColumnsDeleted drops entries whose columns the data source has removed,
 * so the next lookup for that name builds a fresh column.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NationalInstruments.Controls.Tables;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Used by the design time table editor to create columns based on the attributes of the instrument
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1600:ElementsMustBeDocumented", Justification = Justifications.InternalClass)]
    public sealed class TableColumnManager
    {
        private const string TableNamespace = "http://www.vendor.example/InstrumentFramework";
        
        public TableColumnManager()
        {
            AttributeNameToColumnDescriptorMap = new Dictionary<string, ColumnDescriptor>();
        }

        /// <summary>
        /// Gets the list of all <see cref="ColumnDescriptor"/>s owned by this <see cref="TableColumnManager"/>.
        /// </summary>
        public ColumnDescriptor[] ColumnsToDisplay => AttributeNameToColumnDescriptorMap.Values.ToArray();

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = Justifications.FromExistingCodeBase)]
        internal Dictionary<string, ColumnDescriptor> AttributeNameToColumnDescriptorMap { get; private set; }

        /// <summary>
        /// Lookup only: returns null when no column has been created yet for this grouping name,
        /// and never creates one.
        /// </summary>
        public ColumnDescriptor GetColumnDescriptor(string attributeName)
        {
            ColumnDescriptor columnDescriptor;
            if (!AttributeNameToColumnDescriptorMap.TryGetValue(attributeName, out columnDescriptor))
            {
                return null;
            }
            return columnDescriptor;
        }

        /// <summary>
        /// Gets the <see cref="ColumnDescriptor"/> for this attribute.
        /// </summary>
        /// <param name="attribute">The attribute from which to create a <see cref="ColumnDescriptor"/>.</param>
        /// <param name="newColumnCreated">Flag that is set when a new column is created. Can be used to notify the UI to update.</param>
        /// <returns>The <see cref="ColumnDescriptor"/> for this attribute.</returns>
        public ColumnDescriptor GetColumnDescriptor(IViewModelAttribute attribute, out bool newColumnCreated)
        {
            newColumnCreated = false;
            ColumnDescriptor columnDescriptor;
            // The key is ColumnGroupingName, not Name, so attributes from different rows with the
            // same grouping name share one column, and the first attribute seen fixes its header,
            // type, weight and editability. For example, two rows each with an attribute grouped
            // as Gain give a new descriptor and true on the first call, then that same descriptor
            // and false on the second.
            if (!AttributeNameToColumnDescriptorMap.TryGetValue(attribute.ColumnGroupingName, out columnDescriptor))
            {
                var tableColumn = this.CreateColumn(attribute.ColumnGroupingName, attribute.Name, attribute.ValueType, attribute.ColumnWeight, attribute.Access == AttributeAccess.ReadOnly, attribute.IsCellInlineEditable);
                newColumnCreated = true;

                // Live-update attributes override the read-only argument passed above: the column
                // becomes read-only, unsortable and flagged as live data.
                if (attribute.LiveUpdate)
                {
                    tableColumn.IsSortable = false;
                    tableColumn.IsReadOnly = true;
                    tableColumn.LiveDataColumn = true;
                }

                columnDescriptor = new ColumnDescriptor(tableColumn);
                AttributeNameToColumnDescriptorMap.Add(attribute.ColumnGroupingName, columnDescriptor);
            }
            return columnDescriptor;
        }

        public IDataColumn GetColumn(IViewModelAttribute attribute, out bool newColumn)
        {
            return GetColumnDescriptor(attribute, out newColumn).Column;
        }

        public void UpdateColumnsDeleted(IEnumerable<ColumnDescriptor> deletedColumnDescriptors)
        {
            // Removes every map entry whose descriptor is among the deleted ones; Contains scans
            // the deleted sequence once for each key.
            AttributeNameToColumnDescriptorMap.RemoveKeysWhere(key => deletedColumnDescriptors.Contains(AttributeNameToColumnDescriptorMap[key]));
        }

        #region Private Methods

        private TableDataColumn CreateColumn(string columnName, string localizedName, Type type, double weight, bool isReadOnly = false, bool isInlineEditable = false)
        {
            // EncodeName escapes characters not allowed in XML names, so a grouping name with
            // spaces still yields a valid XName; for example, a space becomes _x0020_.
            var columnXName = XName.Get(XmlConvert.EncodeName(columnName), TableNamespace);
            var column = new TableDataColumn(columnXName, localizedName, type)
            {
                IsInlineEditable = isInlineEditable,
                IsReadOnly = isReadOnly,
                Weight = weight
            };

            // String columns replace the NameComparer set by the TableDataColumn constructor with
            // an alphanumeric comparer.
            if (type == typeof(string))
            {
                column.Comparer = new AlphanumericStringComparer();
            }

            return column;
        }

        #endregion
    }
}
