/*
 * Serializable message stating whether the editor instance with a given Guid is visible.
 * SingleEditorInstanceMessenger builds it from its own InstanceId.
 */
using System;

namespace Ixviro.Cooltweak.Common.Messaging {
    [Serializable]
    public class SingleEditorInstanceMessageInfo : MessageInfo {
        public Guid   InstanceId { get; set; }

        public bool IsVisible { get; set; }

        public SingleEditorInstanceMessageInfo() {}

        public SingleEditorInstanceMessageInfo(Guid instanceId,bool isVisible) {
            InstanceId = instanceId;
            IsVisible = isVisible;
        }
    }
}
