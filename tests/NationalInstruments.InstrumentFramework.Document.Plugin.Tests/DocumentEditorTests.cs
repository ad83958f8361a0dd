/*
 * Runs the document-editor utilities that need no WPF against a temporary directory and a test
 * composition host. Each test instance creates its own uniquely named temporary folder in the
 * constructor and deletes it, with its contents, in Dispose, so the document manager's files do
 * not outlive the test. One test wires a document manager and a file-type manager into the host,
 * loads a saved unified task from memory, and checks where the document ends up. Two others check
 * how the action collator batches actions per owner and when background priority defers them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using Xunit;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    /// <summary>
    /// What of the document editors runs without WPF: the shell utilities' load of a unified task from a stream and the
    /// action collator. The editors' documents themselves make WPF key bindings and command images as they are made.
    /// </summary>
    [Collection("Preference store")]
    public class DocumentEditorTests : IDisposable
    {
        /// <summary>
        /// Both tasks are saved with IsStopped False, so the load test can see the loader stop
        /// them.
        /// </summary>
        private const string SavedUnifiedTask =
            "<SourceFile>" +
            "<Namespace Name=\"http://www.ni.com/InstrumentFramework/Document/SourceModel/UnifiedSoftFrontPanel\" Version=\"1.0.0d0\" />" +
            "<Namespace Name=\"http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel\" Version=\"22.2.0d0\" />" +
            "<UnifiedTask xmlns=\"http://www.ni.com/InstrumentFramework/Document/SourceModel/UnifiedSoftFrontPanel\" LayoutInformation=\"{}\" PinAwareInformation=\"{}\">" +
            "<Task xmlns=\"http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel\" Name=\"DMM\" DriverName=\"niDMM\" InstrumentName=\"Dmm\" DeviceList=\"PXI1Slot4\" IsStopped=\"False\" />" +
            "<Task xmlns=\"http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel\" Name=\"Scope\" DriverName=\"niScope\" InstrumentName=\"Scope\" DeviceList=\"PXI1Slot2\" IsStopped=\"False\" />" +
            "</UnifiedTask></SourceFile>";

        /// <summary>
        /// A fresh GUID per test-class instance keeps repeated or parallel runs from sharing a
        /// directory.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "DocumentEditorTests-" + Guid.NewGuid());

        public DocumentEditorTests()
        {
            Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// Deletes recursively, which also removes the bench.sfp written by the load test.
        /// </summary>
        public void Dispose() => Directory.Delete(directory, true);

        [Fact]
        public void AUnifiedTaskLoadedFromAStreamIsAddedBoundAndEditedWithItsTasksStopped()
        {
            var host = TestHost.Compose();
            var documentManager = new DocumentManager(host, directory);
            // Makes files with the unified task extension resolve to the unified task definition
            // type.
            documentManager.FileTypes[UnifiedTask.FileExtension] = UnifiedTask.DefinitionType;
            // The same manager is exported under both interfaces.
            host.Container.ComposeExportedValue<IDocumentManager>(documentManager);
            host.Container.ComposeExportedValue<IDocumentTypeManager>(documentManager);
            var fileTypes = new FileTypeManager();
            // Picks the single exported document type whose FileExtension metadata matches; Single
            // fails if none or several match.
            fileTypes.FileTypes[UnifiedTask.DefinitionType] = (IFileType)host.Container.GetExports<IDocumentType, IDictionary<string, object>>()
                .Single(type => (string)type.Metadata["FileExtension"] == UnifiedTask.FileExtension).Value;
            host.Container.ComposeExportedValue<IFileTypeManager>(fileTypes);
            var project = documentManager.NewProjectAsync(new ProjectCreateInfo()).Result;

            NationalInstruments.Shell.Document document;
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(SavedUnifiedTask)))
            {
                // The stream is consumed before the using block disposes it; bench.sfp becomes
                // both the envoy's last name part and the file written under the directory.
                document = ShellUtilities.LoadUnifiedTaskDocumentInActiveProjectFromStreamAsync(host, documentManager, stream, "bench.sfp").Result;
            }

            Assert.Contains(document.Envoy, project.EnvoysInSourceFile);
            Assert.Equal("bench.sfp", document.Envoy.Name.Last);
            Assert.True(File.Exists(Path.Combine(directory, "bench.sfp")));
            Assert.Same(document, documentManager.GetAlreadyBoundDocument(document.Envoy));
            Assert.Contains(document, documentManager.EditedDocuments);
            var tasks = ShellUtilities.GetTasksFromEnvoy(document.Envoy).ToList();
            // Both tasks come back stopped even though they were saved running.
            Assert.Equal(new[] { ("DMM", true), ("Scope", true) }, tasks.Select(t => (t.TaskName, t.IsStopped)));
        }

        [Fact]
        public void TheCollatorRunsTheLastActionOfEachOwnerOnceAndLeavesLaterOnesForTheNextBatch()
        {
            var host = TestHost.Compose();
            // The last argument is false here, so ProcessPendingDataChanges runs the actions
            // itself; compare the background-priority test below.
            var collator = new ActionCollator(host, TimeSpan.FromMilliseconds(200), false);
            var ran = new List<string>();
            collator.AddAction("first", () => ran.Add("first, old"));
            collator.AddAction("second", () =>
            {
                ran.Add("second");
                // Added while the batch is running, so it waits for the next
                // ProcessPendingDataChanges call.
                collator.AddAction("first", () => ran.Add("first, added while processing"));
            });
            // Replaces the earlier action of the same owner: first, old never runs, while first,
            // new keeps that owner's place ahead of second.
            collator.AddAction("first", () => ran.Add("first, new"));

            collator.ProcessPendingDataChanges();
            Assert.Equal(new[] { "first, new", "second" }, ran);
            collator.ProcessPendingDataChanges();
            Assert.Equal(new[] { "first, new", "second", "first, added while processing" }, ran);
        }

        [Fact]
        public void WithBackgroundPriorityTheCollatorLeavesItsActionsToTheHostsThread()
        {
            var host = TestHost.Compose();
            var collator = new ActionCollator(host, TimeSpan.FromMilliseconds(200), true);
            var ran = 0;
            // The test instance itself serves as the owner key.
            collator.AddAction(this, () => ran++);

            // With background priority, processing only hands the action to the host, and it runs
            // at RunPendingWork.
            collator.ProcessPendingDataChanges();
            Assert.Equal(0, ran);
            host.RunPendingWork();
            Assert.Equal(1, ran);
        }
    }
}
