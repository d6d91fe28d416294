/*
 * Holds a database context whose Dispose commits or rolls back the current Transaction, as chosen
 * by Info.IsAutoCommit, and then raises ContextDisposed. The constructor checks the connection
 * string and fills Info. Subclasses set Transaction and ConnectionString through protected
 * setters. Subscribers to ContextDisposed are kept in one delegate field, which add and remove
 * update without a lock.
 */
namespace Ixviro.Core.Biz {
    using System;
    using System.Data;

    using Ixviro.Core.Exceptions;

    public class BizContextBase {

        #region ContextDisposed

        private EventHandler _ContextDisposedEvent;
        public event EventHandler ContextDisposed {
            add {
                EventHandler eventHandler;
                EventHandler comparand;
                eventHandler = _ContextDisposedEvent;

                // Lock-free update: take a snapshot and build the combined delegate.
                // CompareExchange stores it only if the field still equals the snapshot. If
                // another thread changed the field meanwhile, the newer value comes back and the
                // loop retries, so no concurrent subscription is lost.
                do {
                    comparand = eventHandler;
                    EventHandler valueEventHandler = (EventHandler)Delegate.Combine(comparand, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _ContextDisposedEvent, valueEventHandler, comparand);
                } while (eventHandler != comparand);
            }
            remove {
                EventHandler eventHandler;
                EventHandler comparand;
                eventHandler = _ContextDisposedEvent;

                do {
                    comparand = eventHandler;
                    // Same retry loop as add. Removing a handler that is not subscribed leaves the
                    // list unchanged, and removing the last one leaves the field null.
                    EventHandler valueEventHandler = (EventHandler)Delegate.Remove(comparand, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _ContextDisposedEvent, valueEventHandler, comparand);
                } while (eventHandler != comparand);
            }
        }

        #endregion

        private IDbConnection _Connection;
        private IDbTransaction _Transaction;
        private string _ConnectionString;

        private BizContextInfo _Info;

        public BizContextBase(string connectionString, BizContextInfo info) {
            if(String.IsNullOrEmpty(connectionString))
                throw new InvalidArgumentException("connectionString", "ConnectionString cannot be null or empty");

            // A null info becomes the default settings, so a context built without one rolls back
            // on Dispose because IsAutoCommit starts false.
            this.Info = info ?? new BizContextInfo();
        }

        #region Properties

        #region IDbConnection
        public IDbConnection Connection {
            get { return _Connection; }
        }
        private void SetConnection(IDbConnection value) {
            _Connection = value;
        }
        #endregion

        #region IDbTransaction
        public IDbTransaction Transaction {
            get { return _Transaction; }
            protected set { _Transaction = value; }
        }
        #endregion

        #region string
        public string ConnectionString {
            get { return _ConnectionString; }
            protected set { _ConnectionString = value; }
        }
        #endregion

        #region BizContextInfo
        public BizContextInfo Info {
            get { return _Info; }
            set { _Info = value; }
        }
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Any failure, including a null Transaction, is passed on to the caller.
        /// </summary>
        public void CommitChanges() {
            Transaction.Commit();
        }

        public void RollbackChanges() {
            // Every exception is swallowed here, including the one from a null Transaction, so the
            // rollback branch of Dispose does not fail.
            try {
                Transaction.Rollback();
            } catch { }
        }

        public virtual void Dispose() {
            try {
                if(Info.IsAutoCommit)
                    CommitChanges();
                else
                    RollbackChanges();
            } finally {
                // Runs even when the commit throws, so subscribers hear of the disposal before the
                // exception reaches the caller.
                OnContextDisposed();
            }
        }

        #region OnContextDisposed
        private void OnContextDisposed() {
            if(_ContextDisposedEvent != null)
                _ContextDisposedEvent(this, new EventArgs());
        }
        #endregion

        #endregion
    }
}
