using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// The task a <see cref="TaskDocument"/> edits and the driver that serves it, with what the document hands out
    /// for the task: the validator of its names and the merge scripts that paste it onto a diagram or a panel.
    /// </summary>
    public partial class TaskDocument : SourceFileDocument
    {
        public TaskDefinition Task => Definition as TaskDefinition;

        [ImportMany]
        public IEnumerable<Lazy<IDriverFactory, IDriverFactoryInformation>> DriverFactories { get; set; }

        /// <summary>
        /// Both instrument and driver name must match the task; null when no factory is imported
        /// for the pair.
        /// </summary>
        private IDriverFactory DriverFactory => DriverFactories.FirstOrDefault(factory => factory.Metadata.InstrumentName.Equals(Task.InstrumentName)
                                                                && factory.Metadata.DriverName.Equals(Task.DriverName))?.Value;

        public INameValidator CreateNameValidator()
        {
            return DriverFactory?.CreateNameValidator();
        }

        /// <summary>
        /// The merge script that puts the task on a diagram: its signature content, through which the diagram links
        /// to the task's signature; empty when the task has none.
        /// </summary>
        public string CreateDiagramMergeScript()
        {
            return string.Concat(Task.Components.OfType<TaskSignature>().Select(signature => SourceFile.Save(signature).ToString()));
        }

        /// <summary>
        /// The merge script that puts the task on a panel: the task definition itself, which the panel embeds.
        /// </summary>
        public string CreatePanelMergeScript()
        {
            return SourceFile.Save(Task).ToString();
        }
    }
}
