using System.Threading.Tasks;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Defines an instrument picker that supports a custom unified picker implementation.
    /// </summary>
    public interface IUnifiedPickerWithCustomizerSupport
    {
        /// <summary>
        /// Gets the picker customizer.
        /// </summary>
        public IUnifiedPickerCustomizer PickerCustomizer { get; }

        /// <summary>
        /// Allows the picker and customizer to select or create a picker context, such as an open project.
        /// </summary>
        public Task SelectPickerContextAsync(DocumentEditSite contextEditSite);
    }
}
