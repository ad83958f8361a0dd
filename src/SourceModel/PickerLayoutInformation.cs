using NationalInstruments.InstrumentFramework.Document.Plugins;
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
        /// Initializes a panel named <paramref name="name"/> in <paramref name="parentOrGroupName"/>, of the model definition
        /// type and panel type given.
        /// </summary>
        protected PickerLayoutInformation(string name, string parentOrGroupName, string modelDefinitionType, string panelType)
        {
            Name = name;
            _parentOrGroupName = parentOrGroupName;
            _modelDefinitionType = modelDefinitionType;
            _panelType = panelType;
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
            PanelInitializer = clone.PanelInitializer;
            PanelConfiguration = clone.PanelConfiguration;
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
        /// Sets up the panel that a new unified task creates for this item; none for a panel read from JSON.
        /// </summary>
        public IPanelPluginInitializer PanelInitializer { get; set; }

        /// <summary>
        /// The configuration (JSON) the new panel is set up with; none unless the item was given one.
        /// </summary>
        public string PanelConfiguration { get; }

        /// <summary>
        /// Gets or sets the assignment state; a panel read from JSON has none yet (Unknown), the picker takes it as assigned.
        /// </summary>
        public LayoutAssignmentState LayoutAssignmentState { get; set; } = LayoutAssignmentState.Unknown;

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
