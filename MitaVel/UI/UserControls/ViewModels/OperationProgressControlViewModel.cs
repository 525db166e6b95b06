/*
 * One progress row for a pipe, showing a bar from 0 to a maximum, success and fail counts as text,
 * and a running clock. Initialize starts a stopwatch and a one-second Timer. UpdateProgress moves
 * the bar one step per call. EndProgress and CancelOperation both stop the clock and clear
 * IsRunning, so whichever of the two comes second does nothing. The Timer callback runs on a
 * thread-pool thread and sets Time there. The cancel and close commands only raise events, and the
 * owner of the row decides what follows.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;

namespace MitaVel.UI.UserControls.ViewModels
{
    internal class OperationProgressControlViewModel : ViewModelBase
    {
        private int minValue = 0;
        private int maxValue = 0;
        private int currentValue = 0;
        private string successCount;
        private string failedCount;
        private string time;
        private string dataName;
        private string pipeName;
        private bool isRunning = false;

        private Stopwatch? stopwatch;
        private Timer? timer;

        public int MinValue
        {
            get => minValue;
            private set => SetProperty(ref minValue, value, nameof(MinValue));
        }

        public int MaxValue
        {
            get => maxValue;
            private set => SetProperty(ref maxValue, value, nameof(MaxValue));
        }

        public int CurrentValue
        {
            get => currentValue;
            private set => SetProperty(ref currentValue, value, nameof(CurrentValue));
        }

        public string SuccessCount
        {
            get => successCount;
            private set => SetProperty(ref successCount, value, nameof(SuccessCount));
        }
        public string FailedCount
        {
            get => failedCount;
            private set => SetProperty(ref failedCount, value, nameof(FailedCount));
        }
        public string Time
        {
            get => time;
            private set => SetProperty(ref time, value, nameof(Time));
        }
        public string DataName
        {
            get => dataName;
            private set => SetProperty(ref dataName, value, nameof(DataName));
        }
        public string PipeName
        {
            get => pipeName;
            private set => SetProperty(ref pipeName, value, nameof(PipeName));
        }
        public bool IsRunning
        {
            get => isRunning;
            private set => SetProperty(ref isRunning, value, nameof(IsRunning));
        }

        public event EventHandler OperationIsClosed;
        public event EventHandler OperationIsCanceled;
        public ICommand CancelCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }

        internal OperationProgressControlViewModel(string pipeName, string dataName, int max)
        {
            Initialize(pipeName, dataName, max);

            CancelCommand = new RelayCommand(CancelOperation, null);
            CloseCommand = new RelayCommand(CloseOperation, null);
        }

        internal void Initialize(string pipeName, string dataName, int max)
        {
            // On a re-initialize the old timer is disposed first, so only one timer updates Time;
            // the old stopwatch is simply replaced.
            timer?.Dispose();
            stopwatch = Stopwatch.StartNew();
            // Timer_Tick ignores the state argument. A due time of 0 fires the first tick at once,
            // and later ticks follow every 1000 ms.
            timer = new Timer(Timer_Tick, 0, 0, 1000);
            IsRunning = true;

            PipeName = pipeName;
            DataName = dataName;
            MinValue = 0;
            MaxValue = max;
            CurrentValue = 0;
            SuccessCount = $"Success: 0 of {MaxValue}";
            FailedCount = $"Failed: 0 of {MaxValue}";
            Time = "Time:";
        }

        private void Timer_Tick(object? state)
        {
            // The mm format wraps at an hour: 3,725,000 ms, which is 1:02:05, shows as 02:05.
            Time = $"Time: {TimeSpan.FromMilliseconds(stopwatch.ElapsedMilliseconds):mm\\:ss}";
        }

        internal void UpdateProgress(int success, int failed)
        {
            // The bar moves one step per call, whatever counts are passed in, so with a max of 10
            // the tenth progress event fills it.
            CurrentValue++;
            SuccessCount = $"Success: {success} of {MaxValue}";
            FailedCount = $"Failed: {failed} of {MaxValue}";
        }

        internal void EndProgress(int success, int failed, long time)
        {
            // A canceled row keeps its cancel text.
            if (!IsRunning)
                return;

            IsRunning = false;
            // The bar is set to full even if fewer progress events arrived.
            CurrentValue = MaxValue;
            SuccessCount = $"Success: {success} of {MaxValue}";
            FailedCount = $"Failed: {failed} of {MaxValue}";

            timer.Dispose();
            stopwatch.Stop();

            // The final time adds hundredths, so 65,430 ms shows as 01:05.43.
            Time = $"Time: {TimeSpan.FromMilliseconds(stopwatch.ElapsedMilliseconds):mm\\:ss\\.ff}";
        }

        /// <summary>
        /// Acts only while running, so repeated clicks or a click after EndProgress raise no second
        /// cancel. Stops the timer, so no tick overwrites the cancel text.
        /// </summary>
        private void CancelOperation()
        {
            if (IsRunning)
            {
                IsRunning = false;
                timer.Dispose();
                stopwatch.Stop();
                CurrentValue = 0;
                Time = "Operation is canceled.";
                OperationIsCanceled?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Closing works in any state, and removing the row is left to whoever handles the event.
        /// </summary>
        private void CloseOperation()
        {
            OperationIsClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
