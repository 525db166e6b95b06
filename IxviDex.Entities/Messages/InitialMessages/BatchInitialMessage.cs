/*
 * Starts a batch operation for a named model and job, with a flag for ignoring revisions.
 */
using IxviDex.Entities;
using System;

namespace IxviDex.Entities.Messages.InitialMessages
{
    [Serializable]
    public class BatchInitialMessage: InitialMessage
    {
        public BatchInitialMessage()
        {

        }

        /// <summary>
        /// The data type is fixed to the string BatchDataMessage and Max is not set, so it stays 0.
        /// </summary>
        public BatchInitialMessage(string modelName, string jobName, bool ignoreRevisions, string apiUrl) : base(apiUrl, "BatchDataMessage")
        {
            ModelName = modelName;
            JobName = jobName;
            IgnoreRevisions = ignoreRevisions;
        }

        public string ModelName { get; set; }

        public string JobName { get; set; }

        public bool IgnoreRevisions { get; set; }
    }
}
