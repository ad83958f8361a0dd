using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.InstrumentFramework.Resources;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides container layout information for Picker.
    /// </summary>
    public class PickerContainerLayoutInformationViewModel : BaseViewModel
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PickerContainerLayoutInformationViewModel"/> class with the specified container layout information.
        /// </summary>
        /// <param name="containerLayoutInformation">Container Layout Information.</param>
        public PickerContainerLayoutInformationViewModel(ContainerLayoutInformation containerLayoutInformation)
        {
            ContainerLayoutInformation = containerLayoutInformation;
            // The collection is created once here and never replaced, so bindings to
            // ContainerItems stay attached to the same instance.
            ContainerItems = new ObservableCollection<PickerLayoutInformationViewModel>();
            // A new container starts as assignable until someone sets this to false.
            IsAssignableForItem = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the container layout information of this viewModel.
        /// </summary>
        public ContainerLayoutInformation ContainerLayoutInformation { get; }

        /// <summary>
        /// Gets the container name.
        /// </summary>
        public string ContainerName => ContainerLayoutInformation.Name;

        /// <summary>
        /// Gets a display name of the container.
        /// </summary>
        public string ContainerDisplayName => GetContainerDisplayName();

        /// <summary>
        /// Gets the assignment state of the container.
        /// </summary>
        public LayoutAssignmentState LayoutAssignmentState => ContainerLayoutInformation.LayoutAssignmentState;

        /// <summary>
        /// Gets the presentation of the container such as panel, section, etc.
        /// </summary>
        public PanelPresentation PanelPresentation => ContainerLayoutInformation.PanelPresentation;

        /// <summary>
        /// Gets the model definition type of the container.
        /// </summary>
        // Required for the DataTemplate
        public string ModelDefinitionType => ContainerLayoutInformation.ModelDefinitionType;

        /// <summary>
        /// Gets the visibility for the configuration visualization section.
        /// </summary>
        public Visibility ConfigurationVisualization => ContainerLayoutInformation.PanelPresentation == PanelPresentation.Panel ? Visibility.Visible : Visibility.Collapsed;

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the container items collection.
        /// </summary>
        public ObservableCollection<PickerLayoutInformationViewModel> ContainerItems { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this container is assignable for an item or not.
        /// </summary>
        public bool IsAssignableForItem
        {
            get => _isAssignableForItem;

            set
            {
                _isAssignableForItem = value;
                // Change notification is raised on every set, even when the value is unchanged.
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Initializes the supported container items,
        /// then the container display name is recalculated.
        /// </summary>
        /// <param name="pickerLayoutInformationViewModels">Supported PickerLayoutInformationViewModel</param>
        public void InitializeContainerItems(IEnumerable<PickerLayoutInformationViewModel> pickerLayoutInformationViewModels)
        {
            // Items are appended to what is already there, so calling this twice adds the same
            // items twice.
            foreach (var layout in pickerLayoutInformationViewModels)
            {
                ContainerItems.Add(layout);
            }

            // The display name depends on the items through the remote suffix. It is raised once
            // after the whole batch. An empty sequence still raises it.
            NotifyPropertyChanged(nameof(ContainerDisplayName));
        }

        /// <summary>
        /// Notifies that the new item has been added to this container.
        /// The container display name is recalculated.
        /// </summary>
        /// <param name="pickerLayoutInformationViewModel">Added item instance.</param>
        public void OnItemAdded(PickerLayoutInformationViewModel pickerLayoutInformationViewModel)
        {
            ContainerItems.Add(pickerLayoutInformationViewModel);

            NotifyPropertyChanged(nameof(ContainerDisplayName));
        }

        /// <summary>
        /// Notifies that the item has been removed from this container.
        /// </summary>
        /// <param name="pickerLayoutInformationViewModel">Removed item instance.</param>
        public void OnItemRemoved(PickerLayoutInformationViewModel pickerLayoutInformationViewModel)
        {
            // Removing an item that is not in the collection changes nothing, but the notification
            // is still raised.
            ContainerItems.Remove(pickerLayoutInformationViewModel);

            NotifyPropertyChanged(nameof(ContainerDisplayName));
        }

        /// <summary>
        /// Notifies that the item has been removed from this container
        /// by clicking the item's remove button.
        /// </summary>
        /// <param name="pickerLayoutInformationViewModel">Removed item instance.</param>
        public void OnRemoveItemClicked(PickerLayoutInformationViewModel? pickerLayoutInformationViewModel)
        {
            // Removal goes to the model of the item's own Parent container, which may differ from
            // this one. ContainerItems is left alone here and changes only through OnItemRemoved.
            // A null item or a null Parent means nothing happens.
            pickerLayoutInformationViewModel?.Parent?.ContainerLayoutInformation.RemoveItem(pickerLayoutInformationViewModel.PickerLayoutInformation);
        }

        #endregion

        #region Private Methods

        private string GetContainerDisplayName()
        {
            // Only device items count as remote, and only in a container whose presentation is not
            // None. Other item types never add the suffix.
            bool hasRemoteItem = PanelPresentation != PanelPresentation.None
                && ContainerItems.OfType<DeviceLayoutInformationViewModel>().Any(i => i.IsRemote);

            // A container named "Rack1" that holds a remote device gets its name formatted into
            // RemotePanelNameWithSuffix. Without a remote device it stays "Rack1".
            return hasRemoteItem
                ? string.Format(Strings.RemotePanelNameWithSuffix, ContainerName)
                : ContainerName;
        }


        #endregion

        #region Private Fields

        private bool _isAssignableForItem;

        #endregion

    }
}
