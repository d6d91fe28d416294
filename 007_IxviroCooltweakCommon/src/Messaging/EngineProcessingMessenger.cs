/*
 * Publishes progress for one processing run on a fixed channel, tagging each progress value with
 * that run's Guid. Transport, JSON encoding and receiving come from MessengerBase, so
 * AttachMessaging must be called before SendProgressChangeMessage.
 */
using Ixviro.Core.Utils;
using Ixviro.Messaging.Transport.WindowsMessaging;
using Ixviro.Messaging.Utils.Serialization;
using Ixviro.Core.Serializers;
using Ixviro.Core;

namespace Ixviro.Cooltweak.Common.Messaging
{
    public class EngineProcessingMessenger : MessengerBase<EngineProcessingMessageInfo>
    {
        /// <summary>
        /// Every instance uses this one channel, so receivers tell runs apart by ProcessingId.
        /// </summary>
        public const string Channel = "Cooltweak.Processing.Progress";
        public System.Guid ProcessingId { get; private set; }

        // ----------------
        public EngineProcessingMessenger(System.Guid processingId) : base(EngineProcessingMessenger.Channel)
        {
            ProcessingId = processingId;
        }

        // ---------------
        public void SendProgressChangeMessage(int progress)
        {
            // The progress value is passed through unchecked.
            this.SendMessage(new EngineProcessingMessageInfo(ProcessingId, progress));
        }
    }
}
