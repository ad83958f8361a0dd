// A short host: does the desktop shell's part for the plug-in and drives its jobs on the files given.
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new CompositionHost(new TypeCatalog(LoadableTypes(typeof(PluginCommandLineParser).Assembly)));
            Console.WriteLine($"Composed {host.Container.Catalog.Parts.Count()} plug-in parts.");
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Host.exe config FILE.json | open FILE");
                return 2;
            }
            switch (args[0])
            {
                case "config":
                    PrintConfiguration(File.ReadAllText(args[1]));
                    return 0;
                case "open":
                    Console.WriteLine(Open(host, args[1]));
                    return 0;
                default:
                    Console.WriteLine($"unknown command {args[0]}");
                    return 2;
            }
        }

        /// <summary>The plug-in's types that load here: under Mono the WPF ones do not.</summary>
        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        /// <summary>The host's document load: reads the saved file and brings it to the current format.</summary>
        private static XElement Open(CompositionHost host, string path)
        {
            return SourceFile.Upgrade(XElement.Load(path), host.Container.GetExportedValues<NamespaceSchema>());
        }

        private static void PrintConfiguration(string json)
        {
            Console.WriteLine("Edit-time configuration: " + PluginCommandLineParser.ParseEditTimeConfiguration(json));
            Console.WriteLine("Run-time configuration: " + PluginCommandLineParser.ParseRunTimeConfiguration(json));
            Console.WriteLine("Top-level keys: " + string.Join(", ", PluginCommandLineParser.GetTopLevelKeys(json)));
        }
    }
}
