/*
 * Adds a command that creates a new pin map document under the File > New menu. The class is
 * exported only when the per-project pin map feature toggle is on. CreateApplicationContent adds
 * one shared command instance to each presentation context. Running the command asks the document
 * manager for a new document of the pin map definition type, then opens it for editing through its
 * project item view model. The command is disabled when the active project is a default or
 * single-directory project.
 */
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Shell;
using System.ComponentModel.Composition;
using NationalInstruments.InstrumentFramework.Document.Resources;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides the 'Create New' command for project pin map files.
    /// </summary>
    [ExportPushCommandContent]
    [PartMetadata("RequiredFeatureToggle", "TaskPanels.PerProjectPinMap")]
    class PinMapPushCommandProvider : PushCommandContent
    {
        /// <summary>
        /// Static, so every provider instance adds this same command object rather than building a
        /// new one.
        /// </summary>
        private static ICommandEx _createNewPinMapFileMenuCommand = new CreateNewPinMapCommand();

        /// <inheritdoc/>
        public override void CreateApplicationContent(ICommandPresentationContext context)
        {
            base.CreateApplicationContent(context);

            // Nothing else is added here, so pin map creation is the only application content this
            // provider contributes.
            context.Add(_createNewPinMapFileMenuCommand);
        }

        /// <summary>
        /// Creates a new pin map document and opens it for editing.
        /// </summary>
        class CreateNewPinMapCommand : ShellRelayCommand
        {
            /// <summary>
            /// CreateNewPinMapCommand construction, setting appropriate UI properties.
            /// </summary>
            public CreateNewPinMapCommand() : base(CreateNewPinMap, CanCreateNewPinMap)
            {
                LabelTitle = Strings.PinMapCreateNewMenuName;
                UniqueId = "NI.PinMap.CreateNew";
                MenuParent = MenuPathCommands.FileNewMenu;
                Weight = 0.5;
                System.Uri uriString;
                // Both icons load from the plugin assembly's resources through pack URIs, at 16x16
                // for small and 32x32 for large; uriString is overwritten by each call and not
                // read.
                SmallImageSource = NationalInstruments.ResourceHelpers.GetImageFromSerializedImageString(NationalInstruments.ResourceHelpers.GetSerializedImageString(typeof(Resources.Strings), "pack://application:,,,/NationalInstruments.InstrumentFramework.Document.Plugin;component/resources/images/PinMapDoc_16x16.png", out uriString));
                LargeImageSource = NationalInstruments.ResourceHelpers.GetImageFromSerializedImageString(NationalInstruments.ResourceHelpers.GetSerializedImageString(typeof(Resources.Strings), "pack://application:,,,/NationalInstruments.InstrumentFramework.Document.Plugin;component/resources/images/PinMapDoc_32x32.png", out uriString));
            }

            private static void CreateNewPinMap(ICommandParameter parameter, ICompositionHost host, DocumentEditSite documentEditSite)
            {
                // The async work is started but not awaited, so the command returns at once and
                // the document opens only after creation finishes.
                NationalInstruments.Core.AsyncHelpers.IgnoreAwait(CreateNewPinMapAsync(host, documentEditSite));
            }

            private async static System.Threading.Tasks.Task CreateNewPinMapAsync(ICompositionHost host, DocumentEditSite documentEditSite)
            {
                Envoy envoy = (await host.GetSharedExportedValue<IDocumentManager>().CreateNewDocumentAsync(PinMapDefinition.ModelDefinitionTypeKeyword)).Envoy;
                // The envoy from the finished creation locates the new item in the project
                // explorer before it is opened for editing.
                ProjectExplorer.Design.ProjectExplorerViewModelUtilities.GetProjectItemViewModel(envoy, documentEditSite).EditDocument(EditDocumentInfo.UserRequested);
            }

            private static bool CanCreateNewPinMap(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
            {
                Project activeProject = host.GetSharedExportedValue<IDocumentManager>().ActiveProject;
                // A null active project falls through and returns true, so the command stays
                // enabled when no project is open.
                if (activeProject != null)
                {
                    if (activeProject.IsDefault || activeProject.IsSingleDirectoryProject)
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
