// Stands in for the host framework's message box (NationalInstruments.Core.NIMessageBox): this host has no
// window, so a message it is asked to show goes to the console's error stream.
using System;

namespace NationalInstruments.Core
{
    public static class NIMessageBox
    {
        public static void Show(string message, string caption = null)
        {
            Console.Error.WriteLine(caption == null ? message : caption + ": " + message);
        }
    }
}
