/*
 * Holds one SFP type string, its supported PanelPresentation value and a weight, all set once by
 * the constructor and exposed through get-only properties.
 */
using NationalInstruments.InstrumentFramework.Plugins;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Describes the layout properties of an SFP.
    /// </summary>
    internal sealed class SoftFrontPanelLayoutInfo
    {
        /// <summary>
        /// No argument is checked, so a null type or any weight is stored as given.
        /// </summary>
        public SoftFrontPanelLayoutInfo(string sfpType, PanelPresentation supportedPresentations, double weight)
        {
            SfpType = sfpType;
            SupportedPresentations = supportedPresentations;
            Weight = weight;
        }

        public string SfpType { get; }

        public PanelPresentation SupportedPresentations { get; }

        public double Weight { get; }
    }
}
