using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Elsavex.Controls
{
    /// <summary>
    /// Cursors drawn from WPF elements.
    /// </summary>
    public static class CursorHelper
    {
        [DllImport("user32.dll")]
        private static extern IntPtr LoadCursor(IntPtr instance, IntPtr cursorName);

        // An Image of the system cursor with that id (32512: the arrow)
        public static Image NativeCursorToBitmap(int id)
        {
            Image image = new Image();
            image.Source = Imaging.CreateBitmapSourceFromHIcon(LoadCursor(IntPtr.Zero, (IntPtr)id), Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            image.Width = image.Source.Width;
            image.Height = image.Source.Height;
            return image;
        }

        // Renders the element into a cursor with that hot spot (a .cur file holding one PNG image)
        public static Cursor CreateCursor(UIElement element, int hotX, int hotY)
        {
            // A detached element has no size or layout until it is measured and arranged. Without
            // these two calls RenderTargetBitmap would draw nothing.
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(element.DesiredSize));
            // Sizes are rounded up so a fractional size is not clipped; for example, 44.2 becomes
            // 45 pixels.
            int width = (int)Math.Ceiling(element.DesiredSize.Width);
            int height = (int)Math.Ceiling(element.DesiredSize.Height);
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            MemoryStream png = new MemoryStream();
            encoder.Save(png);

            MemoryStream cursor = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(cursor);
            writer.Write((short)0);             // reserved
            writer.Write((short)2);             // type: cursor
            writer.Write((short)1);             // image count
            // A byte only holds 0 to 255. A size of 256 wraps to 0, which the format reads as 256,
            // and anything larger keeps only its low byte.
            writer.Write((byte)width);          // 0 stands for 256
            writer.Write((byte)height);
            writer.Write((byte)0);              // palette size
            writer.Write((byte)0);              // reserved
            writer.Write((short)hotX);
            writer.Write((short)hotY);
            writer.Write((int)png.Length);
            // 22 is the 6-byte file header plus one 16-byte directory entry.
            writer.Write(22);                   // image offset: after this header
            writer.Write(png.ToArray());
            // The stream is rewound so Cursor reads the file from its first byte.
            cursor.Position = 0;
            return new Cursor(cursor);
        }
    }
}
