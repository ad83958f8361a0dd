// Stands in for the host's semiconductor pin map library (NationalInstruments.Semiconductor.Specifications): a pin
// map file read into its sites, pins and connections. The file is <PinMap> holding <Pins> (each child names a pin),
// <Sites> (<Site siteNumber="n"/>) and <Connections>: a connection gives its sites by a siteNumber attribute (one
// number or several, comma-separated) or by children with one each; a connection with no site (a system
// connection) has the site number -1.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NationalInstruments.Semiconductor.Specifications
{
    public sealed class PinMap
    {
        public PinMap(IEnumerable<int> sites, IEnumerable<string> pins, IEnumerable<PinConnection> pinConnections)
        {
            GetSites = sites.ToList();
            GetPins = pins.ToList();
            GetPinConnections = pinConnections.ToList();
        }

        /// <summary>The site numbers.</summary>
        public IEnumerable<int> GetSites { get; }

        /// <summary>The pin names.</summary>
        public IEnumerable<string> GetPins { get; }

        public IEnumerable<PinConnection> GetPinConnections { get; }
    }

    public sealed class PinConnection
    {
        public PinConnection(int[] siteNumbers)
        {
            SiteNumbers = siteNumbers;
        }

        public int[] SiteNumbers { get; }
    }

    public sealed class PinMapLoader
    {
        public PinMap LoadPinMap(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            if (root.Name.LocalName != "PinMap")
            {
                throw new InvalidDataException($"<{root.Name.LocalName}> is not a pin map.");
            }
            var ns = root.Name.Namespace;
            IEnumerable<XElement> Children(string section) => root.Element(ns + section)?.Elements() ?? Enumerable.Empty<XElement>();
            return new PinMap(
                Children("Sites").Select(s => SiteNumbers(s).Single()),
                Children("Pins").Select(p => (string)p.Attribute("name")),
                Children("Connections").Select(c => new PinConnection(c.Attribute("siteNumber") != null
                    ? SiteNumbers(c)
                    : c.Elements().Where(e => e.Attribute("siteNumber") != null).SelectMany(SiteNumbers).DefaultIfEmpty(-1).ToArray())));
        }

        private static int[] SiteNumbers(XElement element)
        {
            return ((string)element.Attribute("siteNumber") ?? string.Empty).Split(',')
                .Select(n => int.Parse(n.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
