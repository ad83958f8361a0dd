using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Document.SourceModel;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    /// <summary>Composes the plug-in's loadable parts in the stand-in host, as the example host does, with the given parts of the host.</summary>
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
            return new CompositionHost(new TypeCatalog(types.Concat(hostParts)));
        }
    }
}
