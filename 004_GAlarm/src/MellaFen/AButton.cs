using System;
using System.Drawing;
using System.Windows.Forms;

namespace MellaFen
{
	public class AButton : AControl
	{
		/// <summary>
		/// Image when the Button is not pressed.
		/// </summary>
		public Bitmap Image;
		
		/// <summary>
		/// Image when the Button is pressed.
		/// </summary>
		public Bitmap Image_p;

		/// <summary>
		/// Optional Image when the Button is disabled.
		/// </summary>
		public Bitmap Image_d;

		public IImage IImage;
		public IImage IImage_p;
		
		/// <summary>
		/// Draws nothing without Image; falls back to Image when pressed but Image_p is missing.
		/// </summary>
		public void Draw(Graphics Gfx)
		{
			if (Image == null)
				return;
			
			if (Pressed == false || Image_p == null)
                Gfx.DrawImage(Image, Left, Top);
			else
                Gfx.DrawImage(Image_p, Left, Top);
		}

		public void Draw(System.IntPtr hdc)
		{
			if (this.IImage == null)
				return;
			// The third and fourth values are the right and bottom edges, not a size.
			System.Drawing.Rectangle r = new System.Drawing.Rectangle(Left, Top, Left + Width, Height + Top);
			if (Pressed == false || this.IImage_p == null)
				this.IImage.Draw(hdc, ref r, null);
			else
				this.IImage_p.Draw(hdc, ref r, null);
		}
	}
}
