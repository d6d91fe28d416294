/*
 * Reports the API and network access results of a ping test, each as a status code plus an error
 * message.
 */
namespace Ixviro.Cooltweak.Common.Data {
    public class PingTestInfo {
        public int ApiAccessStatus { get; set; }
        public string ApiErrorMessage { get; set; }

        public int NetworkAccessStatus { get; set; }
        public string NetworkErrorMessage { get; set; }
    }
}
