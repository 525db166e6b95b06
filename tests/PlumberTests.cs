/*
 * Runs whole batches through the real named pipe to a single Plumber shared by every test, with
 * UploadService or a bare HttpListener standing in for the web service. The static constructor
 * subscribes to the Plumber's events once and starts it, turning each event into a short string in
 * a queue. Each test instance replaces that queue and the status hook, then compares the recorded
 * strings with the order it expects. xUnit runs the tests of one class one after another, which
 * keeps this shared static state from mixing between tests.
 */
using BradeLia_PipeServer;
using BradeLia_PipeServer.Helpers.Enums;
using BradeLia_PipeServer.Helpers.EventArguments;
using FabProService;
using IxviDex.Entities;
using IxviDex.Entities.Messages.InitialMessages;
using IxviDex.Entities.Messages.ResponseMessages;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Batches sent through the real pipe, as the add-in sends them, to the service's replacement.
/// </summary>
public class PlumberTests
{
    /// <summary>
    /// The event handlers capture the static fields themselves, not their values at subscription.
    /// So a queue or hook that a later test assigns is what the handlers use from then on.
    /// </summary>
    private static readonly Plumber plumber = new Plumber();
    private static ConcurrentQueue<string> events;
    private static Action<BatchEventArgs> onOperationStatus;

    static PlumberTests()
    {
        plumber.ShowMainWindow += (s, e) => events.Enqueue("show");
        plumber.ServiceProcessingStarted += (s, e) =>
        {
            var started = (OnServiceGroupProcessingStartedEventArgs)e;
            events.Enqueue($"started {started.DataType} {started.JobId}/{started.PackageId} of {started.Max}");
        };
        plumber.ServiceProcessingFinished += (s, e) =>
        {
            var finished = (OnServiceProcessingFinishedEventArgs)e;
            events.Enqueue($"finished {finished.Successes} {finished.Fails}");
        };
        plumber.BatchStarted += (s, e) => events.Enqueue($"batch {e.Batch.ModelName}");
        plumber.BatchRetrieved += (s, e) => events.Enqueue($"retrieved {e.Packages.Count}");
        plumber.BatchRetrievingFailed += (s, e) => events.Enqueue("retrieving failed");
        plumber.OperationStatusChanged += (s, e) =>
        {
            // Trim removes the trailing space when Message is empty, so an upload step is recorded
            // as "7 Drawings Uploading" and a failure as "8 Drawings Failed A drawing needs a
            // name".
            events.Enqueue($"{e.Package.PackageId} {e.DataType} {e.Status} {e.Message}".Trim());
            onOperationStatus(e);
        };
        plumber.PackageFinished += (s, e) => events.Enqueue($"package {e.Package.PackageId} {e.Status}");
        plumber.BatchFinished += (s, e) => events.Enqueue("batch finished");
        // Start is called a second time on the same Plumber; the tests only rely on the pipe
        // accepting connections afterwards.
        plumber.Start();
        plumber.Start();
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so every test begins with an empty event queue
    /// and a status hook that does nothing.
    /// </summary>
    public PlumberTests()
    {
        events = new ConcurrentQueue<string>();
        onOperationStatus = _ => { };
    }

    /// <summary>
    /// Binding to port 0 lets the system choose an unused port. The listener is then stopped so an
    /// upload service can bind that port later.
    /// </summary>
    private static int freePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Writes the batch as the add-in does: one JSON line with the initial message, then one with
    /// all the packages. It then waits for a single answer line. AutoFlush pushes each line into
    /// the pipe at once.
    /// </summary>
    private static async Task<BatchResponseMessage> send(BatchInitialMessage batch, params PackageDataMessage[] packages)
    {
        using var pipe = new NamedPipeClientStream(".", Plumber.PIPE_NAME, PipeDirection.InOut, PipeOptions.Asynchronous);
        await pipe.ConnectAsync(10000);
        var writer = new StreamWriter(pipe) { AutoFlush = true };
        await writer.WriteLineAsync(JsonConvert.SerializeObject(batch));
        await writer.WriteLineAsync(JsonConvert.SerializeObject(new BatchDataMessage { Packages = packages.ToList() }));
        // The test fails rather than hanging if no answer comes within 30 seconds.
        var answer = await new StreamReader(pipe).ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(30));
        return JsonConvert.DeserializeObject<BatchResponseMessage>(answer);
    }

    /// <summary>
    /// Every package belongs to job 2 and has one drawing. Passing a null drawing name makes
    /// UploadService reject the drawing with status 422.
    /// </summary>
    private static PackageDataMessage package(int id, string drawingName) => new PackageDataMessage
    {
        PackageName = $"Package {id}",
        JobId = 2,
        PackageId = id,
        Drawings = { new DrawingDataMessage { OriginalName = $"D-{id}", DrawingName = drawingName, JobId = 2, PackageId = id } }
    };

    [Fact]
    public async Task BatchIsUploadedAndAnswered()
    {
        var port = freePort();
        using var _ = new UploadService(port);
        var majPath = Path.GetTempFileName();
        File.WriteAllBytes(majPath, new byte[] { 1, 2, 3 });
        var whole = package(7, "A1");
        whole.Drawings[0].MajPath = majPath;
        whole.FabProObjects.Add(new FabProDataMessage { GloballyUniqueId = "w-1" });
        whole.FabProObjects.Add(new FabProDataMessage { GloballyUniqueId = "w-2" });
        whole.ConduitBends.Add(new ConduitDataMessage { GloballyUniqueId = "c-1" });
        // Package 9 has no drawings. The expected events count it as retrieved but record nothing
        // else for it, and it adds no group to the answer.
        var empty = new PackageDataMessage { PackageId = 9, Drawings = { } };

        // The service URL ends in /api/. UploadService only looks at how the path ends, so the
        // prefix doesn't change the routing.
        var answer = await send(new BatchInitialMessage("Model", "Job", true, $"http://127.0.0.1:{port}/api/"), whole, package(8, null), empty);

        // Within a package the data types go in the order Drawings, MAJFiles, FabProObjects,
        // ConduitBendData, and "of N" counts the items of that type. Package 8 stops after its
        // failed drawing and never reaches the other types.
        Assert.Equal(new[]
        {
            "show", "batch Model", "retrieved 3",
            "started Drawings 2/7 of 1", "7 Drawings Uploading", "finished 1 0", "7 Drawings Success",
            "started MAJFiles 2/7 of 1", "7 MAJFiles Uploading", "finished 1 0", "7 MAJFiles Success",
            "started FabProObjects 2/7 of 2", "7 FabProObjects Uploading", "finished 2 0", "7 FabProObjects Success",
            "started ConduitBendData 2/7 of 1", "7 ConduitBendData Uploading", "finished 1 0", "7 ConduitBendData Success",
            "package 7 Success",
            "started Drawings 2/8 of 1", "8 Drawings Uploading", "finished 0 1", "8 Drawings Failed A drawing needs a name",
            "package 8 Failed",
            "batch finished"
        }, events);
        // One package succeeded and one failed, so the batch reads Warning, as in the status test
        // in EntitiesTests.
        Assert.Equal(ResponseStatus.Warning, answer.Status);
        Assert.Equal(new[] { ResponseStatus.Successed, ResponseStatus.Failed }, answer.Drawings.Select(d => d.Status));
        var drawing = Assert.Single(answer.Drawings[0].Results);
        Assert.Equal("A1", drawing.DrawingName);
        Assert.True(drawing.Id > 0);
        Assert.Empty(answer.Drawings[1].Results);
        Assert.Equal(new[] { "w-1", "w-2" }, answer.FabProObjects.Single().Results.Select(r => r.GloballyUniqueId));
        // UploadService takes drawing and work-item ids from one counter, and package 7's drawing
        // is stored before its work items. In this fresh service the drawing gets 1 and w-1 and
        // w-2 get 2 and 3. Package 8's drawing is rejected before the counter moves.
        Assert.All(answer.FabProObjects.Single().Results, r => Assert.True(r.Id > drawing.Id));
        File.Delete(majPath);
    }

    [Fact]
    public async Task AProxyErrorOnWorkItemsIsSkippedAndAnotherErrorFails()
    {
        var port = freePort();
        using var service = new HttpListener();
        service.Prefixes.Add($"http://127.0.0.1:{port}/");
        service.Start();
        var proxyPage = "<title>502 Proxy Error</title><p>The proxy server received an invalid response from an upstream server.</p>";
        // A bare listener replaces the service. Work items and conduits get the proxy page with
        // status 502, and everything else gets 201 with id 1. The loop ends when the listener
        // stops listening.
        _ = Task.Run(async () =>
        {
            while (service.IsListening)
            {
                var context = await service.GetContextAsync();
                var path = context.Request.Url.AbsolutePath;
                var (status, body) = path.EndsWith("fabpro") || path.EndsWith("conduits") ? (502, proxyPage) : (201, "{\"id\": 1}");
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            }
        });
        var proxied = package(5, "E1");
        proxied.FabProObjects.Add(new FabProDataMessage { GloballyUniqueId = "w-5" });
        proxied.ConduitBends.Add(new ConduitDataMessage { GloballyUniqueId = "c-5" });

        var answer = await send(new BatchInitialMessage("Model", "Job", false, $"http://127.0.0.1:{port}"), proxied);

        // The proxy page on work items is skipped and counted as success. The same page on
        // conduits fails with the status text, which makes the whole batch Failed.
        Assert.Contains("5 FabProObjects Success", events);
        Assert.Contains("5 ConduitBendData Failed Bad Gateway", events);
        Assert.Equal(ResponseStatus.Failed, answer.Status);
        Assert.Empty(answer.FabProObjects.Single().Results);
    }

    [Fact]
    public async Task CancelingABatchCancelsWhatRemains()
    {
        var port = freePort();
        using var _ = new UploadService(port);
        var first = package(1, "A1");
        first.FabProObjects.Add(new FabProDataMessage { GloballyUniqueId = "w-3" });
        // The hook cancels the batch as soon as package 1's drawings succeed. That moment lies
        // between two upload steps of the same package.
        onOperationStatus = e =>
        {
            if (e.Package.PackageId == 1 && e.DataType == OperationDataType.Drawings && e.Status == OperationStatus.Success)
                PipesCache.CancelBatch(e.BatchGuid);
        };

        var answer = await send(new BatchInitialMessage("Model", "Job", false, $"http://127.0.0.1:{port}"), first, package(2, "B1"));

        // Only package-status and package-finished lines are compared. The step that was about to
        // start and the whole second package both report Canceled.
        Assert.Equal(new[]
        {
            "1 Drawings Uploading", "1 Drawings Success", "1 FabProObjects Uploading", "1 FabProObjects Canceled", "package 1 Canceled",
            "2 Drawings Uploading", "2 Drawings Canceled", "package 2 Canceled"
        }, events.Where(e => char.IsDigit(e[0]) || e.StartsWith("package")));
        Assert.Equal(ResponseStatus.Canceled, answer.Status);
        // Package 1's drawing group also comes back Canceled, even though its upload had already
        // succeeded.
        Assert.All(answer.Drawings, d => Assert.Equal(ResponseStatus.Canceled, d.Status));
    }

    [Fact]
    public async Task CancelingAllReturnsOnceTheUploadsHaveStopped()
    {
        var port = freePort();
        using var _ = new UploadService(port);
        Task cancelAll = null;
        // The first status change starts the cancel of every batch; ??= keeps later events from
        // starting it again.
        onOperationStatus = e => cancelAll ??= PipesCache.CancelAllAsync();

        var answer = await send(new BatchInitialMessage("Model", "Job", false, $"http://127.0.0.1:{port}"), package(4, "D1"));

        // Once the answer has arrived, the task returned by CancelAllAsync must complete within 10
        // seconds.
        await cancelAll.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(ResponseStatus.Canceled, answer.Status);
    }

    [Fact]
    public async Task ClosingThePipeAfterTheInitialMessageFailsRetrieving()
    {
        // Only the initial message is sent before the pipe is disposed, so the packages line never
        // arrives. The URL's port 1 is never contacted.
        using (var pipe = new NamedPipeClientStream(".", Plumber.PIPE_NAME, PipeDirection.InOut, PipeOptions.Asynchronous))
        {
            await pipe.ConnectAsync(10000);
            var writer = new StreamWriter(pipe) { AutoFlush = true };
            await writer.WriteLineAsync(JsonConvert.SerializeObject(new BatchInitialMessage("Model", "Job", false, "http://127.0.0.1:1")));
        }

        // The test polls up to 200 times at 50 ms, giving about 10 seconds for the failure event
        // to appear.
        for (var i = 0; i < 200 && !events.Contains("retrieving failed"); i++)
            await Task.Delay(50);
        Assert.Equal(new[] { "show", "batch Model", "retrieving failed" }, events);
    }

    [Fact]
    public async Task PackageThatFailedIsUploadedAgainOnceTheServiceAnswers()
    {
        var port = freePort();
        var batch = new BatchInitialMessage("Model", "Job", false, $"http://127.0.0.1:{port}");
        var failed = package(3, "C1");

        // Nothing listens on the port yet, so the drawing upload fails and the batch answers
        // Failed.
        var answer = await send(batch, failed);
        Assert.Equal(ResponseStatus.Failed, answer.Status);

        // With the service now on the same port, uploading the same package again directly through
        // UploadPackage succeeds. The last event expected is the drawing status, with no
        // package-finished event after it.
        using var _ = new UploadService(port);
        Assert.Equal(OperationStatus.Success, await plumber.UploadPackage(batch, failed));
        Assert.Equal("3 Drawings Success", events.Last());
    }
}
