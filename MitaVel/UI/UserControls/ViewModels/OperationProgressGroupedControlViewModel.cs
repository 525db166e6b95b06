/*
 * A progress row that also keeps the job id and package id of a grouped start; all progress
 * behaviour is inherited from the base row.
 */
namespace MitaVel.UI.UserControls.ViewModels;

internal class OperationProgressGroupedControlViewModel : OperationProgressControlViewModel
{
    public OperationProgressGroupedControlViewModel(string jobId, string packageId, string pipeName, string dataName, int max)
        : base(pipeName, dataName, max)
    {
        JobId = jobId;
        PackageId = packageId;
    }

    public string JobId { get; set; }
    public string PackageId { get; set; }
}
