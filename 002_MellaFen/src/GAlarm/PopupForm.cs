/*
 * A small borderless pop-up that lets the user move one alarm's time. The constructor loads skin
 * options and reads the alarm's StartTime, AlarmType and OneTime from the registry. It sets
 * datTime to today at StartTime's hour and minute, then places a clock label, hour and minute
 * up-downs, and Cancel and OK buttons in one subpage. The form's mouse handlers hit-test that
 * subpage's Sticky list and forward presses; the up-downs and the clock label change datTime, and
 * tmrUpDown repeats a held step. OK writes the new hour and minute into the full stored alarm,
 * starts a reload program and closes. Painting goes through a back buffer that is rebuilt on every
 * paint.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using GAlarmPopup.Properties;

namespace GAlarm
{
    public class PopupForm : NonFullscreenForm
    {
        /// <summary>
        /// Direction of a held up-down. Its value is the step in hours or minutes applied on each
        /// timer tick, and Disabled (0) means no repeat.
        /// </summary>
        enum udType
        {
            Disabled = 0,
            Up = 1,
            Down = -1
        }
        
        #region Initialize
        /// <summary>
        /// One form, one page and one subpage. Every control is added to sPage's Sticky list, and
        /// the mouse and paint code walk the Sticky list of frmM.CurrentSubpage.
        /// </summary>
        MellaFen.AForm frmM = new MellaFen.AForm();
        MellaFen.APage aPage = new MellaFen.APage();
        MellaFen.ASubPage sPage = new MellaFen.ASubPage();

        /// <summary>
        /// Set on mouse-down and cleared on mouse-up; tmrUpDown_Tick checks the hour first, then
        /// the minute.
        /// </summary>
        udType tudHour, tudMinute;

        MellaFen.AButton btnOK, btnCancel;
        MellaFen.AUpDown udHour, udMinute;
        MellaFen.ALabel lblClock;

        private long AlarmID;
        Alarm nAlarm;
        /// <summary>
        /// The time being edited. Its date starts as today and can roll over as hours are added,
        /// but only the hour and minute are saved.
        /// </summary>
        DateTime datTime;

        private Bitmap Wallpaper;
        /// <summary>
        /// Created and disposed inside each OnPaint, and null between paints.
        /// </summary>
        private Bitmap myBackBuffer;
        private Graphics myBackBufferGraphics;

        /// <summary>
        /// Holds the control that got the last mouse-down, so that a mouse-up only fires on that
        /// same control. A mouse-down on no control clears it.
        /// </summary>
        MellaFen.AControl MouseDownCtrl;

        public PopupForm(long ID)
        {
			// Scaling and StartupPath are set before anything loads skin files. LoadOptions runs
			// before InitializeComponent so that Variables.Skin and FGColor are ready when the
			// skin is applied.
			MellaFen.AScale.SetRatio();
            MellaFen.ASkin.StartupPath = Functions.StartupPath;

            AlarmID = ID;

            // The long time pattern with seconds removed, so "h:mm:ss tt" becomes "h:mm tt".
            Variables.TimeFormat = CultureInfo.CurrentUICulture.DateTimeFormat.LongTimePattern.Replace(":ss", string.Empty).Replace(".ss", string.Empty);

            LoadOptions();
            InitializeComponent();
            MellaFen.ASkin.Skin = Variables.Skin;
            MellaFen.ASkin.ForeColor = new SolidBrush(Variables.FGColor);

            nAlarm = new Alarm();
            // If the alarm's registry key is missing or OneTime is malformed, the pop-up disposes
            // itself and stops building the form, so Main shows no window. The controls below are
            // then never created.
            try
            {
                nAlarm.StartTime = Functions.GetAlReg(ID, "StartTime", nAlarm.StartTime);
                nAlarm.AlarmType = Functions.GetAlReg(ID, "AlarmType", nAlarm.AlarmType);
                string stmp = Functions.GetAlReg(ID, "OneTime", "1984.06.04.16.23.0");
                string[] OneTime = stmp.Split('.');
                // Here all six OneTime parts must parse, seconds included.
                nAlarm.OneTime = new DateTime(
                    Convert.ToInt32(OneTime[0]),
                    Convert.ToInt32(OneTime[1]),
                    Convert.ToInt32(OneTime[2]),
                    Convert.ToInt32(OneTime[3]),
                    Convert.ToInt32(OneTime[4]),
                    Convert.ToInt32(OneTime[5]), DateTimeKind.Local);
            }
            catch { Dispose(); return; }

            DateTime aTime = Functions.Now();
            string[] st= nAlarm.StartTime.Split(':');
            // Only the hour and minute are taken from StartTime: "07:15:00" gives today at 07:15.
            datTime = new DateTime(
                aTime.Year, aTime.Month, aTime.Day,
                Convert.ToInt32(st[0]),Convert.ToInt32(st[1]),0,DateTimeKind.Local);
            
            string actualSkin = Functions.StartupPath + @"\skins\" + Variables.Skin +
                @"\frmPopup\bg.jpg";
            // A skin without its own pop-up background falls back to the default skin's image.
            if (!File.Exists(actualSkin))
            {
                actualSkin = Functions.StartupPath + @"\skins\default\frmPopup\bg.jpg";
            }
            // The image path is passed with forward slashes instead of backslashes.
            Wallpaper = (Bitmap)ABmp.ABitmap.Bmp(actualSkin.Replace('\\', '/'));
            
            lblClock = new MellaFen.ALabel();
            lblClock.Owner = this;
            lblClock.AutoSize = true;
            // The layout uses a 180 by 150 design area: the clock on top, the up-downs in the
            // middle, and Cancel left and OK right at the bottom.
            lblClock.Rectangle = new Rectangle(0, 0, 180, 45);
            lblClock.fnt = new Font("Tahoma", 24, FontStyle.Regular);
            lblClock.origFnt = (Font)lblClock.fnt.Clone();
            lblClock.VAlign = MellaFen.TextVAlignment.Middle;
            lblClock.HAlign = MellaFen.TextHAlignment.Center;
            lblClock.Text = datTime.ToString(Variables.TimeFormat);
            lblClock.MouseUp += new MellaFen.AControl.MouseUpHandler(lblClock_MouseUp); 
            sPage.Sticky.Add(lblClock);

            udHour = new MellaFen.AUpDown();
            udHour.Owner = this;
            udHour.Rectangle = new Rectangle(2, 50, 86, 36);
            udHour.MouseDown += new MellaFen.AControl.MouseDownHandler(ud_MouseDown);
            udHour.MouseUp += new MellaFen.AControl.MouseUpHandler(ud_MouseUp);
            sPage.Sticky.Add(udHour);
            
            udMinute = new MellaFen.AUpDown();
            udMinute.Owner = this;
            udMinute.Rectangle = new Rectangle(92, 50, 86, 36);
            udMinute.MouseDown += new MellaFen.AControl.MouseDownHandler(ud_MouseDown);
            udMinute.MouseUp += new MellaFen.AControl.MouseUpHandler(ud_MouseUp);
            sPage.Sticky.Add(udMinute);
            
            btnCancel = new MellaFen.AButton();
            btnCancel.Owner = this;
            btnCancel.Rectangle = new Rectangle(0, 100, 90, 50);
            btnCancel.Image = MellaFen.ASkin.PNGFromFile(@"frmPopup\cancel");
            btnCancel.Image_p = MellaFen.ASkin.PNGFromFile(@"frmPopup\cancel_p");
            btnCancel.MouseUp += new MellaFen.AControl.MouseUpHandler(btnCancel_MouseUp);
            sPage.Sticky.Add(btnCancel);
            
            btnOK = new MellaFen.AButton();
            btnOK.Owner = this;
            btnOK.Rectangle = new Rectangle(90, 100, 90, 50);
            btnOK.Image = MellaFen.ASkin.PNGFromFile(@"frmPopup\ok");
            btnOK.Image_p = MellaFen.ASkin.PNGFromFile(@"frmPopup\ok_p");
            btnOK.MouseUp += new MellaFen.AControl.MouseUpHandler(btnOK_MouseUp);
            sPage.Sticky.Add(btnOK);

            aPage.SubPages.Add(sPage);
            frmM.Pages.Add(aPage);
        }

        #endregion Initialize

        #region Events
        /// <summary>
        /// Tapping the clock adds 12 hours, switching between AM and PM: 07:15 becomes 19:15, and
        /// the next tap gives 07:15 on the following day.
        /// </summary>
        void lblClock_MouseUp(object sender, MouseEventArgs e, 
            bool Movable)
        {
            datTime = datTime.AddHours(12);
            lblClock.Text = datTime.ToString(Variables.TimeFormat) ;
            Invalidate(lblClock.Rectangle);
        }
        
        void btnOK_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            // Builds "HH:mm:00"; for example, 7:05 gives "07:05:00".
            string tim = string.Format("{0}:{1}:00",
                datTime.Hour.ToString("00"),
                datTime.Minute.ToString("00"));
            // The complete alarm is reloaded so that every other field keeps its stored value;
            // only StartTime and the time of day in OneTime are replaced.
            Alarm ntmpAlarm = Functions.GetAlarm(AlarmID);
            ntmpAlarm.StartTime = tim;
            ntmpAlarm.OneTime = new DateTime(
                ntmpAlarm.OneTime.Year,
                ntmpAlarm.OneTime.Month,
                ntmpAlarm.OneTime.Day,
                datTime.Hour, datTime.Minute, 0);

            // For AlarmType 1, a time already in the past is pushed ahead by whole days until it
            // no longer is; other types keep the stored date.
            if (ntmpAlarm.AlarmType == 1 && ntmpAlarm.OneTime < Functions.Now())
            {
                while (ntmpAlarm.OneTime < Functions.Now())
                {
                    ntmpAlarm.OneTime = ntmpAlarm.OneTime.AddDays(1);
                }
            }
            // After saving, the reload program is started and the pop-up closes through the Cancel
            // handler.
            AlarmWriter.AddAlarm(ntmpAlarm, AlarmID, false);
            System.Diagnostics.Process.Start(
                @"\Application Data\syvarel\G-Alarm\GAlarmReload.exe", "");
            btnCancel_MouseUp(sender, e, false);
        }

        void btnCancel_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            Close();
        }

        private void LoadOptions()
        {
            
            // The skin name comes from the registry, with the current one as default; a skin
            // folder that doesn't exist falls back to "default".
            Variables.Skin = Functions.GetReg("Skin",Variables.Skin);
            if (!System.IO.Directory.Exists(Functions.StartupPath +  @"\skins\" + Variables.Skin))
            {
                Variables.Skin = "default";
            }

            Functions.LoadColors();
            // A registry FGColor of "r,g,b", such as "255,128,0", overrides the skin colour set by
            // LoadColors.
            string fg = Functions.GetReg("FGColor", "");
            if (fg != "")
            {
                string[] FGc = fg.Split(',');
                Variables.FGColor = Color.FromArgb(
                    Convert.ToInt32(FGc[0]),
                    Convert.ToInt32(FGc[1]),
                    Convert.ToInt32(FGc[2]));
            }
            
        }

        /// <summary>
        /// Frees the background bitmap; any later paint then fills the buffer with black instead.
        /// </summary>
        private void PopupForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Wallpaper != null)
            {
                Wallpaper.Dispose();
                Wallpaper = null;
            }
        }

        #region MouseEvents
        private void PopupForm_MouseDown(object sender, MouseEventArgs e)
        {
            MellaFen.ASubPage CurSubpage = this.frmM.CurrentSubpage;
            // The hit area is a 12 by 12 box (scaled) that starts 3 units up and left of the touch
            // point, so it reaches 9 units right and down. At scale 1, a tap at (50, 60) tests
            // (47, 57, 12, 12).
            Rectangle rect = new Rectangle(e.X - MellaFen.AScale.Scale(3),
                e.Y - MellaFen.AScale.Scale(3),MellaFen.AScale.Scale(12),
                MellaFen.AScale.Scale(12));

            // The first visible, enabled control in Sticky order that meets the box gets the
            // press; a miss leaves MouseDownCtrl null.
            MouseDownCtrl = null;
            foreach (MellaFen.AControl item in CurSubpage.Sticky)
            {
                if (item.Visible && !item.Disabled && rect.IntersectsWith(item.Rectangle))
                {
                    item.OnMouseDown(e, false);
                    Invalidate(item.Rectangle);
                    MouseDownCtrl = item;
                    break;
                }
            }
        }

        private void PopupForm_MouseUp(object sender, MouseEventArgs e)
        {
            MellaFen.ASubPage CurSubpage = this.frmM.CurrentSubpage;

            // Uses the same hit box as mouse-down. A release counts as a click only on the control
            // that was pressed.
            Rectangle rect = new Rectangle(e.X - MellaFen.AScale.Scale(3),
                e.Y - MellaFen.AScale.Scale(3), MellaFen.AScale.Scale(12),
                MellaFen.AScale.Scale(12));

            foreach (MellaFen.AControl item in CurSubpage.Sticky)
            {

                if (item.Visible && !item.Disabled &&
                    rect.IntersectsWith(item.Rectangle) && MouseDownCtrl == item)
                {
                    item.OnMouseUp(e, false);
                    Invalidate(item.Rectangle);
                    // The loop stops here, so the pressed state of later controls is left
                    // untouched.
                    break;
                }
                // Released away from the pressed control: an up-down still gets OnMouseUp with
                // true as its second argument, while other controls only lose their pressed state.
                if (MouseDownCtrl == item)
                {
                    if (item is MellaFen.AUpDown)
                    {
                        ((MellaFen.AUpDown)item).Pressed = false;
                        item.OnMouseUp(e, true);
                    }
                    else
                    {
                        item.Pressed = false;
                    }
                    Invalidate(item.Rectangle);
                }
                else
                {
                    item.Pressed = false;
                }

            }
        }
        #endregion MouseEvents
        
        #endregion Events
        
        #region Paint

        /// <summary>
        /// Draws off-screen into a fresh 32-bit buffer, then copies it to the screen in one go. The
        /// buffer is created and disposed on every paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            PrepareBackBuffer();

            // Paint the buffer
            DoOnPaint(myBackBufferGraphics, e.ClipRectangle, this.frmM.CurrentSubpage);

            //draw to screen
            e.Graphics.DrawImage(myBackBuffer, 0, 0);

            //cleanup
            DisposeBackBuffer();
        }

        /// <summary>
        /// The wallpaper is stretched to the scaled 180 by 150 area, and each visible control is
        /// drawn only if it meets the clip rectangle.
        /// </summary>
        private void DoOnPaint(Graphics bGraphics, Rectangle DrawRect, MellaFen.ASubPage thisS)
        {
            if (Wallpaper != null)
            {
                bGraphics.DrawImage(Wallpaper,
                    new Rectangle(0, 0, MellaFen.AScale.Scale(180),
                    MellaFen.AScale.Scale(150)),
                    new Rectangle(0, 0, Wallpaper.Width, Wallpaper.Height),
                    GraphicsUnit.Pixel);
            }
            else
                bGraphics.Clear(Color.Black);

            // One device context is taken, after the background is drawn, for the rest of the pass
            // and handed to the controls that draw through it. It is released at the end.
            IntPtr hdc = (IntPtr)bGraphics.GetHdc();

            #region Stickies

            bool needtodraw;
            int tries;
            foreach (MellaFen.AControl item in thisS.Sticky)
            {
                if (item.Visible)
                {
                    needtodraw = false;
                    tries = 0;
                    // A control whose Draw throws is tried again, up to three attempts in all, and
                    // is then skipped for this paint. Controls of other types draw nothing but
                    // still count as done.
                    while (!needtodraw)
                    {
                        try
                        {
                            if (item is MellaFen.AButton)
                            {
                                Rectangle itemrect = item.Rectangle;
                                if(itemrect.IntersectsWith(DrawRect))
                                    ((MellaFen.AButton)item).Draw(bGraphics, hdc, 0);
                            }
                            else if (item is MellaFen.ALabel)
                            {
                                Rectangle itemrect = item.Rectangle;
                                if (itemrect.IntersectsWith(DrawRect))
                                    ((MellaFen.ALabel)item).Draw(bGraphics, 0);
                            }
                            else if (item is MellaFen.AUpDown)
                            {
                                if (item.Rectangle.IntersectsWith(DrawRect))
                                    ((MellaFen.AUpDown)item).Draw(bGraphics, hdc, 0);
                            }
                            needtodraw = true;
                        }
                        catch
                        {
                            if (++tries > 2) needtodraw = true;
                        }
                    }
                }
            }
            
            #endregion Stickies
            // Released after all controls are drawn and before OnPaint copies the buffer to the
            // screen.
            bGraphics.ReleaseHdc(hdc);
        }

        /// <summary>
        /// Skipping the erase leaves the buffer copy in OnPaint as the only write to the screen.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs paintg)
        {
            // Do nothing since the wallpaper is the whole screen
        }
        #endregion Paint

        #region BackBuffer
        private void PrepareBackBuffer()
        {
            // The buffer spans the screen's working area rather than the form's client size, with
            // 32-bit pixels.
            myBackBuffer = ABmp.ABitmap.Bmp(Screen.PrimaryScreen.WorkingArea.Width,
                Screen.PrimaryScreen.WorkingArea.Height,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            myBackBufferGraphics = Graphics.FromImage(myBackBuffer);
        }

        private void DisposeBackBuffer()
        {
            if (myBackBuffer != null)
            {
                myBackBuffer.Dispose();
                myBackBuffer = null;
            }
            if (myBackBufferGraphics != null)
            {
                myBackBufferGraphics.Dispose();
                myBackBufferGraphics = null;
            }
        }
        #endregion BackBuffer

        #region UpDown
        /// <summary>
        /// Ends a hold: stops the repeat, restores the 800 ms first delay for the next press, and
        /// clears both directions.
        /// </summary>
        private void ud_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            tmrUpDown.Enabled = false;
            tmrUpDown.Interval = 800;
            tudMinute = udType.Disabled;
            tudHour = udType.Disabled;
            ((MellaFen.AUpDown)sender).Pressed = false;
        }

        /// <summary>
        /// A press on the right half of an up-down steps up, and one on the left half steps down.
        /// One step is applied at once, and tmrUpDown then repeats it.
        /// </summary>
        void ud_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            MellaFen.AUpDown aud = (MellaFen.AUpDown)sender;
            if (e.X > (aud.Width/2))
            {
                aud.PressedUp = true;
                if (sender == udMinute)
                {
                    datTime = datTime.AddMinutes(1);
                    lblClock.Text = datTime.ToString(Variables.TimeFormat);
                    tudMinute = udType.Up;
                    Invalidate(lblClock.Rectangle);
                }
                else if (sender == udHour)
                {
                    datTime = datTime.AddHours(1);
                    lblClock.Text = datTime.ToString(Variables.TimeFormat);
                    tudHour = udType.Up;
                    Invalidate(lblClock.Rectangle);
                }

            }
            else
            {
                aud.PressedDown = true;
                if (sender == udMinute)
                {
                    datTime = datTime.AddMinutes(-1);
                    lblClock.Text = datTime.ToString(Variables.TimeFormat);
                    tudMinute = udType.Down;
                    Invalidate(lblClock.Rectangle);
                }
                if (sender == udHour)
                {
                    datTime = datTime.AddHours(-1);
                    lblClock.Text = datTime.ToString(Variables.TimeFormat);
                    tudHour = udType.Down;
                    Invalidate(lblClock.Rectangle);
                }

            }
            // Starting the timer here pairs with ud_MouseUp stopping it.
            tmrUpDown.Enabled = true;
        }
        
        /// <summary>
        /// The first tick comes after 800 ms and later ticks every 100 ms. Holding hour-up for
        /// about 1.3 s gives one step at once plus ticks near 0.8, 0.9, 1.0, 1.1, 1.2 and 1.3 s,
        /// about 7 hours in all.
        /// </summary>
        private void tmrUpDown_Tick(object sender, EventArgs e)
        {
            tmrUpDown.Interval = 100;
            if (tudHour != udType.Disabled)
            {
                datTime = datTime.AddHours((int)tudHour);
                lblClock.Text = datTime.ToString(Variables.TimeFormat);
                Invalidate(lblClock.Rectangle);
            }
            else if (tudMinute != udType.Disabled)
            {
                datTime = datTime.AddMinutes((int)tudMinute);
                lblClock.Text = datTime.ToString(Variables.TimeFormat);
                Invalidate(lblClock.Rectangle);
            }
        }

        #endregion UpDown

        #region Designer
        private IContainer components = null;
        /// <summary>
        /// Created in InitializeComponent with Enabled left false; the up-down handlers start and
        /// stop it.
        /// </summary>
        System.Windows.Forms.Timer tmrUpDown;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The 800 ms interval set here matches the first-hold delay that ud_MouseUp restores. The
        /// form has no border and no control box.
        /// </summary>
        private void InitializeComponent()
        {
            this.tmrUpDown = new System.Windows.Forms.Timer();
            
            this.SuspendLayout();
            this.tmrUpDown.Interval = 800;
            this.tmrUpDown.Tick += new System.EventHandler(this.tmrUpDown_Tick);
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(182, 126);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PopupForm";
            this.Text = "G-Alarm";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PopupForm_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PopupForm_MouseUp);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.PopupForm_Closing);
            this.ResumeLayout(false);
            
        }
        #endregion Designer
    }

}

namespace GAlarmPopup.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // This class was auto-generated by the StronglyTypedResourceBuilder
    // class via a tool like ResGen or Visual Studio.
    // To add or remove a member, edit your .ResX file then rerun ResGen
    // with the /str option, or rebuild your VS project.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Stays null unless Culture is set.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Created on first access and cached for later calls.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GAlarmPopup.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
