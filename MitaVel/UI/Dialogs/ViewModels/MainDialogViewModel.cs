/*
 * Turns pipe-server events from a Plumber into one progress row per pipe name, kept in an
 * observable collection that the dialog binds to. A start event adds a row or re-initializes the
 * existing one for that pipe. Progress and finish events look the row up by pipe name and update
 * it. Rows raise cancel and close back here: cancel asks the plumber to cancel that pipe, and
 * close removes the row. Changes to the collection go through the dispatcher captured at
 * construction, because plumber events can arrive on other threads.
 */
using BradeLia.Logging;
using MitaVel.UI.UserControls.ViewModels;
using BradeLia_PipeServer;
using BradeLia_PipeServer.Helpers.EventArguments;
using System;
using System.Collections.ObjectModel;
using System.IO.Pipes;
using System.Linq;
using System.Windows.Threading;

namespace MitaVel.UI.Dialogs.ViewModels;

internal class MainDialogViewModel : ViewModelBase
{
    private readonly ObservableCollection<OperationProgressControlViewModel> operations;
    private readonly object lockObject;
    private readonly Plumber plumber;

    public event EventHandler<EventArgs> ShowMainWindow;

    public ObservableCollection<OperationProgressControlViewModel> Operations { get => operations; }

    /// <summary>
    /// This is the dispatcher of the thread that creates the view model, so that thread must be the
    /// UI thread that owns the bound collection. Dispatcher.CurrentDispatcher creates a new
    /// dispatcher for any thread that has none.
    /// </summary>
    private Dispatcher Dispatcher { get; set; } = Dispatcher.CurrentDispatcher;

    internal MainDialogViewModel(Plumber plumber)
    {
        this.plumber = plumber;
        this.lockObject = new object();
        operations = new ObservableCollection<OperationProgressControlViewModel>();

        plumber.ShowMainWindow += OnShowMainWindow;
        plumber.ServiceProcessingStarted += OnServiceProcessingStarted;
        plumber.ServiceProcessingProgress += OnServiceProcessingProgress;
        plumber.ServiceProcessingFinished += OnServiceProcessingFinished;
        // Started only after all handlers are attached, so events raised as soon as it starts
        // reach them.
        plumber.Start();
    }

    private void OnServiceProcessingStarted(object sender, EventArgs e)
    {
        if (e is OnServiceProcessingStartedEventArgs args)
        {
            // Looked up and added on the dispatcher thread, where rows are removed too, so no lookup
            // runs while the collection changes and two starts for one pipe add one row. The
            // collection is modified there, otherwise we get a cross-thread operation exception.
            Dispatcher.Invoke(() =>
            {
                OperationProgressControlViewModel? operation = this.operations.FirstOrDefault(o => o.PipeName.Equals(args.PipeName));
                if (operation != null)
                {
                    // Re-initialize existing operation with new data
                    operation.Initialize(args.PipeName, args.DataType, args.Max);
                    return;
                }

                // A grouped start gets a row that also keeps the job id and package id.
                if (e is OnServiceGroupProcessingStartedEventArgs groupStart)
                {
                    operation = new OperationProgressGroupedControlViewModel(groupStart.JobId, groupStart.PackageId, groupStart.PipeName, groupStart.DataType, groupStart.Max);
                }
                else
                {
                    operation = new OperationProgressControlViewModel(args.PipeName, args.DataType, args.Max);
                }

                // Handlers are attached once, when a row is created; a re-initialized row keeps
                // the handlers it already has.
                operation.OperationIsClosed += OnOperationIsClosed;
                operation.OperationIsCanceled += OnOperationIsCanceled;

                this.operations.Add(operation);
                OnPropertyChanged(nameof(Operations));
            });
        }
    }

    private void OnServiceProcessingProgress(object sender, EventArgs e)
    {
        if (e is OnServiceProcessingProgressEventArgs args)
        {
            // Only the lookup runs on the dispatcher, and the update runs on the calling thread.
            // An event for a pipe name with no row is dropped.
            OperationProgressControlViewModel? operation = Dispatcher.Invoke(() => this.operations.FirstOrDefault(o => o.PipeName.Equals(args.PipeName)));
            operation?.UpdateProgress(args.Successes, args.Fails);
        }
    }
    private void OnServiceProcessingFinished(object sender, EventArgs e)
    {
        if (e is OnServiceProcessingFinishedEventArgs args)
        {
            OperationProgressControlViewModel? operation = Dispatcher.Invoke(() => this.operations.FirstOrDefault(o => o.PipeName.Equals(args.PipeName)));
            operation?.EndProgress(args.Successes, args.Fails, args.ElapsedTime);
        }
    }

    private void OnShowMainWindow(object? sender, EventArgs e)
    {
        ShowMainWindow?.Invoke(this, e);
    }

    private void OnOperationIsCanceled(object sender, EventArgs e)
    {
        if (sender is OperationProgressControlViewModel viewModel)
        {
            // The row is looked up again by pipe name, so only a row still in the collection asks
            // the plumber to cancel its pipe.
            OperationProgressControlViewModel? operation = this.operations.FirstOrDefault(o => o.PipeName.Equals(viewModel.PipeName));
            if (operation != null)
            {
                plumber.Cancel(operation.PipeName);
            }
        }
    }

    private void OnOperationIsClosed(object sender, EventArgs e)
    {
        if (sender is OperationProgressControlViewModel viewModel)
        {
            OperationProgressControlViewModel? operation = this.operations.FirstOrDefault(o => o.PipeName.Equals(viewModel.PipeName));
            if (operation != null)
            {
                // Only the close handler is detached. The removal runs on the dispatcher, while
                // the lookup above runs on the thread that raised the event.
                operation.OperationIsClosed -= OnOperationIsClosed;
                Dispatcher.Invoke(() => this.operations.Remove(operation));
                OnPropertyChanged(nameof(Operations));
            }
        }
    }
}
