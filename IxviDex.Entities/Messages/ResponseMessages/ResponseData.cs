/*
 * Holds a response status and offers checks for three of its values, Successed, Failed and
 * Canceled; any other status, such as Warning, makes all three return false.
 */
using IxviDex.Entities.Messages.DataMessages;
using System;

namespace IxviDex.Entities.Messages.ResponseMessages
{
    [Serializable]
    public class ResponseData
    {
        public ResponseStatus Status { get; set; }

        public ResponseData()
        {
        }

        public ResponseData(ResponseStatus responseStatus)
        {
            this.Status = responseStatus;
        }

        public bool IsSuccessed()
        {
            return this.Status == ResponseStatus.Successed;
        }

        public bool IsFailed()
        {
            return this.Status == ResponseStatus.Failed;
        }

        public bool IsCanceled()
        {
            return this.Status == ResponseStatus.Canceled;
        }
    }
}
