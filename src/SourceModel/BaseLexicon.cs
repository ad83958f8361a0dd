using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Base of the lexicons that read and write the JSON stored on a unified task.
    /// </summary>
    public abstract class BaseLexicon
    {
        /// <summary>
        /// Parses a stored JSON object; an empty string gives an empty object.
        /// </summary>
        public static JObject ParseJson(string json)
        {
            return string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);
        }
    }
}
