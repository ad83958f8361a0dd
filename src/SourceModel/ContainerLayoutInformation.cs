/*
 * Holds one container of picker layout entries inside a column. It owns a list of
 * PickerLayoutInformation children, gives each one its parent and position as it is added, and
 * reports additions and removals to the inherited Observer. Children can be added one at a time,
 * replaced all at once, or reconciled against a modified copy of the container. Removing the last
 * child asks the parent column to drop the container.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Items common to both instrument and project container layout information
    /// </summary>
    [DebuggerDisplay("Container is of type {ModelDefinitionType} with {PickerLayoutInformations.Count} items")]
    public sealed class ContainerLayoutInformation : LayoutInformationComponent<ColumnLayoutInformation, PickerLayoutInformation>
    {
        /// <summary>
        /// Has no setter, so only the constructors and ExchangeLayout assign it, and the same holds
        /// for _type.
        /// </summary>
        private string _modelDefinitionType = null;
        private LayoutAssignmentState _layoutAssignmentState = LayoutAssignmentState.Unassigned;
        private string _identifier = null;
        private string _type = null;

        public ContainerLayoutInformation()
        { }

        public ContainerLayoutInformation(string name)
        {
            Name = name;
        }

        public ContainerLayoutInformation(string name, string modelDefinitionType, string type)
        {
            Name = name;
            _modelDefinitionType = modelDefinitionType;
            // Only this constructor starts Identifier as an empty string; the others leave it
            // null.
            _identifier = String.Empty;
            _type = type;
        }

        /// <summary>
        /// Clone a container based on an existing container
        /// </summary>
        /// <param name="clone"></param>
        public ContainerLayoutInformation(ContainerLayoutInformation clone, ColumnLayoutInformation clonedParent) : base(clone, clonedParent)
        {
            _modelDefinitionType = clone.ModelDefinitionType;
            LayoutAssignmentState = clone.LayoutAssignmentState;
            Identifier = clone.Identifier;
            _type = clone.Type;

            // Each child is copied with this container as its parent, and DeviceLayoutInformation
            // entries use their own copy constructor so the subtype is kept. AddChildren is used
            // rather than AddItem, so the observer is not called and the copied assignment states
            // stay as they were.
            AddChildren(clone.PickerLayoutInformations.
                Select<PickerLayoutInformation, PickerLayoutInformation>(layoutInformation => layoutInformation is DeviceLayoutInformation ? new DeviceLayoutInformation((DeviceLayoutInformation)layoutInformation, this) : new PickerLayoutInformation(layoutInformation, this)));
        }

        /// <summary>
        /// Represents the categorization of a set of pickers
        ///  e.g. "Voltage Source" or "Pulse Generator" or "Instrument Panel" 
        /// </summary>
        public string ModelDefinitionType => _modelDefinitionType;

        public LayoutAssignmentState LayoutAssignmentState
        {
            get => _layoutAssignmentState;
            set => _layoutAssignmentState = value;
        }

        public string Identifier
        {
            get => _identifier;
            set => _identifier = value;
        }

        public string Type => _type;

        public IReadOnlyCollection<PickerLayoutInformation> PickerLayoutInformations => Children;

        public void AddItems(IEnumerable<PickerLayoutInformation> pickerLayoutInformations)
        {
            foreach (var layoutInformation in pickerLayoutInformations)
            {
                AddItem(layoutInformation);
            }
        }

        /// <summary>
        /// Index is read before AddChild, so a container with three children gives the new one
        /// Index 3. The child is then marked Assigned, stored and reported to the observer.
        /// </summary>
        public void AddItem(PickerLayoutInformation pickerLayoutInformation)
        {
            pickerLayoutInformation.Parent = this;
            pickerLayoutInformation.Index = Children.Count;
            pickerLayoutInformation.LayoutAssignmentState = LayoutAssignmentState.Assigned;
            AddChild(pickerLayoutInformation);
            Observer?.OnItemAdded(this, pickerLayoutInformation);
        }

        /// <summary>
        /// Remove all PickerLayoutInformations from this container
        /// </summary>
        public void RemoveAllItems()
        {
            // Iterates over a snapshot because RemoveItem changes Children. In a non-empty
            // container, the final removal also takes the container out of its parent column. An
            // empty container is left where it is.
            foreach (var item in Children.ToList())
            {
                RemoveItem(item);
            }
        }

        public void RemoveItem(PickerLayoutInformation pickerLayoutInformation)
        {
            pickerLayoutInformation.Parent = null;
            pickerLayoutInformation.LayoutAssignmentState = LayoutAssignmentState.Unassigned;
            RemoveChild(pickerLayoutInformation);
            Observer?.OnItemRemoved(this, pickerLayoutInformation);
            if (Children.Count == 0)
            {
                Parent?.RemoveContainer(this);
            }
        }

        /// <summary>
        /// Reintialize the container to have item corresponding to the provided pickerLayoutInformations. We do this so that
        /// pickers could appear in different canvases project to project.
        /// </summary>
        public void SynchronizePickerLayoutInformations(IEnumerable<PickerLayoutInformation> pickerLayoutInformations)
        {
            // Replaces the children without changing assignment state or calling the observer,
            // unlike AddItem and RemoveItem. It never drops the container, even when the new list
            // is empty. Positions restart at 0 in the order given.
            foreach (PickerLayoutInformation item in Children.ToList())
            {
                item.Parent = null;
                RemoveChild(item);
            }

            foreach (var pickerInfo in pickerLayoutInformations)
            {
                pickerInfo.Parent = this;
                pickerInfo.Index = Children.Count;
                AddChild(pickerInfo);
            }
        }

        public void ApplyLayoutModifications(ContainerLayoutInformation modifiedContainerInformation)
        {
            // Adds the pickers that the modified copy has and this one lacks, then removes the
            // ones the copy lacks. Adding first stops Children from reaching zero partway through
            // a swap, which would drop the container from its column.
            var addedPickers = GetAddedChildren(modifiedContainerInformation);
            foreach (var addedPicker in addedPickers)
            {
                AddItem(addedPicker);
            }

            var removedPickers = GetRemovedChildren(modifiedContainerInformation);
            foreach (var removedPicker in removedPickers)
            {
                RemoveItem(removedPicker);
            }
        }

        public override bool IsEquivalent(ILayoutInformationComponent modifiedComponent)
        {
            // The cast throws if the argument is not a ContainerLayoutInformation. Only name,
            // model definition type, position and panel presentation are compared.
            var otherContainer = (ContainerLayoutInformation)modifiedComponent;
            return
               Name == otherContainer.Name &&
               ModelDefinitionType == otherContainer.ModelDefinitionType &&
               Index == otherContainer.Index &&
               PanelPresentation == otherContainer.PanelPresentation;
        }

        public override void ExchangeLayout(LayoutInformationLexicon lexicon, JContainer container, bool export)
        {
            // Each field is passed by ref so that one call can either write it out or read it in,
            // depending on export.
            lexicon.ExchangeLayoutInformation(container, lexicon.ContainerLayoutModelDefinition, ref _modelDefinitionType, export);
            lexicon.ExchangeLayoutInformation(container, lexicon.ContainerLayoutAssignmentState, ref _layoutAssignmentState, export);
            lexicon.ExchangeLayoutInformation(container, lexicon.ContainerLayoutIdentifier, ref _identifier, export);
            lexicon.ExchangeLayoutInformation(container, lexicon.ContainerInstrumentName, ref _type, export);

            // Children are exchanged last, under the container items key.
            ExchangeBaseLayoutInformation(lexicon, container, lexicon.ContainerLayoutItems, export);
        }
    }
}
