using Newtonsoft.Json.Linq;
using NationalInstruments.Core;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// The json parser utility class for parsing EditTime/RunTime configurations.
    /// Now the UI component still supports the model that they set the "ContainerConfiguration". Both "ContainerConfiguration" and 
    /// "TaskPanelConfiguration" configurations dictionary will be passed down to panelInitializeInfo. The top level standard is
    /// defined by the UI component that it is not necessary to be "EditTimeConfiguration" or "RunTimeConfiguration". Here we
    /// check them all here.
    /// </summary>
    public static class PluginCommandLineParser
    {
        /// <summary>
        /// Top-level JSON property names read by ParseEditTimeConfiguration and
        /// ParseRunTimeConfiguration.
        /// </summary>
        public const string EditTimeConfigurationJsonKey = "EditTimeConfiguration";
        public const string RunTimeConfigurationJsonKey = "RunTimeConfiguration";

        /// <summary>
        /// Parses EditTime Configuration from the expected root json schema to get the Edit Time
        /// configuration as a json string. If the schema is not as expected, returns empty string.
        /// </summary>
        /// <param name="json">Expected root json schema. e.g.
        /// {
        ///   "EditTimeConfiguration": {
        ///      "Pin Map Name" : "foo.pinmap.xml",
        ///      "UnreservedPinConnectionRoute" : "Local"
        ///   },
        ///   "RunTimeConfiguration": {
        ///      "Source Type": "TxSource",
        ///      "Capture Type": "RxSource"
        ///   }
        /// }
        /// </param>
        public static string ParseEditTimeConfiguration(string json)
        {
            return ParseTopLevelJsonObject(json, EditTimeConfigurationJsonKey);
        }

        /// <summary>
        /// Parses RunTime Configuration from the expected root json schema to get the RunTime
        /// configuration as a json string. If the schema is not as expected, returns empty string.
        /// </summary>
        /// <param name="json">Expected root json schema. e.g.
        /// {
        ///   "EditTimeConfiguration": {
        ///      "Pin Map Name" : "foo.pinmap.xml",
        ///      "UnreservedPinConnectionRoute" : "Local"
        ///   },
        ///   "RunTimeConfiguration": {
        ///      "Source Type": "TxSource",
        ///      "Capture Type": "RxSource"
        ///   }
        /// }
        /// </param>
        public static string ParseRunTimeConfiguration(string json)
        {
            return ParseTopLevelJsonObject(json, RunTimeConfigurationJsonKey);
        }

        /// <summary>
        /// Gets the top-level property names of a json object.
        /// </summary>
        /// <param name="json">Json object to parse.</param>
        /// <returns>Top level property names or empty enumerable if json is empty/malformed json.</returns>
        public static IEnumerable<string> GetTopLevelKeys(string json)
        {
            if(string.IsNullOrEmpty(json)) return Enumerable.Empty<string>();

            try
            {
                var jsonObject = JObject.Parse(json);

                // The query is lazy but runs over an already parsed object, so enumeration cannot
                // hit a parse error.
                return jsonObject.Select<KeyValuePair<string, JToken>, string>(kvp => kvp.Key);
            }
            catch (System.Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Parses the json string to find the first object by matching the topLevelKey. The input json
        /// string should have a format as object containing at least one property by matching the key
        /// you are looking for.
        /// For example: json = {"key" : {"nestedKey" : "foo"}} can be parsed with topLevelKey "key".
        /// returns `{"nestedKey" : "foo"}`
        /// </summary>
        /// <param name="json">Json object to parse.</param>
        /// <param name="topLevelKey">Property name of the object for which to return the value.</param>
        /// <returns>Returns the value of the nested json object of the first property name matching the topLevelKey.</returns>
        public static string ParseTopLevelJsonObject(string json, string topLevelKey)
        {
            if(string.IsNullOrEmpty(json)) return string.Empty;

            try
            {
                // JObject.Parse throws when the root is not an object, for example an array, so
                // such input falls into the catch and returns empty.
                var jsonObject = JObject.Parse(json);

                // The key match is case-sensitive; a missing key gives an empty string, the same
                // result as malformed input.
                if(jsonObject.TryGetValue(topLevelKey, out var token))
                {
                    // Returns a string value without its quotes and an object as its indented
                    // JSON text.
                    return token.ToString();
                }
            }
            catch (System.Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                return string.Empty;
            }
            
            return string.Empty;
        }
    }
}
