// Stands in for the host framework's model caches and dependency exports: the envoy service that keeps a cache
// of what a definition exports (taken from the cache stored in the user settings, or made new and filled from
// the loaded model), updates it from each committed transaction of the model and tells who listens which exports
// changed; its method-call-target form, which exports the definition's signature; the plain dependency export
// service; and the small helpers their callers use.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.Linking;
using NationalInstruments.ModelFramework;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.SourceModel
{
    /// <summary>What an envoy exports, kept so that linking can read it without loading the model.</summary>
    public abstract class BasicModelCache : Element
    {
        public Envoy AssociatedEnvoy { get; internal set; }

        /// <summary>Set when the cache differs from the one stored in the user settings.</summary>
        public bool IsDirty { get; set; }

        /// <summary>Fills a new cache from the loaded model.</summary>
        protected internal virtual void InitializeFromModel(Element model)
        {
        }
    }

    public static class ModelCacheExtensions
    {
        /// <summary>The component a transaction item inserted into an owner of type TOwner, if it is a TContent.</summary>
        public static TContent AsComponentInsert<TContent, TOwner>(this TransactionItem item)
            where TContent : Element
            where TOwner : Element =>
            item is ComponentTransactionItem change && change.Inserted && change.TargetElement is TOwner ? change.Component as TContent : null;

        /// <summary>The component a transaction item removed from an owner of type TOwner, if it is a TContent.</summary>
        public static TContent AsComponentRemove<TContent, TOwner>(this TransactionItem item)
            where TContent : Element
            where TOwner : Element =>
            item is ComponentTransactionItem change && !change.Inserted && change.TargetElement is TOwner ? change.Component as TContent : null;
    }
}

namespace NationalInstruments.SourceModel.Envoys
{
    /// <summary>A service through which an envoy exports something that other definitions link to.</summary>
    public interface IDependencyTargetExport
    {
    }

    /// <summary>Exports a signature that linked definitions call.</summary>
    public interface IMethodCallTarget
    {
        NIType Signature { get; }
    }

    public abstract class BasicCacheService : EnvoyService, IDependencyTargetExport
    {
        /// <summary>Raised with the names of the exports that a committed transaction changed.</summary>
        public event Action<BasicCacheService, IReadOnlyList<string>> ExportsChanged;

        public BasicModelCache BasicModelCache { get; private set; }

        protected abstract BasicModelCache CreateBasicModelCache();

        protected abstract BasicModelCache GetCacheFromUserSettings();

        protected abstract IEnumerable<string> GetExportChangesFromTransaction(TransactionEventArgs e);

        protected override void OnAttached(Envoy associatedEnvoy)
        {
            base.OnAttached(associatedEnvoy);
            var stored = GetCacheFromUserSettings();
            BasicModelCache = stored ?? CreateBasicModelCache();
            BasicModelCache.AssociatedEnvoy = associatedEnvoy;
            var model = associatedEnvoy.ReferenceElement;
            if (model == null)
            {
                return;
            }
            if (stored == null)
            {
                BasicModelCache.InitializeFromModel(model);
            }
            model.TransactionManager.TransactionCommitted += OnTransactionCommitted;
            var initialization = new ExportsChangedData(ExportsChangeReason.Initialization);
            foreach (var listener in SelfAndDescendants(model).OfType<IDependencyTargetExportChanged>().ToList())
            {
                listener.OnExportsChangedAsync(associatedEnvoy, initialization);
            }
        }

        private static IEnumerable<Element> SelfAndDescendants(Element element) =>
            new[] { element }.Concat(element.Components.SelectMany(SelfAndDescendants));

        private void OnTransactionCommitted(object sender, TransactionEventArgs e)
        {
            var changed = (GetExportChangesFromTransaction(e) ?? Enumerable.Empty<string>()).ToList();
            if (changed.Count > 0)
            {
                ExportsChanged?.Invoke(this, changed);
            }
        }
    }

    public abstract class MethodCallTargetService : BasicCacheService, IMethodCallTarget
    {
        NIType IMethodCallTarget.Signature => (BasicModelCache as MethodCallTargetCache)?.Signature ?? NIType.Unset;
    }

    public static class DefinitionCacheExtensions
    {
        /// <summary>The caches of the envoy's definition that the user settings hold.</summary>
        public static IEnumerable<T> GetDefinitionCaches<T>(this Envoy envoy) => envoy.DefinitionCaches.OfType<T>();
    }
}

namespace NationalInstruments.ModelFramework
{
    public enum RecursionSupport
    {
        NotRecursive,
        Recursive
    }

    /// <summary>The cache of a method call target: its signature and whether it may call itself.</summary>
    public abstract class MethodCallTargetCache : BasicModelCache
    {
        public abstract NIType Signature { get; }

        public abstract RecursionSupport Recursion { get; }
    }
}

namespace NationalInstruments.Transactions
{
    /// <summary>A dependency export service whose exports are made once, when it is attached.</summary>
    public abstract class SimpleDependencyExportService : EnvoyService, IDependencyTargetExport
    {
        public abstract bool Initialized { get; }

        protected abstract void InitializeExports();

        protected override void OnAttached(Envoy associatedEnvoy)
        {
            base.OnAttached(associatedEnvoy);
            if (!Initialized)
            {
                InitializeExports();
            }
        }
    }
}

namespace NationalInstruments.Utilities
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> ToSafeEnumerable<T>(this IEnumerable<T> items) => items ?? Enumerable.Empty<T>();
    }
}

namespace NationalInstruments.Language
{
    /// <summary>The diagram of a definition: content that holds nodes.</summary>
    public abstract class Diagram : Content
    {
    }
}
