// Stands in for the host framework's DynamicProperties versioning: file-format versions such as "22.2.0d0"
// (major.minor.fix, a phase letter d < a < b < f, and a build number) parsed into comparable System.Version
// values, and the mutation contract that upgrades a saved document from one version to the next.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace NationalInstruments.DynamicProperties
{
    public static class VersionExtensions
    {
        private const string Phases = "dabf";
        private const int PhaseSpan = 10000;
        private static readonly Regex Format = new Regex(@"^(\d+)\.(\d+)\.(\d+)(?:([dabf])(\d+))?$");

        /// <summary>Parses "22.2.0d0" into 22.2.0.0; the fourth part orders the phase, then its build.</summary>
        public static Version Parse(this string version)
        {
            var match = Format.Match(version.Trim());
            if (!match.Success)
            {
                throw new FormatException($"\"{version}\" is not a format version.");
            }
            int Part(int group) => int.Parse(match.Groups[group].Value, CultureInfo.InvariantCulture);
            var phase = match.Groups[4].Success ? Phases.IndexOf(match.Groups[4].Value[0]) : Phases.Length - 1;
            var build = match.Groups[5].Success ? Part(5) : 0;
            return new Version(Part(1), Part(2), Part(3), phase * PhaseSpan + build);
        }

        /// <summary>The inverse of <see cref="Parse"/>.</summary>
        public static string ToFormatString(this Version version)
        {
            var revision = Math.Max(version.Revision, 0);
            return FormattableString.Invariant($"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}{Phases[revision / PhaseSpan]}{revision % PhaseSpan}");
        }
    }

    [Flags]
    public enum MutationAttributes
    {
        None = 0,
        MutateForward = 1,
        ForwardMutation = 2,
        PromoteForward = 4,
        ChangesValues = 8,
        RequiresJsonSchemaPropertyUpdate = 16,
        Breaking = 32
    }

    /// <summary>One step of a saved document's upgrade: applies to files at or below <see cref="Version"/>.</summary>
    public interface IXmlMutation
    {
        MutationAttributes Attributes { get; }

        DateTime DateAdded { get; }

        Version Version { get; }

        bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces);

        bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces);
    }
}
