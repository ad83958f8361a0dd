// Stands in for the host shell's plug-in preferences (PluginsPreferences): the extra directory searched for
// plug-ins, kept in the preference store.
using System.Collections.Generic;
using NationalInstruments.Core;

namespace NationalInstruments.Shell
{
    public sealed class PluginsPreferences : IAttributeUpdater
    {
        private const string AdditionalPluginsLocationKey = "Additional Plugins Location";

        public PluginsPreferences()
        {
            AdditionalPluginsLocation = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.CommitChanges,
                new HelpSource(this, nameof(AdditionalPluginsLocation)),
                PreferencesHelper.GetPreference(typeof(PluginsPreferences), AdditionalPluginsLocationKey, string.Empty));
        }

        public IStringAttribute AdditionalPluginsLocation { get; }

        public IAttributeObserver AttributeObserver { get; set; }

        public void CommitChanges()
        {
            PreferencesHelper.SetPreference(typeof(PluginsPreferences), AdditionalPluginsLocationKey, AdditionalPluginsLocation.CurrentValue);
        }

        public void ResetToDefaults()
        {
            AdditionalPluginsLocation.CurrentValue = string.Empty;
            AttributeObserver?.OnChangeAttributes(this, new List<IAttribute> { AdditionalPluginsLocation }.AsReadOnly());
        }
    }
}
