// Stands in for the host framework's NationalInstruments.PlatformFramework.Resources.PlatformFrameworkResourceKey:
// the type whose assembly holds the platform's images (the stand-in's: undo and redo); the platform's localized strings.
namespace NationalInstruments.PlatformFramework.Resources
{
    public sealed class PlatformFrameworkResourceKey
    {
    }

    public static class LocalizedStrings
    {
        public static string DocumentCommands_Undo => "Undo";

        public static string DocumentCommands_Redo => "Redo";
    }
}
