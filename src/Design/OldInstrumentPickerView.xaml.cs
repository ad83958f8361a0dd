/*
 * Code-behind for a dialog window, with an OldInstrumentPickerViewModel as its data context, that
 * lets the user assign picker items to containers. OnApplyTemplate notifies the view model and
 * subscribes to it, and OnClosed unsubscribes and notifies it again, so property changes reach the
 * view only while it is open. A ServerTooltip change makes the view find that server's group in
 * the unassigned list, expand it, scroll it into view and show the tooltip there. Other handlers
 * forward combo box selections, toggle a lazily created modeless remote connection window, clear
 * the search text, and expand or collapse all unassigned groups.
 */
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.Controls.Shell;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NationalInstruments.Design;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Interaction logic for OldInstrumentPickerView.xaml
    /// </summary>
    public partial class OldInstrumentPickerView
    {
        private readonly OldInstrumentPickerViewModel _instrumentPickerViewModel;
        /// <summary>
        /// Created on the first click in DisplayAddRemoteConnectionDialog, reused on later clicks,
        /// and dropped in OnClosed.
        /// </summary>
        private AddRemoteHardwareConnectionView _addRemoteHardwareConnectionView;

        /// <summary>
        /// Instantiate new instance of <see cref="OldInstrumentPickerView"/>
        /// </summary>
        public OldInstrumentPickerView(OldInstrumentPickerViewModel instrumentPickerViewModel)
        {
            InitializeComponent();
            _instrumentPickerViewModel = instrumentPickerViewModel;
            DataContext = _instrumentPickerViewModel;
        }

        /// <summary>
        /// Applies template and subscribes to <see cref="OldInstrumentPickerViewModel.PropertyChanged"/>.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _instrumentPickerViewModel.OnPickerViewLoading();
            // Subscribed after OnPickerViewLoading, so changes raised during loading are not
            // handled here.
            _instrumentPickerViewModel.PropertyChanged += ViewModelPropertyChanged;
        }

        /// <summary>
        /// Handles event <see cref="BaseWindow.Closed"/>
        /// </summary>
        /// <remarks>
        /// Handles event and unsubscribes from <see cref="OldInstrumentPickerViewModel.PropertyChanged"/>.
        /// </remarks>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Unsubscribing before OnPickerViewClosing keeps changes that the view model raises
            // while closing from reaching this window.
            _instrumentPickerViewModel.PropertyChanged -= ViewModelPropertyChanged;
            _instrumentPickerViewModel.OnPickerViewClosing();
            _addRemoteHardwareConnectionView = null;
        }

        /// <summary>
        /// Handles event <see cref="System.Windows.Controls.Primitives.Selector.SelectionChanged"/>.
        /// </summary>
        /// <remarks>
        /// Handles event and calls <see cref="OldInstrumentPickerViewModel.AssignItemToContainer"/>.
        /// </remarks>
        private void ItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            // The combo box Tag carries the picker item it belongs to, and its selected item is
            // the chosen container. If either has another type, the value becomes null and is
            // passed on as null.
            var containerLayoutInformation = (comboBox.SelectedItem as PickerContainerLayoutInformationViewModel)?.ContainerLayoutInformation;
            var pickerLayoutInformation = (comboBox.Tag as PickerLayoutInformationViewModel)?.PickerLayoutInformation;
            _instrumentPickerViewModel.AssignItemToContainer(pickerLayoutInformation, containerLayoutInformation);
        }

        /// <summary>
        /// Handles event <see cref="System.Windows.Controls.Primitives.ButtonBase.Click"/>.
        /// </summary>
        /// <remarks>
        /// Handles event and calls <see cref="Window.DialogResult"/>.
        /// </remarks>
        private void ApplyClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and reports true to
            // the caller.
            DialogResult = true;
        }

        private void ExpandAllClick(object sender, RoutedEventArgs e)
        {
            SetAllUnassignedItemsExpansion(true);
        }

        private void CollapseAllClick(object sender, RoutedEventArgs e)
        {
            SetAllUnassignedItemsExpansion(false);
        }

        private void SearchClearClick(object sender, RoutedEventArgs e)
        {
            _instrumentPickerViewModel.SearchText = string.Empty;
        }

        private void SetAllUnassignedItemsExpansion(bool isExpanded)
        {
            // Walks the visual tree, so only expanders inside group containers that currently
            // exist as visuals are changed.
            foreach (var expander in VisualTreeWalker.FindVisualChildren<ShellExpander>(_unassignedItems))
                expander.IsExpanded = isExpanded;

            _unassignedItems.Focus();
        }

        private void DisplayAddRemoteConnectionDialog(object sender, RoutedEventArgs e)
        {
            if (_addRemoteHardwareConnectionView == null)
            {
                _addRemoteHardwareConnectionView = new AddRemoteHardwareConnectionView(_instrumentPickerViewModel.AddRemoteHardwareConnectionViewModel,
                    DisplayAddRemoteConnectionDialogButton);
            }

            // Each click flips IsShowing. The window is shown only when the flag turns true;
            // nothing here hides it when the flag turns false.
            _instrumentPickerViewModel.AddRemoteHardwareConnectionViewModel.IsShowing = !_instrumentPickerViewModel.AddRemoteHardwareConnectionViewModel.IsShowing;

            if (_instrumentPickerViewModel.AddRemoteHardwareConnectionViewModel.IsShowing)
            {
                _addRemoteHardwareConnectionView.ShowModeless(this);
            }
        }

        private void DisplayRemotePanelsPreferencesDialog(object sender, RoutedEventArgs e)
        {
            _instrumentPickerViewModel.ShowRemotePanelsPreferencesDialog(this.GetEditSite());
        }

        private void ViewModelPropertyChanged(object sender,
                                              PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OldInstrumentPickerViewModel.ServerTooltip))
            {
                (var server, var tooltip) = _instrumentPickerViewModel.ServerTooltip;
                // Empty tooltips are ignored, and so are servers whose group has no generated
                // container in the unassigned list.
                if (!string.IsNullOrEmpty(tooltip))
                {
                    if (FindGroupVisualForServer(server) is FrameworkElement serverGroupVisual)
                        AsyncHelpers.IgnoreAwait(ShowTooltipOnServerGroupAsync(tooltip, serverGroupVisual));
                }
            }
        }

        private DependencyObject FindGroupVisualForServer(GrpcDeviceServerIdentifier server)
        {
            // A group matches when its name equals the server's display name.
            var group = _unassignedItems.Items.Groups.OfType<CollectionViewGroup>().FirstOrDefault(x => (string)x.Name == server.DisplayName);
            return _unassignedItems.ItemContainerGenerator.ContainerFromItem(group);
        }

        private async Task ShowTooltipOnServerGroupAsync(string tooltip, FrameworkElement serverGroupVisual)
        {
            var expander = VisualTreeWalker.FindVisualChild<ShellExpander>(serverGroupVisual);
            if (expander != null)
                expander.IsExpanded = true;

            var lastGroup = _unassignedItems.Items.Groups.Last();
            // When the target is the last of several groups, its items presenter is stretched to
            // nearly the viewport height. This leaves enough content below the group header for it
            // to be scrolled up to the top.
            if (_unassignedItems.Items.Groups.Count > 1
                && _unassignedItems.ItemContainerGenerator.ContainerFromItem(lastGroup) == serverGroupVisual)
            {
                var itemsPresenter = VisualTreeWalker.FindVisualChild<ItemsPresenter>(serverGroupVisual)
                                  ?? VisualTreeWalker.FindVisualChild<ItemsPresenter>((FrameworkElement)expander.Content);
                if (itemsPresenter != null)
                    itemsPresenter.MinHeight = _unassignedScrollViewer.ViewportHeight - 22;
            }

            // The requested rectangle starts at the group's origin and is one viewport tall, so
            // the scroll viewer brings as much of the group into view as fits.
            serverGroupVisual.BringIntoView(new Rect { Height = _unassignedScrollViewer.ViewportHeight });

            await AddRemoteHardwareConnectionHelpers.DisplayTooltipAsync(serverGroupVisual, tooltip);
        }
    }
}
