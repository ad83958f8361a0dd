using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.DynamicProperties;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Definition of the Task file
    /// </summary>
    public sealed class TaskDefinition : Definition, ITask
    {
        /// <summary>
        /// The xml element name.
        /// </summary>
        public const string ElementName = "Task";

        /// <summary>
        /// Type of the task definition.
        /// </summary>
        public const string DefinitionType = "NationalInstruments.InstrumentFramework.Document.SourceModel.Task";

        /// <summary>
        /// The xml namespace of the soft front panel elements.
        /// </summary>
        private const string SoftFrontPanelNamespace = "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel";

        /// <summary>
        /// Property symbol for <see cref="InstrumentName"/> property.
        /// </summary>
        public static readonly PropertySymbol InstrumentNamePropertySymbol = ExposeStaticProperty<TaskDefinition>("InstrumentName",
            (o => o.InstrumentName),
            ((o, v) => o.InstrumentName = (string)v), PropertySerializers.StringSerializer, string.Empty);

        /// <summary>
        /// Property symbol for <see cref="DriverName"/> property.
        /// </summary>
        public static readonly PropertySymbol DriverNamePropertySymbol = ExposeStaticProperty<TaskDefinition>("DriverName",
            (o => o.DriverName),
            ((o, v) => o.DriverName = (string)v), PropertySerializers.StringSerializer, string.Empty);

        /// <summary>
        /// Property symbol for <see cref="Configuration"/> property.
        /// </summary>
        public static readonly PropertySymbol ConfigurationPropertySymbol = ExposeStaticProperty<TaskDefinition>("Configuration",
            (o => o.UpdateConfiguration()),
            (o, v) => o.Configuration = (string)v, PropertySerializers.StringSerializer, string.Empty);

        /// <summary>
        /// Property symbol for <see cref="DeviceList"/> property.
        /// </summary>
        public static readonly PropertySymbol DeviceListPropertySymbol = ExposeStaticProperty<TaskDefinition>("DeviceList",
            (o => o.DeviceList),
            ((o, v) => o.DeviceList = (string)v), PropertySerializers.StringSerializer, string.Empty);

        /// <summary>
        /// Property symbol for <see cref="IsStopped"/> property.
        /// </summary>
        public static readonly PropertySymbol IsStoppedPropertySymbol = ExposeStaticProperty<TaskDefinition>("IsStopped",
            (o => o.IsStopped),
            ((o, v) => o.IsStopped = (bool)v), PropertySerializers.BooleanSerializer, false);

        /// <summary>
        /// The instrument name
        /// </summary>
        /// <remarks>
        /// The instrument name is dependent on the user specific language
        /// </remarks>
        private string _instrumentName;

        /// <summary>
        /// The driver name
        /// </summary>
        private string _driverName;

        /// <summary>
        /// Serialized configuration data for undo/redo purposes
        /// </summary>
        private string _configuration;

        /// <summary>
        /// Serialized device list as a comma delimited string
        /// </summary>
        private string _deviceList;

        private List<DeviceIdentifier> _startupDevices = new List<DeviceIdentifier>();

        /// <summary>
        /// Tells the if the instrument has been stopped for editing
        /// </summary>
        private bool _isStopped;

        /// <summary>
        /// The panel presentation.
        /// </summary>
        private PanelPresentation _panelPresentation;

        /// <summary>
        /// Constructor
        /// </summary>
        private TaskDefinition()
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="TaskDefinition"/> type.
        /// </summary>
        /// <param name="elementCreateInfo">The element create infor to initialize the instance.</param>
        /// <returns>The instance of <see cref="TaskDefinition"/>.</returns>
        [ExportDefinitionFactory(DefinitionType)]
        [XmlParserFactoryMethod(ElementName, SoftFrontPanelNamespace)]
        public static TaskDefinition Create(IElementCreateInfo elementCreateInfo)
        {
            var taskDefinition = new TaskDefinition();
            taskDefinition.Initialize(elementCreateInfo);
            return taskDefinition;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the TaskDefinition was loaded from a file or created.
        /// This is used to display the presentation of a task when first opened.
        /// </summary>
        public bool FirstOpen { get; set; }

        /// <summary>
        /// Gets the task name
        /// </summary>
        public string TaskName
        {
            get
            {
                return LongPath.GetFileNameWithoutExtension(this.Name.Last);
            }
        }

        /// <summary>
        /// Gets or sets the instrument name
        /// </summary>
        /// <remarks>
        /// The instrument name is dependent on the user specific language
        /// </remarks>
        public string InstrumentName
        {
            get
            {
                return _instrumentName;
            }
            set
            {
                if (!Equals(_instrumentName, value))
                {
                    // The old value is enlisted before the field changes, so undo restores the
                    // earlier name; no hints are given, unlike the other properties.
                    TransactionRecruiter
                        .EnlistPropertyItem(this, nameof(InstrumentName), _instrumentName, value, (s, _) => _instrumentName = s, FlagsObject<TransactionHints>.None);

                    _instrumentName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the driver name
        /// </summary>
        public string DriverName
        {
            get
            {
                return _driverName;
            }
            set
            {
                if (!Equals(_driverName, value))
                {
                    // The semantic hint marks a driver change as a change of meaning in the
                    // document.
                    TransactionRecruiter
                        .EnlistPropertyItem(this, nameof(DriverName), _driverName, value, (s, _) => _driverName = s, TransactionHints.Semantic);

                    _driverName = value;
                }
            }
        }

        /// <summary>
        /// When not empty, indicates the <see cref="DeviceIdentifier"/>(s) that the device selection area
        /// should load at startup.
        /// </summary>
        /// <remarks>
        /// Only the document plugin is permitted to set this value.
        /// </remarks>
        public IEnumerable<DeviceIdentifier> StartupDevices
        {
            get
            {
                return _startupDevices;
            }
            set
            {
                // Null clears the existing list instead of storing null, so the getter never
                // returns null.
                if (value == null)
                {
                    _startupDevices.Clear();
                }
                else
                {
                    // A copy is stored, so later changes to the caller's sequence do not affect
                    // the startup devices.
                    _startupDevices = value.ToList();
                }
            }
        }

        /// <summary>Adds a device for startup, without clearing the existing list of devices.</summary>
        /// <remarks>
        /// Only the document plugin is permitted to set this value.
        /// </remarks>
        /// <param name="device"></param>
        internal void AddStartupDevice(DeviceIdentifier device)
        {
            // Duplicates are not filtered; adding the same device twice lists it twice.
            _startupDevices.Add(device);
        }

        /// <summary>
        /// The panel presentation.
        /// </summary>
        /// <remarks>
        /// Infers from <see cref="DriverName"/>.
        /// </remarks>
        public PanelPresentation PanelPresentation
        {
            get
            {
                // The presentation is derived once and cached; a later DriverName change does not
                // refresh it here.
                if (_panelPresentation == default)
                {
                    _panelPresentation = this.GetPanelPresentation();
                }
                return _panelPresentation;
            }
        }

        /// <summary>
        /// Gets or sets the configuration of the instrument as a serialized string
        /// </summary>
        public string Configuration
        {
            get
            {
                return _configuration;
            }
            set
            {
                // Ordinal comparison means only an exact text change creates an undo item; setting
                // the same string again records nothing.
                if (!string.Equals(_configuration, value, StringComparison.Ordinal))
                {
                    TransactionRecruiter
                        .EnlistPropertyItem(this, nameof(Configuration), _configuration, value, (v, _) => _configuration = v,
                            TransactionHints.Visual | TransactionHints.Semantic);

                    _configuration = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected devices as a comma delimited string
        /// </summary>
        public string DeviceList
        {
            get
            {
                return _deviceList;
            }
            set
            {
                // As with Configuration, an identical string records no undo step.
                if (!string.Equals(_deviceList, value, StringComparison.Ordinal))
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(DeviceList), _deviceList, value, (v, _) => _deviceList = v,
                            TransactionHints.Visual | TransactionHints.Semantic);

                    _deviceList = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating that the instrument is stopped
        /// </summary>
        public bool IsStopped
        {
            get
            {
                return _isStopped;
            }
            set
            {
                // Undo entries are recorded only on an actual change of the flag.
                if (_isStopped != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(IsStopped), _isStopped, value, (v, _) => _isStopped = v,
                           TransactionHints.Visual | TransactionHints.Semantic);

                    _isStopped = value;
                }
            }
        }

        /// <summary>
        /// Raises the event where we will upate configuration serialized as a string if serializer wants us to persist the
        /// configuration as a part of backing store.
        /// </summary>
        public event EventHandler SaveConfiguration;

        /// <summary>
        /// Gets the XML element name serialized in the file where the element will be represented
        /// </summary>
        public override XName XmlElementName
        {
            get
            {
                return XName.Get(ElementName, SoftFrontPanelNamespace);
            }
        }

        /// <summary>
        /// Gets the keyword for this definition in session
        /// </summary>
        public override BindingKeyword ModelDefinitionType
        {
            get
            {
                return new BindingKeyword(DefinitionType);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the definition uses unique identifier when the definition is persisted to a file.
        /// </summary>
        protected override bool UsesUniqueIdentifier
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Query the service for Task Definition
        /// </summary>
        /// <typeparam name="T">Service type</typeparam>
        /// <returns>The serive if the service exists, <c>null</c> otherwise</returns>
        public override QueryResult<T> QueryService<T>()
        {
            // If the requested service is searchable, then retrieve the searchable service for root element, and
            // overwrite the child elements of the service based on the type of the instrument.
            if (typeof(T) == typeof(ISearchable))
            {
                // Whatever searchable service the base finds is reused, with a default one built
                // only if none exists.
                var result = (ISearchable)base.QueryService<T>().FirstOrDefault();

                if (result == null)
                {
                    result = new DefaultSearchableService(this);
                }

                // Child elements are cleared so search treats the task as a single root element
                // for its editor.
                result.ChildElements = Enumerable.Empty<Element>();
                result.IsRootElementForEditor = true;

                return new QueryResult<T>(result as T);
            }

            return base.QueryService<T>();
        }

        /// <summary>
        /// Updated the serialized configuration by user defined conditions
        /// </summary>
        /// <returns>Updated serialized configuration</returns>
        private string UpdateConfiguration()
        {
            // Listeners must set Configuration synchronously during this call, otherwise the older
            // serialized value is returned.
            SaveConfiguration?.Invoke(this, EventArgs.Empty);

            return this.Configuration;
        }
    }
}
