// Stands in for the host framework's TestStand integration preferences (ExportTestStandConfigurationPreferences):
// the default configuration name and whether to launch TestStand after an export, kept in the preference store,
// the name format of an export given no name, and the version of TestStand the host found installed (none unless set).
using System.Collections.Generic;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.TestStandIntegration
{
    public sealed class ExportTestStandConfigurationPreferences : IAttributeUpdater
    {
        private const string DefaultConfigurationNameKey = "Default Configuration Name";
        private const string LaunchTestStandAfterExportKey = "Launch TestStand After Export";
        private const string DefaultConfigurationNameDefault = "Configuration";

        /// <summary>The name an export gets when none is given, before its keywords are expanded.</summary>
        public const string DefaultConfigurationNameFormat = "<document> <date> <time>";

        public ExportTestStandConfigurationPreferences()
        {
            DefaultConfigurationName = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.CommitChanges,
                new HelpSource(this, nameof(DefaultConfigurationName)),
                PreferencesHelper.GetPreference(typeof(ExportTestStandConfigurationPreferences), DefaultConfigurationNameKey, DefaultConfigurationNameDefault));
            LaunchTestStandAfterExport = AttributeFactory.CreateBooleanAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.CommitChanges,
                new HelpSource(this, nameof(LaunchTestStandAfterExport)),
                PreferencesHelper.GetPreference(typeof(ExportTestStandConfigurationPreferences), LaunchTestStandAfterExportKey, false));
        }

        public IStringAttribute DefaultConfigurationName { get; }

        public IBooleanAttribute LaunchTestStandAfterExport { get; }

        public string ActiveTestStandVersion { get; set; }

        public bool IsTestStandInstalled => ActiveTestStandVersion != null;

        public IAttributeObserver AttributeObserver { get; set; }

        public void CommitChanges()
        {
            PreferencesHelper.SetPreference(typeof(ExportTestStandConfigurationPreferences), DefaultConfigurationNameKey, DefaultConfigurationName.CurrentValue);
            PreferencesHelper.SetPreference(typeof(ExportTestStandConfigurationPreferences), LaunchTestStandAfterExportKey, LaunchTestStandAfterExport.CurrentValue);
        }

        public void ResetToDefaults()
        {
            DefaultConfigurationName.CurrentValue = DefaultConfigurationNameDefault;
            LaunchTestStandAfterExport.CurrentValue = false;
            AttributeObserver?.OnChangeAttributes(this, new List<IAttribute> { DefaultConfigurationName, LaunchTestStandAfterExport }.AsReadOnly());
        }
    }
}
