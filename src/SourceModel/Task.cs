using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.DynamicProperties;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
	/// <summary>
	/// The serialized form of a SoftFrontPanel.
	/// </summary>
	public sealed class Task : Definition, IHostedContentInformation
	{
		/// <summary>
		/// Private so that instances come only from Create, which always runs Initialize on the new
		/// object.
		/// </summary>
		private Task()
		{
		}

		/// <summary>
		/// This definition's XML element.
		/// </summary>
		public const string ElementName = "Task";

		/// <summary>
		/// Identifies the type of this definition in the .CER file.
		/// </summary>
		public const string DefinitionType = "NationalInstruments.InstrumentFramework.Document.SourceModel.Task";
	
		private string _instrumentName;
		private string _driverName;
		private string _configuration;
		private string _deviceList;
		private bool _isStopped;

		/// <inheritdoc cref="ITask"/>
		public event EventHandler SaveConfiguration;

		/// <summary>
		/// Gets or sets a value indication whether this is the first time the Task is opened.
		/// </summary>
		public bool FirstOpen { get; set; }

		/// <summary>
		/// Gets a name of the Task.
		/// </summary>
		public string TaskName => LongPath.GetFileNameWithoutExtension(Name.Last);

		/// <summary>
		/// Gets or sets the name of the instrument the task is targeting.
		/// </summary>
		public string InstrumentName
		{
			// Each setter below enlists the old and new value before assigning, so the transaction
			// can restore either one through the lambda on undo or redo; setting an equal value
			// records nothing.
			get => _instrumentName;
			set
			{
				if (_instrumentName != value)
				{
					// This uses no hints, while DriverName is marked Semantic; changing a hint
					// changes how the edit is classified, not whether it can be undone.
					TransactionRecruiter.EnlistPropertyItem(this, nameof(InstrumentName), _instrumentName, value, (s, reason) => _instrumentName = s, FlagsObject<TransactionHints>.None);
					_instrumentName = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the driver the task is targeting.
		/// </summary>
		public string DriverName
		{
			get => _driverName;
			set
			{
				if (_driverName != value)
				{
					TransactionRecruiter.EnlistPropertyItem(this, nameof(DriverName), _driverName, value, (s, reason) => _driverName = s, TransactionHints.Semantic);
					_driverName = value;
				}
			}
		}

		private IEnumerable<string> _startupContent = Enumerable.Empty<string>();
		/// <inheritdoc />
		public IEnumerable<string> StartupContent
		{
			get => _startupContent;
			set
			{
				// This is reference equality, so a new sequence with the same items still counts
				// as a change and is enlisted.
				if (_startupContent != value)
				{
					// Null is stored as an empty sequence, so the getter never returns null.
					var startupContent = value == null ? Enumerable.Empty<string>() : value;
					// Enlisted as a non-persisted change: it can be undone but is not part of the
					// saved properties exposed below.
					TransactionRecruiter.EnlistNonPersistedElementChange(this, nameof(StartupContent), _startupContent, startupContent, (s, reason) => _startupContent = s, FlagsObject<TransactionHints>.None);
					_startupContent = startupContent;
				}
			}
		}

		/// <summary>
		/// Gets or sets the presentation panel we are using for this document contents
		/// </summary>
		public PanelPresentation PanelPresentation { get; set; }

		/// <summary>
		/// Gets or sets the IF aliasing configuration for this task.
		/// </summary>
		public string Configuration
		{
			get => _configuration;
			set
			{
				if (_configuration != value)
				{
					// We consider this property to be "visual" because for an SFP we show these in the Devices panel. Configuring
					// also must be "semantic" because this information would be needed when we open the project from the command line
					// (or a build server). Without it, we won't go through the code that reserves the configured devices, which means we'll
					// open up using the phyical resources like an SFP would do when it executes, resulting in unacceptable differences.
					TransactionRecruiter.EnlistPropertyItem(this, nameof(Configuration), _configuration, value,
						(v, _) => _configuration = v,
						TransactionHints.Visual | TransactionHints.Semantic);
					_configuration = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the device list for the session.
		/// </summary>
		public string DeviceList
		{
			get => _deviceList;
			set
			{
				if (_deviceList != value)
				{
					// We consider this property to be "visual" because for an SFP we show these in the Devices panel. Configuring
					// also must be "semantic" because this information would be needed when we open the project from the command line
					// (or a build server). Without it, we won't go through the code that reserves the configured devices, which means we'll
					// open up using the phyical resources like an SFP would do when it executes, resulting in unacceptable differences.
					TransactionRecruiter.EnlistPropertyItem(this, nameof(DeviceList), _deviceList, value,
						(v, _) => _deviceList = v,
						TransactionHints.Visual | TransactionHints.Semantic);
					_deviceList = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets if the task is stopped because of unknown aliasing.
		/// </summary>
		public bool IsStopped
		{
			get => _isStopped;
			set
			{
				if (_isStopped != value)
				{
					// Marked Visual and Semantic like Configuration and DeviceList, so the stopped
					// state is treated as meaningful in the same way as the aliasing data.
					TransactionRecruiter.EnlistPropertyItem(this, nameof(IsStopped), _isStopped, value,
						(v, _) => _isStopped = v,
						TransactionHints.Visual | TransactionHints.Semantic);
					_isStopped = value;
				}
			}
		}

		/// <inheritdoc />
		public override XName XmlElementName => XName.Get(ElementName, InstrumentFramework.Document.SourceModel.Constants.Namespace);
		
		/// <inheritdoc />
		public override BindingKeyword ModelDefinitionType => new BindingKeyword(DefinitionType);

		/// <inheritdoc />
		protected override bool UsesUniqueIdentifier => true;

		/// <summary>
		/// Task property definition for the instrument model name
		/// </summary>
		public static readonly PropertySymbol InstrumentNamePropertySymbol = ExposeStaticProperty<Task>(nameof(InstrumentName),
			o => o.InstrumentName,
			(o, v) => o.InstrumentName = (string)v,
			PropertySerializers.StringSerializer,
			string.Empty);

		/// <summary>
		/// Task property definition for the driver model name
		/// </summary>
		public static readonly PropertySymbol DriverNamePropertySymbol = ExposeStaticProperty<Task>(nameof(DriverName),
			o => o.DriverName,
			(o, v) => o.DriverName = (string)v,
			PropertySerializers.StringSerializer,
			string.Empty);

		/// <summary>
		/// Task property definition for the instrument and driver aliasing configurations as XML.
		/// </summary>
		public static readonly PropertySymbol ConfigurationPropertySymbol = ExposeStaticProperty<Task>(nameof(Configuration),
			o => o.UpdateConfiguration(),
			(o, v) => o.Configuration = (string)v,
			PropertySerializers.StringSerializer,
			string.Empty);

		/// <summary>
		/// Task device aliasing curve property definition.
		/// </summary>
		public static readonly PropertySymbol DeviceListPropertySymbol = ExposeStaticProperty<Task>(nameof(DeviceList),
			o => o.DeviceList,
			(o, v) => o.DeviceList = (string)v,
			PropertySerializers.StringSerializer,
			string.Empty);

		/// <summary>
		/// Task stopped because of unknown aliasing property definition.
		/// </summary>
		public static readonly PropertySymbol IsStoppedPropertySymbol = ExposeStaticProperty<Task>(nameof(IsStopped),
			o => o.IsStopped,
			(o, v) => o.IsStopped = (bool)v,
			PropertySerializers.BooleanSerializer,
			false);

		/// <summary>
		/// Constructs an instance from an XML element.
		/// </summary>
		/// <param name="elementCreateInfo">Element creation information.</param>
		/// <returns>The constructed element.</returns>
		public static Task Create(IElementCreateInfo elementCreateInfo)
		{
			// Initialize must run before the element is used, because it applies the creation info
			// from the file or factory.
			var task = new Task();
			task.Initialize(elementCreateInfo);

			return task;
		}

		/// <inheritdoc />
		public override QueryResult<T> QueryService<T>()
		{
			if (typeof(T) == typeof(ISearchable))
			{
				// The base service is reused when one exists; only when it is missing is a default
				// one built for this element.
				var searchable = (ISearchable)base.QueryService<T>().FirstOrDefault();
				if (searchable == null)
				{
					searchable = new DefaultSearchableService(this);
				}

				// With no child elements and the root flag set, search treats the whole task as a
				// single editor root.
				searchable.ChildElements = Enumerable.Empty<Element>();
				searchable.IsRootElementForEditor = true;
				return new QueryResult<T>(searchable as T);
			}

			return base.QueryService<T>();
		}

		/// <summary>
		/// The getter of ConfigurationPropertySymbol calls this, so reading the property for saving
		/// first raises SaveConfiguration. Handlers can then write the latest aliasing into
		/// Configuration before it is returned. A handler that changes the value also enlists a
		/// transaction through the setter.
		/// </summary>
		private string UpdateConfiguration()
		{
			// Trigger an event which will commit this setting to the model.
			SaveConfiguration?.Invoke(this, EventArgs.Empty);

			return Configuration;
		}
	}
}
