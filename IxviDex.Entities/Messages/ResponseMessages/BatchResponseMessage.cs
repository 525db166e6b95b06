/*
 * Builds the response form of a batch result by turning each drawing group and FabPro group into a
 * group of response data messages, keeping each group's status and package id. The overall Status
 * collapses conflicting settings into Warning under a per-instance lock. The BatchResponse
 * constructor feeds its lists and status into the main constructor.
 */
using IxviDex.Entities.Messages.DataMessages;
using IxviDex.Entities.Messages.DataMessages.Responses;
using IxviDex.Entities.Responses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxviDex.Entities.Messages.ResponseMessages
{
    [Serializable]
    public class BatchResponseMessage : ResponseMessage
    {
        private object lockObject = new object();
        public List<ResponseData<DrawingResponseDataMessage>> Drawings { get; set; } = new List<ResponseData<DrawingResponseDataMessage>>();

        public List<ResponseData<FabProResponseDataMessage>> FabProObjects { get; set; } = new List<ResponseData<FabProResponseDataMessage>>();

        ResponseStatus status;
        bool isStatusSet;
        /// <summary>
        /// The first assignment stores any value; after that, assigning the current value keeps it
        /// and assigning a different one gives Warning, so Successed then Failed yields Warning,
        /// and a later Successed still yields Warning because it differs from Warning.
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

        public BatchResponseMessage() 
        {
        }

        /// <summary>
        /// batchResponse must not be null; its conduit groups, time spent and error message are not
        /// carried over.
        /// </summary>
        public BatchResponseMessage(BatchResponse batchResponse) : 
            this(batchResponse.Drawings, batchResponse.FabProObjects, batchResponse.Status)
        { }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Neither list, nor any group's Results, may be null; each result is converted through its
        /// copy constructor, and Status is assigned last, so it is the first assignment.
        /// </summary>
        public BatchResponseMessage(List<ResponseData<DrawingDataMessage>> drawings, List<ResponseData<FabProDataMessage>> fabProObjects, ResponseStatus status)
        {
            foreach (var item in drawings)
                Drawings.Add(new ResponseData<DrawingResponseDataMessage>(item.Status, item.PackageId,  item.Results.Select(x => new DrawingResponseDataMessage(x)).ToList()));
            foreach (var item in fabProObjects)
                FabProObjects.Add(new ResponseData<FabProResponseDataMessage>(item.Status, item.PackageId, item.Results.Select(x => new FabProResponseDataMessage(x)).ToList()));
            Status = status;
        }
    }
}
