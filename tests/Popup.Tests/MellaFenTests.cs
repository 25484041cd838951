using System;
using System.Drawing;
using System.Windows.Forms;
using MellaFen;
using Xunit;

public class MellaFenTests
{
    Form owner = new Form();

    public MellaFenTests()
    {
        WindowsFormsSynchronizationContext.AutoInstall = false;
        AScale.SetRatio();
    }

    static MouseEventArgs At(int x, int y)
    {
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
        n.Value = 15;
        Assert.Equal("+10", n.Text);
        n.Value = -20;
        Assert.Equal(-10, n.Value);
        n.Value = 0;
        Assert.Equal("0", n.Text);
        n.Text = "abc";
        Assert.Equal(-10, n.Value);
    }

    [Fact]
    public void NumericRangeEndsPushEachOtherAndKeepTheValueInside()
    {
        ANumeric n = Numeric();
        n.MinValue = 150;
        Assert.Equal(151, n.MaxValue);
        Assert.Equal(150, n.Value);
        n = Numeric();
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
            n.Draw(g, hdc, 0);   // lays out the buttons and the number
            forImages.ReleaseHdc(hdc);
        }
        n.OnMouseDown(At(25, 22), false);
        Assert.True(n.PressedDown);
        n.OnMouseUp(At(25, 22), false);
        Assert.Equal(45, n.Value);
        Assert.False(n.Focused);
        n.OnMouseDown(At(214, 22), false);
        Assert.Equal(50, n.Value);
        n.OnMouseUp(At(120, 22), false);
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
        Assert.Equal(-1, c.SelectedIndex);
        c.Items.AddRange(new[] { "a", "b", "c" });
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
        c.OnMouseUp(At(22, 22), false);
        Assert.Equal(2, c.SelectedIndex);
        c.OnMouseUp(At(218, 22), false);
        Assert.Equal(0, c.SelectedIndex);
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
        t.OnMouseUp(At(10, 10), false);
        t.OnMouseUp(At(10, 10), false);
        t.Focused = false;
        t.Focused = false;
        Assert.Equal(1, got);
        Assert.Equal(1, lost);
    }
}
