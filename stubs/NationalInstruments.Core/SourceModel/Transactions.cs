// Stands in for the host framework's source-model transactions: a definition's transaction manager, the
// recruiter that records property changes into the open transaction (as the elements record inserted and removed
// components), side effects run after it, undo and redo of committed ones, and the notice of them to model observers;
// the tags that mark a transaction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.SourceModel
{
    [Flags]
    public enum TransactionHints
    {
        None = 0,
        Visual = 1,
        Semantic = 2
    }

    public enum TransactionPurpose
    {
        User,
        Other,
        Internal,
        Serialization,
        Permanent,
        NonDirtying,
        Initialization,
        EditOperation,
        AffectsSourceFile
    }

    public enum TransactionReason
    {
        Undo,
        Redo
    }

    /// <summary>One recorded change: applying it sets the old value (undo) or the new one (redo).</summary>
    public class TransactionItem
    {
        private readonly Action<TransactionReason> apply;

        public TransactionItem(Element targetElement, string propertyName, bool persisted, Action<TransactionReason> apply)
        {
            TargetElement = targetElement;
            PropertyName = propertyName;
            Persisted = persisted;
            this.apply = apply;
        }

        public Element TargetElement { get; }

        public string PropertyName { get; }

        public bool Persisted { get; }

        public void Apply(TransactionReason reason) => apply(reason);
    }

    /// <summary>A component inserted into (or removed from) the target element.</summary>
    public sealed class ComponentTransactionItem : TransactionItem
    {
        public ComponentTransactionItem(Element targetElement, Element component, bool inserted, Action<TransactionReason> apply)
            : base(targetElement, "Components", true, apply)
        {
            Component = component;
            Inserted = inserted;
        }

        public Element Component { get; }

        public bool Inserted { get; }
    }

    public interface IActiveTransaction : IDisposable
    {
        /// <summary>The tags that mark what the transaction is for.</summary>
        IList<BasicTag> Tags { get; }

        void Commit();
    }

    /// <summary>A tag of a transaction, by name.</summary>
    public sealed class BasicTag
    {
        public BasicTag(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class TransactionTagNames
    {
        /// <summary>The new item may be renamed from its document's tab.</summary>
        public const string RenameProjectItemInDocumentTabTag = "RenameProjectItemInDocumentTab";
    }

    public static class TagCollectionHelpers
    {
        public static void AddTag(IActiveTransaction transaction, BasicTag tag) => transaction.Tags.Add(tag);
    }

    public class TransactionEventArgs : EventArgs
    {
        public TransactionEventArgs(IReadOnlyList<TransactionItem> transactions)
        {
            Transactions = transactions;
        }

        public IReadOnlyList<TransactionItem> Transactions { get; }
    }

    public sealed class TransactionRecruiter
    {
        private readonly TransactionManager manager;

        internal TransactionRecruiter(TransactionManager manager)
        {
            this.manager = manager;
        }

        public void EnlistPropertyItem<T>(Element owner, string propertyName, T oldValue, T newValue, Action<T, TransactionReason> setter, TransactionHints hints)
        {
            manager.Enlist(new TransactionItem(owner, propertyName, true, reason => setter(reason == TransactionReason.Undo ? oldValue : newValue, reason)));
        }

        public void EnlistNonPersistedElementChange<T>(Element owner, string propertyName, T oldValue, T newValue, Action<T, TransactionReason> setter, TransactionHints hints)
        {
            manager.Enlist(new TransactionItem(owner, propertyName, false, reason => setter(reason == TransactionReason.Undo ? oldValue : newValue, reason)));
        }

        /// <summary>A change whose values have no type of their own (such as null for a change that only marks).</summary>
        public void EnlistNonPersistedElementChange(Element owner, string propertyName, object oldValue, object newValue, Action<object, TransactionReason> setter, TransactionHints hints)
        {
            EnlistNonPersistedElementChange<object>(owner, propertyName, oldValue, newValue, setter, hints);
        }
    }

    /// <summary>
    /// Changes made while a transaction is open are recorded in it; a committed transaction goes on the undo
    /// stack (unless <see cref="DiscardTransactionsOnCommit"/>) and is announced by <see cref="TransactionCommitted"/>.
    /// </summary>
    public sealed class TransactionManager
    {
        private readonly Stack<Transaction> undoStack = new Stack<Transaction>();
        private readonly Stack<Transaction> redoStack = new Stack<Transaction>();
        private readonly List<Action> pendingActions = new List<Action>();
        private Transaction open;

        public TransactionManager()
        {
            Recruiter = new TransactionRecruiter(this);
            NotificationManager = new ModelNotificationManager(this);
        }

        public event EventHandler<TransactionEventArgs> TransactionCommitted;

        public TransactionRecruiter Recruiter { get; }

        /// <summary>Tells the observers of the elements changed by each committed, undone or redone transaction.</summary>
        public IModelNotificationManager NotificationManager { get; }

        public bool DiscardTransactionsOnCommit { get; set; }

        public bool IsDirty { get; set; }

        public bool CanUndo => undoStack.Count > 0;

        public bool CanRedo => redoStack.Count > 0;

        public IActiveTransaction BeginTransaction(string name, TransactionPurpose purpose = TransactionPurpose.User)
        {
            if (open != null)
            {
                return new Transaction(this, name, purpose, nested: true);
            }
            open = new Transaction(this, name, purpose, nested: false);
            return open;
        }

        /// <summary>Runs the action in a user transaction of its own and commits it.</summary>
        public void TransactUser(string name, Action action)
        {
            using (var transaction = BeginTransaction(name, TransactionPurpose.User))
            {
                action();
                transaction.Commit();
            }
        }

        /// <summary>Runs the action in a transaction now, or once the open one has ended.</summary>
        public void TransactWhenPossible(string name, TransactionPurpose purpose, Action action)
        {
            if (open != null)
            {
                pendingActions.Add(() => TransactWhenPossible(name, purpose, action));
                return;
            }
            using (var transaction = BeginTransaction(name, purpose))
            {
                action();
                transaction.Commit();
            }
        }

        /// <summary>Runs the side effect once the open transaction has ended, or now when none is open.</summary>
        public void AttachAnonymousPostTransactionSideEffect(Element owner, Action sideEffect)
        {
            if (open != null)
            {
                pendingActions.Add(sideEffect);
                return;
            }
            sideEffect();
        }

        /// <summary>Runs the action in a transaction of its own and commits it; one not undoable stays off the undo stack.</summary>
        public void TransactTopLevel(string name, TransactionPurpose purpose, bool undoable, Action action)
        {
            using (var transaction = BeginTransaction(name, purpose))
            {
                ((Transaction)transaction).Undoable = undoable;
                action();
                transaction.Commit();
            }
        }

        public void Undo() => Replay(undoStack, redoStack, TransactionReason.Undo);

        public void Redo() => Replay(redoStack, undoStack, TransactionReason.Redo);

        internal void Enlist(TransactionItem item) => open?.Items.Add(item);

        private void Replay(Stack<Transaction> from, Stack<Transaction> to, TransactionReason reason)
        {
            var transaction = from.Pop();
            var items = reason == TransactionReason.Undo ? Enumerable.Reverse(transaction.Items) : transaction.Items;
            foreach (var item in items)
            {
                item.Apply(reason);
            }
            to.Push(transaction);
            TransactionCommitted?.Invoke(this, new TransactionEventArgs(transaction.Items));
        }

        private void End(Transaction transaction, bool committed)
        {
            open = null;
            if (!committed)
            {
                foreach (var item in Enumerable.Reverse(transaction.Items))
                {
                    item.Apply(TransactionReason.Undo);
                }
            }
            else if (transaction.Items.Count > 0)
            {
                if (transaction.Purpose != TransactionPurpose.NonDirtying && transaction.Items.Any(i => i.Persisted))
                {
                    IsDirty = true;
                }
                if (!DiscardTransactionsOnCommit && transaction.Undoable)
                {
                    undoStack.Push(transaction);
                    redoStack.Clear();
                }
                TransactionCommitted?.Invoke(this, new TransactionEventArgs(transaction.Items));
            }
            var pending = pendingActions.ToList();
            pendingActions.Clear();
            pending.ForEach(a => a());
        }

        private sealed class Transaction : IActiveTransaction
        {
            private readonly TransactionManager manager;
            private readonly bool nested;
            private bool ended;

            public Transaction(TransactionManager manager, string name, TransactionPurpose purpose, bool nested)
            {
                this.manager = manager;
                Name = name;
                Purpose = purpose;
                this.nested = nested;
            }

            public string Name { get; }

            public TransactionPurpose Purpose { get; }

            public bool Undoable { get; set; } = true;

            public List<TransactionItem> Items { get; } = new List<TransactionItem>();

            public IList<BasicTag> Tags { get; } = new List<BasicTag>();

            public void Commit()
            {
                if (!nested && !ended)
                {
                    ended = true;
                    manager.End(this, committed: true);
                }
            }

            public void Dispose()
            {
                if (!nested && !ended)
                {
                    ended = true;
                    manager.End(this, committed: false);
                }
            }
        }
    }
}
