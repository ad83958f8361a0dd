using Microsoft.Win32;
using NationalInstruments.InstrumentFramework.Document.Resources;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Pin map helpers for the user interface.
    /// </summary>
    internal static class PinMapUtilities
    {
        /// <summary>
        /// Lets the user pick a pin map file; null when the dialog is cancelled.
        /// </summary>
        public static string BrowseForPinMapFile()
        {
            var dialog = new OpenFileDialog
            {
                Filter = $"{Strings.PinMapFileExtensionName} (*.{Strings.PinMapExtension})|*.{Strings.PinMapExtension}|{Strings.PinMapAllFilesDescription} ({Strings.PinMapAnyExtension})|{Strings.PinMapAnyExtension}",
                CheckFileExists = true
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
