/*
 * Gives the shell a way to warn before a task document closes while it records.
 * GetCloseHandlersAsync casts the closing document and hands it to an iterator that yields one
 * prompt handler only when the document is a task document whose recording status reports
 * recording; in every other case it yields nothing. The iterator is lazy, so the recording check
 * runs when the shell enumerates the handlers, not when the call returns. Each handler covers just
 * that document's envoy, shows a caption and warning with a single OK option, and completes with
 * false both on that option and by default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using ShellDocument = NationalInstruments.Shell.Document;
using TaskDocument = NationalInstruments.InstrumentFramework.Document.SourceModel.TaskDocument;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Supplies a close handler that warns the user when a task document is closed while it is recording.
    /// </summary>
    [Export(typeof(IDocumentCloseHandlerProvider))]
    public class CheckAndPromptForDocumentClose : IDocumentCloseHandlerProvider
    {
        public Task<IEnumerable<ICloseHandler>> GetCloseHandlersAsync(ShellDocument document)
        {
            // The as-cast gives null for any document that is not a task document, which
            // CheckCanClose treats as nothing to handle; Task.FromResult returns an
            // already-completed task.
            return Task.FromResult(CheckCanClose(document as TaskDocument));
        }

        private IEnumerable<ICloseHandler> CheckCanClose(TaskDocument document)
        {
            // The checks run left to right, so a missing document or a missing recording status
            // ends the test before IsRecording is read.
            if (document != null && document.RecordingStatus != null && document.RecordingStatus.IsRecording)
            {
                yield return new PromptOnCloseForRecordingTask(document);
            }
        }

        /// <summary>
        /// Close handler that shows the recording warning for a single task document.
        /// </summary>
        private class PromptOnCloseForRecordingTask : ICloseHandler
        {
            private readonly IList<Envoy> affectedTasks;

            public PromptOnCloseForRecordingTask(ShellDocument document)
            {
                // The list holds only the closing document's envoy, so the prompt never reaches
                // other open documents.
                affectedTasks = new List<Envoy> { document.Envoy };
                PromptContent = new ClosePromptContent(
                    Resources.Strings.DocumentCloseWhileRecordingCaption,
                    Resources.Strings.DocumentCloseWhileRecordingWarningMessage,
                    new[] { new PromptResolutionOption(InstrumentFramework.Resources.Strings.Ok, HandleSelectionAsync) });
            }

            public ClosePromptContent PromptContent { get; }

            public IEnumerable<Envoy> EnvoysToHandle => affectedTasks;

            public double Weight => 1.0;

            /// <summary>
            /// Any envoy not resolved through the prompt gets this handler, which does no work and
            /// completes with false.
            /// </summary>
            public Func<Envoy, Task<bool>> DefaultCloseHandler => NoOpHandlerAsync;

            private Task<bool> NoOpHandlerAsync(Envoy envoy)
            {
                return AsyncHelpers.CompletedTaskFromBoolean(false);
            }

            private async Task<bool> HandleSelectionAsync(Envoy itemToProcess)
            {
                return await Task.FromResult(false);
            }
        }
    }
}
