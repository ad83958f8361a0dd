// Stands in for the host framework's table editor control (NationalInstruments.Controls.Tables): lists the rows of the
// visible groups of the table view model it is given as data context, each row as its values side by side, and keeps the
// rows it shows selected in step with the view model's selection, both ways.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;

namespace NationalInstruments.Controls.Tables
{
    public class TableControl : ListBox
    {
        private SctViewModel viewModel;
        private bool synchronizing;

        public TableControl()
        {
            SelectionMode = SelectionMode.Extended;
            var values = new FrameworkElementFactory(typeof(ItemsControl));
            values.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("Values.Values"));
            var horizontal = new FrameworkElementFactory(typeof(StackPanel));
            horizontal.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            values.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(horizontal));
            ItemTemplate = new DataTemplate { VisualTree = values };
            DataContextChanged += (sender, e) => Attach(e.NewValue as SctViewModel);
            SelectionChanged += (sender, e) => SelectInViewModel();
        }

        private void Attach(SctViewModel newViewModel)
        {
            if (viewModel != null)
            {
                viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
            viewModel = newViewModel;
            if (viewModel != null)
            {
                viewModel.PropertyChanged += OnViewModelPropertyChanged;
                ShowRows();
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SctViewModel.VisibleGroups))
            {
                ShowRows();
            }
            else if (e.PropertyName == nameof(SctViewModel.SelectedRowRanges))
            {
                ShowSelection();
            }
        }

        private void ShowRows()
        {
            synchronizing = true;
            ItemsSource = viewModel.VisibleGroups.SelectMany(group => group.Rows.Rows).ToList();
            synchronizing = false;
            ShowSelection();
        }

        private void ShowSelection()
        {
            synchronizing = true;
            SelectedItems.Clear();
            foreach (var index in viewModel.SelectedRowRanges.Indices().Where(i => i < viewModel.DataSource.Count))
            {
                SelectedItems.Add(viewModel.DataSource[index]);
            }
            synchronizing = false;
        }

        private void SelectInViewModel()
        {
            if (synchronizing || viewModel == null)
            {
                return;
            }
            var rows = viewModel.DataSource.ToList();
            using (viewModel.BeginSelectionChange())
            {
                viewModel.ClearSelection();
                foreach (var row in SelectedItems.OfType<IRowContent>())
                {
                    var index = rows.IndexOf(row);
                    viewModel.SelectRange(DataRowRange.Create(index, index));
                }
            }
        }
    }
}
