// Stand-in for the upload service that the tray program uploads to: a small working replacement
// on HttpListener at 127.0.0.1 that keeps what it is sent in memory. Run it with a port:
// dotnet run --project stubs/FabProService -- 5000
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace FabProService;

public sealed class UploadService : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly object lockObject = new();
    private readonly Dictionary<int, JObject> drawings = new();
    private readonly Dictionary<int, byte[]> majFiles = new();
    private readonly Dictionary<string, int> workItems = new();
    private readonly Dictionary<string, int> conduits = new();
    private int lastId;

    public UploadService(int port)
    {
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task.Run(serve);
    }

    public static void Main(string[] args)
    {
        using var service = new UploadService(int.Parse(args[0]));
        Console.WriteLine($"Upload service on http://127.0.0.1:{args[0]}/; Enter stops it.");
        Console.ReadLine();
    }

    public void Dispose() => listener.Close();

    private async Task serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
            {
                return;
            }
            _ = Task.Run(() => answer(context));
        }
    }

    private void answer(HttpListenerContext context)
    {
        var body = new MemoryStream();
        context.Request.InputStream.CopyTo(body);
        (int status, JToken json) answer;
        try
        {
            lock (lockObject)
                answer = route(context.Request.Url.AbsolutePath.TrimEnd('/'), body.ToArray());
        }
        catch (Exception e)
        {
            answer = (400, message(e.Message));
        }
        var bytes = Encoding.UTF8.GetBytes(answer.json.ToString(Formatting.None));
        context.Response.StatusCode = answer.status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    private (int, JToken) route(string path, byte[] body)
    {
        var maj = Regex.Match(path, @"/drawings/(\d+)/maj$");
        if (maj.Success)
        {
            var id = int.Parse(maj.Groups[1].Value);
            if (!drawings.ContainsKey(id))
                return (404, message($"There is no drawing {id}"));
            majFiles[id] = body;
            return (200, drawings[id]);
        }

        var request = JObject.Parse(Encoding.UTF8.GetString(body));
        if (path.EndsWith("/drawings"))
        {
            if (string.IsNullOrEmpty((string)request["name"]))
                return (422, message("A drawing needs a name"));
            request["id"] = ++lastId;
            drawings[lastId] = request;
            return (201, request);
        }
        if (path.EndsWith("/fabpro"))
            return (200, keep(request, workItems));
        if (path.EndsWith("/conduits"))
            return (200, keep(request, conduits));
        return (404, message($"There is no {path}"));
    }

    /// <summary>
    /// Gives each new globally unique id an id; items already kept are not modified.
    /// </summary>
    private JObject keep(JObject request, Dictionary<string, int> kept)
    {
        var created = new JArray();
        var notModified = new JArray();
        foreach (JObject item in request["data"])
        {
            var guid = (string)item["globally_unique_id"];
            if (kept.TryGetValue(guid, out var id))
            {
                item["id"] = id;
                notModified.Add(item);
            }
            else
            {
                item["id"] = kept[guid] = ++lastId;
                created.Add(item);
            }
        }
        return new JObject { ["created"] = created, ["not_modified"] = notModified };
    }

    private static JObject message(string text) => new() { ["message"] = text };
}
