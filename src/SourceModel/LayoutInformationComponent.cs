using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework.Plugins;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// A LayoutInformationComponent is responsible for storing the dumb model that will be used to serialize / deserialize the current UnifiedTask to / from canonical form
    /// as layout information.
    /// </summary>
    /// <remarks>
    /// The class uses polymorphism, meaning that classes that inherit from LayoutInformationComponent are considered to be the same component when used through the base class interface.
    /// This can be ideal because classes that use this class can think it is interacting with a LayoutInformationComponent when it could be any class derived from LayoutInformationComponent.
    /// </remarks>
    /// <typeparam name="TParentType">The type of this comopnent's parent.</typeparam>
    /// <typeparam name="TChildType">The type of this component's children.</typeparam>
    public abstract class LayoutInformationComponent<TParentType, TChildType> : ILayoutInformationComponent, ILayoutInformationExchange
        where TParentType : ILayoutInformationComponent
        where TChildType : ILayoutInformationComponent
    {
        private const int UnassignedIndex = -1;
        private readonly IList<TChildType> _children;
        private PanelPresentation _presentation;
        private ILayoutInformationChangeObserver _observer;
        private string _name;
        private int _index;

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutInformationComponent{TParentType,TChildType}"/> class, by default creating a component with an unassigned index.
        /// </summary>
        protected LayoutInformationComponent()
        {
            _index = UnassignedIndex;
            _children = new List<TChildType>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutInformationComponent{TParentType,TChildType}"/> class, by cloning the given <see cref="LayoutInformationComponent{TParentType,TChildType}"/>.
        /// </summary>
        /// <param name="clone">The component to clone.</param>
        /// <param name="clonedParent">The incoming cloned parent.</param>
        protected LayoutInformationComponent(LayoutInformationComponent<TParentType, TChildType> clone, TParentType clonedParent)
            : this()
        {
            // Children are not cloned here; the derived class must add cloned children itself.
            Name = clone.Name;
            Index = clone.Index;
            // The raw field is copied instead of the property, so a Default value stays Default
            // and keeps inheriting from the new parent rather than freezing the old parent's
            // value.
            _presentation = clone._presentation;
            Parent = clonedParent;
        }

        /// <summary>
        /// Gets or sets the name of the component.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the index at which to display the component relative to other components in the view.
        /// </summary>
        public int Index
        {
            get
            {
                return _index;
            }

            set
            {
                _index = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="PanelPresentation"/> value.
        /// </summary>
        public PanelPresentation PanelPresentation
        {
            get
            {
                // A component without a parent keeps its own presentation.
                if ((Parent as ILayoutInformationComponent) == null)
                {
                    return _presentation;
                }
                
                // A Default presentation on a child inherits from its parent, recursively up to
                // the root; the root returns its own value, which may itself be Default.
                return _presentation == PanelPresentation.Default ? Parent.PanelPresentation : _presentation;
            }

            set
            {
                _presentation = value;
            }
        }

        /// <inheritdoc/>
        public ILayoutInformationChangeObserver Observer
        {
            get
            {
                return _observer;
            }

            set
            {
                _observer = value;

                // Setting the observer pushes it down the whole subtree so children added earlier
                // report to the same observer.
                foreach (var child in Children)
                {
                    child.Observer = _observer;
                }
            }
        }

        /// <inheritdoc/>
        public TParentType Parent { get; set; }

        /// <summary>
        /// Gets the children of the <see cref="LayoutInformationComponent{TParentType,TChildType}"/>.
        /// </summary>
        /// <value>
        /// The children of the <see cref="LayoutInformationComponent{TParentType,TChildType}"/>.
        /// </value>
        protected IReadOnlyList<TChildType> Children
        {
            // Returns a snapshot copy, so callers may add or remove children while iterating it
            // without invalidating the enumeration.
            get { return _children.ToList(); }
        }

        /// <inheritdoc/>
        public abstract bool IsEquivalent(ILayoutInformationComponent modifiedComponent);

        /// <inheritdoc/>
        public void ExchangeParentLayoutInformation(ILayoutInformationExchange parentComponent)
        {
            Parent = (TParentType)parentComponent;
        }

        /// <inheritdoc/>
        public IReadOnlyList<ILayoutInformationExchange> GetChildrenLayoutInformationForExchange()
        {
            // The cast relies on the list of TChildType being covariantly viewable as
            // ILayoutInformationExchange, so every child type must implement that interface.
            return (IReadOnlyList<ILayoutInformationExchange>)Children;
        }

        /// <inheritdoc/>
        public abstract void ExchangeLayout(LayoutInformationLexicon lexicon, JContainer container, bool export);

        /// <summary>
        /// Exchanges the <see cref="LayoutInformationComponent{TParentType,TChildType}"/>'s layout information with the specified <see cref="JContainer" /> according to a child component key path.
        /// </summary>
        /// <param name="lexicon">The <see cref="LayoutInformationLexicon" /> used for exchanging.</param>
        /// <param name="container">The <see cref="JContainer" /> containing layout information.</param>
        /// <param name="childrenKey">The key for the list of children information, surrounded by square brackets.</param>
        /// <param name="export">Indicates whether to only import or export layout information.</param>
        protected void ExchangeBaseLayoutInformation(LayoutInformationLexicon lexicon, JContainer container, string childrenKey, bool export)
        {
            if (export)
            {
                ExportLayoutInformation(lexicon, container, childrenKey);
            }
            else
            {
                ImportLayoutInformation(lexicon, container, childrenKey);
            }
        }

        /// <summary>
        /// Add a range of childen. This method should only be used during import, because the layout changes are not registered.
        /// </summary>
        /// <param name="children">The children.</param>
        protected void AddChildren(IEnumerable<TChildType> children)
        {
            foreach (var child in children)
            {
                AddChild(child);
            }
        }

        /// <summary>
        /// Add a child. This method should only be used during import, because the layout changes are not registered.
        /// </summary>
        /// <param name="child">The child.</param>
        protected void AddChild(TChildType child)
        {
            // The child takes the parent's current observer before it joins the list, so it is
            // wired up even if the observer was set earlier.
            child.Observer = Observer;

            _children.Add(child);
        }

        /// <summary>
        /// Remove a child. This method should only be used during import, because the layout changes are not registered.
        /// </summary>
        /// <param name="child">The child.</param>
        protected void RemoveChild(TChildType child)
        {
            _children.Remove(child);
        }

        /// <summary>
        /// Gets the removed children.
        /// </summary>
        /// <param name="modifiedComponent">The modified component.</param>
        /// <returns>Removed children.</returns>
        protected IEnumerable<TChildType> GetRemovedChildren(ILayoutInformationComponent modifiedComponent)
        {
            var modifiedLayoutInformationComponent = (LayoutInformationComponent<TParentType, TChildType>)modifiedComponent;

            // A child counts as removed when no child of the modified component is equivalent to
            // it; comparison uses IsEquivalent, not reference equality.
            return Children.Where(child => modifiedLayoutInformationComponent.Children.All(modifiedChild => !modifiedChild.IsEquivalent(child)));
        }

        /// <summary>
        /// Gets the added children.
        /// </summary>
        /// <param name="modifiedComponent">The modified component.</param>
        /// <returns>Added children.</returns>
        protected IEnumerable<TChildType> GetAddedChildren(ILayoutInformationComponent modifiedComponent)
        {
            // Mirror of GetRemovedChildren: modified children with no equivalent among the current
            // children are reported as added.
            return ((LayoutInformationComponent<TParentType, TChildType>)modifiedComponent).Children.Where(modifiedChild => Children.All(child => !child.IsEquivalent(modifiedChild)));
        }

        private void ImportLayoutInformation(LayoutInformationLexicon lexicon, JContainer container, string childrenKey)
        {
            // On import, keys absent from the JSON presumably leave the existing field values in
            // place, so a fresh component keeps its unassigned index of -1.
            lexicon.ExchangeLayoutInformation(container, lexicon.LayoutInformationName, ref _name, false);
            lexicon.ExchangeLayoutInformation(container, lexicon.LayoutInformationIndex, ref _index, false);
            lexicon.ExchangeLayoutInformation(container, lexicon.LayoutInformationPresentation, ref _presentation, false);

            if (!string.IsNullOrEmpty(childrenKey))
            {
                // Imported children are appended after any existing ones; nothing is cleared
                // first.
                lexicon.ExchangeChildrenLayoutInformation<TChildType>(container, childrenKey, this, AddChild, false);
            }
        }

        private void ExportLayoutInformation(LayoutInformationLexicon lexicon, JContainer container, string childrenKey)
        {
            // Export writes only values differing from the defaults (empty name, index -1, Default
            // presentation), so a default component exports as an empty object.
            if (!string.IsNullOrEmpty(_name))
            {
                lexicon.ExchangeLayoutInformation(container, lexicon.LayoutInformationName, ref _name, true);
            }

            if (_index != UnassignedIndex)
            {
                lexicon.ExchangeLayoutInformation(container, lexicon.LayoutInformationIndex, ref _index, true);
            }
            
            if (_presentation != PanelPresentation.Default)
            {
                lexicon.ExchangeLayoutInformation(container, lexicon.LayoutInformationPresentation, ref _presentation, true);
            }

            // An empty child list writes no children key at all rather than an empty array.
            if (!string.IsNullOrEmpty(childrenKey) && _children.Any())
            {
                // The addChild delegate is passed only to satisfy the signature; the export path
                // never calls it.
                lexicon.ExchangeChildrenLayoutInformation<TChildType>(container, childrenKey, this, AddChild, true);
            }
        }
    }
}
