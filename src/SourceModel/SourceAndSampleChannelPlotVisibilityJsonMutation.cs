/*
 * Upgrades saved soft front panel configuration JSON by moving each channel's "Voltage Plot
 * Visible" and "Current Plot Visible" flags into new "Waveform Acquisition Configuration" and "SMU
 * Measurement Readback Strategy" objects. The base mutation class hands MutateNodeForward one JSON
 * property at a time. Only an "Instrument Configuration" property that has a "Channels" child is
 * handled, and each channel under it is visited in turn. The result is true when at least one
 * channel was rewritten.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary> Moves channel plot visibility settings into waveform acquisition and SMU readback settings. </summary>
    internal sealed class SourceAndSampleChannelPlotVisibilityJsonMutation : BaseConfigurationJsonMutation
    {
        public override MutationAttributes Attributes =>
            MutationAttributes.PromoteForward;

        public override DateTime DateAdded =>
            _date;

        public override Version Version =>
            _preBreakVersion;

        /// <summary>
        /// Matches the soft front panel namespace that TaskDefinition uses for its Task XML
        /// element.
        /// </summary>
        public override string Namespace =>
            "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel";

        protected override bool MutateNodeForward(JProperty property)
        {
            if (property.Name != "Instrument Configuration") return false;
            const string sfpChannelsElementName = "Channels";
            if (!property.Value.Children<JProperty>().Any(x => x.Name == sfpChannelsElementName)) return false;
            // First cannot throw here, because the check above already returns false when no
            // "Channels" property exists.
            var channels = property.Value.Children<JProperty>().First(x => x.Name == sfpChannelsElementName).Value;
            bool needsMutation = false;
            foreach (var channel in channels.Children())
            {
                var hasChanged = false;
                var children = channel.Children<JProperty>();
                var voltageVisible = children.FirstOrDefault(x => x.Name == "Voltage Plot Visible");
                var amperageVisible = children.FirstOrDefault(x => x.Name == "Current Plot Visible");
                // A channel is changed only when both flags exist. If just one is present, neither
                // new section is created and that flag stays where it is.
                if (voltageVisible != null && amperageVisible != null)
                {
                    // The children sequence is evaluated again for each query, so this check and
                    // the readback check below both see the channel's current properties. A
                    // section that already exists is never overwritten.
                    if (!children.Any(x => x.Name == "Waveform Acquisition Configuration"))
                    {
                        // WaveformAcquisitionConfiguration not set so create it with Plot Visible settings
                        var waveformAcquisition = new JObject
                        {
                            { "Waveform Voltage Plot Visible", voltageVisible.Value },
                            { "Waveform Amperage Plot Visible", amperageVisible.Value }
                        };
                        channel["Waveform Acquisition Configuration"] = waveformAcquisition;
                        hasChanged = true;
                    }
                    if (!children.Any(x => x.Name == "SMU Measurement Readback Strategy"))
                    {
                        // SMU Measurement Readback Strategy not set so create it with Plot Visible settings
                        var smuReadback = new JObject
                        {
                            { "SMU Voltage",
                                new JObject
                                {
                                    {"Measurement Enabled", true},
                                    {"Is Plot Visible", voltageVisible.Value }
                                }
                            },
                            { "SMU Amperage",
                                new JObject
                                {
                                    {"Measurement Enabled", true },
                                    {"Is Plot Visible", amperageVisible.Value }
                                }
                            }
                        };
                        channel["SMU Measurement Readback Strategy"] = smuReadback;
                        hasChanged = true;
                    }
                }
                // The old flags are removed only when a section was added. A channel that already
                // has both new sections keeps its old flags and does not count as changed.
                // Example: Voltage Plot Visible true and Current Plot Visible false, with neither
                // section present, gives Waveform Voltage Plot Visible true, SMU Amperage Is Plot
                // Visible false, and both old flags removed.
                if (hasChanged)
                {
                    // Remove Old Settings and set flag so we return True and re-write
                    voltageVisible.Remove();
                    amperageVisible.Remove();
                    needsMutation = true;
                }
            }

            return needsMutation;
        }

        private static readonly DateTime _date = new DateTime(2021, 8, 9);
        private static readonly Version _preBreakVersion = VersionExtensions.Parse("19.0.0d0");
    }
}
