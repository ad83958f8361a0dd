using System;
using System.ComponentModel.Composition;
using System.IO;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.TestStandIntegration;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    /// <summary>
    /// Composes the plug-in's loadable parts in the stand-in host, as the example host does (none that carries a LicenseIdentifier),
    /// with the shell's TestStand launcher and the given parts of the host.
    /// </summary>
    internal static class TestHost
    {
        public static CompositionHost Compose(params Type[] hostParts)
        {
            Type[] types;
            try
            {
                types = typeof(PluginCommandLineParser).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return new CompositionHost(new FilteredCatalog(new TypeCatalog(types.Where(MembersLoad).Concat(hostParts).Concat(new[] { typeof(TestStandApplicationLauncher) })),
                part => !part.Metadata.ContainsKey("LicenseIdentifier")));
        }

        /// <summary>Whether MEF can read the type's members: under Mono not those that name a WPF type (nor those of a type that holds one).</summary>
        private static bool MembersLoad(Type type)
        {
            try
            {
                type.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .ToList().ForEach(m => { m.IsDefined(typeof(ExportAttribute), false); (m as FieldInfo)?.FieldType.ToString(); });
                return true;
            }
            catch (Exception e) when (e is FileNotFoundException || e is TypeLoadException)
            {
                return false;
            }
        }
    }
}
