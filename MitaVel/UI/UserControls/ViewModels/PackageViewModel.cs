/*
 * Tracks one upload package as a list of operation rows, one per data type, built from a
 * PackageDataMessage. The package status, its message and the command states are derived from
 * those rows. UpdateOperationStatus changes one row, counts started uploads toward the progress
 * bar, and raises change notifications for the derived properties, which have no backing fields.
 * Cancel goes to PipesCache by batch id and package id, and reupload hands the package to
 * FailedOperationsCache on a background task. The derived properties and the commands are excluded
 * from Json.NET serialization.
 */
using IxviDex.Entities;
using BradeLia_PipeServer;
using BradeLia_PipeServer.Helpers.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MitaVel.UI.UserControls.ViewModels;

/// <summary>
/// Represents an upload package that contains all information to upload data for specific drawing.
/// </summary>
internal class PackageViewModel : ViewModelBase
{
    private const string DRAWINGS_OPERATION_NAME = "Drawings & PDFs";
    private const string MAJ_FILES_OPERATION_NAME = "MAJ Files";
    private const string FAB_PRO_OBJS_OPERATION_NAME = "Work Items";
    private const string CONDUIT_BEND_OPERATION_NAME = "Conduit Bend Data";

    private string _name;
    private int _progressMin;
    private int _progressMax;
    private int _progressCurrent;
    private bool _isExpanded;

    public event EventHandler<EventArgs> ServicePackageProcessingFinished;

    /// <summary>
    /// Gets title of the upload package.
    /// </summary>
    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value, nameof(Name));
    }
    public int? JobId { get; set; }
    public int? PackageId { get; set; }
    /// <summary>
    /// Computed from the operation rows on every read, so the UI only sees a change when
    /// UpdateOperationStatus raises the notification.
    /// </summary>
    [JsonIgnore]
    public OperationStatus Status => getPackageStatus();
    [JsonIgnore]
    public string StatusMessage => getPackageStatusMessage();
    [JsonIgnore]
    public bool IsUploading => Status == OperationStatus.Uploading;
    public int ProgressMin
    {
        get => _progressMin;
        set => SetProperty(ref _progressMin, value, nameof(ProgressMin));
    }
    public int ProgressMax
    {
        get => _progressMax;
        set => SetProperty(ref _progressMax, value, nameof(ProgressMax));
    }
    public int ProgressCurrent
    {
        get => _progressCurrent;
        set => SetProperty(ref _progressCurrent, value, nameof(ProgressCurrent));
    }
    public ObservableCollection<OperationViewModel> Operations { get; private set; }
    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value, nameof(IsExpanded));
    }
    public Guid BatchGuid { get; set; }
    public bool Reuploadable
    {
        get
        {
            OperationStatus status = this.Status;
            return status == OperationStatus.Failed || status == OperationStatus.Canceled;
        }
    }

    public bool WasSerialized { get; set; }

    [JsonIgnore]
    public ICommand CancelCommand { get; private set; }
    [JsonIgnore]
    public ICommand ReuploadCommand { get; private set; }

    public event EventHandler<EventArgs> Reupload;

    /// <summary>
    /// Initializes an instance of <see cref="PackageViewModel"/> class.
    /// </summary>
    internal PackageViewModel()
    {
        Operations = new ObservableCollection<OperationViewModel>();
        // Each CanExecute check reads the derived status again, so cancel is enabled only while
        // uploading, and reupload only after a failure or cancel.
        CancelCommand = new RelayCommand(CancelPackage, () => IsUploading);
        ReuploadCommand = new RelayCommand(reuploadCommand, () => Reuploadable);
    }

    /// <summary>
    /// Initializes an instance of <see cref="PackageViewModel"/> class.
    /// The number of operations is calculated and set accoding to drawing settings (with or without PDF, MAJ, etc.).
    /// </summary>
    /// <param name="package"></param>
    internal PackageViewModel(Guid batchGuid, PackageDataMessage package)
        : this()
    {
        Name = package.PackageName;
        JobId = package.JobId;
        PackageId = package.PackageId;
        BatchGuid = batchGuid;

        // first operation always exists - it's drawings processing
        int opCount = 1;
        Operations.Add(CreateOperation(OperationDataType.Drawings, DRAWINGS_OPERATION_NAME));

        // all later operations calculated based on availability of such data type in drawing
        if (package.Drawings.Any(d => d.MajPath != null))
        {
            Operations.Add(CreateOperation(OperationDataType.MAJFiles, MAJ_FILES_OPERATION_NAME));
            opCount++;
        }
        // Conduit bend data gets a row only when the package also has work items; bends on their
        // own add no row.
        if (package.FabProObjects.Any())
        {
            Operations.Add(CreateOperation(OperationDataType.FabProObjects, FAB_PRO_OBJS_OPERATION_NAME));
            opCount++;

            if (package.ConduitBends.Any())
            {
                Operations.Add(CreateOperation(OperationDataType.ConduitBendData, CONDUIT_BEND_OPERATION_NAME));
                opCount++;
            }
        }
        // ProgressMax counts the rows, so a package with MAJ paths and work items but no bends
        // gets 3.
        ProgressMax = opCount;
    }

    internal void UpdateOperationStatus(OperationDataType dataType, OperationStatus status, string statusMessage)
    {
        // A data type with no row, such as MAJ files in a package without MAJ paths, is ignored
        // and raises no notifications.
        OperationViewModel operation = Operations.FirstOrDefault(o => o.DataType == dataType);
        if (operation != null)
        {
            operation.UpdateOperationStatus(status, statusMessage);

            // Each Uploading report adds one, so with one report per row the bar reaches
            // ProgressMax once every row has started.
            if (status == OperationStatus.Uploading)
            {
                // increase number of operations that started uploading
                ProgressCurrent++;
            }

            // The derived properties have no setters to raise notifications, so each dependent
            // property is raised here by hand.
            OnPropertyChanged(nameof(Reuploadable));
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(StatusMessage));
            OnPropertyChanged(nameof(IsUploading));
        }
    }

    private void CancelPackage()
    {
        // Needs PackageId to be set, since Nullable.Value throws on a package that has none.
        PipesCache.CancelPackage(BatchGuid, PackageId.Value);
    }

    /// <summary>
    /// Precedence: all None, then all Success, then any Canceled, then any Uploading or None (an
    /// operation still to come). Canceled outranks Uploading, and any other mix, such as Success
    /// with Failed, yields Failed. An empty list yields None.
    /// </summary>
    private OperationStatus getPackageStatus()
    {
        if (Operations.Any())
        {
            if (Operations.All(o => o.Status == OperationStatus.None))
                return OperationStatus.None;

            if (Operations.All(o => o.Status == OperationStatus.Success))
                return OperationStatus.Success;

            if (Operations.Any(o => o.Status == OperationStatus.Canceled))
                return OperationStatus.Canceled;

            // For example, with one row at Success and one still at None, the package reads as
            // Uploading.
            if (Operations.Any(o => o.Status == OperationStatus.Uploading || o.Status == OperationStatus.None))
                return OperationStatus.Uploading;

            return OperationStatus.Failed;
        }
        else
            return OperationStatus.None;
    }

    private string getPackageStatusMessage()
    {
        // Uses the derived status, so a package with one failed row and one successful row reads
        // "Failed to upload".
        switch (Status)
        {
            case OperationStatus.Canceled:
                return "Upload canceled";
            case OperationStatus.Failed:
                return "Failed to upload";
            default:
                return string.Empty;
        }
    }
    private OperationViewModel CreateOperation(OperationDataType operationDataType, string operationName)
    {
        return new OperationViewModel(operationDataType, operationName);
    }

    private void reuploadCommand()
    {
        // Runs the reupload on a thread-pool thread and returns at once; the task is discarded, so
        // the command does not wait for it.
        _ = Task.Factory.StartNew(async () =>
        {
            await FailedOperationsCache.Reupload(this);
        },
        default(System.Threading.CancellationToken),
        TaskCreationOptions.AttachedToParent,
        TaskScheduler.Default);
    }

    public void OnServicePackageProcessingFinished(object sender, EventArgs e)
    {
        // Passes a finish event on to this package's subscribers, keeping the original sender and
        // arguments.
        ServicePackageProcessingFinished.Invoke(sender, e);
    }
}
