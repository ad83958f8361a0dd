using NationalInstruments.Core.IO;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using System;
using System.Xml.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Represents the user setting for the TestStand export path
    /// </summary>
    internal sealed class TestStandExportPathProjectSetting : UserSetting
    {
        /// <summary>
        /// An empty string means "use the project folder". Paths inside the project are stored
        /// relative to it so the setting moves with the project; paths outside are stored absolute.
        /// </summary>
        private string _exportPath = string.Empty;

        /// <summary>
        /// The element name and namespace have to match the parser factory attribute on Create, or
        /// saved settings will not load.
        /// </summary>
        internal const string ElementName = "TestStandExportPathUserSetting";

        /// <summary>
        /// Create a new instance of the <see cref="TestStandExportPathProjectSetting"/> class.
        /// </summary>
        private TestStandExportPathProjectSetting()		// Requirement of the XmlParserFactory method is that it has a non-public empty constructor
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestStandExportPathProjectSetting"/> class.
        /// </summary>
        /// <param name="project">The assoicated project.</param>
        public TestStandExportPathProjectSetting(Project project) : base(project)
        {
        }

        /// <summary>
        /// The parser uses the private parameterless constructor and then Initialize, because no
        /// project is known at parse time.
        /// </summary>
        [XmlParserFactoryMethod(ElementName, "http://www.ni.com/InstrumentFramework/Document/SourceModel/UnifiedSoftFrontPanel")]
        public static TestStandExportPathProjectSetting Create(IElementCreateInfo elementCreateInfo)
        {
            var setting = new TestStandExportPathProjectSetting();
            setting.Initialize(elementCreateInfo);
            return setting;
        }

        /// <summary>
        /// Gets the element name of the user setting in the xml.
        /// </summary>
        public override XName XmlElementName
        {
            get { return XName.Get(TestStandExportPathProjectSetting.ElementName, "http://www.ni.com/InstrumentFramework/Document/SourceModel/UnifiedSoftFrontPanel"); }
        }

        /// <summary>
        /// Gets/Set the export path. Used by the GenerateTestStandFile and GenerateSearchMap commands
        /// </summary>
        internal string ExportPath
        {
            get
            {
                //If the backing field is null or empty, return the project folder
                if(string.IsNullOrEmpty(_exportPath)) 
                { 
                    // An empty stored value turns into the folder that holds the project file.
                    return this.ProjectFolder; 
                }

                //Otherwise, try to combine the _exportPath member and the project folder
                return LongPath.IsPathRooted(_exportPath) ? _exportPath : this.Project.StorageManager.MakeFullStoragePath(_exportPath);
            }
            // Normalizes the value before storing it. The project folder itself becomes an empty
            // string, a path under it becomes a relative storage path, and anything else is kept
            // as given. For example, with the project in C:\P, C:\P\out is stored relative to the
            // project, while D:\x is stored as is.
            set
            {
                //If the value is the project folder itself, store an empty string
                if (LongPath.PathNameCompare(value, this.ProjectFolder) == 0)
                {
                    _exportPath = string.Empty;
                }
                //If we are in the project folder, set it relative to the project
                else if (LongPath.IsPathInDirectory(value, this.ProjectFolder))
                {
                    _exportPath = this.Project.StorageManager.CreateRelativeStoragePath(value);
                }
                //Otherwise, set it as an absolute path
                else
                {
                    _exportPath = value;
                }
            }
        }

        /// <summary>
        /// Returns the assoicated project
        /// </summary>
        private Project Project
        {
            get
            {
                // The owning element has to be attached before the path can be resolved against
                // the project folder.
                Verifier.VerifyValueIsNotNull(this.Element, nameof(Element));
                return (Project)this.Element;
            }
        }

        internal static string GetProjectFolder(Project project)
        {
            // The folder is taken from the project's storage path, so it depends on the project
            // having been saved.
            return LongPath.GetDirectoryName(project.StoragePath);
        }

        private string ProjectFolder
        {
            get { return GetProjectFolder(Project); }
        }

        /// <summary>
        /// Provides static property exposure for serialization
        /// </summary>
        public static readonly PropertySymbol TestStandExportPathPropertySymbol =
            Element.ExposeStaticProperty<TestStandExportPathProjectSetting>(
               nameof(ExportPath),
               get: obj => obj._exportPath,
               set: (obj, value) => obj._exportPath = (string)value,
               serializer: PropertySerializers.StringSerializer,
               defaultValue: string.Empty);
    }

    /// <summary>
    /// Extension methods for setting and getting a <see cref="TestStandExportPathProjectSetting"/> instance from a project.
    /// </summary>
    internal static class TestStandExportPathProjectSettingExtensions
    {
        /// <summary>
        /// Convenience method for setting the project's test stand export path.
        /// </summary>
        /// <param name="project">The project to set the export path on.</param>
        /// <param name="path">The TestStand export path to set in the project.</param>
        public static void SetTestStandExportPath(this Project project, string path)
        {
            // Creates the setting on first use, so projects that never set a path carry no setting
            // element.
            var userSetting = (TestStandExportPathProjectSetting)project.GetUserSetting(TestStandExportPathProjectSetting.ElementName);
            if (userSetting == null)
            {
                userSetting = project.CreateUserSetting();
            }

            userSetting.ExportPath = path;
        }

        /// <summary>
        /// Convenience method for getting the project's TestStand export path.
        /// </summary>
        /// <param name="project">The project that may have an export path user setting.</param>
        /// <returns>The previously-saved TestStand export path if it exists;
        /// otherwise, it returns the given project's folder.</returns>
        /// <remarks>
        ///   <para>If the project is unsaved, it returns the user's Documents folder.</para>
        /// </remarks>
        public static string GetTestStandExportPath(this Project project)
        {
            var userSetting = (TestStandExportPathProjectSetting)project.GetUserSetting(TestStandExportPathProjectSetting.ElementName);
            if (userSetting != null)
            {
                return userSetting.ExportPath;
            }

            // A project with no setting falls back to the user's Documents folder while it is new
            // and unsaved, because it has no folder yet; otherwise the project folder is used.
            return project.IsNewAndUnsaved ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) : TestStandExportPathProjectSetting.GetProjectFolder(project);
        }

        /// <summary>
        /// Convenience method for creating a new <see cref="TestStandExportPathProjectSetting"/> for the given project.
        /// It is automatically attached to the given project.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>A new <see cref="TestStandExportPathProjectSetting"/> for the given project.</returns>
        private static TestStandExportPathProjectSetting CreateUserSetting(this Project project)
        {
            // Attaching the setting to the project here is what makes it visible to GetUserSetting
            // later on.
            TestStandExportPathProjectSetting userSetting = new TestStandExportPathProjectSetting(project);
            project.SetUserSetting(userSetting);
            return userSetting;
        }
    }
}
