using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.TestStandIntegration;
using NationalInstruments.Shell;
using Xunit;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    [Collection("Preference store")]
    public class PreferencesTests
    {
        private static CompositionHost HostWith<T>(T export, params System.Type[] parts)
        {
            var host = new CompositionHost(new TypeCatalog(parts));
            host.Container.ComposeExportedValue(export);
            return host;
        }

        [Fact]
        public void TheHostListsTheProvidersByWeightAndGivesThemItself()
        {
            var host = HostWith<IApplicationFeatureSet>(new ApplicationFeatureSet("projects"),
                typeof(RemoteConnectionsPreferencesProvider), typeof(DataCapturePreferencesProvider));
            var providers = host.Container.GetExports<UserPreferencesProvider, IDictionary<string, object>>()
                .OrderBy(p => (double)p.Metadata["Weight"]).Select(p => p.Value).ToList();
            Assert.Equal(new[] { Strings.CaptureData, Strings.RemoteConnections }, providers.Select(p => p.PreferencesPageName));
            Assert.All(providers, p => Assert.Same(host, p.Host));
        }

        [Fact]
        public void DataCapturePreferencesCommitReadBackAndResetToDefaults()
        {
            var host = HostWith<IApplicationFeatureSet>(new ApplicationFeatureSet("projects"));
            var viewModel = new DataCapturePreferencesViewModel(new DataCapturePreferences(host));
            var changed = new List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            viewModel.DefaultDirectory.CurrentValue = Path.GetTempPath();
            viewModel.DataFormat.CurrentValue = DataCaptureFormat.Csv;
            viewModel.FilePrefix.CurrentValue = "run_<document>";
            viewModel.OpenLocationAfterCapture.CurrentValue = true;
            Assert.Equal("run_" + Strings.SampleDocument, viewModel.ExampleFilePrefix);
            Assert.Contains(nameof(viewModel.ExampleFilePrefix), changed);

            viewModel.CommitChanges();
            var readBack = new DataCapturePreferences(host);
            Assert.Equal((Path.GetTempPath(), DataCaptureFormat.Csv, DataCaptureFormat.Png, "run_<document>", true),
                (readBack.DefaultDirectory.CurrentValue, readBack.DataFormat.CurrentValue, readBack.ImageFormat.CurrentValue,
                    readBack.FilePrefix.CurrentValue, readBack.OpenLocationAfterCapture.CurrentValue));

            viewModel.ResetToDefaults();
            Assert.Equal(DataCaptureFormat.Tdms, viewModel.DataFormat.CurrentValue);
            Assert.Equal(DataCaptureFormat.Csv, new DataCapturePreferences(host).DataFormat.CurrentValue);
            viewModel.CommitChanges();
            var reset = new DataCapturePreferences(host);
            Assert.Equal(("projects", DataCaptureFormat.Tdms, DataCaptureFormat.Png, Strings.DataCaptureFilePrefixDefault, false),
                (reset.DefaultDirectory.CurrentValue, reset.DataFormat.CurrentValue, reset.ImageFormat.CurrentValue,
                    reset.FilePrefix.CurrentValue, reset.OpenLocationAfterCapture.CurrentValue));
        }

        [Fact]
        public void ADirectoryThatDoesNotExistDoesNotReachThePreferences()
        {
            var preferences = new DataCapturePreferences(HostWith<IApplicationFeatureSet>(new ApplicationFeatureSet("projects")));
            var before = preferences.DefaultDirectory.CurrentValue;
            new DataCapturePreferencesViewModel(preferences).DefaultDirectory.CurrentValue = Path.Combine(Path.GetTempPath(), "no such directory");
            Assert.Equal(before, preferences.DefaultDirectory.CurrentValue);
        }

        [Theory]
        [InlineData(DataCaptureFormat.Csv, ".csv")]
        [InlineData(DataCaptureFormat.Png, ".png")]
        [InlineData(DataCaptureFormat.Tdms, ".tdms")]
        public void EachFileFormatHasItsExtension(DataCaptureFormat format, string extension)
        {
            Assert.Equal(extension, DataCapturePreferences.FileExtensionForDataCaptureFormat[format]);
        }

        [Fact]
        public void NoneHasNoExtension()
        {
            Assert.Throws<KeyNotFoundException>(() => DataCapturePreferences.FileExtensionForDataCaptureFormat[DataCaptureFormat.None]);
        }

        [Fact]
        public void PinSiteAwareValuesReachTheStaticReadersOnCommitAndTheResultsTellOfChanges()
        {
            var viewModel = new PinSiteAwarePreferencesViewModel(new PinSiteAwarePreferences(), null);
            viewModel.ResetToDefaults();
            viewModel.CommitChanges();
            viewModel.FullFilePath.CurrentValue = "site.pinmap";
            viewModel.EnablePinSiteAwareView.CurrentValue = true;
            Assert.False(PinSiteAwarePreferences.IsPinSiteAwareViewEnabled);

            Assert.Equal(UserPreferencesChangeResults.ApplyComplete, viewModel.CommitChanges());
            Assert.Equal((true, "site.pinmap"), (PinSiteAwarePreferences.IsPinSiteAwareViewEnabled, PinSiteAwarePreferences.DefaultPinMapFilePath));
            Assert.Equal(UserPreferencesChangeResults.NoChanges, viewModel.CommitChanges());

            Assert.Equal(UserPreferencesChangeResults.ApplyComplete, viewModel.ResetToDefaults());
            Assert.Equal((false, string.Empty), (viewModel.EnablePinSiteAwareView.CurrentValue, viewModel.FullFilePath.CurrentValue));
            Assert.Equal(UserPreferencesChangeResults.NoChanges, viewModel.ResetToDefaults());
            Assert.True(PinSiteAwarePreferences.IsPinSiteAwareViewEnabled);
        }

        [Fact]
        public void HostedApplicationsCommitAndResetTellWhetherTheLocationChanged()
        {
            var viewModel = new HostedApplicationsPreferencesViewModel(new PluginsPreferences());
            viewModel.AdditionalPluginsLocation.CurrentValue = "plugins";
            Assert.True(viewModel.CommitChanges());
            Assert.False(viewModel.CommitChanges());
            Assert.Equal("plugins", new PluginsPreferences().AdditionalPluginsLocation.CurrentValue);

            Assert.True(viewModel.ResetToDefaults());
            Assert.Equal(string.Empty, viewModel.AdditionalPluginsLocation.CurrentValue);
            Assert.False(viewModel.ResetToDefaults());
            Assert.True(viewModel.CommitChanges());
        }

        [Fact]
        public void ExportTestStandNameIsStoredOnCommitAndResetRefreshesTheExample()
        {
            var viewModel = new ExportTestStandConfigurationPreferencesViewModel(new ExportTestStandConfigurationPreferences());
            Assert.Equal(Strings.NotInstalled, viewModel.ActiveTestStandVersion);
            viewModel.DefaultConfigurationName.CurrentValue = "<document>";
            Assert.Equal(Strings.SampleDocument, viewModel.ExampleFilePrefix);
            viewModel.CommitChanges();
            Assert.Equal("<document>", new ExportTestStandConfigurationPreferences().DefaultConfigurationName.CurrentValue);

            var changed = new List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            viewModel.ResetDefaults();
            Assert.Contains(nameof(viewModel.ExampleFilePrefix), changed);
            Assert.NotEqual("<document>", viewModel.DefaultConfigurationName.CurrentValue);
        }

        [Fact]
        public void DeletedRemoteConnectionsLeaveTheServerManagerOnCommit()
        {
            var servers = new[] { new GrpcDeviceServerIdentifier("bench1", 31763), new GrpcDeviceServerIdentifier("bench2", 31763) };
            var manager = new GrpcDeviceServerManager(servers);
            var viewModel = new RemoteConnectionsPreferencesViewModel(HostWith<IGrpcDeviceServerManager>(manager));
            viewModel.DeleteConnectionCommand.Execute(servers[0]);
            Assert.Equal(2, manager.GetAllServers().Count());

            Assert.Equal(UserPreferencesChangeResults.ApplyComplete, viewModel.CommitChanges());
            Assert.Equal(new[] { servers[1] }, manager.GetAllServers());
            Assert.Equal(UserPreferencesChangeResults.NoChanges, viewModel.CommitChanges());
        }
    }
}
