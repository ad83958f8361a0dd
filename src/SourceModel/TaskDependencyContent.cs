using System;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Linking;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// The content used for a task signature used by model link.
    /// </summary>
    public class TaskDependencyContent : TaskSignature, IQualifiedSource, IDependencyTargetExportChanged
    {
		/// <summary>
		/// The property name of the DependencyName of the TaskDependencyContentSignature. This is the name used to
		/// create the TypeDefinitionTransaction during serialization
		/// </summary>
		private const string DependencyNamePropertyName = @"DependencyName";

        /// <summary>
        /// Gets/Sets the underlying model backing field
        /// </summary>
        private QualifiedName dependencyName = QualifiedName.Empty;

        /// <summary>
        /// The Name of the Element when Serializing to and from XML
        /// </summary>
        private const string ElementName = "TaskDependencyContent";

        /// <summary>
        /// Gets the dependency name
        /// </summary>
        public QualifiedName DependencyName
        {
            get { return dependencyName; }
            set
            {
                if (dependencyName != value)
                {
                    // The undo and redo callback reapplies the name through UpdateDependencyName,
                    // so the dependency target stays in step with the field.
                    TransactionRecruiter.EnlistPropertyItem(this,
                                                            DependencyNamePropertyName,
                                                            dependencyName,
                                                            value,
                                                            (t, _) => UpdateDependencyName(t),
                                                            TransactionHints.Semantic);

                    // The new value is applied after enlisting, because the enlist call needs the
                    // old name for undo.
                    UpdateDependencyName(value);
                }
            }
        }

        public override System.Xml.Linq.XName XmlElementName => System.Xml.Linq.XName.Get(ElementName, Constants.Namespace);

        /// <summary>
        /// Gets the Dependencies for serialization and linking.
        /// </summary>
        public DependencyCollection Dependencies
        {
            get;
            private set;
        }

        /// <summary>
        /// Construct an empty task dependency content (used in deserialization)
        /// </summary>
        private TaskDependencyContent() { }

        #region Serialization

        /// <summary>
        /// Parse a TaskDependencyContent definition.
        /// </summary>
        /// <param name="info">The info about the creation.</param>
        /// <returns>Created TaskDependencyContent.</returns>
        [XmlParserFactoryMethod(ElementName, Constants.Namespace)]
        public static TaskDependencyContent Create(IElementCreateInfo info)
        {
            var result = new TaskDependencyContent();
            result.Initialize(info);
            return result;
        }

        #endregion

        #region PropertySymbols

        /// <summary>
        /// Gets the DependencyName property
        /// </summary>
        public static readonly PropertySymbol DependencyNameSymbol =
            ExposeStaticProperty<TaskDependencyContent>("DependencyName", obj => obj.DependencyName,
                (obj, value) => obj.DependencyName = (QualifiedName)value,
                PropertySerializers.QualifiedNameSerializer, QualifiedName.Empty);

        #endregion

        #region MethodCall Support

        System.Threading.Tasks.Task IDependencyTargetExportChanged.OnExportsChangedAsync(Envoy envoy, ExportsChangedData data)
        {
            // Unresolve notifications and unrooted elements are ignored, so the signature is never
            // cleared by them.
            if (Rooted && ((Element)envoy).Rooted && !data.IsForUnresolve)
            {
                void updateSignature() {
                    // Rootedness is checked again, because the deferred call may run after either
                    // element was removed.
                    if (Rooted && ((Element)envoy).Rooted)
                    {
                        Signature = envoy.GetTypeFromSignatureCache();
                    }
                }           

                Action updateSigAction = () =>
                {
                    // Applied at once and again after the transaction, since the linked signature
                    // is only final once it commits.
                    updateSignature();
                    // After the transaction then the LV model's signature is updated so we need to resave the data now.
                    this.TransactionManager.AttachAnonymousPostTransactionSideEffect(this, updateSignature);
                };

                // Do our work in a transaction recruiter anonymous transaction so we don't serialize it.
                const string LocalizeTransactionName = @"Update DataType from UdrClass";
                this.TransactUpdateFromDependency(envoy, data, LocalizeTransactionName, updateSigAction);
            }

            return Core.AsyncHelpers.CompletedTask;
        }

        protected override void Initialize(IElementCreateInfo info)
        {
            base.Initialize(info);

            var dependency = new TypeDefinitionDependency(this, DependencyName);
            // Initialize must run before DependencyName is set, because UpdateDependencyName reads
            // the single dependency created here.
            Dependencies = DependencyCollection.CreateReadOnly(new []{dependency});
        }

        /// <summary>
        /// Updates both the internal DependencyName field and the model's dependency.
        /// </summary>
        /// <param name="value">The value</param>
        private void UpdateDependencyName(QualifiedName value)
        {
            // Assumes exactly one TypeDefinitionDependency, the one created in Initialize.
            var dependency = (TypeDefinitionDependency)Dependencies.First(this);
            dependency.Target = value;
            dependencyName = value;
        }
        #endregion
    }
}
