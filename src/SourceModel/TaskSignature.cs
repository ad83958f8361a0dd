using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Linking;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    [DebuggerDisplay("{" + nameof(Signature) + "}")]
    public class TaskSignature : Content, IDataTypeReferenceOwner, IQualifiedSource, IDependencyTargetExportChanged
    {
        /// <summary>
        /// Element name is combined with the namespace in XmlElementName for persistence.
        /// </summary>
        private const string ElementName = "TaskSignature";

        private NIType signature;
        private IEnumerable<string> dependencyNames = Enumerable.Empty<string>();

        protected TaskSignature()
        {
        }

        /// <inheritdoc />
        public override XName XmlElementName => XName.Get(ElementName, "http://www.vendor.example/InstrumentFramework/Document/SourceModel/SoftFrontPanel");

        /// <summary>
        /// Gets the signature represented by this owner.
        /// </summary>
        public NIType Signature
        {
            get => this.signature;
            protected set
            {
                // Only real changes are enlisted, so assigning the same type creates no undo
                // entry.
                if (this.signature != value)
                {
                    // The callback restores a value on undo or redo; the field is set afterwards
                    // so the current value applies now.
                    this.TransactionRecruiter.EnlistPropertyItem(
                        this,
                        nameof(this.Signature),
                        this.signature,
                        value,
                        (t, reason) =>
                        {
                            this.signature = t;
                            return;
                        },
                        TransactionHints.Semantic);

                    this.signature = value;
                }
            }
        }

        /// <inheritdoc />
        public DependencyCollection Dependencies => null;

        /// <summary>
        /// Creates a TaskSignature.
        /// </summary>
        /// <param name="info">Information used to create the element.</param>
        /// <returns>Newly created element.</returns>
        public static TaskSignature Create(IElementCreateInfo info)
        {
            return CreateWithDependencies(info, Enumerable.Empty<string>());
        }

        /// <summary>
        /// Creates a TaskSignature.
        /// </summary>
        /// <param name="info">Information used to create the element.</param>
        /// <param name="dependencies">Dependency names to use for the signature.</param>
        /// <returns>Newly created element.</returns>
        public static TaskSignature CreateWithDependencies(IElementCreateInfo info, IEnumerable<string> dependencies)
        {
            TaskSignature signatureModelContent = new TaskSignature();
            signatureModelContent.Initialize(info);

            // Set after Initialize, so the names are the ones supplied here rather than any set
            // during initialization.
            signatureModelContent.dependencyNames = dependencies;

            return signatureModelContent;
        }

        /// <summary>
        /// Modifies the task signature making it equal to the modified version for testing purposes in the UI.
        /// </summary>
        public void ModifySignature()
        {
            this.Signature = MakeSignature(false);
        }

        /// <summary>
        /// Produces a dirtying change to the model without affecting the semantic contents.
        /// </summary>
        public void ProduceDirtyingChange()
        {
            // The no-op callback and null values make the transaction dirty the document while
            // changing nothing on undo or redo.
            this.TransactionRecruiter.EnlistNonPersistedElementChange(
                this,
                "Dummy Property",
                null,
                null,
                (v, r) =>
                {
                    return;
                },
                FlagsObject<TransactionHints>.None);
        }

        /// <summary>
        /// Sets the owned data type.
        /// </summary>
        /// <param name="dataType">The NI Data Type representing this content.</param>
        /// <param name="symbol">The PropertySymbol that identifies which type of data we should
        /// update the value of. If <see langword="null"/>, we should update the single supported
        /// value of this owner, if there is one.</param>
        public void SetOwnedDataType(NIType dataType, PropertySymbol symbol)
        {
            // Writes the field directly, bypassing the transaction recorded by the Signature
            // setter, so this change is not undoable; symbol is ignored.
            this.signature = dataType;
        }

        /// <summary>
        /// Gets the owned data type.
        /// </summary>
        /// <param name="symbol">The PropertySymbol that identifies which type of data we should get the value of.
        /// If <see langword="null"/>, we should get the single supported value of this owner,
        /// if there is one.</param>
        /// <returns>The data type that represents this owner.</returns>
        public NIType GetOwnedDataType(PropertySymbol symbol)
        {
            return this.signature;
        }

        /// <inheritdoc />
        public System.Threading.Tasks.Task OnExportsChangedAsync(Envoy envoy, ExportsChangedData data)
        {
            switch (data.Reason)
            {
                case ExportsChangeReason.Initialization:
                case ExportsChangeReason.EnvoyContentLoaded:
                case ExportsChangeReason.EnvoyRefreshed:
                    var cacheService = envoy.QueryService<TaskCacheService>().FirstOrDefault();
                    // Only a cached signature whose user-defined name is "ModifiedSig" causes this
                    // content to switch to its own modified signature.
                    if (cacheService != null && !cacheService.Signature.IsUnset())
                    {
                        if (cacheService.Signature.GetUserDefinedName() == "ModifiedSig")
                        {
                            // Signature changes must run inside a transaction, so the edit is
                            // queued until one can be opened.
                            TransactionManager.TransactWhenPossible(
                                "adapt", TransactionPurpose.EditOperation, () =>
                                {
                                    this.Signature = this.MakeSignature(false);
                                });
                        }
                    }

                    break;
            }

            return AsyncHelpers.CompletedTask;
        }

        /// <summary>
        /// Called to create the bindings provider.
        /// </summary>
        /// <param name="contentServices">The services of the container of this content.</param>
        protected override void Attach(IElementServices contentServices)
        {
            base.Attach(contentServices);
            // After base.Attach so ElementServices is available for the envoy check.
            this.EnsureSignature();
        }

        private void EnsureSignature()
        {
            // Only an unset signature on content with a referencing envoy gets the initial one; a
            // loaded signature is kept.
            if (this.signature.IsUnset() && this.ElementServices.ReferencingEnvoy != null)
            {
                this.signature = MakeSignature(true);
            }
        }

        private NIType MakeSignature(bool initial)
        {
            // The names "InitialSig" and "ModifiedSig" are what OnExportsChangedAsync compares
            // against.
            var sigFunction = NITypes.Factory.DefineFunction(initial ? "InitialSig" : "ModifiedSig");
            sigFunction.IsStatic = true;

            return sigFunction.CreateType();
        }

        /// <summary>Persistent symbol for signature.</summary>
        public static readonly PropertySymbol SignatureSymbol = Element.ExposeStaticProperty<TaskSignature>(
            "Signature",
            sig => sig.Signature, // getter
            (sig, obj) => sig.Signature = (NIType)obj, // setter
            PropertySerializers.DataTypeSerializer,
            NIType.Unset);

        /// <summary>Persistent symbol for dependency names.</summary>
        public static readonly PropertySymbol DependencyNamesSymbol = Element.ExposeStaticProperty<TaskSignature>(
            "DependencyNames",
            sig => sig.dependencyNames, // getter
            (sig, obj) => sig.dependencyNames = (IEnumerable<string>)obj, // setter
            PropertySerializers.StringEnumerableSerializer,
            Enumerable.Empty<string>());
    }
}
