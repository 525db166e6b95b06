/*
 * Adds a job id and package id to an initial message; both are get-only, so they are fixed at
 * construction, while the rest goes to the three-argument base constructor.
 */
using IxviDex.Entities;
using System;

namespace IxviDex.Entities.Messages
{
    [Serializable]
    public class GroupedInitialMessage : InitialMessage
    {
        public GroupedInitialMessage(string jobId, string packageId, string apiUrl, int max, string dataType)
            : base(apiUrl, dataType, max)
        {
            JobId = jobId;
            PackageId = packageId;
        }

        public string JobId { get; }
        public string PackageId { get; }
    }
}
