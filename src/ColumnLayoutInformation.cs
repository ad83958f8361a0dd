using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document
{
    /// <summary>
    /// This class defines contains information about containers to be paired with some user interface for organisation.
    /// </summary>
    [DebuggerDisplay("Containers in column: {Containers.Count}")]
    public sealed class ColumnLayoutInformation : LayoutInformationComponent<SectionLayoutInformation, ContainerLayoutInformation>
    {
        /// <summary>
        /// Counts every container ever added through AddNewContainer and is never decremented, so
        /// removing containers does not reuse indices.
        /// </summary>
        private int _progressiveContainerCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnLayoutInformation"/> class.
        /// </summary>
        public ColumnLayoutInformation()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnLayoutInformation"/> class.
        /// </summary>
        /// <param name="index">The index of the column.</param>
        public ColumnLayoutInformation(int index)
        {
            Index = index;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnLayoutInformation"/> class.
        /// </summary>
        /// <param name="clone">The original <see cref="ColumnLayoutInformation"/> instance.</param>
        /// <param name="clonedParent">The parent <see cref="SectionLayoutInformation"/> instance you are cloning.</param>
        public ColumnLayoutInformation(ColumnLayoutInformation clone, SectionLayoutInformation clonedParent) : base(clone, clonedParent)
        {
            // The count is carried over so a clone numbers new containers the same way the
            // original would.
            _progressiveContainerCount = clone._progressiveContainerCount;
            AddChildren(clone.Containers.Select(containerLayoutInformation => new ContainerLayoutInformation(containerLayoutInformation, this)));
        }

        /// <summary>
        /// Gets the child <see cref="ContainerLayoutInformation"/> of this component.
        /// </summary>
        public IReadOnlyCollection<ContainerLayoutInformation> Containers => Children;

        /// <summary>
        /// Adds <see cref="ContainerLayoutInformation">containers</see> to the component.
        /// </summary>
        /// <param name="containers">The <see cref="ContainerLayoutInformation">containers</see> to add.</param>
        public void AddContainers(IEnumerable<ContainerLayoutInformation> containers)
        {
            foreach (var container in containers)
            {
                AddContainer(container);
            }
        }

        /// <summary>
        /// Adds a <see cref="ContainerLayoutInformation"/> to the component.
        /// </summary>
        /// <param name="containerInformation">The <see cref="ContainerLayoutInformation"/> to add.</param>
        public void AddContainer(ContainerLayoutInformation containerInformation)
        {
            // The parent is set before AddChild so the child already points to this column when it
            // joins the collection.
            containerInformation.Parent = this;
            AddChild(containerInformation);
            Observer?.OnContainerAdded(this, containerInformation);
        }

        /// <summary>
        /// Adds a new container based on the current data within the running app.
        /// The container count value should change between un-docked panels and tabbed panels so we define the behavior
        /// in the method.
        /// </summary>
        /// <param name="modelDefinitionType">The model definition type of the new container.</param>
        /// <param name="instrumentName">The logical instrument name of the new container.</param>
        /// <param name="progressiveColumnCount">The current progessive column count of the layout.</param>
        /// <returns>The added container.</returns>
        public ContainerLayoutInformation AddNewContainer(string modelDefinitionType, string instrumentName, int progressiveColumnCount)
        {
            // The count is incremented first, so the first new container in a tabbed column gets
            // count 1 and index 0.
            _progressiveContainerCount++;
            var newContainerCount = GetNewContainerCount(progressiveColumnCount);

            var container = CreateNewContainer(modelDefinitionType, instrumentName, newContainerCount);

            AddContainer(container);

            return container;
        }

        /// <summary>
        /// Removes all containers.
        /// </summary>
        public void RemoveAllContainers()
        {
            // The list is copied with ToList because RemoveContainer changes Children while it is
            // being enumerated.
            foreach (var containerLayoutInformation in Children.ToList())
            {
                RemoveContainer(containerLayoutInformation);
            }
        }

        /// <summary>
        /// Removes container.
        /// </summary>
        /// <param name="containerLayoutInformation"> <see cref="ContainerLayoutInformation"/> being removed.</param>
        public void RemoveContainer(ContainerLayoutInformation containerLayoutInformation)
        {
            // The parent is detached before the items are cleared, so the last item's removal
            // does not remove the container a second time; both happen before it leaves the
            // collection.
            containerLayoutInformation.Parent = null;
            containerLayoutInformation.RemoveAllItems();
            RemoveChild(containerLayoutInformation);
            // A floating column that becomes empty removes itself from its section; tabbed columns
            // stay even when empty.
            if (Children.Count == 0 && Parent != null && PanelPresentation == PanelPresentation.Floating)
            {
                Parent.RemoveColumnInformation(this);
            }
            Observer?.OnContainerRemoved(this, containerLayoutInformation);
        }

        /// <summary>
        /// Syncs this column with a modified copy: adds new containers, removes dropped ones, then
        /// recurses into matching survivors.
        /// </summary>
        public bool ApplyLayoutModifications(ColumnLayoutInformation modifiedColumnInformation)
        {
            var mutated = false;

            _progressiveContainerCount = modifiedColumnInformation._progressiveContainerCount;

            var addedContainerLayoutInformation = GetAddedChildren(modifiedColumnInformation);
            foreach (var containerLayoutToAdd in addedContainerLayoutInformation)
            {
                AddContainer(containerLayoutToAdd);
                mutated = true;
            }

            var removedContainerLayoutInformation = GetRemovedChildren(modifiedColumnInformation);
            foreach (var containerLayoutToRemove in removedContainerLayoutInformation)
            {
                RemoveContainer(containerLayoutToRemove);
                mutated = true;
            }

            // Each survivor must match exactly one modified container by IsEquivalent; zero or
            // several matches make Single throw.
            var existingContainers = Children.Except(addedContainerLayoutInformation);
            foreach (var containerLayoutInformation in existingContainers)
            {
                containerLayoutInformation.ApplyLayoutModifications(modifiedColumnInformation.Containers.Single(modifiedContainerInformation => modifiedContainerInformation.IsEquivalent(containerLayoutInformation)));
            }
            return mutated;
        }

        public override bool IsEquivalent(ILayoutInformationComponent modifiedComponent)
        {
            // Columns are matched only by Index, so two columns with the same index count as the
            // same column.
            return Index == modifiedComponent.Index;
        }

        public override void ExchangeLayout(LayoutInformationLexicon lexicon, JContainer container, bool export)
        {
            // The progressive count is saved and loaded with the layout so numbering carries on
            // after a reload.
            lexicon.ExchangeLayoutInformation(container, lexicon.ColumnLayoutContainersProgressiveCount, ref _progressiveContainerCount, export);

            ExchangeBaseLayoutInformation(lexicon, container, lexicon.ColumnLayoutContainers, export);
        }

        private int GetNewContainerCount(int progressiveColumnCount)
        {
            // A floating panel numbers by column count and a tabbed panel by container count. For
            // example, a column count of 3 gives index 2 when floating.
            return PanelPresentation == PanelPresentation.Floating ? progressiveColumnCount : _progressiveContainerCount;
        }

        private ContainerLayoutInformation CreateNewContainer(string modelDefinitionType, string instrumentName, int newContainerCount)
        {
            // The name number comes from the grandparent, which must be set; for example, "Scope
            // 2" is produced when that call returns 2.
            var number = Parent.Parent.GetNextContainerNumber(modelDefinitionType);
            return new ContainerLayoutInformation($"{instrumentName} {number}", modelDefinitionType, instrumentName)
            {
                LayoutAssignmentState = LayoutAssignmentState.Available,
                Index = newContainerCount - 1,
                PanelPresentation = PanelPresentation
            };
        }
    }
}
