using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.InstrumentFramework.TestStandIntegration;
using NationalInstruments.Shell;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// View model for TestStand preferences for the application.
    /// </summary>
    public sealed class ExportTestStandConfigurationPreferencesViewModel : BaseViewModel, IAttributeObserver
    {
        #region fields
        private readonly IList<IViewModelAttributeActionList> _attributeActionLists;
        private readonly ExportTestStandConfigurationPreferences _exportTestStandConfigurationPreferences;
        #endregion

        #region constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExportTestStandConfigurationPreferencesViewModel(ExportTestStandConfigurationPreferences exportTestStandConfigurationPreferences)
        {
            _exportTestStandConfigurationPreferences = exportTestStandConfigurationPreferences;
            // Registering this view model as the observer is what routes attribute changes from
            // the preferences object into OnChangeAttributes, so the bindings below only refresh
            // once this is set.
            _exportTestStandConfigurationPreferences.AttributeObserver = this;
            _attributeActionLists = new List<IViewModelAttributeActionList>();

            // Both attributes share one immediate-update strategy, so an edit in either control is
            // pushed to the preferences attribute as soon as it changes rather than on commit.
            var changeStrategy = new AttributeImmediateUpdateStrategy(this);
            DefaultConfigurationName = _exportTestStandConfigurationPreferences.DefaultConfigurationName.CreateStringViewModelAttribute(changeStrategy);
            LaunchTestStandAfterExport= _exportTestStandConfigurationPreferences.LaunchTestStandAfterExport.CreateBooleanViewModelAttribute(changeStrategy);

            // ExampleFilePrefix has no attribute of its own; this list raises its property-changed
            // notification whenever DefaultConfigurationName changes, so the sample file name
            // tracks the typed name.
            var filePrefixActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
            filePrefixActionList.Add(_exportTestStandConfigurationPreferences.DefaultConfigurationName,
                                    () => ExampleFilePrefix);
            _attributeActionLists.Add(filePrefixActionList);
            // The attribute-generated lists are added after the prefix list, so notifications for
            // one change run in this order.
            _attributeActionLists.AddRange(DefaultConfigurationName.CreateViewModelAttributeActionLists());
            _attributeActionLists.AddRange(LaunchTestStandAfterExport.CreateViewModelAttributeActionLists());
        }

        #endregion

        #region public properties


        /// <summary>
        /// Gets the default TestStand configuration name model attribute.
        /// </summary>
        public IStringViewModelAttribute DefaultConfigurationName { get; }

        /// <summary>
        /// Gets the launch TestStand after export model attribute.
        /// </summary>
        public IBooleanViewModelAttribute LaunchTestStandAfterExport { get; }

        /// <summary>
        /// Gets the active TestStand version.
        /// </summary>
        public string ActiveTestStandVersion =>  IsTestStandInstalled ? _exportTestStandConfigurationPreferences.ActiveTestStandVersion : Strings.NotInstalled;

        /// <summary>
        /// Gets the example file prefix built from the default configuration name.
        /// </summary>
        public string ExampleFilePrefix => FileUtilities.ConvertFilenameWithKeywords(_exportTestStandConfigurationPreferences.DefaultConfigurationName.CurrentValue, DateTime.Now, Strings.SampleDocument);

        /// <summary>
        /// Returns true if TestStand is installed.
        /// </summary>
        public bool IsTestStandInstalled => _exportTestStandConfigurationPreferences.IsTestStandInstalled;
        #endregion


        #region IAttributeObserver implementation
        /// <summary>
        /// Notify this class of attribute changes so properties can be notified of updates.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="attributes">Attributes changed.</param>
        public void OnChangeAttributes(IAttributeUpdater sender, IReadOnlyCollection<IAttribute> attributes)
        {
            // Every list is given the full set of changed attributes; each one decides which of
            // them it reacts to.
            foreach (var viewModelAttributeActionList in _attributeActionLists)
            {
                viewModelAttributeActionList.NotifyChangedAttributeObservers(attributes);
            }
        }
        #endregion
        #region public methods
        /// <summary>
        /// Commits view model attribute changes to the preferences attributes.
        /// </summary>
        public void CommitChanges()
        {
            // Nothing is written back until this is called, so edits stay pending on the
            // preferences object.
            _exportTestStandConfigurationPreferences.CommitChanges();
        }

        /// <summary>
        /// Resets the preferences attributes to their defaults.
        /// </summary>
        public void ResetDefaults()
        {
            // The reset is delegated to the preferences object, and any resulting attribute
            // changes reach the view through OnChangeAttributes.
            _exportTestStandConfigurationPreferences.ResetToDefaults();
        }

        #endregion
    }
}
