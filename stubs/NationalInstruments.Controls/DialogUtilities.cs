// Stands in for the host framework's NationalInstruments.Core.DialogUtilities: the shell's directory picker.
using System.Windows.Forms;

namespace NationalInstruments.Core
{
    public static class DialogUtilities
    {
        /// <summary>Lets the user pick a directory; the initial one when the dialog is cancelled.</summary>
        public static string BrowseForDirectory(string prompt, string initialDirectory)
        {
            using (var dialog = new FolderBrowserDialog { Description = prompt, SelectedPath = initialDirectory })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : initialDirectory;
            }
        }
    }
}
