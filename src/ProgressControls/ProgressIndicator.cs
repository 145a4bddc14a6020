using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;

namespace ProgressControls
{
    /// <summary>
    /// Provides an animated control that displays progress of an operation
    /// </summary>
    public class ProgressIndicator : Control
    {
        /// <summary>
        /// Static value to premit comparison of CPU usage
        /// </summary>
        private static Stopwatch stopwatch = Stopwatch.StartNew();

        #region private values

        /// <summary>
		/// the time when the last change was made
		/// </summary>
		private long _millisecondTime;
		/// <summary>
		/// the used tick value
		/// </summary>
		private long _internalTicks;
        /// <summary>
        /// ticks for fade effect
        /// </summary>
        private int _ticksForFade = 300;
        /// <summary>
        /// remaining ticks in fade effect
        /// </summary>
        private int _fadeTicks;

        /// <summary>
        /// Used to store value for running property
        /// </summary>
        private bool _running;

        #endregion

        #region creation and destruction

        /// <summary>
        /// Creates a new instance of the ProgressIndicator class.
        /// </summary>
        public ProgressIndicator()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// set styles optimize rendering
			SetStyle(
				ControlStyles.UserPaint |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer, true);
		    // ResizeRedraw repaints on every size change, since the drawing scales with Width.
		    // SupportsTransparentBackColor allows a translucent BackColor.
		    SetStyle(ControlStyles.ResizeRedraw |
		    ControlStyles.SupportsTransparentBackColor, true);
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets/sets the Color for the circles to be rendered
		/// </summary>
		[
        DefaultValue(typeof(Color), "20, 20, 20"),
		Description("Gets or sets the base color for the circles."),
		Category("Appearance")
		]
		public Color RunColor
		{
			get
			{
				return _runColor;
			}
			set
			{
				_runColor=value;
				Invalidate();
			}
		}
        private Color _runColor = Color.FromArgb(20, 20, 20);

        /// <summary>
        /// Gets/sets the Color for the circles to be rendered if not running
        /// </summary>
        [
        DefaultValue(typeof(Color), "64, 20, 20, 20"),
        Description("Gets or sets the stop color for the circles."),
        Category("Appearance")
        ]
        public Color StopColor
        {
            get
            {
                return _stopColor;
            }
            set
            {
                _stopColor = value;
                Invalidate();
            }
        }
        private Color _stopColor = Color.FromArgb(64, 20, 20, 20);

        /// <summary>
        /// Gets/sets a value indicating if the animation should start automatically
        /// </summary>
        [
        DefaultValue(false),
		Description("Gets or sets a value indicating if the animation should start automatically."),
		Category("Behavior")
		]
        public bool Running
		{
			get
			{
				return _running;
			}
			set
			{
                // After Stop this reads false at once, even while the fade-out is still animating.
                if (value)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
			}
		}

		/// <summary>
		/// Gets/sets the scale for the circles raging from 0.1 to 1.0
		/// </summary>
		[
        DefaultValue(0.7f),
		Description("Gets or sets the scale for the circles raging from 0.1 to 1.0."),
		Category("Appearance")
		]
		public float CircleSize
		{
			get
			{
				return _circleSize;
			}
			set
			{
				// Zero or less becomes 0.1 and anything above 1.0 becomes 1.0. A positive value
				// under 0.1 is kept as given.
				if(value <= 0.0)
				{
					_circleSize = 0.1f;
				}
				else
				{
					_circleSize = value > 1.0? 1.0f : value;
				}
				Invalidate();
			}
		}
        private float _circleSize = 0.7f;

        /// <summary>
        /// Gets/sets the time between the animation steps
        /// </summary>
        [
        DefaultValue(700),
		Description("Gets or sets the time between the animation steps."),
		Category("Behavior")
		]
        public int MillisecondsPerRound
		{
			get
			{
				return _ticksPerRound;
			}
			set
			{
				// The floor of 100 ms keeps the per-step length in OnPaint from reaching zero.
				if(value > 100)
				{
					_ticksPerRound = value;
				}
				else
				{
					_ticksPerRound = 100;
				}
			}
		}
        private int _ticksPerRound = 700;

        [
        DefaultValue(300),
        Description("Gets or sets the time for animation fades."),
        Category("Behavior")
        ]
        public int FadeTime
        {
            get
            {
                return _ticksForFade;
            }
            set
            {
                // Zero is accepted and turns the fade off, and Start and Stop then skip their
                // phase shift.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("FadeTime", "FadeTime must be a positive integer.");
                }
                else
                {
                    _ticksForFade = value;
                }
            }
        }

        /// <summary>
		/// Gets/sets the number of circles
		/// </summary>
		[
        DefaultValue(25),
		Description("Gets or sets the number of circles used in the animation."),
		Category("Behavior")
		]
		public int NumberOfCircles
		{
			get
			{
				return _numberOfCircles;
			}
			set
			{
				if(value <= 0)
				{
					throw new ArgumentOutOfRangeException("value", "Number of circles must be a positive integer.");
				}
				_numberOfCircles=value;
                // NumberOfVisibleCircles rejects values above this total, so it is shrunk along
                // with it. When raising both, set this property first.
                if (_numberOfVisibleCircles > _numberOfCircles)
                {
                    _numberOfVisibleCircles = _numberOfCircles;
                }
				Invalidate();
			}
		}
        private int _numberOfCircles = 25;

        /// <summary>
        /// Gets/sets the number of visible circles
        /// </summary>
        [
        DefaultValue(25),
        Description("Gets or sets the number of circles used in the animation."),
        Category("Behavior")
        ]
        public int NumberOfVisibleCircles
        {
            get
            {
                return _numberOfVisibleCircles;
            }
            set
            {
                if (value <= 0 || value > _numberOfCircles)
                {
                    throw new ArgumentOutOfRangeException("value", "Number of circles must be a positive integer and less"
                        + " than or equal to the number of circles.");
                }
                _numberOfVisibleCircles = value;
                Invalidate();
            }
        }
        private int _numberOfVisibleCircles = 25;

        /// <summary>
		/// Gets/sets a value indicationg if the rotation should be clockwis or counter-clockwise
		/// </summary>
		[
        DefaultValue(RotationType.Clockwise),
		Description("Gets or sets a value indicating if the rotation should be clockwise or counter-clockwise."),
		Category("Behavior")
		]
		public RotationType Rotation
		{
			get
			{
				return _rotation;		
			}
			set
			{
				_rotation =value;
			}
		}
        private RotationType _rotation = RotationType.Clockwise;


		#endregion

		#region methods

		/// <summary>
		/// resumes animation
		/// </summary>
		public void Start()
		{
            if (!_running)
            {
                // Restart the clock only if no fade-out is still ticking, so the idle gap is not
                // counted as animation time.
                if (!timerAnimation.Enabled)
                {
                    _millisecondTime = stopwatch.ElapsedMilliseconds;
                }
                // _running is still false here, so this first winds down any fade-out that
                // remains.
                UpdateValue();
                if (_ticksForFade > 0)
                {
                    // f is the share of the fade not yet reached, and the phase shifts by a round
                    // times f squared. With a 700 ms round at 150 of 300 fade ticks, f is 0.5 and
                    // the shift is 175. Stop removes the same formula at its own fade position.
                    float fadefactor = 1 - (float)_fadeTicks / _ticksForFade;
                    _internalTicks += (int)(_ticksPerRound * fadefactor * fadefactor);
                }
                _running = true;
                timerAnimation.Enabled = true;
            }
		}

		/// <summary>
		/// stops animation
		/// </summary>
		public void Stop()
		{
            if (_running)
            {
                // The timer keeps running, and UpdateValue counts the fade down and then halts it.
                if (_ticksForFade > 0)
                {
                    float fadefactor = 1 - (float)_fadeTicks / _ticksForFade;
                    _internalTicks -= (int)(_ticksPerRound * fadefactor * fadefactor);
                }
                _running = false;
            }
		}

        /// <summary>
        /// Completes the animation
        /// </summary>
        public void Complete()
        {
            // This ends at once with no fade-out. A _fadeTicks of zero gives the fully stopped
            // look.
            _running = false;
            timerAnimation.Stop();
            _fadeTicks = 0;
            Invalidate();
        }

		#endregion

		#region event handlers


		/// <summary>
		/// Renders the animated circles.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// calculate the amount of degrees to rotate for each slice
            var degrees = (int)_rotation * -360.0f / _numberOfCircles;
            // calculate the duration of each circle
			float cyclelength = (float)_ticksPerRound / NumberOfCircles;

            GraphicsState nGrfxState = e.Graphics.Save();
            // Moving the origin to the centre makes the rotations below turn each circle about the
            // middle of the control.
            e.Graphics.TranslateTransform((float)Width / 2, (float)Height / 2);

			e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;  
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;  
            
            float fadefactor;
            // 0 means fully running and 1 fully stopped. With no fade time the value jumps between
            // them according to _running.
            if (_ticksForFade > 0)
            {
                fadefactor = 1 - (float)_fadeTicks / _ticksForFade;
            }
            else
            {
                fadefactor = this._running ? 0 : 1;
            }

            float currentTicks = _internalTicks + _ticksPerRound * (int)_rotation;

            if (!_running)
            {
                // The multiplier and the divisor are the same field, so this adds fadefactor times
                // FadeTime, which is 150 ticks half way through a 300 ms fade.
                currentTicks += (_ticksPerRound * fadefactor * FadeTime / MillisecondsPerRound);
            }

			// This converts milliseconds to circle steps. 700 ms over 25 circles is 28 ms a step,
			// so 1400 ms is 50 steps.
			currentTicks = currentTicks / cyclelength;

            // A weight of 1 picks RunColor, so fadefactor 0 draws RunColor and 1 draws StopColor.
            Color blendedColor = BlendColors(_runColor, _stopColor, 1 - fadefactor);

            for (int i = 0; i < this._numberOfCircles; i++)
            {
                float modpos = (int)((i+currentTicks) % NumberOfCircles);

                // visible
                float alpha = (NumberOfVisibleCircles + NumberOfCircles * fadefactor - modpos) / NumberOfVisibleCircles;

                // Alpha is (visible + circles times fadefactor - position) / visible, clamped to
                // 0..1. While running with 10 of 25 visible, position 0 gives 1, position 5 gives
                // 0.5 and positions from 10 on give 0. When fully stopped, every circle gets 1.
                if (alpha > 1)
                {
                    alpha = 1;
                }

                if (alpha < 0)
                {
                    alpha = 0;
                }

				using ( SolidBrush brush = new SolidBrush(Color.FromArgb((int)(alpha * blendedColor.A), blendedColor)) )
				{

					//scale of the circles - affects "size" of gap
					float size = 4.5f/_circleSize;

					//scaled width and height
					float scaledHeight = (float)Width / size;
                    // The diameter is Width times CircleSize / 4.5. With Width 90 and size 0.7 the
                    // diameter is 14 and the shift 6, so the box spans 16 to 30. Its outer corner
                    // stays at a third of the width from centre whatever the size.
                    float scaledWidth = (float)Width / 4.5f - scaledHeight;

					float ellipse_x = Width / 9f + scaledWidth;
					float ellipse_y = Height / 9f + scaledWidth;
				
					e.Graphics.FillEllipse(brush, ellipse_x, ellipse_y, scaledHeight, scaledHeight);
				}    
				
                // rotate "down"/backwards for next slice
                e.Graphics.RotateTransform(degrees);
            }

            e.Graphics.Restore(nGrfxState);
			base.OnPaint(e);
        }

        /// <summary>
        /// Blends two colors.
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="blend">1 indicates color A and 0 indicates color B</param>
        /// <returns></returns>
        private Color BlendColors(Color A, Color B, float blend)
        {
            // Clamping keeps every channel within 0..255, outside which Color.FromArgb throws.
            // Alphas of 255 and 64 at a blend of 0.5 give 159.
            if (blend > 1)
            {
                blend = 1;
            }
            if (blend < 0)
            {
                blend = 0;
            }

            int nA = (int)(B.A + blend * (A.A - B.A));
            int nR = (int)(B.R + blend * (A.R - B.R));
            int nG = (int)(B.G + blend * (A.G - B.G));
            int nB = (int)(B.B + blend * (A.B - B.B));

            return Color.FromArgb(nA, nR, nG, nB);
        }

		/// <summary>
		/// Adapts the size of the control to remain squared
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			SetNewSize();
			base.OnResize (e);
		}

		/// <summary>
		/// Adapts the size of the control to remain squared
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			SetNewSize();
			base.OnSizeChanged (e);
		}

        private void SetNewSize()
        {
            // The larger side wins. Assigning Size re-enters these handlers, but with equal sides
            // nothing changes again.
            int nMaxDim = Math.Max(Width, Height);
            Size = new Size(nMaxDim, nMaxDim);
        }

	    /// <summary>
		/// Advance the animation
		/// </summary>
		private void UpdateValue()
		{
		    long currentTime = stopwatch.ElapsedMilliseconds;
            // Time comes from the stopwatch, so animation speed does not depend on the tick rate.
            int ticks = (int)(currentTime - _millisecondTime);
		    _millisecondTime = currentTime;
            _internalTicks += ticks;

            if (this.Running)
            {
                int fadeTime = _fadeTicks + ticks;
                _fadeTicks = fadeTime > _ticksForFade ? _ticksForFade : fadeTime;
            }
            else
            {
                // When fading out and the elapsed time passes what is left, the timer halts and
                // the fade resets until the next Start.
                if (ticks > _fadeTicks)
                {
                    timerAnimation.Stop();
                    _fadeTicks = 0;
                }
                else
                {
                    _fadeTicks -= ticks;
                }
            }
		}

        /// <summary>
        /// Advances animation on Timer.Tick
        /// </summary>
        private void timerAnimation_Tick(object sender, EventArgs e)
		{
			UpdateValue();
			Invalidate();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components owns timerAnimation, so this disposes the timer too.
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer timerAnimation;

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.timerAnimation = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timerAnimation
            // 
            this.timerAnimation.Interval = 20;
            this.timerAnimation.Tick += new System.EventHandler(this.timerAnimation_Tick);
            // 
            // ProgressIndicator
            // 
            this.Size = new System.Drawing.Size(16,16);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
