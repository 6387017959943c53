// Stand-in for the CAD host's API: transactions and transaction groups. A document changes only inside
// a started transaction; a roll back undoes the changes made since the start.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Error }

    public class Transaction : IDisposable
    {
        internal readonly List<Action> Undo = new List<Action>();
        private readonly Document mDocument;
        private TransactionStatus mStatus = TransactionStatus.Uninitialized;

        public Transaction(Document document) : this(document, null) { }

        public Transaction(Document document, string name)
        {
            mDocument = document;
            Name = name;
        }

        public string Name { get; private set; }

        public TransactionStatus Start() { return Start(Name); }

        /// <summary>Starts the transaction; Error when the document already has one started.</summary>
        public TransactionStatus Start(string name)
        {
            if (mDocument.OpenTransaction != null || mStatus != TransactionStatus.Uninitialized)
            {
                return TransactionStatus.Error;
            }
            Name = name;
            mDocument.OpenTransaction = this;
            return mStatus = TransactionStatus.Started;
        }

        /// <summary>Keeps the changes; inside a started group they stay undoable by the group.</summary>
        public TransactionStatus Commit()
        {
            if (!End()) return TransactionStatus.Error;
            mDocument.OpenGroup?.Undo.AddRange(Undo);
            return mStatus = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (!End()) return TransactionStatus.Error;
            TransactionGroup.RunBackwards(Undo);
            return mStatus = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (mStatus == TransactionStatus.Started) RollBack();
        }

        private bool End()
        {
            if (mStatus != TransactionStatus.Started) return false;
            mDocument.OpenTransaction = null;
            return true;
        }
    }

    /// <summary>Groups the transactions committed while it is started, so they are kept or undone together.</summary>
    public class TransactionGroup : IDisposable
    {
        internal readonly List<Action> Undo = new List<Action>();
        private readonly Document mDocument;
        private TransactionStatus mStatus = TransactionStatus.Uninitialized;

        public TransactionGroup(Document document, string name)
        {
            mDocument = document;
            Name = name;
        }

        public string Name { get; }

        /// <summary>Starts the group; Error while the document has a transaction or another group started.</summary>
        public TransactionStatus Start()
        {
            if (mDocument.OpenTransaction != null || mDocument.OpenGroup != null || mStatus != TransactionStatus.Uninitialized)
            {
                return TransactionStatus.Error;
            }
            mDocument.OpenGroup = this;
            return mStatus = TransactionStatus.Started;
        }

        public TransactionStatus Commit() { return End() ? mStatus = TransactionStatus.Committed : TransactionStatus.Error; }

        /// <summary>Commits the group as one change named after it.</summary>
        public TransactionStatus Assimilate() { return Commit(); }

        public TransactionStatus RollBack()
        {
            if (!End()) return TransactionStatus.Error;
            RunBackwards(Undo);
            return mStatus = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (mStatus == TransactionStatus.Started) RollBack();
        }

        internal static void RunBackwards(List<Action> undo)
        {
            for (int i = undo.Count - 1; i >= 0; i--) undo[i]();
            undo.Clear();
        }

        private bool End()
        {
            if (mStatus != TransactionStatus.Started || mDocument.OpenTransaction != null) return false;
            mDocument.OpenGroup = null;
            return true;
        }
    }
}
