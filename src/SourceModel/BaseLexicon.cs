using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Base of the lexicons that read and write the JSON stored on a unified task. The JSON carries the format
    /// version it was written in and the application version that wrote it, at its root.
    /// </summary>
    public abstract class BaseLexicon
    {
        /// <summary>
        /// The stored form of an empty JSON object, as <see cref="JObject.ToString()"/> writes it.
        /// </summary>
        public const string EmptyJsonString = "{}";

        /// <summary>
        /// The application version this plug-in writes: the release after the last one listed in the lexicons'
        /// compatible versions.
        /// </summary>
        public const double CurrentApplicationVersion = 25.0;

        private const string FormatVersionKey = "Format Version";
        private const string ApplicationFormatVersionKey = "Application Format Version";

        /// <summary>
        /// The format version the lexicon writes.
        /// </summary>
        public abstract int CanonicalVersion { get; }

        /// <summary>
        /// The (format version, application version) pairs the lexicon reads.
        /// </summary>
        public abstract IEnumerable<CompatibleLexiconVersion> CompatibleVersions { get; }

        /// <summary>
        /// Gets the key of the format version.
        /// </summary>
        public string FormatVersion => FormatVersionKey;

        /// <summary>
        /// Gets the key of the application version.
        /// </summary>
        public string ApplicationFormatVersion => ApplicationFormatVersionKey;

        /// <summary>
        /// The format version of this lexicon: a stored version above it is newer than this plug-in reads.
        /// </summary>
        public int Version => CanonicalVersion;

        /// <summary>
        /// The application version written next to the format version.
        /// </summary>
        public double ApplicationVersion => CurrentApplicationVersion;

        /// <summary>
        /// Parses a stored JSON object; an empty string gives an empty object.
        /// </summary>
        public static JObject ParseJson(string json)
        {
            return string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);
        }

        /// <summary>
        /// The format version stored in the JSON; 0 when it has none.
        /// </summary>
        public int GetFormatVersionFromJson(JObject json)
        {
            var version = 0;
            ExchangeKeyValuePair(json, FormatVersion, ref version, false);
            return version;
        }

        /// <summary>
        /// Writes <paramref name="value"/> under <paramref name="key"/> when exporting; otherwise reads it from
        /// there, leaving it as it is when the key is absent.
        /// </summary>
        protected void ExchangeKeyValuePair<TData>(JContainer container, string key, ref TData value, bool export)
        {
            var jObject = (JObject)container;
            if (export)
            {
                jObject[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
            else if (jObject.IsPropertyPresent(key))
            {
                value = jObject[key].ToObject<TData>();
            }
        }
    }
}
