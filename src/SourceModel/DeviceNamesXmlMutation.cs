using NationalInstruments.DynamicProperties;
using NationalInstruments.InstrumentFramework.Plugins;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    internal sealed class DeviceNamesXmlMutation : IXmlMutation
    {
        private static readonly DateTime _date = new DateTime(2017, 9, 5);
        private static readonly Version _preBreakVersion = VersionExtensions.Parse("1.0.0d2");

        public MutationAttributes Attributes => MutationAttributes.RequiresJsonSchemaPropertyUpdate;

        /// <summary>
        /// The date that this mutation was added.
        /// </summary>
        public DateTime DateAdded => _date;

        /// <summary>
        /// The version of the XML to which this mutation applies
        /// </summary>
        public Version Version => _preBreakVersion;

        /// <summary>
        /// The namespace to which this mutation applies.
        /// </summary>
        public string Namespace => SoftFrontPanelConfigurationHelper.XmlNamespace;

        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            // This mutation only runs forward. A backward request throws NotSupportedException.
            throw new NotSupportedException();
        }

        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            // No namespaces are reported as added.
            addedNamespaces = null;
            //remove the DeviceNames attribute of every Task element
            foreach (XElement task in rootElement.Descendants(XName.Get("Task", Namespace)))
            {
                // The null-conditional operator lets a Task element without DeviceNames pass. The
                // method returns true even if nothing was removed.
                task.Attribute("DeviceNames")?.Remove();
            }
            
            return true;
        }
    }
}
