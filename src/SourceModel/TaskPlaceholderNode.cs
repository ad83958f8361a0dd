using System.ComponentModel.Composition;
using System.Xml.Linq;
using NationalInstruments.PlatformFramework.Resources;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Shell;
using NationalInstruments.VI.Design;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.Composition;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
	/// <summary>
	/// A placeholder for Task diagrams that is intended to be replaced with a real diagram when the Task document is loaded.
	/// </summary>
	public sealed class TaskPlaceholderNode : DragDropPlaceholderModel
	{
		/// <summary>
		/// The name used to serialize instances of this class.
		/// </summary>
		private const string ElementName = nameof(TaskPlaceholderNode);

		/// <inheritdoc />
		public override XName XmlElementName
		{
			// Must match the namespace in the parser factory attribute below, or saved
			// placeholders cannot be read back.
			get { return XName.Get(ElementName, "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel"); }
		}

		/// <inheritdoc/>
		public override RenderDataCollection RenderData => new RenderDataCollection(new NineGridData
		{
			VectorSource = NineGridParsing.LoadVectorImage(typeof(PlatformFrameworkResourceKey), "Image;Resources/Diagram/PlaceholderNode.xml"),
		});

		/// <summary>
		/// Creates new instances of the <see cref="TaskPlaceholderNode"/> class.
		/// </summary>
		[XmlParserFactoryMethod(ElementName, "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel")]
		public static TaskPlaceholderNode Create(IElementCreateInfo elementCreateInfo)
		{
			var result = new TaskPlaceholderNode();
			result.Initialize(elementCreateInfo);

			return result;
		}

		/// <inheritdoc />
		public override string GetReplacementMergeScript()
		{
			// Binding loads the originating document so the placeholder can be swapped for the
			// real diagram; a non-task document makes this throw.
			return (Host.GetSharedExportedValue<IDocumentManager>().BindDocument(OriginatingEnvoy) as TaskDocument).CreateDiagramMergeScript();
		}
	}
}
