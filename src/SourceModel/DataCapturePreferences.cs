/*
 * Keeps the user's data capture settings as five editable attributes: data file format, image
 * format, file name prefix, default directory, and whether to open the folder after a capture. The
 * constructor fills each attribute from the saved preference store, or from a built-in default
 * when nothing is saved. CommitChanges writes the current values back to the store.
 * ResetToDefaults changes only the in-memory values and tells the observer, so a reset is saved
 * only by a later CommitChanges.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    public sealed class DataCapturePreferences : IAttributeUpdater
    {
        /// <summary>
        /// Resource string used both when no prefix is saved and on reset.
        /// </summary>
        private static readonly string _filePrefixDefault = Strings.DataCaptureFilePrefixDefault;

        #region Keys
        private const string DefaultDirectoryKey = "Default Directory";
        private const string DataFormatKey = "Data Format";
        private const string ImageFormatKey = "Image Format";
        private const string FilenamePrefixKey = "Filename Prefix";
        private const string OpenLocationAfterCaptureKey = "Open Location After Capture";
        #endregion

        #region Defaults
        private const DataCaptureFormat DataFormatDefault = DataCaptureFormat.Tdms;
        private const DataCaptureFormat ImageFormatDefault = DataCaptureFormat.Png;
        private const bool OpenLocationAfterCaptureDefault = false;
        #endregion

        #region Fields

        /// <summary>
        /// Used to fetch the shared IApplicationFeatureSet, whose project save directory serves as
        /// the default directory. The host must export one.
        /// </summary>
        private readonly ICompositionHost _host;

        #endregion

        #region Public properties

        public IEnumAttribute<DataCaptureFormat> DataFormat { get; }
        public IEnumAttribute<DataCaptureFormat> ImageFormat { get; }
        public IStringAttribute FilePrefix { get; }
        public IStringAttribute DefaultDirectory { get; }
        public IBooleanAttribute OpenLocationAfterCapture { get; }
        /// <summary>
        /// Optional, and ResetToDefaults notifies it only when it is set.
        /// </summary>
        public IAttributeObserver AttributeObserver { get; set; }

        /// <summary>
        /// Maps each format to the extension of the file it produces; None has no entry.
        /// </summary>
        public static IDictionary<DataCaptureFormat, string> FileExtensionForDataCaptureFormat { get; } = new Dictionary<DataCaptureFormat, string>
        {
            { DataCaptureFormat.Csv, ".csv" },
            { DataCaptureFormat.Png, ".png" },
            { DataCaptureFormat.Tdms, ".tdms" }
        };
       
        #endregion
     
        public DataCapturePreferences(ICompositionHost host)
        {
            // Assigned first because CreateDefaultDirectoryAttribute reads it.
            _host = host;
            DataFormat = CreateDataFormatAttribute();
            ImageFormat = CreateImageFormatAttribute();
            FilePrefix = CreateFilePrefixAttribute();
            DefaultDirectory = CreateDefaultDirectoryAttribute();
            OpenLocationAfterCapture = CreateOpenLocationAfterCaptureAttribute();
        }

        #region Public methods
        public void CommitChanges()
        {
            PreferencesHelper.SetPreference(typeof(DataCapturePreferences), DefaultDirectoryKey, DefaultDirectory.CurrentValue);
            // Both formats are stored as their integer enum values and cast back when read. All
            // five values are stored under this class's type as the preference scope.
            PreferencesHelper.SetPreference(typeof(DataCapturePreferences), DataFormatKey, (int)DataFormat.CurrentValue);
            PreferencesHelper.SetPreference(typeof(DataCapturePreferences), ImageFormatKey, (int)ImageFormat.CurrentValue);
            PreferencesHelper.SetPreference(typeof(DataCapturePreferences), FilenamePrefixKey, FilePrefix.CurrentValue);
            PreferencesHelper.SetPreference(typeof(DataCapturePreferences), OpenLocationAfterCaptureKey, OpenLocationAfterCapture.CurrentValue);
        }
        public void ResetToDefaults()
        {
            var applicationFeatureSet = _host.GetSharedExportedValue<IApplicationFeatureSet>();

            // Unlike the other defaults, the directory default is looked up from the application
            // on every reset rather than held in a constant.
            DefaultDirectory.CurrentValue = applicationFeatureSet.DefaultProjectSaveDirectory;
            DataFormat.CurrentValue = DataFormatDefault;
            ImageFormat.CurrentValue = ImageFormatDefault;
            FilePrefix.CurrentValue = _filePrefixDefault;
            OpenLocationAfterCapture.CurrentValue = OpenLocationAfterCaptureDefault;
            // All five attributes are reported in one call, whether or not their values actually
            // changed.
            var changedAttributes = new List<IAttribute> { DefaultDirectory, DataFormat, ImageFormat, FilePrefix, OpenLocationAfterCapture }.AsReadOnly();
            AttributeObserver?.OnChangeAttributes(this, changedAttributes);
        }
        #endregion

        #region Private methods
        private IEnumAttribute<DataCaptureFormat> CreateDataFormatAttribute()
        {
            // The data format offers None, TDMS and CSV, while PNG belongs only to the image
            // format choices.
            var fileFormatChoices = new Dictionary<DataCaptureFormat, string> {
                    {DataCaptureFormat.None, Strings.DataCaptureFormatNone},
                    {DataCaptureFormat.Tdms, Strings.DataCaptureFormatTdms},
                    {DataCaptureFormat.Csv, Strings.DataCaptureFormatCsv} };
            // The saved integer is cast straight back to the enum, and the Tdms default is used
            // when nothing is saved.
            var savedDataFormat = (DataCaptureFormat)PreferencesHelper.GetPreference(typeof(DataCapturePreferences),
                DataFormatKey, (int)DataFormatDefault);
            return AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.AutomaticallyApplied, new HelpSource(this, "DataFormat"), fileFormatChoices, savedDataFormat);
        }
        private IEnumAttribute<DataCaptureFormat> CreateImageFormatAttribute()
        {
            var imageFormatChoices = new Dictionary<DataCaptureFormat, string> {
                    {DataCaptureFormat.None, Strings.DataCaptureFormatNone},
                    {DataCaptureFormat.Png, Strings.DataCaptureFormatPng} };
            var savedImageFormat = (DataCaptureFormat)PreferencesHelper.GetPreference(typeof(DataCapturePreferences),
                ImageFormatKey, (int)ImageFormatDefault);
            return AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.AutomaticallyApplied, new HelpSource(this, "ImageFormat"), imageFormatChoices, savedImageFormat);
        }
        private IStringAttribute CreateFilePrefixAttribute()
        {
            string savedFilePrefix = PreferencesHelper.GetPreference(typeof(DataCapturePreferences),
                FilenamePrefixKey, _filePrefixDefault);
            return AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.AutomaticallyApplied, new HelpSource(this, "FilePrefix"),
                savedFilePrefix);
        }
        private IStringAttribute CreateDefaultDirectoryAttribute()
        {
            var applicationFeatureSet = _host.GetSharedExportedValue<IApplicationFeatureSet>();
            string savedDefaultDirectory = PreferencesHelper.GetPreference(typeof(DataCapturePreferences),
                DefaultDirectoryKey, applicationFeatureSet.DefaultProjectSaveDirectory);
            return AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.AutomaticallyApplied, new HelpSource(this, "DefaultDirectory"),
                savedDefaultDirectory);
        }
        private IBooleanAttribute CreateOpenLocationAfterCaptureAttribute()
        {
            bool savedOpenLocationAfterCapture = PreferencesHelper.GetPreference(typeof(DataCapturePreferences),
                OpenLocationAfterCaptureKey, OpenLocationAfterCaptureDefault);
            return AttributeFactory.CreateBooleanAttribute(AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.AutomaticallyApplied, new HelpSource(this, "OpenLocationAfterCapture"),
                savedOpenLocationAfterCapture);
        }

        #endregion
    }
}
