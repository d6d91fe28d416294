/*
 * Collects diagnostic output for the configuration layer. TraceObject and Error write lines to
 * System.Diagnostics.Trace, each prefixed with the full name of the calling assembly. Error can
 * also raise the ErrorTrace event. Subscribers attach through custom add and remove accessors that
 * update the shared static delegate without a lock. Error runs two independent steps: it first
 * notifies subscribers through OnTrace, wrapping the exception with the message as its heading,
 * and then writes a JSON error report, falling back to plain ToString text if the report cannot be
 * built.
 */
using System;
using System.Collections.Generic;
using Ixviro.Core;
using Ixviro.Core.Serializers;
using Ixviro.Web.Social.CoolTweak;

namespace Ixviro.Cooltweak.Configuration
{
    public static class Tracer
    {
        /// <summary>
        /// Backing delegate for ErrorTrace, shared by every caller because the class is static;
        /// OnTrace reads it directly.
        /// </summary>
        private static EventHandler<Core.Utils.EventArgs<Ixviro.Core.Exceptions.WrappedErrorException>> _errorTrace;
        public static event EventHandler<Core.Utils.EventArgs<Ixviro.Core.Exceptions.WrappedErrorException>> ErrorTrace
        {
            // Compare-and-swap loop: it builds the combined delegate from a snapshot and stores it
            // only if the field still holds that snapshot. If another thread changed the field in
            // the meantime, CompareExchange returns the newer value and the loop retries with it,
            // so no concurrent subscription is lost.
            add
            {
                EventHandler<Core.Utils.EventArgs<Ixviro.Core.Exceptions.WrappedErrorException>> handler = _errorTrace;
                EventHandler<Core.Utils.EventArgs<Ixviro.Core.Exceptions.WrappedErrorException>> assumed;
                do
                {
                    assumed = handler;
                    EventHandler<Core.Utils.EventArgs<Ixviro.Core.Exceptions.WrappedErrorException>> newValue = (EventHandler<Core.Utils.EventArgs<Ixviro.Core.Exceptions.WrappedErrorException>>)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _errorTrace, newValue, assumed);
                } while (handler != assumed);
            }
            // Uses the same retry loop as add, with Delegate.Remove. Removing a handler that was
            // never added leaves the delegate unchanged, and removing the last handler sets the
            // field to null.
            remove
            {
                EventHandler<Core.Utils.EventArgs<Ixviro.Core.Exceptions.WrappedErrorException>> handler = _errorTrace;
                EventHandler<Core.Utils.EventArgs<Ixviro.Core.Exceptions.WrappedErrorException>> assumed;
                do
                {
                    assumed = handler;
                    EventHandler<Core.Utils.EventArgs<Ixviro.Core.Exceptions.WrappedErrorException>> newValue = (EventHandler<Core.Utils.EventArgs<Ixviro.Core.Exceptions.WrappedErrorException>>)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _errorTrace, newValue, assumed);
                } while (handler != assumed);
            }
        }

        /// <summary>
        /// Raises ErrorTrace with a null sender and the exception wrapped together with actHead.
        /// With no subscribers it returns before building the wrapper.
        /// </summary>
        private static void OnTrace(string actHead, Exception e)
        {
            if (_errorTrace == null) { return; }
            Ixviro.Core.Exceptions.WrappedErrorException ex = new Core.Exceptions.WrappedErrorException(e, actHead);
            _errorTrace(null, new Core.Utils.EventArgs<Core.Exceptions.WrappedErrorException>(ex));
        }

        public static bool Dbg(string msg)
        {
            return true;
        }

        public static bool Info(string msg)
        {
            return true;
        }

        /// <summary>
        /// Serializes o to JSON, with null becoming the text "null", and writes one [Trace] line. A
        /// serialization failure is swallowed and leaves data empty, so the line ends with "=&gt; "
        /// and the method returns false; otherwise it returns true.
        /// </summary>
        public static bool TraceObject(string msg, object o)
        {
            string data = string.Empty;
            try
            {
                data = o == null ? "null" : SerializationExtensions.JSonSerialize(o);
            }
            catch
            {
            }
            // GetCallingAssembly names the assembly whose method called TraceObject, not the
            // assembly containing Tracer.
            System.Diagnostics.Trace.WriteLine(System.Reflection.Assembly.GetCallingAssembly().FullName + " [Trace] " + msg + " => " + data);
            return !string.IsNullOrEmpty(data);
        }

        /// <summary>
        /// Unless noNotification is set, subscribers are notified first, and any exception they
        /// throw is swallowed so the report is still written. Returns true when the report
        /// serialized and false when it fell back to raw text.
        /// </summary>
        public static bool Error(string msg, Exception ex, bool noNotification = false)
        {
            if (!noNotification)
            {
                try
                {
                    OnTrace(msg, ex);
                }
                catch
                {
                }
            }
            try
            {
                CooltweakProxy.ErrorReportRequestData report = new CooltweakProxy.ErrorReportRequestData(ex);
                string data = SerializationExtensions.JSonSerialize(report, JSonSerializeOptions.NoMeta);
                System.Diagnostics.Trace.WriteLine(System.Reflection.Assembly.GetCallingAssembly().FullName + " [Error] " + msg + " => " + data);
                return true;
            }
            catch (Exception serializeError)
            {
                System.Diagnostics.Trace.WriteLine(System.Reflection.Assembly.GetCallingAssembly().FullName + " [Error] " + msg + " => " + ex.ToString());
                System.Diagnostics.Trace.WriteLine(System.Reflection.Assembly.GetCallingAssembly().FullName + " [Error] " + msg + " => " + serializeError.ToString());
                return false;
            }
        }
    }
}
