/*
 * Supplies the undo/redo envoy service for models bound to the UnifiedTask definition type. The
 * service keeps two stacks of recorded attribute changes. Recording a change pushes it onto the
 * undo stack and empties the redo stack. Undo and Redo each move the top entry to the other stack
 * and then apply that entry's matching action through its update strategy. Every mutating call
 * except ClearStacks does nothing unless it runs on the host's UI thread.
 */
using NationalInstruments.Core;
using NationalInstruments.DataManagement;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Provides undo and redo services for the document.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(IUndoRedo))]
    [BindsToModelDefinitionType("NationalInstruments.InstrumentFramework.Document.SourceModel.UnifiedTask")]
    internal sealed class UnifiedTaskUndoRedoServiceFactory : EnvoyServiceFactory
    {
        /// <summary>
        /// Method to provide undo/redo services to the document.
        /// </summary>
        /// <returns>The service interface that was created.</returns>
        protected override EnvoyService CreateService()
        {
            // Each call returns a new service whose stacks start empty, so history is not shared
            // between service instances.
            return new UnifiedTaskUndoRedoService();
        }

        private sealed class UnifiedTaskUndoRedoService : EnvoyService, IUndoRedo
        {
            /// <summary>
            /// The top of the undo stack is always the most recently recorded or redone change. The
            /// top of the redo stack is the most recently undone one.
            /// </summary>
            private readonly Stack<UndoRedoInfo> _undoStack = new Stack<UndoRedoInfo>();
            private readonly Stack<UndoRedoInfo> _redoStack = new Stack<UndoRedoInfo>();

            public void AddToUndoStack(IAttributeUpdateStrategy attributeUpdateStrategy, IAttribute modelAttribute, IUpdateAction redoAction,
                IUpdateAction undoAction)
            {
                // Changes recorded off the UI thread, or without both actions, are dropped without
                // notice rather than stored half-complete.
                if (!OnUIThread() || redoAction == null || undoAction == null)
                {
                    return;
                }

                var undoRedoInfo = new UndoRedoInfo(attributeUpdateStrategy, modelAttribute, redoAction, undoAction);
                _undoStack.Push(undoRedoInfo);
                // A new edit makes the redo history invalid. For example, after undoing A and then
                // recording B, A can no longer be redone.
                _redoStack.Clear();
            }

            public void Undo()
            {
                if (!CanUndo || !OnUIThread())
                {
                    return;
                }

                var undoRedoInfo = _undoStack.Pop();
                // The entry moves to the redo stack so a later Redo replays this same change with
                // its redo action.
                _redoStack.Push(undoRedoInfo);

                undoRedoInfo.ExecuteUndo();
            }

            public void Redo()
            {
                if (!CanRedo || !OnUIThread())
                {
                    return;
                }

                var undoRedoInfo = _redoStack.Pop();
                // Pushing back onto the undo stack lets the change be undone again. An undo
                // followed by a redo leaves both stacks as they were before.
                _undoStack.Push(undoRedoInfo);

                undoRedoInfo.ExecuteRedo();
            }

            public bool CanUndo
            {
                get { return _undoStack.Count > 0; }
            }

            public bool CanRedo
            {
                get { return _redoStack.Count > 0; }
            }

            public void ClearStacks()
            {
                _undoStack.Clear();
                _redoStack.Clear();
            }

            /// <summary>
            /// The result comes from Host.CheckAccess, which is true only on the thread that owns
            /// the host.
            /// </summary>
            private bool OnUIThread()
            {
                if (!Host.CheckAccess())
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Holds one recorded change: the attribute plus its forward and backward actions. Both
        /// directions are applied through the same strategy.
        /// </summary>
        private sealed class UndoRedoInfo
        {
            private readonly IAttributeUpdateStrategy _attributeUpdateStrategy;
            private readonly IUpdateAction _redoAction;
            private readonly IUpdateAction _undoAction;

            public UndoRedoInfo(IAttributeUpdateStrategy attributeUpdateStrategy, IAttribute modelAttribute, IUpdateAction redoAction,
                IUpdateAction undoAction)
            {
                _attributeUpdateStrategy = attributeUpdateStrategy;
                ModelAttribute = modelAttribute;
                _redoAction = redoAction;
                _undoAction = undoAction;
            }

            public IAttribute ModelAttribute { get; }

            public void ExecuteUndo()
            {
                _attributeUpdateStrategy.UpdateAttribute(_undoAction, ModelAttribute);
            }

            public void ExecuteRedo()
            {
                _attributeUpdateStrategy.UpdateAttribute(_redoAction, ModelAttribute);
            }
        }
    }
}
