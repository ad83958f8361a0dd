// Stands in for the host shell's NationalInstruments.Shell.IApplicationFeatureSet: facts about the running
// application that the shell exports, here the directory new projects are saved to.
namespace NationalInstruments.Shell
{
    public interface IApplicationFeatureSet
    {
        string DefaultProjectSaveDirectory { get; }
    }

    public sealed class ApplicationFeatureSet : IApplicationFeatureSet
    {
        public ApplicationFeatureSet(string defaultProjectSaveDirectory)
        {
            DefaultProjectSaveDirectory = defaultProjectSaveDirectory;
        }

        public string DefaultProjectSaveDirectory { get; }
    }
}
