using NationalInstruments.DataTypes;
using NationalInstruments.DynamicProperties;
using NationalInstruments.ModelFramework;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Exports a task's signature as a method call target so that linked envoys can bind to it.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(IDependencyTargetExport))]
    [ProvidedInterface(typeof(IMethodCallTarget))]
    [BindsToModelDefinitionType("NationalInstruments.InstrumentFramework.Document.SourceModel.Task")]
    [BindOnLoaded]
    internal class TaskCacheServiceFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService() => new TaskCacheService();

        /// <summary>
        /// TaskCache's EnvoyService. Used in combination with the 
        /// <see cref="NationalInstruments.SourceModel.Envoys.MethodCallTarget"/> item on any Envoy that requires
        /// a MethodCallTarget to be bound
        /// </summary>
        private class TaskCacheService : SourceModel.TaskCacheService
        {
            private TaskCache TaskCache => (TaskCache)BasicModelCache;

            /// <inheritdoc />
            public override NIType Signature => TaskCache?.Signature ?? NIType.Unset;

            /// <summary>
            /// A new cache starts with the signature unset until it is initialized from the model.
            /// </summary>
            protected override BasicModelCache CreateBasicModelCache() => TaskCache.Create(ElementCreateInfo.ForNew);

            /// <summary>
            /// The first stored TaskCache is reused; null means none was saved.
            /// </summary>
            protected override BasicModelCache GetCacheFromUserSettings() =>
                AssociatedEnvoy.GetDefinitionCaches<TaskCache>().FirstOrDefault();

            /// <summary>
            /// A null cache yields an empty sequence instead of null.
            /// </summary>
            protected override IEnumerable<string> GetExportChangesFromTransaction(TransactionEventArgs e) =>
                (TaskCache?.OnModelEdits(e)).ToSafeEnumerable();
        }

        /// <summary>
        /// Holds the task's signature so linking can read it without loading the task model.
        /// </summary>
        private sealed class TaskCache : MethodCallTargetCache, IDataTypeReferenceOwner
        {
            /// <summary>
            /// The name element this cache serializes as
            /// </summary>
            private const string ElementName = "TaskCache";

            /// <summary>
            /// The type signature of the definition
            /// </summary>
            private NIType signature;

            /// <summary>
            /// Data that is needed to fill the exports from the TaskCacheEnvoyServiceFactory.
            /// </summary>
            public override NIType Signature
            {
                get { return signature; }
            }

            public override RecursionSupport Recursion => RecursionSupport.NotRecursive;

            public override System.Xml.Linq.XName XmlElementName => XName.Get(ElementName, Constants.Namespace);

            #region Constructors

            /// <summary>
            /// The exported field used for creating the TaskCache
            /// </summary>
            [XmlParserFactoryMethod(ElementName, Constants.Namespace)]
            public static TaskCache Create(IElementCreateInfo createInfo)
            {
                var cache = new TaskCache();
                cache.Initialize(createInfo);
                return cache;
            }
            #endregion

            #region IDataTypeReferenceOwner Members

            /// <summary>
            /// A cache owns exactly one data type, so any symbol replaces the signature.
            /// </summary>
            void IDataTypeReferenceOwner.SetOwnedDataType(NIType dataType, PropertySymbol symbol)
            {
                // Only one, so ignore the symbol.
                signature = dataType;
            }

            /// <summary>
            /// Gets the owned data type.
            /// </summary>
            /// <param name="symbol">Only one type per definition, use a Task symbol</param>
            NIType IDataTypeReferenceOwner.GetOwnedDataType(PropertySymbol symbol) => Signature;

            #endregion

            #region StaticPropertySymbols

            /// <summary>
            /// The signature of the task.
            /// </summary>
            public static readonly PropertySymbol SignatureSymbol = Element.ExposeStaticProperty<TaskCache>(
                "Signature",
                cache => cache.signature,
                (cache, value) => cache.signature = (NIType)value,
                PropertySerializers.DataTypeSerializer,
                NIType.Unset); 

            #endregion

            /// <summary>
            /// Gets the set of symbols affected by the given transaction.
            /// </summary>
            /// <param name="e">A collection of the TransactionItems in the transaction.</param>
            /// <returns>A collection of symbols that have been changed.</returns>
            internal IEnumerable<string> OnModelEdits(TransactionEventArgs e)
            {
                // The flag is shared across all items, so one report covers every change in the
                // transaction.
                var sigChanged = false;
                foreach (var item in e.Transactions)
                {
                    var ts = item.TargetElement as TaskSignature;
                    // Only an edit to the Signature property counts; edits to any other
                    // TaskSignature property are ignored.
                    if (ts != null && item.PropertyName == TaskSignature.SignatureSymbol.Name)
                    {
                        UpdateSignature(ts.Signature, ref sigChanged);
                    }

                    // Inserting a TaskSignature component adopts its signature.
                    ts = item.AsComponentInsert<TaskSignature, TaskDefinition>();
                    if (ts != null)
                    {
                        UpdateSignature(ts.Signature, ref sigChanged);
                    }

                    // Removing the component resets the signature to unset, not to the removed
                    // value.
                    ts = item.AsComponentRemove<TaskSignature, TaskDefinition>();
                    if (ts != null)
                    {
                        UpdateSignature(NIType.Unset, ref sigChanged);
                    }
                }

                // Yields the Signature symbol name only when the value actually changed; otherwise
                // returns an empty sequence.
                return sigChanged ? SignatureSymbol.Name.ToEnumerable() : Enumerable.Empty<string>();
            }

            /// <summary>
            /// Re-sets the signature from the model's value.
            /// </summary>
            /// <param name="model">The Task this cache wraps.</param>
            protected override void InitializeFromModel(Element model)
            {
                base.InitializeFromModel(model);

                // Only the first TaskSignature component is used; with none, the signature is
                // unset.
                var firstSig = model.Components.OfType<TaskSignature>().FirstOrDefault();
                signature = firstSig?.Signature ?? NIType.Unset;
            }

            /// <summary>
            /// Syncs the locally cached InstrumentSignature.
            /// </summary>
            private void UpdateSignature(NIType newSignature, ref bool updated)
            {
                // Equal values are skipped, so a no-op edit is not reported as an export change.
                if (newSignature != Signature)
                {
                    signature = newSignature;
                    updated = true;
                }
            }
        }
    }
}
