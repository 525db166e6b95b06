using BradeLia_PipeServer;
using BradeLia_PipeServer.Helpers.Enums;
using BradeLia_PipeServer.Helpers.EventArguments;
using IxviDex.Entities;
using IxviDex.Entities.Messages.InitialMessages;
using MitaVel.UI.Dialogs.ViewModels;
using MitaVel.UI.UserControls.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MitaVel;

/// <summary>
/// Packages whose upload ended Failed or Canceled, each with what a re-upload needs: its batch's
/// initial message (guid, api url, ignore revisions) and its data. Saved beside the history.
/// </summary>
internal static class FailedOperationsCache
{
    private static readonly object lockObject = new object();
    private static List<FailedPackage> packages = new List<FailedPackage>();
    private static Plumber? plumber;

    /// <summary>
    /// Records what the main view model's plumber finishes; safe to call again.
    /// </summary>
    internal static void RegisterMainEvents(MainViewModel mainViewModel)
    {
        plumber = mainViewModel.Plumber!;
        plumber.PackageFinished -= onPackageFinished;
        plumber.PackageFinished += onPackageFinished;
    }

    /// <summary>
    /// Uploads the cached package again, then tells the package that it has finished.
    /// </summary>
    internal static async Task Reupload(PackageViewModel package)
    {
        FailedPackage? failed;
        lock (lockObject)
        {
            failed = packages.FirstOrDefault(p => p.Batch.PipeName == package.BatchGuid && p.Package.PackageId == package.PackageId);
        }

        if (failed is not null && plumber is not null)
        {
            record(failed.Batch, failed.Package, await plumber.UploadPackage(failed.Batch, failed.Package));
        }

        package.OnServicePackageProcessingFinished(package, EventArgs.Empty);
    }

    internal static void RemoveOperationsFromBatch(Guid batchGuid)
    {
        lock (lockObject)
        {
            packages.RemoveAll(p => p.Batch.PipeName == batchGuid);
        }
    }

    internal static string SerializeToJson()
    {
        lock (lockObject)
        {
            return JsonConvert.SerializeObject(packages);
        }
    }

    /// <summary>
    /// Replaces the cache with the saved one; JSON that can't be read leaves it empty.
    /// </summary>
    internal static void DeserializeFromJson(string json)
    {
        List<FailedPackage>? saved = null;
        try
        {
            saved = JsonConvert.DeserializeObject<List<FailedPackage>>(json);
        }
        catch (JsonException)
        { }

        lock (lockObject)
        {
            packages = saved ?? new List<FailedPackage>();
        }
    }

    private static void onPackageFinished(object? sender, BatchEventArgs e)
    {
        record(e.Batch, e.Package, e.Status);
    }

    private static void record(BatchInitialMessage batch, PackageDataMessage package, OperationStatus status)
    {
        lock (lockObject)
        {
            packages.RemoveAll(p => p.Batch.PipeName == batch.PipeName && p.Package.PackageId == package.PackageId);
            if (status == OperationStatus.Failed || status == OperationStatus.Canceled)
            {
                packages.Add(new FailedPackage { Batch = batch, Package = package });
            }
        }
    }

    private sealed class FailedPackage
    {
        public BatchInitialMessage Batch { get; set; } = null!;
        public PackageDataMessage Package { get; set; } = null!;
    }
}
