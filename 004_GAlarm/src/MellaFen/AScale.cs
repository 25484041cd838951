using System.Windows.Forms;

namespace MellaFen
{
	public class AScale
	{
		public static int Winkel = 0;
		public static int Ratio = 1;
	
		#region SetRatio
		/// <summary>
		/// Ratio becomes 2 when the screen is at least 480 wide, otherwise 1. Call this before
		/// Scale or any layout, since Ratio starts at 1.
		/// </summary>
		public static void SetRatio()
		{
			int _Ratio = 1;
				if (Screen.PrimaryScreen.Bounds.Width >= 480)
				_Ratio = 2;

			Ratio = _Ratio;
		}
		#endregion

		#region IsVGA
		public static bool IsVGA
		{
			get
			{
				{
					if (Screen.PrimaryScreen.Bounds.Width >= 480 ||
						Screen.PrimaryScreen.Bounds.Height >= 480)
						return true;
				}

				return false;
			}
		}
		#endregion

		#region IsWideScreen
		/// <summary>
		/// Returns true if the device can be used in landscape mode.
		/// </summary>
		public static bool IsWideScreen
		{
			get
			{
				// Only portrait screens qualify: 240x400 and 480x800 give true; 240x320, 480x640
				// and any landscape screen give false.
				if (Screen.PrimaryScreen.Bounds.Width >= Screen.PrimaryScreen.Bounds.Height)
					return false;

				if (Screen.PrimaryScreen.Bounds.Height > 320 && 
					Screen.PrimaryScreen.Bounds.Height < 640)
					return true;
				else if (Screen.PrimaryScreen.Bounds.Height > 640)
					return true;

				return false;
			}
		}
		#endregion

		#region Scale
		/// <summary>
		/// Scales an integer according to the current device, based on a non-VGA linear resolution.
		/// e.g. Scale(5): For a non-VGA device, the method returns 5, for VGA the method returns 10.
		/// </summary>
		public static int Scale(int i)
		{
			return i * Ratio;
		}
		#endregion

		#region FullWidth
		/// <summary>
		/// Returns logical, unscaled units, and Winkel 90 or 270 swaps width and height. A 480x640
		/// portrait screen with Ratio 2 gives 240.
		/// </summary>
		public static int FullWidth()
		{
			if (Winkel == 270 || Winkel == 90)
				return Screen.PrimaryScreen.Bounds.Height / Ratio;

			return Screen.PrimaryScreen.Bounds.Width / Ratio;
		}
		#endregion

		#region FullHeight
		public static int FullHeight()
		{
			return FullHeight(false);
		}

		/// <summary>
		/// With Bounds false this uses WorkingArea, which excludes the system bars.
		/// </summary>
		public static int FullHeight(bool Bounds)
		{
			if (Winkel == 270 || Winkel == 90)
				if (!Bounds)
				return Screen.PrimaryScreen.WorkingArea.Width / Ratio;
				else
					return Screen.PrimaryScreen.Bounds.Width / Ratio;

			if (!Bounds)
			return Screen.PrimaryScreen.WorkingArea.Height / Ratio;

			return Screen.PrimaryScreen.Bounds.Height / Ratio;
		}
		#endregion
	}
}
