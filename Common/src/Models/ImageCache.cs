/*
 * Copies a bitmap's pixels into a byte array once, so later colour and brightness lookups read the
 * array instead of the bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Common.Models
{
    /// <summary>
    /// Кеш пикселей изображения
    /// </summary>
    public class ImageCache
    {
        public int Width { get; }
        public int Height { get; }

        private readonly byte[] pixelValues;
        private readonly int stride;

        public ImageCache(Bitmap bmp)
        {
            Width = bmp.Width;
            Height = bmp.Height;

            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            // Locking as Format32bppArgb makes every pixel four bytes, stored in memory as blue,
            // green, red, alpha.
            BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            stride = bmpData.Stride;
            int bytes = Math.Abs(bmpData.Stride) * bmp.Height;
            pixelValues = new byte[bytes];

            // After the copy the bitmap is unlocked and no longer needed by this cache.
            Marshal.Copy(bmpData.Scan0, pixelValues, 0, bytes);
            bmp.UnlockBits(bmpData);
        }

        /// <summary>
        /// Работает как Bitmap.GetPixel(x,y)
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            // Rows are stride bytes apart, which can be more than Width·4; x must be in 0..Width−1
            // and y in 0..Height−1.
            int index = y * stride + x * 4;
            byte b = pixelValues[index + 0];
            byte g = pixelValues[index + 1];
            byte r = pixelValues[index + 2];
            byte a = pixelValues[index + 3];
            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        ///  Яркость в этом пикселе
        /// </summary>
        public float GetBrightnessAt(int x, int y)
        {
            // Color.GetBrightness returns lightness in the range 0..1.
            return GetPixel(x, y).GetBrightness();
        }
    }
}
