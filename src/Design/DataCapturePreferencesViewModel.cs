using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.InstrumentFramework.Document.SourceModel;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// The default <see cref="BaseViewModel"/> for the <see cref="DataCapturePreferences"/> model object.
    /// </summary>
    public sealed class DataCapturePreferencesViewModel : BaseViewModel, IAttributeObserver
    {
        private readonly IList<IViewModelAttributeActionList> _attributeActionLists = new List<IViewModelAttributeActionList>();
        private readonly DataCapturePreferences _dataCapturePreferences;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCapturePreferencesViewModel"/>
        /// </summary>
        /// <param name="dataCapturePreferences">The underlying model instance that supplies and hosts the values that this view model represents.</param>
        public DataCapturePreferencesViewModel(DataCapturePreferences dataCapturePreferences)
        {
            _dataCapturePreferences = dataCapturePreferences;
            // Registering as the observer routes every committed attribute change into
            // OnChangeAttributes, which fans it out to the action lists built below.
            _dataCapturePreferences.AttributeObserver = this;

            //Use change strategy that will immediately update as changes are occurring
            var changeStrategy = new AttributeImmediateUpdateStrategy(this);

            // Set up the children
            DefaultDirectory = _dataCapturePreferences.DefaultDirectory
                .CreateStringViewModelAttribute(changeStrategy, Directory.Exists);
            DataFormat = _dataCapturePreferences.DataFormat.CreateEnumViewModelAttribute(changeStrategy);
            ImageFormat = _dataCapturePreferences.ImageFormat.CreateEnumViewModelAttribute(changeStrategy);
            // Any prefix text is accepted here; the keyword expansion in ExampleFilePrefix shows
            // its effect.
            FilePrefix = _dataCapturePreferences.FilePrefix.CreateStringViewModelAttribute(changeStrategy, filePrefix => true);
            OpenLocationAfterCapture = _dataCapturePreferences.OpenLocationAfterCapture.CreateBooleanViewModelAttribute(changeStrategy);

            // Set up the browse directory command
            BrowseDirectoryCommand = new RelayCommand(o => DefaultDirectory.CurrentValue = DialogUtilities.BrowseForDirectory(Strings.DataCaptureDirectoryPrompt, DefaultDirectory.CurrentValue));

            // ExampleFilePrefix has no attribute of its own, so this list raises PropertyChanged
            // for it whenever the FilePrefix model attribute changes.
            IViewModelAttributeActionList fileActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
            fileActionList.Add(_dataCapturePreferences.FilePrefix, ()=>ExampleFilePrefix);
            _attributeActionLists.Add(fileActionList); //Not a child attribute so not added by the extension below.

            // Set the children view models
            _attributeActionLists.AddRange(DefaultDirectory.CreateViewModelAttributeActionLists());
            // Each child supplies its own action lists; all must be gathered here or that child's
            // view stops refreshing on model changes.
            _attributeActionLists.AddRange(DataFormat.CreateViewModelAttributeActionLists());
            _attributeActionLists.AddRange(ImageFormat.CreateViewModelAttributeActionLists());
            _attributeActionLists.AddRange(FilePrefix.CreateViewModelAttributeActionLists());
            _attributeActionLists.AddRange(OpenLocationAfterCapture.CreateViewModelAttributeActionLists());
        }

        /// <summary>
        /// Gets a view model that wraps the values of <see cref="DataCapturePreferences.DefaultDirectory"/>
        /// </summary>
        public IStringViewModelAttribute DefaultDirectory { get; }

        /// <summary>
        /// Gets a view model that wraps the values of <see cref="DataCapturePreferences.DataFormat"/>
        /// </summary>
        public IEnumViewModelAttribute DataFormat { get; }

        /// <summary>
        /// Gets a view model that wraps the values of <see cref="DataCapturePreferences.ImageFormat"/>
        /// </summary>
        public IEnumViewModelAttribute ImageFormat { get; }

        /// <summary>
        /// Gets a view model that wraps the values of <see cref="DataCapturePreferences.FilePrefix"/>
        /// </summary>
        public IStringViewModelAttribute FilePrefix { get; }

        /// <summary>
        /// Gets a view model that wraps the values of <see cref="DataCapturePreferences.OpenLocationAfterCapture"/>
        /// </summary>
        public IBooleanViewModelAttribute OpenLocationAfterCapture { get; }

        /// <summary>
        /// Gets the command to browse the current directory.
        /// </summary>
        public ICommand BrowseDirectoryCommand { get; }

        /// <summary>
        /// Gets the string for the example file nameWithDate.
        /// </summary>
        public string ExampleFilePrefix => FileUtilities.ConvertFilenameWithKeywords(_dataCapturePreferences.FilePrefix.CurrentValue, DateTime.Now, Strings.SampleDocument);

        /// <summary>
        /// Commits the changes.
        /// </summary>
        public void CommitChanges()
        {
            _dataCapturePreferences.CommitChanges();
        }

        /// <summary>
        /// Resets to the defaults.
        /// </summary>
        public void ResetToDefaults()
        {
            _dataCapturePreferences.ResetToDefaults();
        }

        /// <summary>
        /// Called by the model for each batch of changed attributes; every action list sees the
        /// whole batch and acts only on the attributes it registered.
        /// </summary>
        public void OnChangeAttributes(IAttributeUpdater sender, IReadOnlyCollection<IAttribute> changedAttributes)
        {
            foreach(IViewModelAttributeActionList attributeActionList in _attributeActionLists)
            {
                attributeActionList.NotifyChangedAttributeObservers(changedAttributes);
            }
        }
    }
}
