/*
 * Starts a drawing operation for one job and package, passing everything to GroupedInitialMessage
 * with the data type defaulting to the string DrawingDataMessage.
 */
using IxviDex.Entities.Messages.InitialMessages;
using System;

namespace IxviDex.Entities.Messages
{
    [Serializable]
    public class DrawingInitialMessage : GroupedInitialMessage
    {
        public DrawingInitialMessage(string jobId, string packageId, string apiUrl, int max, string dataType = nameof(DrawingDataMessage)) 
            : base(jobId, packageId, apiUrl, max, dataType)
        {
        }
    }
}
