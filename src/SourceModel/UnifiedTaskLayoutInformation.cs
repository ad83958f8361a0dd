using Newtonsoft.Json.Linq;
using NationalInstruments.SourceModel.Persistence;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Contains all the layout information for a document. A document can have zero or more sections.
    /// </summary>
    [DebuggerDisplay("Sections in document: {Sections.Count}")]
    public sealed class UnifiedTaskLayoutInformation : LayoutInformationComponent<NullLayoutInformation, SectionLayoutInformation>
    {
        /// <summary>
        /// Set only when the stored format version is newer than this lexicon supports; the layout
        /// then stays empty (no sections) instead of being read.
        /// </summary>
        private bool _incompatibleJsonFormat;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnifiedTaskLayoutInformation"/> class.
        /// </summary>
        public UnifiedTaskLayoutInformation()
        {
            Parent = LayoutInformationLexicon.NullLayoutInformation;
        }

        internal UnifiedTaskLayoutInformation(string layoutJsonString)
        {
            Parent = LayoutInformationLexicon.NullLayoutInformation;
            InitializeFromJson(layoutJsonString);
        }

        /// <summary>
        /// Reads in two passes: first only the format version, then the full layout. A document
        /// written by a newer format is never partly loaded.
        /// </summary>
        private void InitializeFromJson(string layoutJsonString)
        {
            var layoutJsonObject = BaseLexicon.ParseJson(layoutJsonString);
            var lexicon = new LayoutInformationLexicon();
            var version = 0;
            // The first exchange fills only the version; with export false it reads from the JSON
            // rather than writing to it.
            lexicon.ExchangeLayoutInformation(layoutJsonObject, lexicon.FormatVersion, ref version, false);
            // A version equal to or older than the lexicon's is accepted; only a newer one stops
            // the load.
            if (version > lexicon.Version)
            {
                _incompatibleJsonFormat = true;
                return;
            }

            // Second pass fills this instance's sections from the same parsed object.
            lexicon.ExchangeLayoutInformation(layoutJsonObject, lexicon.LayoutInformation, this, false);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnifiedTaskLayoutInformation"/> class.
        /// </summary>
        /// <param name="sections">Sections to be associated with this document layout information.</param>
        public UnifiedTaskLayoutInformation(IEnumerable<SectionLayoutInformation> sections)
        {
            Parent = LayoutInformationLexicon.NullLayoutInformation;
            foreach (var sectionInformation in sections)
            {
                AddSectionInformation(sectionInformation);
            }
        }

        /// <summary>
        /// Specifies if the layout information was created with the incompatible persistence format
        /// </summary>
        public bool CreatedFromIncompatiblePersistenceFormat
        {
            get { return _incompatibleJsonFormat; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnifiedTaskLayoutInformation"/> class.
        /// </summary>
        /// <param name="clone">The source object to be cloned.</param>
        /// <param name="clonedParent">Parent of the new cloned object.</param>
        public UnifiedTaskLayoutInformation(UnifiedTaskLayoutInformation clone, NullLayoutInformation clonedParent)
            : base(clone, clonedParent)
        {
            // Each section is cloned with this new instance as its parent, so the copy shares no
            // section objects with the source.
            AddChildren(clone.Sections.Select(sectionLayoutInformation => new SectionLayoutInformation(sectionLayoutInformation, this)));
        }

        /// <summary>
        /// Gets a list for SectionLayoutInformation associated with this document layout info.
        /// </summary>
        public IReadOnlyCollection<SectionLayoutInformation> Sections
        {
            get { return Children; }
        }

        /// <summary>
        /// Gets all the containers in the layout information.
        /// </summary>
        public IEnumerable<ContainerLayoutInformation> ContainersInLayoutInformation
        {
            get
            {
                // Flattens sections, then columns, then containers in order. Two sections of two
                // columns with three containers each yield twelve containers.
                return Sections.SelectMany(section => section.Columns).SelectMany(column => column.Containers);
            }
        }

        /// <summary>
        /// Performs a deep copy of this object and anything it references. For static instances,
        /// references to static objects are copied.
        /// </summary>
        /// <returns>A deep copy of the object.</returns>
        public UnifiedTaskLayoutInformation Clone()
        {
            return new UnifiedTaskLayoutInformation(this, LayoutInformationLexicon.NullLayoutInformation);
        }

        /// <summary>
        /// Adds section information to this object.
        /// </summary>
        /// <param name="sectionLayoutInformation">The section layout information to be added.</param>
        public void AddSectionInformation(SectionLayoutInformation sectionLayoutInformation)
        {
            // The parent is set before the child is added so the section points at this document
            // once it is listed.
            sectionLayoutInformation.Parent = this;
            AddChild(sectionLayoutInformation);
        }

        /// <summary>
        /// Removes section layout information from this object.
        /// </summary>
        /// <param name="sectionLayoutInformation"><see cref="SectionLayoutInformation"/> object to be removed.</param>
        public void RemoveSectionInformation(SectionLayoutInformation sectionLayoutInformation)
        {
            // Columns are removed before the section is detached, so its columns and containers
            // are cleared as well.
            sectionLayoutInformation.RemoveAllColumns();
            RemoveChild(sectionLayoutInformation);
        }

        /// <summary>
        /// Applies layout related changes from modifiedLayoutInformation to this layout information instance.
        /// </summary>
        /// <param name="modifiedLayoutInformation"> Layout information whose changes are to be applied.</param>
        /// <returns> true if any layout change was made.</returns>
        public bool ApplyLayoutModifications(UnifiedTaskLayoutInformation modifiedLayoutInformation)
        {
            bool changesMade = false;
            // Added sections are kept so the update loop below skips them; they already hold the
            // modified state.
            var addedSections = GetAddedChildren(modifiedLayoutInformation);
            foreach (var sectionInformation in addedSections)
            {
                AddSectionInformation(sectionInformation);
                changesMade = true;
            }

            foreach (var deletedSectionLayout in GetRemovedChildren(modifiedLayoutInformation))
            {
                RemoveSectionInformation(deletedSectionLayout);
                changesMade = true;
            }

            // Each remaining section needs exactly one equivalent section in the modified layout;
            // Single throws if none or several match.
            foreach (var sectionInformation in Children.Except(addedSections))
            {
                // The |= keeps changesMade true once any section reports a change.
                changesMade |= sectionInformation.ApplyLayoutModifications(modifiedLayoutInformation.Sections.Single(modifiedSectionInformation => modifiedSectionInformation.IsEquivalent(sectionInformation)));
            }

            return changesMade;
        }
        
        /// <summary>
        /// Method to serialize an deserialize the fields of the object using the provided lexicon.
        /// </summary>
        /// <param name="lexicon">The lexicon from which the properties of the extended field
        ///     should be sourced.
        /// </param>
        /// <param name="container">The JSON file/object being serialized/deserialized.</param>
        /// <param name="export">Serialize if true, deserialize otherwise.</param>
        public override void ExchangeLayout(LayoutInformationLexicon lexicon, JContainer container, bool export)
        {
            ExchangeBaseLayoutInformation(lexicon, container, lexicon.UnifiedTaskLayoutSections, export);
        }

        /// <inheritdoc />
        public override bool IsEquivalent(ILayoutInformationComponent modifiedComponent)
        {
            // Two layouts count as equivalent when they have the same number of sections; section
            // contents are not compared here.
            var modifiedLayoutInformation = (UnifiedTaskLayoutInformation)modifiedComponent;
            return Sections.Count == modifiedLayoutInformation.Sections.Count;
        }
    }
}
