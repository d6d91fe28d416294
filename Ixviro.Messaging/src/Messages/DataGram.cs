namespace Ixviro.Messaging.Messages
{
    /// <summary>
    /// A message and the channel it is sent on, as it travels between processes.
    /// </summary>
    public class DataGram
    {
        public string Channel { get; set; }

        public string Message { get; set; }

        public DataGram()
        {
        }

        public DataGram(string channel, string message)
        {
            Channel = channel;
            Message = message;
        }
    }
}
