// Stands in for the host framework's NationalInstruments.PlatformFramework.ResourceKey: the type whose
// assembly holds the platform's shared images.
namespace NationalInstruments.PlatformFramework
{
    public sealed class ResourceKey
    {
    }
}
