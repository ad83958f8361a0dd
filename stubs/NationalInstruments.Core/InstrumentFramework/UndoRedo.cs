// Stands in for the host's instrument framework (NationalInstruments.InstrumentFramework): the undo and redo service an
// envoy may have, which keeps attribute updates (each the strategy that applied it, the attribute, and the actions
// that redo and undo it), and the update action that runs what it is given.
using System;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework
{
    public interface IUpdateAction
    {
        void Execute();
    }

    public sealed class UpdateAction : IUpdateAction
    {
        private readonly Action action;

        public UpdateAction(Action action)
        {
            this.action = action;
        }

        public UpdateAction(Action action, UpdateBehavior updateBehavior)
            : this(action)
        {
            UpdateBehavior = updateBehavior;
        }

        public UpdateBehavior UpdateBehavior { get; }

        public void Execute() => action();
    }

    /// <summary>How an update reaches an attribute.</summary>
    public interface IAttributeUpdateStrategy
    {
        void UpdateAttribute(IUpdateAction updateAction, IAttribute attribute);
    }

    public interface IUndoRedo
    {
        void AddToUndoStack(IAttributeUpdateStrategy attributeUpdateStrategy, IAttribute modelAttribute, IUpdateAction redoAction, IUpdateAction undoAction);

        void Undo();

        void Redo();

        bool CanUndo { get; }

        bool CanRedo { get; }

        void ClearStacks();
    }

    public static class UndoRedo
    {
        /// <summary>The envoy's undo and redo service; null when there is no envoy or it has none.</summary>
        public static IUndoRedo GetUndoRedoService(Envoy envoy) => envoy?.QueryService<IUndoRedo>().FirstOrDefault();
    }
}
