// Stands in for the host shell's NationalInstruments.Shell.IApplicationFeatureSet: facts about the running
// application that the shell exports: the directory new projects are saved to, the application's name and icon.
using System.Windows.Media;

namespace NationalInstruments.Shell
{
    public interface IApplicationFeatureSet
    {
        string DefaultProjectSaveDirectory { get; }

        string ApplicationDisplayName { get; }

        ImageSource ApplicationIcon { get; }
    }

    public sealed class ApplicationFeatureSet : IApplicationFeatureSet
    {
        // Held as an object so that the feature set loads where WPF's PresentationCore does not (Mono).
        private object applicationIcon;

        public ApplicationFeatureSet(string defaultProjectSaveDirectory)
        {
            DefaultProjectSaveDirectory = defaultProjectSaveDirectory;
        }

        public string DefaultProjectSaveDirectory { get; }

        public string ApplicationDisplayName { get; set; } = "Instrument Studio";

        public ImageSource ApplicationIcon
        {
            get => (ImageSource)applicationIcon;
            set => applicationIcon = value;
        }
    }
}
