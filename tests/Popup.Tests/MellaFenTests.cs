/*
 * Tests the skin controls of the popup without showing a window, calling their mouse and draw
 * methods directly. Each control is given the shared form as Owner, and mouse positions are
 * written in unscaled layout units and scaled with AScale, which the constructor prepares for
 * every test. The numeric, combo and text box tests check value clamping, wrapping, stepping and
 * focus events. The button test builds PNG frame strips and draws the button repeatedly to see
 * which frame shows.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using MellaFen;
using Xunit;

public class MellaFenTests
{
    /// <summary>
    /// One form serves as Owner for every control in a test.
    /// </summary>
    Form owner = new Form();

    public MellaFenTests()
    {
        // Keeps Mono from installing a forms context that would be gone when the test domain
        // unloads.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        // Must run before At or any control layout, since both use the ratio it sets.
        AScale.SetRatio();
    }

    static MouseEventArgs At(int x, int y)
    {
        // The same scaling is applied here as to the control positions, so layout coordinates hit
        // the same spots.
        return new MouseEventArgs(MouseButtons.Left, 1, AScale.Scale(x), AScale.Scale(y), 0);
    }

    ANumeric Numeric()
    {
        ANumeric n = new ANumeric();
        n.Owner = owner;
        n.Rectangle = new Rectangle(0, 0, 240, 44);
        return n;
    }

    [Fact]
    public void NumericClampsSignsAndTakesTheMinimumForText()
    {
        ANumeric n = Numeric();
        n.MinValue = -10;
        n.MaxValue = 10;
        // 15 is clamped to the maximum 10, and positive values are shown with a plus sign.
        n.Value = 15;
        Assert.Equal("+10", n.Text);
        n.Value = -20;
        Assert.Equal(-10, n.Value);
        n.Value = 0;
        // Zero is shown without a sign.
        Assert.Equal("0", n.Text);
        // Text that is not a number sets the value to the minimum.
        n.Text = "abc";
        Assert.Equal(-10, n.Value);
    }

    [Fact]
    public void NumericRangeEndsPushEachOtherAndKeepTheValueInside()
    {
        ANumeric n = Numeric();
        // A minimum above the current maximum pushes the maximum to one more, 151, and the value
        // up to 150.
        n.MinValue = 150;
        Assert.Equal(151, n.MaxValue);
        Assert.Equal(150, n.Value);
        n = Numeric();
        // A maximum below the minimum pushes the minimum to one less, -6.
        n.MaxValue = -5;
        Assert.Equal(-6, n.MinValue);
        Assert.Equal(-5, n.Value);
    }

    [Fact]
    public void NumericButtonsStepOnPressAndAReleaseOnTheNumberFocuses()
    {
        ANumeric n = Numeric();
        n.Value = 50;
        n.Step = 5;
        int got = 0;
        n.GotFocus += delegate { got++; };
        using (Bitmap b = new Bitmap(480, 88))
        using (Graphics g = Graphics.FromImage(b))
        using (Graphics forImages = Graphics.FromImage(b))
        {
            IntPtr hdc = forImages.GetHdc();
            // Without a draw the button and number areas are not laid out, so the taps below would
            // hit nothing.
            n.Draw(g, hdc, 0);   // lays out the buttons and the number
            forImages.ReleaseHdc(hdc);
        }
        // The minus button sits near the left edge; x 25 falls on it.
        n.OnMouseDown(At(25, 22), false);
        Assert.True(n.PressedDown);
        n.OnMouseUp(At(25, 22), false);
        Assert.Equal(45, n.Value);
        Assert.False(n.Focused);
        n.OnMouseDown(At(214, 22), false);
        // The plus button near the right edge steps on the press alone: 45 + 5 = 50 before any
        // release.
        Assert.Equal(50, n.Value);
        n.OnMouseUp(At(120, 22), false);
        // A second release on the number must not raise GotFocus again.
        n.OnMouseUp(At(120, 22), false);
        Assert.True(n.Focused);
        Assert.Equal(1, got);
        Assert.False(n.Pressed);
    }

    [Fact]
    public void ComboWrapsOneStepAndIgnoresAnEmptyList()
    {
        ACmbBox c = new ACmbBox();
        c.Owner = owner;
        int changed = 0;
        c.SelectedIndexChanged += delegate { changed++; };
        c.SelectedIndex = 1;
        // With an empty list the index is left at -1 and no change is reported.
        Assert.Equal(-1, c.SelectedIndex);
        c.Items.AddRange(new[] { "a", "b", "c" });
        // -1 wraps to the last item, index 2, and 3 wraps to the first, index 0; each counts as
        // one change.
        c.SelectedIndex = -1;
        Assert.Equal(2, c.SelectedIndex);
        c.SelectedIndex = 3;
        Assert.Equal(0, c.SelectedIndex);
        Assert.Equal(2, changed);
    }

    [Fact]
    public void ComboArrowsStepAndATapOnTheTextIsReported()
    {
        ACmbBox c = new ACmbBox();
        c.Owner = owner;
        c.Items.AddRange(new[] { "a", "b", "c" });
        c.SelectedIndex = 0;
        int clicked = 0;
        c.TextClicked += delegate { clicked++; };
        // The left arrow steps back from 0, wrapping to 2; the right arrow then wraps forward to
        // 0.
        c.OnMouseUp(At(22, 22), false);
        Assert.Equal(2, c.SelectedIndex);
        c.OnMouseUp(At(218, 22), false);
        Assert.Equal(0, c.SelectedIndex);
        // A tap on the text only raises TextClicked and leaves the selection as it was.
        c.OnMouseUp(At(120, 22), false);
        Assert.Equal(1, clicked);
        Assert.Equal(0, c.SelectedIndex);
    }

    [Fact]
    public void TextBoxFocusesOnReleaseAndReportsOnlyChanges()
    {
        ATxtBox t = new ATxtBox();
        t.Owner = owner;
        t.Rectangle = new Rectangle(0, 0, 240, 44);
        int got = 0, lost = 0;
        t.GotFocus += delegate { got++; };
        t.LostFocus += delegate { lost++; };
        // Two releases raise GotFocus once, and two clears raise LostFocus once: events fire only
        // on a change.
        t.OnMouseUp(At(10, 10), false);
        t.OnMouseUp(At(10, 10), false);
        t.Focused = false;
        t.Focused = false;
        Assert.Equal(1, got);
        Assert.Equal(1, lost);
    }

    // A PNG strip of equal frames, one colour each, loaded as the skins load theirs.
    static IImage Strip(string name, int width, int height, params Color[] frames)
    {
        string file = Path.Combine(Path.GetTempPath(), name + ".png");
        using (Bitmap b = new Bitmap(width, height))
        using (Graphics g = Graphics.FromImage(b))
        {
            // Frame i fills the band from i * width / n, n bands wide in all; each band has one
            // colour.
            for (int i = 0; i < frames.Length; i++)
                using (SolidBrush br = new SolidBrush(frames[i]))
                    g.FillRectangle(br, i * width / frames.Length, 0, width / frames.Length, height);
            b.Save(file, ImageFormat.Png);
        }
        return ASkin.PNGFromFile(file);
    }

    // Draws the button once and gives the colour near its right edge.
    static int Shown(AButton b)
    {
        using (Bitmap bmp = new Bitmap(b.Width, b.Height))
        using (Graphics g = Graphics.FromImage(bmp))
        {
            // Drawn at time 0, so each call advances the animation by one frame when the frame
            // time is 0.
            b.Draw(g, IntPtr.Zero, 0);
            // Sampled six pixels in from the right edge at mid-height, where any frame scaled to
            // the button shows its colour.
            return bmp.GetPixel(b.Width - 6, b.Height / 2).ToArgb();
        }
    }

    [Fact]
    public void AnimatedButtonShowsEachFrameWhateverItsImageHeightAndItsPressedImage()
    {
        // Images half and one and a half times the button's height; the pressed one is a strip of
        // two frames as high as the button.
        foreach (double r in new[] { 0.5, 1.5 })
        {
            AButton b = new AButton();
            b.Owner = owner;
            b.Rectangle = new Rectangle(0, 0, 40, 20);
            // For r 0.5 each frame is 20 by 10, so the strip is 60 by 10; for r 1.5 a frame is 60
            // by 30 and the strip 180 by 30.
            int w = (int)(b.Width * r), h = (int)(b.Height * r);
            b.Image = Strip("strip" + r, 3 * w, h, Color.Red, Color.Lime, Color.Blue);
            b.Image_p = Strip("strip_p" + r, 2 * b.Width, b.Height, Color.Yellow, Color.Cyan);
            // A frame time of 0 lets every draw move to the next frame.
            b.FrameTime = b.FrameTime_p = 0;
            using (Bitmap wallpaper = new Bitmap(b.Width, b.Height))
                b.Cache(wallpaper);
            // Three frames cycle, so the fourth draw shows the first again.
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Lime.ToArgb(), Color.Blue.ToArgb(), Color.Red.ToArgb() },
                new[] { Shown(b), Shown(b), Shown(b), Shown(b) });
            b.Pressed = true;
            // Once pressed, the button shows the pressed strip's frames in order.
            Assert.Equal(new[] { Color.Yellow.ToArgb(), Color.Cyan.ToArgb() }, new[] { Shown(b), Shown(b) });
        }
    }
}
