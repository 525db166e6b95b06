using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BradeLia_PipeServer
{
    /// <summary>
    /// Holds the cancellation of what runs: a batch under its guid, a package under
    /// "batch guid/package id", an operation under its pipe name. Each is linked to the one above it.
    /// </summary>
    public static class PipesCache
    {
        private static readonly ConcurrentDictionary<string, CancellationTokenSource> sources = new ConcurrentDictionary<string, CancellationTokenSource>();

        /// <summary>
        /// Cancels the batch, and the packages of it that are uploaded again.
        /// </summary>
        public static void CancelBatch(Guid batchGuid)
        {
            foreach (var source in sources)
            {
                if (source.Key.StartsWith(batchGuid.ToString()))
                    source.Value.Cancel();
            }
        }

        public static void CancelPackage(Guid batchGuid, int packageId) => Cancel(PackageKey(batchGuid, packageId));

        /// <summary>
        /// Cancels everything and returns when all that ran has stopped.
        /// </summary>
        public static async Task CancelAllAsync()
        {
            foreach (var source in sources.Values)
                source.Cancel();

            while (!sources.IsEmpty)
                await Task.Delay(50);
        }

        internal static void Cancel(string key)
        {
            if (sources.TryGetValue(key, out var source))
                source.Cancel();
        }

        internal static string PackageKey(Guid batchGuid, int? packageId) => $"{batchGuid}/{packageId}";

        /// <summary>
        /// Runs the work under the key, with a token that the parent's cancellation cancels too.
        /// The source is left undisposed, so a late Cancel on it does no harm.
        /// </summary>
        internal static async Task<T> RunAsync<T>(string key, CancellationToken parent, Func<CancellationToken, Task<T>> work)
        {
            var source = CancellationTokenSource.CreateLinkedTokenSource(parent);
            sources[key] = source;
            try
            {
                return await work(source.Token);
            }
            finally
            {
                sources.TryRemove(new KeyValuePair<string, CancellationTokenSource>(key, source));
            }
        }
    }
}
