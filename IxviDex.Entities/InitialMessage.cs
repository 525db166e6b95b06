/*
 * Starts an operation by naming the data type to send, the API URL and an optional maximum; the
 * property initializer gives every new instance a fresh Guid as PipeName, whichever constructor
 * runs.
 */
using System;

namespace IxviDex.Entities
{
    /// <summary>
    /// Message to Init an operation
    /// </summary>
    [Serializable]
    public class InitialMessage
    {
        public Guid PipeName { get; set; } = Guid.NewGuid();

        public InitialMessage()
        {
        }

        public InitialMessage(string apiUrl, string dataType)
        {
            this.ApiUrl = apiUrl;
            this.DataType = dataType;
        }

        /// <summary>
        /// Only this constructor sets Max; the other two leave it at 0.
        /// </summary>
        public InitialMessage(string apiUrl, string dataType, int max)
        {
            DataType = dataType;
            Max = max;
            ApiUrl = apiUrl;
        }

        public string DataType { get; set; }

        public int Max { get; set; }

        public string ApiUrl { get; set; }
    }
}
