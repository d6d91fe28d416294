/*
 * Sends visibility messages for one editor instance, stamping each with the Guid captured at
 * construction.
 */
using System;

namespace Ixviro.Cooltweak.Common.Messaging {
    public class SingleEditorInstanceMessenger : MessengerBase<SingleEditorInstanceMessageInfo> {
        /// <summary>
        /// Passed to the base constructor, so every instance of this messenger uses this same
        /// channel name.
        /// </summary>
        public  const string Channel = "CoolTweak.Editor.Instances"; 
        
        public Guid InstanceId { get; private set; }
        


        public SingleEditorInstanceMessenger(Guid instanceId) : base(Channel)    {
            InstanceId = instanceId;
        }

        public void SendVisibilityStatusMessage(bool isVisible) {
            SendMessage(new SingleEditorInstanceMessageInfo(InstanceId, isVisible));
        }
    }
}
