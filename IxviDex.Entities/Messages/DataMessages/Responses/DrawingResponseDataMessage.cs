/*
 * Holds the drawing fields returned to a caller: four identity fields passed in or copied from a
 * drawing data message, and progress fields such as percent complete, budget, hours left, workflow
 * and status, which no constructor sets.
 */
using IxviDex.Entities.Messages.DataMessages;
using System;

namespace IxviDex.Entities.Messages.DataMessages.Responses
{
    [Serializable]
    public class DrawingResponseDataMessage
    {
        public DrawingResponseDataMessage()
        {

        }

        public DrawingResponseDataMessage(int? id, string originalName, int? packageId, string drawingName)
        {
            Id = id;
            OriginalName = originalName;
            PackageId = packageId;
            DrawingName = drawingName;
        }

        /// <summary>
        /// Copies only the four identity fields; dataMessage must not be null, and every progress
        /// field stays null or unset.
        /// </summary>
        public DrawingResponseDataMessage(DrawingDataMessage dataMessage)
        {
            Id = dataMessage.Id;
            OriginalName = dataMessage.OriginalName;
            PackageId = dataMessage.PackageId;
            DrawingName = dataMessage.DrawingName;
        }

        public int? Id { get; set; }
        public string OriginalName { get; set; }
        public int? PackageId { get; set; }
        public string DrawingName { get; set; }

        public string PercentComplete { get; set; }

        public string FpBudget { get; set; }

        public string HoursLeft { get; set; }

        public string EstimatedTimeLeft { get; set; }

        public string FabCompletedOn { get; set; }

        public int? WorkFlowId { get; set; }

        public string WorkFlowName { get; set; }

        public string Status { get; set; }

        public int? WorkItemsCount { get; set; }
    }
}
