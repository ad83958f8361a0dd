using NationalInstruments.InstrumentFramework.Document.Plugins;
using NationalInstruments.InstrumentFramework.Plugins;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// A panel placed in a container of a unified task's layout: its name, group, identification number, model
    /// definition type and panel type. It has no children.
    /// </summary>
    public class PickerLayoutInformation : LayoutInformationComponent<ContainerLayoutInformation, NullLayoutInformation>
    {
        private string _modelDefinitionType;
        private string _parentOrGroupName;
        private ulong _identificationNumber;
        private string _panelType;

        /// <summary>
        /// Initializes a new instance of the <see cref="PickerLayoutInformation"/> class, to be read from JSON.
        /// </summary>
        public PickerLayoutInformation()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PickerLayoutInformation"/> class: a panel the instrument picker offers.
        /// </summary>
        public PickerLayoutInformation(string displayName, string parentOrGroupName, string name, ulong identificationNumber, string modelDefinitionType,
            IPanelPluginInitializer panelInitializer, string panelConfiguration, SpecializedModelInformation specializedModelInformation = default,
            GrpcDeviceServerIdentifier server = null)
        {
            DisplayName = displayName;
            _parentOrGroupName = parentOrGroupName;
            Name = name;
            _identificationNumber = identificationNumber;
            _modelDefinitionType = modelDefinitionType;
            PanelInitializer = panelInitializer;
            PanelConfiguration = panelConfiguration;
            SpecializedModelInformation = specializedModelInformation;
            Server = server;
        }

        /// <summary>
        /// Initializes a copy of <paramref name="clone"/> in the container <paramref name="clonedParent"/>.
        /// </summary>
        public PickerLayoutInformation(PickerLayoutInformation clone, ContainerLayoutInformation clonedParent)
            : base(clone, clonedParent)
        {
            _modelDefinitionType = clone._modelDefinitionType;
            _parentOrGroupName = clone._parentOrGroupName;
            _identificationNumber = clone._identificationNumber;
            _panelType = clone._panelType;
            LayoutAssignmentState = clone.LayoutAssignmentState;
            DisplayName = clone.DisplayName;
            PanelInitializer = clone.PanelInitializer;
            PanelConfiguration = clone.PanelConfiguration;
            SpecializedModelInformation = clone.SpecializedModelInformation;
            ExpansionSupport = clone.ExpansionSupport;
            SupportedPresentations = clone.SupportedPresentations;
            Server = clone.Server;
        }

        public string ModelDefinitionType => _modelDefinitionType;

        public string ParentOrGroupName
        {
            get => _parentOrGroupName;
            set => _parentOrGroupName = value;
        }

        public ulong IdentificationNumber
        {
            get => _identificationNumber;
            set => _identificationNumber = value;
        }

        public string PanelType
        {
            get => _panelType;
            set => _panelType = value;
        }

        /// <summary>
        /// Gets or sets the name the picker shows; the name when empty.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Sets up the panel that a new unified task creates for this item; none for a panel read from JSON.
        /// </summary>
        public IPanelPluginInitializer PanelInitializer { get; set; }

        /// <summary>
        /// The configuration (JSON) the new panel is set up with; none unless the item was given one.
        /// </summary>
        public string PanelConfiguration { get; }

        public SpecializedModelInformation SpecializedModelInformation { get; set; }

        public ExpansionSupportType ExpansionSupport { get; set; }

        /// <summary>
        /// Gets or sets the presentations the panel supports, as flags.
        /// </summary>
        public PanelPresentation SupportedPresentations { get; set; }

        /// <summary>
        /// Gets or sets the device server the item is on; null for a panel of no device.
        /// </summary>
        public GrpcDeviceServerIdentifier Server { get; set; }

        /// <summary>
        /// Gets a value indicating whether the item is on a server other than this machine's.
        /// </summary>
        public bool IsRemote => Server?.IsRemote ?? false;

        /// <summary>
        /// Gets or sets the assignment state; a panel read from JSON has none yet (Unknown), the picker takes it as assigned.
        /// </summary>
        public LayoutAssignmentState LayoutAssignmentState { get; set; } = LayoutAssignmentState.Unknown;

        /// <summary>
        /// Gets a value indicating whether the item can go into <paramref name="containerLayoutInformation"/>: a container of
        /// its model definition type, in a presentation the item supports.
        /// </summary>
        public bool IsCompatible(ContainerLayoutInformation containerLayoutInformation)
        {
            return containerLayoutInformation.ModelDefinitionType == ModelDefinitionType
                && SupportedPresentations.HasFlag(containerLayoutInformation.PanelPresentation);
        }

        /// <inheritdoc />
        public override bool IsEquivalent(ILayoutInformationComponent modifiedComponent)
        {
            var other = (PickerLayoutInformation)modifiedComponent;
            return Name == other.Name &&
                   ParentOrGroupName == other.ParentOrGroupName &&
                   IdentificationNumber == other.IdentificationNumber &&
                   ModelDefinitionType == other.ModelDefinitionType;
        }

        /// <inheritdoc />
        public override void ExchangeLayout(LayoutInformationLexicon lexicon, JContainer container, bool export)
        {
            lexicon.ExchangeLayoutInformation(container, lexicon.PickerLayoutModelDefinition, ref _modelDefinitionType, export);
            lexicon.ExchangeLayoutInformation(container, lexicon.PickerParentOrGroupName, ref _parentOrGroupName, export);
            lexicon.ExchangeLayoutInformation(container, lexicon.PickerLayoutIdentificationNumber, ref _identificationNumber, export);
            lexicon.ExchangeLayoutInformation(container, lexicon.PickerPanelType, ref _panelType, export);

            ExchangeBaseLayoutInformation(lexicon, container, null, export);
        }
    }
}
