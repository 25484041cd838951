using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Gentle.POCKETPLUG;

namespace MellaFen
{
	/// <summary>
	/// Numeric up down control
	/// </summary>
	public class AUpDown : AControl
	{

		/// <summary>
		/// Is Down Button Pressed
		/// </summary>
		public bool PressedDown;
		/// <summary>
		/// Is Up Button Pressed
		/// </summary>
		public bool PressedUp;
		bool pressed;

		/// <summary>
		/// Is Control Pressed
		/// </summary>
		public bool Pressed
		{	
			get
			{
				// Pressed reads only the two button flags.
				if(PressedDown || PressedUp)
					return true;
				return false;
			}
			set
			{
				PressedDown = value;
				PressedUp = value;
				pressed = value;
			}
		}

		Rectangle DownRect;

		Rectangle UpRect;

		/// <summary>
		/// New numeric control
		/// </summary>
		public AUpDown()
		{
			// These statics are separate from ANumeric's, so each class loads its own copies of
			// the same files.
			if (ImgDown == null)
				ImgDown = ASkin.PNGFromFile("common\\down");
			if (ImgDown_p == null)
				ImgDown_p = ASkin.PNGFromFile("common\\down_p");
			if (ImgUp == null)
				ImgUp = ASkin.PNGFromFile("common\\up");
			if (ImgUp_p == null)
				ImgUp_p = ASkin.PNGFromFile("common\\up_p");
			// The default size is unscaled: 86 wide holds two 43-unit buttons side by side. No
			// mouse handlers are attached here, so the pressed flags change only from outside.
			this.Rectangle = new Rectangle(0,0,86,36);
		}

		/// <summary>
		/// Down Image
		/// </summary>
		public static IImage ImgDown;
		/// <summary>
		/// Down Image Pressed
		/// </summary>
		public static IImage ImgDown_p;
		/// <summary>
		/// Up Image
		/// </summary>
		public static IImage ImgUp;
		/// <summary>
		/// Up image Pressed
		/// </summary>
		public static IImage ImgUp_p;

		/// <summary>
		/// Draws the current numeric control
		/// </summary>
		/// <param name="myBackBufferGraphics">The current graphics context</param>
		/// <param name="hdc">The current handle</param>
		/// <param name="MouseMoveTop">Current Top change by mouse move</param>
		public void Draw(System.Drawing.Graphics myBackBufferGraphics, IntPtr hdc,int MouseMoveTop)
		{
			// The buttons sit flush with the edges, without inset. At width 86 and scale 1, up
			// starts at x 43.
			DownRect = new Rectangle(0,0,AScale.Scale(43),AScale.Scale(36));
			UpRect = new Rectangle(this.Rectangle.Width - AScale.Scale(43),0,AScale.Scale(43),AScale.Scale(36));
			Rectangle down = new Rectangle(	this.Rectangle.Left + this.DownRect.Left,
											this.Rectangle.Top + this.DownRect.Top + MouseMoveTop,
											this.Rectangle.Left + this.DownRect.Left + this.DownRect.Width,
											this.Rectangle.Top + this.DownRect.Top + this.DownRect.Height + MouseMoveTop);
            
			Rectangle up = new Rectangle(this.Rectangle.Left + this.UpRect.Left,
											this.Rectangle.Top + this.UpRect.Top + MouseMoveTop,
											this.Rectangle.Left + this.UpRect.Left + this.UpRect.Width,
											this.Rectangle.Top + this.UpRect.Top + this.UpRect.Height + MouseMoveTop);
			// Without a pressed image the normal one is drawn even while pressed.
			if (!PressedDown || ImgDown_p == null)
				ImgDown.Draw(hdc,ref down, IntPtr.Zero);
			else if (PressedDown && ImgDown_p != null)
				ImgDown_p.Draw(hdc,ref down, IntPtr.Zero);

			if (!PressedUp || ImgUp_p == null)
				ImgUp.Draw(hdc,ref up, IntPtr.Zero);
			else if (PressedUp && ImgUp_p != null)
				ImgUp_p.Draw(hdc,ref up, IntPtr.Zero);
		}
	}
}
