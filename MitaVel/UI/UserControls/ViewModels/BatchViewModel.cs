/*
 * Holds one upload batch for display: model and job names, a time, package view models and
 * progress counters. Its status, message and command availability are all derived from the
 * packages' states rather than stored. Callers feed it through SetPackageData,
 * UpdateOperationStatus and UpdateBatchTotalTime. Because the derived properties have no setters,
 * those methods raise change notifications by hand. The commands cancel through PipesCache and
 * reupload through each package's own command, counting finished packages on the progress bar.
 * Delete clears this batch's entries from FailedOperationsCache and then raises Deleted for the
 * owner.
 */
using IxviDex.Entities;
using BradeLia_PipeServer;
using BradeLia_PipeServer.Helpers.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace MitaVel.UI.UserControls.ViewModels
{
    class BatchViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured only by the four-argument constructor; SetPackageData uses it to add packages
        /// on the thread that created the batch.
        /// </summary>
        private Dispatcher _dispatcher;

        #region [ Observer Props ]

        private string _modelName;
        public string ModelName
        {
            get => _modelName;
            set => this.SetProperty(ref _modelName, value);
        }
        private string _jobName;
        public string JobName
        {
            get => _jobName;
            set => this.SetProperty(ref _jobName, value);
        }
        private DateTime _dateTime;
        public DateTime DateTime
        {
            get => _dateTime;
            set => this.SetProperty(ref _dateTime, value);
        }
        public Guid BatchGuid { get; set; }
        public ObservableCollection<PackageViewModel> Packages { get; private set; }

        /// <summary>
        /// Computed from Packages on every read and excluded from JSON, so it is never restored
        /// from saved history.
        /// </summary>
        [JsonIgnore]
        public OperationStatus Status
        {
            get => getBatchStatus();
        }

        [JsonIgnore]
        public string StatusMessage
        {
            get => getBatchStatusMessage();
        }

        [JsonIgnore]
        public bool StatusIsNotEmpty
        {
            get => !string.IsNullOrEmpty(StatusMessage);
        }

        [JsonIgnore]
        public bool IsUploading
        {
            get => Status == OperationStatus.Uploading;
        }


        private int _progressMin;
        public int ProgressMin
        {
            get => _progressMin;
            set => this.SetProperty(ref _progressMin, value);
        }

        private int _progressMax;
        public int ProgressMax
        {
            get => _progressMax;
            set => this.SetProperty(ref _progressMax, value);
        }

        private int _progressCurrent;
        public int ProgressCurrent
        {
            get => _progressCurrent;
            set => this.SetProperty(ref _progressCurrent, value);
        }

        /// <summary>
        /// False while uploading, even if some package reports itself reuploadable.
        /// </summary>
        public bool Reuploadable
        {
            get => !IsUploading && Packages.Any(b => b.Reuploadable);
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.SetProperty(ref _isExpanded, value);
        }

        [JsonIgnore]
        public bool IsProcessingFinished
        {
            // A retrieval failure counts as finished whatever the package states are; Uploading or
            // None keep the batch unfinished, which also keeps DeleteCommand disabled.
            get => IsRetrievingFailed ||
                Status == OperationStatus.Success ||
                Status == OperationStatus.Failed ||
                Status == OperationStatus.Canceled;
        }

        public event EventHandler<EventArgs> Deleted;


        private bool _isRetrieving;
        public bool IsRetrieving
        {
            get => _isRetrieving;
            set => this.SetProperty(ref _isRetrieving, value);
        }

        private bool _isRetrievingFailed;
        public bool IsRetrievingFailed
        {
            get => _isRetrievingFailed;
            set => this.SetProperty(ref _isRetrievingFailed, value);
        }

        #endregion

        [JsonIgnore]
        public ICommand CancelCommand { get; private set; }
        [JsonIgnore]
        public ICommand DeleteCommand { get; private set; }
        [JsonIgnore]
        public ICommand ReuploadCommand { get; private set; }

        internal BatchViewModel()
        {
            Packages = new ObservableCollection<PackageViewModel>();

            // These predicates are re-evaluated on RequerySuggested; for example, Cancel is
            // available only while Status is Uploading.
            CancelCommand = new RelayCommand(() => { cancelBatch(); }, () => { return IsUploading; });
            DeleteCommand = new RelayCommand(() => { deleteBatch(); }, () => { return IsProcessingFinished; });
            ReuploadCommand = new RelayCommand(() => { reuploadCommand(); }, () => { return Packages.Any(b => b.Reuploadable); });
        }

        private long _timeElapsed;

        internal BatchViewModel(string modelName, string jobName, DateTime time, Guid batchGuid) : this()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;

            ModelName = modelName;
            JobName = jobName;
            DateTime = time;
            BatchGuid = batchGuid;
        }

        internal void UpdateOperationStatus(int? jobId, int? packageId, OperationDataType dataType, OperationStatus status, string statusMessage)
        {
            // Matches on both ids with nullable equality, so a null jobId only matches packages
            // whose JobId is also null. An unmatched pair is ignored and raises no notifications.
            var package = Packages.FirstOrDefault(p => p.JobId == jobId &&
                                                    p.PackageId == packageId);

            if (package is not null)
            {
                package.UpdateOperationStatus(dataType, status, statusMessage);

                // All of these properties are computed from package states, so each one has to be
                // announced explicitly after a package changes.
                OnPropertyChanged(nameof(Status));
                OnPropertyChanged(nameof(StatusMessage));
                OnPropertyChanged(nameof(StatusIsNotEmpty));
                OnPropertyChanged(nameof(IsUploading));
                OnPropertyChanged(nameof(IsProcessingFinished));
                OnPropertyChanged(nameof(Reuploadable));
            }
        }

        internal void IncrementProgressBar()
        {
            ProgressCurrent++;
        }

        internal void UpdateBatchTotalTime(long timeElapsed)
        {
            // A zero elapsed time is treated as no value, and the previous total stays in place.
            if (timeElapsed != default)
            {
                _timeElapsed = timeElapsed;
                OnPropertyChanged(nameof(StatusMessage));
                OnPropertyChanged(nameof(StatusIsNotEmpty));
            }
        }

        internal void SetPackageData(ICollection<PackageDataMessage> packages)
        {
            var progressMax = 0;

            foreach (var package in packages)
            {
                // Packages without drawings are skipped. For example, three packages of which one
                // has no drawings give two view models and ProgressMax 2.
                if (package.Drawings.Any())
                {
                    // Each addition runs on the dispatcher's thread through Invoke, which blocks
                    // until the add has completed.
                    _dispatcher.Invoke(() =>
                    {
                        Packages.Add(new PackageViewModel(BatchGuid, package));
                    });
                    progressMax++;
                }
            }

            ProgressMax = progressMax;
            IsExpanded = false;
        }

        private void cancelBatch()
        {
            PipesCache.CancelBatch(BatchGuid);
        }

        private void deleteBatch()
        {
            // Repeats the command's CanExecute check, because Execute can be called directly
            // without consulting it.
            if (!IsProcessingFinished)
            {
                return;
            }

            // This batch's failed-operation records are dropped before Deleted is raised for the
            // owner.
            FailedOperationsCache.RemoveOperationsFromBatch(BatchGuid);

            Deleted?.Invoke(this, EventArgs.Empty);
        }

        private void reuploadCommand()
        {
            // Where is deferred, so Count and the loop each re-evaluate Reuploadable against the
            // packages' current state.
            var packagesForReupload = Packages.Where(b => b.Reuploadable);

            // Progress restarts for the reuploaded subset only. With two of five packages
            // reuploadable the bar runs 0 of 2, and each finished package adds one.
            ProgressCurrent = 0;
            ProgressMax = packagesForReupload.Count();

            foreach (var package in packagesForReupload)
            {
                package.ServicePackageProcessingFinished -= packageProcessingFinished;
                package.ServicePackageProcessingFinished += packageProcessingFinished;
                package.ReuploadCommand.Execute(null);
            }
        }

        private void packageProcessingFinished(object sender, EventArgs e)
        {
            IncrementProgressBar();
        }

        /// <summary>
        /// Precedence: an empty batch or all None gives None, then all Success, then any Uploading
        /// or None (a package still queued), then any Canceled, else Failed. For example,
        /// Success+Canceled gives Canceled, and Success+Failed gives Failed.
        /// </summary>
        private OperationStatus getBatchStatus()
        {
            if (Packages.Any())
            {
                if (Packages.All(p => p.Status == OperationStatus.None))
                {
                    return OperationStatus.None;
                }
                else if (Packages.All(p => p.Status == OperationStatus.Success))
                {
                    return OperationStatus.Success;
                }
                else if (Packages.Any(p => p.Status == OperationStatus.Uploading || p.Status == OperationStatus.None))
                {
                    return OperationStatus.Uploading;
                }
                else if (Packages.Any(p => p.Status == OperationStatus.Canceled))
                {
                    return OperationStatus.Canceled;
                }
                else
                {
                    return OperationStatus.Failed;
                }
            }
            else
            {
                return OperationStatus.None;
            }
        }

        /// <summary>
        /// In the Failed case, one failed and two successful packages give "1 package failed to
        /// upload", and two failed packages give "2 packages failed to upload".
        /// </summary>
        private string getBatchStatusMessage()
        {
            switch (Status)
            {
                case OperationStatus.None:
                    {
                        return "Queued - waiting to upload";
                    }
                case OperationStatus.Failed:
                    {
                        var failedPacksCount = Packages.Count(b => b.Status == OperationStatus.Failed || b.Status == OperationStatus.Canceled);
                        var packPluralized = $"package{(failedPacksCount == 1 ? "" : "s")}";
                        return $"{failedPacksCount} {packPluralized} failed to upload";
                    }
                case OperationStatus.Uploading:
                    {
                        return "Uploading is in progress";
                    }
                case OperationStatus.Canceled:
                    {
                        return "Upload canceled";
                    }
                case OperationStatus.Success:
                    {
                        return "Upload complete";
                    }
            }

            // Reached for any status value not listed above, which makes StatusIsNotEmpty false.
            return string.Empty;
        }
    }
}
