using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides layout information for Picker.
    /// </summary>
    public class PickerLayoutInformationViewModel : BaseViewModel
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PickerLayoutInformationViewModel"/> class with the specified layout information.
        /// </summary>
        /// <param name="pickerLayoutInformation">Picker Layout Information.</param>
        public PickerLayoutInformationViewModel(PickerLayoutInformation pickerLayoutInformation)
        {
            PickerLayoutInformation = pickerLayoutInformation;
            SupportedContainers = new ObservableCollection<PickerContainerLayoutInformationViewModel>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the identification Name of this item.
        /// </summary>
        public string Name
        {
            get => PickerLayoutInformation.Name;
            set
            {
                // The equality check skips notifications when nothing changed. DisplayName is
                // raised too because it falls back to Name.
                if (PickerLayoutInformation.Name == value)
                    return;
                PickerLayoutInformation.Name = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Gets or sets the parent or group name of this layout item.
        /// For hardware panel layout item type, this property returns the chassis name.
        /// For measurement panel and measurement container item type, this property returns the plugin's name.
        /// </summary>
        public virtual string ParentOrGroupName
        {
            get => PickerLayoutInformation.ParentOrGroupName;
            set
            {
                if (PickerLayoutInformation.ParentOrGroupName == value)
                    return;
                PickerLayoutInformation.ParentOrGroupName = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the upper case version of parent or group name.
        /// Used for slot value comparison.
        /// </summary>
        public string ParentOrGroupNameUpperCase => ParentOrGroupName.ToUpperInvariant();

        /// <summary>
        /// Gets or sets the picker layout information priority.
        /// </summary>
        public int Priority { get; set; } 

        /// <summary>
        /// Gets the picker layout information.
        /// </summary>
        public PickerLayoutInformation PickerLayoutInformation { get; set; }

        /// <summary>
        /// Gets the panel type of the layout information.
        /// </summary>
        public string PanelType
        {
            get => PickerLayoutInformation.PanelType;
            set
            {
                if (PickerLayoutInformation.PanelType == value)
                    return;
                PickerLayoutInformation.PanelType = value;
                // Only PanelTypeDisplay is raised, since that is the property bindings show.
                NotifyPropertyChanged(nameof(PanelTypeDisplay));
            }
        }

        /// <summary>
        /// Gets or sets the specialized model information.
        /// </summary>
        public SpecializedModelInformation SpecializedModelInformation
        {
            get => PickerLayoutInformation.SpecializedModelInformation;
            set
            {
                if (PickerLayoutInformation.SpecializedModelInformation == value)
                    return;
                PickerLayoutInformation.SpecializedModelInformation = value;
                // PanelTypeDisplay prefers DisplayCategory over PanelType, so a change here can
                // change what is displayed.
                NotifyPropertyChanged(nameof(PanelTypeDisplay));
            }
        }

        /// <summary>
        /// Gets the panel type for the panel type details flyout in the Picker.
        /// </summary>

        public string PanelTypeDisplay
            => !String.IsNullOrEmpty(SpecializedModelInformation.DisplayCategory) ? SpecializedModelInformation.DisplayCategory : PanelType;

        /// <summary>
        /// Gets the upper case version of the panel type display, which the picker sorts and groups by.
        /// </summary>
        public string PanelTypeDisplayUpperCase => PanelTypeDisplay?.ToUpperInvariant();

        /// <summary>
        /// Gets the name of the remote server the item is on; empty for an item of this machine.
        /// </summary>
        public string ServerName => IsRemote ? PickerLayoutInformation.Server.DisplayName : string.Empty;


        /// <summary>
        /// Gets or sets the expansion support of the layout item.
        /// </summary>
        public ExpansionSupportType ExpansionSupport
        {
            get => PickerLayoutInformation.ExpansionSupport;
            set => PickerLayoutInformation.ExpansionSupport = value;
        }

        /// <summary>
        /// Gets or sets the displayed name of this item.
        /// </summary>
        public virtual string DisplayName
        {
            // A null or empty model display name falls back to Name. For example, Name "Slot3"
            // with no display name shows "Slot3".
            get => string.IsNullOrEmpty(PickerLayoutInformation.DisplayName) ? Name : PickerLayoutInformation.DisplayName;
            set
            {
                if (PickerLayoutInformation.DisplayName == value)
                    return;
                PickerLayoutInformation.DisplayName = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the identification number of this item to be displayed.
        /// The invalid values are replaced with an empty string.
        /// </summary>
        public string DisplayIdentificationNumber
        {
            get
            {
                // The sentinel identification number is compared exactly. It is shown as an empty
                // string instead of its digits.
                if (IsInvalidSlotNumber)
                    return String.Empty;

                return PickerLayoutInformation.IdentificationNumber.ToString();
            }
        }

        /// <summary>
        /// Gets the presentation type of this item.
        /// </summary>
        public PanelPresentation Presentation => PickerLayoutInformation.PanelPresentation;

        /// <summary>
        /// Gets the supported containers collection of this item.
        /// </summary>
        public ObservableCollection<PickerContainerLayoutInformationViewModel> SupportedContainers { get; private set; }

        /// <summary>
        /// Gets the value indicating the supported containers are not empty.
        /// </summary>
        public bool HasSupportedContainers => SupportedContainers.Any();

        /// <summary>
        /// Gets or sets the type of the supported presentations.
        /// </summary>
        public PanelPresentation SupportedPresentations
        {
            get => PickerLayoutInformation.SupportedPresentations;
            set => PickerLayoutInformation.SupportedPresentations = value;
        }

        /// <summary>
        /// Gets the assignment state of this item.
        /// </summary>
        public LayoutAssignmentState LayoutAssignmentState
        {
            get => PickerLayoutInformation.LayoutAssignmentState;
            set
            {
                // This setter has no equality check and always raises notification.
                PickerLayoutInformation.LayoutAssignmentState = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the identification number of this item.
        /// </summary>
        public ulong IdentificationNumber
        {
            get => PickerLayoutInformation.IdentificationNumber;
            set
            {
                if (PickerLayoutInformation.IdentificationNumber == value)
                    return;
                PickerLayoutInformation.IdentificationNumber = value;
                // DisplayName is raised along with DisplayIdentificationNumber so that both
                // bindings refresh.
                NotifyPropertyChanged(nameof(DisplayIdentificationNumber));
                NotifyPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Gets generated model definition type.
        /// </summary>
        // Required for the DataTemplate
        public string ModelDefinitionType => PickerLayoutInformation.ModelDefinitionType;

        /// <summary>
        /// Gets sorting information seed.
        /// </summary>
        public string SortingInformation => IsPluginPanel
            ? PanelTypeDisplay + DisplayName
            : DisplayName + PanelTypeDisplay;

        /// <summary>
        /// Gets the parent of this picker layout item.
        /// If the value is null, it returns the unassigned container in the SupportedContainers collection.
        /// </summary>
        public PickerContainerLayoutInformationViewModel Parent
        {
            get
            {
                // An item without a parent resolves to the Unassigned supported container.
                // SingleOrDefault returns null when none matches and throws when more than one
                // matches.
                if (PickerLayoutInformation.Parent == null)
                {
                    return SupportedContainers
                        .SingleOrDefault(containerInformation =>
                            containerInformation.LayoutAssignmentState ==
                            LayoutAssignmentState.Unassigned);
                }

                // Containers are matched by name. Two supported containers with the same name make
                // SingleOrDefault throw.
                return SupportedContainers
                    .SingleOrDefault(containerInformation =>
                        containerInformation.ContainerName ==
                        PickerLayoutInformation.Parent.Name);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the identification number is the invalid slot number.
        /// Such panels don't have a user assigned identification number so we are displaying
        /// only the name on the panel mini viewer.
        /// </summary>
        protected bool IsInvalidSlotNumber => PickerLayoutInformation.IdentificationNumber == 0xFFFFF001UL;

        /// <summary>
        /// Gets a value indicating whether the item is remote.
        /// </summary>
        public bool IsRemote => PickerLayoutInformation.IsRemote;

        /// <summary>
        /// Gets a value indicating whether Measurement panel.
        /// </summary>
        public bool IsMeasurementPanel { get; internal set; }

        /// <summary>
        /// Gets or sets a value indicating whether Plugin panel or not.
        /// </summary>
        public bool IsPluginPanel { get; internal set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets a value indicating whether this instance is compatible
        /// with the given container.
        /// </summary>
        /// <param name="containerLayoutInformation">Container Information to compare to.</param>
        public bool IsCompatible(ContainerLayoutInformation containerLayoutInformation)
        {
            return PickerLayoutInformation.IsCompatible(containerLayoutInformation);
        }

        /// <summary>
        /// Initializes the supported containers collection.
        /// </summary>
        /// <param name="containerLayoutInformations">The supported containers to add.</param>
        public void InitializeSupportedContainers(IEnumerable<PickerContainerLayoutInformationViewModel> containerLayoutInformations)
        {
            // This replaces the collection instance rather than filling the existing one, and
            // raises no notification for SupportedContainers or HasSupportedContainers.
            SupportedContainers = new ObservableCollection<PickerContainerLayoutInformationViewModel>(containerLayoutInformations);
        }
 
        /// <summary>
        /// Adds a supported container instance.
        /// </summary>
        /// <param name="containerLayoutInformation">Supported Container.</param>
        public void AddSupportedContainer(
            PickerContainerLayoutInformationViewModel containerLayoutInformation)
        {
            // Duplicates are ignored, so a container appears at most once when added through this
            // method.
            if (SupportedContainers.Contains(containerLayoutInformation))
                return;

            SupportedContainers.Add(containerLayoutInformation);

            NotifyPropertyChanged(nameof(HasSupportedContainers));
        }

        /// <summary>
        /// Removes the given container instance.
        /// </summary>
        /// <param name="containerLayoutInformation">Supported Container to be removed.</param>
        public bool RemoveFromSupportedContainers(
            PickerContainerLayoutInformationViewModel containerLayoutInformation)
        {
            var removed = SupportedContainers.Remove(containerLayoutInformation);

            // Notification is raised only when something was actually removed.
            if (removed)
                NotifyPropertyChanged(nameof(HasSupportedContainers));

            return removed;
        }

        /// <summary>
        /// Notifies the Parent and LayoutAssignmentState property changed event
        /// when the assignment is changed.
        /// </summary>
        public void OnAddedOrRemoved()
        {
            // Parent is computed from the model's parent on each read. It has to be raised after
            // the model's assignment has changed, or bindings read the old container.
            NotifyPropertyChanged(nameof(Parent));
            NotifyPropertyChanged(nameof(LayoutAssignmentState));
        }

        #endregion
    }
}
