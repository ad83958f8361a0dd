/*
 * Source Model definition that holds a loaded PinMap and is bound to the PinMapDefinition element
 * in the pin map XML namespace, both as its model definition type and as its XML element name. The
 * static Create is exported as the definition factory and the XML parser factory for that same
 * element and namespace pair, so the keyword, the element name and both factory attributes must
 * stay matched.
 */
using NationalInstruments.Core;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using System.ComponentModel.Composition;
using System.Xml.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    public sealed class PinMapDefinition : ReferencedFileDefinition
    {
        /// <summary>
        /// Defines the name of the XML element related to this definition.
        /// </summary>
        public const string ElementName = "PinMapDefinition";

        public static BindingKeyword ModelDefinitionTypeKeyword
        {
            get
            {
                return new BindingKeyword(ElementName, PinMapNamespaceSchema.ParsableNamespaceName);
            }
        }

        public override BindingKeyword ModelDefinitionType
        {
            get { return ModelDefinitionTypeKeyword; }
        }

        public override XName XmlElementName
        {
            get { return XName.Get(ElementName, PinMapNamespaceSchema.ParsableNamespaceName); }
        }

        /// <summary>
        /// The pin map storage helper sets this right after Create, so a definition made any other
        /// way keeps it null.
        /// </summary>
        public PinMap PinMap { get; set; }

        [ExportDefinitionFactory(PinMapDefinition.ElementName, PinMapNamespaceSchema.ParsableNamespaceName)]
        [XmlParserFactoryMethod(PinMapDefinition.ElementName, PinMapNamespaceSchema.ParsableNamespaceName)]
        public new static PinMapDefinition Create(IElementCreateInfo info)
        {
            var pinMapReferencedFileDefinition = new PinMapDefinition();
            pinMapReferencedFileDefinition.Initialize(info);
            return pinMapReferencedFileDefinition;
        }
    }
}
