/*
 * Adds to a response status a list of typed results and the package id they belong to; the
 * three-argument constructor stores the list reference as given, not a copy.
 */
using IxviDex.Entities.Messages.DataMessages;
using System;
using System.Collections.Generic;

namespace IxviDex.Entities.Messages.ResponseMessages
{
    [Serializable]
    public class ResponseData<T> : ResponseData
    {
        public List<T> Results { get; set; }

        public int PackageId { get; set; }

        public ResponseData()
        {
        }

        public ResponseData(ResponseStatus responseStatus, int packageId, List<T> result) : base(responseStatus)
        {
            this.Results = result;
            this.PackageId = packageId;
        }
    }
}
