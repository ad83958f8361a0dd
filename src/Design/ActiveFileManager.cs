/*
 * Keeps one active file envoy per model definition type in a shared composition export and raises
 * ActiveFileChanged when it changes. SetActiveFileEnvoy moves the LinkedEnvoysChangedEvent
 * subscription from the old envoy to the new one, so only active envoys are watched. A
 * sibling-link change on a watched envoy re-raises the event, moved onto the UI thread when
 * needed, but only if that envoy is still active for its type. Helpers fetch the shared manager
 * and filter a project's envoys by type. A factory supplies ActiveFileEnvoyService for the pin map
 * model definition type.
 */
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    internal static class ActiveFileManagerExtensions
    {
        public static ActiveFileManager GetActiveFileManager(this ICompositionHost host)
        {
            // Returns the shared export, so every caller sees the same active-file map.
            return host.GetSharedExportedValue<ActiveFileManager>();
        }

        public static IEnumerable<Envoy> GetEnvoysOfModelDefinitionType(this Project project, BindingKeyword modelDefinitionType)
        {
            // Lazy filter; it is evaluated again each time the result is enumerated.
            return project.EnvoysInSourceFile.Where(x => x.ModelDefinitionType == modelDefinitionType);
        }
    }

    public class ActiveFileChangedEventArgs : EventArgs
    {
        public ActiveFileChangedEventArgs(BindingKeyword modelDefinitionTypeKeyword, Envoy? activeFileEnvoy)
        {
            ModelDefinitionTypeKeyword = modelDefinitionTypeKeyword;
            ActiveFileEnvoy = activeFileEnvoy;
        }

        public BindingKeyword ModelDefinitionTypeKeyword { get; }

        public Envoy? ActiveFileEnvoy { get; }
    }

    [ExportEnvoyServiceFactory(typeof(ActiveFileEnvoyService))]
    [ImmediateBind]
    [BindsToModelDefinitionType("PinMapDefinition", "http://www.ni.com/InstrumentFramework/PinMap")]
    public class PinMapActiveFileEnvoyServiceFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            return new ActiveFileEnvoyService();
        }
    }

    [Export(typeof(ActiveFileManager))]
    internal sealed class ActiveFileManager
    {
        [Import]
        public ICompositionHost Host { get; set; } = null!;

        public Envoy? GetActiveFileEnvoy(BindingKeyword modelDefinitionType)
        {
            // An unknown type leaves the value null, the same result as a type explicitly cleared.
            _activeFileEnvoyPerModelDefinitionType.TryGetValue(modelDefinitionType, out var value);
            return value;
        }

        public void SetActiveFileEnvoy(BindingKeyword modelDefinitionType, Envoy? envoy)
        {
            var existingEnvoy = GetActiveFileEnvoy(modelDefinitionType);
            // Unsubscribing before subscribing means setting the same envoy twice does not attach
            // the handler twice.
            if (existingEnvoy != null) existingEnvoy.LinkedEnvoysChangedEvent -= OnLinkedEnvoysChanged;
            _activeFileEnvoyPerModelDefinitionType[modelDefinitionType] = envoy;
            if (envoy != null) envoy.LinkedEnvoysChangedEvent += OnLinkedEnvoysChanged;
            // Raised on every call, even when the envoy is unchanged or null.
            NotifyActiveFileChanged(modelDefinitionType, envoy);
        }

        private void OnLinkedEnvoysChanged(object sender, LinkedEnvoysChangedEventArgs e)
        {
            if (e.Reason == LinkedEnvoysChangedReason.Sibling)
            {
                var changedEnvoy = sender as Envoy;
                if (changedEnvoy != null)
                {
                    // On the host's thread the check runs now; otherwise it runs as a UI activity
                    // that is not awaited, so this handler returns first.
                    if (changedEnvoy.Host.CheckAccess())
                    {
                        NotifyFileChangedIfEnvoyIsActive(changedEnvoy);
                    }
                    else
                    {
                        changedEnvoy.Host.GetSharedExportedValue<IScheduledActivityManager>()
                            .RunUIActivityAsync("Run NotifyFileChangedIfEnvoyIsActive in UI Thread",
                                () => NotifyFileChangedIfEnvoyIsActive(changedEnvoy)).IgnoreAwait(nameof(OnLinkedEnvoysChanged));
                    }
                }
            }
        }

        private void NotifyFileChangedIfEnvoyIsActive(Envoy changedEnvoy)
        {
            // Looks up by OverridingModelDefinitionType, so a change only notifies when the envoy
            // is the one stored under that type.
            var activeEnvoy = GetActiveFileEnvoy(changedEnvoy.OverridingModelDefinitionType);
            if (activeEnvoy == changedEnvoy)
            {
                NotifyActiveFileChanged(changedEnvoy.OverridingModelDefinitionType, changedEnvoy);
            }
        }

        public event EventHandler<ActiveFileChangedEventArgs>? ActiveFileChanged;

        private void NotifyActiveFileChanged(BindingKeyword modelDefinitionType,  Envoy? activeFileEnvoy)
        {
            // Handlers run synchronously on the calling thread; a null envoy means the type was
            // cleared.
            ActiveFileChanged?.Invoke(this, new ActiveFileChangedEventArgs(modelDefinitionType, activeFileEnvoy));
        }

        /// <summary>
        /// Cleared types keep their key with a null value instead of being removed.
        /// </summary>
        private readonly Dictionary<BindingKeyword, Envoy?> _activeFileEnvoyPerModelDefinitionType = new Dictionary<BindingKeyword, Envoy?>();
    }
}
