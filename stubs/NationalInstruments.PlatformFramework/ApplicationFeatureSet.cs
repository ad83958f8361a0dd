// Stands in for the host shell's NationalInstruments.Shell.IApplicationFeatureSet: facts about the running
// application that the shell exports: the directory new projects are saved to, the application's name and icon.
using NationalInstruments.Core;

namespace NationalInstruments.Shell
{
    public interface IApplicationFeatureSet
    {
        string DefaultProjectSaveDirectory { get; }

        string ApplicationDisplayName { get; }

        PlatformImage ApplicationIcon { get; }
    }

    public sealed class ApplicationFeatureSet : IApplicationFeatureSet
    {
        public ApplicationFeatureSet(string defaultProjectSaveDirectory)
        {
            DefaultProjectSaveDirectory = defaultProjectSaveDirectory;
        }

        public string DefaultProjectSaveDirectory { get; }

        public string ApplicationDisplayName { get; set; } = "the host application";

        public PlatformImage ApplicationIcon { get; set; }
    }
}
