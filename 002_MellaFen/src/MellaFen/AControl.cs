/*
 * Base for lightweight controls that the owner form draws itself. It holds position and size in
 * scaled pixels, a pressed flag, visibility and mouse events. Setters multiply by AScale.Ratio,
 * and SizeChanged is raised when the size or the rectangle changes. The form passes mouse input to
 * OnMouseDown and OnMouseUp. These set Pressed, call handlers with coordinates relative to the
 * control, and invalidate the control's area so it gets redrawn.
 */
using System;

namespace MellaFen
{
    public class AControl : IDisposable
    {
        private int left = 0;
        private int top = 0;
        private int width = 0;
        private int height = 0;

        /// <summary>
        /// Set true by OnMouseDown and false by OnMouseUp; AButton chooses its pressed image from
        /// it.
        /// </summary>
        public bool Pressed = false;

        public string Name = "";

        public int RefreshRate = 20;//ms

        private bool visible = true;
        /// <summary>
        /// The form that is invalidated on changes; when it is null, no repaint is requested.
        /// </summary>
        public System.Windows.Forms.Form Owner;
        
        /// <summary>
        /// A change invalidates the whole owner; errors from Invalidate are ignored.
        /// </summary>
        public bool Visible
        {
            get
            {                    
                return visible;
            }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    try
                    {
                        if (Owner != null)
                        {
                            Owner.Invalidate();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        public bool Disabled = false;

        public int LangID = -1;
        public int[] LangIDs;

        #region Disposable methods

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            DoDispose(true);
        }
        void DoDispose(bool disposing)
        {
            Dispose(disposing);
        }

        /// <summary>
        /// Goes through the same virtual Dispose(bool), so a subclass's override also runs during
        /// finalization.
        /// </summary>
        ~AControl()
        {
            DoDispose(false);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion
        
        public delegate void SizeChangedHandler(object sender);
        public event SizeChangedHandler SizeChanged;
        /// <summary>
        /// Getters return stored values that are already scaled, while setters scale their input.
        /// With Ratio 2, setting 10 stores 20, and a following Left = Left stores 40.
        /// </summary>
        public int Left
        {
            get
            {
                return left;
            }
            set
            {
                left = MellaFen.AScale.Scale(value);
            }
        }

        public int Top
        {
            get
            {
                return top;
            }
            set
            {
                top = MellaFen.AScale.Scale(value);
            }
        }

        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                // SizeChanged fires only when the scaled width differs from the stored one.
                if (width != MellaFen.AScale.Scale(value))
                {
                    width = MellaFen.AScale.Scale(value);
                    if (SizeChanged != null)
                    {
                        SizeChanged(this);
                    }
                }
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                if (height != MellaFen.AScale.Scale(value))
                {
                    height = MellaFen.AScale.Scale(value);
                    if (SizeChanged != null)
                    {
                        SizeChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// The setter compares every scaled field and writes the backing fields directly.
        /// SizeChanged therefore fires once, even when only X or Y changed.
        /// </summary>
        public System.Drawing.Rectangle Rectangle
        {
            get
            {
                return new System.Drawing.Rectangle(Left, Top, Width, Height);
            }
            set
            {
                if (Left != MellaFen.AScale.Scale(value.X) || Top != MellaFen.AScale.Scale(value.Y) ||
                        Width != MellaFen.AScale.Scale(value.Width) || Height != MellaFen.AScale.Scale(value.Height))
                {
                    left = MellaFen.AScale.Scale(value.X);
                    top = MellaFen.AScale.Scale(value.Y);
                    width = MellaFen.AScale.Scale(value.Width);
                    height = MellaFen.AScale.Scale(value.Height);                    
                    if (SizeChanged != null) SizeChanged(this);
                }
            }
        }

        /// <summary>
        /// Handlers receive coordinates relative to the control and the Movable flag passed in by
        /// the caller.
        /// </summary>
        public delegate void MouseDownHandler(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable);
        public event MouseDownHandler MouseDown;
        public delegate void MouseUpHandler(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable);
        public event MouseUpHandler MouseUp;

        /// <summary>
        /// Pressed is set before the handlers run, so they see the pressed state. When Movable is
        /// set, the invalidated area is shifted by AForm.MouseMoveTop, the offset movable controls
        /// are drawn with.
        /// </summary>
        public virtual void OnMouseDown(System.Windows.Forms.MouseEventArgs e, bool Movable)
        {
            // Click count is 1 and wheel delta is 0. X and Y are made relative to the scaled
            // rectangle: a tap at (35, 60) on a control at (20, 40) gives (15, 20).
            System.Windows.Forms.MouseEventArgs MouseEventArgs = new System.Windows.Forms.MouseEventArgs(
                    e.Button, 1, e.X - Rectangle.Left, e.Y - Rectangle.Top, 0);
            Pressed = true;
            if (MouseDown != null)
            {
                MouseDown(this, MouseEventArgs, Movable);
            }
            if (Owner != null)
            {
                System.Drawing.Rectangle rect = Rectangle;
                if(Movable)
                    rect.Y += MellaFen.AForm.MouseMoveTop;
                Owner.Invalidate(rect);
            }

        }
        public virtual void OnMouseUp(System.Windows.Forms.MouseEventArgs e, bool Movable)
        {
            System.Windows.Forms.MouseEventArgs MouseEventArgs = new System.Windows.Forms.MouseEventArgs(
                    e.Button, 1, e.X - Rectangle.Left, e.Y - Rectangle.Top, 0);
            Pressed = false;
            if (MouseUp != null)
            {
                MouseUp(this, MouseEventArgs, Movable);
            }
            
            // The click pulse needs vibration enabled and at least one mouse handler attached; a
            // control with no handlers gives no pulse.
            if (AHaptic.Enabled && (MouseDown != null || MouseUp != null))
            {
                MellaFen.AHaptic.ClickVibrate();
            }

            if (Owner != null)
            {
                System.Drawing.Rectangle rect = Rectangle;
                if (Movable)
                    rect.Y += MellaFen.AForm.MouseMoveTop;
                Owner.Invalidate(rect);
            }
        }
    }
}
