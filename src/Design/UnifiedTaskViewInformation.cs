using System.Diagnostics;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides information about the default <see cref="UnifiedTaskView"/>
    /// </summary>
    [DebuggerDisplay("{" + nameof(Name) + "}")]
    public sealed class UnifiedTaskViewInformation : DocumentEditControlViewModelInfo<UnifiedTaskViewModel, UnifiedTaskView>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnifiedTaskViewInformation"/> class.
        /// </summary>
        /// <param name="document">Document for this view information</param>
        public UnifiedTaskViewInformation(NationalInstruments.Shell.Document document)
            : base("NationalInstruments.InstrumentFramework.Document.Design.UnifiedTaskView", document, null, Resources.Strings.UnifiedTaskEditorControlName, string.Empty, string.Empty, string.Empty)
        {
        }
    }
}
