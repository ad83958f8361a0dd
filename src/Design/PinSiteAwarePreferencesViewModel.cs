using System.Collections.Generic;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// The view model of the pin/site-aware preferences page, over <see cref="PinSiteAwarePreferences"/>.
    /// </summary>
    public sealed class PinSiteAwarePreferencesViewModel : BaseViewModel, IAttributeObserver
    {
        private readonly IList<IViewModelAttributeActionList> _attributeActionLists = new List<IViewModelAttributeActionList>();
        private readonly PinSiteAwarePreferences _pinSiteAwarePreferences;

        public PinSiteAwarePreferencesViewModel(PinSiteAwarePreferences pinSiteAwarePreferences, ICompositionHost host)
        {
            _pinSiteAwarePreferences = pinSiteAwarePreferences;
            _pinSiteAwarePreferences.AttributeObserver = this;

            var changeStrategy = new AttributeImmediateUpdateStrategy(this);
            FullFilePath = pinSiteAwarePreferences.FullFilePath.CreateStringViewModelAttribute(changeStrategy);
            EnablePinSiteAwareView = pinSiteAwarePreferences.EnablePinSiteAwareView.CreateBooleanViewModelAttribute(changeStrategy);
            _attributeActionLists.AddRange(FullFilePath.CreateViewModelAttributeActionLists());
            _attributeActionLists.AddRange(EnablePinSiteAwareView.CreateViewModelAttributeActionLists());
        }

        /// <summary>
        /// Gets a view model that wraps the values of <see cref="PinSiteAwarePreferences.FullFilePath"/>
        /// </summary>
        public IStringViewModelAttribute FullFilePath { get; }

        /// <summary>
        /// Gets a view model that wraps the values of <see cref="PinSiteAwarePreferences.EnablePinSiteAwareView"/>
        /// </summary>
        public IBooleanViewModelAttribute EnablePinSiteAwareView { get; }

        /// <summary>
        /// Stores the preferences: ApplyComplete when a stored value changed, else NoChanges.
        /// </summary>
        public UserPreferencesChangeResults CommitChanges()
        {
            var changed = _pinSiteAwarePreferences.FullFilePath.CurrentValue != PinSiteAwarePreferences.DefaultPinMapFilePath
                || _pinSiteAwarePreferences.EnablePinSiteAwareView.CurrentValue != PinSiteAwarePreferences.IsPinSiteAwareViewEnabled;
            _pinSiteAwarePreferences.CommitChanges();
            return changed ? UserPreferencesChangeResults.ApplyComplete : UserPreferencesChangeResults.NoChanges;
        }

        /// <summary>
        /// Resets the values shown to their defaults: ApplyComplete when one changed, else NoChanges.
        /// </summary>
        public UserPreferencesChangeResults ResetToDefaults()
        {
            var before = (_pinSiteAwarePreferences.FullFilePath.CurrentValue, _pinSiteAwarePreferences.EnablePinSiteAwareView.CurrentValue);
            _pinSiteAwarePreferences.ResetToDefaults();
            return before != (_pinSiteAwarePreferences.FullFilePath.CurrentValue, _pinSiteAwarePreferences.EnablePinSiteAwareView.CurrentValue)
                ? UserPreferencesChangeResults.ApplyComplete
                : UserPreferencesChangeResults.NoChanges;
        }

        public void OnChangeAttributes(IAttributeUpdater sender, IReadOnlyCollection<IAttribute> changedAttributes)
        {
            foreach (IViewModelAttributeActionList attributeActionList in _attributeActionLists)
            {
                attributeActionList.NotifyChangedAttributeObservers(changedAttributes);
            }
        }
    }
}
