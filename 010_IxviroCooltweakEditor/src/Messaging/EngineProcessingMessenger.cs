/*
 * Publishes processing progress on one fixed channel. Each messenger is bound to a single
 * processing Guid, and every message it sends carries that Guid, so subscribers on the shared
 * channel can tell runs apart. The message type is serializable and also has a parameterless
 * constructor.
 */
namespace Ixviro.Cooltweak.Editor.Messaging
{
    #region Namespaces

    using System;
    using Ixviro.Messaging;

    #endregion

    public class EngineProcessingMessenger : MessengerBase<EngineProcessingMessageInfo>
    {
        /// <summary>
        /// Every instance shares this channel name, so subscribers must listen on this exact
        /// string.
        /// </summary>
        public const string Channel = "Cooltweak.Processing.Progress";

        public Guid ProcessingId { get; private set; }

        public EngineProcessingMessenger(Guid processingId)
            : base(Channel)
        {
            ProcessingId = processingId;
        }

        public void SendProgressChangeMessage(int progress)
        {
            // The progress value is sent as given, with no range check.
            this.SendMessage(new EngineProcessingMessageInfo(ProcessingId, progress));
        }
    }

    #region Channel: Processing progress

    [Serializable]
    public class EngineProcessingMessageInfo : MessageInfo
    {
        public Guid ProcessingId { get; set; }

        public int Progress { get; set; }

        /// <summary>
        /// Paramètres de construction du message de progression du traitement
        /// </summary>        
        public EngineProcessingMessageInfo(Guid processingId, int progress)
        {
            this.ProcessingId = processingId;
            this.Progress = progress;
        }

        /// <summary>
        /// Leaves ProcessingId as Guid.Empty and Progress as 0 until the properties are set.
        /// </summary>
        public EngineProcessingMessageInfo()
        {

        }
    }

    #endregion
}
