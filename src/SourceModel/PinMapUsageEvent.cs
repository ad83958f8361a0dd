using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Semiconductor.Specifications;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Logs a Pin Map File Loaded Event CEIP Usage event each time a Pin map is loaded
    /// </summary>
    public static class PinMapUsageEvent
    {
        /// <summary>
        /// The unique event identifier for Pin Map Loaded Event Event
        /// </summary>
        internal const string PinMapLoadedEventKey = "INSTRUMENTSTUDIO_PINMAPLOADED";

        /// <summary>
        /// If CEIP captures at least once per day, we should have at least 100
        /// data points for each unique version of Instrument Studio
        /// </summary>
        private const string PinMapLoadedUniqueIdentifier = "XU]cY_\\LXcZ^dKS^WS]TK_SYPKOS";

        /// <summary>
        /// The unique event identifier for Default Pin Map Added Event
        /// </summary>
        internal const string DefaultPinMapAddedEventKey = "INSTRUMENTSTUDIO_DEFAULTPINMAP_ADDED";

        /// <summary>
        /// Data logging unique identifier for Default Pin Map Added Event
        /// </summary>
        private const string DefaultPinMapAddedUniqueIdentifier = "XU]cY_\\LXcZ^dKS^KOUH_[[ZXUWPWKSKOS";

        /// <summary>
        /// Logs a Pin Map Loaded Event CEIP Usage data for each time a pin map is loaded
        /// </summary>
        /// <param name="pinMapEnvoy">The pin map file which was loaded</param>
        public static void LogPinMapLoadedData(Envoy pinMapEnvoy, PinMap pinMap)
        {
            if (pinMap != null)
            {
                // Site numbers in connections are used as indexes into channelsPerSite, sized by
                // this count.
                var numberOfSites = pinMap.GetSites.Count();
                var numberOfPins = pinMap.GetPins.Count();
                var numberOfSystemConnections = 0;
                var channelsPerSite = new int[numberOfSites];
                var numberOfSharedChannels = 0;

                foreach (var connection in pinMap.GetPinConnections)
                {
                    // A connection listing more than one site counts once as shared, however many
                    // sites it lists.
                    if (connection.SiteNumbers.Length > 1)
                    {
                        numberOfSharedChannels++;
                    }

                    foreach (var siteNumber in connection.SiteNumbers)
                    {
                        // A negative site number counts as a system connection; numbers at or
                        // above the site count are ignored. With 2 sites, the numbers {-1, 0, 5}
                        // give 1 system connection, channelsPerSite[0] = 1, and nothing for 5.
                        if (siteNumber < 0)
                        {
                            numberOfSystemConnections++;
                        }
                        else if (siteNumber < numberOfSites)
                        {
                            channelsPerSite[siteNumber]++;
                        }
                    }
                }

                var dataToLog = new Dictionary<PinMapLoadedProperty, object>
                {
                    {PinMapLoadedProperty.NumberOfSites, numberOfSites},
                    {PinMapLoadedProperty.NumberOfPins, numberOfPins},
                    {PinMapLoadedProperty.NumberOfSystemConnections, numberOfSystemConnections},
                    {PinMapLoadedProperty.ChannelsPerSite, channelsPerSite},
                    {PinMapLoadedProperty.NumberOfSharedChannels, numberOfSharedChannels}
                };

                // Paths are logged only as hashes, never as plain text.
                CaptureProjectHash(pinMapEnvoy.Project, dataToLog);
                CapturePinMapHash(pinMapEnvoy, dataToLog);
                CoreEventSource.Log.LogUsage(PinMapLoadedEventKey, dataToLog, PinMapLoadedUniqueIdentifier);
            }
        }

        // Keep in sync with CEIP Usage _DefaultPinMapAddedProperty.cs
        internal enum DefaultPinMapAddedProperty
        {
            /// <summary>
            /// Reason for default pin map being added. 
            /// This value references one of the values present in the enum <see cref="DefaultPinMapAddedReason"/>
            /// </summary>
            AddedReason
        }

        /// <summary>
        /// Log a Default Pin Map Added Usage Event CEIP tag for each time a Pin map is added
        /// </summary>
        /// <param name="pinMapAddedReason">The reason for adding a pin map</param>
        public static void LogDefaultPinMapAdded(DefaultPinMapAddedReason pinMapAddedReason)
        {
            var dataToLog = new Dictionary<DefaultPinMapAddedProperty, object>
            {
                {DefaultPinMapAddedProperty.AddedReason, pinMapAddedReason.ToString()}
            };

            CoreEventSource.Log.LogUsage(DefaultPinMapAddedEventKey, dataToLog, DefaultPinMapAddedUniqueIdentifier);
        }

        private static void CaptureProjectHash(Project project, Dictionary<PinMapLoadedProperty, object> dataToLog)
        {
            dataToLog.Add(PinMapLoadedProperty.ProjectHash, ComputeCEIPLoggingHash(project.StoragePath));
        }

        private static void CapturePinMapHash(Envoy pinMapEnvoy, Dictionary<PinMapLoadedProperty, object> dataToLog)
        {
            dataToLog.Add(PinMapLoadedProperty.PinMapHash, ComputeCEIPLoggingHash(pinMapEnvoy.GetFilePath()));
        }

        /// <summary>
        /// Hashes the UTF-16 little-endian bytes of the string with SHA-1 and returns the 20-byte
        /// digest as a 28-character Base64 string. Callers must pass a non-null path.
        /// </summary>
        internal static string ComputeCEIPLoggingHash(string toHash)
        {
            using (var sha1Provider = HashAlgorithmHelper.CreateSHA1())
            {
                var unicodeEncoding = new UnicodeEncoding();
                var toComputeHash = unicodeEncoding.GetBytes(toHash);
                var hashBuffer = sha1Provider.ComputeHash(toComputeHash);
                return Convert.ToBase64String(hashBuffer);
            }
        }

        public enum DefaultPinMapAddedReason
        {
            PreferencesDialog,
            NewProject,
            CommandLine
        }

        // Keep in sync with CEIP Usage _PinMapLoadedProperty.cs
        internal enum PinMapLoadedProperty
        {
            /// <summary>
            /// Project Id hash (based on project's store path) 
            /// </summary>
            ProjectHash,

            /// <summary>
            /// Pin Map Id hash (based on pin map's file path) 
            /// </summary>
            PinMapHash,

            /// <summary>
            /// Number of sites for every pin map
            /// </summary>
            NumberOfSites,

            /// <summary>
            /// Number of pins for every pin map
            /// </summary>
            NumberOfPins,

            /// <summary>
            /// Number of system connections for every pin map
            /// </summary>
            NumberOfSystemConnections,

            /// <summary>
            /// Number of channels per site array for every pin map
            /// </summary>
            ChannelsPerSite,

            /// <summary>
            /// Number of shared channels for every pin map
            /// </summary>
            NumberOfSharedChannels
        }
    }
}
