using System;
using System.ComponentModel;
using System.Threading;

namespace Ixviro.Core {
	/// <summary>
	/// Facilitates the process of running an asynchronous method.
	/// </summary>
	public static class AsyncManager {

		#region StartAsync
        /// <summary>
        /// Runs action(parameters) on a pool thread and passes its result, cast with "as U", to
        /// callback on completion; a result of another type reaches callback as null. The returned
        /// event is set when action returns, before callback runs, and is left to the caller.
        /// </summary>
        public static System.Threading.AutoResetEvent StartAsync<T, U>(AsyncManager.AsyncMethodDelegate<T, U> action, T parameters, AsyncManager.AsyncMethodCallbackDelegate<U> callback)
            where T : class
            where U : class {
            System.ComponentModel.BackgroundWorker worker;
            System.Threading.AutoResetEvent resetEvent;
            worker = new System.ComponentModel.BackgroundWorker();
            resetEvent = new System.Threading.AutoResetEvent(false);
            worker.RunWorkerCompleted += delegate(object sender, System.ComponentModel.RunWorkerCompletedEventArgs args) {
                // If action throws, callback gets null and the event is still set.
                callback(args.Error == null ? args.Result as U : null);
            };
            worker.DoWork += delegate(object sender, System.ComponentModel.DoWorkEventArgs args) {
                try {
                    args.Result = action(parameters);
                } finally {
                    try {
                        // Set is called after Result is assigned, so a waiter released here sees the
                        // action finished but not yet the callback.
                        resetEvent.Set();
                    } catch { } //just ignore set errors
                }
            };
            worker.RunWorkerAsync(parameters);
            return resetEvent;
        }

        /// <summary>
        /// Same as the two-type overload for an action with no input; the result is cast with "as
        /// T" before reaching callback.
        /// </summary>
        public static System.Threading.AutoResetEvent StartAsync<T>(AsyncManager.AsyncMethodDelegate<T> action, AsyncManager.AsyncMethodCallbackDelegate<T> callback)
            where T : class {
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            System.Threading.AutoResetEvent resetEvent = new System.Threading.AutoResetEvent(false);
            worker.RunWorkerCompleted += delegate(object sender, System.ComponentModel.RunWorkerCompletedEventArgs args) {
                callback(args.Error == null ? args.Result as T : null);
            };
            worker.DoWork += delegate(object sender, System.ComponentModel.DoWorkEventArgs args) {
                try {
                    args.Result = action();
                } finally {
                    try {
                        resetEvent.Set();
                    } catch { } //just ignore set errors
                }
            };
            worker.RunWorkerAsync();
            return resetEvent;
        }

		#endregion

		#region Params and Results
        #region AsyncMethodParam<T>
        public class AsyncMethodParam<T> {
            private T _param;

            public AsyncMethodParam(T parameter) {
                this.Parameter = parameter;
            }

            public T Parameter {
                get { return _param; }
                set { _param = value; }
            }
        }
        #endregion

        #region AsyncMethodResults<U>
        /// <summary>
        /// Plain holder; IsSuccess and Error are never filled in by the constructor and keep false
        /// and null until set.
        /// </summary>
        public class AsyncMethodResults<T> {
            private bool _isSuccess;
            private Exception _error;  //underlying exception if you care about it
            private T _data;

            public AsyncMethodResults(T data) {
                this.Data = data;
            }

            public bool IsSuccess {
                get { return _isSuccess; }
                set { _isSuccess = value; }
            }

            public Exception Error {
                get { return _error; }
                set { _error = value; }
            }

            public T Data {
                get { return _data; }
                set { _data = value; }
            }
        }
        #endregion
        #endregion
        #region EventHandlers
        //Delegate Methods Events
        #region AsyncMethodDelegate

        public delegate T AsyncMethodDelegate<T>()
            where T : class;

        public delegate U AsyncMethodDelegate<T, U>(T parameter)
            where T : class;

        #endregion
        #region AsyncMethodCallbackDelegate

        public delegate void AsyncMethodCallbackDelegate<T>(T parameter)
			where T : class;

        #endregion
        #endregion
	}
}
