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
	public class ANumeric : AControl
	{
		#region ValueChangeHandler

		/// <summary>
		/// Occurs when individual control is changed
		/// </summary>
		/// <param name="sender">Control raising the event</param>
		public delegate void ValueChangedHandler(object sender);

		/// <summary>
		/// Occurs when individual control is changed
		/// </summary>
		public event ValueChangedHandler ValueChanged;

		#endregion

		#region ValueChanged

		int minValue;
		int ivalue;
		/// <summary>
		/// Current value of control
		/// </summary>
		public int Value
		{
			get
			{
				return this.ivalue;
			}
			set
			{
				// Value clamps rather than wraps. With the range 0..100, 150 becomes 100 and -5
				// becomes 0.
				ivalue = value;
				if (ivalue < this.minValue)
					ivalue = this.minValue;
				else if (ivalue > this.maxValue)
					ivalue = this.maxValue;

				text = ivalue.ToString();

				// When negatives are allowed, positive values get a sign. With -10..10, 5 shows
				// "+5" and 0 shows "0".
				if (this.minValue < 0 && ivalue > 0)
					text = "+" + text;
				// ValueChanged fires on every assignment, even unchanged or clamped ones, and
				// before the font is refitted.
				if (ValueChanged != null)
					ValueChanged(this);

				// The font is fitted to the control less 4 units wide and 12 high.
				fnt = MellaFenFunctions.GetFontSize(new System.Drawing.Size(this.Rectangle.Width-AScale.Scale(4),this.Rectangle.Height-AScale.Scale(12)),this.text,origFnt,Owner);

				Rectangle rect;
				// TextRect is set only in Draw, so before the first Draw this area has no size.
				rect = new Rectangle(this.Rectangle.Left + this.TextRect.Left,
										this.Rectangle.Top + this.TextRect.Top,
										this.TextRect.Width,
										this.TextRect.Height);
				if(movable)
					rect.Y  += AForm.MouseMoveTop;

				try
				{
					Owner.Invalidate(rect);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Minimum value of control
		/// </summary>
		public int MinValue
		{
			get
			{
				return this.minValue;
			}
			set
			{
				// Raising the minimum above the value pulls the value up through Value, which
				// raises ValueChanged. If the maximum is no longer above the minimum it is pushed
				// to min+1: MinValue = 100 with max 100 gives max 101.
				minValue =value;
				if (maxValue <= this.minValue)
					this.MaxValue = this.minValue+1;
				if (this.ivalue < this.minValue)
				{
					Value = minValue;
				}
			}
		}
        
		/// <summary>
		/// Maximum value of control
		/// </summary>
		public int MaxValue
		{
			get
			{
				return this.maxValue;
			}
			set
			{
				// This mirrors MinValue, keeping min below max. MaxValue = -5 with min 0 gives min
				// -6.
				maxValue = value;
				if (minValue >= maxValue)
					this.MinValue = this.maxValue-1;
				if (this.ivalue > this.maxValue)
				{
					Value = maxValue;
				}
			}
		}
		
		/// <summary>
		/// Step to increase
		/// </summary>
		public int Step = 1;
		/// <summary>
		/// The default range is 0..100.
		/// </summary>
		int maxValue = 100;

		string text = "0";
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
				string o = value;
				// Non-numeric or overflowing text falls back to MinValue. Numeric text is clamped
				// by Value.
				try
				{
					Value = Convert.ToInt32(o);
				}
				catch
				{
					o = MinValue.ToString();
					Value = MinValue;
				}

				fnt = MellaFenFunctions.GetFontSize(new System.Drawing.Size(this.Rectangle.Width-AScale.Scale(4),this.Rectangle.Height-AScale.Scale(12)),this.text,origFnt,Owner);

				this.Owner.Invalidate(this.Rectangle);
			}
		}

		#endregion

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
				// The events fire only on a real change, but every set redraws. Handlers run
				// before the field is updated, so they still read the old Focused value.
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

		Rectangle TextRect;

		/// <summary>
		/// New numeric control
		/// </summary>
		public ANumeric()
		{
			fnt = new Font("Tahoma",10,FontStyle.Bold);
			origFnt = (Font)fnt.Clone();

            
			if (ImgDown == null)
				ImgDown = ASkin.PNGFromFile("common\\down");
			if (ImgDown_p == null)
				ImgDown_p = ASkin.PNGFromFile("common\\down_p");
			if (ImgUp == null)
				ImgUp = ASkin.PNGFromFile("common\\up");
			if (ImgUp_p == null)
				ImgUp_p = ASkin.PNGFromFile("common\\up_p");

			this.MouseDown +=new MouseDownHandler(ANumeric_MouseDown);
			this.MouseUp +=new MouseUpHandler(ANumeric_MouseUp);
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

		bool movable;

		private void ANumeric_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable)
		{
			movable = Movable;
			// Buttons act on press, not release. The step is applied and then clamped. Down is
			// checked first and returns, so one press moves by at most one step.
			Rectangle rect = new Rectangle(e.X-AScale.Scale(3),e.Y-AScale.Scale(3),AScale.Scale(12),AScale.Scale(12));
			if (rect.IntersectsWith(DownRect))
			{
				Value -= Step;
				PressedDown = true;
				return;
			}
			if (rect.IntersectsWith(UpRect))
			{
				PressedUp = true;
				Value += Step;
			}
		}

		private void ANumeric_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable)
		{
			movable = Movable;
			// A release clears both flags and focuses the control when near the text area. Nothing
			// here clears focus.
			PressedUp = false;
			PressedDown = false;
			Rectangle rect = new Rectangle(e.X-AScale.Scale(3),e.Y-AScale.Scale(3),AScale.Scale(12),AScale.Scale(12));
			if (rect.IntersectsWith(TextRect))
				Focused = true;
		}

		/// <summary>
		/// Draws the current numeric control
		/// </summary>
		/// <param name="myBackBufferGraphics">The current graphics context</param>
		/// <param name="hdc">The current handle</param>
		/// <param name="MouseMoveTop">Current Top change by mouse move</param>
		public void Draw(System.Drawing.Graphics myBackBufferGraphics, IntPtr hdc,int MouseMoveTop)
		{
			// The buttons are 43 by 36 and inset 4, with the text between them. With scale 1 and
			// width 240, text starts at 47 and is 146 wide.
			DownRect = new Rectangle(AScale.Scale(4),AScale.Scale(4),AScale.Scale(43),AScale.Scale(36));
			UpRect = new Rectangle(this.Rectangle.Width - AScale.Scale(47),AScale.Scale(4),AScale.Scale(43),AScale.Scale(36));
			TextRect = new Rectangle(	this.DownRect.Left+this.DownRect.Width,
										AScale.Scale(4),
										this.Rectangle.Width-this.UpRect.Width-AScale.Scale(4)-this.DownRect.Left-this.DownRect.Width,
										AScale.Scale(36));

			Rectangle down = new Rectangle(	this.Rectangle.Left + this.DownRect.Left,
											this.Rectangle.Top + this.DownRect.Top + MouseMoveTop,
											this.Rectangle.Left + this.DownRect.Left + this.DownRect.Width,
											this.Rectangle.Top + this.DownRect.Top + this.DownRect.Height + MouseMoveTop);
            
			Rectangle up = new Rectangle(this.Rectangle.Left + this.UpRect.Left,
											this.Rectangle.Top + this.UpRect.Top + MouseMoveTop,
											this.Rectangle.Left + this.UpRect.Left + this.UpRect.Width,
											this.Rectangle.Top + this.UpRect.Top + this.UpRect.Height + MouseMoveTop);
			// The field box sits 7 units lower and is 15 shorter than the layout area, and the
			// text is inset 2 more on each side.
			Rectangle textRect = new Rectangle(	this.Rectangle.Left + this.TextRect.Left,
												this.Rectangle.Top + this.TextRect.Top + MouseMoveTop + AScale.Scale(7),
												this.TextRect.Width,
												this.TextRect.Height - AScale.Scale(15));
			Rectangle txtRect = new Rectangle(	textRect.Left + AScale.Scale(2),
												textRect.Top + AScale.Scale(2),
												textRect.Width - AScale.Scale(4),
												textRect.Height - AScale.Scale(4));
			if (!PressedDown || ImgDown_p == null)
				ImgDown.Draw(hdc,ref down, IntPtr.Zero);
			else if (PressedDown && ImgDown_p != null)
				ImgDown_p.Draw(hdc,ref down, IntPtr.Zero);

			if (!PressedUp || ImgUp_p == null)
				ImgUp.Draw(hdc,ref up, IntPtr.Zero);
			else if (PressedUp && ImgUp_p != null)
				ImgUp_p.Draw(hdc,ref up, IntPtr.Zero);

			StringFormat sformat = new StringFormat();
			sformat.Alignment = StringAlignment.Center;
			sformat.LineAlignment = StringAlignment.Center;
			if (!focused)
				using (SolidBrush brush = new SolidBrush(this.BackgroundColor))
					myBackBufferGraphics.FillRectangle(brush,textRect);
			else
				using (SolidBrush brush = new SolidBrush(this.FocusedColor))
					myBackBufferGraphics.FillRectangle(brush,textRect);
			using (SolidBrush brush = new SolidBrush(this.ForegroundColor))
				myBackBufferGraphics.DrawString(this.text,fnt,brush,txtRect,sformat);
			using (Pen pen = new Pen(this.ForegroundColor))
				myBackBufferGraphics.DrawRectangle(pen,textRect);
			sformat.Dispose();
		}
	}
}
