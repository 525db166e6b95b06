/*
 * Listens on a named pipe, treats each connection as one upload batch, posts its packages to the
 * web service through ServiceClient and reports by events. listen accepts connections without end
 * and hands each one to serve, which reads two JSON lines, runs the packages in order and writes
 * the combined BatchResponse back. uploadPackage runs up to four operations per package, drawings
 * first because MAJ uploads need the ids the drawing posts return, and runOperation sends each
 * operation's requests in sequence. Cancellation nests through PipesCache: the batch token, then
 * the package token, then the operation token, each linked to the one above.
 */
using BradeLia_PipeServer.Helpers.Enums;
using BradeLia_PipeServer.Helpers.EventArguments;
using IxviDex.Entities;
using IxviDex.Entities.Messages;
using IxviDex.Entities.Messages.InitialMessages;
using IxviDex.Entities.Messages.ResponseMessages;
using IxviDex.Entities.Requests;
using IxviDex.Entities.Responses;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BradeLia_PipeServer
{
    /// <summary>
    /// Serves the named pipe that the Revit add-in hands its upload batches to. One connection is
    /// one batch: an initial message, then its data; the packages are uploaded one after another and
    /// the results are written back as one line. Events are raised on the batch's task.
    /// </summary>
    public class Plumber
    {
        /// <summary>
        /// Clients must connect to this name; every server instance created in listen uses it.
        /// </summary>
        public const string PIPE_NAME = "BradeLia_PipeServer";

        /// <summary>
        /// Starts at 0 and becomes 1 on the first Start; the atomic exchange lets only one caller
        /// launch the listen loop.
        /// </summary>
        private int isStarted;

        public event EventHandler<EventArgs> ShowMainWindow;
        /// <summary>
        /// These three are raised with the OnService argument types, though declared with
        /// EventArgs, so handlers must cast.
        /// </summary>
        public event EventHandler<EventArgs> ServiceProcessingStarted;
        public event EventHandler<EventArgs> ServiceProcessingProgress;
        public event EventHandler<EventArgs> ServiceProcessingFinished;

        /// <summary>
        /// Per connection they come in order: Started, then Retrieved or RetrievingFailed, then for
        /// each package with drawings several OperationStatusChanged and one PackageFinished, then
        /// BatchFinished.
        /// </summary>
        public event EventHandler<BatchEventArgs> BatchStarted;
        public event EventHandler<BatchEventArgs> BatchRetrieved;
        public event EventHandler<BatchEventArgs> BatchRetrievingFailed;
        public event EventHandler<BatchEventArgs> OperationStatusChanged;
        public event EventHandler<BatchEventArgs> PackageFinished;
        public event EventHandler<BatchEventArgs> BatchFinished;

        /// <summary>
        /// Serves the pipe on a background task; a second call does nothing.
        /// </summary>
        public void Start()
        {
            if (Interlocked.Exchange(ref isStarted, 1) == 0)
                Task.Run(listen);
        }

        /// <summary>
        /// Cancels the operation with this pipe name.
        /// </summary>
        public void Cancel(string pipeName) => PipesCache.Cancel(pipeName);

        /// <summary>
        /// Uploads one package of a batch again, outside of the batch's connection.
        /// </summary>
        public Task<OperationStatus> UploadPackage(BatchInitialMessage batch, PackageDataMessage package) =>
            uploadPackage(batch, package, new BatchResponse(), CancellationToken.None);

        private async Task listen()
        {
            while (true)
            {
                // A fresh server instance is made before each wait, and MaxAllowedServerInstances
                // lets several clients be connected at once.
                var pipe = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await pipe.WaitForConnectionAsync();
                // Not awaited, so the loop goes straight back to accepting; serve owns and
                // disposes the pipe.
                _ = Task.Run(() => serve(pipe));
            }
        }

        private async Task serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                // The reader is not disposed, since disposing it would close the pipe before the
                // answer is written.
                var reader = new StreamReader(pipe, Encoding.UTF8);
                // The first line is the initial message; a missing or unreadable line ends the
                // connection with no event raised.
                var batch = await read<BatchInitialMessage>(reader);
                if (batch is null)
                    return;

                ShowMainWindow?.Invoke(this, EventArgs.Empty);
                BatchStarted?.Invoke(this, new BatchEventArgs(batch));

                // The second line carries the packages; a missing line or a null list counts as a
                // retrieval failure, and nothing is written back.
                var data = await read<BatchDataMessage>(reader);
                if (data?.Packages is null)
                {
                    BatchRetrievingFailed?.Invoke(this, new BatchEventArgs(batch));
                    return;
                }
                BatchRetrieved?.Invoke(this, new BatchEventArgs(batch) { Packages = data.Packages });

                var response = new BatchResponse();
                var stopwatch = Stopwatch.StartNew();
                // The batch has no parent token, so only a PipesCache cancel by its guid, or a
                // cancel of everything, stops it.
                await PipesCache.RunAsync(batch.PipeName.ToString(), CancellationToken.None, async token =>
                {
                    // Packages without drawings are skipped entirely: no upload, no
                    // PackageFinished and no entry in the response.
                    foreach (var package in data.Packages.Where(p => p.Drawings.Any()))
                    {
                        // Once the batch token is canceled, each remaining package still runs, but
                        // its operations stop before their first request and the package reports
                        // Canceled.
                        var status = await uploadPackage(batch, package, response, token);
                        PackageFinished?.Invoke(this, new BatchEventArgs(batch) { Package = package, Status = status });
                    }
                    return response;
                });
                // The time covers only the uploads, from after data retrieval to the last package.
                response.TimeSpent = stopwatch.ElapsedMilliseconds;
                BatchFinished?.Invoke(this, new BatchEventArgs(batch) { TimeSpent = response.TimeSpent });

                // UTF8Encoding(false) writes no byte-order mark, so the client reads plain JSON.
                var writer = new StreamWriter(pipe, new UTF8Encoding(false));
                await writer.WriteLineAsync(JsonConvert.SerializeObject(response.AsResponseMessage()));
                await writer.FlushAsync();
                // On Windows the answer is lost if the pipe closes before the add-in has read it.
                if (OperatingSystem.IsWindows())
                    pipe.WaitForPipeDrain();
            }
        }

        /// <summary>
        /// Reads one line as a message; a closed pipe or a line that can't be read gives null.
        /// </summary>
        private static async Task<T> read<T>(StreamReader reader) where T : class
        {
            try
            {
                var line = await reader.ReadLineAsync();
                // ReadLineAsync gives null when the client closes without sending a line; the JSON
                // text null also deserializes to null.
                return line is null ? null : JsonConvert.DeserializeObject<T>(line);
            }
            catch (Exception e) when (e is JsonException || e is IOException)
            {
                // Only JSON and IO errors are turned into null; any other exception propagates out
                // of serve.
                return null;
            }
        }

        /// <summary>
        /// Runs the package's operations, as the tray program lists them, and adds its results to
        /// the response.
        /// </summary>
        private Task<OperationStatus> uploadPackage(BatchInitialMessage batch, PackageDataMessage package, BatchResponse response, CancellationToken batchToken) =>
            PipesCache.RunAsync(PipesCache.PackageKey(batch.PipeName, package.PackageId), batchToken, async token =>
            {
                // The flag is sent as an integer, 1 for true.
                var ignoreRevisions = batch.IgnoreRevisions ? 1 : 0;
                // Keyed by drawing reference; a drawing whose post failed has no entry, which the
                // MAJ requests check.
                var drawingIds = new Dictionary<DrawingDataMessage, int?>();
                var drawings = new List<DrawingDataMessage>();
                var fabPro = new FabProResponse();
                var conduits = new ConduitResponse();

                var statuses = new List<OperationStatus>
                {
                    await runOperation(batch, package, OperationDataType.Drawings, token, package.Drawings.Select(drawing => request(1, async t =>
                    {
                        var (result, error) = await ServiceClient.PostAsync<DrawingResponse>(batch.ApiUrl, "drawings", ServiceClient.Json(drawing), t);
                        if (error is null)
                        {
                            drawingIds[drawing] = result.Id;
                            drawings.Add(result.AsDrawingInfo());
                        }
                        return error;
                    })))
                };

                // MAJ uploads run only after every drawing post, since each needs its drawing's
                // service id.
                var majDrawings = package.Drawings.Where(d => d.MajPath != null).ToList();
                if (majDrawings.Any())
                {
                    statuses.Add(await runOperation(batch, package, OperationDataType.MAJFiles, token, majDrawings.Select(drawing => request(1, async t =>
                    {
                        // A drawing without an id makes its request throw; runOperation counts
                        // that as one fail and keeps this message.
                        if (!drawingIds.TryGetValue(drawing, out var id))
                            throw new InvalidOperationException($"The drawing {drawing.OriginalName} was not uploaded");

                        var content = new ByteArrayContent(File.ReadAllBytes(drawing.MajPath));
                        return (await ServiceClient.PostAsync<object>(batch.ApiUrl, $"drawings/{id}/maj", content, t)).Error;
                    }))));
                }

                // All FabPro objects go in one request that counts as one item per object, so 40
                // objects give either 40 successes or 40 fails.
                if (package.FabProObjects.Any())
                {
                    statuses.Add(await runOperation(batch, package, OperationDataType.FabProObjects, token, new[] { request(package.FabProObjects.Count, async t =>
                    {
                        var body = new FabProRequestInfo { Data = package.FabProObjects, IgnoreRevisions = ignoreRevisions };
                        ErrorResponse error;
                        (fabPro, error) = await ServiceClient.PostAsync<FabProResponse>(batch.ApiUrl, "fabpro", ServiceClient.Json(body), t);
                        return error;
                    }) }));

                    // Conduit bends are sent only inside the FabPro branch, so a package that has
                    // bends but no FabPro objects sends none.
                    if (package.ConduitBends.Any())
                    {
                        statuses.Add(await runOperation(batch, package, OperationDataType.ConduitBendData, token, new[] { request(package.ConduitBends.Count, async t =>
                        {
                            var body = new ConduitResponse { Data = package.ConduitBends, IgnoreRevisions = ignoreRevisions };
                            ErrorResponse error;
                            (conduits, error) = await ServiceClient.PostAsync<ConduitResponse>(batch.ApiUrl, "conduits", ServiceClient.Json(body), t);
                            // A post that returns no error but has a non-empty Error text in its
                            // body is still counted as a fail with that text.
                            return error ?? (string.IsNullOrEmpty(conduits.Error) ? null : new ErrorResponse { Message = conduits.Error });
                        }) }));
                    }
                }

                // Any Canceled operation makes the package Canceled, otherwise any non-success
                // makes it Failed: Success with Failed gives Failed, and Failed with Canceled
                // gives Canceled.
                var status = statuses.Contains(OperationStatus.Canceled) ? OperationStatus.Canceled
                    : statuses.All(s => s == OperationStatus.Success) ? OperationStatus.Success
                    : OperationStatus.Failed;
                // Only Successed, Failed and Canceled are produced here.
                var responseStatus = status == OperationStatus.Success ? ResponseStatus.Successed
                    : status == OperationStatus.Failed ? ResponseStatus.Failed
                    : ResponseStatus.Canceled;
                // A package with no id is reported as 0.
                var packageId = package.PackageId ?? 0;

                // Every package adds a drawings entry; FabPro and conduit entries are added under
                // the same conditions that ran those operations.
                response.Drawings.Add(new ResponseData<DrawingDataMessage>(responseStatus, packageId, drawings));
                if (package.FabProObjects.Any())
                    response.FabProObjects.Add(new ResponseData<FabProDataMessage>(responseStatus, packageId, fabPro.ResultData));
                if (package.FabProObjects.Any() && package.ConduitBends.Any())
                    response.ConduitBendInfos.Add(new ResponseData<ConduitDataMessage>(responseStatus, packageId, conduits.ResultData));
                // Each package overwrites this, so the batch answer carries the last package's
                // status: Failed and then Success report Success.
                response.Status = responseStatus;

                return status;
            });

        /// <summary>
        /// Pairs a sender with its item count, which feeds Max and the success and fail counts.
        /// </summary>
        private static (int Items, Func<CancellationToken, Task<ErrorResponse>> Send) request(int items, Func<CancellationToken, Task<ErrorResponse>> send) =>
            (items, send);

        /// <summary>
        /// Sends an operation's requests one after another under its own pipe name, and tells of its
        /// progress and status. A request that fails doesn't stop the ones after it.
        /// </summary>
        private Task<OperationStatus> runOperation(BatchInitialMessage batch, PackageDataMessage package, OperationDataType dataType,
            CancellationToken packageToken, IEnumerable<(int Items, Func<CancellationToken, Task<ErrorResponse>> Send)> requests)
        {
            // Built once so that Max and the loop use the same requests; building them posts
            // nothing yet.
            var requestList = requests.ToList();
            // The message's PipeName is the operation's cancellation key, the value that
            // Plumber.Cancel takes.
            var message = new GroupedInitialMessage(package.JobId?.ToString(), package.PackageId?.ToString(), batch.ApiUrl,
                requestList.Sum(r => r.Items), dataType.ToString());
            var pipeName = message.PipeName.ToString();

            return PipesCache.RunAsync(pipeName, packageToken, async token =>
            {
                // Raised inside RunAsync, after the key is registered, so a handler can already
                // cancel by this pipe name.
                ServiceProcessingStarted?.Invoke(this, new OnServiceGroupProcessingStartedEventArgs(pipeName, message.DataType, message.Max, message.JobId, message.PackageId));
                raiseOperationStatus(batch, package, dataType, OperationStatus.Uploading, null);

                var stopwatch = Stopwatch.StartNew();
                int successes = 0, fails = 0;
                string errorMessage = null;
                foreach (var request in requestList)
                {
                    // Checked before each send, so a cancel between requests sends nothing more;
                    // requests already counted stay counted.
                    if (token.IsCancellationRequested)
                        break;
                    try
                    {
                        var error = await request.Send(token);
                        if (error is null)
                            successes += request.Items;
                        else
                        {
                            fails += request.Items;
                            errorMessage = error.Message;
                        }
                    }
                    catch (OperationCanceledException) when (token.IsCancellationRequested)
                    {
                        // Only a cancel of this token ends the loop here; another
                        // OperationCanceledException, such as an HTTP timeout, falls to the next
                        // catch and counts as a fail.
                        break;
                    }
                    catch (Exception e)
                    {
                        fails += request.Items;
                        // Only the last failure's message is kept and reported with the status.
                        errorMessage = e.Message;
                    }
                    // Raised after each request that succeeded or failed, but not after a cancel.
                    ServiceProcessingProgress?.Invoke(this, new OnServiceProcessingProgressEventArgs(pipeName, successes, fails));
                }
                ServiceProcessingFinished?.Invoke(this, new OnServiceProcessingFinishedEventArgs(pipeName, successes, fails, stopwatch.ElapsedMilliseconds));

                // A cancel outranks fails, even one that arrives after the last request: two fails
                // and a cancel report Canceled.
                var status = token.IsCancellationRequested ? OperationStatus.Canceled
                    : fails > 0 ? OperationStatus.Failed
                    : OperationStatus.Success;
                raiseOperationStatus(batch, package, dataType, status, errorMessage);
                return status;
            });
        }

        /// <summary>
        /// Each call builds a new args object, so a handler can keep it.
        /// </summary>
        private void raiseOperationStatus(BatchInitialMessage batch, PackageDataMessage package, OperationDataType dataType, OperationStatus status, string message) =>
            OperationStatusChanged?.Invoke(this, new BatchEventArgs(batch) { Package = package, DataType = dataType, Status = status, Message = message });
    }
}
