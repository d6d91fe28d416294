/*
 * Loads an image embedded in this assembly as a Bitmap, a WPF BitmapFrame or an Icon, picking the
 * loader by the requested type.
 */
using Ixviro.Media;
using Ixviro.Cooltweak.Configuration.Resources;
using System.Reflection;
using Ixviro.Core.Exceptions;
using Ixviro.Core;

namespace Ixviro.Cooltweak.Configuration.Resources {
    public static class ResourceManager {
        public static T LoadEmbededImage<T>(string internalPath) where T : class {
            System.IO.Stream iStream;
            if (string.IsNullOrEmpty(internalPath)) throw new InvalidArgumentException("internalPath", "Required and defined on entry.");
            // The resource name is this class's namespace plus the dotted internal path, e.g.
            // "Ixviro.Cooltweak.Configuration.Resources.Images.logo.png" for "Images.logo.png".
            iStream = typeof(ResourceManager).Assembly.GetManifestResourceStream(string.Format("{0}.{1}", typeof(ResourceManager).Namespace, internalPath));

            // Types are matched exactly, so a subclass or any other type falls through to the
            // exception at the end.
            if (typeof(T) == typeof(System.Drawing.Bitmap)) {
                return System.Drawing.Image.FromStream(iStream) as T;
            }
            else if (typeof(T) == typeof(System.Windows.Media.Imaging.BitmapFrame)) {
                return System.Windows.Media.Imaging.BitmapFrame.Create(iStream) as T;
            }
            else if (typeof(T) == typeof(System.Drawing.Icon)) {
                return new System.Drawing.Icon(iStream) as T;
            }

            throw new InvalidArgumentException("T", string.Format("No resource loader provided for type : {0}", typeof(T)));
        }
    }
}
