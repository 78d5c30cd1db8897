// Stand-in for the ImageUnsharpMask sample's ExtBitmap: the two calls AnGdalNet makes, written anew on System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace ImageUnsharpMask
{
    public static class ExtBitmap
    {
        /// <summary>Draws the image scaled to fit, centred, on a transparent square canvas of the given side.</summary>
        public static Bitmap CopyToSquareCanvas(Bitmap sourceBitmap, int canvasWidthLenght)
        {
            float ratio = (float)canvasWidthLenght / Math.Max(sourceBitmap.Width, sourceBitmap.Height);
            int w = (int)Math.Round(sourceBitmap.Width * ratio), h = (int)Math.Round(sourceBitmap.Height * ratio);
            Bitmap canvas = new Bitmap(canvasWidthLenght, canvasWidthLenght, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(canvas))
            {
                g.Clear(Color.Transparent);
                g.DrawImage(sourceBitmap, new Rectangle((canvasWidthLenght - w) / 2, (canvasWidthLenght - h) / 2, w, h));
            }
            return canvas;
        }

        /// <summary>Unsharp mask: each colour channel becomes p + factor * (p - mean of its 5x5 neighbourhood), clamped.</summary>
        public static Bitmap UnsharpMean5x5(Bitmap sourceBitmap, float factor)
        {
            int width = sourceBitmap.Width, height = sourceBitmap.Height;
            byte[] src = ReadPixels(sourceBitmap);
            byte[] dst = (byte[])src.Clone();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    for (int c = 0; c < 3; c++)
                    {
                        int sum = 0;
                        for (int dy = -2; dy <= 2; dy++)
                            for (int dx = -2; dx <= 2; dx++)
                            {
                                int nx = Math.Min(width - 1, Math.Max(0, x + dx)), ny = Math.Min(height - 1, Math.Max(0, y + dy));
                                sum += src[(ny * width + nx) * 4 + c];
                            }
                        int i = (y * width + x) * 4 + c;
                        float value = src[i] + factor * (src[i] - sum / 25f);
                        dst[i] = (byte)Math.Min(255, Math.Max(0, Math.Round(value)));
                    }
            Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData data = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
                Marshal.Copy(dst, y * width * 4, data.Scan0 + y * data.Stride, width * 4);
            result.UnlockBits(data);
            // Handed back decoded from PNG: libgdiplus takes property items (the caller copies EXIF) only on decoded images.
            MemoryStream png = new MemoryStream();
            result.Save(png, ImageFormat.Png);
            return new Bitmap(png);
        }

        static byte[] ReadPixels(Bitmap bitmap)
        {
            int width = bitmap.Width, height = bitmap.Height;
            byte[] pixels = new byte[width * height * 4];
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
                Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width * 4, width * 4);
            bitmap.UnlockBits(data);
            return pixels;
        }
    }
}
