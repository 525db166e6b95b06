/*
 * Carries the outcome of a FabPro operation: the success count, failure count and elapsed time
 * kept by the base ResponseMessage, plus a list of results, each pairing a globally unique id
 * string with an optional integer id.
 */
using System;
using System.Collections.Generic;

namespace IxviDex.Entities
{
    [Serializable]
    public class FabProResponseMessage : ResponseMessage
    {
        public List<FabProResultInfo> FabProResults { get; set; }

        /// <summary>
        /// The list reference is stored as given, not copied, so a null argument leaves
        /// FabProResults null.
        /// </summary>
        public FabProResponseMessage(List<FabProResultInfo> fabProResults, int successedMessages, int failedMessages, long timeSpent) : base(successedMessages, failedMessages, timeSpent)
        {
            this.FabProResults = fabProResults;
        }
    }

    [Serializable]
    public class FabProResultInfo
    {
        public string GloballyUniqueId { get; set; }

        public int? Id { get; set; }

        public FabProResultInfo(string globallyUniqueId, int? id)
        {
            this.GloballyUniqueId = globallyUniqueId;
            this.Id = id;
        }
    }
}
