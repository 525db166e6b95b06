/*
 * Payloads for the plumber's events. The OnService classes follow one operation, keyed by its pipe
 * name: started carries the item total, progress the running success and fail counts, and finished
 * adds the elapsed milliseconds, while the group form adds job and package ids. BatchEventArgs
 * wraps a batch's initial message and serves every batch event.
 */
using BradeLia_PipeServer.Helpers.Enums;
using IxviDex.Entities;
using IxviDex.Entities.Messages.InitialMessages;
using System;
using System.Collections.Generic;

namespace BradeLia_PipeServer.Helpers.EventArguments
{
    public class OnServiceProcessingStartedEventArgs : EventArgs
    {
        public OnServiceProcessingStartedEventArgs(string pipeName, string dataType, int max)
        {
            PipeName = pipeName;
            DataType = dataType;
            // Max is the operation's item total, e.g. three drawings give 3 and one FabPro request
            // of 40 objects gives 40.
            Max = max;
        }

        public string PipeName { get; }
        public string DataType { get; }
        public int Max { get; }
    }

    public class OnServiceGroupProcessingStartedEventArgs : OnServiceProcessingStartedEventArgs
    {
        public OnServiceGroupProcessingStartedEventArgs(string pipeName, string dataType, int max, string jobId, string packageId)
            : base(pipeName, dataType, max)
        {
            JobId = jobId;
            PackageId = packageId;
        }

        public string JobId { get; }
        public string PackageId { get; }
    }

    /// <summary>
    /// Running totals of an operation's items after a request.
    /// </summary>
    public class OnServiceProcessingProgressEventArgs : EventArgs
    {
        public OnServiceProcessingProgressEventArgs(string pipeName, int successes, int fails)
        {
            PipeName = pipeName;
            // Counts are running totals, not deltas: after the second of three drawing requests,
            // with one failed, Successes is 1 and Fails is 1.
            Successes = successes;
            Fails = fails;
        }

        public string PipeName { get; }
        public int Successes { get; }
        public int Fails { get; }
    }

    public class OnServiceProcessingFinishedEventArgs : OnServiceProcessingProgressEventArgs
    {
        /// <param name="elapsedTime">Milliseconds the operation took.</param>
        public OnServiceProcessingFinishedEventArgs(string pipeName, int successes, int fails, long elapsedTime)
            : base(pipeName, successes, fails)
        {
            ElapsedTime = elapsedTime;
        }

        public long ElapsedTime { get; }
    }

    /// <summary>
    /// Serves every batch event; each sets only what it tells of.
    /// </summary>
    public class BatchEventArgs : EventArgs
    {
        public BatchEventArgs(BatchInitialMessage batch)
        {
            Batch = batch;
        }

        public BatchInitialMessage Batch { get; }
        /// <summary>
        /// The batch's pipe name is its guid; MainViewModel finds the batch's view by this value.
        /// </summary>
        public Guid BatchGuid => Batch.PipeName;
        /// <summary>
        /// Packages is set only for BatchRetrieved and TimeSpent only for BatchFinished; the other
        /// properties keep their defaults on those events.
        /// </summary>
        public ICollection<PackageDataMessage> Packages { get; set; }
        public PackageDataMessage Package { get; set; }
        public OperationDataType DataType { get; set; }
        public OperationStatus Status { get; set; }
        public string Message { get; set; }
        public long TimeSpent { get; set; }
    }
}
