using System.Drawing;

namespace GAlarm
{
	public static class Rotator
	{
		/// <summary>
		/// A rotated copy: 90 turns clockwise, 270 anticlockwise, 180 upside down.
		/// </summary>
		public static Bitmap RotateImage(int angle, Bitmap src)
		{
			Bitmap b = new Bitmap(src);
			if (angle == 90) b.RotateFlip(RotateFlipType.Rotate90FlipNone);
			else if (angle == 180) b.RotateFlip(RotateFlipType.Rotate180FlipNone);
			else if (angle == 270) b.RotateFlip(RotateFlipType.Rotate270FlipNone);
			return b;
		}
	}
}
