/*
 * A process-wide singleton that lets any code raise an out-of-memory notification carrying a
 * message, and lets subscribers receive it. Subscriptions are kept in one delegate field that is
 * updated without locks.
 */
using System;
using System.Collections.Generic;
using Ixviro.Core.Utils;
using System.Threading;

namespace Ixviro.Cooltweak.Configuration
{
    public class GlobalEventManager
    {
        #region Singleton

        private static readonly GlobalEventManager currentInstance = new GlobalEventManager();

        public static GlobalEventManager Current
        {
            get { return currentInstance; }
        }

        private GlobalEventManager() { }
        #endregion

        #region Events

        EventHandler<EventArgs<string>> outOfMemoryEventHandler;

        public event EventHandler<EventArgs<string>> OutOfMemoryError
        {
            add
            {
                EventHandler<EventArgs<string>> original;
                EventHandler<EventArgs<string>> combined;

                // Delegates are immutable, so each attempt builds a new combined delegate from a
                // snapshot of the field. It publishes that delegate only if no other thread has
                // changed the field in the meantime, and otherwise retries with the current value.
                do
                {
                    original = outOfMemoryEventHandler;
                    combined = (EventHandler<EventArgs<string>>)Delegate.Combine(original, value);

                } while (Interlocked.CompareExchange<EventHandler<EventArgs<string>>>(
                    ref outOfMemoryEventHandler, combined, original) != original);
            }

            remove
            {
                EventHandler<EventArgs<string>> original;
                EventHandler<EventArgs<string>> removed;

                do
                {
                    original = outOfMemoryEventHandler;
                    removed = (EventHandler<EventArgs<string>>)Delegate.Remove(original, value);

                } while (Interlocked.CompareExchange<EventHandler<EventArgs<string>>>(
                    ref outOfMemoryEventHandler, removed, original) != original);
            }
        }

        public void SendOutOfMemoryError(string message)
        {
            // With no subscribers, nothing happens; otherwise handlers receive this instance as
            // the sender and the message wrapped in EventArgs<string>.
            if (this.outOfMemoryEventHandler != null)
                this.outOfMemoryEventHandler(this, new EventArgs<string>(message));
        }
        #endregion
    }
}
