using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework.Plugins;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// A public static extension that can be used to check certain rules based on the layout information.
    /// </summary>
    public static class LayoutInformationRulesExtension
    {
        private const int MaxAllowedLargePanelsLimit = 1;
        private const int MaxAllowedSmallPanelsLimit = 4;

        /// <summary>
        /// Only Large and Small have limits; any other presentation value throws
        /// KeyNotFoundException when looked up.
        /// </summary>
        private readonly static IDictionary<PanelPresentation, int> _limitsBasedOnPanelPresentations = new Dictionary<PanelPresentation, int>
        {
            { PanelPresentation.Large, MaxAllowedLargePanelsLimit },
            { PanelPresentation.Small, MaxAllowedSmallPanelsLimit },
        };

        /// <summary>
        /// A query to determine if the number of panels has reached the limit.
        /// </summary>
        /// <param name="unifiedTaskLayoutInformation">An extesion to the unified task layout information.</param>
        /// <param name="panelPresentation">Indicates the panel presentation of the container.</param>
        /// <returns>True or false, indicating if the max number of allowed panels has been reached.</returns>
        public static bool HasReachedMaxAllowedPanelsLimit(this UnifiedTaskLayoutInformation unifiedTaskLayoutInformation, PanelPresentation panelPresentation)
        {
            // The test uses equality, not greater-or-equal, so a layout already over the limit,
            // for example two Large panels with a limit of 1, reports false.
            return unifiedTaskLayoutInformation.ContainersInLayoutInformation.Count(x => x.PanelPresentation == panelPresentation) == _limitsBasedOnPanelPresentations[panelPresentation];
        }

        /// <summary>
        /// Returns the number that the name of a new container of a given type takes.
        /// </summary>
        /// <param name="unifiedTaskLayoutInformation">An extesion to the unified task layout information.</param>
        /// <param name="containerModelDefinitionType">A value indicating the type of container.</param>
        /// <returns>The highest number that ends the names of the containers of that type, plus one.</returns>
        public static int GetNextContainerNumber(this UnifiedTaskLayoutInformation unifiedTaskLayoutInformation, string containerModelDefinitionType)
        {
            var containersOfThisModelType = unifiedTaskLayoutInformation.ContainersInLayoutInformation.Where(
                containerLayoutInformation => containerLayoutInformation.ModelDefinitionType == containerModelDefinitionType);

            // With no container of this type yet, numbering starts at 1.
            if (!containersOfThisModelType.Any())
            {
                return 1;
            }

            // The last space-separated word of each name must be an integer; for names "Scope 1"
            // and "Scope 3" the result is 4. A name without a numeric suffix makes int.Parse
            // throw.
            return containersOfThisModelType.Select(x => x.Name).Select(
                existingSimilarContainerName => existingSimilarContainerName.Split(' ').Last())
                .Select(int.Parse).Max() + 1;
        }
    }
}
