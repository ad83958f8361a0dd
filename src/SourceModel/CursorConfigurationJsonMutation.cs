/*
 * Upgrades saved instrument configuration JSON from the older single Cursor object to a Cursor
 * Collection object. MutateNodeForward acts only on the Instrument Configuration property. It
 * reads the old cursor settings and builds the replacement in a local JObject. Only then does it
 * attach the replacement and remove the old node, so a failure partway through leaves the document
 * as it was. ConvertCursorMode turns the stored mode text into a Cursors.Mode, and
 * RecreateCursorNode copies into each of the two cursors only the fields that mode uses.
 */
using System;
using Newtonsoft.Json.Linq;
using NationalInstruments.Composition;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Plugins;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    internal sealed class CursorConfigurationJsonMutation : BaseConfigurationJsonMutation
    {
        // Old keys
        private const string OldCursorKey = "Cursor";
        private const string OldCursorTypeKey = "Cursor Type";
        private const string OldCursorEnabledKey = "Cursor Enabled";
        private const string OldCursorOneKey = "Cursor One";
        private const string OldCursorTwoKey = "Cursor Two";
        /// <summary>
        /// Old key for the cursor's vertical value, which is carried over as Cursor Y Value.
        /// </summary>
        private const string OldCursorVoltageKey = "Cursor Voltage";

        // New keys
        private const string CursorSourceKey = "Cursor Source";
        private const string CursorTimeKey = "Cursor Time";
        private const string CursorCollectionKey = "Cursor Collection";
        private const string CursorModeKey = "Cursor Mode";
        private const string CursorsEnabledKey = "Cursors Enabled";
        private const string CursorOneKey = "Cursor 1";
        private const string CursorTwoKey = "Cursor 2";
        private const string CursorYValueKey = "Cursor Y Value";

        public override MutationAttributes Attributes => MutationAttributes.RequiresJsonSchemaPropertyUpdate;

        /// <summary>
        /// The date that this mutation was added.
        /// </summary>
        public override DateTime DateAdded => new DateTime(2019, 1, 8);

        /// <summary>
        /// The version of the XML to which this mutation applies
        /// </summary>
        public override Version Version => VersionExtensions.Parse("18.5.0f0");

        /// <summary>
        /// The namespace to which this mutation applies.
        /// </summary>
        public override string Namespace => SoftFrontPanelConfigurationHelper.XmlNamespace;


        protected override bool MutateNodeForward(JProperty property)
        {
            switch (property.Name)
            {
                case "Instrument Configuration":
                {
                    try
                    {
                        // First throws InvalidOperationException when there is no Cursor child,
                        // and the catch turns that into a false result.
                        var oldCursorProperty = property.Value.Children<JProperty>().First(x => x.Name == OldCursorKey);

                        var isCursorEnabled = oldCursorProperty.Value[OldCursorEnabledKey];
                        JObject newCursor = new JObject { { CursorsEnabledKey, isCursorEnabled } };

                        // A JSON boolean true prints as "True", so the match ignores case. When
                        // cursors are disabled, only the enabled flag is carried over, and the old
                        // mode and cursor positions are dropped.
                        if (isCursorEnabled.ToString().Equals("true", StringComparison.OrdinalIgnoreCase))
                        {
                            var newCursorMode = ConvertCursorMode(oldCursorProperty.Value[OldCursorTypeKey]);
                            newCursor[CursorModeKey] = newCursorMode.ToString();

                            var oldCursorOne = oldCursorProperty.Value[OldCursorOneKey];
                            // If the old cursor node is missing, RecreateCursorNode throws a
                            // NullReferenceException, which the catch below passes on.
                            newCursor[CursorOneKey] = RecreateCursorNode(oldCursorOne, newCursorMode);

                            var oldCursorTwo = oldCursorProperty.Value[OldCursorTwoKey];
                            newCursor[CursorTwoKey] = RecreateCursorNode(oldCursorTwo, newCursorMode);
                        }
                        // The document is changed only here, after every conversion step has
                        // succeeded.
                        property.Value[CursorCollectionKey] = newCursor;
                        oldCursorProperty.Remove();
                        return true;
                    }
                    catch (Exception exception) when (ExceptionHelper.ShouldExceptionBeCaught(exception))
                    {
                        // An unknown mode from ConvertCursorMode arrives as ArgumentException and
                        // a missing Cursor child as InvalidOperationException. Both leave the
                        // property untouched and report that nothing was mutated, while any other
                        // exception is rethrown.
                        if (exception is ArgumentNullException ||
                            exception is InvalidOperationException ||
                            exception is ArgumentException)
                        {
                            return false;
                        }

                        throw;
                    }
                }
                default:
                    return false;
            }
        }

        private static JObject RecreateCursorNode(JToken oldCursorNode, Cursors.Mode mode)
        {
            // Cursor Source is always copied, and a missing key reads as a null token. Manual
            // takes both later branches, giving Cursor Source, Cursor Time and Cursor Y Value.
            // Voltage gives only Cursor Source and Cursor Y Value, and Time or Track gives Cursor
            // Source and Cursor Time.
            var cursorNode = new JObject { { CursorSourceKey, oldCursorNode[CursorSourceKey] } };
            switch (mode)
            {
                case Cursors.Mode.Time:
                case Cursors.Mode.Track:
                case Cursors.Mode.Manual:
                    {
                        cursorNode[CursorTimeKey] = oldCursorNode[CursorTimeKey];
                        break;
                    }

            }
            switch (mode)
            {
                case Cursors.Mode.Voltage:
                case Cursors.Mode.Manual:
                    {
                        cursorNode[CursorYValueKey] = oldCursorNode[OldCursorVoltageKey];
                        break;
                    }
            }
            return cursorNode;
        }

        private static Cursors.Mode ConvertCursorMode(JToken jtoken)
        {
            // Matching is exact and case-sensitive, so "time" is rejected with ArgumentException.
            // A missing Cursor Type key yields a null token, which throws NullReferenceException
            // here instead.
            var mode = jtoken.ToString();
            switch (mode)
            {
                case "Time":
                    return Cursors.Mode.Time;
                case "Track":
                    return Cursors.Mode.Track;
                case "Voltage":
                    return Cursors.Mode.Voltage;
                case "Manual":
                    return Cursors.Mode.Manual;
                default:
                    throw new ArgumentException($"Cursor Mode \"{mode}\" not recognized.");
            }
        }
    }
}
