/*
 * Draws a text label and, when AutoSize is set, shrinks its font so the text fits the label.
 * Fitting always starts from origFnt, the font as created, so a shorter text can get a larger font
 * back. Fitting runs when Text changes and when the size changes. With middle vertical alignment
 * the text is fitted into one line's height instead of the whole label. TooLong and TrimLeft test
 * and cut the text against a single line.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MellaFen
{
	public class ALabel : AControl
	{		
		StringFormat sf = new StringFormat();

		/// <summary>
		/// Font of the Text.
		/// </summary>
		public Font fnt;

		public Font origFnt;
		
		/// <summary>
		/// Brush for the text.
		/// </summary>
		public Brush Color;

		public bool AutoSize = false;

		string text = "";
		public ALabel()
		{
			fnt = new Font("Tahoma", 10, FontStyle.Bold);
			origFnt = (Font)fnt.Clone();

			SizeChanged += new SizeChangedHandler(ALabel_SizeChanged);
		}

		private void ALabel_SizeChanged(object sender)
		{
			try
			{
				// Errors during fitting, such as a missing Owner, are caught and leave the current
				// font in place.
				if (AutoSize && this.text.Trim().Length > 0)
				{
					if (sf.LineAlignment == StringAlignment.Center)
					{
						// One line's height at the original font, capped at the label height,
						// becomes the fitting height; VAlign must be set before Text for this case
						// to apply.
						int h = MellaFenFunctions.GetTextHeight(this.Owner.CreateGraphics(), "Lg", origFnt, Width);

						if (h > this.Height)
							h = this.Height;

						fnt = MellaFenFunctions.GetFontSize(new Size(Width, h), this.text, origFnt, this.Owner);
					}
					else
						fnt = MellaFenFunctions.GetFontSize(new Size(Width, Height), this.text, origFnt, this.Owner);
				}
			}
			catch {}
		}

		/// <summary>
		/// Text, which is displayed on the label.
		/// </summary>

		public string Text
		{
			get {return text;}
			set
			{
				try
				{
					// Setting the same text again skips the font recalculation.
					if (this.text != value)
					{
						this.text = value;

						if (AutoSize && this.text.Trim().Length > 0)
						{
							if (sf.LineAlignment == StringAlignment.Center)
							{
								int h = MellaFenFunctions.GetTextHeight(this.Owner.CreateGraphics(), "Lg", origFnt, Width);
							
								if (h > this.Height)
									h = this.Height;

								fnt = MellaFenFunctions.GetFontSize(new Size(Width, h), this.text, origFnt, this.Owner);
							}
							else
								fnt = MellaFenFunctions.GetFontSize(new Size(Width, Height), this.text, origFnt, this.Owner);
						}
					}
				}
				catch {}
			}
		}

		public TextVAlignment VAlign
		{
			set
			{
				switch (value)
				{
					case TextVAlignment.Top:
						this.sf.LineAlignment = StringAlignment.Near;
						break;
					case TextVAlignment.Middle:
						this.sf.LineAlignment = StringAlignment.Center;
						break;
					case TextVAlignment.Bottom:
						this.sf.LineAlignment = StringAlignment.Far;
						break;
					default:
						return;
				}
			}
		}
	
		public TextHAlignment HAlign
		{
			set
			{
				switch (value)
				{
					case TextHAlignment.Left:
						this.sf.Alignment = StringAlignment.Near;
						break;
					case TextHAlignment.Center:
						this.sf.Alignment = StringAlignment.Center;
						break;
						case TextHAlignment.Right:
						this.sf.Alignment = StringAlignment.Far;
						break;
					default:
						return;
				}
			}
		}

		public void Draw(Graphics myBackBufferGraphics, int MouseMoveTop)
		{
			if (!this.Visible) return;
			// Shifts the label by the form's scroll offset; a null Color falls back to the skin's
			// fore color.
			Rectangle r = this.Rectangle;
			r.Y += MouseMoveTop;
			if (this.Color == null)
				myBackBufferGraphics.DrawString(this.text, fnt, ASkin.ForeColor, r, sf);
			else
				myBackBufferGraphics.DrawString(this.text, fnt, Color, r, sf);
		}

		public bool TooLong()
		{
			if (MellaFenFunctions.GetTextHeight(this.Owner.CreateGraphics(), this.text, fnt, this.Width) > 
				MellaFenFunctions.GetTextHeight(this.Owner.CreateGraphics(), "Lg", fnt, this.Width))
				return true;
			else return false;
		}

		/// <summary>
		/// Drops leading characters until the text fits one line, then drops four more and prefixes
		/// three dots. For example, if 'abcdefghij' first fits as 'cdefghij', the result is
		/// '...ghij'.
		/// </summary>
		public void TrimLeft()
		{
			int sh = MellaFenFunctions.GetTextHeight(this.Owner.CreateGraphics(), "Lg", fnt, this.Width);
			while (MellaFenFunctions.GetTextHeight(this.Owner.CreateGraphics(), this.text, fnt, this.Width) > sh)
				this.text = this.text.Remove(0, 1);
			this.text = this.text.Remove(0, 4);
			this.text = string.Format("...{0}", this.text);
		}
	}
}
