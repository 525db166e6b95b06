using BradeLia_PipeServer;
using BradeLia_PipeServer.Helpers.EventArguments;
using MitaVel.UI.UserControls.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace MitaVel.UI.Dialogs.ViewModels;

/// <summary>
/// The batches of the main view, driven by the plumber's batch events. Saved as the drawings
/// history: the plumber, the dispatcher and the handlers stay out of the JSON.
/// </summary>
internal class MainViewModel : ViewModelBase
{
    private Dispatcher? _dispatcher;

    public ObservableCollection<BatchViewModel> Batches { get; private set; } = new ObservableCollection<BatchViewModel>();

    /// <summary>
    /// True while any batch is uploading or retrieving its data.
    /// </summary>
    [JsonIgnore]
    public bool IsDataProcessing => Batches.Any(b => b.IsUploading || b.IsRetrieving);

    internal Plumber? Plumber { get; private set; }

    /// <summary>
    /// For the history; Initialize hooks it up.
    /// </summary>
    public MainViewModel()
    {
    }

    internal MainViewModel(Dispatcher dispatcher, Plumber plumber) : this()
    {
        Initialize(dispatcher, plumber);
    }

    internal void Initialize(Dispatcher dispatcher, Plumber plumber)
    {
        _dispatcher = dispatcher;
        Plumber = plumber;

        plumber.BatchStarted += onBatchStarted;
        plumber.BatchRetrieved += onBatchRetrieved;
        plumber.BatchRetrievingFailed += onBatchRetrievingFailed;
        plumber.OperationStatusChanged += onOperationStatusChanged;
        plumber.PackageFinished += onPackageFinished;
        plumber.BatchFinished += onBatchFinished;

        foreach (var batch in Batches)
        {
            batch.Deleted += onBatchDeleted;
        }

        FailedOperationsCache.RegisterMainEvents(this);
    }

    /// <summary>
    /// Deletes every finished batch, as its Delete command does.
    /// </summary>
    internal void ClearAllBatches()
    {
        foreach (var batch in Batches.Where(b => b.IsProcessingFinished).ToList())
        {
            batch.DeleteCommand.Execute(null);
        }
    }

    /// <summary>
    /// Before saving: a batch still retrieving gets no data any more and is saved as failed.
    /// </summary>
    internal void ClearAllRetrievingEvents()
    {
        if (Plumber is not null)
        {
            Plumber.BatchRetrieved -= onBatchRetrieved;
            Plumber.BatchRetrievingFailed -= onBatchRetrievingFailed;
        }

        foreach (var batch in Batches.Where(b => b.IsRetrieving))
        {
            batch.IsRetrieving = false;
            batch.IsRetrievingFailed = true;
        }
    }

    /// <summary>
    /// Looked up on the dispatcher, where batches are added and removed.
    /// </summary>
    private BatchViewModel? findBatch(Guid batchGuid) => _dispatcher!.Invoke(() => Batches.FirstOrDefault(b => b.BatchGuid == batchGuid));

    private void onBatchStarted(object? sender, BatchEventArgs e)
    {
        // Built on the dispatcher, so the batch adds its packages there.
        _dispatcher!.Invoke(() =>
        {
            var batch = new BatchViewModel(e.Batch.ModelName, e.Batch.JobName, DateTime.Now, e.BatchGuid)
            {
                IsRetrieving = true
            };
            batch.Deleted += onBatchDeleted;
            Batches.Add(batch);
        });
    }

    private void onBatchRetrieved(object? sender, BatchEventArgs e)
    {
        var batch = findBatch(e.BatchGuid);
        if (batch is not null)
        {
            batch.SetPackageData(e.Packages);
            batch.IsRetrieving = false;
        }
    }

    private void onBatchRetrievingFailed(object? sender, BatchEventArgs e)
    {
        var batch = findBatch(e.BatchGuid);
        if (batch is not null)
        {
            batch.IsRetrieving = false;
            batch.IsRetrievingFailed = true;
        }
    }

    private void onOperationStatusChanged(object? sender, BatchEventArgs e)
    {
        findBatch(e.BatchGuid)?.UpdateOperationStatus(e.Package.JobId, e.Package.PackageId, e.DataType, e.Status, e.Message);
    }

    private void onPackageFinished(object? sender, BatchEventArgs e)
    {
        findBatch(e.BatchGuid)?.IncrementProgressBar();
    }

    private void onBatchFinished(object? sender, BatchEventArgs e)
    {
        findBatch(e.BatchGuid)?.UpdateBatchTotalTime(e.TimeSpent);
    }

    private void onBatchDeleted(object? sender, EventArgs e)
    {
        if (sender is BatchViewModel batch)
        {
            batch.Deleted -= onBatchDeleted;
            _dispatcher!.Invoke(() => Batches.Remove(batch));
        }
    }
}
