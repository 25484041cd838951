/*
 * Measures the height of wrapped text and picks a font size that makes text fit a box.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace MellaFen
{
	public class MellaFenFunctions
	{
		/// <summary>
		/// Simulates word wrap: words are added until the line is wider than width or a line break
		/// is met, then one line of the height of 'A' is counted. The last line is always counted,
		/// so empty text gives one line. A word that overflows a line already holding words is
		/// retried on a new line. For example, 'aa bb' where only 'aa' fits gives two lines. The
		/// Graphics passed in is disposed here, so callers pass a new one.
		/// </summary>
		public static int GetTextHeight(Graphics g, string text, Font font, int width)
		{
			
			
				bool blnStripSpace = true;
				int intSingleHeight = (int)g.MeasureString("A", font).Height;
				int intLineHeight = 0;
				string strLine = "";

				text = text.Replace("\r\n", " \r\n ");

				string[] strWords = text.Split(' ');	

				try
				{
					for (int i = 0; i < strWords.Length; i++)
					{
						strLine += strWords[i];
						strLine += " ";

						SizeF strLength = g.MeasureString(strLine.TrimEnd(), font);

						if (strWords[i] == "\r\n" || strLength.Width > width)
						{
							if (strWords[i] != "\r\n")
							{
								if (!blnStripSpace) 
									i--;
							}

							strLine = String.Empty;
							blnStripSpace = true;
							intLineHeight += intSingleHeight;
						}
						else
						{
							blnStripSpace = false;
						}
					}

					intLineHeight += intSingleHeight;

					return intLineHeight;
				}
				catch
				{
					return 0;
				}
				finally
				{
					g.Dispose();
				}
			
		}

		/// <summary>
		/// Steps the size down one point at a time from font.Size until the text fits lblSize,
		/// stopping at 5 points. Intermediate fonts are disposed, but the caller's font is not. A
		/// font of 4 points or less comes back unchanged.
		/// </summary>
		public static Font GetFontSize(System.Drawing.Size lblSize, string lblText, Font font, Form frm)
		{
			if (frm != null)
			{
				Font f = font;
				float num = f.Size;
				int hStr = lblSize.Height * 2;
				while (hStr > lblSize.Height && num > 4)
				{
					Font last = f;
					f = new Font(f.Name, num, f.Style);
					if (last != font) last.Dispose();
					hStr = GetTextHeight(frm.CreateGraphics(), lblText, f, lblSize.Width);
					if (hStr > lblSize.Height)
					{
						num -= 1;
					}
				}
				return f;
			}
			return font; 
		}
	}
}
