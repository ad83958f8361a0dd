/*
 * Adds menu command content for a document's active task editor. After the base content is
 * created, it finds the instrument view model behind a TaskView. When that model implements
 * ICommandContentFactory, the model creates its own menu items.
 */
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    [ExportPushCommandContent]
    public class TaskCommandContentProvider : PushCommandContent
    {
        /// <summary>
        /// push commands into the command context from a document
        /// </summary>
        public override void CreateCommandContentForDocument(ICommandPresentationContext context, NationalInstruments.Shell.Document document)
        {
            base.CreateCommandContentForDocument(context, document);
            IInstrumentViewModel instrumentViewModel = null;
            if (document.ActiveEditControl is TaskView taskView)
            {
                // Assumes a TaskView's ViewModel is a TaskViewModel; any other type makes this
                // cast throw.
                instrumentViewModel = ((TaskViewModel)taskView.ViewModel).InstrumentViewModel;
            }
            // This is null when the active editor is not a TaskView or has no instrument view
            // model, and then only the base content is added.
            if (instrumentViewModel == null)
            {
                return;
            }

            if (instrumentViewModel is ICommandContentFactory commandContentFactory)
                commandContentFactory.CreateMenuItemCommandContent(context, document);
        }
    }
}
