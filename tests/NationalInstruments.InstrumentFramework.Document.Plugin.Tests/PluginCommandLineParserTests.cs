using System.Linq;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    public class PluginCommandLineParserTests
    {
        private const string Root = @"{
  ""EditTimeConfiguration"": { ""Pin Map Name"": ""foo.pinmap.xml"" },
  ""RunTimeConfiguration"": { ""Source Type"": ""TxSource"" }
}";

        [Fact]
        public void BothConfigurationsAndTheKeysComeFromOneRoot()
        {
            Assert.Equal("foo.pinmap.xml", (string)JObject.Parse(PluginCommandLineParser.ParseEditTimeConfiguration(Root))["Pin Map Name"]);
            Assert.Equal("TxSource", (string)JObject.Parse(PluginCommandLineParser.ParseRunTimeConfiguration(Root))["Source Type"]);
            Assert.Equal(new[] { "EditTimeConfiguration", "RunTimeConfiguration" }, PluginCommandLineParser.GetTopLevelKeys(Root).ToArray());
        }

        [Theory]
        [InlineData("{ \"EditTimeConfiguration\": ")]
        [InlineData("[ { \"EditTimeConfiguration\": {} } ]")]
        [InlineData("{ \"editTimeConfiguration\": {} }")]
        public void MalformedInputAnArrayRootAndAMissingKeyGiveEmpty(string json)
        {
            Assert.Equal(string.Empty, PluginCommandLineParser.ParseEditTimeConfiguration(json));
        }

        [Fact]
        public void MalformedInputHasNoKeys()
        {
            Assert.Empty(PluginCommandLineParser.GetTopLevelKeys("{ not json"));
        }
    }
}
