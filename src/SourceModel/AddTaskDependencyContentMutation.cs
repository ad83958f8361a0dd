/*
 * Upgrades a saved task document's XML. When the root's Task child in the soft-front-panel
 * namespace has DriverName set to "DAQmx", a TaskDependencyContent element is parsed, given a new
 * Id and appended to that Task, and the method returns true. Otherwise the XML is unchanged and
 * the result is false. No namespaces are reported as added.
 */
using System.Xml.Linq;
using NationalInstruments.SourceModel.Mutation;
using System;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    internal sealed class AddTaskDependencyContentMutation : ForwardMutation
    {
        private static readonly XName TaskName = XName.Get("Task", "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel");
        private static readonly XName DriverNameName = XName.Get("DriverName");
        private static readonly string DAQmxDependencyContent = "<TaskDependencyContent DependencyName=\"NI::DAQmx::Types.udr::Task\" xmlns=\"http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel\"/>";

        public AddTaskDependencyContentMutation() : base("1.0.0d4", new DateTime(2019, 5, 30))
        { }

        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            // Element returns only the first direct child of this name, so Task elements nested
            // deeper or later in the root are not visited.
            var taskElement = rootElement.Element(TaskName);
            if (taskElement != null)
            {
                //DAQmx and SFP
                if (taskElement.Attribute(DriverNameName)?.Value == "DAQmx")
                {
                    // Parsing on each call builds a fresh element, so every document that is
                    // upgraded gets its own copy and its own Id.
                    var dependency = XElement.Parse(DAQmxDependencyContent);
                    dependency.SetAttributeValue(XName.Get("Id"), MutationHelpers.MakeNewContentId());
                    taskElement.Add(dependency);
                    return true;
                }
            }

            return false;
        }
    }
}
