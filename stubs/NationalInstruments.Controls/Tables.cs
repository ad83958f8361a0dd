// Stands in for the host framework's table editor (NationalInstruments.Controls.Tables and its Model and ViewModel
// namespaces): a data source of rows (a value per column) in the order of its grouping column, grouped by that
// column's values, with filters on the rows and per-group column filters, telling its view model of rows added and
// removed; the view model's row selection (ranges of row indices, changes told once per batch), filters and the
// visible groups whose rows tell the view of changed values. The group and sort descriptions stand in the
// NationalInstruments namespace, where callers that also import System.ComponentModel find them before WPF's own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Tables;
using NationalInstruments.Controls.Tables.Model;
using GroupDescription = NationalInstruments.Controls.Tables.Model.GroupDescription;
using SortDescription = NationalInstruments.Controls.Tables.Model.SortDescription;

namespace NationalInstruments.Restricted
{
    public static class ListHelper
    {
        /// <summary>The index of the item in the sequence; -1 when it is not there.</summary>
        public static int IndexOf<T>(IEnumerable<T> items, T item)
        {
            var index = 0;
            foreach (var candidate in items)
            {
                if (Equals(candidate, item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}

namespace NationalInstruments.Controls.Tables
{
    public static class DataSourceStrings
    {
        public const string AllItemsGroupName = "All Items";
    }

    /// <summary>Orders by name as text, ignoring case.</summary>
    public class NameComparer : IComparer
    {
        public virtual int Compare(object x, object y) => string.Compare(x?.ToString(), y?.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Orders text with the numbers in it compared by value: "ai2" before "ai10".</summary>
    public sealed class AlphanumericStringComparer : NameComparer
    {
        public override int Compare(object x, object y)
        {
            var left = System.Text.RegularExpressions.Regex.Split(x?.ToString() ?? string.Empty, "([0-9]+)");
            var right = System.Text.RegularExpressions.Regex.Split(y?.ToString() ?? string.Empty, "([0-9]+)");
            for (var i = 0; i < Math.Min(left.Length, right.Length); i++)
            {
                var result = i % 2 == 1 ? decimal.Parse(left[i]).CompareTo(decimal.Parse(right[i])) : string.Compare(left[i], right[i], StringComparison.OrdinalIgnoreCase);
                if (result != 0)
                {
                    return result;
                }
            }
            return left.Length.CompareTo(right.Length);
        }
    }
}

namespace NationalInstruments.Controls.Tables.Model
{
    /// <summary>The rows of one group: those whose grouping value is Value, in RowRange.</summary>
    public class GroupDescription
    {
        public GroupDescription(string name, object value, DataRowRange rowRange)
        {
            Name = name;
            Value = value;
            RowRange = rowRange;
        }

        public string Name { get; }

        public object Value { get; }

        public DataRowRange RowRange { get; }

        /// <summary>Which columns the group shows; all when null.</summary>
        public Func<IDataColumn, bool> ColumnFilter { get; set; }

        public bool EqualsNameAndValue(GroupDescription other) => other != null && Name == other.Name && Equals(Value, other.Value);
    }

    public sealed class SortDescription
    {
        public SortDescription(ColumnDescriptor column, ListSortDirection direction)
        {
            Column = column;
            Direction = direction;
        }

        public ColumnDescriptor Column { get; }

        public ListSortDirection Direction { get; }
    }

    public interface IDataColumn
    {
        XName Name { get; }

        string LocalizedName { get; }

        Type DataType { get; }

        bool IsReadOnly { get; set; }

        bool IsSortable { get; set; }

        /// <summary>Whether the column shows values that change as the instrument runs.</summary>
        bool LiveDataColumn { get; set; }

        double Weight { get; set; }

        IComparer Comparer { get; set; }

        object DefaultValue { get; }

        IEnumerable<string> AvailableValues { get; set; }
    }

    public class DataColumn : IDataColumn
    {
        public DataColumn(XName name, string localizedName, Type type, bool isReadOnly)
        {
            Name = name;
            LocalizedName = localizedName;
            DataType = type;
            IsReadOnly = isReadOnly;
        }

        public XName Name { get; }

        public string LocalizedName { get; }

        public Type DataType { get; }

        public bool IsReadOnly { get; set; }

        public bool IsSortable { get; set; } = true;

        public bool LiveDataColumn { get; set; }

        public double Weight { get; set; }

        public IComparer Comparer { get; set; }

        public object DefaultValue => DataType.IsValueType ? Activator.CreateInstance(DataType) : null;

        public virtual IEnumerable<string> AvailableValues { get; set; }
    }

    public sealed class ColumnDescriptor
    {
        public ColumnDescriptor(IDataColumn column)
        {
            Column = column;
        }

        public IDataColumn Column { get; }
    }

    public interface IMessage<out T>
    {
        string Text { get; }
    }

    public sealed class Message<T> : IMessage<T>
    {
        public Message(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public interface IRowContent
    {
        IReadOnlyDictionary<IDataColumn, object> Values { get; }

        bool IsLocked { get; set; }

        IEnumerable<IMessage<IRowContent>> Messages { get; }

        IEnumerable<object> AvailableValues(IDataColumn column);

        bool SetValue(IDataColumn column, object newValue);

        object GetValue(IDataColumn column);

        object GetDefaultValue(IDataColumn column);

        bool IsSet(IDataColumn column);

        bool IsEditable(IDataColumn column);
    }

    public interface ITableDataNumericValue<T>
    {
        T Value { get; set; }

        T DefaultValue { get; }

        T MaximumValue { get; }

        T MinimumValue { get; }

        string FormattedUnits { get; }

        IValueFormatter ValueFormatter { get; }

        NumericCoercionMode NumericCoercionMode { get; }
    }

    /// <summary>The rows from StartIndex to EndIndex, both included.</summary>
    public readonly struct DataRowRange
    {
        private DataRowRange(int startIndex, int endIndex)
        {
            StartIndex = startIndex;
            EndIndex = endIndex;
        }

        public int StartIndex { get; }

        public int EndIndex { get; }

        public IEnumerable<int> Indices => Enumerable.Range(StartIndex, EndIndex - StartIndex + 1);

        public static DataRowRange Create(int startIndex, int endIndex) => new DataRowRange(startIndex, endIndex);
    }

    public static class DataRowRangeExtensions
    {
        public static IEnumerable<int> Indices(this IEnumerable<DataRowRange> ranges) => ranges.SelectMany(range => range.Indices);
    }

    public sealed class FilterDescription
    {
        public FilterDescription(Predicate<object> filter)
        {
            Filter = filter;
        }

        public Predicate<object> Filter { get; }
    }

    public sealed class GroupInfo
    {
        public GroupInfo(GroupDescription groupDescription)
        {
            GroupDescription = groupDescription;
        }

        public GroupDescription GroupDescription { get; }
    }

    public sealed class ColumnCollection : List<ColumnDescriptor>
    {
        public void AddItems(IEnumerable<ColumnDescriptor> columns) => AddRange(columns.Where(column => !Contains(column)).ToList());
    }

    /// <summary>
    /// The rows of a table, in the order of the grouping column when grouped; the filters decide which rows are active.
    /// Rows added and removed are told to the view model.
    /// </summary>
    public class ContentDataSource : IEnumerable<IRowContent>
    {
        private readonly List<IRowContent> rows = new List<IRowContent>();
        private List<GroupInfo> groupInfos;

        public event Action<IRowContent[], int[]> RowsAdded;

        public event Action<IRowContent[], int[]> RowsRemoved;

        public IRowContent this[int index] => rows[index];

        public int Count => rows.Count;

        public ColumnCollection AllColumns { get; } = new ColumnCollection();

        public List<FilterDescription> Filters { get; } = new List<FilterDescription>();

        public IEnumerable<IRowContent> ActiveRows => rows.Where(IsActive).ToList();

        public SortDescription GroupSortDescription { get; set; }

        public IEnumerable<GroupInfo> GroupInfos => groupInfos ?? (groupInfos = new List<GroupInfo> { new GroupInfo(CreateGroupDescription(DataSourceStrings.AllItemsGroupName, null, DataRowRange.Create(0, Count - 1))) });

        /// <summary>Names a group by its value as text; the ungrouped group by the name given.</summary>
        public virtual GroupDescription CreateGroupDescription(string name, object value, DataRowRange rowRange) =>
            new GroupDescription(value == null ? name : Convert.ToString(value), value, rowRange);

        /// <summary>Sorts the rows by the sort's column and makes one group of each run of equal values.</summary>
        public IEnumerable<GroupDescription> GroupBy(SortDescription sortDescription)
        {
            var column = sortDescription.Column.Column;
            var comparer = column.Comparer ?? Comparer.Default;
            var sorted = rows.Select((row, index) => (row, index)).OrderBy(entry => entry.row.GetValue(column), Comparer<object>.Create(comparer.Compare))
                .ThenBy(entry => entry.index).Select(entry => entry.row).ToList();
            if (sortDescription.Direction == ListSortDirection.Descending)
            {
                sorted.Reverse();
            }
            rows.Clear();
            rows.AddRange(sorted);
            GroupSortDescription = sortDescription;
            groupInfos = new List<GroupInfo>();
            for (var start = 0; start < rows.Count;)
            {
                var value = rows[start].GetValue(column);
                var end = start;
                while (end + 1 < rows.Count && Equals(rows[end + 1].GetValue(column), value))
                {
                    end++;
                }
                var group = CreateGroupDescription(column.LocalizedName, value, DataRowRange.Create(start, end));
                groupInfos.Add(new GroupInfo(group));
                yield return group;
                start = end + 1;
            }
        }

        public bool IsRowInThisGroup(IRowContent row, GroupDescription groupDescription) =>
            GroupSortDescription == null || Equals(row.GetValue(GroupSortDescription.Column.Column), groupDescription.Value);

        public void AddItems(IEnumerable<IRowContent> items)
        {
            var added = items.ToArray();
            var start = rows.Count;
            rows.AddRange(added);
            Regroup();
            RowsAdded?.Invoke(added, added.Select(row => rows.IndexOf(row)).ToArray());
        }

        public void RemoveItemAt(int index)
        {
            var removed = rows[index];
            rows.RemoveAt(index);
            Regroup();
            RowsRemoved?.Invoke(new[] { removed }, new[] { index });
        }

        /// <summary>The index of the first active row that matches; -1 when none does.</summary>
        public int FindItem(Func<IRowContent, bool> match, out IRowContent item)
        {
            item = rows.FirstOrDefault(row => IsActive(row) && match(row));
            return item == null ? -1 : rows.IndexOf(item);
        }

        /// <summary>Sets the value in the column of each row in the ranges; returns the rows that took it.</summary>
        public virtual IEnumerable<int> SetValue(IEnumerable<DataRowRange> rowRanges, IDataColumn column, object value) =>
            rowRanges.Indices().Where(index => rows[index].SetValue(column, value)).ToList();

        public void AddNewColumnsAndNotify(HashSet<IDataColumn> columns) =>
            AllColumns.AddItems(columns.Where(column => AllColumns.All(descriptor => descriptor.Column != column)).Select(column => new ColumnDescriptor(column)));

        /// <summary>Removes the columns no row has a value in.</summary>
        protected virtual IList<ColumnDescriptor> RemoveUnusedColumnsAndNotify()
        {
            var unused = AllColumns.Where(descriptor => !rows.Any(row => row.IsSet(descriptor.Column))).ToList();
            unused.ForEach(descriptor => AllColumns.Remove(descriptor));
            return unused;
        }

        public IEnumerator<IRowContent> GetEnumerator() => rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private bool IsActive(IRowContent row) => Filters.All(filter => filter.Filter(row));

        private void Regroup()
        {
            groupInfos = null;
            if (GroupSortDescription != null)
            {
                GroupBy(GroupSortDescription).ToArray();
            }
        }
    }
}

namespace NationalInstruments.Controls.Tables.ViewModel
{
    /// <summary>The rows a group shows; tells the view which values changed (a null row or column: all of them).</summary>
    public sealed class SctRowsViewModel
    {
        public SctRowsViewModel(IEnumerable<IRowContent> rows)
        {
            Rows = rows.ToList();
        }

        public IReadOnlyList<IRowContent> Rows { get; }

        public event Action<IRowContent, IDataColumn> RowColumnValueChanged;

        public void NotifyRowColumnValueChanged(IRowContent row = null, IDataColumn column = null) => RowColumnValueChanged?.Invoke(row, column);
    }

    public sealed class SctGroupViewModel
    {
        public SctGroupViewModel(GroupDescription groupDescription, IEnumerable<IRowContent> rows, IEnumerable<IDataColumn> columns)
        {
            GroupDescription = groupDescription;
            Rows = new SctRowsViewModel(rows);
            Columns = columns.ToList();
        }

        public GroupDescription GroupDescription { get; }

        public SctRowsViewModel Rows { get; }

        public IReadOnlyList<IDataColumn> Columns { get; }
    }

    /// <summary>
    /// A table's view model: which rows are selected (ranges of row indices; a change is told once, when a batch of
    /// changes ends), the filters on its data source and the groups with active rows, each with the columns it shows.
    /// </summary>
    public class SctViewModel : BaseNotifier
    {
        private List<DataRowRange> selectedRowRanges = new List<DataRowRange>();
        private int selectionBatches;
        private List<DataRowRange> selectionBeforeBatch;

        public SctViewModel(ContentDataSource dataSource)
        {
            DataSource = dataSource;
            DataSource.RowsAdded += RowsAdded;
            DataSource.RowsRemoved += RowsRemoved;
        }

        public ContentDataSource DataSource { get; }

        public int FrozenColumnCount { get; set; }

        public IEnumerable<DataRowRange> SelectedRowRanges => selectedRowRanges;

        public int SelectedRowCount => selectedRowRanges.Indices().Count();

        public IEnumerable<SctGroupViewModel> VisibleGroups { get; private set; } = Enumerable.Empty<SctGroupViewModel>();

        public IDisposable BeginSelectionChange()
        {
            if (selectionBatches++ == 0)
            {
                selectionBeforeBatch = selectedRowRanges.ToList();
            }
            return new SelectionBatch(this);
        }

        public void SelectRange(DataRowRange range)
        {
            using (BeginSelectionChange())
            {
                selectedRowRanges.Add(range);
            }
        }

        public void ClearSelection()
        {
            using (BeginSelectionChange())
            {
                selectedRowRanges.Clear();
            }
        }

        public void AddFilterDescription(FilterDescription filterDescription) => DataSource.Filters.Add(filterDescription);

        public void ClearFilters()
        {
            DataSource.Filters.Clear();
            Filter();
        }

        /// <summary>Shows the groups that have active rows, and drops the selection of rows no longer active.</summary>
        public void Filter()
        {
            var active = DataSource.ActiveRows.ToList();
            VisibleGroups = DataSource.GroupInfos.Select(info => info.GroupDescription)
                .Select(group => new SctGroupViewModel(group, group.RowRange.Indices.Where(i => i < DataSource.Count).Select(i => DataSource[i]).Where(active.Contains),
                    DataSource.AllColumns.Select(descriptor => descriptor.Column).Where(column => group.ColumnFilter?.Invoke(column) ?? true)))
                .Where(group => group.Rows.Rows.Any()).ToList();
            NotifyPropertyChanged(nameof(VisibleGroups));
        }

        public virtual void RowsAdded(IRowContent[] addedRows, int[] indices) => Filter();

        public virtual void RowsRemoved(IRowContent[] removedRows, int[] indices)
        {
            using (BeginSelectionChange())
            {
                selectedRowRanges = selectedRowRanges.Indices().Where(i => i < DataSource.Count).Select(i => DataRowRange.Create(i, i)).ToList();
            }
            Filter();
        }

        public virtual void OnSelectionChanged(IEnumerable<DataRowRange> oldSelection, IEnumerable<DataRowRange> newSelection)
        {
            NotifyPropertyChanged(nameof(SelectedRowRanges));
        }

        private void EndSelectionChange()
        {
            if (--selectionBatches == 0 && !selectionBeforeBatch.Indices().SequenceEqual(selectedRowRanges.Indices()))
            {
                OnSelectionChanged(selectionBeforeBatch, selectedRowRanges.ToList());
            }
        }

        private sealed class SelectionBatch : IDisposable
        {
            private SctViewModel owner;

            public SelectionBatch(SctViewModel owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                owner?.EndSelectionChange();
                owner = null;
            }
        }
    }

    /// <summary>The view model of a table over a content data source.</summary>
    public class ContentSctViewModel : SctViewModel
    {
        public ContentSctViewModel(ContentDataSource dataSource)
            : base(dataSource)
        {
            Filter();
        }
    }

    /// <summary>Raises PropertyChanged.</summary>
    public abstract class BaseNotifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
