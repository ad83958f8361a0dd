/*
 * Upgrades JSON configuration properties whose enum values were stored as plain strings into an
 * object that holds the current value and its supported choices. The constructor fixes which
 * property names to convert, along with the version, date and namespace reported to the mutation
 * framework. MutateNodeForward then rewrites each matching property in place.
 */
using System;
using Newtonsoft.Json.Linq;
using NationalInstruments.DynamicProperties;

using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    internal sealed class EnumCoercibleAttributeJsonMutation : BaseConfigurationJsonMutation
    {
        private readonly DateTime _date;
        private readonly Version _preBreakVersion = new Version();
        private readonly Version _postBreakVersion = new Version();
        private readonly List<string> _coercibleEnumsNeedingUpdate = new List<string>();
        private readonly string _parsableNamespaceName = string.Empty;

        public EnumCoercibleAttributeJsonMutation(List<string> coercibleEnumsNeedingUpdate, Version preBreakVersion, Version postBreakVersion, DateTime date, string parsableNamespaceName)
        {
            _coercibleEnumsNeedingUpdate = coercibleEnumsNeedingUpdate;
            _preBreakVersion = preBreakVersion;
            _postBreakVersion = postBreakVersion;
            _date = date;
            _parsableNamespaceName = parsableNamespaceName;
        }

        public override MutationAttributes Attributes => MutationAttributes.RequiresJsonSchemaPropertyUpdate;

        public override Version Version
        {
            get { return _preBreakVersion; }
        }

        public override DateTime DateAdded
        {
            get { return _date; }
        }

        public override string Namespace
        {
            get { return _parsableNamespaceName; }
        }

        protected override bool MutateNodeForward(JProperty property)
        {
            // Names must match exactly and with case. Any other property is left alone and
            // reported as unchanged.
            if (!_coercibleEnumsNeedingUpdate.Contains(property.Name))
            {
                return false;
            }

            // The property value must now contain a nested JSON structure defining the current value
            // and the supported values.
            var actualValue = new JObject();
            var originalCurrentValue = property.Value.ToObject<string>();
            actualValue["CurrentValue"] = originalCurrentValue;

            var enumValues = new JObject();
            // Only the current value is known, so it becomes the single supported choice, mapped
            // to itself. For example, "Auto" becomes {"CurrentValue": "Auto",
            // "SupportedEnumValueInformationPairs": {"Auto": "Auto"}}.
            enumValues[originalCurrentValue] = originalCurrentValue;

            actualValue["SupportedEnumValueInformationPairs"] = enumValues;
            property.Value = actualValue;

            return true;
        }
    }
}
