using System.Collections.Generic;
using System.Windows.Input;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// The view model of the hosted applications (plug-ins) preferences page, over <see cref="PluginsPreferences"/>.
    /// </summary>
    public sealed class HostedApplicationsPreferencesViewModel : BaseViewModel, IAttributeObserver
    {
        private readonly IList<IViewModelAttributeActionList> _attributeActionLists = new List<IViewModelAttributeActionList>();
        private readonly PluginsPreferences _pluginsPreferences;
        private string _committedAdditionalPluginsLocation;

        public HostedApplicationsPreferencesViewModel(PluginsPreferences pluginsPreferences)
        {
            _pluginsPreferences = pluginsPreferences;
            _pluginsPreferences.AttributeObserver = this;
            _committedAdditionalPluginsLocation = pluginsPreferences.AdditionalPluginsLocation.CurrentValue;

            AdditionalPluginsLocation = pluginsPreferences.AdditionalPluginsLocation.CreateStringViewModelAttribute(new AttributeImmediateUpdateStrategy(this));
            ChangeAdditionalPluginsLocationCommand = new RelayCommand(o => AdditionalPluginsLocation.CurrentValue =
                DialogUtilities.BrowseForDirectory(Strings.AdditionalPluginsSearchPrompt, AdditionalPluginsLocation.CurrentValue));
            _attributeActionLists.AddRange(AdditionalPluginsLocation.CreateViewModelAttributeActionLists());
        }

        /// <summary>
        /// Gets a view model that wraps the values of <see cref="PluginsPreferences.AdditionalPluginsLocation"/>
        /// </summary>
        public IStringViewModelAttribute AdditionalPluginsLocation { get; }

        /// <summary>
        /// Gets the command to browse for the additional plug-ins directory.
        /// </summary>
        public ICommand ChangeAdditionalPluginsLocationCommand { get; }

        /// <summary>
        /// Stores the preferences; true when that changed the stored location.
        /// </summary>
        public bool CommitChanges()
        {
            _pluginsPreferences.CommitChanges();
            var changed = _committedAdditionalPluginsLocation != _pluginsPreferences.AdditionalPluginsLocation.CurrentValue;
            _committedAdditionalPluginsLocation = _pluginsPreferences.AdditionalPluginsLocation.CurrentValue;
            return changed;
        }

        /// <summary>
        /// Resets the preferences to their defaults; true when that changed the location shown.
        /// </summary>
        public bool ResetToDefaults()
        {
            var before = _pluginsPreferences.AdditionalPluginsLocation.CurrentValue;
            _pluginsPreferences.ResetToDefaults();
            return before != _pluginsPreferences.AdditionalPluginsLocation.CurrentValue;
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
