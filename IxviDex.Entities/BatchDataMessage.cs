using System;
using System.Collections.Generic;

namespace IxviDex.Entities
{
    /// <summary>
    /// The packages of a batch, sent after its initial message.
    /// </summary>
    [Serializable]
    public class BatchDataMessage
    {
        public List<PackageDataMessage> Packages { get; set; } = new List<PackageDataMessage>();
    }
}
