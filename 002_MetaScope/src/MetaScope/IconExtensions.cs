/*
 * Converts a System.Drawing icon into a WPF ImageSource by building a bitmap source from the
 * icon's native handle, covering the whole icon at its own size.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MetaScope
{
    public static class IconExtensions
    {
        public static ImageSource ToImageSource(this Icon icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
