using System.Collections.Generic;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Adds "Pin Site Aware..." preferences
    /// </summary>
    public sealed class PinSiteAwarePreferences : IAttributeUpdater
    {
        /// <summary>
        /// The key strings name stored preferences, so renaming one loses values saved under the
        /// old name.
        /// </summary>
        private const string EnablePinSiteAwareViewKey = "Enable Pin Site Aware View";
        private const bool EnablePinSiteAwareViewDefault = false;
        private const string FullFilePathKey = "Full File Path";

        /// <summary>
        /// Construct a PinSiteAwarePreferences
        /// </summary>
        public PinSiteAwarePreferences()
        {
            // Each attribute starts from the stored preference, so an edited but uncommitted value
            // is dropped when a new instance is built.
            FullFilePath = CreateFullFilePathAttribute();
            EnablePinSiteAwareView = CreateEnablePinSiteAwareViewAttribute();
        }

        /// <summary>
        /// Indicates whether Pin Site Aware view is turned on or off based on the preference
        /// </summary>
        public static bool IsPinSiteAwareViewEnabled => PreferencesHelper.GetPreference(typeof(PinSiteAwarePreferences), EnablePinSiteAwareViewKey, EnablePinSiteAwareViewDefault);
        /// <summary>
        /// Gets the full file path from the preference
        /// </summary>
        public static string DefaultPinMapFilePath => PreferencesHelper.GetPreference(typeof(PinSiteAwarePreferences), FullFilePathKey, string.Empty);

        /// <summary>
        /// Gets the Pin Site Aware preferences string attribute:Full File Path
        /// </summary>
        public IStringAttribute FullFilePath { get; }

        /// <summary>
        /// Gets the Pin Site Aware preferences boolean attribute:EnablePinSiteAwareView
        /// </summary>
        public IBooleanAttribute EnablePinSiteAwareView { get; }

        #region Implementation of IAttributeUpdater
        /// <summary>
        /// Gets or sets the observer that is notified when attribute values change.
        /// </summary>
        public IAttributeObserver AttributeObserver { get; set; }

        /// <summary>
        /// Commits the changes.
        /// </summary>
        /// <remarks>Called when the user hits "OK" or "Apply", this method should indicate to the
        /// attribute holder that the values for the attributes have been changed permanently (i.e.,
        /// they might be duplicated and stored in memory, written to disc, and so on).</remarks>
        public void CommitChanges()
        {
            // Only committing writes the preferences; the static IsPinSiteAwareViewEnabled and
            // DefaultPinMapFilePath keep the old values until then.
            PreferencesHelper.SetPreference(typeof(PinSiteAwarePreferences), FullFilePathKey, FullFilePath.CurrentValue);
            PreferencesHelper.SetPreference(typeof(PinSiteAwarePreferences), EnablePinSiteAwareViewKey, EnablePinSiteAwareView.CurrentValue);
        }

        /// <summary>
        /// Resets the object to factory defaults.
        /// </summary>
        public void ResetToDefaults()
        {
            // The reset uses the same defaults the getters fall back to, empty path and view off,
            // and is not stored until CommitChanges runs.
            FullFilePath.CurrentValue = string.Empty;
            EnablePinSiteAwareView.CurrentValue = EnablePinSiteAwareViewDefault;

            var resetOptionsList = new List<IAttribute>
            {
                FullFilePath,
                EnablePinSiteAwareView
            };
            // The observer is optional; when present it hears of both attributes at once so a
            // settings page can refresh them together.
            AttributeObserver?.OnChangeAttributes(this, resetOptionsList.AsReadOnly());
        }
        #endregion

        #region private methods
        private IStringAttribute CreateFullFilePathAttribute()
        {
            // Read-write and updated on commit, so edits stay in the attribute until the user
            // applies them.
            return AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.CommitChanges, new HelpSource(this, nameof(FullFilePath)),
                PreferencesHelper.GetPreference(typeof(PinSiteAwarePreferences), FullFilePathKey, string.Empty));
        }

        private IBooleanAttribute CreateEnablePinSiteAwareViewAttribute()
        {
            return AttributeFactory.CreateBooleanAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.CommitChanges, new HelpSource(this, nameof(EnablePinSiteAwareView)),
                PreferencesHelper.GetPreference(typeof(PinSiteAwarePreferences), EnablePinSiteAwareViewKey, EnablePinSiteAwareViewDefault));
        }

        #endregion
    }
}
