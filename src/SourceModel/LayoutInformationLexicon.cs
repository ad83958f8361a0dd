using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// The <see cref="LayoutInformationLexicon"/> is responsible for managing a <see cref="JObject"/> that stores layout information about a <see cref="UnifiedTask"/>.
    /// </summary>
    public sealed class LayoutInformationLexicon : BaseLexicon
    {
        private const int CanonicalLayoutLexiconVersion = 1;
        private const string LayoutInformationKey = "Layout Information";
        private const string LayoutInformationNameKey = "Layout Information Name";
        private const string LayoutInformationIndexKey = "Layout Information Index";
        private const string LayoutInformationPresentationKey = "Layout Information Presentation";
        private const string UnifiedTaskLayoutSectionsKey = "Sections";
        private const string SectionLayoutColumnsKey = "Columns";
        private const string SectionLayoutPresentationKey = "Presentation";
        private const string SectionLayoutColumnsProgressiveCountKey = "Columns Progressive Count";
        private const string ColumnLayoutIndexKey = "Column Index";
        private const string ColumnLayoutContainersKey = "Containers";
        private const string ColumnLayoutContainersProgressiveCountKey = "Containers Progressive Count";
        /// <summary>
        /// The stored key text is part of the saved format; changing its spelling would stop older
        /// files from importing this value.
        /// </summary>
        private const string ContainerLayoutModelDefinitionKey = "Container Model Defition";
        private const string ContainerLayoutAssignmentStateKey = "Container Assignment State";
        private const string ContainerLayoutIdentifierKey = "Container Identifier";
        private const string ContainerInstrumentNameKey = "Container Instrument Name";
        private const string ContainerLayoutItemsKey = "Items";
        private const string PickerLayoutModelDefinitionKey = "Model Definition Type";
        private const string PickerParentOrGroupNameKey = "Parent Or Group Name";
        private const string PickerLayoutIdentificationNumberKey = "Identification Number";
        private const string PickerPanelTypeKey = "Panel Type";

        /// <summary>
        /// A single shared instance is used for every component without layout information; it
        /// keeps no children and ignores exchange calls.
        /// </summary>
        private readonly static NullLayoutInformation _nullLayout = new NullLayoutInformation();

        private IEnumerable<CompatibleLexiconVersion> _compatibleVersions;

        /// <summary>
        /// Gets the null layout information.
        /// </summary>
        /// <value>
        /// The null layout information.
        /// </value>
        public static NullLayoutInformation NullLayoutInformation
        {
            get
            {
                return _nullLayout;
            }
        }

        /// <inheritdoc/>
        public override int CanonicalVersion
        {
            get
            {
                return CanonicalLayoutLexiconVersion;
            }
        }

        /// <inheritdoc/>
        public override IEnumerable<CompatibleLexiconVersion> CompatibleVersions
        {
            get
            {
                // The list is built lazily once per lexicon instance and then reused.
                if (_compatibleVersions == null)
                {
                    _compatibleVersions = new List<CompatibleLexiconVersion>
                    {
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 18.0 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 18.1 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 18.2 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 18.3 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 18.5 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 18.6 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 19.0 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 19.1 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 20.0 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 20.3 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 21.0 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 21.1 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 22.0 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 23.0 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = 24.0 },
                        new CompatibleLexiconVersion { FormatVersion = CanonicalLayoutLexiconVersion, ApplicationVersion = CurrentApplicationVersion },
                    };
                }

                return _compatibleVersions;
            }
        }

        /// <summary>
        /// Gets the layout information key.
        /// </summary>
        public string LayoutInformation
        {
            get
            {
                return LayoutInformationKey;
            }
        }

        /// <summary>
        /// Gets the name of the layout information key.
        /// </summary>
        public string LayoutInformationName
        {
            get
            {
                return LayoutInformationNameKey;
            }
        }

        /// <summary>
        /// Gets the layout information index key.
        /// </summary>
        public string LayoutInformationIndex
        {
            get
            {
                return LayoutInformationIndexKey;
            }
        }

        /// <summary>
        /// Gets the layout information presentation key.
        /// </summary>
        public string LayoutInformationPresentation
        {
            get
            {
                return LayoutInformationPresentationKey;
            }
        }

        /// <summary>
        /// Gets the unified task layout sections key.
        /// </summary>
        public string UnifiedTaskLayoutSections
        {
            get
            {
                return UnifiedTaskLayoutSectionsKey;
            }
        }

        /// <summary>
        /// Gets the section layout columns key.
        /// </summary>
        public string SectionLayoutColumns
        {
            get
            {
                return SectionLayoutColumnsKey;
            }
        }

        /// <summary>
        /// Gets the section layout presentation key.
        /// </summary>
        public string SectionLayoutPresentation
        {
            get
            {
                return SectionLayoutPresentationKey;
            }
        }

        /// <summary>
        /// Gets the section layout columns progressive count key.
        /// </summary>
        public string SectionLayoutColumnsProgressiveCount
        {
            get
            {
                return SectionLayoutColumnsProgressiveCountKey;
            }
        }

        /// <summary>
        /// Gets the column layout index key.
        /// </summary>
        public string ColumnLayoutIndex
        {
            get
            {
                return ColumnLayoutIndexKey;
            }
        }

        /// <summary>
        /// Gets the column layout containers key.
        /// </summary>
        public string ColumnLayoutContainers
        {
            get
            {
                return ColumnLayoutContainersKey;
            }
        }

        /// <summary>
        /// Gets the column layout containers progressive count key.
        /// </summary>
        public string ColumnLayoutContainersProgressiveCount
        {
            get
            {
                return ColumnLayoutContainersProgressiveCountKey;
            }
        }

        /// <summary>
        /// Gets the container layout model definition key.
        /// </summary>
        public string ContainerLayoutModelDefinition
        {
            get
            {
                return ContainerLayoutModelDefinitionKey;
            }
        }

        /// <summary>
        /// Gets the container layout assignment state key.
        /// </summary>
        public string ContainerLayoutAssignmentState
        {
            get
            {
                return ContainerLayoutAssignmentStateKey;
            }
        }

        /// <summary>
        /// Gets the container layout identifier key.
        /// </summary>
        public string ContainerLayoutIdentifier
        {
            get
            {
                return ContainerLayoutIdentifierKey;
            }
        }

        /// <summary>
        /// Gets the container instrument name key.
        /// </summary>
        public string ContainerInstrumentName
        {
            get
            {
                return ContainerInstrumentNameKey;
            }
        }

        /// <summary>
        /// Gets the container layout items key.
        /// </summary>
        public string ContainerLayoutItems
        {
            get
            {
                return ContainerLayoutItemsKey;
            }
        }

        /// <summary>
        /// Gets the picker layout identification number key.
        /// </summary>
        public string PickerLayoutIdentificationNumber
        {
            get
            {
                return PickerLayoutIdentificationNumberKey;
            }
        }

        /// <summary>
        /// Gets the picker layout model definition key.
        /// </summary>
        public string PickerLayoutModelDefinition
        {
            get
            {
                return PickerLayoutModelDefinitionKey;
            }
        }

        /// <summary>
        /// Gets the picker parent or group name key.
        /// </summary>
        public string PickerParentOrGroupName
        {
            get
            {
                return PickerParentOrGroupNameKey;
            }
        }

        /// <summary>
        /// Gets the picker panel type key.
        /// </summary>
        public string PickerPanelType
        {
            get
            {
                return PickerPanelTypeKey;
            }
        }

        /// <summary>
        /// Exchanges layout information using an layout exchange type and container.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="key">The key.</param>
        /// <param name="layoutExchange">The layout exchange.</param>
        /// <param name="export">if set to <c>true</c> the data will be exported (written into the container), otherwise it will be imported.</param>
        public void ExchangeLayoutInformation(JContainer container, string key, ILayoutInformationExchange layoutExchange, bool export)
        {
            // The container must be a JObject; any other JContainer throws an InvalidCastException
            // here.
            var jContainer = (JObject)container;

            if (export)
            {
                var valueContainer = new JObject();
                layoutExchange.ExchangeLayout(this, valueContainer, export);

                // Export always writes the key, even when the nested exchange adds nothing,
                // leaving an empty object.
                jContainer[key] = valueContainer;
            }
            else
            {
                // On import a missing key is not an error; the component simply keeps its current
                // values.
                if (!jContainer.IsPropertyPresent(key))
                {
                    return;
                }

                var valueContainer = (JObject)jContainer[key];
                layoutExchange.ExchangeLayout(this, valueContainer, export);
            }
        }

        /// <summary>
        /// Exchanges a layout information value of any type with the container.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="container">The container.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="export">if set to <c>true</c> the data will be exported (written into the container), otherwise it will be imported.</param>
        public void ExchangeLayoutInformation<TData>(JContainer container, string key, ref TData value, bool export)
        {
            var jContainer = (JObject)container;
            // On export, enums are written by their name string, so saved files hold names rather
            // than numeric values.
            if (export && typeof(TData).IsEnum)
            {
                var enumValueString = value.ToString();
                ExchangeKeyValuePair(container, key, ref enumValueString, export);
            }
            else
            {
                // Import goes through the generic path for enums too, so the base lexicon must be
                // able to read the name string back into TData.
                ExchangeKeyValuePair(container, key, ref value, export);
            }
        }

        /// <summary>
        /// Exchanges layout information using an layout exchange type and container.
        /// </summary>
        /// <typeparam name="TChildType">The type of the child being exchanged.</typeparam>
        /// <param name="container">The container.</param>
        /// <param name="key">The key.</param>
        /// <param name="component">The component.</param>
        /// <param name="addChild">Action delegate for adding a child to its parent.</param>
        /// <param name="export">if set to <c>true</c> the data will be exported (written into the container), otherwise it will be imported.</param>
        public void ExchangeChildrenLayoutInformation<TChildType>(JContainer container, string key, ILayoutInformationExchange component, Action<TChildType> addChild, bool export) where TChildType : ILayoutInformationExchange
        {
            var jContainer = (JObject)container;

            if (export)
            {
                var arrayValueContainer = new JArray();
                foreach (var child in component.GetChildrenLayoutInformationForExchange())
                {
                    var childValueContainer = new JObject();
                    child.ExchangeLayout(this, childValueContainer, true);

                    // Children that export nothing are dropped, so the array holds only children
                    // with at least one non-default value; their positions rely on the stored
                    // index, not on array order.
                    if (childValueContainer.ToString() != EmptyJsonString)
                    {
                        arrayValueContainer.Add(childValueContainer);
                    }
                }

                // If every child was dropped, no key is written, matching the import rule that an
                // absent key adds no children.
                if (arrayValueContainer.Any())
                {
                    jContainer[key] = arrayValueContainer;
                }
            }
            else if (jContainer.IsPropertyPresent(key))
            {
                foreach (var childValueContainer in jContainer[key])
                {
                    // Each child type needs a public parameterless constructor for
                    // Activator.CreateInstance.
                    var child = (TChildType)Activator.CreateInstance(typeof(TChildType));
                    // The parent is set before the child reads its own data, so inherited values
                    // such as presentation resolve against the right parent during import.
                    child.ExchangeParentLayoutInformation(component);
                    // Every array element must be a JSON object or the cast throws.
                    child.ExchangeLayout(this, (JObject)childValueContainer, false);

                    addChild(child);
                }
            }
        }
    }
}
