/*
 * Gives the plug-in's 16x16 icons as BitmapImage properties, each read from a PNG packed in the
 * plug-in assembly. Every property passes its own name to Load, so each name must match a file
 * under Resources/Images, and each read builds a new image.
 */
using System;
using System.Windows.Media.Imaging;

namespace NationalInstruments.InstrumentFramework.Document.Resources
{
    /// <summary>
    /// The plug-in's icons, read from its WPF resources (Resources/Images).
    /// </summary>
    internal static class Images
    {
        /// <summary>
        /// nameof yields "capturedataicon_16x16", so this reads
        /// Resources/Images/capturedataicon_16x16.png; renaming the property means renaming that
        /// file.
        /// </summary>
        public static BitmapImage capturedataicon_16x16 => Load(nameof(capturedataicon_16x16));

        public static BitmapImage capturescreenshoticon_16x16 => Load(nameof(capturescreenshoticon_16x16));

        public static BitmapImage editworkspaceicon_16x16 => Load(nameof(editworkspaceicon_16x16));

        public static BitmapImage emptyicon_16x16 => Load(nameof(emptyicon_16x16));

        public static BitmapImage exporttoteststand_16x16 => Load(nameof(exporttoteststand_16x16));

        public static BitmapImage tileviewicon_16x16 => Load(nameof(tileviewicon_16x16));

        public static BitmapImage sctviewicon_16x16 => Load(nameof(sctviewicon_16x16));

        public static BitmapImage deleteicon_16x16 => Load(nameof(deleteicon_16x16));

        public static BitmapImage duplicateicon_16x16 => Load(nameof(duplicateicon_16x16));

        public static BitmapImage showicon_16x16 => Load(nameof(showicon_16x16));

        public static BitmapImage hideicon_16x16 => Load(nameof(hideicon_16x16));

        public static BitmapImage filtericon_16x16 => Load(nameof(filtericon_16x16));

        /// <summary>
        /// Builds a WPF pack URI into the named assembly's resources, appending ".png" to the name
        /// given.
        /// </summary>
        private static BitmapImage Load(string name) =>
            new BitmapImage(new Uri($"pack://application:,,,/NationalInstruments.InstrumentFramework.Document.Plugin;component/Resources/Images/{name}.png"));
    }
}
