using System;
using System.Collections.Generic;
using System.Linq;

using NationalInstruments.InstrumentFramework.Plugins;

using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Represents a section in the task. Models the information related to the layout that the user changed in the design time.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Columns in section: {Columns.Count}")]
    public sealed class SectionLayoutInformation : LayoutInformationComponent<UnifiedTaskLayoutInformation, ColumnLayoutInformation>
    {
        /// <summary>
        /// Number of column indices handed out in this section; it only grows, so a new column's index is
        /// never reused even after columns are removed. It is exported and imported with the
        /// layout.
        /// </summary>
        private int _progressiveColumnCount;

        public SectionLayoutInformation()
        {
        }

        public SectionLayoutInformation(PanelPresentation panelPresentation)
        {
            PanelPresentation = panelPresentation;
        }

        /// <summary>
        /// Initializes a cloned instance. Automatically clones all contents.
        /// </summary>
        public SectionLayoutInformation(SectionLayoutInformation clone, UnifiedTaskLayoutInformation clonedParent)
            : base(clone, clonedParent)
        {
            // Copy the counter before cloning the columns so the clone keeps handing out the same
            // next index as the source.
            _progressiveColumnCount = clone._progressiveColumnCount;

            // clone content
            AddChildren(clone.Columns.Select(columnLayoutInformation => new ColumnLayoutInformation(columnLayoutInformation, this)));
        }

        /// <summary>
        /// Creates a <see cref="SectionLayoutInformation"/> with the default information configuration.
        /// </summary>
        /// <param name="panelPresentation">The <see cref="PanelPresentation"/>.</param>
        public static SectionLayoutInformation CreateEmptySection(PanelPresentation panelPresentation)
        {
            var section = new SectionLayoutInformation(panelPresentation);
            // Every new section starts with exactly one column with index 0 and no containers. The
            // counter moves on to 1, so the next column created by AddNewColumnLayoutInformation
            // gets index 1.
            section.AddNewColumnLayoutInformation();

            return section;
        }

        #region Properties

        /// <summary>
        /// Gets the columns that are in the section.
        /// </summary>
        public IReadOnlyCollection<ColumnLayoutInformation> Columns => Children;

        #endregion

        /// <summary>
        /// Adds a new column layout information to the section.
        /// </summary>
        public void AddColumnInformation(ColumnLayoutInformation columnInformation)
        {
            // Parent is set before AddChild so the column already points at this section when it
            // joins Children and when observers are told about its containers.
            columnInformation.Parent = this;
            AddChild(columnInformation);
            // Observers hear about containers the column already holds, so a column moved in with
            // content is announced one container at a time.
            foreach (ContainerLayoutInformation containerLayoutInformation in columnInformation.Containers)
            {
                containerLayoutInformation.Observer?.OnContainerAdded(columnInformation, containerLayoutInformation);
            }
        }

        /// <summary>
        /// Creates and adds a new container to the first column the the task and returns it. If no columns exist, a new column is automatically created.
        /// </summary>
        public ContainerLayoutInformation AddNewContainerInColumn(string containerModelDefinitionType, string containerInstrumentName)
        {
            // With FullWidth, a column is reused only if it is the single empty one; otherwise a
            // new column is made. Any other presentation reuses the sole column. SingleOrDefault
            // throws if more than one column qualifies.
            var columnLayoutInformation = GetExistingColumnLayoutInformation() ?? AddNewColumnLayoutInformation();

            // The current counter is passed to the column so the container is placed with the
            // section's progressive numbering.
            return columnLayoutInformation.AddNewContainer(containerModelDefinitionType, containerInstrumentName, _progressiveColumnCount);
        }

        /// <summary>
        /// Removes all the columns from the section.
        /// </summary>
        public void RemoveAllColumns()
        {
            // ToList takes a snapshot, because RemoveColumnInformation changes Children while the
            // loop runs.
            foreach (ColumnLayoutInformation columnLayout in Children.ToList())
            {
                RemoveColumnInformation(columnLayout);
            }
        }

        /// <summary>
        /// Remove a column layout information from the section.
        /// </summary>
        public void RemoveColumnInformation(ColumnLayoutInformation columnLayoutInformation)
        {
            // Containers are cleared first, so the loop below finds none and no OnContainerRemoved
            // is raised for them.
            columnLayoutInformation.RemoveAllContainers();
            columnLayoutInformation.Parent = null;
            RemoveChild(columnLayoutInformation);
            foreach (ContainerLayoutInformation containerLayoutInformation in columnLayoutInformation.Containers)
            {
                containerLayoutInformation.Observer?.OnContainerRemoved(columnLayoutInformation, containerLayoutInformation);
            }
        }

        /// <summary>
        /// Verifies if there are changes in the section of the layout information.
        /// </summary>
        /// <returns>True in the case that there were changes.</returns>
        public bool ApplyLayoutModifications(SectionLayoutInformation modifiedSectionInformation)
        {
            bool changed = false;
            // The counter is taken from the modified section even when no column changes, and this
            // alone never sets the changed flag.
            _progressiveColumnCount = modifiedSectionInformation._progressiveColumnCount;

            var addedColumns = GetAddedChildren(modifiedSectionInformation);
            foreach (var columnInformation in addedColumns)
            {
                AddColumnInformation(columnInformation);
                changed = true;
            }

            var removedColumns = GetRemovedChildren(modifiedSectionInformation);
            foreach (var columnInformation in removedColumns)
            {
                RemoveColumnInformation(columnInformation);
                changed = true;
            }

            // Columns just added come from the modified section already, so only the columns that
            // were here before are merged. Single throws unless exactly one modified column is
            // equivalent to each remaining one.
            foreach (ColumnLayoutInformation columnLayoutInformation in Children.Except(addedColumns))
            {
                changed |= columnLayoutInformation.ApplyLayoutModifications(modifiedSectionInformation.Columns.Single(modifiedColumnInformation => modifiedColumnInformation.IsEquivalent(columnLayoutInformation)));
            }

            return changed;
        }

        /// <summary>
        /// Returns if modified component represents the same instance.
        /// </summary>
        public override bool IsEquivalent(ILayoutInformationComponent modifiedComponent) => PanelPresentation == modifiedComponent.PanelPresentation;

        /// <summary>
        /// Imports/Exports this information to/from JSON.
        /// </summary>
        /// <param name="lexicon">Used to create layout information strings.</param>
        /// <param name="container">The root object container where the information will be inserted or read from.</param>
        /// <param name="export">Indicates if the information is going to be exported or imported.</param>
        public override void ExchangeLayout(LayoutInformationLexicon lexicon, JContainer container, bool export)
        {
            // The counter is exchanged before the base columns so it is in place when the columns
            // are read on import.
            lexicon.ExchangeLayoutInformation(container, lexicon.SectionLayoutColumnsProgressiveCount, ref _progressiveColumnCount, export);

            ExchangeBaseLayoutInformation(lexicon, container, lexicon.SectionLayoutColumns, export);
        }

        private ColumnLayoutInformation AddNewColumnLayoutInformation()
        {
            // Increment first, then use counter - 1. For example, with the counter at 2 the new
            // column gets index 2 and the counter becomes 3.
            _progressiveColumnCount++;

            var columnInformation = new ColumnLayoutInformation(_progressiveColumnCount - 1);
            AddColumnInformation(columnInformation);
            return columnInformation;
        }

        private ColumnLayoutInformation GetExistingColumnLayoutInformation()
        {
            return PanelPresentation == PanelPresentation.FullWidth
                ? Children.SingleOrDefault(x => x.Containers.Count == 0)
                : Children.SingleOrDefault();
        }
    }
}
