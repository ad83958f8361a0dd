// Stands in for the host framework's usage logging (NationalInstruments.Core): the event source that takes usage
// events (here kept in memory, in the order logged, for the host to read back), the file-load usage event and
// the hash algorithm helper the events' hashes use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using NationalInstruments.Composition;

namespace NationalInstruments.Core
{
    public sealed class CoreEventSource
    {
        private readonly List<UsageEvent> loggedUsage = new List<UsageEvent>();

        public static CoreEventSource Log { get; } = new CoreEventSource();

        /// <summary>The usage events logged so far.</summary>
        public IReadOnlyList<UsageEvent> LoggedUsage
        {
            get
            {
                lock (loggedUsage)
                {
                    return loggedUsage.ToList();
                }
            }
        }

        public void LogUsage<TKey>(string eventKey, IDictionary<TKey, object> data, string uniqueIdentifier)
        {
            lock (loggedUsage)
            {
                loggedUsage.Add(new UsageEvent(eventKey, data.ToDictionary(d => d.Key.ToString(), d => d.Value), uniqueIdentifier));
            }
        }
    }

    public sealed class UsageEvent
    {
        public UsageEvent(string eventKey, IReadOnlyDictionary<string, object> data, string uniqueIdentifier)
        {
            EventKey = eventKey;
            Data = data;
            UniqueIdentifier = uniqueIdentifier;
        }

        public string EventKey { get; }

        public IReadOnlyDictionary<string, object> Data { get; }

        public string UniqueIdentifier { get; }
    }

    public static class FileLoadUsageEvent
    {
        public const string LoadFailureEventKey = "FILE_LOAD_FAILURE";

        /// <summary>Logs that a file failed to load, with its name and the exception's type and message.</summary>
        public static void LogLoadFailure(ICompositionHost host, string fileName, Exception exception)
        {
            CoreEventSource.Log.LogUsage(LoadFailureEventKey, new Dictionary<string, object>
            {
                { "FileName", fileName },
                { "Exception", exception.GetType().Name + ": " + exception.Message }
            }, LoadFailureEventKey);
        }
    }

    public static class HashAlgorithmHelper
    {
        public static SHA1 CreateSHA1() => SHA1.Create();
    }
}
