/*
 * Extension methods that resize System.Drawing bitmaps: stretch to an exact size, scale by a
 * ratio, fit proportionally within a box, or center a fitted image on a background. The other
 * overloads build on the width/height ScaleToSize, which draws into a new bitmap with high-quality
 * bicubic interpolation.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace PelroLor.Utils
{
    public static class BitmapScaleHelper
    {
        public static Bitmap ScaleToSize(this Bitmap bitmap, int width, int height)
        {
            // When the size already matches, the same instance is returned, so a caller that
            // disposes the result also disposes the input.
            if (bitmap.Width == width && bitmap.Height == height) return bitmap;
            Bitmap scaledBitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(scaledBitmap))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(bitmap, 0, 0, width, height);
            }
            return scaledBitmap;
        }
        public static Bitmap ScaleToSize(this Bitmap bitmap, Size size)
        {
            return ScaleToSize(bitmap, size.Width, size.Height);
        }
        public static Bitmap ScaleToSize(this Bitmap bitmap, float ratio)
        {
            // Ratio results are truncated, so a 101×50 bitmap at 0.5 becomes 50×25.
            return ScaleToSize(bitmap, (int)(bitmap.Width * ratio), (int)(bitmap.Height * ratio));
        }
        public static Bitmap ScaleProportional(this Bitmap bitmap, int width, int height)
        {
            float width2;
            float height2;
            // A zero width or height makes that side follow the other side's aspect ratio;
            // otherwise the image is fitted inside the box. For example, 400×200 into 100×100
            // gives 100/400×200 = 50 ≤ 100, so the result is 100×50.
            if (width.Equals(0))
            {
                width2 = (float)height / (float)bitmap.Size.Height * bitmap.Width;
                height2 = height;
            }
            else if (height.Equals(0))
            {
                width2 = width;
                height2 = (float)width / (float)bitmap.Size.Width * bitmap.Height;
            }
            else if ((float)width / (float)bitmap.Size.Width * bitmap.Size.Height <= height)
            {
                width2 = width;
                height2 = (float)width / (float)bitmap.Size.Width * bitmap.Height;
            }
            else
            {
                width2 = (float)height / (float)bitmap.Size.Height * bitmap.Width;
                height2 = height;
            }
            return bitmap.ScaleToSize((int)width2, (int)height2);
        }
        public static Bitmap ScaleToSize(this Bitmap bitmap, Color backgroundColor, int width, int height)
        {
            Bitmap scaledBitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(scaledBitmap))
            {
                graphics.Clear(backgroundColor);
                Bitmap resizedBitmap = bitmap.ScaleProportional(width, height);
                // Centers the fitted image: a 100×50 image on a 100×100 canvas is drawn at (0,25).
                var startingPoint = new Point((int)((width - resizedBitmap.Width) / 2M), (int)((height - resizedBitmap.Height) / 2M));
                graphics.DrawImage(resizedBitmap, startingPoint);
            }
            return scaledBitmap;
        }
    }
}
