/*
 * Holds a subpage's movable and sticky controls, the scaled area for movable controls, a name, a
 * refresh rate and a cached bitmap.
 */
namespace MellaFen
{
    public class ASubPage
    {
        public System.Collections.ArrayList Movable = new System.Collections.ArrayList();
        public System.Collections.ArrayList Sticky = new System.Collections.ArrayList();
        private System.Drawing.Rectangle movablerect = new System.Drawing.Rectangle(0,0,0,0);
        public System.Drawing.Rectangle MovableRect
        {
            get
            {
                return movablerect;
            }
            set
            {
                movablerect = new System.Drawing.Rectangle(MellaFen.AScale.Scale(value.X), MellaFen.AScale.Scale(value.Y),
                MellaFen.AScale.Scale(value.Width), MellaFen.AScale.Scale(value.Height));
            }
        }

        public int GetNextMovableY()
        {
            return GetNextMovableY(false);
        }
        /// <summary>
        /// Returns the lowest bottom edge among Movable controls, starting from MovableRect.Top;
        /// with Visible true, hidden controls are skipped. Example: Top 10 and controls ending at
        /// 50 and 80 give 80. Every item must be an AControl.
        /// </summary>
        public int GetNextMovableY(bool Visible)
        {
            int ret = MovableRect.Top;
            foreach (MellaFen.AControl ctl in Movable)
            {
                
                if (ctl.Top + ctl.Height > ret)
                {
                    if(!Visible || ctl.Visible)
                        ret = ctl.Top + ctl.Height;
                }
            }
            return ret;
        }
        public string Name = "";
        public int RefreshRate = 20;
        public int Left;

        public System.Drawing.Bitmap CachedBmp;
    }
}
