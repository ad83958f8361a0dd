/*
 * Holds one table row's values, one per column, taken from the attributes of one instrument
 * channel, and routes edits back to those attributes. Building the row walks the channel's
 * attributes, flattening groups. For each attribute it gets the shared column from the data
 * source's column manager and records the current value and the attribute behind it. It also marks
 * the attribute that matches the channel's group-by model attribute. The table reads through
 * GetValue, IsEditable and AvailableValues and writes through SetValue, and the data source
 * rebuilds the row through ResetTableRowContent when its view model is replaced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Implementation of current values for each table column associated with a particular instrument configuration instance
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1600:ElementsMustBeDocumented", Justification = Justifications.InternalClass)]
    public class TableRowContent : ViewModelBase, IRowContent
    {
        /// <summary>
        /// Current cell value per column; a column missing here is not set in this row.
        /// </summary>
        private readonly Dictionary<IDataColumn, object> values;
        /// <summary>
        /// Attribute behind each of this row's columns, used to write edits back, list enum choices
        /// and decide editability.
        /// </summary>
        private readonly Dictionary<IDataColumn, IViewModelAttribute> instrumentAttributeForDataColumn =
            new Dictionary<IDataColumn, IViewModelAttribute>();

        private IAttribute groupByModelAttribute;

        public TableRowContent(ITableRowViewModel instrumentTableRowViewModel, TableDataSource dataSource)
        {
            values = new Dictionary<IDataColumn, object>();
            InstrumentViewModelAttributes = new List<IViewModelAttribute>();

            InstrumentTableRowViewModel = instrumentTableRowViewModel;
            // This field and DataSource must both be set before the row contents are built,
            // because building uses the column manager and compares against this attribute.
            groupByModelAttribute = instrumentTableRowViewModel.Channel.GetGroupByAttributeForTable();
            DataSource = dataSource;
            CreateAndSetRowContent(instrumentTableRowViewModel.ChannelSpecificAttributeCollection);
        }

        public ITableRowViewModel InstrumentTableRowViewModel { get; internal set; }

        public IReadOnlyDictionary<IDataColumn, object> Values => values;

        public IViewModelAttributeActionList ViewModelAttributeActionList { get; set; }

        public bool IsLocked { get; set; }

        public IEnumerable<IMessage<IRowContent>> Messages => Enumerable.Empty<Message<IRowContent>>();

        internal TableDataSource DataSource { get; private set; }
        internal List<IViewModelAttribute> InstrumentViewModelAttributes { get; private set; }

        internal IViewModelAttribute GroupByAttribute { get; private set; }

        /// <summary>
        /// Gets the enabled values of the enum attribute shown in the given column.
        /// </summary>
        /// <param name="column">The column whose available values are requested.</param>
        /// <returns>The available values, or an empty sequence if the column has no enum attribute.</returns>
        public IEnumerable<object> AvailableValues(IDataColumn column)
        {
            IViewModelAttribute attribute;
            if (!instrumentAttributeForDataColumn.TryGetValue(column, out attribute))
            {
                return Enumerable.Empty<string>();
            }

            var enumAttribute = attribute as IEnumViewModelAttribute;
            if (enumAttribute == null)
            {
                return Enumerable.Empty<string>();
            }

            var availableValues = new List<string>();
            foreach (var enumValueInformation in enumAttribute.SupportedValuesAndInformation)
            {
                // Only enabled enum values are offered, each as its string form.
                if (enumValueInformation.Enabled)
                {
                    availableValues.Add(enumValueInformation.ValueAsString);
                }
            }

            return availableValues;
        }

        public bool SetValue(IDataColumn column, object newValue)
        {
            if (!column.IsReadOnly && IsSet(column))
            {
                var attribute = instrumentAttributeForDataColumn[column];
                // The edit goes to the attribute, not to the values map. IConvertible values are
                // converted to the attribute's type, so the string "3" becomes the int 3, and
                // Convert.ChangeType throws when no conversion exists. Read-only columns and
                // columns this row lacks return false.
                attribute.CurrentValueAsObject = newValue is IConvertible ? Convert.ChangeType(newValue, attribute.ValueType) : newValue;
                return true;
            }
            return false;
        }

        public object GetValue(IDataColumn column)
        {
            if (values.ContainsKey(column))
            {
                var value = values[column];
                var tableDataNumericValue = value as ITableDataNumericValue;
                if (tableDataNumericValue != null)
                {
                    // Numeric values are returned wrapped in a new TableDataMockNumericValue on
                    // each call; null means the column is not set in this row.
                    return new TableDataMockNumericValue(tableDataNumericValue);
                }
                return value;
            }
            return null;
        }

        public object GetDefaultValue(IDataColumn column)
        {
            if (values.ContainsKey(column))
            {
                var value = values[column];

                var tableDataNumericValue = value as ITableDataNumericValue;
                if (tableDataNumericValue != null)
                {
                    // For numeric values the wrapper's value is replaced by its default; other
                    // values, and unset columns, fall back to the column's DefaultValue.
                    var tableDataMockNumericValue = new TableDataMockNumericValue(tableDataNumericValue);
                    tableDataMockNumericValue.TableDataNumericValue = tableDataMockNumericValue.TableDataNumericDefaultValue;
                    return tableDataMockNumericValue;
                }
            }

            return column.DefaultValue;
        }

        public bool IsSet(IDataColumn column)
        {
            return Values.ContainsKey(column);
        }

        public bool IsEditable(IDataColumn column)
        {
            if (!DataSource.InstrumentViewModel.CanConfigureChannel)
            {
                return false;
            }

            // Counts selected rows across the whole table; with two or more selected, only
            // attributes that take part in multiselect are editable. For example, three selected
            // rows and an attribute whose ParticipatesInMultiselect is false give false.
            var selectionCount = DataSource.InstrumentViewModel.TableRows.Where(tableRow => tableRow.Selected).Count();
            var multiselect = selectionCount > 1;
            return instrumentAttributeForDataColumn.ContainsKey(column) && (!multiselect || instrumentAttributeForDataColumn[column].ParticipatesInMultiselect);
        }

        internal IEnumerable<IDataColumn> ResetTableRowContent()
        {
            // All three collections are cleared first because the rebuild uses Dictionary.Add,
            // which throws on a column that is already present.
            instrumentAttributeForDataColumn.Clear();
            InstrumentViewModelAttributes.Clear();
            values.Clear();

            return CreateAndSetRowContent(InstrumentTableRowViewModel.ChannelSpecificAttributeCollection);
        }

        internal void SetValueInternal(IDataColumn column, object newValue)
        {
            // The comparison is by reference, and the indexer throws if the column is not in this
            // row.
            if (values[column] != newValue)
            {
                // We have to keep track of where changes from the instrument originate.
                // If we false-notify an attribute value change when we're just refreshing from notification from the instrument,
                // we'll ping-pong changes between the instrument and the client, causing all sorts of lousy behavior.
                values[column] = newValue;
            }
        }

        internal void RefreshAttributeValue(IViewModelAttribute attribute)
        {
            // Unavailable attributes keep the value already shown.
            if (!attribute.Available)
            {
                return;
            }

            // Finds the column by a linear search for this exact attribute instance.
            var ourColumn = instrumentAttributeForDataColumn.Where(x => x.Value == attribute).FirstOrDefault().Key;
            SetValueInternal(ourColumn, attribute.CurrentValueAsObject);
        }

        #region private methods

        private List<IDataColumn> CreateAndSetRowContent(IEnumerable<IViewModelAttribute> attributeList)
        {
            var newColumns = new List<IDataColumn>();
            // Only attributes marked ShowInTable are used; a group that is not shown hides all of
            // its children.
            foreach (var attribute in attributeList.Where(a => a.ShowInTable))
            {
                var groupAttribute = attribute as IGroupViewModelAttribute;
                if (groupAttribute != null)
                {
                    // Groups are flattened: their children's columns and values belong directly to
                    // this row.
                    var columns = CreateAndSetRowContent(groupAttribute.Children);
                    newColumns.AddRange(columns);
                }
                else
                {
                    //Create Column
                    bool newColumn;
                    var dataColumn = DataSource.ColumnManager.GetColumn(attribute, out newColumn);
                    if (newColumn)
                    {
                        newColumns.Add(dataColumn);
                    }

                    // Get the datatype and the current value
                    object value = attribute.Available || !attribute.ValueType.IsValueType ? attribute.CurrentValueAsObject : Activator.CreateInstance(attribute.ValueType);
                    // An unavailable attribute of value type is stored as its type's default, for
                    // example 0.0 for double; reference types keep their current value even when
                    // unavailable.
                    values.Add(dataColumn, value);
                    // Each grouping name may appear only once per row, since a second attribute
                    // mapped to the same column makes Dictionary.Add throw.
                    instrumentAttributeForDataColumn.Add(dataColumn, attribute);
                    InstrumentViewModelAttributes.Add(attribute);

                    // The row's group-by attribute is the one whose first model attribute is the
                    // channel's group-by model attribute; First throws if an attribute has no
                    // model attributes.
                    if (attribute.GetModelAttributes().First() == groupByModelAttribute)
                    {
                        GroupByAttribute = attribute;
                    }
                }
            }
            return newColumns;
        }

        #endregion
    }
}
