/*
 * Holds the outcome of an online request: a status that starts as Success, plus an optional error
 * message.
 */
namespace Game.Online
{

    public class RequestResponse
    {
        public enum RequestStatus
        {
            Success,
            Failure,
            Timeout
        }

        public string ErrorMessage { get; set; }

        public RequestStatus Status { get; set; } = RequestStatus.Success;

        /// <summary>
        /// Sets only the status and leaves ErrorMessage as it was.
        /// </summary>
        public void SetTimeout()
        {
            Status = RequestStatus.Timeout;
        }
    }
}
