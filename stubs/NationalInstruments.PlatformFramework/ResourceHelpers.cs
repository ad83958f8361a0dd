// Stands in for the host framework's NationalInstruments.ResourceHelpers: an image that a pack URI names among an
// assembly's WPF resources, read as a serialized (base64) string, and the image made from such a string; an image
// loaded by its path among a type's assembly's resources (as a platform image).
using System;
using System.IO;
using System.IO.Packaging;
using System.Resources;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NationalInstruments
{
    public static class ResourceHelpers
    {
        private const string Component = ";component/";

        /// <summary>The image in the resources of <paramref name="resourceType"/>'s assembly at the pack URI's path.</summary>
        public static string GetSerializedImageString(Type resourceType, string packUri, out Uri uri)
        {
            // Reading the pack scheme's name registers the scheme with Uri.
            _ = PackUriHelper.UriSchemePack;
            uri = new Uri(packUri, UriKind.Absolute);
            var assembly = resourceType.Assembly;
            var path = packUri.Substring(packUri.IndexOf(Component, StringComparison.OrdinalIgnoreCase) + Component.Length).ToLowerInvariant();
            using (var stream = new ResourceManager(assembly.GetName().Name + ".g", assembly).GetStream(path))
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return Convert.ToBase64String(bytes.ToArray());
            }
        }

        /// <summary>The image at the path among the WPF resources of <paramref name="resourceType"/>'s assembly.</summary>
        public static NationalInstruments.Core.PlatformImage LoadImage(Type resourceType, string path) =>
            new NationalInstruments.Core.PlatformImage(GetImageFromSerializedImageString(GetSerializedImageString(resourceType, $"pack://application:,,,/{resourceType.Assembly.GetName().Name};component/{path}", out _)));

        public static ImageSource GetImageFromSerializedImageString(string serializedImage)
        {
            return BitmapFrame.Create(new MemoryStream(Convert.FromBase64String(serializedImage)), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }
    }
}
