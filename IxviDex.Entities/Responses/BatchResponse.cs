/*
 * Collects a batch run's results as per-package groups of drawings, FabPro objects and conduit
 * bend infos, with time spent, an error message and an overall status.
 */
using IxviDex.Entities.Messages.ResponseMessages;
using IxviDex.Entities.Messages.DataMessages.Responses;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IxviDex.Entities.Responses
{
    public class BatchResponse
    {
        private object lockObject = new object();
        public List<ResponseData<DrawingDataMessage>> Drawings { get; set; } = new List<ResponseData<DrawingDataMessage>>();

        public List<ResponseData<FabProDataMessage>> FabProObjects { get; set; } = new List<ResponseData<FabProDataMessage>>();

        public List<ResponseData<ConduitDataMessage>> ConduitBendInfos { get; set; } = new List<ResponseData<ConduitDataMessage>>();

        ResponseStatus status;
        bool isStatusSet;
        /// <summary>
        /// Same rule as the response message: the first set wins, a matching set keeps it, and a
        /// differing set gives Warning, all under this instance's lock.
        /// </summary>
        public ResponseStatus Status
        {
            get => status;
            set
            {
                lock (lockObject)
                {
                    if (status != value && isStatusSet)
                        status = ResponseStatus.Warning;
                    else
                    {
                        status = value;
                        isStatusSet = true;
                    }
                }
            }
        }
        public long TimeSpent { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The conversion drops the conduit groups, the time spent and the error message.
        /// </summary>
        public BatchResponseMessage AsResponseMessage() =>
            new BatchResponseMessage(this);
    }
}
