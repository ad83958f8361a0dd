using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.InstrumentFramework.Document.Resources;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Interaction logic for InstrumentPickerView.xaml
    /// </summary>
    public partial class InstrumentPickerView : BaseWindow
    {
        private readonly OldInstrumentPickerViewModel _instrumentPickerViewModel;

        // This control instance is lazily created because it will make the entire dialog take an
        // extra second or so to open, even if the user never opens the Add Remote Connection panel.
        private AddRemoteHardwareConnectionView _addRemoteHardwareConnectionView;

        /// <summary>
        /// Constructor for InstrumentPickerView.
        /// </summary>
        /// <param name="instrumentPickerViewModel">The view model for the view.</param>
        public InstrumentPickerView(OldInstrumentPickerViewModel instrumentPickerViewModel)
        {
            InitializeComponent();
            _instrumentPickerViewModel = instrumentPickerViewModel;
            DataContext = _instrumentPickerViewModel;
        }

        /// <inheritDoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs on every template application, so the view model setup and the handler
            // subscription would repeat if the template were applied more than once.
            _instrumentPickerViewModel.OnPickerViewLoading();

            _instrumentPickerViewModel.PropertyChanged += ViewModelPropertyChanged;
        }

        /// <inheritDoc/>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Unsubscribes before notifying the view model so the closing work cannot reach back
            // into this closed window.
            _instrumentPickerViewModel.PropertyChanged -= ViewModelPropertyChanged;
            _instrumentPickerViewModel.OnPickerViewClosing();

            // Releasing the reference here will prevent an unnecessary ghost of this window from
            // persisting in memory.
            _addRemoteHardwareConnectionView = null;
        }

        private void ItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedContainer = ((ComboBox)sender).SelectedItem as PickerContainerLayoutInformationViewModel;
            var containerLayoutInformation = selectedContainer?.ContainerLayoutInformation;

            // The combo box Tag is bound to the row's item view model, which tells which item is
            // being assigned.
            var pickedItem = ((ComboBox)sender).Tag as PickerLayoutInformationViewModel;
            var pickerLayoutInformation = pickedItem?.PickerLayoutInformation;
            // When the selection is cleared, a null container is passed, and the item stays
            // unassigned.
            _instrumentPickerViewModel.AssignItemToContainer(pickerLayoutInformation, containerLayoutInformation);
        }

        private void ApplyClick(object sender, RoutedEventArgs e)
        {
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
            foreach (var expander in _unassignedItems.FindVisualChildren<ShellExpander>())
            {
                expander.IsExpanded = isExpanded;
            }

            // Focus moves back to the list after the button click so keyboard navigation continues
            // there.
            _unassignedItems.Focus();
        }

        /// <summary>
        /// This will create and display or hide the AddRemoteHardwareConnectionView depending on what value is passed to it.
        /// </summary>
        /// <param name="sender">the object that send the click event</param>
        /// <param name="e"> the event args</param>
        private void DisplayAddRemoteConnectionDialog(object sender, RoutedEventArgs e)
        {
            if (_addRemoteHardwareConnectionView == null)
            {
                _addRemoteHardwareConnectionView = new AddRemoteHardwareConnectionView(
                    _instrumentPickerViewModel.AddRemoteHardwareConnectionViewModel,
                    DisplayAddRemoteConnectionDialogButton);
            }

            // The button toggles the panel; the view is shown only when the new state is showing,
            // and hiding is left to the view model's IsShowing.
            _instrumentPickerViewModel.AddRemoteHardwareConnectionViewModel.IsShowing =
                !_instrumentPickerViewModel.AddRemoteHardwareConnectionViewModel.IsShowing;

            if (_instrumentPickerViewModel.AddRemoteHardwareConnectionViewModel.IsShowing)
            {
                _addRemoteHardwareConnectionView.ShowModeless(this);
            }
        }

        private void DisplayRemotePanelsPreferencesDialog(object sender, RoutedEventArgs e)
        {
            _instrumentPickerViewModel.ShowRemotePanelsPreferencesDialog(DesignerExtensions.GetEditSite(this));
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OldInstrumentPickerViewModel.ServerTooltip))
            {
                // Fires only when the view model raises a change for ServerTooltip; a null or
                // empty tooltip is ignored.
                var (server, tooltip) = _instrumentPickerViewModel.ServerTooltip;
                if (!string.IsNullOrEmpty(tooltip))
                {
                    // Runs without being awaited so the property change handler returns at once;
                    // the tooltip work continues on the UI thread.
                    ShowTooltipOnServerGroupAsync(server, tooltip).IgnoreAwait();
                }
            }
        }

        private async Task ShowTooltipOnServerGroupAsync(GrpcDeviceServerIdentifier server, string tooltip)
        {
            var serversItemsControl = await FindAndShowServersItemsControlVisualAsync();
            var serverGroupVisual = await FindVisualForServerGroupAsync(serversItemsControl, server);
            // Null when the remote instruments outer group is absent, its container was never
            // generated, no server group matches the display name, or no container exists for it;
            // then no tooltip is shown.
            if (serverGroupVisual == null)
            {
                return;
            }

            var serverGroupExpander = serverGroupVisual.FindVisualChild<ShellExpander>();
            if (serverGroupExpander != null)
            {
                serverGroupExpander.IsExpanded = true;
            }

            // Only the last server group of the last outer group is stretched, because stretching
            // any other group would push the groups below it further down.
            if (IsServerGroupLastItem(serversItemsControl, serverGroupVisual))
            {
                // In this case we set the height of the items presenter of the server group to make it take up the remaining
                // space of the container so that the non-expandable instruments in other server groups don't get pushed off the screen.
                var itemsPresenter = serverGroupVisual.FindVisualChild<ItemsPresenter>()
                    ?? ((FrameworkElement)serverGroupExpander.Content).FindVisualChild<ItemsPresenter>();
                if (itemsPresenter != null)
                {
                    // Takes the viewport height less 30, e.g. a 400 pixel viewport gives a minimum
                    // of 370 pixels for this group's items.
                    itemsPresenter.MinHeight = _unassignedScrollViewer.ViewportHeight - 30; // 30 is to give a little more space for list box insets and tooltip
                }
            }

            serverGroupVisual.BringIntoView(new Rect
            {
                // This is a little hack to bring the initial item that the user sees onto the screen.
                // It's better to do that instead of just making sure the item is on the screen not necessarily at the top
                // to make it more likely that the pointer is over the visual when the tooltip is created.
                Height = _unassignedScrollViewer.ViewportHeight
            });
            // The group is already expanded and scrolled so that the tooltip anchors to a visual
            // that is on screen.
            await AddRemoteHardwareConnectionHelpers.DisplayTooltipAsync(serverGroupVisual, tooltip);
        }

        private async Task<FrameworkElement> FindVisualForServerGroupAsync(ItemsControl serversItemsControl, GrpcDeviceServerIdentifier server)
        {
            if (serversItemsControl == null)
            {
                return null;
            }

            // Find the group corresponding to the new server
            var serverGroup = serversItemsControl.Items.Groups.OfType<CollectionViewGroup>()
                .FirstOrDefault(x => (string)x.Name == server.DisplayName);
            if (serverGroup == null)
            {
                return null;
            }

            // Returns null if the container for this group has not been generated yet, for example
            // when it is virtualized.
            return (FrameworkElement)serversItemsControl.ItemContainerGenerator.ContainerFromItem(serverGroup);
        }

        private async Task<ItemsControl> FindAndShowServersItemsControlVisualAsync()
        {
            var expander = FindOuterExpanderForRemoteInstruments();
            if (expander == null)
            {
                return null;
            }

            // The expander must be expanded before the inner ItemsControl is generated, and its
            // visuals appear only after a later layout pass.
            expander.IsExpanded = true;
            expander.BringIntoView();
            // This may take some arbitrary amount of time until the visuals are generated.
            // With trial and error, a total duration of about 100ms seemed to work perfectly
            // in the general case.
            // Though we'll poll for an indefinite (larger amount) of time to give this a better
            // chance of succeeding.
            for (int i = 0; i < 100; i++)
            {
                // The servers ItemsControl may be reachable only through the expander's content
                // and not through its own visual tree, so both are tried.
                var serversItemsControl = expander.FindVisualChild<ItemsControl>()
                    ?? ((FrameworkElement)expander.Content).FindVisualChild<ItemsControl>();
                if (serversItemsControl != null)
                {
                    return serversItemsControl;
                }

                // Polls up to 100 times at 10 ms intervals, so roughly one second at least before
                // giving up and returning null.
                await Task.Delay(10);
            }

            return null;
        }

        private ShellExpander FindOuterExpanderForRemoteInstruments()
        {
            var remoteInstrumentsGroup = GetRemoteInstrumentsGroup();
            if (remoteInstrumentsGroup == null)
            {
                return null;
            }

            var outerExpanderForRemoteInstrumentsContainer = _unassignedItems.ItemContainerGenerator.ContainerFromItem(remoteInstrumentsGroup);
            if (outerExpanderForRemoteInstrumentsContainer == null)
            {
                return null;
            }

            // This needs to come from here otherwise FindVisualChild uses the cached Visual which
            // can become out of date when the view updates (for example, when a new visa server is added).
            return outerExpanderForRemoteInstrumentsContainer.FindVisualChild<ShellExpander>();
        }

        private bool IsServerGroupLastItem(ItemsControl serversItemsControl, FrameworkElement serverGroupVisual)
        {
            // The server group should be the last item of a group, this should imply recent creation
            if (GetRemoteInstrumentsGroup() != _unassignedItems.Items.Groups.Last())
            {
                return false;
            }

            // Assumes the servers ItemsControl has at least one group; Last throws on an empty
            // sequence.
            var lastServerGroup = serversItemsControl.Items.Groups.Last();
            return serversItemsControl.ItemContainerGenerator.ContainerFromItem(lastServerGroup) == serverGroupVisual;
        }

        private CollectionViewGroup GetRemoteInstrumentsGroup() =>
            _unassignedItems.Items.Groups.OfType<CollectionViewGroup>()
            .FirstOrDefault(x=>(string)x.Name == Strings.InstrumentPickerOuterGroupRemoteInstruments);
    }
}
