/*
 * Keeps a subpage's scrolling and fixed controls and measures where the movable ones begin and
 * end.
 */
using System.Collections;
using System.Drawing;

namespace MellaFen
{
	public class ASubPage
	{
		public int RefreshRate = 20;
		public int Left = 0;

		public ArrayList Movable = new ArrayList();
		public ArrayList Sticky = new ArrayList();

		public Bitmap CachedBmp;

		private Rectangle movablerect = new Rectangle(0, 0, 0, 0);

		/// <summary>
		/// The setter multiplies each value by AScale.Ratio and the getter returns it as stored, so
		/// values read back are already scaled.
		/// </summary>
		public Rectangle MovableRect 
		{
			get { return movablerect; }
			set { movablerect = new Rectangle(AScale.Scale(value.X),
											AScale.Scale(value.Y),
											AScale.Scale(value.Width),
											AScale.Scale(value.Height));}
		}

		public int GetNextMovableY()
		{
			return GetNextMovableY(false);
		}

		/// <summary>
		/// Returns the lowest bottom edge among movable controls, never above MovableRect.Top; with
		/// Visible true, hidden controls are skipped.
		/// </summary>
		public int GetNextMovableY(bool Visible)
		{
			int y = this.MovableRect.Top;

			foreach (AControl c in this.Movable)
				if (c.Top + c.Height > y)
				{
					if (Visible == false || c.Visible == true)
						y = c.Top + c.Height;
				}

			return y;
		}

		/// <summary>
		/// Returns the top of the highest visible movable control, or MovableRect.Bottom when none
		/// is higher.
		/// </summary>
		public int GetTopMost()
		{
			int y = this.MovableRect.Bottom;

			foreach (AControl c in this.Movable)
				if (c.Top < y && c.Visible)
					y = c.Top;

			return y;
		}

		public string Name = "";
	}
}
