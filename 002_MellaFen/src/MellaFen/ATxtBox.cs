using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Gentle.POCKETPLUG;

namespace MellaFen
{
	/// <summary>
	/// Text Box
	/// </summary>
	public class ATxtBox : AControl
	{
		#region GotFocus

		bool focused;
		/// <summary>
		/// Background color
		/// </summary>
		public Color BackgroundColor = Color.White;

		/// <summary>
		/// Foreground color
		/// </summary>
		public Color ForegroundColor = Color.Black;

		/// <summary>
		/// Occurs when control gets the focus
		/// </summary>
		/// <param name="sender">Control raising the event</param>
		public delegate void GotFocusHandler(object sender);

		/// <summary>
		/// Occurs when control gets the focus
		/// </summary>
		public event GotFocusHandler GotFocus;
		/// <summary>
		/// Occurs when control loses the focus
		/// </summary>
		/// <param name="sender">Control raising the event</param>
		public delegate void LostFocusHandler(object sender);

		/// <summary>
		/// Occurs when control loses the focus
		/// </summary>
		public event LostFocusHandler LostFocus;

		/// <summary>
		/// Control focus
		/// </summary>
		public bool Focused
		{
			get
			{
				return this.focused;
			}
			set
			{
				// The events fire only on a real change, before the field updates, but every set
				// redraws.
				if(this.focused == true && value == false)
				{
					if (LostFocus != null)
						LostFocus(this);
				}
				else if(this.focused == false)
				{
					if (value == true)
					{
						if (GotFocus != null)
							GotFocus(this);
					}
				}

				focused = value;

				this.Owner.Invalidate(this.Rectangle);
			}
		}
		/// <summary>
		/// Focused Color
		/// </summary>
		public Color FocusedColor = Color.LightSteelBlue;

		#endregion

		/// <summary>
		/// Control font
		/// </summary>
		Font fnt;
		Font origFnt;

		bool movable;

		/// <summary>
		/// New Text Box Control
		/// </summary>
		public ATxtBox()
		{
			fnt = new Font("Tahoma",10,FontStyle.Bold);
			origFnt = (Font)fnt.Clone();
			this.MouseUp +=new MouseUpHandler(ATxtBox_MouseUp);
		}

		private void ATxtBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable)
		{
			movable = Movable;
			// Any release on the control focuses it. Focus is never cleared here.
			Focused = true;
		}

		string text = "";
		/// <summary>
		/// Current control text
		/// </summary>
		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				text = value;

				// The font is refitted on every set to the area Draw uses: the width less 4 and
				// the height less 12.
				Font old = fnt;
				fnt = MellaFenFunctions.GetFontSize(new System.Drawing.Size(this.Rectangle.Width-AScale.Scale(4),this.Rectangle.Height-AScale.Scale(12)),this.text,origFnt,Owner);
				if (old != origFnt) old.Dispose();

				Rectangle rectangle;
				rectangle = new Rectangle(this.Rectangle.Left,this.Rectangle.Top,this.Rectangle.Width,this.Rectangle.Height);
				// When the control scrolls with the form, the invalidated area is moved by
				// AForm.MouseMoveTop.
				if(movable)
					rectangle.Y  += AForm.MouseMoveTop;
				this.Owner.Invalidate(rectangle);
			}
		}

		/// <summary>
		/// Draws current TextBox Control
		/// </summary>
		/// <param name="myBackBufferGraphics">The current graphics content</param>
		/// <param name="MouseMoveTop">Current Top change by mouse move</param>
		public void Draw(System.Drawing.Graphics myBackBufferGraphics,int MouseMoveTop)
		{
			StringFormat sformat = new StringFormat();
			sformat.Alignment = StringAlignment.Near;
			sformat.LineAlignment = StringAlignment.Center;

			// The text is inset 2 at the sides and 6 at top and bottom. The box is inset 4 top and
			// bottom.
			Rectangle textRect = new Rectangle(	this.Rectangle.Left + AScale.Scale(2),
												this.Rectangle.Top + AScale.Scale(6) + MouseMoveTop,
												this.Rectangle.Width - AScale.Scale(4),
												this.Rectangle.Height - AScale.Scale(12));
			Rectangle textBox = new Rectangle(	this.Rectangle.Left,
												this.Rectangle.Top + AScale.Scale(4) + MouseMoveTop,
												this.Rectangle.Width,
												this.Rectangle.Height - AScale.Scale(8));
			
			if (focused)
				using (SolidBrush brush = new SolidBrush(this.FocusedColor))
					myBackBufferGraphics.FillRectangle(brush,textBox);
			else
				using (SolidBrush brush = new SolidBrush(this.BackgroundColor))
					myBackBufferGraphics.FillRectangle(brush,textBox);
			// A PasswortChar of only whitespace counts as none. Otherwise the whole string repeats
			// once per character, so "ab" over 3 characters draws 6.
			if (PasswortChar.Trim().Length < 1)
				using (SolidBrush brush = new SolidBrush(this.ForegroundColor))
					myBackBufferGraphics.DrawString(this.text,fnt,brush,textRect,sformat);
			else
			{
				string passwort = "";
				for (int i = 0 ; i < text.Length ; i++)
					passwort += PasswortChar;
				using (SolidBrush brush = new SolidBrush(this.ForegroundColor))
					myBackBufferGraphics.DrawString(passwort,fnt,brush,textRect,sformat);
			}
			using (Pen pen = new Pen(ForegroundColor))
				myBackBufferGraphics.DrawRectangle(pen,textBox);
			sformat.Dispose();
		}

		/// <summary>
		/// The PasswordChar intsead of real characters
		/// </summary>
		public string PasswortChar = "";
	}
}
