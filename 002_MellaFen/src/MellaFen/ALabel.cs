/*
 * A label that draws its text in a StringFormat box on the back buffer. With AutoSize, every
 * change of text or size refits fnt, starting from origFnt. A vertically centred label is fitted
 * to one line height, any other to the whole box. TooLong and TrimLeft use wrapped height to test
 * and shorten text longer than one line. Measuring needs Owner, and each call takes a fresh
 * Graphics that GetTextHeight disposes.
 */
using System;
using System.Collections.Generic;

namespace MellaFen
{
    public class ALabel : MellaFen.AControl
    {
        /// <summary>
        /// Keeps the font at its set size, so refitting always starts from that size rather than
        /// from an already shrunk font.
        /// </summary>
        public System.Drawing.Font origFnt;
        public System.Drawing.Font fnt;
        private string text = "";
        public bool AutoSize = false;
        private System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
       
        public ALabel()
        {            
            fnt = new System.Drawing.Font("Tahoma", 10, System.Drawing.FontStyle.Bold);
            origFnt = (System.Drawing.Font)fnt.Clone();
            SizeChanged+=new SizeChangedHandler(ALabel_SizeChanged);
        }

        /// <summary>
        /// Raised by the Width, Height and Rectangle setters. Errors such as a null Owner are
        /// ignored, and fnt keeps its old value.
        /// </summary>
        void ALabel_SizeChanged(object sender)
        {            
            try
            {
                if (AutoSize && text.Trim().Length > 0)
                {
                    // A middle-aligned label is fitted to one line, the height of "Lg" in origFnt
                    // capped at Height. Only the alignment at the time of the change counts, so
                    // set VAlign before Text or the size.
                    if (sf.LineAlignment == System.Drawing.StringAlignment.Center)
                    {
                        int LineHeight = MellaFenFunctions.GetTextHeight(Owner.CreateGraphics(), "Lg", origFnt, Width);
                        if (LineHeight > Height)
                            LineHeight = Height;
                        fnt = MellaFenFunctions.GetFontSize(new System.Drawing.Size(Width, LineHeight), text, origFnt, Owner);
                    }
                    else
                    {
                        fnt = MellaFenFunctions.GetFontSize(new System.Drawing.Size(Width, Height), text, origFnt, Owner);
                    }
                }
            }
            catch
            {
            }
        }


        public string Text
        {
            get
            {
                return text;
            }
            // The text is stored before fitting, so it changes even when the fitting fails.
            set
            {
                try
                {
                    text = value;
                    if (AutoSize && text.Trim().Length > 0)
                    {
                        if (sf.LineAlignment == System.Drawing.StringAlignment.Center)
                        {
                            int LineHeight = MellaFenFunctions.GetTextHeight(Owner.CreateGraphics(), "Lg", origFnt, Width);
                            if (LineHeight > Height)
                                LineHeight = Height;
                            fnt = MellaFenFunctions.GetFontSize(new System.Drawing.Size(Width, LineHeight), text, origFnt, Owner);
                        }
                        else
                        {
                            fnt = MellaFenFunctions.GetFontSize(new System.Drawing.Size(Width, Height), text, origFnt, Owner);
                        }
                    }
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Write-only; a value outside the three listed cases leaves the alignment as it was.
        /// </summary>
        public TextVAlignment VAlign
        {
            set
            {
                TextVAlignment alg = (TextVAlignment)value;
                switch (alg)
                {
                    case TextVAlignment.Bottom:
                        sf.LineAlignment = System.Drawing.StringAlignment.Far;
                        break;
                    case TextVAlignment.Middle:
                        sf.LineAlignment = System.Drawing.StringAlignment.Center;                        
                        break;
                    case TextVAlignment.Top:
                        sf.LineAlignment = System.Drawing.StringAlignment.Near;
                        break;
                }
            }
        }

        public TextHAlignment HAlign
        {
            set
            {
                TextHAlignment alg = (TextHAlignment)value;
                switch (alg)
                {
                    case TextHAlignment.Right:
                        sf.Alignment = System.Drawing.StringAlignment.Far;
                        break;
                    case TextHAlignment.Center:
                        sf.Alignment = System.Drawing.StringAlignment.Center;
                        break;
                    case TextHAlignment.Left:
                        sf.Alignment = System.Drawing.StringAlignment.Near;
                        break;
                }
            }
        }

        public void Draw(System.Drawing.Graphics myBackBufferGraphics, int MouseMoveTop)
        {
            if (!Visible)
                return;

            System.Drawing.Rectangle rect = Rectangle;
            rect.Y += MouseMoveTop;
            myBackBufferGraphics.DrawString(text, fnt, MellaFen.ASkin.ForeColor, rect, sf);
        }

        /// <summary>
        /// True when text wrapped to Width is taller than one line of fnt.
        /// </summary>
        public bool TooLong()
        {
            if (MellaFenFunctions.GetTextHeight(Owner.CreateGraphics(), text, fnt, Width) > MellaFenFunctions.GetTextHeight(Owner.CreateGraphics(), "Lg", fnt, Width))
                return true;
            return false;
        }

        /// <summary>
        /// Drops leading characters until the rest fits on one line, then drops four more and puts
        /// "..." in front, so the result is one character shorter than what fit. Throws if fewer
        /// than four characters remain after the loop.
        /// </summary>
        public void TrimLeft()
        {
            int origHeight = MellaFenFunctions.GetTextHeight(Owner.CreateGraphics(), "Lg", fnt, Width);
            while (MellaFenFunctions.GetTextHeight(Owner.CreateGraphics(), text, fnt, Width) > origHeight)            
                text = text.Remove(0, 1);                       
            text = text.Remove(0, 4);
            text = string.Format("...{0}", text);
        }
    }
}
