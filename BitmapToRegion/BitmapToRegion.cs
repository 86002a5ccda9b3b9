/*
 * Builds a Region from the pixels of a bitmap. Each row of 32-bit ARGB pixels is scanned, and
 * every horizontal run of pixels that belongs to the region becomes a one-pixel-tall rectangle in
 * a GraphicsPath. A pixel belongs when its packed value matches the colour key, or when it differs
 * from the key, depending on the mode.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace BitmapToRegion
{
    /// <summary>
    /// Builds a region from a bitmap, using a colour key to decide which pixels
    /// belong to the region.
    /// </summary>
    public class BitmapToRegion
    {
        private BitmapToRegion()
        {
            // blocks the constructor from being called
        }
        unsafe public static System.Drawing.Region Convert(Bitmap bitmap, Color transparencyKey, TransparencyMode mode)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException("Bitmap", "Bitmap cannot be null!");
            }

            bool keyIsOpaque = mode == TransparencyMode.ColorKeyOpaque;

            // Image width/height in pixels
            GraphicsUnit unit = GraphicsUnit.Pixel;
            RectangleF bounds = bitmap.GetBounds(ref unit);
            Rectangle r = new Rectangle((int)bounds.Left,
                                        (int)bounds.Top,
                                        (int)bounds.Width,
                                        (int)bounds.Height);

            // Transparency key
            uint key = ((uint)transparencyKey.A << 24) |
                       ((uint)transparencyKey.R << 16) |
                       ((uint)transparencyKey.G << 8) |
                       ((uint)transparencyKey.B);

            // Lock the bitmap's bits
            BitmapData bitmapData = bitmap.LockBits(r, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // The key is packed A, R, G, B from the high byte to the low byte. That is how a
            // Format32bppArgb pixel reads as a uint, so Magenta (255, 255, 0, 255) becomes
            // 0xFFFF00FF and can be compared directly with *bits.
            uint* bits = (uint*)bitmapData.Scan0.ToPointer();

            int h = (int)bounds.Height;
            int w = (int)bounds.Width;
            GraphicsPath path = new GraphicsPath();
            for (int y = 0; y < h; y++)
            {
                // Keeps the start of the row, so the next row is reached by moving Stride bytes
                // from it; Stride may be wider than Width * 4.
                byte* p = (byte*)bits;
                for (int x = 0; x < w; x++)
                {
                    // The XOR flips the test. In ColorKeyOpaque mode a pixel is kept when it
                    // equals the key; in any other mode it is kept when it differs.
                    if (!(keyIsOpaque ^ (*bits == key)))
                    {
                        int x0 = x;
                        while (x < w && !(keyIsOpaque ^ (*bits == key)))
                        {
                            x++;
                            bits++;
                        }
                        // A run that starts at x0 = 3 and stops at x = 7 adds Rectangle(3, y, 4,
                        // 1).
                        path.AddRectangle(new Rectangle(x0, y, x - x0, 1));
                    }
                    bits++;
                }
                bits = (uint*)(p + bitmapData.Stride);
            }

            Region region = new Region(path);
            path.Dispose();
            bitmap.UnlockBits(bitmapData);
            return region;
        }
    }
}
