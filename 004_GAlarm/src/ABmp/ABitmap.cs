/*
 * Creates GDI+ bitmaps and retries when they run out of memory. Each retrying overload tries up to
 * MaxIterations times, forcing a garbage collection and waiting for finalizers between attempts,
 * and returns null if every attempt fails. The overloads cover blank bitmaps, clones, files
 * (optionally scaled), streams and images. The file-scaling overload builds on the blank-bitmap
 * overload, and the MellaFen.IImage overload renders into a blank bitmap through a device context.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ABmp
{
    internal class ABitmap
    {
        /// <summary>
        /// Attempt cap shared by every retrying overload; with 50, an allocation that keeps failing
        /// causes 50 collections before null is returned.
        /// </summary>
        static int MaxIterations = 50;

        public static Bitmap Bmp(int width, int height, PixelFormat pf)
        {
            int iter = 0;
            while (iter < MaxIterations)
            {
                try
                {
                    // The counter advances inside the try, so a failed attempt still counts toward
                    // the cap.
                    iter++;
                    Bitmap bmp = new Bitmap(width, height, pf);
                    return bmp;
                }
                catch (OutOfMemoryException)
                {
                    // Collecting and then waiting for finalizers releases GDI+ memory held by
                    // unreachable bitmaps whose finalizers have not yet run, so the next attempt
                    // may succeed.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            // Reached only after every attempt threw OutOfMemoryException, so callers must handle
            // null.
            return null;
        }

        public static Bitmap Bmp(int width, int height)
        {
            int iter = 0;
            while (iter < MaxIterations)
            {
                try
                {
                    iter++;
                    Bitmap bmp = new Bitmap(width, height);
                    return bmp;
                }
                catch (OutOfMemoryException)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            return null;
        }

        public static Bitmap Bmp(Bitmap bmp)
        {
            int iter = 0;
            while (iter < MaxIterations)
            {
                try
                {
                    iter++;
                    // Clone returns object, hence the cast; exceptions other than
                    // OutOfMemoryException propagate to the caller.
                    Bitmap b = (Bitmap)bmp.Clone();
                    return b;
                }
                catch (OutOfMemoryException)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            return null;
        }

        public static Bitmap Bmp(string fn)
        {
            // Zero dimensions select loading the file at its own size.
            return Bmp(fn, 0, 0);
        }

        public static Bitmap Bmp(string fn, int Width, int Height)
        {
            int iter = 0;
            while (iter < MaxIterations)
            {
                try
                {
                    iter++;
                    // Either dimension being zero disables scaling; for example (fn, 0, 240) loads
                    // the file at its native size.
                    if (Width == 0 || Height == 0)
                    {
                        return new Bitmap(fn);
                    }
                    else
                    {
                        // The target is allocated through the retrying blank-bitmap overload, and
                        // the file is then stretched to fill it; a 640x480 file drawn into 320x240
                        // is halved on each axis.
                        Bitmap bmp = ABitmap.Bmp(Width, Height);
                        Graphics g = Graphics.FromImage(bmp);
                        // On failure the catch disposes the Graphics and the target and rethrows,
                        // so an OutOfMemoryException reaches the outer handler and the whole
                        // scaled load is retried from scratch.
                        try
                        {
                            Bitmap org = new Bitmap(fn);
                            try
                            {
                                // The full source rectangle is mapped onto the full destination
                                // rectangle, so aspect ratio is not preserved.
                                g.DrawImage(org,
                                    new Rectangle(0, 0, bmp.Width, bmp.Height),
                                    new Rectangle(0, 0, org.Width, org.Height), GraphicsUnit.Pixel);
                            }
                            finally { if (org != null) org.Dispose(); }
                        }
                        catch { g.Dispose(); g = null; bmp.Dispose(); throw; }
                        finally { if (g != null) g.Dispose(); }
                        // Only the Graphics and the loaded source are released here; the caller
                        // owns the returned bitmap.
                        return bmp;
                    }
                }
                catch (OutOfMemoryException)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            return null;
        }

        public static Bitmap Bmp(Stream str)
        {
            int iter = 0;
            while (iter < MaxIterations)
            {
                try
                {
                    iter++;
                    Bitmap b = new Bitmap(str);
                    return b;
                }
                catch (OutOfMemoryException)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            return null;
        }

        public static Bitmap Bmp(Image img)
        {
            int iter = 0;
            while (iter < MaxIterations)
            {
                try
                {
                    iter++;
                    Bitmap b = new Bitmap(img);
                    return b;
                }
                catch (OutOfMemoryException)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            return null;
        }

        public static Bitmap Bmp(MellaFen.IImage png)
        {
            MellaFen.ImageInfo info;
            png.GetImageInfo(out info);
            // The bitmap size is taken from the image's own info before anything is drawn.
            Bitmap bmp = ABitmap.Bmp((int)info.Width, (int)info.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // The image draws through a raw device context, which must be released before the
                // Graphics is disposed by the using block.
                IntPtr ip = g.GetHdc();
                Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                png.Draw(ip, ref rect, null);
                g.ReleaseHdc(ip);
            }
            return bmp;
        }
    }
}
