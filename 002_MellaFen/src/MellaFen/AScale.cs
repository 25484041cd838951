/*
 * Converts logical to device pixels with Ratio. SetRatio sets it to 2 on screens at least 480
 * pixels wide and to 1 otherwise. Winkel values of 90 and 270 swap screen width and height.
 * Control setters scale at assignment time, so SetRatio must run before layout.
 */
namespace MellaFen
{
    public class AScale
    {
        public static int Winkel = 0;
        public static int Ratio = 1;

        public static void SetRatio()
        {
            int newRatio = 1;
            if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width >= 480)
                newRatio = 2;

            MellaFen.AScale.Ratio = newRatio;
        }

        public static int Scale(int i)
        {
            return i * MellaFen.AScale.Ratio;
        }

        /// <summary>
        /// Logical screen width: at Ratio 2, a 480-pixel-wide screen gives 240.
        /// </summary>
        public static int FullWidth()
        {
            if (Winkel == 270 || Winkel == 90)
                return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / MellaFen.AScale.Ratio;
            else
                return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / MellaFen.AScale.Ratio;
        }

        public static int FullHeight()
        {
            return FullHeight(false);
        }
        /// <summary>
        /// Uses the working area unless Bounds is true.
        /// </summary>
        public static int FullHeight(bool Bounds)
        {
            if (Winkel == 270 || Winkel == 90)
            {
                if (!Bounds)
                    return System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / MellaFen.AScale.Ratio;
                else
                    return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / MellaFen.AScale.Ratio;
            }
            else
            {
                if (!Bounds)
                    return System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / MellaFen.AScale.Ratio;
                else
                    return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / MellaFen.AScale.Ratio;
            }
        }
    }
}
