/*
 * Text measuring helpers. GetTextHeight simulates word wrap to count lines, and GetFontSize steps
 * a font down until the wrapped text fits a box.
 */
using System;

namespace MellaFen
{
    public class MellaFenFunctions
    {       
        /// <summary>
        /// Takes g and disposes it, and returns 0 on any error. The result is the number of lines
        /// times the height of "A". Example: if "aa bb" fits but "aa bb cc" does not, "cc" is
        /// measured again on a second line, so the result is 2 lines.
        /// </summary>
        public static int GetTextHeight(System.Drawing.Graphics g, string text, System.Drawing.Font font, int width)
        {
            bool ChildNewline = true;
            int LineHeight = (int)g.MeasureString("A", font).Height;
            int NN = 0; string Buff = "";
            // The added spaces make each line break a word of its own in the split.
            string WorkText = text.Replace("\r\n", " \r\n ");
            System.Drawing.SizeF stringSize;
            string[] Words = WorkText.Split(' '); 
            try
            {
                for (int N = 0; N < Words.Length; N++)
                {
                    Buff = Buff + Words[N] + " ";
                    stringSize = g.MeasureString(Buff.TrimEnd(), font);
                    if (Words[N] == "\r\n" || stringSize.Width > width)
                    {
                        // The overflowing word is measured again to start the next line. A word
                        // that overflows at the start of a line instead counts as a line by
                        // itself, so the loop cannot repeat forever.
                        if (Words[N] != "\r\n")
                            if (!ChildNewline)
                                N--;
                        
                        Buff = string.Empty;
                        ChildNewline = true;
                        NN = NN + LineHeight;
                    }
                    else
                        ChildNewline = false;
                }
                NN = NN + LineHeight;// чтоб влезла последняя строка!
                return NN;
            }
            catch
            {
                return 0;
            } finally {
                g.Dispose();
            }
        }

        /// <summary>
        /// Returns font unchanged when frm is null, when the box height is 0 or below, or when the
        /// size is 4 or less. Otherwise it builds fonts from the current size down one point at a
        /// time until the wrapped height fits, which may return a new font of the same size.
        /// Example: at size 10, if sizes 10 and 9 overflow and 8 fits, size 8 is returned. The
        /// smallest possible result is size 5, even if it still overflows. Intermediate fonts are
        /// disposed; the font passed in never is.
        /// </summary>
        public static System.Drawing.Font GetFontSize(System.Drawing.Size lblSize, string lblText, System.Drawing.Font font, System.Windows.Forms.Form frm)
        {
            System.Drawing.Font retFont;
            retFont = font;
            if (frm != null)
            {
                float fsize = retFont.Size;
                // Starting at twice the height forces at least one pass when the height is
                // positive.
                int rh = lblSize.Height*2;
                while (rh > lblSize.Height && fsize > 4)
                {
                    System.Drawing.Font tooBig = retFont;
                    retFont = new System.Drawing.Font(retFont.Name, fsize, retFont.Style);
                    if (tooBig != font) tooBig.Dispose();
                    rh = MellaFenFunctions.GetTextHeight(frm.CreateGraphics(), lblText, retFont, lblSize.Width);
                    if (rh > lblSize.Height) fsize--;
                }
            }            
            return retFont;
        }
    }
}
