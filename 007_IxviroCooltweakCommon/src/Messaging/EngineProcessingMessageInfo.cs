/*
 * Serializable message that reports the progress of one processing run, keyed by a Guid. The
 * parameterless constructor leaves both properties at their defaults.
 */
using System;

namespace Ixviro.Cooltweak.Common.Messaging {
    [Serializable]
    public class EngineProcessingMessageInfo : MessageInfo {
        public Guid  ProcessingId { get; set; }
        public int Progress { get; set; }

        public EngineProcessingMessageInfo(Guid processingId, int progress) {
            ProcessingId = processingId;
            Progress = progress; 
        }

        public EngineProcessingMessageInfo() {
            
        }
    }
}
