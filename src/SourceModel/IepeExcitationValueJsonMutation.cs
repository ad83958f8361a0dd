using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Mutation;
using NationalInstruments.InstrumentFramework.Document.SourceModel;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Mutation to convert the IEPE Excitation Current JSON representation from ver 18.5 to ver 19.0 
    /// [Adding meta data for Valid Values]
    /// </summary>
    internal class IepeExcitationValueJsonMutation : BaseConfigurationJsonMutation
	{
        private static readonly DateTime Date = new DateTime(2019, 1, 18);
        private static readonly Version PreBreakVersion = VersionExtensions.Parse(@"1.0.0d3");

		public override MutationAttributes Attributes => MutationAttributes.MutateForward;

		public override DateTime DateAdded => Date;

		public override Version Version => PreBreakVersion;

		public override string Namespace => InstrumentFramework.Document.SourceModel.Constants.Namespace;

        //For the mutation of settings push command values
        private const string RootNodeKey = @"IEPE Excitation Current";

		/// <summary>
		/// Rewrites the bare numeric value into an object that also lists the value as its only
		/// supported choice.
		/// </summary>
		protected override bool MutateNodeForward(JProperty property)
		{	
            // Only the property with this exact, case-sensitive name is converted; all others are
            // reported as unchanged.
            if (!property.Name.Equals(RootNodeKey))
			{
                return false;
			}

            // Throws if the stored value cannot be read as a number.
            double excitationCurrentValue = property.Value.ToObject<double>();

            JObject excitationCurrentValueObject = new JObject();
            excitationCurrentValueObject["CurrentValue"] = excitationCurrentValue;

            JObject supportedEnumValueInformationPairs = new JObject();
            // The key is the number's invariant-culture string, so 0.004 becomes "0.004" mapped to
            // 0.004 on every machine.
            supportedEnumValueInformationPairs[excitationCurrentValue.ToString(CultureInfo.InvariantCulture)] = excitationCurrentValue;

	        excitationCurrentValueObject["SupportedEnumValueInformationPairs"] = supportedEnumValueInformationPairs;
            property.Value = excitationCurrentValueObject;

            return true;
        }
	}
}
