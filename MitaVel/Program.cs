/*
 * Runs the app as a single-instance tray process with no main form. Main takes a named mutex and
 * starts a message loop on an ApplicationContext. That context builds the tray menu, restores the
 * main view model from a JSON history file under the roaming application data folder, shows the
 * main window and starts the Plumber last. Tray clicks and Plumber events route through the
 * captured dispatcher to windows from WindowsManager. On Exit the view model and the
 * failed-operations cache are written back to their JSON files, and then the UI is torn down and
 * the message loop ends.
 */
using BradeLia.Common.Products;
using BradeLia.UI.Extensions;
using MitaVel.Helpers;
using MitaVel.UI.Dialogs.ViewModels;
using BradeLia_PipeServer;
using BradeLia_PipeServer.Helpers.Enums;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;

namespace MitaVel
{
    static class Startup
    {
        /// <summary>
        /// Kept in a static field for the life of the process, so the mutex stays reachable and
        /// owned while the message loop runs.
        /// </summary>
        private static Mutex _mutex;

        [STAThread]
        internal static void Main()
        {
            // Initial ownership is requested, so createdNew is false when another process already
            // created a mutex with the same product name, and this second launch exits at once.
            _mutex = new Mutex(true, Application.ProductName, out var createdNew);

            if (!createdNew)
            {
                // App is already running! Exiting the application  
                return;
            }

            BradeLiaProducts.SetAsCurrentApplicationProduct(BradeLiaProducts.BradeLiaDesktop);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Run blocks until Application.Exit is called from the tray Exit handler; the context
            // keeps the loop alive without any form.
            Application.Run(new BackgroundAppContext());
        }

        private class BackgroundAppContext : ApplicationContext
        {
            private const string DRAWINGS_HISTORY_FILE_NAME = "drawingsHistory.json";
            private const string FAILED_OPERATIONS_CACHE_FILE_NAME = "failedOperationsCache.json";

            private readonly Dispatcher _dispatcher;
            private readonly NotifyIcon _trayIcon;

            private readonly Plumber _plumber;

            private MainViewModel _mainViewModel;

            internal BackgroundAppContext()
            {
                // Captured on the constructing thread so that later handlers can marshal window
                // work back onto it with Invoke.
                _dispatcher = Dispatcher.CurrentDispatcher;

                _trayIcon = new NotifyIcon()
                {
                    Icon = Icon.FromHandle(
                        EmbeddedResource.GetResourceByName(BradeLiaProducts.BradeLiaDesktop.IconFileName).Bitmap.GetHicon()),
                    Visible = true,
                    Text = "BradeLia Desktop"
                };
                _trayIcon.ContextMenuStrip = new ContextMenuStrip
                {
                    Items = { new ToolStripMenuItem("Show", null, onMainViewShow),
                    new ToolStripMenuItem("Exit", null, onExit) }
                };

                _plumber = new Plumber();
                _plumber.ShowMainWindow += onMainViewShow;

                // The view model has to exist before the main view, so that it can be set as the
                // view's DataContext before Show.
                _mainViewModel = getMainViewModel(_dispatcher, _plumber);

                var mainView = WindowsManager.GetWindow<MitaVel.UI.Dialogs.MainView>();
                if (mainView is not null)
                {
                    mainView.DataContext = _mainViewModel;

                    mainView.Show();
                    ReadCachedFailedOperations();
                }

                var mainDialogViewModel = new MainDialogViewModel(_plumber);
                mainDialogViewModel.ShowMainWindow += onMainDialogShow;

                // Start is called only after both ShowMainWindow handlers are attached.
                _plumber.Start();
            }

            private void onMainDialogShow(object? sender, EventArgs e)
            {
                _dispatcher.Invoke(() =>
                {
                    var mainDialog = WindowsManager.GetWindow<MitaVel.UI.Dialogs.MainDialog>();
                    // The sender, the view model that raised the event, becomes the dialog's
                    // binding source.
                    mainDialog.DataContext = sender;
                    mainDialog.Show();
                });
            }

            private void onMainViewShow(object sender, EventArgs e)
            {
                showMainWindow();
            }

            private async void onExit(object sender, EventArgs e)
            {
                if (_mainViewModel is not null)
                {
                    if (_mainViewModel.IsDataProcessing)
                    {
                        if (MessageBox.Show("Some data still is uploading. Are you sure you want to cancel uploading and exit?", "Cancel uploading", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation)
                            == DialogResult.Yes)
                        {
                            // Checked again because processing may have finished while the message
                            // box was open; if it has, nothing is cancelled.
                            if (_mainViewModel.IsDataProcessing)
                            {
                                // Windows and the tray icon are closed before
                                // PipesCache.CancelAllAsync is awaited.
                                disposeUiIfNecessary();

                                await PipesCache.CancelAllAsync();
                            }
                        }
                        else
                        {
                            return;
                        }
                    }

                    foreach (var batch in _mainViewModel.Batches)
                    {
                        foreach (var package in batch.Packages)
                        {
                            package.WasSerialized = true;
                        }
                    }
                    _mainViewModel.ClearAllRetrievingEvents();

                    var filePath = getDrawingsHistoryFilePath();
                    // The whole view model is written as JSON, including its batches and packages;
                    // members marked JsonIgnore, such as batch status and the commands, are left
                    // out.
                    var json = JsonConvert.SerializeObject(_mainViewModel);

                    if (!string.IsNullOrEmpty(filePath) && !string.IsNullOrEmpty(json))
                    {
                        File.WriteAllText(filePath, json);
                    }

                    var failedOperationsFilePath = getFailedOperationsCachePath();
                    var failedOperationJson = FailedOperationsCache.SerializeToJson();

                    if (!string.IsNullOrEmpty(failedOperationsFilePath) && !string.IsNullOrEmpty(failedOperationJson))
                    {
                        File.WriteAllText(failedOperationsFilePath, failedOperationJson);
                    }
                }
                // On the confirmed-cancel path this second call does nothing, because CloseAll
                // already emptied the window list and the tray icon is no longer visible.
                disposeUiIfNecessary();

                // Don't dispose plumber! Application.Exit is this app wide dispose event
                Application.Exit();
            }

            private void disposeUiIfNecessary()
            {
                // This guard makes repeat calls harmless. After one call IsClosed is true and
                // Visible is false, so the condition fails and Dispose is not called again.
                if (!WindowsManager.IsClosed() || _trayIcon.Visible)
                {
                    WindowsManager.CloseAll();
                    _trayIcon.Visible = false;
                    _trayIcon.Dispose();
                }
            }

            private void showMainWindow()
            {
                _dispatcher.Invoke(() =>
                {
                    var mainView = WindowsManager.GetWindow<MitaVel.UI.Dialogs.MainView>();
                    if (mainView is not null)
                    {
                        if (mainView.Visibility != System.Windows.Visibility.Visible)
                        {
                            mainView.Show();
                        }
                        // Restores a minimised window and brings it to the front, whether or not
                        // it was already visible.
                        mainView.WindowState = System.Windows.WindowState.Normal;
                        mainView.Activate();
                    }
                });
            }

            private string getDrawingsHistoryFilePath()
            {
                // The special folder and SettingsPath are joined by string concatenation, so
                // SettingsPath must start with a directory separator for the file to land inside a
                // subfolder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + BradeLiaProducts.ApplicationProduct.SettingsPath, DRAWINGS_HISTORY_FILE_NAME);
            }

            private string getFailedOperationsCachePath()
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + BradeLiaProducts.ApplicationProduct.SettingsPath, FAILED_OPERATIONS_CACHE_FILE_NAME);
            }

            private MainViewModel getMainViewModel(Dispatcher dispatcher, Plumber plumber)
            {
                var filePath = getDrawingsHistoryFilePath();

                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    var json = File.ReadAllText(filePath);

                    if (!string.IsNullOrEmpty(json))
                    {
                        try
                        {
                            // Initialize gives the deserialized model the same dispatcher and
                            // Plumber that the constructor path receives.
                            var mainViewModel = JsonConvert.DeserializeObject<MainViewModel>(json);

                            if (mainViewModel is not null)
                            {
                                mainViewModel.Initialize(dispatcher, plumber);

                                return mainViewModel;
                            }
                        }
                        catch
                        { }
                    }
                }

                // Reached when the file is missing or blank or the JSON yields null. It is also
                // reached when deserializing or Initialize throws, because the catch above
                // swallows every exception.
                return new MainViewModel(dispatcher, plumber);
            }

            /// <summary>
            /// The saved cache is read only when the file exists; MainViewModel.Initialize hooks the
            /// cache to the view model on every start, so the first run records failures too.
            /// </summary>
            private void ReadCachedFailedOperations()
            {
                var failedOperationsFilePath = getFailedOperationsCachePath();
                if (File.Exists(failedOperationsFilePath))
                {
                    FailedOperationsCache.DeserializeFromJson(File.ReadAllText(failedOperationsFilePath));
                    FailedOperationsCache.RegisterMainEvents(_mainViewModel);
                }
            }
        }
    }
}
