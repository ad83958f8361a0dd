// Stands in for the host framework's NationalInstruments.PlatformFramework.ResourceKey: the type whose
// assembly holds the platform's shared images (warning and error icons among them); the kinds of notifications.
namespace NationalInstruments.PlatformFramework
{
    public sealed class ResourceKey
    {
    }

    /// <summary>The kind of a notification a document shows.</summary>
    public enum NotificationType
    {
        Information,
        Warning,
        Error
    }
}
