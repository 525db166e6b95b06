/*
 * Holds the integer id and globally unique id of one FabPro object for a response, built empty,
 * from the two values, or by copying them out of a FabProDataMessage.
 */
using IxviDex.Entities;
using System;

namespace IxviDex.Entities.Messages.DataMessages.Responses
{
    [Serializable]
    public class FabProResponseDataMessage
    {
        public FabProResponseDataMessage()
        {

        }

        public FabProResponseDataMessage(int? id, string globallyUniqueId)
        {
            Id = id;
            GloballyUniqueId = globallyUniqueId;
        }

        public FabProResponseDataMessage(FabProDataMessage dataMessage)
        {
            Id = dataMessage.Id;
            GloballyUniqueId = dataMessage.GloballyUniqueId;
        }

        public int? Id { get; set; }

        public string GloballyUniqueId { get; set; }
    }
}
