// Stands in for the host shell's diagnostics (NationalInstruments.Shell, .FeatureToggles): the keyword of content bound to
// the main window, whether the shell was started with its diagnostics, a feature toggle listed in the diagnostics (its
// name and state) and the root visual of an edit site (the window it is in).
using System.Windows;

namespace NationalInstruments.Shell
{
    public static class BindsToKeywords
    {
        public const string StudioWindow = "StudioWindow";
    }

    public static class StartupInfo
    {
        /// <summary>Whether the shell shows its diagnostic commands (set from its command line).</summary>
        public static bool IncludeDiagnostics { get; set; }
    }

    public sealed class EditSiteRootVisual
    {
        public EditSiteRootVisual(Window window)
        {
            Window = window;
        }

        public Window Window { get; }
    }
}

namespace NationalInstruments.FeatureToggles
{
    public sealed class FeatureToggleItem
    {
        public FeatureToggleItem(string name, bool isToggled)
        {
            Name = name;
            IsToggled = isToggled;
        }

        public string Name { get; }

        public bool IsToggled { get; set; }
    }
}
