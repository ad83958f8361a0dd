using System.Xml.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// Represents an AggregateTask definition, which aggregates all of the tasks of one driver in an immediate bind package.
    /// This allows a driver's code module (.c or .dll) to be loaded only once for all of the driver's tasks.
    /// </summary>
    /// <remarks>
    /// This class is one of the pieces of the Driver Aggregate Task feature, which also includes:
    /// 
    /// AggregateTask TargetCompileHandler:       AggregateTaskCompileHandler.cs
    /// AggregateTask MocPlugin:                  AggregateTaskMocPlugin.cs
    /// Task to AggregateTask dependency class:   AggregateTaskDependency.cs
    /// 
    /// An AggregateTask is aggregated into the immediate bind package as a result of the AggregateTaskDependency,
    /// which results in the driver code being loaded only once.
    /// </remarks>
    /// <seealso cref="NationalInstruments.SourceModel.Definition" />
    public sealed class AggregateTask : Definition
    {
        /// <summary>
        /// The qualified name of this definition type.
        /// </summary>
        public const string DefinitionType = "NationalInstruments.InstrumentFramework.Document.Compiler.AggregateTask";

        /// <summary>
        /// The XML element name this definition will use.
        /// </summary>
        public const string ElementName = "AggregateTask";

        /// <summary>
        /// The XML qualified name of the definition element.
        /// </summary>
        public override XName XmlElementName => XName.Get(ElementName, "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel");

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="elementCreateInfo">The element create information.</param>
        /// <returns></returns>
        [ExportDefinitionFactory(DefinitionType)]
        [XmlParserFactoryMethod(ElementName, "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel")]
        public static AggregateTask Create(IElementCreateInfo elementCreateInfo)
        {
            // The factory only constructs; Initialize applies the create info, so the instance is
            // not usable before that call returns.
            var result = new AggregateTask();
            // Both the definition factory export and the XML parser route through here, so any
            // setup added must stay in this method to cover both load paths.
            result.Initialize(elementCreateInfo);
            return result;
        }
    }
}
