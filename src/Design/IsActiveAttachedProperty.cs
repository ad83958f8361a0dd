using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using static NationalInstruments.SourceModel.Element;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// IsActive dynamic attached property extensions for <see cref="Envoy"/>.
    /// </summary>
    [ExposeAttachedProperties(typeof(IsActiveAttachedProperty), "http://www.ni.com/InstrumentFramework/PinMap")]
    public sealed class IsActiveAttachedProperty
    {
        /// <summary>
        /// The name of the IsActive property.
        /// </summary>
        public const string IsActivePropertyName = "IsActive";

        /// <summary>
        /// Registers the attached property once, serialized as a boolean under the PinMap XML
        /// namespace. Its default is false, so an envoy that never had the value set reads as
        /// inactive.
        /// </summary>
        private static readonly PropertySymbol _isActiveSymbol =
          ExposeEnlistedAttachedProperty(
            XName.Get(IsActivePropertyName, "http://www.ni.com/InstrumentFramework/PinMap"),
            PropertySerializers.BooleanSerializer,
            false,
            typeof(bool));

        /// <summary>
        /// Sets the IsActive property.
        /// </summary>
        /// <param name="envoy"><see cref="Envoy"/>.</param>
        /// <param name="isActive">The IsActive property.</param>
        public static void SetIsActive(Envoy envoy, bool isActive) => envoy.SetPropertyValue(_isActiveSymbol, isActive);

        /// <summary>
        /// Gets the IsActive property.
        /// </summary>
        /// <param name="envoy"><see cref="Envoy"/>.</param>
        /// <returns>The IsActive property.</returns>
        public static bool GetIsActive(Envoy envoy) => (bool)envoy.GetPropertyValue(_isActiveSymbol);
    }
}
