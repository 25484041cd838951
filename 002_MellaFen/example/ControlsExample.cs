using System;
using System.Drawing;
using System.Windows.Forms;
using MellaFen;

namespace ControlsExample
{
    /// <summary>
    /// Shows MellaFen's ANumeric, ACmbBox and ATxtBox on one form. The arrows step the number and
    /// the item; a tap on the number or the text box focuses it. The controls draw into a back
    /// buffer, the way the pop-up draws its own.
    /// </summary>
    class ExampleForm : Form
    {
        ANumeric numeric;
        ACmbBox combo;
        ATxtBox text;
        AControl[] controls;

        ExampleForm()
        {
            // The ratio is set before the controls are made, as they scale what they are given.
            AScale.SetRatio();
            numeric = new ANumeric();
            combo = new ACmbBox();
            text = new ATxtBox();
            Text = "MellaFen controls";
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(AScale.Scale(240), AScale.Scale(180));
            BackColor = Color.Black;
            numeric.Owner = combo.Owner = text.Owner = this;
            numeric.Rectangle = new Rectangle(0, 10, 240, 44);
            numeric.MinValue = -10;
            numeric.MaxValue = 10;
            numeric.Value = 3;
            combo.Rectangle = new Rectangle(0, 64, 240, 44);
            combo.Items.AddRange(new string[] { "Monday", "Tuesday", "Wednesday" });
            combo.SelectedIndex = 0;
            text.Rectangle = new Rectangle(4, 120, 232, 44);
            text.Text = "Text box";
            controls = new AControl[] { numeric, combo, text };
            MouseDown += delegate(object s, MouseEventArgs e) { foreach (AControl c in controls) if (c.Rectangle.Contains(e.X, e.Y)) c.OnMouseDown(e, false); };
            MouseUp += delegate(object s, MouseEventArgs e)
            {
                foreach (AControl c in controls) if (c.Rectangle.Contains(e.X, e.Y)) c.OnMouseUp(e, false);
                if (!numeric.Rectangle.Contains(e.X, e.Y)) numeric.Focused = false;
                if (!text.Rectangle.Contains(e.X, e.Y)) text.Focused = false;
            };
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Bitmap buffer = new Bitmap(ClientSize.Width, ClientSize.Height))
            using (Graphics g = Graphics.FromImage(buffer))
            using (Graphics forImages = Graphics.FromImage(buffer))
            {
                g.Clear(Color.Black);
                // The images draw through a device context; the text and boxes through g.
                IntPtr hdc = forImages.GetHdc();
                numeric.Draw(g, hdc, 0);
                combo.Draw(g, hdc, 0);
                text.Draw(g, 0);
                forImages.ReleaseHdc(hdc);
                e.Graphics.DrawImage(buffer, 0, 0);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new ExampleForm());
        }
    }
}
