/*
 * Deletes from a saved task document's XML each element that directly holds an AggregateTask
 * element in the document namespace. It returns true if it removed at least one; otherwise the XML
 * is unchanged and it returns false.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using NationalInstruments.SourceModel.Mutation;
using System;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    internal sealed class RemoveAggregateTaskMutation : ForwardMutation
    {
        private static readonly XName AggregateTaskName = XName.Get("AggregateTask", Document.SourceModel.Constants.Namespace);

        public RemoveAggregateTaskMutation() : base("19.5.0d0", new DateTime(2019, 6, 10))
        {
        }

        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            var modified = false;
            addedNamespaces = null;
            //Remove the parents of AggregateTask nodes, each once however many AggregateTask children it holds.
            foreach (var aggregateTaskParent in rootElement.Descendants(AggregateTaskName).Select(a => a.Parent).Distinct().ToList())
            {
                aggregateTaskParent.Remove();
                modified = true;          
            }
            return modified;
        }
    }
}
