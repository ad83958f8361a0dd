using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.DynamicProperties;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using System.Diagnostics;
using System.Xml.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Task Definition
    /// </summary>
    [DebuggerDisplay("{AbsoluteName}")]
    public sealed class UnifiedTask : Definition
    {
        /// <summary>
        /// The element name of the task in the task file schema.
        /// </summary>
        public const string ElementName = "UnifiedTask";

        /// <summary>
        /// The default file extension for this task file type.
        /// </summary>
        public const string FileExtension = ".sfp";

        /// <summary>
        /// The DefinitionType of the Task
        /// </summary>
        public const string DefinitionType = "NationalInstruments.InstrumentFramework.Document.SourceModel.UnifiedTask";

        /// <summary>
        /// The KeyWord type that this definition represents
        /// </summary>
        public const string ModelDefinitionTypeName = "NationalInstruments.InstrumentFramework.Document.SourceModel.UnifiedTask";

        /// <summary>
        /// Relative weight amongst other document types for deciding file extensions.
        /// </summary>
        public const double RelativeImportance = 0.14;

        // Property names used for transactions
        private const string LayoutInformationPropertyName = nameof(LayoutInformation);
        /// <summary>
        /// The transaction property names have to match the names the static property symbols are
        /// exposed under.
        /// </summary>
        private const string PinAwareInformationPropertyName = nameof(PinAwareInformation);

        private string _layoutInformation;
        private UnifiedTaskLayoutInformation _unifiedTaskLayoutInformation;
        private LayoutInformationLexicon _layoutLexicon;
        private string _pinAwareInformation;
        /// <summary>
        /// Starts as Empty so UpdateSelectedSite has an object to work on even before a parse fixup
        /// runs.
        /// </summary>
        private UnifiedTaskPinAwareInformation _unifiedTaskPinAwareInformation = UnifiedTaskPinAwareInformation.Empty;

        /// <summary>
        /// The parser factory Create needs a constructor it can call without a parent.
        /// </summary>
        private UnifiedTask() { } 	// Need explicit definition because of XmlParserFactoryMethod below

        /// <summary>
        /// Returns a string which represents the layout information of the unifed task.
        /// </summary>
        public string LayoutInformation
        {
            get { return _layoutInformation; }
            set
            {
                if (_layoutInformation != value)
                {
                    // Enlists the old and new values so undo can restore the string through the
                    // setter lambda.
                    TransactionRecruiter.EnlistPropertyItem(this,
                                                            LayoutInformationPropertyName,
                                                            _layoutInformation,
                                                            value,
                                                            (v, _) => _layoutInformation = v,
                                                            TransactionHints.Visual | TransactionHints.Semantic);
                    _layoutInformation = value;
                }
            }
        }

        /// <summary>
        /// Returns a string which represents the pin aware information of the unified task.
        /// This information is used to generate the pin aware controls that are later used to generate pin aware XControls.
        /// </summary>
        public string PinAwareInformation
        {
            get { return _pinAwareInformation; }
            set
            {
                if (_pinAwareInformation != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this,
                                                            PinAwareInformationPropertyName,
                                                            _pinAwareInformation,
                                                            value,
                                                            (v, _) => _pinAwareInformation = v,
                                                            TransactionHints.Visual | TransactionHints.Semantic);
                    _pinAwareInformation = value;
                }
            }
        }

        /// <summary>
        /// Gets or Sets a value to which the task layout information is associated with.
        /// </summary>
        public UnifiedTaskLayoutInformation UnifiedTaskLayoutInformation
        {
            get
            {
                return _unifiedTaskLayoutInformation;
            }
            set
            {
                // Uses reference comparison, so a layout object edited in place is not
                // re-exported; assigning a new instance triggers the JSON export.
                if (!ReferenceEquals(_unifiedTaskLayoutInformation, value))
                {
                    _unifiedTaskLayoutInformation = value;
                    ExportLayoutInformationToJson();
                }
            }
        }

        /// <summary>
        /// Gets or Sets a value to which the task pin aware information is associated with.
        /// </summary>
        public UnifiedTaskPinAwareInformation UnifiedTaskPinAwareInformation
        {
            get
            {
                return _unifiedTaskPinAwareInformation;
            }
        }

        /// <inheritdoc />
        public override XName XmlElementName
        {
            get { return XName.Get(ElementName, "http://www.ni.com/InstrumentFramework/Document/SourceModel/UnifiedSoftFrontPanel"); }
        }

        /// <inheritdoc />
        /// <returns>Definition Type string</returns>
        public override BindingKeyword ModelDefinitionType
        {
            get { return new BindingKeyword(ModelDefinitionTypeName); }
        }

        /// <inheritdoc />
        protected override bool UsesUniqueIdentifier => true;

        private LayoutInformationLexicon LayoutInformationLexicon => _layoutLexicon ?? (_layoutLexicon = new LayoutInformationLexicon());

        /// <summary>
        /// Factory method used to create Task in the SourceModel
        /// </summary>
        [ExportDefinitionFactory(DefinitionType)]
        [XmlParserFactoryMethod(ElementName, "http://www.ni.com/InstrumentFramework/Document/SourceModel/UnifiedSoftFrontPanel")]
        public static UnifiedTask Create(IElementCreateInfo elementCreateInfo)
        {
            var unifiedTask = new UnifiedTask();
            unifiedTask.Initialize(elementCreateInfo);
            return unifiedTask;
        }

        /// <inheritdoc />
        protected override void Initialize(IElementCreateInfo info)
        {
            base.Initialize(info);

            // Parsed properties are not set until parsing finishes, so the typed layout and pin
            // aware objects are built in a post-parse fixup instead of here.
            if (info.ForParse)
            {
                //Initializes the unifed task layout and pin aware information after the file has been parsed.
                info.FixupRegistrar.RegisterPostParseFixup(this, (elem, services) => Initialize());
            }
        }

        private void Initialize()
        {
            _unifiedTaskLayoutInformation = new UnifiedTaskLayoutInformation(LayoutInformation);
            _unifiedTaskPinAwareInformation = new UnifiedTaskPinAwareInformation(PinAwareInformation);
        }

        /// <summary>
        /// Writes the format version, the application version and the layout into a single JSON
        /// string, then stores it in LayoutInformation within a transaction.
        /// </summary>
        public void ExportLayoutInformationToJson()
        {
            var layoutLexicon = LayoutInformationLexicon;
            var json = new JObject
            {
                [layoutLexicon.FormatVersion] = layoutLexicon.Version,
                [layoutLexicon.ApplicationFormatVersion] = layoutLexicon.ApplicationVersion
            };

            layoutLexicon.ExchangeLayoutInformation(json, layoutLexicon.LayoutInformation, UnifiedTaskLayoutInformation, true);

            var unifiedTask = (UnifiedTask)Definition;
            using (var transaction = unifiedTask.TransactionManager.BeginTransaction("Export uSFP layout information.", TransactionPurpose.Other))
            {
                unifiedTask.LayoutInformation = json.ToString(Formatting.None);
                transaction.Commit();
            }
        }

        private void ExportPinAwareInformationToJson()
        {
            var unifiedTask = (UnifiedTask)Definition;
            using (var transaction = unifiedTask.TransactionManager.BeginTransaction("Export uSFP pin aware information.", TransactionPurpose.Other))
            {
                unifiedTask.PinAwareInformation = _unifiedTaskPinAwareInformation.JsonString;
                transaction.Commit();
            }
        }

        /// <summary>
        /// The site change is made on the typed object and then copied into the persisted string;
        /// without the export the change would not be saved.
        /// </summary>
        public void UpdateSelectedSite(int chosenSite)
        {
            _unifiedTaskPinAwareInformation.UpdateSelectedSite(chosenSite);
            ExportPinAwareInformationToJson();
        }

        /// <inheritdoc />
        protected override void OnFirstAttach()
        {
            base.OnFirstAttach();

            // Committed transactions are discarded, so edits made through this definition are not
            // kept in its own transaction history.
            TransactionManager.DiscardTransactionsOnCommit = true;
        }

        /// <summary>
        /// Provides static property exposure for serialization
        /// </summary>
        public static readonly PropertySymbol LayoutInformationPropertySymbol =
            Element.ExposeStaticProperty<UnifiedTask>(
            LayoutInformationPropertyName,
            get: o => o.LayoutInformation,
            set: (o, v) => o.LayoutInformation = (string)v,
            serializer: PropertySerializers.StringSerializer,
            defaultValue: BaseLexicon.EmptyJsonString);

        /// <summary>
        /// Provides static property exposure for serialization
        /// </summary>
        public static readonly PropertySymbol PinAwareInformationPropertySymbol =
            Element.ExposeStaticProperty<UnifiedTask>(
            PinAwareInformationPropertyName,
            get: o => o.PinAwareInformation,
            set: (o, v) => o.PinAwareInformation = (string)v,
            serializer: PropertySerializers.StringSerializer,
            defaultValue: BaseLexicon.EmptyJsonString);
    }
}
