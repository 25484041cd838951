/*
 * Draws an image button onto a back buffer, either straight from imaging objects or from bitmaps
 * that Cache prepares once. Cache blends the wallpaper area under the button with the normal and
 * pressed images. When an image is wider than the button's shape allows and animation is on, Cache
 * treats it as a horizontal strip of frames. Draw picks the disabled image, the cached normal or
 * pressed bitmap, or a direct draw, and steps the frame index as ticks pass. Cache must run after
 * the position, Width and Height are set, since every size is taken from them.
 */
using System;
using MellaFen;

namespace MellaFen
{
    public class AButton : MellaFen.AControl
    {
        /// <summary>
        /// The normal image. Image_p is shown while pressed and Image_d while disabled. Draw
        /// returns at once when Image is null.
        /// </summary>
        public IImage Image;
        public IImage Image_p;
        public IImage Image_d;
        /// <summary>
        /// Built once by Cache; Cache does nothing more while CachedBmp is set.
        /// </summary>
        private System.Drawing.Bitmap CachedBmp = null;
        private System.Drawing.Bitmap CachedBmp_p = null;
        private System.Drawing.Bitmap CachedBmp_d = null;
        /// <summary>
        /// Index of the frame Draw shows for the normal and pressed strips; each wraps to 0 on
        /// reaching Frames or Frames_p.
        /// </summary>
        private int FramesCounter = 0;
        private int FramesCounter_p = 0;
        private int FrameWidth = 0;
        private int FrameWidth_p = 0;
        /// <summary>
        /// Tick of the last frame step, shared by the normal and pressed strips.
        /// </summary>
        private int LastTick = 0;
        public bool Animated = true;
        /// <summary>
        /// Frame counts, and frame widths in image pixels, set by CheckMulti.
        /// </summary>
        private int Frames = 1;
        private int Frames_p = 1;
        public int FrameTime = 100;
        public int FrameTime_p = 100;
        /// <summary>
        /// Image height divided by button height, the factor from button pixels to image pixels; it
        /// stays 1 until CheckMulti runs.
        /// </summary>
        private double Ratio = 1;
        private double Ratio_p = 1;

        #region Disposable methods

        /// <summary>
        /// Runs for both Dispose() and finalization. The null checks make a repeat call a no-op,
        /// which matters because the base finalizer calls Dispose(false) again after this one.
        /// </summary>
        override protected void Dispose(bool disposing)
        {
            if (CachedBmp != null)
            {
                CachedBmp.Dispose();
                CachedBmp = null;
            }
            if (CachedBmp_p != null)
            {
                CachedBmp_p.Dispose();
                CachedBmp_p = null;
            }
            if (CachedBmp_d != null)
            {
                CachedBmp_d.Dispose();
                CachedBmp_d = null;
            }
            base.Dispose(disposing);
        }

        ~AButton()
        {
            Dispose(false);
        }
        #endregion

        public AButton()
        {
            // Animation is switched off when the executing assembly's name, lowercased, is
            // "galarm".
            string ex = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            if (ex.ToLower() == "galarm")
            {
                Animated = false;
            }
        }
        /// <summary>
        /// Works out the frame layout of the normal and pressed images. Example: a 480x60 image on
        /// an 80x30 button gives Ratio 2. Since 480 exceeds 80*2, Frames = 480/160 = 3 and
        /// FrameWidth = 160. An image no wider than Width*Ratio, or any image when animation is
        /// off, is one frame of its full width.
        /// </summary>
        private void CheckMulti()
        {
            ImageInfo inf;
            Image.GetImageInfo(out inf);
            Ratio = (double)inf.Height / (double)Height;            
            // width
            if (inf.Width > Width * Ratio && Animated)
            {
                Frames = (int)((double)inf.Width / (double)(Width * Ratio) + 0.5);
                FrameWidth = (int)((double)Width * Ratio + 0.5);
            }
            else
            {
                Frames = 1;
                FrameWidth = (int)inf.Width;
            }

            // Without a pressed image, Frames_p, FrameWidth_p and Ratio_p keep their earlier
            // values.
            if (Image_p != null)
            {
                ImageInfo inf_p;
                Image_p.GetImageInfo(out inf_p);
                Ratio_p = (double)inf_p.Height / (double)Height;
                // width
                if (inf_p.Width > Width * Ratio_p && Animated)
                {
                    Frames_p = (int)((double)inf_p.Width / (double)(Width * Ratio_p) + 0.5);
                    FrameWidth_p = (int)((double)Width * Ratio_p + 0.5);
                }
                else
                {
                    Frames_p = 1;
                    FrameWidth_p = (int)inf_p.Width;
                }
            }
            
        }
        /// <summary>
        /// Wallpaper must hold the background in the same coordinates as Rectangle, because the
        /// button's own rectangle is the area copied from it.
        /// </summary>
        public void Cache(System.Drawing.Bitmap Wallpaper)
        {
            if (CachedBmp == null)
            {
                if (Animated)
                {
                    // A failing CheckMulti is retried once. If both tries fail, the frame fields
                    // keep their previous values.
                    try
                    {
                        CheckMulti();
                    }
                    catch
                    {
                        try
                        {
                            CheckMulti();
                        }
                        catch
                        {
                        }
                    }

                    ImageInfo inf;
                    Image.GetImageInfo(out inf);
                    // The bitmap holds the whole strip scaled to button height: the 480x60 example
                    // gives 480/2 = 240 by 30, with three 80-pixel slots.
                    CachedBmp = ABmp.ABitmap.Bmp(((int)((double)inf.Width / Ratio + 0.5)), Height);
                    using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(CachedBmp))
                    {
                        // Copies the background under the button into every frame slot, so
                        // transparent parts of each frame show it. Slot x is
                        // i*FrameWidth/Ratio: 0, 80, 160 in the example.
                        for (int i = 0; i < Frames; i++)
                        {
                            gr.DrawImage(Wallpaper, new System.Drawing.Rectangle((int)(i * FrameWidth / Ratio + 0.5), 0, (int)(FrameWidth / Ratio + 0.5), Height),
                                Rectangle, System.Drawing.GraphicsUnit.Pixel);
                        }
                        // The whole image is drawn through a device context over the full bitmap
                        // and scaled to its size, so each frame lands on its slot. The HDC has to
                        // be released before gr is disposed.
                        IntPtr hdc = gr.GetHdc();
                        System.Drawing.Rectangle rc = new System.Drawing.Rectangle(0, 0, CachedBmp.Width, CachedBmp.Height);
                        Image.Draw(hdc, ref rc, null);
                        gr.ReleaseHdc(hdc);
                    }

                    if (Image_p != null)
                    {
                        ImageInfo inf_p;
                        Image_p.GetImageInfo(out inf_p);
                        CachedBmp_p = ABmp.ABitmap.Bmp(((int)((double)inf_p.Width / Ratio_p + 0.5)), Height);
                        using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(CachedBmp_p))
                        {
                            for (int i = 0; i < Frames_p; i++)
                            {
                                gr.DrawImage(Wallpaper, new System.Drawing.Rectangle((int)(i * FrameWidth_p / Ratio_p + 0.5), 0, (int)(FrameWidth_p / Ratio_p + 0.5), Height),
                                    Rectangle, System.Drawing.GraphicsUnit.Pixel);
                            }
                            IntPtr hdc = gr.GetHdc();
                            System.Drawing.Rectangle rc = new System.Drawing.Rectangle(0, 0, CachedBmp_p.Width, CachedBmp_p.Height);
                            Image_p.Draw(hdc, ref rc, null);
                            gr.ReleaseHdc(hdc);
                        }
                    }

                }
                else
                {
                    // Without animation, one Width x Height bitmap holds the wallpaper and the
                    // whole image scaled to the button.
                    CachedBmp = ABmp.ABitmap.Bmp(Width, Height);
                    using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(CachedBmp))
                    {
                        gr.DrawImage(Wallpaper, new System.Drawing.Rectangle(0, 0, Width, Height),
                            Rectangle, System.Drawing.GraphicsUnit.Pixel);
                        IntPtr hdc = gr.GetHdc();
                        System.Drawing.Rectangle rc = new System.Drawing.Rectangle(0, 0, Width, Height);
                        Image.Draw(hdc, ref rc, null);
                        gr.ReleaseHdc(hdc);
                    }
                    if (Image_p != null)
                    {
                        CachedBmp_p = ABmp.ABitmap.Bmp(Width, Height);
                        using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(CachedBmp_p))
                        {
                            gr.DrawImage(Wallpaper, new System.Drawing.Rectangle(0, 0, Width, Height),
                                Rectangle, System.Drawing.GraphicsUnit.Pixel);
                            IntPtr hdc = gr.GetHdc();
                            System.Drawing.Rectangle rc = new System.Drawing.Rectangle(0, 0, Width, Height);
                            Image_p.Draw(hdc, ref rc, null);
                            gr.ReleaseHdc(hdc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// MouseMoveTop shifts the button vertically. The cases are tried in order: disabled image,
        /// cached normal when not pressed, cached pressed when pressed, then a direct draw. When
        /// pressed without a cached pressed bitmap, the last branch draws Image_p, or Image if
        /// there is no Image_p.
        /// </summary>
        public void Draw(System.Drawing.Graphics myBackBufferGraphics, IntPtr hdc, int MouseMoveTop)
        {
            if (Image == null)
                return;
            // The third and fourth values here are the right and bottom edges, not a width and
            // height. The cached branches build their own rectangles.
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(this.Left, this.Top + MouseMoveTop,
                this.Left + this.Width, this.Height + this.Top + MouseMoveTop);
            if (Disabled && Image_d != null)
            {
                Image_d.Draw(hdc, ref rect, null);
            }
            else if (CachedBmp != null && !Pressed)
            {
                if (Animated)
                {
                    // The source is the slot of frame FramesCounter. In the example, frame 2 reads
                    // from x 160 with width 80 and is scaled onto the Width x Height button.
                    System.Drawing.Rectangle rect2 = new System.Drawing.Rectangle((int)(FramesCounter * FrameWidth / Ratio + 0.5), 0, (int)(FrameWidth / Ratio + 0.5), CachedBmp.Height);
                    myBackBufferGraphics.DrawImage(CachedBmp,
                                    new System.Drawing.Rectangle(Left, Top + MouseMoveTop, Width, Height), rect2, System.Drawing.GraphicsUnit.Pixel);

                    // At most one frame step happens per Draw, so the animation speed also depends
                    // on how often Draw is called.
                    if (System.Environment.TickCount - LastTick >= FrameTime)
                    {
                        FramesCounter++;
                        if (FramesCounter >= Frames)
                            FramesCounter = 0;
                        LastTick = System.Environment.TickCount;
                    }
                }
                else
                {
                    // Non-animated bitmaps are Width x Height, so this copy is one to one.
                    myBackBufferGraphics.DrawImage(CachedBmp,
                                    new System.Drawing.Rectangle(Left, Top + MouseMoveTop, Width, Height), new System.Drawing.Rectangle(0, 0, Width, Height), System.Drawing.GraphicsUnit.Pixel);
                }
            }
            else if (CachedBmp_p != null && Pressed)
            {
                if (Animated)
                {
                    System.Drawing.Rectangle rect2 = new System.Drawing.Rectangle((int)(FramesCounter_p * FrameWidth_p / Ratio_p + 0.5), 0, (int)(FrameWidth_p / Ratio_p + 0.5), CachedBmp_p.Height);
                    myBackBufferGraphics.DrawImage(CachedBmp_p,
                                    new System.Drawing.Rectangle(Left, Top + MouseMoveTop, Width, Height), rect2, System.Drawing.GraphicsUnit.Pixel);


                    // Shares LastTick with the normal strip, so the timing carries over when the
                    // pressed state changes.
                    if (System.Environment.TickCount - LastTick >= FrameTime_p)
                    {
                        FramesCounter_p++;
                        if (FramesCounter_p >= Frames_p)
                            FramesCounter_p = 0;


                        LastTick = System.Environment.TickCount;
                    }
                }
                else
                {
                    myBackBufferGraphics.DrawImage(CachedBmp_p,
                                    new System.Drawing.Rectangle(Left, Top + MouseMoveTop, Width, Height), new System.Drawing.Rectangle(0, 0, Width, Height), System.Drawing.GraphicsUnit.Pixel);
                }
            }
            else
            {
                // Errors from the imaging draw are ignored.
                try
                {
                    if (!Pressed || Image_p == null)
                    {
                        Image.Draw(hdc, ref rect, null);
                    }
                    else if (Pressed && Image_p != null)
                    {
                        Image_p.Draw(hdc, ref rect, null);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
