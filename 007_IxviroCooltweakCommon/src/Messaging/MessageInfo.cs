/*
 * Serializable abstract base class for message payloads, which only subclasses can construct.
 */
using System;

namespace Ixviro.Cooltweak.Common.Messaging {
    [Serializable]
    public abstract class MessageInfo {
        protected MessageInfo() { }
    }
}
