/*
 * Base response carrying counts of succeeded and failed messages and the time spent; the
 * constructors set none, only the time, or all three, and any value not set stays zero.
 */
using System;

namespace IxviDex.Entities
{
    [Serializable]
    public class ResponseMessage
    {
        public int SuccessedMessages { get; set; }
        public int FailedMessages { get; set; }
        public long TimeSpent { get; set; }

        public ResponseMessage()
        {

        }

        public ResponseMessage(long timeSpent)
        {
            this.TimeSpent = timeSpent;
        }

        public ResponseMessage(int successedMessages, int failedMessages, long timeSpent)
        {
            this.SuccessedMessages = successedMessages;
            this.FailedMessages = failedMessages;
            this.TimeSpent = timeSpent;
        }
    }
}
