using System.Threading.Tasks;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.ProjectExplorer.Design;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    ///     Wrapper class for an OOTB CreateNewShellCommand that implements create new pinmap workflow.
    ///     If Add New Pinmap is done through the file menu, create a new pinmap document and open it in the editor.
    ///     If Add a New Pinmap is done through the project explorer, execute the wrapped command.
    /// </summary>
    public class CreateNewPinMapCommandWrapper : CreateNewShellCommand
    {
        public CreateNewPinMapCommandWrapper(CreateNewShellCommand wrappedCommand, ICompositionHost host)
            : base((parameter, h, site) => CreateNewPinMap(parameter, h, site, wrappedCommand),
                (parameter, h, site) => CanCreateNewPinMap(parameter, h, site, wrappedCommand),
                wrappedCommand.DocumentTypeInfo, host)
        {

            // Copies the wrapped command's menu identity so the wrapper appears in the same place
            // with the same label and icons.
            LabelTitle = wrappedCommand.LabelTitle;
            UniqueId = wrappedCommand.UniqueId;
            MenuParent = wrappedCommand.MenuParent;
            Weight = wrappedCommand.Weight;
            SmallImageSource = wrappedCommand.SmallImageSource;
            LargeImageSource = wrappedCommand.LargeImageSource;
        }

        private static void CreateNewPinMap(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site, ICommandEx wrappedCommand)
        {
            // Create new PinMap from ProjectViewModel 
            if (parameter.Parameter is ProjectItemViewModel)
            {
                wrappedCommand.Execute(parameter);
            }
            // Create new PinMap from File Menu.
            else
            {
                // Fire-and-forget: the command returns before the document exists, and failures
                // are not reported to the caller.
                AsyncHelpers.IgnoreAwait(CreateNewPinMapFromFileMenuAsync(host, site));
            }
        }

        private static async System.Threading.Tasks.Task CreateNewPinMapFromFileMenuAsync(ICompositionHost host, DocumentEditSite site)
        {
            // Creates the pin map document, then opens it in the editor as if the user asked.
            var newDocument = await host.GetSharedExportedValue<IDocumentManager>().CreateNewDocumentAsync(PinMapDefinition.ModelDefinitionTypeKeyword, null, null);
            var projectItemViewModel = ProjectExplorerViewModelUtilities.GetProjectItemViewModel(newDocument.Envoy, site);
            projectItemViewModel.EditDocument(EditDocumentInfo.UserRequested);
        }

        /// <summary>
        /// Enablement always follows the wrapped command, for both menu and project entry points.
        /// </summary>
        private static bool CanCreateNewPinMap(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site, ICommandEx wrappedCommand)
        {
            return wrappedCommand.CanExecute(parameter);
        }
    }
}
