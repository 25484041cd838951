using System;
using System.Drawing;
using System.Windows.Forms;

namespace GAlarm
{
    /// <summary>
    /// A small window centred on the working area instead of the phone's full-screen form. The
    /// client area is the pop-up's 180 by 150 layout, scaled; it is set on load, after the
    /// subclass's designer size.
    /// </summary>
    public class NonFullscreenForm : Form
    {
        public NonFullscreenForm()
        {
            StartPosition = FormStartPosition.Manual;
        }

        protected override void OnLoad(EventArgs e)
        {
            ClientSize = new Size(MellaFen.AScale.Scale(180), MellaFen.AScale.Scale(150));
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(wa.Left + (wa.Width - Width) / 2, wa.Top + (wa.Height - Height) / 2);
            base.OnLoad(e);
        }
    }
}
