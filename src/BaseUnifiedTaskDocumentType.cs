/*
 * Registers the unified task document type for ".sfp" files and opens each envoy as a
 * UnifiedTaskDocument. When a new envoy is added, the base class first creates the locked source
 * file; then any UnifiedEnvoyCreateOptions on the create info shape the layout that
 * UnifiedTaskLayoutFactory builds for the new UnifiedTask. The static helper adds an embedded
 * definition to an existing envoy inside its own internal transaction.
 */
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Shell;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Plugins;
using System.Linq;
using static NationalInstruments.InstrumentFramework.Document.Constants;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using System.ComponentModel.Composition;

namespace NationalInstruments.InstrumentFramework.Document
{
    /// <summary>
    /// This class defines a document type to extend the <see cref="NationalInstruments.Shell.Document"/> class
    /// to provide user interfaces for Unified SFP task files.
    /// </summary>
    [ExportDocumentAndFileType(
        "NationalInstruments.InstrumentFramework.Document.SourceModel.UnifiedTask",
        typeof(Resources.Strings),
        NameResourceKey,
        typeof(Resources.Strings),
        FileNameResourceKey,
        typeof(Resources.Strings),
        "FileExtensionName",
        MenuNameResourceKey,
        ".sfp",
        null,
        false,
        "{1}",
        0.14,
        "",
        true,
        true,
        "openDocument {0}",
        SmallImageUri,
        SmallImageUri,
        "",
        true,
        default(UserAddableState),
        true,
        true,
        SmallImageUri,
        SmallImageUri,
        false,
        false,
        default(CodeReadiness),
        null,
        default(CodeReadiness),
        true,
        false)]
    [PartMetadata("ExportIdentifier", ExportIdentifierValue)]
    public class BaseUnifiedTaskDocumentType : EnvoyManagerDocumentType
    {
        #region Constants

        public const string UnifiedTaskDocumentTypeSuffix = ".SourceModel.UnifiedTaskDocumentType";
        public const string ExportIdentifierValue = "{BF2C02EB-0E19-4AD3-A912-F49D06F49705}";
        private const string NameResourceKey = "UnifiedSoftFrontPanel";
        private const string FileNameResourceKey = "UnifiedTaskDefaultFileName";
        private const string MenuNameResourceKey = "UnifiedTaskMenuItem";
        private const string AutoAddSfpInternalMessage = "Auto-add SFP";
        private const string SmallImageUri = "pack://application:,,,/NationalInstruments.InstrumentFramework.Document.Plugin;component/resources/images/unifiedtaskicon_16x16.png";

        #endregion

        #region Properties

        /// <summary>
        /// Derived document types override this to name a default soft front panel; the base value
        /// is an empty string, which is passed to the layout factory as is.
        /// </summary>
        protected virtual string DefaultSoftFrontPanel { get; } = string.Empty;

        #endregion

        #region Methods

        public static Envoy AddEmbeddedDefinitionReference(Envoy envoy, string modelDefinitionType)
        {
            // The new definition's name is the model definition type plus ".task", so a type "X"
            // gives "X.task".
            var createInfo = EnvoyCreateInfo.CreateForNew(modelDefinitionType, $"{modelDefinitionType}.task");

            Envoy unifiedTaskEnvoy;

            // The transaction comes from the referenced definition's own transaction manager, so
            // the add is recorded with that definition; Commit runs only if the add returns
            // without throwing.
            using (var transaction = envoy.ReferenceDefinition.TransactionManager.BeginTransaction(AutoAddSfpInternalMessage, TransactionPurpose.Internal))
            {
                unifiedTaskEnvoy = envoy.GetReferencedEnvoyManager().AddNewEmbeddedDefinitionReference(createInfo);
                transaction.Commit();
            }

            return unifiedTaskEnvoy;
        }

        protected override NationalInstruments.Shell.Document CreateDocumentCore(Envoy envoy)
        {
            return new UnifiedTaskDocument(Host, envoy);
        }
        
        protected override ILockedSourceFile AddNewEnvoyCore(Element parent, EnvoyCreateInfo createInfo)
        {
            // The base call runs first so the envoy and its reference definition exist before
            // layout information is assigned to it.
            var lockedSourceFile = base.AddNewEnvoyCore(parent, createInfo);

            // With no create options, this is null and each of the next three values falls back:
            // automatic layout, no selected devices and a null layout.
            var unifiedEnvoyCreateOptions = createInfo.QueryService<UnifiedEnvoyCreateOptions>().FirstOrDefault();
            var layoutCreationMode = unifiedEnvoyCreateOptions?.LayoutCreationMode ?? UnifiedTaskLayoutCreationMode.Auto;
            var devices = unifiedEnvoyCreateOptions?.SelectedDeviceNames ?? Constants.InstrumentCreation.NoSelectedDevices;
            var layout = unifiedEnvoyCreateOptions?.LayoutInformation;

            // The cast assumes the new envoy's definition is a UnifiedTask; any other definition
            // throws InvalidCastException here.
            var unifiedTask = (UnifiedTask)lockedSourceFile.Envoy.ReferenceDefinition;
            unifiedTask.UnifiedTaskLayoutInformation = UnifiedTaskLayoutFactory.CreateLayoutInformation(
                Host, 
                lockedSourceFile.Envoy, 
                DefaultSoftFrontPanel, 
                devices, 
                layoutCreationMode, 
                layout);

            return lockedSourceFile;
        }

        #endregion
    }
}
