/*
 * Shows one item of Items at a time between left and right arrow images, and the arrows step
 * through the list. Mouse down marks which arrow is held, judged only by the x position. Mouse up
 * clears both marks, hit-tests a small square around the pointer, and then either steps
 * SelectedIndex down or up, or raises TextClicked. The SelectedIndex setter wraps the index,
 * raises SelectedIndexChanged, refits the font to the text area and invalidates the owner. Draw
 * rebuilds the layout, draws the arrows and centers the selected item's text. The arrow images are
 * static, so they are loaded once and shared by every instance.
 */
using System;
using Gentle.POCKETPLUG;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MellaFen
{
	/// <summary>
	/// A combo box
	/// </summary>
	public class ACmbBox : AControl
	{
		/// <summary>
		/// Occurs when individual control is changed
		/// </summary>
		/// <param name="sender">Control raising the event</param>
		public delegate void SelectedIndexChangedHandler(object sender);

		/// <summary>
		/// Occurs when individual control is changed
		/// </summary>
		public event SelectedIndexChangedHandler SelectedIndexChanged;
		/// <summary>
		/// Occurs when the text area is clicked
		/// </summary>
		/// <param name="sender">Control raising the event</param>
		public delegate void TextClickedHandler(object sender);

		/// <summary>
		/// Occurs when the text area is clicked
		/// </summary>
		public event TextClickedHandler TextClicked;
		/// <summary>
		/// Left Image
		/// </summary>
		public static IImage ImgLeft;
		/// <summary>
		/// Left Image Pressed
		/// </summary>
		public static IImage ImgLeft_p;
		/// <summary>
		/// Right Image
		/// </summary>
		public static IImage ImgRight;
		/// <summary>
		/// Right Image Presses
		/// </summary>
		public static IImage ImgRight_p;
		
		/// <summary>
		/// control font
		/// </summary>
		Font fnt;
		/// <summary>
		/// Every refit starts from this unscaled copy, so a shrunken font never shrinks again.
		/// </summary>
		Font origFnt;

		/// <summary>
		/// Is left side pressed
		/// </summary>
		bool PressedLeft;
		/// <summary>
		/// Is right side pressed
		/// </summary>
		bool PressedRight;
		bool pressed;

		/// <summary>
		/// Is control pressed
		/// </summary>
		public bool Pressed
		{	
			get
			{
				// True while either arrow is held.
				if(PressedRight || PressedLeft)
					return true;
				return false;
			}
			// Setting false clears both arrow highlights at once.
			set
			{
				PressedRight = value;
				PressedLeft = value;
				pressed = value;
			}
		}

		/// <summary>
		/// This is the last Movable flag from a mouse event; when set, invalidation is shifted by
		/// AForm.MouseMoveTop.
		/// </summary>
		bool movable;

		/// <summary>
		/// List of items to display
		/// </summary>
		public ArrayList Items = new ArrayList();

		/// <summary>
		/// The three layout rectangles are relative to the control's own top-left corner; Draw
		/// offsets them by Rectangle.
		/// </summary>
		Rectangle LeftRect;

		Rectangle RightRect;

		Rectangle TextRect;

		/// <summary>
		/// -1 means nothing is selected, and Draw then shows no text.
		/// </summary>
		int selIndex = -1;
		/// <summary>
		/// Get or set the selected item index
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				return this.selIndex;
			}
			set
			{
				// With an empty list the value is ignored, no event fires and selIndex keeps its
				// value.
				if (Items.Count < 1)
					return;
				this.selIndex = value;
				// Out-of-range values wrap to the opposite end: with 3 items, -1 becomes 2 and 3
				// becomes 0, while 7 also becomes 0.
				if(selIndex < 0)
					selIndex = this.Items.Count - 1;
				else if (selIndex > this.Items.Count-1)
					selIndex = 0;

				// This is raised before the refit, even when the index did not change.
				if (SelectedIndexChanged != null)
					this.SelectedIndexChanged(this);

				// The height of "Lg" gives one line's height at the original font; the selected
				// item, cast to string, is then fitted into TextRect's width and that height.
				int height = MellaFenFunctions.GetTextHeight(Owner.CreateGraphics(),"Lg",origFnt,TextRect.Width);
				fnt = MellaFenFunctions.GetFontSize(new System.Drawing.Size(TextRect.Width,height),(string)Items[this.selIndex],origFnt,Owner);
				
				Rectangle rectangle;
				rectangle = new Rectangle(Rectangle.Left,Rectangle.Top,Rectangle.Width,Rectangle.Height);
				if(movable)
					rectangle.Y  += AForm.MouseMoveTop;
				// Exceptions from invalidation are swallowed, so the selection change still
				// completes.
				try
				{
					Owner.Invalidate(rectangle);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Create new combo box
		/// </summary>
		public ACmbBox()
		{
			this.fnt = new Font("Tahoma",10,FontStyle.Bold);
			origFnt = (Font)fnt.Clone();
			this.Width = AScale.FullWidth();
			this.Height = 44;
			this.Left = 0;

			// Each image is loaded only on first construction and then reused.
			if (ImgLeft == null)
				ImgLeft = ASkin.PNGFromFile("common\\cmb_left");

			if (ImgLeft_p == null)
				ImgLeft_p = ASkin.PNGFromFile("common\\cmb_left_p");

			if (ImgRight == null)
				ImgRight = ASkin.PNGFromFile("common\\cmb_right");

			if (ImgRight_p == null)
				ImgRight_p = ASkin.PNGFromFile("common\\cmb_right_p");
			
			// Two 36-unit squares sit 4 units inside each edge, with the text between them. At
			// scale 1 and width 240: left spans 4..40, text spans 44..200 and right spans
			// 200..236.
			LeftRect = new Rectangle(AScale.Scale(4),AScale.Scale(4),AScale.Scale(36),AScale.Scale(36));
			RightRect = new Rectangle(this.Rectangle.Width-AScale.Scale(40),AScale.Scale(4),AScale.Scale(36),AScale.Scale(36));
			TextRect = new Rectangle(LeftRect.Left+LeftRect.Width + AScale.Scale(4), AScale.Scale(4), this.Rectangle.Width - LeftRect.Left - LeftRect.Width - AScale.Scale(44),AScale.Scale(36));

			this.MouseDown +=new MouseDownHandler(ACmbBox_MouseDown);
			this.MouseUp +=new MouseUpHandler(ACmbBox_MouseUp);
			this.SizeChanged +=new SizeChangedHandler(ACmbBox_SizeChanged);
			
		}

		/// <summary>
		/// Only TextRect is rebuilt here; Draw recomputes RightRect. The font is refit only for a
		/// valid selection.
		/// </summary>
		void ACmbBox_SizeChanged(object sender)
		{
			TextRect = new Rectangle(LeftRect.Left+LeftRect.Width + AScale.Scale(4), AScale.Scale(4), this.Rectangle.Width - LeftRect.Left - LeftRect.Width - AScale.Scale(44),AScale.Scale(36));
			if (this.selIndex < 0 || this.selIndex >= this.Items.Count)
				return;
			int height = MellaFenFunctions.GetTextHeight(Owner.CreateGraphics(),"Lg",origFnt,TextRect.Width);
			fnt = MellaFenFunctions.GetFontSize(new System.Drawing.Size(TextRect.Width,height),(string)Items[this.selIndex],origFnt,Owner);
		}

		void ACmbBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable)
		{
			movable = Movable;
			// An x up to the left square's right edge selects left, and an x at or past
			// RightRect.Left selects right; any x between them marks neither.
			if(e.X <= LeftRect.Left + LeftRect.Width)
				PressedLeft = true;
			else if(e.X >= RightRect.Left)
				PressedRight = true;
		}

		void ACmbBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable)
		{
			movable = Movable;
			PressedLeft = false;
			PressedRight = false;
			// The 12-unit square starts 3 units up and left of the pointer. Left is checked first,
			// and a release outside both arrows raises TextClicked.
			Rectangle rect = new Rectangle(e.X-AScale.Scale(3),e.Y-AScale.Scale(3),AScale.Scale(12),AScale.Scale(12));
			if (rect.IntersectsWith(LeftRect))
				SelectedIndex --;
			else if (rect.IntersectsWith(RightRect))
				SelectedIndex ++;
			else
				if (TextClicked != null)
					TextClicked(this);
		}

		/// <summary>
		/// Draws the current combo box
		/// </summary>
		/// <param name="myBackBufferGraphics">The current graphics context</param>
		/// <param name="hdc">The current handle</param>
		/// <param name="MouseMoveTop">Current Top change by mouse move</param>
		public void Draw(System.Drawing.Graphics myBackBufferGraphics, IntPtr hdc,int MouseMoveTop)
		{
			// An invisible control draws nothing.
			if (this.Visible == false)
				return;

			// These are recomputed on every draw so that a width change is picked up.
			LeftRect = new Rectangle(AScale.Scale(4),AScale.Scale(4),AScale.Scale(36),AScale.Scale(36));
			RightRect = new Rectangle(this.Rectangle.Width-AScale.Scale(40),AScale.Scale(4),AScale.Scale(36),AScale.Scale(36));
			TextRect = new Rectangle(LeftRect.Left+LeftRect.Width + AScale.Scale(4), AScale.Scale(4), this.Rectangle.Width - LeftRect.Left - LeftRect.Width - AScale.Scale(44),AScale.Scale(36));

			// The third and fourth values hold the right and bottom edges, the
			// left-top-right-bottom layout that IImage.Draw reads.
			Rectangle left = new Rectangle(	this.Rectangle.Left + this.LeftRect.Left,
											this.Rectangle.Top + this.LeftRect.Top + MouseMoveTop,
											this.Rectangle.Left + this.LeftRect.Left + this.LeftRect.Width,
											this.Rectangle.Top + this.LeftRect.Top + this.LeftRect.Height + MouseMoveTop);
            
			Rectangle right = new Rectangle(this.Rectangle.Left + this.RightRect.Left,
											this.Rectangle.Top + this.RightRect.Top + MouseMoveTop,
											this.Rectangle.Left + this.RightRect.Left + this.RightRect.Width,
											this.Rectangle.Top + this.RightRect.Top + this.RightRect.Height + MouseMoveTop);
			// This one holds a true width and height because it goes to DrawString.
			Rectangle textRect = new Rectangle(	this.Rectangle.Left + this.TextRect.Left,
												this.Rectangle.Top + this.TextRect.Top + MouseMoveTop,
												this.TextRect.Width,
												this.TextRect.Height);
			// The pressed image is used only while that side is held and the image is loaded.
			if (!PressedLeft || ImgLeft_p == null)
				ImgLeft.Draw(hdc,ref left, IntPtr.Zero);
			else if (PressedLeft && ImgLeft_p != null)
				ImgLeft_p.Draw(hdc,ref left, IntPtr.Zero);

			if (!PressedRight || ImgRight_p == null)
				ImgRight.Draw(hdc,ref right, IntPtr.Zero);
			else if (PressedRight && ImgRight_p != null)
				ImgRight_p.Draw(hdc,ref right, IntPtr.Zero);

			StringFormat sformat = new StringFormat();
			sformat.Alignment = StringAlignment.Center;
			sformat.LineAlignment = StringAlignment.Center;
			// Nothing is drawn for an empty list or when no item is selected.
			if (this.Items.Count > 0 && selIndex > -1)
				myBackBufferGraphics.DrawString((string)Items[selIndex],fnt,ASkin.ForeColor,textRect,sformat);
		}
	}
}
