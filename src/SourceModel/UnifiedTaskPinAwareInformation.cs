using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// The mechanism in which Pin Aware properties are persisted for tasks.
    /// </summary>
    public sealed class UnifiedTaskPinAwareInformation
    {
        /// <summary>
        /// Holds the whole JSON document, so JsonString writes back properties this class does not
        /// read.
        /// </summary>
        private readonly JObject _pinAwareJsonObject;
        private readonly PinAwareInformationLexicon _lexicon = new PinAwareInformationLexicon();
        /// <summary>
        /// True when the JSON was written by a newer format. The object is then kept as parsed,
        /// with no version fields added.
        /// </summary>
        private readonly bool _incompatibleJsonFormat;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnifiedTaskPinAwareInformation"/> class.
        /// </summary>
        /// <param name="pinAwareJsonString">A JSON string for this task's Pin Aware properties.</param>
        public UnifiedTaskPinAwareInformation(string pinAwareJsonString)
        {
            _pinAwareJsonObject = BaseLexicon.ParseJson(pinAwareJsonString);
            // Checked before anything is added, so a newer document is never stamped with an older
            // version.
            if (_lexicon.GetFormatVersionFromJson(_pinAwareJsonObject) > _lexicon.Version)
            {
                _incompatibleJsonFormat = true;
                return;
            }

            // Add the version information to the json, if it is missing.
            if (!_pinAwareJsonObject.IsPropertyPresent(_lexicon.FormatVersion) || !_pinAwareJsonObject.IsPropertyPresent(_lexicon.ApplicationFormatVersion))
            {
                    // Both version fields are rewritten together even when only one is missing, so
                    // they always name this lexicon's versions.
                    _pinAwareJsonObject[_lexicon.FormatVersion] = _lexicon.Version;
                    _pinAwareJsonObject[_lexicon.ApplicationFormatVersion] = _lexicon.ApplicationVersion;
            }
        }

        /// <summary>
        /// Specifies if the Pin Aware information was created with the incompatible persistence format.
        /// </summary>
        public bool CreatedFromIncompatiblePersistenceFormat
        {
            get { return _incompatibleJsonFormat; }
        }

        /// <summary>
        /// An empty <see cref="UnifiedTaskPinAwareInformation"/> object.
        /// </summary>
        public static UnifiedTaskPinAwareInformation Empty
        {
            // A new instance is built on every read, so callers never share or change one empty
            // object.
            get { return new UnifiedTaskPinAwareInformation(BaseLexicon.EmptyJsonString); }
        }

        /// <summary>
        /// Serializes the data for persistence.
        /// </summary>
        public string JsonString
        {
            get
            {
                return _pinAwareJsonObject.ToString(Newtonsoft.Json.Formatting.None);
            }
        }

        /// <summary>
        /// Returns a collection of sites which were selected for this task.
        /// </summary>
        public IEnumerable<int> SelectedSites
        {
            get
            {
                // A task with no site chosen yet gives an empty sequence, not null.
                if (!_pinAwareJsonObject.IsPropertyPresent(_lexicon.SelectedSites))
                {
                    return Enumerable.Empty<int>();
                }

                var sites = new List<int>();
                // Each entry is cast to JObject; an entry of another kind makes the cast throw.
                foreach (JObject site in _pinAwareJsonObject[_lexicon.SelectedSites])
                {
                    // Entries without a site number are skipped, so the result can be shorter than
                    // the array.
                    if (site.IsPropertyPresent(_lexicon.SiteNumber))
                    {
                        JToken siteNumberToken = site[_lexicon.SiteNumber];
                        sites.Add((int)siteNumberToken);
                    }
                }

                return sites;
            }
        }

        /// <summary>
        /// This method updates the information which determines which site is currently selected.
        /// </summary>
        /// <param name="chosenSite">The site number which was selected for this task.</param>
        public void UpdateSelectedSite(int chosenSite)
        {
            // Only one site is kept: the array is created or emptied, then gets one entry.
            // Choosing site 3 after site 1 leaves only site 3.
            if (!_pinAwareJsonObject.IsPropertyPresent(_lexicon.SelectedSites))
            {
                // We don't have a SelectedSites array yet, create one.
                _pinAwareJsonObject[_lexicon.SelectedSites] = new JArray();
            }
            else
            {
                // Reset our SelectedSites property on each update.
                ((JArray)_pinAwareJsonObject[_lexicon.SelectedSites]).Clear();
            }

            var siteInformation = new JObject();
            siteInformation[_lexicon.SiteNumber] = chosenSite;
            ((JArray)_pinAwareJsonObject[_lexicon.SelectedSites]).Add(siteInformation);
        }
    }
}
