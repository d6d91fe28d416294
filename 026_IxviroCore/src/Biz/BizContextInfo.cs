/*
 * Carries three flags for a business context; BizContextBase.Dispose reads IsAutoCommit to choose
 * between commit and rollback. Both constructors turn on auto-closing and transactions and differ
 * only in the auto-commit value.
 */
namespace Ixviro.Core.Biz {
    public class BizContextInfo {
        private bool _IsAutoClosing;
        private bool _IsAutoCommit;
        private bool _IsTransactionnal;

        public BizContextInfo() {
            IsAutoClosing = true;
            IsTransactionnal = true;
            IsAutoCommit = false;
        }

        public BizContextInfo(bool autoCommit) {
            IsAutoClosing = true;
            IsTransactionnal = true;
            IsAutoCommit = autoCommit;
        }

        #region Standard Instances
        /// <summary>
        /// Each preset property builds a new object on every read, so changing the returned flags
        /// affects only that caller's copy.
        /// </summary>
        public static BizContextInfo NonIntrusiveContextInfo {
            get {
                BizContextInfo info = new BizContextInfo();
                info.IsAutoClosing = false;
                info.IsAutoCommit = false;
                info.IsTransactionnal = true;
                return info;
            }
        }
        /// <summary>
        /// The only preset that turns transactions off.
        /// </summary>
        public static BizContextInfo ReadOnlyContextInfo {
            get {
                BizContextInfo info = new BizContextInfo();
                info.IsAutoClosing = true;
                info.IsAutoCommit = false;
                info.IsTransactionnal = false;
                return info;
            }
        }
        /// <summary>
        /// The only preset whose contexts commit on Dispose instead of rolling back.
        /// </summary>
        public static BizContextInfo AutoCommitContextInfo {
            get {
                BizContextInfo info = new BizContextInfo();
                info.IsAutoClosing = true;
                info.IsAutoCommit = true;
                info.IsTransactionnal = true;
                return info;
            }
        }
        #endregion

        public bool IsAutoClosing {
            get { return _IsAutoClosing; }
            set { _IsAutoClosing = value; }
        }

        public bool IsAutoCommit {
            get { return _IsAutoCommit; }
            set { _IsAutoCommit = value; }
        }

        public bool IsTransactionnal {
            get { return _IsTransactionnal; }
            set { _IsTransactionnal = value; }
        }
    }
}
