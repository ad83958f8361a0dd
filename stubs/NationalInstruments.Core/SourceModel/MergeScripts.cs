// Stands in for the host framework's clipboard merge scripts (NationalInstruments.ExecutionFramework): the merge
// scripts an envoy service provides per clipboard format, filtered on request; the drag-and-drop placeholders put
// in place of a document that is still loading (each later asked for the merge script that replaces it), which the
// host makes and stores as their merge script; a panel label's attached flag (NationalInstruments.PanelCommon);
// and render data (a placeholder's): a nine-grid vector image named by a resource of a type's assembly, or an image.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.ExecutionFramework
{
    public sealed class MergeScriptData
    {
        public MergeScriptData(string mergeScript, string clipboardDataFormat)
        {
            MergeScript = mergeScript;
            ClipboardDataFormat = clipboardDataFormat;
        }

        public string MergeScript { get; }

        public string ClipboardDataFormat { get; }
    }

    public interface IMergeScriptFilter
    {
        bool Accepts(MergeScriptData mergeScriptData);
    }

    public interface IProvideMergeScriptData
    {
        IEnumerable<MergeScriptData> MergeScriptData { get; }

        Task<IEnumerable<MergeScriptData>> GetFilteredMergeScriptsAsync(IMergeScriptFilter filter);
    }

    public static class MergeScriptDataExtensions
    {
        public static Task<IEnumerable<MergeScriptData>> GetFilteredMergeScriptsAsync(this IEnumerable<MergeScriptData> mergeScripts, IMergeScriptFilter filter) =>
            Task.FromResult<IEnumerable<MergeScriptData>>(mergeScripts.Where(filter.Accepts).ToList());
    }

    /// <summary>Content that stands in for a document still loading, until its replacement merge script is asked for.</summary>
    public abstract class DragDropPlaceholderModel : Content
    {
        public ICompositionHost Host { get; set; }

        public Envoy OriginatingEnvoy { get; set; }

        public abstract RenderDataCollection RenderData { get; }

        public abstract string GetReplacementMergeScript();
    }

    /// <summary>A placeholder shown on a panel.</summary>
    public abstract class DragDropPlaceholderVisualModel : DragDropPlaceholderModel
    {
    }

    public static class DragDropPlacementHelpers
    {
        /// <summary>Makes the placeholder of an unloaded document for a target, and its merge script.</summary>
        public static MergeScriptData CreatePlaceholderForUnloadedDocument(ICompositionHost host, string clipboardDataFormat, string targetName, Envoy envoy, Func<DragDropPlaceholderModel> createPlaceholder)
        {
            var placeholder = createPlaceholder();
            placeholder.Host = host;
            placeholder.OriginatingEnvoy = envoy;
            return new MergeScriptData(SourceFile.Save(placeholder).ToString(), clipboardDataFormat);
        }
    }
}

namespace NationalInstruments.PanelCommon.SourceModel
{
    public static class PanelLabel
    {
        private static readonly ConditionalWeakTable<Element, object> WithoutLabel = new ConditionalWeakTable<Element, object>();

        public static void SetShouldGetLabel(Element element, bool shouldGetLabel)
        {
            WithoutLabel.Remove(element);
            if (!shouldGetLabel)
            {
                WithoutLabel.Add(element, null);
            }
        }
    }
}

namespace NationalInstruments.Core
{
    public sealed class RenderDataCollection : System.Collections.IEnumerable
    {
        private readonly List<object> renderData;

        public RenderDataCollection(params object[] renderData)
        {
            this.renderData = renderData.ToList();
        }

        public IReadOnlyList<object> RenderData => renderData;

        public void Add(object data) => renderData.Add(data);

        public System.Collections.IEnumerator GetEnumerator() => renderData.GetEnumerator();
    }

    public sealed class NineGridData
    {
        // Held as objects so that render data loads where WPF's PresentationCore and PresentationFramework do not (Mono).
        private object imageSource;
        private object verticalAlignment;

        public VectorImage VectorSource { get; set; }

        public System.Windows.Media.ImageSource ImageSource
        {
            get => (System.Windows.Media.ImageSource)imageSource;
            set => imageSource = value;
        }

        public System.Windows.VerticalAlignment VerticalAlignment
        {
            get => (System.Windows.VerticalAlignment)(verticalAlignment ?? System.Windows.VerticalAlignment.Top);
            set => verticalAlignment = value;
        }
    }

    public sealed class VectorImage
    {
        public VectorImage(Assembly assembly, string resourceName)
        {
            Assembly = assembly;
            ResourceName = resourceName;
        }

        public Assembly Assembly { get; }

        public string ResourceName { get; }
    }

    public static class NineGridParsing
    {
        public static VectorImage LoadVectorImage(Type resourceKey, string resourceName) => new VectorImage(resourceKey.Assembly, resourceName);
    }
}
