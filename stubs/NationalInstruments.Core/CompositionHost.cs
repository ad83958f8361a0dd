// Stands in for the host shell's MEF composition host (NationalInstruments.Composition.ICompositionHost):
// a thin layer over a System.ComponentModel.Composition container that also exports itself. Its UI thread is
// the thread that made it.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Threading;

namespace NationalInstruments.Composition
{
    public interface ICompositionHost
    {
        T GetSharedExportedValue<T>();

        IEnumerable<T> GetSharedExportedValues<T>();

        void SatisfyImportsOnce(object part);

        void ComposeParts(params object[] parts);

        /// <summary>Whether the caller runs on the host's UI thread.</summary>
        bool CheckAccess();
    }

    public class CompositionHost : ICompositionHost
    {
        private readonly Thread uiThread = Thread.CurrentThread;

        public CompositionHost(ComposablePartCatalog catalog)
        {
            Container = new CompositionContainer(catalog);
            Container.ComposeExportedValue<ICompositionHost>(this);
        }

        public CompositionContainer Container { get; }

        public T GetSharedExportedValue<T>() => Container.GetExportedValueOrDefault<T>();

        public IEnumerable<T> GetSharedExportedValues<T>() => Container.GetExportedValues<T>();

        public void SatisfyImportsOnce(object part) => Container.SatisfyImportsOnce(part);

        public void ComposeParts(params object[] parts) => Container.ComposeParts(parts);

        public bool CheckAccess() => Thread.CurrentThread == uiThread;
    }
}
