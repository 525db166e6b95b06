using System;
using System.Collections.Generic;

namespace IxviDex.Entities
{
    /// <summary>
    /// One package of a batch with the drawings, work items and conduit bends to upload.
    /// </summary>
    [Serializable]
    public class PackageDataMessage
    {
        public string PackageName { get; set; }
        public int? JobId { get; set; }
        public int? PackageId { get; set; }
        public List<DrawingDataMessage> Drawings { get; set; } = new List<DrawingDataMessage>();
        public List<FabProDataMessage> FabProObjects { get; set; } = new List<FabProDataMessage>();
        public List<ConduitDataMessage> ConduitBends { get; set; } = new List<ConduitDataMessage>();
    }
}
