// Stands in for the host framework's NationalInstruments.PlatformFramework.Resources.PlatformFrameworkResourceKey:
// the type whose assembly holds the platform's vector images.
namespace NationalInstruments.PlatformFramework.Resources
{
    public sealed class PlatformFrameworkResourceKey
    {
    }
}
