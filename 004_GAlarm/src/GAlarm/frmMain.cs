/*
 * Runs one ringing alarm as a full-screen form: it plays the playlist, vibrates and speaks the
 * time on background threads, and snoozes or closes on taps, keys, calls, shaking, turning the
 * phone over or a rising light level. The form's sub-pages are main (0), maths quiz (1), maze (2)
 * and snooze-length picker (3), switched through CurSPage, and quizzes gate waking, snoozing or
 * closing. The one-second tmrClock drives playback start, fade-in, snooze countdown, backlight and
 * sensor muting, while the 40 ms tmrInvalidate refreshes labels and moves the maze ball. A snooze
 * passes through Snooze and then tmrDoSnooze; a close is cancelled once, the players are freed by
 * tmrFirstClose, and tmrClose closes for real.
 */
using System;
using System.IO;
using System.Collections;
using Microsoft.WindowsCE.Forms;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Text;
using System.Text;

using Microsoft.WindowsMobile.Status;

using Sensors;
using MellaFen;
using ABmp;

using ScreenOrientation = Sensors.ScreenOrientation;

namespace GAlarm
{
	public class frmMain : Form
	{
		/// <summary>
		/// Minimum milliseconds between two painted frames, which OnPaint enforces by sleeping; the
		/// same value is tmrInvalidate's interval and is reused as a plain size in the snooze-grid
		/// and weather-icon layout.
		/// </summary>
		private const int MaxFramerateTime = 40;

		/// <summary>
		/// Wallpaper prepared by ASkin for the current skin; it is painted under every page except
		/// the maze, and PNGFromFile cuts each button's backdrop out of it, so it must exist before
		/// any button image is built.
		/// </summary>
		private Bitmap iWallpaper;
		/// <summary>
		/// Off-screen frame in layout orientation, created once by PrepareBackBuffer; OnPaint
		/// rotates it for 90 and 270 degree screens before copying it to the form.
		/// </summary>
		private Bitmap myBackBuffer;
		private Graphics myBackBufferGraphics;

		/// <summary>
		/// frmM holds the single page pMain; the constructor adds pMain's sub-pages in a fixed
		/// order, and the indices 1, 2 and 3 written to CurSPage elsewhere depend on that order.
		/// </summary>
		private AForm frmM = new AForm();
		private APage pMain = new APage();

		private ASubPage sMain = new ASubPage();
		private AButton btnMinimize;
		private AButton btnStop;

		private AButton btnSnooze;

		private AButton btnPlayerUp;
		private AButton btnPlayerDown;
		private AButton btnPrev;
		private AButton btnNext;
		private AButton btnVolD;
		private AButton btnVolU;
		private AButton btnPlayPause;
		private AButton btnClockBg;
		private AButton btnMediaText;

		private ALabel lblClock;
		private ALabel lblDate;
		private ALabel lblTitle;
		private ALabel lblCurrentSong;
		private ALabel lblVolume;
		private ALabel lblCurPos;

		private AButton btnMorgens;
		private AButton btnMittags;
		private AButton btnAbends;

		private ALabel lblMorgensH;
		private ALabel lblMorgensT;
		private ALabel lblMittagsH;
		private ALabel lblMittagsT;
		private ALabel lblAbendsH;
		private ALabel lblAbendsT;

		private ASubPage sCalc = new ASubPage();

		private ALabel lblCalcClock;
		private ALabel lblCalcTask;
		private AButton btnCalc1;
		private AButton btnCalc2;
		private AButton btnCalc3;
		private AButton btnCalc4;
		private ALabel lblCalc1;
		private ALabel lblCalc2;
		private ALabel lblCalc3;
		private ALabel lblCalc4;

		private AButton btnBack;

		private AButton btnCalcClockBg;

		private AButton btnCalcTask;

		private AButton btnWrongMaths;

		/// <summary>
		/// Default main-page rectangles in 240x320 layout units; a skin can replace them through
		/// positions.txt, ReposRect then centres them on wide screens, and a zero width or height
		/// hides the matching control.
		/// </summary>
		private Rectangle rectMinimize = new Rectangle(0, 0, 60, 36);
		private Rectangle rectStop = new Rectangle(60, 0, 180, 36);
		/// <summary>
		/// rectOldStop is the single wide stop button used when the skin has no minimize.png; a
		/// stop= line in positions.txt overwrites both stop rectangles at once.
		/// </summary>
		private Rectangle rectOldStop = new Rectangle(0, 0, 240, 36);
		private Rectangle rectSnooze = new Rectangle(0, 147, 240, 115);
		private Rectangle rectClock = new Rectangle(0, 36, 240, 100);

		private ASubPage sMaze = new ASubPage();

		private ABall myBall = new ABall();

		/// <summary>
		/// Control that draws the maze ball; its Ball struct holds position and velocity in
		/// back-buffer pixels, which tmrInvalidate_Tick, frmMain_MouseMove and ApplyScreenBounds
		/// update and DoOnPaint draws.
		/// </summary>
		internal class ABall:AControl
		{
			/// <summary>
			/// A struct, so code that copies it into a local must assign the copy back, as
			/// tmrInvalidate_Tick and frmMain_MouseMove do; ApplyScreenBounds instead writes
			/// straight into this field.
			/// </summary>
			public Ball myBall = new Ball();

			/// <summary>
			/// Bitmap kept as object; Dispose and Draw cast it back, and null means no ball image,
			/// in which case nothing is drawn for the ball.
			/// </summary>
			public object bmpBall = null;
			private System.Drawing.Imaging.ImageAttributes transp = new System.Drawing.Imaging.ImageAttributes();

			/// <summary>
			/// Pixels per tick for key steering; tmrInvalidate_Tick raises it by one for each tick
			/// a key stays held, up to MaxMoveSpeed, and frmMain_KeyUp resets it to 1.
			/// </summary>
			public int MoveSpeed = 1;
			public int MaxMoveSpeed = 20;

			public ABall()
				: base()
			{
				// Magenta pixels of the ball image are drawn transparent, so the corners of the
				// square bitmap do not cover the maze around the ball.
				this.transp.SetColorKey(Color.Magenta, Color.Magenta);
			}

			/// <summary>
			/// Finalizer path: disposes the ball bitmap with disposing set to false when Dispose
			/// was never called explicitly.
			/// </summary>
			~ABall()
			{
				this.Dispose(false);
			}

			/// <summary>
			/// Releases the ball bitmap and nulls the reference, so a second call finds null and
			/// skips it, and Draw stops painting the ball.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				//Bitmap-Objekt freigeben, wenn vorhanden
				if (this.bmpBall != null)
				{
					((Bitmap)bmpBall).Dispose();
					this.bmpBall = null;
				}

				base.Dispose(disposing);
			}

			public void Draw(Graphics gr)
			{
				//Kugel zeichnen, wenn das Bitmap vorhanden
				if (bmpBall != null)
				{
					// Scales the whole source image into a square of side 2 × Radius centred on
					// Position; with Radius 28 and Position (120, 60) the target square is (92,
					// 32, 56, 56).
					gr.DrawImage
						(
						(Bitmap)bmpBall,
						new Rectangle
						(
						(int)Math.Round(myBall.Position.X - myBall.Radius),
						(int)Math.Round(myBall.Position.Y - myBall.Radius),
						myBall.Radius * 2,
						myBall.Radius * 2
						),
						0, 0, ((Bitmap)bmpBall).Width, ((Bitmap)bmpBall).Height,
						GraphicsUnit.Pixel,
						this.transp
						);
				}
			}

			/// <summary>
			/// Pair of doubles, so positions and velocities stay fractional between frames and are
			/// only rounded when drawn or used as probe pixels.
			/// </summary>
			public struct Vector2D
			{
				//x- und y-Komponente des Vektors
				public double X;
				public double Y;

				//Konstruktor, setzt die x- und y-Komponente
				public Vector2D(double x, double y)
				{
					this.X = x;
					this.Y = y;
				}

				//ToString()-Implementierung.
				public override string ToString()
				{
					return string.Format("X={0} Y={1}", this.X, this.Y);
				}
			};

			/// <summary>
			/// Radius is fixed by the constructor from the screen ratio; Position is the ball
			/// centre, from which the collision probes in ApplyScreenBounds are measured, and
			/// Velocity is integrated by ApplyDevicePhysics.
			/// </summary>
			public struct Ball
			{
				//Kugel
				public int Radius; //in Pixel
				public Vector2D Position; //in Pixel
				public Vector2D Velocity; //in Pixel pro Sekunde
			};
		}

		private ASubPage sSnooze = new ASubPage();
		private ASnoozeButton btnSnooze1;
		private ASnoozeButton btnSnooze2;
		private ASnoozeButton btnSnooze3;
		private ASnoozeButton btnSnooze4;
		private ASnoozeButton btnSnooze5;
		private ASnoozeButton btnSnooze6;
		private ASnoozeButton btnSnooze7;
		private ASnoozeButton btnSnooze8;
		private ASnoozeButton btnSnooze9;
		private ASnoozeButton btnSnooze10;
		private AButton btnSnoozeBack;
		private AButton btnVibraOff;

		/// <summary>
		/// One cell of the 3x4 snooze-length grid; Minutes is the snooze length the cell offers,
		/// and btnSnoozeMin_MouseUp reads it back from the sender.
		/// </summary>
		internal class ASnoozeButton : AControl
		{
			#region Images
			// Images here to share between all 10 controls
			private static IImage iImage;
			private static IImage iImage_p;
			#endregion

			public int Minutes = 1;

			private Font NumberFont = new Font("Tahoma", 20, FontStyle.Bold);
			private Font MinFont = new Font("Tahoma", 12, FontStyle.Bold);

			public ASnoozeButton()
				: base()
			{
				// Each cell is a third of the full width and a quarter of the full height,
				// matching the Left and Top values the constructor assigns in its snooze region.
				this.Width = AScale.FullWidth() / 3;
				this.Height = AScale.FullHeight(true) / 4;

				//Load in bitmaps if not loaded already
				if (iImage == null)
					iImage = ASkin.IPNGFromFile("frmAlarm\\snoozebtn");
				if (iImage_p == null)
					iImage_p = ASkin.IPNGFromFile("frmAlarm\\snoozebtn_p");
			}

			public void Draw(System.IntPtr hdc, Graphics gr)
			{
				Rectangle rect;

				// The image band is centred vertically in the cell and reaches
				// AScale.Scale(MaxFramerateTime) above and below the cell's middle.
				rect = new Rectangle(this.Left, this.Top + this.Height / 2 - AScale.Scale(MaxFramerateTime),
					this.Left + this.Width, this.Top + this.Height / 2 + AScale.Scale(MaxFramerateTime));

				//Check which image to draw
				if (this.Pressed && iImage_p != null)
					iImage_p.Draw(hdc, ref rect, null);
				else if (!this.Pressed && iImage != null)
					iImage.Draw(hdc, ref rect, null);

				//Draw Text
				StringFormat sf = new StringFormat();
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;
				// fontScale, AScale.Scale(80), serves as the band height: the number gets the
				// slice from 10% to 60% of it below the band's top, and the text min. the slice
				// from 60% to 90%.
				int fontScale = AScale.Scale(80);
				gr.DrawString(this.Minutes.ToString(), this.NumberFont, ASkin.ForeColor, new Rectangle(this.Left, this.Top + this.Height / 2 - AScale.Scale(MaxFramerateTime) + (int)(0.1 * fontScale), this.Width, (int)(0.5 * fontScale)), sf);
				gr.DrawString("min.", this.MinFont, ASkin.ForeColor, new Rectangle(this.Left, this.Top + this.Height / 2 - AScale.Scale(MaxFramerateTime) + (int)(0.6 * fontScale), this.Width, (int)(0.3 * fontScale)), sf);
			}
		}

		/// <summary>
		/// Flags polled by tmrClock_Tick: TimerSnooze while a snooze counts down,
		/// TimerBacklightOffSec while the backlight-off countdown runs, TimerFadeIn during fade-in,
		/// TimerAutoSnooze while auto-snooze counts, TimerMediaUpDown for one media-panel toggle.
		/// </summary>
		private bool TimerSnooze;
		private bool TimerBacklightOffSec;
		private bool TimerForcePlay;
		private bool TimerMediaUpDown;
		private bool TimerFadeIn;
		private bool TimerAutoSnooze;
		/// <summary>
		/// VolU and VolD tell tmrUpDown_Tick which way a held volume button moves the volume; the
		/// matching MouseUp clears them.
		/// </summary>
		private bool VolU;
		private bool VolD;
		private int WatchmenCount;
		private bool IsClosing;
		private bool IsAutoSnooze;
		/// <summary>
		/// Number of tmrUpDown ticks while a volume button is held; it sets the repeat step size
		/// and is reset to 0 on release.
		/// </summary>
		private double tmrPower;
		private bool DontResetAutoClose;
		private int AutoSnooze;
		private int ForcePlayCount;
		private bool IgnoreFocus;
		private bool IsFocused;
		/// <summary>
		/// Screen dots per metre, read once in OnPaint; tmrInvalidate_Tick scales the g-sensor
		/// vector and the calibration offsets by it.
		/// </summary>
		private double myDPM;
		/// <summary>
		/// Tick count of the last main-page label refresh, which limits those refreshes to about
		/// once a second.
		/// </summary>
		private int sMainLastPaint;
		/// <summary>
		/// Control that took the last MouseDown; frmMain_MouseUp fires a release only on this same
		/// control.
		/// </summary>
		private AControl MouseDownCtrl;
		private int TaskHeight;
		/// <summary>
		/// The alarm's settings; Snooze, SnoozeMode, ConfirmSnooze and MazesNumber are changed
		/// temporarily in several places and restored by the code that changed them.
		/// </summary>
		private Alarm nAlarm;
		private IGSensor mySensor;
		/// <summary>
		/// Next write index into the three-entry ScrOrient ring; every write is followed by a
		/// modulo so it wraps to 0.
		/// </summary>
		private int ScrOrientSample;
		private int ShakeGmyCurrentSample;
		private ILightSensor LightSensor;
		private int LightSensorWait;
		private double Bright;
		private double BrightOld;
		/// <summary>
		/// Seconds of snooze left; while TimerSnooze is set it is recomputed from SnoozeEnd each
		/// second, and 0 or less means the alarm rings.
		/// </summary>
		private long SnoozeTime;
		private DateTime SnoozeEnd;
		private long RunSeconds;
		/// <summary>
		/// Seconds until the backlight is switched off, counted down by tmrClock_Tick and reset to
		/// Variables.BacklightOffSec by touches, focus and volume repeats.
		/// </summary>
		private int BacklightOff;
		/// <summary>
		/// Only one player is in use: mpPlayer when mplay can be created, otherwise SndPlayer; most
		/// code checks mpPlayer first and falls back to SndPlayer.
		/// </summary>
		private SoundPlayer SndPlayer;
		private mplay mpPlayer;
		/// <summary>
		/// Volume reached so far by the fade-in, from 0 to 100.
		/// </summary>
		private int FadeActVol;
		/// <summary>
		/// Seconds since the fade-in started, counted by tmrClock_Tick to space the fade steps.
		/// </summary>
		private long FadeInDurationCount;
		private System.Threading.Thread vibThr;
		private System.Threading.Thread talkThr;
		/// <summary>
		/// True while a maze or maths quiz is up; it suspends face-down, shake and light muting and
		/// stops the backlight countdown.
		/// </summary>
		private bool IsLabyrinth;
		/// <summary>
		/// Number of quizzes started by NextQuiz; EndLabyrinth compares it with MazesNumber to
		/// decide whether a wake-up round is complete.
		/// </summary>
		private int MazesShown;
		/// <summary>
		/// LabyrinthImg is the collision map of the current maze at back-buffer size, read pixel by
		/// pixel by ApplyScreenBounds; LabyrinthTxt is the visible maze texture drawn over the
		/// wallpaper.
		/// </summary>
		private object LabyrinthImg;
		private object LabyrinthTxt;
		/// <summary>
		/// Set when a quiz must be passed before closing or snoozing; EndLabyrinth counts solved
		/// quizzes in SnoozeAfterQuizCount up to nAlarm.ConfirmNeeded.
		/// </summary>
		private bool CloseAfterQuiz;
		private bool SnoozeAfterQuiz;
		private int SnoozeAfterQuizCount;
		/// <summary>
		/// Screen rotation in degrees from PortraitMode.GetMode; 90 and 270 make painting,
		/// invalidation and touch handling swap axes.
		/// </summary>
		private int Winkel;
		/// <summary>
		/// Fade-out ticks counted once the volume has reached 0; above 60 tmrFadeOut_Tick fades
		/// back in, and setting it to 61 skips that wait.
		/// </summary>
		private int FadeOutCounter;
		/// <summary>
		/// Tick count of the last completed paint, for OnPaint's frame limit.
		/// </summary>
		private int LastPaint;

		/// <summary>
		/// True until the first tmrClock tick, which starts playback and then clears it.
		/// </summary>
		private bool TimerPlay = true;
		private Talking Talker = new Talking();
		/// <summary>
		/// Snooze length and mode saved while a snooze-grid choice is in effect; -1 means there is
		/// nothing to restore.
		/// </summary>
		private int SnoozeTimeAfterSnooze = -1;
		private int SnoozeModeAfterSnooze = -1;
		/// <summary>
		/// Count of decreasing snoozes so far; it starts at -1 because tmrDoSnooze_Tick increments
		/// it before use, so the first snooze applies no reduction.
		/// </summary>
		private int DecreaseSteps = -1;
		/// <summary>
		/// Last volume the form set, from 0 to 100; -1 means it has not yet been read from the
		/// player.
		/// </summary>
		private int VolumeControl = -1;
		/// <summary>
		/// Arrow key held for ball steering; Keys.Cancel stands for no direction and matches none
		/// of the steering branches.
		/// </summary>
		private Keys keyCode = Keys.Cancel;
		/// <summary>
		/// Tick count of the last physics step, giving the elapsed milliseconds passed to
		/// ApplyDevicePhysics.
		/// </summary>
		private int myLastPaint = Environment.TickCount;
		/// <summary>
		/// The last three face-down samples; tmrFaceDown_Tick only accepts an orientation that all
		/// three agree on.
		/// </summary>
		private ScreenOrientation[] ScrOrient = new ScreenOrientation[3];
		/// <summary>
		/// Ring of the last ten g-vector magnitudes, averaged for shake detection.
		/// </summary>
		private double[] ShakeG = new double[10];
		/// <summary>
		/// Volumes and volume mode captured before ForceVolume overrides them; -1 means not
		/// captured, and the matching restore is then skipped.
		/// </summary>
		private long StartVolume = -1;
		private int StartRingerVolume = -1;
		private int StartMode = -1;
		/// <summary>
		/// Start of the current ringing period for the RepeatMinutes limit; Snooze resets it,
		/// except for auto-snoozes.
		/// </summary>
		private DateTime RunStart = Functions.Now();
		/// <summary>
		/// Sum of manual snooze lengths, subtracted from the ringing time in tmrClock_Tick.
		/// </summary>
		private TimeSpan SnoozeTimeSpan = new TimeSpan(0, 0, 0);
		/// <summary>
		/// Number of times the alarm has rung, compared with RepeatTimes in Snooze.
		/// </summary>
		private long RunTimes = 1;
		/// <summary>
		/// Fade-in raises the volume by FadeInSteps every FadeInDurationEvery seconds; these
		/// defaults give 1 per second, so 100 seconds from silence to full volume.
		/// </summary>
		private int FadeInDurationEvery = 1;
		private int FadeInSteps = 1;
		/// <summary>
		/// Power requirement handle for the audio device; it is requested once and reused by later
		/// wake-ups.
		/// </summary>
		private IntPtr WavStateHandle = IntPtr.Zero;
		/// <summary>
		/// Three parallel lists filled together while loading mazes, so one index names a maze's
		/// start position, collision map and texture.
		/// </summary>
		private ArrayList BallPositions = new ArrayList();
		private ArrayList MazeImages = new ArrayList();
		private ArrayList TextureImages = new ArrayList();
		/// <summary>
		/// Index of the maze shown last; -1 forces NextMaze to pick one.
		/// </summary>
		private int CurrentMaze = -1;
		/// <summary>
		/// Difficulty passed to Maths.AskQuestion; the constructor overwrites this value, and every
		/// quiz and every wrong answer adds 0.5.
		/// </summary>
		private double MathDifficulty = 0.5;
		/// <summary>
		/// Index 0 to 3 of the answer button that holds the right result for the current maths
		/// task.
		/// </summary>
		private int RightMath = -1;
		/// <summary>
		/// Volume during fade-out and fade-back; -1 makes tmrFadeOut_Tick read the player's current
		/// volume first.
		/// </summary>
		private int FadeOutVol = -1;
		/// <summary>
		/// True while tmrFadeOut_Tick fades down; false once silence is reached and it waits to
		/// fade back up.
		/// </summary>
		private bool IsFadeOut = true;

		/// <summary>
		/// Builds the alarm screen unless the alarm only launches a program: chooses the player,
		/// loads mazes and skin positions, builds all four sub-pages, sets volume, fade-in,
		/// vibration and speech, shows the first quiz and starts the timers.
		/// </summary>
		public frmMain(Alarm AL, int TH)
		{

			TaskHeight = TH;
			nAlarm = AL;

			Talker.ReadStop += new Talking.ReadStopHandler(this.Talker_ReadStop);
			Talker.ReadStart += new Talking.ReadStartHandler(this.Talker_ReadStart);

			// A program alarm starts its program and closes the form at once; none of the screen,
			// player or timer setup below runs for it.
			if (this.nAlarm.Program == true)
			{
				try
				{
					Debug.W("frmAlarm", "Launching " + nAlarm.ProgramPath);
					if (this.nAlarm.ExeVibrate == true)
						MellaFen.AHaptic.VibrateOnce();

					System.Diagnostics.ProcessStartInfo ProcInfo = new System.Diagnostics.ProcessStartInfo();
					ProcInfo.UseShellExecute = true;
					ProcInfo.FileName = nAlarm.ProgramPath;
					ProcInfo.Arguments = nAlarm.ProgramArg;

					System.Diagnostics.Process.Start(ProcInfo);
				}
				catch (System.Exception ex)
				{
					Debug.W("frmAlarm", ex);
					MessageBox.Show("Could not launch " + nAlarm.ProgramPath + "!", "G-Alarm");
				}
				Cursor.Current = Cursors.Default;
				// ExeBacklight is a number of seconds; the constructor sleeps that long before
				// switching the display off.
				if (this.nAlarm.ExeBacklight > 0)
				{
					System.Threading.Thread.Sleep(this.nAlarm.ExeBacklight * 1000);
					DisplayCtrl.PowerOff();
				}
				Close();
				return;
			}

			// RandomMinSnooze is the lower bound of a random snooze and is raised to at least 15
			// seconds.
			if (this.nAlarm.RandomMinSnooze < 15) nAlarm.RandomMinSnooze = 15;
			// Half a step below the chosen difficulty, because NextQuiz adds 0.5 before the first
			// question: QuizDifficulty 2 gives 1.5 here and 2.0 for the first task.
			MathDifficulty = (double)nAlarm.QuizDifficulty - 0.5d;

			Variables.CurrentSong = "";

			//Windows Style Extended
			Functions.ExtendedStyle(this.Handle);

			InitializeComponent();

			// mplay is tried first; if its construction throws, SoundPlayer takes over. With
			// fade-in, whichever player is chosen starts silent.
			try
			{
				mpPlayer = new mplay();

				if (System.Convert.ToBoolean(nAlarm.FadeIn) == true)
				{
					mpPlayer.Volume = 0;
					this.FadeActVol = 0;
				}
				else
					mpPlayer.Volume = 100;
			}
			catch //it`s not a wmp :/
			{
				mpPlayer = null;
				this.SndPlayer = new SoundPlayer();

				if (System.Convert.ToBoolean(nAlarm.FadeIn) == true)
				{
					SndPlayer.NewVolume(0);
					this.FadeActVol = 0;
				}
				else
					SndPlayer.NewVolume(100);
			}

			//Start Alarm Box GSensor
			if (Variables.GSensor == true)
			{
				Debug.W("frmAlarm", "Init GSensor");
				this.mySensor = GSensorFactory.CreateGSensor();
				if (Variables.FaceDownMuting == true || Variables.ShakeMuting == true)
				{
					this.tmrFaceDown.Enabled = true;
					// The ring is filled with Portrait, which matches neither FaceUp nor FaceDown,
					// so no flip can count until three real samples agree; the first real sample
					// goes into slot 0.
					ScrOrient[0] = ScreenOrientation.Portrait;
					ScrOrient[1] = ScreenOrientation.Portrait;
					ScrOrient[2] = ScreenOrientation.Portrait;
					ScrOrient[ScrOrientSample++] = this.IsFaceDown();
					ScrOrientSample %= ScrOrient.Length;
				}
			}

			//Start Alarm Box Lightsensor
			if (Variables.LightOnMuting == true)
			{
				Debug.W("frmAlarm", "Init Lightsensor");
				this.LightSensor = LightSensorFactory.CreateLightSensor();
				// Brightness baseline for light-on muting; later readings are compared with both
				// Bright and BrightOld.
				Bright = LightSensor.GetLumens();
				BrightOld = Bright;
			}

			// A mazes\name.txt counts only if name.png and name_s.png exist beside it; its first
			// non-blank line is the ball start, read as x,y by NextMaze.
			try
			{
				if (Directory.Exists(Functions.StartupPath + "\\mazes"))
				{
					string[] files = Directory.GetFiles(Functions.StartupPath + "\\mazes", "*.txt");

					string Name;
					bool IsValid;
					StreamReader str;
					string strMP;

					foreach (string file in files)
					{
						Name = Path.GetFileNameWithoutExtension(file);

						if (File.Exists(Functions.StartupPath + "\\mazes\\" + Name + ".png") == true &&
							File.Exists(Functions.StartupPath + "\\mazes\\" + Name + "_s.png") == true)
						{
							IsValid = false;

							str = new StreamReader(file, System.Text.Encoding.Default);
							strMP = "";
							while ((strMP = str.ReadLine()) != null)
							{
								// Only the first non-blank line is kept; a file with no such line
								// adds nothing to any of the three lists.
								if (strMP.Trim().Length > 0)
								{
									this.BallPositions.Add(strMP.Trim());
									IsValid = true;
									break;
								}
							}

							str.Close();

							// The position was added exactly when IsValid became true, so the
							// three lists always grow together and keep one length.
							if (IsValid == true)
							{
								this.MazeImages.Add(Functions.StartupPath + "\\mazes\\" + Name + "_s.png");
								this.TextureImages.Add(Functions.StartupPath + "\\mazes\\" + Name + ".png");
							}
						}
					}
				}
			}
			catch
			{
				// An I/O or parse error stops maze loading here; mazes already added remain
				// usable.
				Debug.W("frmAlarm", "Can't load mazes");
			}

			//Wallpaper initialize
			AScale.SetRatio();
			// Skin and wallpaper are set before any PNGFromFile call below, since each button's
			// background is cut out of iWallpaper.
			ASkin.Skin = Variables.Skin;
			ASkin.StartupPath = Functions.StartupPath;

			iWallpaper = ASkin.IInitWallpaper(Variables.Wallpaper, true);

			// Page names are compared as strings in painting, input and timer code to tell which
			// sub-page is current.
			pMain.AllowSlide = false;
			sMain.Name = "sMain";
			sCalc.Name = "sCalc";
			sMaze.Name = "sMaze";
			sSnooze.Name = "sSnooze";

			// Each line is lower-cased and stripped of spaces, so Stop = 60, 0, 180, 36 reads as
			// stop=60,0,180,36, giving x, y, width and height.
			if (File.Exists(Functions.StartupPath + "\\skins\\" + Variables.Skin + "\\positions.txt") == true)
			{
				StreamReader str = null;
				try
				{
					str = new StreamReader(Functions.StartupPath + "\\skins\\" + Variables.Skin + "\\positions.txt", System.Text.Encoding.Default);

					string strMP = "";
					while ((strMP = str.ReadLine()) != null)
					{
						strMP = strMP.Trim().Replace(" ", "").ToLower();

						if (strMP.StartsWith("minimize=") == true)
						{
							string[] txt = strMP.Replace("minimize=", "").Split(',');

							rectMinimize = new Rectangle(
								Convert.ToInt32(txt[0]),
								Convert.ToInt32(txt[1]),
								Convert.ToInt32(txt[2]),
								Convert.ToInt32(txt[3]));
						}
						else if (strMP.StartsWith("stop=") == true)
						{
							string[] txt = strMP.Replace("stop=", "").Split(',');
							rectStop = new Rectangle(
								Convert.ToInt32(txt[0]),
								Convert.ToInt32(txt[1]),
								Convert.ToInt32(txt[2]),
								Convert.ToInt32(txt[3]));
							rectOldStop = rectStop;
						}
						else if (strMP.StartsWith("snooze=") == true)
						{
							string[] txt = strMP.Replace("snooze=", "").Split(',');
							rectSnooze = new Rectangle(
								Convert.ToInt32(txt[0]),
								Convert.ToInt32(txt[1]),
								Convert.ToInt32(txt[2]),
								Convert.ToInt32(txt[3]));
						}
						else if (strMP.StartsWith("clock=") == true)
						{
							string[] txt = strMP.Replace("clock=", "").Split(',');


							rectClock = new Rectangle(
								Convert.ToInt32(txt[0]),
								Convert.ToInt32(txt[1]),
								Convert.ToInt32(txt[2]),
								Convert.ToInt32(txt[3]));
						}
					}

					str.Close();
				}
				catch (Exception ex)
				{
					// A malformed line aborts the rest of the file; rectangles read before it keep
					// their new values.
					if (str != null) str.Close();
					Debug.W("Load positions.txt", ex);
				}
			}

			{
				// Runs before Winkel is read near the end of the constructor, so Winkel is still 0
				// here and the screen width decides the shift.
				this.ReposRect(ref this.rectMinimize);
				this.ReposRect(ref this.rectStop);
				this.ReposRect(ref this.rectClock);
				this.ReposRect(ref this.rectOldStop);
				this.ReposRect(ref this.rectSnooze);
			}

			//Buttons
			btnMinimize = new AButton();
			btnStop = new AButton();

			btnMinimize.Owner = this;
			btnStop.Owner = this;

			// The default skin and skins with minimize.png get separate minimize and stop buttons;
			// any other skin gets one wide stop button on rectOldStop and no minimize button.
			if (ASkin.Skin == "default" || File.Exists(Functions.StartupPath + "\\skins\\" + ASkin.Skin + "\\frmAlarm\\minimize.png") == true)
			{
				btnMinimize.Rectangle = rectMinimize;
				if (rectMinimize.Width == 0 || rectMinimize.Height == 0) btnMinimize.Visible = false;
				// btnSnooze does not exist yet, so PNGFromFile backs these images with plain
				// wallpaper only.
				btnMinimize.Image = this.PNGFromFile("frmAlarm\\minimize", btnMinimize.Rectangle);
				btnMinimize.Image_p = this.PNGFromFile("frmAlarm\\minimize_p", btnMinimize.Rectangle);

				btnStop.Rectangle = rectStop;
				if (rectStop.Width == 0 || rectStop.Height == 0) btnStop.Visible = false;
				// With SwapSnooze the images and handlers of stop and snooze trade places: the
				// stop rectangle snoozes and the snooze rectangle stops.
				if (Variables.SwapSnooze == false)
				{
					btnStop.Image = this.PNGFromFile("frmAlarm\\close", btnStop.Rectangle);
					btnStop.Image_p = this.PNGFromFile("frmAlarm\\close_p", btnStop.Rectangle);
				}
				else
				{
					btnStop.Image = this.PNGFromFile("frmAlarm\\swap_close", btnStop.Rectangle);
					btnStop.Image_p = this.PNGFromFile("frmAlarm\\swap_close_p", btnStop.Rectangle);
				}
			}
			else
			{
				this.btnMinimize.Visible = false;

				btnStop.Rectangle = this.rectOldStop;
				if (rectOldStop.Width == 0 || rectOldStop.Height == 0) btnStop.Visible = false;
				if (Variables.SwapSnooze == false)
				{
					btnStop.Image = this.PNGFromFile("frmAlarm\\stop", btnStop.Rectangle);
					btnStop.Image_p = this.PNGFromFile("frmAlarm\\stop_p", btnStop.Rectangle);
				}
				else
				{
					btnStop.Image = this.PNGFromFile("frmAlarm\\swap_close", btnStop.Rectangle);
					btnStop.Image_p = this.PNGFromFile("frmAlarm\\swap_close_p", btnStop.Rectangle);
				}
			}

			this.btnMinimize.MouseUp += new AControl.MouseUpHandler(this.btnMinimize_MouseUp);

			if (Variables.SwapSnooze == false)
				this.btnStop.MouseUp += new AControl.MouseUpHandler(this.btnStop_MouseUp);
			else
			{
				this.btnStop.MouseDown += new MellaFen.AControl.MouseDownHandler(this.btnSnooze_MouseDown);
				this.btnStop.MouseUp += new AControl.MouseUpHandler(this.btnSnooze_MouseUp);
			}

			btnSnooze = new AButton();

			btnSnooze.Owner = this;
			btnSnooze.Rectangle = this.rectSnooze;
			if (rectSnooze.Width == 0 || rectSnooze.Height == 0) btnSnooze.Visible = false;
			if (Variables.SwapSnooze == false)
			{
				btnSnooze.Image = this.PNGFromFile("frmAlarm\\snooze", btnSnooze.Rectangle);
				btnSnooze.Image_p = this.PNGFromFile("frmAlarm\\snooze_p", btnSnooze.Rectangle);

				this.btnSnooze.MouseUp += new AControl.MouseUpHandler(this.btnSnooze_MouseUp);
				this.btnSnooze.MouseDown += new AControl.MouseDownHandler(this.btnSnooze_MouseDown);
			}
			else
			{
				btnSnooze.Image = this.PNGFromFile("frmAlarm\\swap_snooze", btnSnooze.Rectangle);
				btnSnooze.Image_p = this.PNGFromFile("frmAlarm\\swap_snooze_p", btnSnooze.Rectangle);

				this.btnSnooze.MouseUp += new AControl.MouseUpHandler(this.btnStop_MouseUp);
			}

			// Media controls are always created so later code can set Visible on them, but only
			// get an owner, position, image and handlers when ShowMediaPlayer is set; all except
			// btnPlayerUp start hidden.
			btnPlayerUp = new AButton();
			if (Variables.ShowMediaPlayer == true)
			{
				btnPlayerUp.Owner = this;
				// Collapsed bar along the bottom 30 units; btnPlayerUp_MouseUp swaps it for the
				// panel whose top edge is 114 units above the bottom.
				btnPlayerUp.Rectangle = new Rectangle(0, AScale.FullHeight(true) - 30, AScale.FullWidth(), 30);
				btnPlayerUp.Image = this.PNGFromFile("frmAlarm\\media_up", btnPlayerUp.Rectangle);
				btnPlayerUp.Image_p = this.PNGFromFile("frmAlarm\\media_up_p", btnPlayerUp.Rectangle);
				btnPlayerUp.MouseUp += new AControl.MouseUpHandler(this.btnPlayerUp_MouseUp);
			}

			btnPlayerDown = new AButton();
			if (Variables.ShowMediaPlayer == true)
			{
				btnPlayerDown.Owner = this;
				btnPlayerDown.Rectangle = new Rectangle(0, AScale.FullHeight(true) - 114, AScale.FullWidth(), 30);
				btnPlayerDown.Image = PNGFromFile("frmAlarm\\media_down", btnPlayerDown.Rectangle);
				btnPlayerDown.Image_p = PNGFromFile("frmAlarm\\media_down_p", btnPlayerDown.Rectangle);
				btnPlayerDown.MouseUp += new MellaFen.AControl.MouseUpHandler(this.btnPlayerDown_MouseUp);
			}
			btnPlayerDown.Visible = false;

			btnMediaText = new AButton();
			if (Variables.ShowMediaPlayer == true)
			{
				btnMediaText.Owner = this;
				btnMediaText.Rectangle = new Rectangle(0, AScale.FullHeight(true) - 84, AScale.FullWidth(), 36);
				btnMediaText.Image = this.PNGFromFile("frmAlarm\\media_text", btnMediaText.Rectangle);
			}
			btnMediaText.Visible = false;

			lblCurrentSong = new ALabel();
			if (Variables.ShowMediaPlayer == true)
			{
				lblCurrentSong.Owner = this;
				lblCurrentSong.Rectangle = new Rectangle(3, AScale.FullHeight(true) - 84, 234, 18);
				lblCurrentSong.fnt = new Font("Tahoma", 9, FontStyle.Regular);
				lblCurrentSong.VAlign = TextVAlignment.Middle;
				lblCurrentSong.HAlign = TextHAlignment.Left;
				lblCurrentSong.Text = "";
			}
			lblCurrentSong.Visible = false;

			lblVolume = new ALabel();
			if (Variables.ShowMediaPlayer == true)
			{
				lblVolume.Owner = this;
				lblVolume.Rectangle = new Rectangle(3, AScale.FullHeight(true) - 66, (AScale.FullWidth() / 2) - 6, 18);
				// Clone gives each media label its own Font object instead of sharing
				// lblCurrentSong's.
				lblVolume.fnt = (Font)lblCurrentSong.fnt.Clone();
				lblVolume.VAlign = TextVAlignment.Middle;
				lblVolume.HAlign = TextHAlignment.Left;
				lblVolume.Text = "";
			}
			lblVolume.Visible = false;

			lblCurPos = new ALabel();
			if (Variables.ShowMediaPlayer == true)
			{
				lblCurPos.Owner = this;
				lblCurPos.Rectangle = new Rectangle((AScale.FullWidth() / 2) + 3, AScale.FullHeight(true) - 66, AScale.FullWidth() / 2 - 6, 18);
				lblCurPos.fnt = (Font)lblCurrentSong.fnt.Clone();
				lblCurPos.VAlign = TextVAlignment.Middle;
				lblCurPos.HAlign = TextHAlignment.Right;
				lblCurPos.Text = "";
			}
			lblCurPos.Visible = false;

			btnVolD = new AButton();
			if (Variables.ShowMediaPlayer == true)
			{
				btnVolD.Owner = this;
				btnVolD.Rectangle = new Rectangle(0, AScale.FullHeight(true) - 48, 48, 48);
				btnVolD.Image = this.PNGFromFile("frmAlarm\\vol_down", btnVolD.Rectangle);
				btnVolD.Image_p = this.PNGFromFile("frmAlarm\\vol_down_p", btnVolD.Rectangle);
				btnVolD.MouseDown += new AControl.MouseDownHandler(this.btnVolD_MouseDown);
				btnVolD.MouseUp += new AControl.MouseUpHandler(this.btnVolD_MouseUp);
			}
			btnVolD.Visible = false;

			btnPrev = new AButton();
			if (Variables.ShowMediaPlayer == true)
			{
				btnPrev.Owner = this;
				btnPrev.Rectangle = new Rectangle(48, AScale.FullHeight(true) - 48, 48, 48);
				btnPrev.Image = this.PNGFromFile("frmAlarm\\prev", btnPrev.Rectangle);
				btnPrev.Image_p = this.PNGFromFile("frmAlarm\\prev_p", btnPrev.Rectangle);
				btnPrev.MouseUp += new AControl.MouseUpHandler(this.btnPrev_MouseUp);
			}
			btnPrev.Visible = false;

			btnPlayPause = new AButton();
			if (Variables.ShowMediaPlayer == true)
			{
				btnPlayPause.Owner = this;
				btnPlayPause.Rectangle = new Rectangle(96, AScale.FullHeight(true) - 48, 48, 48);
				btnPlayPause.Image = this.PNGFromFile("frmAlarm\\playpause", btnPlayPause.Rectangle);
				btnPlayPause.Image_p = this.PNGFromFile("frmAlarm\\playpause_p", btnPlayPause.Rectangle);
				btnPlayPause.MouseUp += new AControl.MouseUpHandler(this.btnPlayPause_MouseUp);
			}
			btnPlayPause.Visible = false;

			btnNext = new AButton();
			if (Variables.ShowMediaPlayer == true)
			{
				btnNext.Owner = this;
				btnNext.Rectangle = new Rectangle(144, AScale.FullHeight(true) - 48, 48, 48);
				btnNext.Image = this.PNGFromFile("frmAlarm\\next", btnNext.Rectangle);
				btnNext.Image_p = this.PNGFromFile("frmAlarm\\next_p", btnNext.Rectangle);
				btnNext.MouseUp += new AControl.MouseUpHandler(this.btnNext_MouseUp);
			}
			btnNext.Visible = false;

			btnVolU = new AButton();
			if (Variables.ShowMediaPlayer == true)
			{
				btnVolU.Owner = this;
				btnVolU.Rectangle = new Rectangle(192, AScale.FullHeight(true) - 48, 48, 48);
				btnVolU.Image = this.PNGFromFile("frmAlarm\\vol_up", btnVolU.Rectangle);
				btnVolU.Image_p = this.PNGFromFile("frmAlarm\\vol_up_p", btnVolU.Rectangle);
				btnVolU.MouseDown += new AControl.MouseDownHandler(this.btnVolU_MouseDown);
				btnVolU.MouseUp += new AControl.MouseUpHandler(this.btnVolU_MouseUp);
			}
			btnVolU.Visible = false;

			btnClockBg = new AButton();

			btnClockBg.Owner = this;
			btnClockBg.Rectangle = this.rectClock;
			btnClockBg.Image = this.PNGFromFile("frmAlarm\\alarm_time", btnClockBg.Rectangle);

			lblClock = new ALabel();

			lblClock.Owner = this;
			// The clock takes two thirds of rectClock's height minus 8, two units below its top;
			// with the default height 100 that is 58 units tall.
			lblClock.Rectangle = new Rectangle(rectClock.Left, rectClock.Top + 2, rectClock.Width, (2 * rectClock.Height) / 3 - 8);
			lblClock.VAlign = TextVAlignment.Middle;
			lblClock.HAlign = TextHAlignment.Center;
			lblClock.fnt = new Font("Tahoma", 80, FontStyle.Regular);
			lblClock.origFnt = (Font)lblClock.fnt.Clone();
			lblClock.AutoSize = true;
			lblClock.Text = Functions.Now().ToString(Variables.TimeFormat);

			lblDate = new ALabel();

			lblDate.Owner = this;
			// lblClock's Top and Height are divided by AScale.Ratio before reuse, so the date
			// starts at the clock's bottom edge; date and title each take a sixth of rectClock's
			// height.
			lblDate.Rectangle = new Rectangle(rectClock.Left, (lblClock.Top + lblClock.Height) / AScale.Ratio, rectClock.Width, rectClock.Height / 6);
			lblDate.VAlign = TextVAlignment.Middle;
			lblDate.HAlign = TextHAlignment.Center;
			lblDate.fnt = new Font("Tahoma", 12, FontStyle.Regular);
			lblDate.origFnt = (Font)lblDate.fnt.Clone();
			lblDate.AutoSize = true;
			lblDate.Text = Functions.Now().ToLongDateString();

			lblTitle = new ALabel();

			lblTitle.Owner = this;
			lblTitle.Rectangle = new Rectangle(rectClock.Left, (lblDate.Top + lblDate.Height) / AScale.Ratio, rectClock.Width, rectClock.Height / 6);
			lblTitle.VAlign = TextVAlignment.Middle;
			lblTitle.HAlign = TextHAlignment.Center;
			lblTitle.fnt = new Font("Tahoma", 16, FontStyle.Bold);
			lblTitle.origFnt = (Font)lblTitle.fnt.Clone();
			lblTitle.AutoSize = true;
			lblTitle.Text = this.nAlarm.Description;

			// Sticky order is drawing order and hit-test order: later controls paint over earlier
			// ones, and frmMain_MouseDown takes the first visible, enabled control the touch
			// meets.
			this.sMain.Sticky.Add(btnMinimize); //Transparent
			this.sMain.Sticky.Add(btnStop); //Transparent

			// A zero-sized clock rectangle leaves the clock, date and title out of the page
			// entirely.
			if (rectClock.Width != 0 && rectClock.Height != 0)
			{
				this.sMain.Sticky.Add(btnClockBg);
				this.sMain.Sticky.Add(lblClock);
				this.sMain.Sticky.Add(lblDate);
				this.sMain.Sticky.Add(lblTitle);
			}

			this.sMain.Sticky.Add(btnSnooze);

			if (Variables.ShowMediaPlayer == true)
			{
				this.sMain.Sticky.Add(btnPlayerDown);
				this.sMain.Sticky.Add(btnPlayerUp);
				this.sMain.Sticky.Add(btnMediaText);
				this.sMain.Sticky.Add(lblCurrentSong); //Transparent
				this.sMain.Sticky.Add(lblVolume); //Transparent
				this.sMain.Sticky.Add(lblCurPos); //Transparent
				this.sMain.Sticky.Add(btnVolD);
				this.sMain.Sticky.Add(btnPrev);
				this.sMain.Sticky.Add(btnPlayPause);
				this.sMain.Sticky.Add(btnNext);
				this.sMain.Sticky.Add(btnVolU);
			}

			// sMain is added first, becoming index 0, which every return to the main screen sets.
			this.pMain.SubPages.Add(sMain);

#region Calcs
			btnCalcClockBg = new AButton();

			btnCalcClockBg.Owner = this;

			// Clock background and btnBack share one rectangle; during confirmation quizzes
			// btnBack is shown and the clock hidden.
			btnCalcClockBg.Rectangle = new Rectangle(0, 11, 240, 51);
			btnCalcClockBg.Image = this.PNGFromFile("frmAlarm\\mazemath_time", btnCalcClockBg.Rectangle, false);

			lblCalcClock = new ALabel();

			lblCalcClock.Owner = this;
			lblCalcClock.Rectangle = new Rectangle(0, 14, 240, 45);
			lblCalcClock.HAlign = TextHAlignment.Center;
			lblCalcClock.VAlign = TextVAlignment.Middle;
			lblCalcClock.fnt = new Font("Tahoma", 26, FontStyle.Regular);
			lblCalcClock.origFnt = (Font)lblCalcClock.fnt.Clone();
			lblCalcClock.AutoSize = true;
			lblCalcClock.Text = Functions.Now().ToString(Variables.TimeFormat);

			btnBack = new AButton();

			btnBack.Owner = this;
			btnBack.Rectangle = new Rectangle(0, 11, 240, 51);
			btnBack.Image = this.PNGFromFile("frmAlarm\\back", btnBack.Rectangle, false);
			btnBack.Image_p = this.PNGFromFile("frmAlarm\\back_p", btnBack.Rectangle, false);
			btnBack.Visible = false;

			btnBack.MouseUp += new AControl.MouseUpHandler(this.btnBack_MouseUp);

			btnCalcTask = new AButton();

			btnCalcTask.Owner = this;
			btnCalcTask.Rectangle = new Rectangle(37, 98, 166, 47);
			btnCalcTask.Image = this.PNGFromFile("frmAlarm\\math_task", btnCalcTask.Rectangle, false);

			lblCalcTask = new ALabel();

			lblCalcTask.Owner = this;
			lblCalcTask.Rectangle = new Rectangle(40, 102, 158, 39);
			lblCalcTask.HAlign = TextHAlignment.Center;
			lblCalcTask.VAlign = TextVAlignment.Middle;
			lblCalcTask.fnt = new Font("Tahoma", 26, FontStyle.Bold);
			lblCalcTask.origFnt = (Font)lblCalcTask.fnt.Clone();
			lblCalcTask.AutoSize = true;
			lblCalcTask.Text = "";

			// Answer buttons in a 2x2 grid; btnCalc1 to btnCalc4 compare themselves with RightMath
			// values 0 to 3.
			btnCalc1 = new AButton();

			btnCalc1.Owner = this;
			btnCalc1.Rectangle = new Rectangle(37, 145, 83, 78);
			btnCalc1.Image = this.PNGFromFile("frmAlarm\\math1", btnCalc1.Rectangle, false);
			btnCalc1.Image_p = this.PNGFromFile("frmAlarm\\math1_p", btnCalc1.Rectangle, false);
			btnCalc1.MouseUp += new AControl.MouseUpHandler(this.btnCalc1_MouseUp);

			btnCalc2 = new AButton();

			btnCalc2.Owner = this;
			btnCalc2.Rectangle = new Rectangle(120, 145, 83, 78);
			btnCalc2.Image = this.PNGFromFile("frmAlarm\\math2", btnCalc2.Rectangle, false);
			btnCalc2.Image_p = this.PNGFromFile("frmAlarm\\math2_p", btnCalc2.Rectangle, false);
			btnCalc2.MouseUp += new AControl.MouseUpHandler(this.btnCalc2_MouseUp);

			btnCalc3 = new AButton();

			btnCalc3.Owner = this;
			btnCalc3.Rectangle = new Rectangle(37, 223, 83, 82);
			btnCalc3.Image = this.PNGFromFile("frmAlarm\\math3", btnCalc3.Rectangle, false);
			btnCalc3.Image_p = this.PNGFromFile("frmAlarm\\math3_p", btnCalc3.Rectangle, false);
			btnCalc3.MouseUp += new AControl.MouseUpHandler(this.btnCalc3_MouseUp);

			btnCalc4 = new AButton();

			btnCalc4.Owner = this;
			btnCalc4.Rectangle = new Rectangle(120, 223, 83, 82);
			btnCalc4.Image = this.PNGFromFile("frmAlarm\\math4", btnCalc4.Rectangle, false);
			btnCalc4.Image_p = this.PNGFromFile("frmAlarm\\math4_p", btnCalc4.Rectangle, false);
			btnCalc4.MouseUp += new AControl.MouseUpHandler(this.btnCalc4_MouseUp);

			lblCalc1 = new ALabel();

			lblCalc1.Owner = this;
			lblCalc1.Rectangle = new Rectangle(41, 149, 75, 70);
			lblCalc1.HAlign = TextHAlignment.Center;
			lblCalc1.VAlign = TextVAlignment.Middle;
			lblCalc1.fnt = new Font("Tahoma", 24, FontStyle.Bold);
			lblCalc1.origFnt = (Font)lblCalc1.fnt.Clone();
			lblCalc1.AutoSize = true;
			lblCalc1.Text = "";

			lblCalc2 = new ALabel();

			lblCalc2.Owner = this;
			lblCalc2.Rectangle = new Rectangle(124, 149, 75, 70);
			lblCalc2.HAlign = TextHAlignment.Center;
			lblCalc2.VAlign = TextVAlignment.Middle;
			lblCalc2.fnt = new Font("Tahoma", 24, FontStyle.Bold);
			lblCalc2.origFnt = (Font)lblCalc2.fnt.Clone();
			lblCalc2.AutoSize = true;
			lblCalc2.Text = "";

			lblCalc3 = new ALabel();

			lblCalc3.Owner = this;
			lblCalc3.Rectangle = new Rectangle(41, 227, 75, 74);
			lblCalc3.HAlign = TextHAlignment.Center;
			lblCalc3.VAlign = TextVAlignment.Middle;
			lblCalc3.fnt = new Font("Tahoma", 24, FontStyle.Bold);
			lblCalc3.origFnt = (Font)lblCalc3.fnt.Clone();
			lblCalc3.AutoSize = true;
			lblCalc3.Text = "";

			lblCalc4 = new ALabel();

			lblCalc4.Owner = this;
			lblCalc4.Rectangle = new Rectangle(124, 227, 75, 74);
			lblCalc4.HAlign = TextHAlignment.Center;
			lblCalc4.VAlign = TextVAlignment.Middle;
			lblCalc4.fnt = new Font("Tahoma", 24, FontStyle.Bold);
			lblCalc4.origFnt = (Font)lblCalc4.fnt.Clone();
			lblCalc4.AutoSize = true;
			lblCalc4.Text = "";

			// Full-screen red overlay shown for two seconds after a wrong answer; while
			// tmrWrongMaths runs, all touch input is ignored.
			btnWrongMaths = new AButton();

			btnWrongMaths.Owner = this;
			btnWrongMaths.Rectangle = new Rectangle(0, 0, AScale.FullWidth(), AScale.FullHeight(true));
			btnWrongMaths.Visible = false;
			btnWrongMaths.IImage = ASkin.IPNGFromEmbedded("GAlarmScreen.Gfx.red.png");

			sCalc.Sticky.Add(btnCalcClockBg); //Transparent
			sCalc.Sticky.Add(btnBack); //Transparent
			sCalc.Sticky.Add(lblCalcClock);
			sCalc.Sticky.Add(btnCalcTask); //Transparent
			sCalc.Sticky.Add(lblCalcTask); //Transparent
			sCalc.Sticky.Add(btnCalc1); //Transparent
			sCalc.Sticky.Add(btnCalc2); //Transparent
			sCalc.Sticky.Add(btnCalc3); //Transparent
			sCalc.Sticky.Add(btnCalc4); //Transparent
			sCalc.Sticky.Add(lblCalc1); //Transparent
			sCalc.Sticky.Add(lblCalc2); //Transparent
			sCalc.Sticky.Add(lblCalc3); //Transparent
			sCalc.Sticky.Add(lblCalc4); //Transparent
			sCalc.Sticky.Add(btnWrongMaths); //Transparent
			sCalc.Name = "sCalc";

			// sCalc becomes sub-page 1, which ShowMaths selects.
			pMain.SubPages.Add(sCalc);
#endregion

#region Mazes
			#region Init Ball
			myBall = new ABall();

			// Ratios of the back-buffer size to the 240x320 layout; the smaller one sizes the
			// ball, so 480x640 pixels give ratio 2, radius 28 and top key speed 28.
			double xRatio = (double)(AScale.FullWidth() * AScale.Ratio) / 240d;
			double yRatio = (double)(AScale.FullHeight(true) * AScale.Ratio) / 320d;

			if (xRatio < yRatio){
				myBall.myBall.Radius = (int)(xRatio * 14);
				myBall.MaxMoveSpeed = (int)(14 * xRatio);
			}
			else
			{
				myBall.myBall.Radius = (int)(yRatio * 14);
				myBall.MaxMoveSpeed = (int)(14 * yRatio);
			}

			try
			{
				// A failed load leaves no ball image; the maze still runs, but nothing is drawn
				// for the ball.
				myBall.bmpBall = ABitmap.Bmp((IImage)ASkin.XPNGFromFile("frmAlarm\\newball"));
			}
			catch
			{
				myBall.bmpBall = null;
			}


			// The maze page reuses the clock background, btnBack and clock label of the maths
			// page, so their visibility changes show on both pages.
			this.sMaze.Sticky.Add(myBall);
			this.sMaze.Sticky.Add(btnCalcClockBg); //Transparent
			this.sMaze.Sticky.Add(btnBack); //Transparent
			this.sMaze.Sticky.Add(lblCalcClock);
			this.sMaze.Name = "sMaze";

			// sMaze becomes sub-page 2, which ShowMaze selects.
			pMain.SubPages.Add(sMaze);
#endregion
#endregion

#region Snooze
			btnSnoozeBack = new AButton();

			// The back button takes the top-left cell of the 3x4 grid, 80 units high and centred
			// on the row's middle like the snooze button images.
			btnSnoozeBack.Rectangle = new Rectangle(0, AScale.FullHeight(true) / 8 - MaxFramerateTime, AScale.FullWidth() / 3, 80);
			btnSnoozeBack.Image = this.PNGFromFile("frmAlarm\\snooze_back", btnSnoozeBack.Rectangle, false);
			btnSnoozeBack.Image_p = this.PNGFromFile("frmAlarm\\snooze_back_p", btnSnoozeBack.Rectangle, false);
			btnSnoozeBack.MouseUp += new AControl.MouseUpHandler(this.btnSnoozeBack_MouseUp);

			// The ten buttons fill the remaining cells row by row: 1 and 2 minutes beside the back
			// button, then 5, 10, 15; 30, 45, 60; 90 and 120, with the vibration-off button in the
			// last cell.
			btnSnooze1 = new ASnoozeButton();
			btnSnooze1.Owner = this;
			btnSnooze1.Left = btnSnoozeBack.Width / AScale.Ratio;
			btnSnooze1.Top = 0;
			btnSnooze1.Minutes = 1;
			btnSnooze1.MouseUp += new AControl.MouseUpHandler(this.btnSnoozeMin_MouseUp);

			btnSnooze2 = new ASnoozeButton();
			btnSnooze2.Left = 2 * AScale.FullWidth() / 3;
			btnSnooze2.Top = 0;
			btnSnooze2.Minutes = 2;
			btnSnooze2.MouseUp += new AControl.MouseUpHandler(this.btnSnoozeMin_MouseUp);

			btnSnooze3 = new ASnoozeButton();
			btnSnooze3.Left = 0;
			btnSnooze3.Top = AScale.FullHeight(true) / 4;
			btnSnooze3.Minutes = 5;
			btnSnooze3.MouseUp += new AControl.MouseUpHandler(this.btnSnoozeMin_MouseUp);

			btnSnooze4 = new ASnoozeButton();
			btnSnooze4.Left = AScale.FullWidth() / 3;
			btnSnooze4.Top = AScale.FullHeight(true) / 4;
			btnSnooze4.Minutes = 10;
			btnSnooze4.MouseUp += new AControl.MouseUpHandler(this.btnSnoozeMin_MouseUp);

			btnSnooze5 = new ASnoozeButton();
			btnSnooze5.Left = 2 * AScale.FullWidth() / 3;
			btnSnooze5.Top = AScale.FullHeight(true) / 4;
			btnSnooze5.Minutes = 15;
			btnSnooze5.MouseUp += new AControl.MouseUpHandler(this.btnSnoozeMin_MouseUp);

			btnSnooze6 = new ASnoozeButton();
			btnSnooze6.Left = 0;
			btnSnooze6.Top = 2 * AScale.FullHeight(true) / 4;
			btnSnooze6.Minutes = 30;
			btnSnooze6.MouseUp += new AControl.MouseUpHandler(this.btnSnoozeMin_MouseUp);

			btnSnooze7 = new ASnoozeButton();
			btnSnooze7.Left = AScale.FullWidth() / 3;
			btnSnooze7.Top = 2 * AScale.FullHeight(true) / 4;
			btnSnooze7.Minutes = 45;
			btnSnooze7.MouseUp += new AControl.MouseUpHandler(this.btnSnoozeMin_MouseUp);

			btnSnooze8 = new ASnoozeButton();
			btnSnooze8.Left = 2 * AScale.FullWidth() / 3;
			btnSnooze8.Top = 2 * AScale.FullHeight(true) / 4;
			btnSnooze8.Minutes = 60;
			btnSnooze8.MouseUp += new AControl.MouseUpHandler(this.btnSnoozeMin_MouseUp);

			btnSnooze9 = new ASnoozeButton();
			btnSnooze9.Left = 0;
			btnSnooze9.Top = 3 * AScale.FullHeight(true) / 4;
			btnSnooze9.Minutes = 90;
			btnSnooze9.MouseUp += new AControl.MouseUpHandler(this.btnSnoozeMin_MouseUp);

			btnSnooze10 = new ASnoozeButton();
			btnSnooze10.Left = AScale.FullWidth() / 3;
			btnSnooze10.Top = 3 * AScale.FullHeight(true) / 4;
			btnSnooze10.Minutes = 120;
			btnSnooze10.MouseUp += new AControl.MouseUpHandler(this.btnSnoozeMin_MouseUp);

			btnVibraOff = new AButton();

			btnVibraOff.Rectangle = new Rectangle(2 * AScale.FullWidth() / 3, 3 * AScale.FullHeight(true) / 4 + AScale.FullHeight(true) / 8 - MaxFramerateTime, AScale.FullWidth() / 3, 80);
			btnVibraOff.Image = this.PNGFromFile("frmAlarm\\vibra_off", btnVibraOff.Rectangle, false);
			btnVibraOff.Image_p = this.PNGFromFile("frmAlarm\\vibra_off_p", btnVibraOff.Rectangle, false);
			btnVibraOff.MouseUp += new AControl.MouseUpHandler(this.btnVibraOff_MouseUp);

			this.sSnooze.Sticky.Add(btnSnoozeBack);
			this.sSnooze.Sticky.Add(btnSnooze1);
			this.sSnooze.Sticky.Add(btnSnooze2);
			this.sSnooze.Sticky.Add(btnSnooze3);
			this.sSnooze.Sticky.Add(btnSnooze4);
			this.sSnooze.Sticky.Add(btnSnooze5);
			this.sSnooze.Sticky.Add(btnSnooze6);
			this.sSnooze.Sticky.Add(btnSnooze7);
			this.sSnooze.Sticky.Add(btnSnooze8);
			this.sSnooze.Sticky.Add(btnSnooze9);
			this.sSnooze.Sticky.Add(btnSnooze10);
			this.sSnooze.Sticky.Add(btnVibraOff);

			// sSnooze becomes sub-page 3, which tmrContextMenu_Tick selects on a long snooze
			// press.
			this.pMain.SubPages.Add(sSnooze);
#endregion

			frmM.Pages.Add(pMain);

			// SnoozeTime starts as the configured snooze length; it only counts down once
			// TimerSnooze is set.
			SnoozeTime = nAlarm.Snooze;

			// Original volumes are saved before forcing the alarm volume, so Closing and
			// tmrDoSnooze_Tick can put them back; a failed mode read leaves StartMode at -1, which
			// skips the mode restore.
			if (nAlarm.ForceVolume == true)
			{
				this.StartVolume = Functions.GetStartVolume();
				this.StartRingerVolume = Functions.GetRingVolume();
				try
				{
					this.StartMode = Functions.GetVolumeMode();
				}
				catch
				{
					this.StartMode = -1;
				}

				Functions.SetVolume(Functions.NextVolume(nAlarm.Volume - 1));
				Functions.SetRingVolume(Functions.NextRingVolume(nAlarm.Volume));
			}

			// FadeInDuration/100 splits into interval and step: 300 gives a step of 1 every 3
			// seconds, 300 s to full; 50 gives 0.5, so steps of 2 every second, 50 s to full.
			if (this.nAlarm.FadeInDuration > 0)
			{
				double vol_ctrl = (double)nAlarm.FadeInDuration / 100;

				if (vol_ctrl >= 1)
				{
					this.FadeInDurationEvery = (int)(vol_ctrl + 0.5);
					this.FadeInSteps = 1;
				}
				else
				{
					this.FadeInDurationEvery = 1;
					this.FadeInSteps = (int)((double)(1 / vol_ctrl) + 0.5);
				}
			}

			// Vibration runs on its own higher-priority thread and starts after VibrateDelay
			// seconds; the static flag and times are how the static VibratePattern reads its
			// state.
			if (nAlarm.Vibrate == true)
			{
				vibTimeSpan = new TimeSpan(0, 0, nAlarm.VibrateDelay);
				vibStartTime = Functions.Now();

				TimerVibrate = true;
				this.vibThr = new System.Threading.Thread(new System.Threading.ThreadStart(VibratePattern));
				this.vibThr.Priority = System.Threading.ThreadPriority.AboveNormal;
				this.vibThr.Start();
			}

			// Looks for the talker whose first entry equals TalkingAlarmLocation and copies its
			// format= entry into TalkFormat; as m starts at 0, the first talker's format is read
			// anyway, and a later match overwrites it.
			if (nAlarm.TalkingAlarm == true)
			{
				ArrayList talkers = Functions.GetInstalledTalkers();
				int m = 0;
				if (talkers.Count > 0)
				{
					int t = 0;
					foreach (ArrayList ar in talkers)
					{
						if (((string)ar[0]).ToLower() == nAlarm.TalkingAlarmLocation.ToLower())
							m = t;

						if (m == t)
						{
							foreach (string s in ar)
							{
								if (s.ToLower().StartsWith("format=") == true)
									TalkFormat = s.Substring(7);
							}
						}
						t++;
					}
				}

				// Talking.Directory is set on the type, so it applies to every Talking object.
				Talking.Directory = nAlarm.TalkingAlarmLocation;

				talkTimeSpan = new System.TimeSpan(0, 0, nAlarm.TalkingAlarmDelay);
				TalkInterval = nAlarm.TalkingAlarmInterval;
				talkStartTime = Functions.Now();

				TimerTalk = true;
				this.talkThr = new System.Threading.Thread(new System.Threading.ThreadStart(this.TalkingPattern));
				this.talkThr.Start();
			}

			// Two full back-buffer bitmaps are needed for mazes; if they cannot be allocated,
			// mazes are turned off and confirm modes 0 and 1, which can show a maze, are raised to
			// 2, maths only.
			try
			{
				this.LabyrinthImg = ABitmap.Bmp(AScale.FullWidth() * AScale.Ratio, AScale.FullHeight(true) * AScale.Ratio);
				this.LabyrinthTxt = ABitmap.Bmp(AScale.FullWidth() * AScale.Ratio, AScale.FullHeight(true) * AScale.Ratio);
			}
			catch
			{
				nAlarm.Labyrinth = false;
				if (this.nAlarm.ConfirmSnoozeMode < 2) this.nAlarm.ConfirmSnoozeMode = 2;
				if (this.nAlarm.ConfirmCloseMode < 2) this.nAlarm.ConfirmCloseMode = 2;
			}

			// Shows the first quiz if the alarm has mazes or maths; MazesShown becomes 1 and
			// MathDifficulty reaches QuizDifficulty.
			this.NextQuiz();
			// Wakes the screen, holds backlight and audio power, brings the form forward and hides
			// the taskbar.
			EnablePhone();

			this.BacklightOff = Variables.BacklightOffSec;

			//Set as foreground
			Functions.SetForegroundWindow(this.Handle);

			Cursor.Current = Cursors.Default;

			this.Invalidate();

			// Winkel is read only now, after all layout work, and shared with AScale.
			Winkel = PortraitMode.GetMode();
			AScale.Winkel = Winkel;

			// Starts the first 5-second sensor lockout, during which face-down, shake and light
			// muting cannot fire.
			this.tmrSensorDisabled.Enabled = true;
			this.tmrInvalidate.Enabled = true;
			this.tmrClock.Enabled = true;

			// Weather icons are added half a second later by tmrWeather_Tick.
			if (Variables.ShowWeather == true) this.tmrWeather.Enabled = true;
		}

		/// <summary>
		/// Centres a 240-wide layout rectangle on a wider screen: if AScale.Scale gives 240 and 120
		/// and the portrait screen is 480 wide, X moves right by 120. Zero-height rectangles and
		/// screens no wider than the scaled layout stay as they are.
		/// </summary>
		private void ReposRect(ref Rectangle rect)
		{
			if (rect.Height == 0) return;

			if ((this.Winkel == 0 || this.Winkel == 180) &&
				AScale.Scale(240) >= Screen.PrimaryScreen.Bounds.Width)
				return;

			if ((this.Winkel == 90 || this.Winkel == 270) &&
				AScale.Scale(240) >= Screen.PrimaryScreen.Bounds.Height)
				return;

			if (this.Winkel == 0 || this.Winkel == 180)
				rect.X += (Screen.PrimaryScreen.Bounds.Width / 2) - AScale.Scale(120);
			else
				rect.X += (Screen.PrimaryScreen.Bounds.Height / 2) - AScale.Scale(120);
		}

		/// <summary>
		/// Lowers loud music to 30 while speech plays; VolumeControl follows, so the volume label
		/// and buttons continue from 30.
		/// </summary>
		private void Talker_ReadStart()
		{
			try
			{
				if (mpPlayer != null && mpPlayer.Volume >= 90)
				{
					mpPlayer.Volume = 30;
					this.VolumeControl = 30;
				}
				else if (SndPlayer != null && SndPlayer.ReadVolume() >= 90)
				{
					SndPlayer.NewVolume(30);
					this.VolumeControl = 30;
				}
			}
			catch { }
		}

		/// <summary>
		/// Restores 100 only while the volume is still within 25 to 35, where Talker_ReadStart left
		/// it; a volume the user has since moved out of that band is kept.
		/// </summary>
		private void Talker_ReadStop()
		{
			try
			{
				if (mpPlayer != null && mpPlayer.Volume >= 25 && mpPlayer.Volume <= 35)
				{
					mpPlayer.Volume = 100;
					this.VolumeControl = 100;
				}
				else if (SndPlayer != null && SndPlayer.ReadVolume() >= 25 && SndPlayer.ReadVolume() <= 35)
				{
					SndPlayer.NewVolume(100);
					this.VolumeControl = 100;
				}
			}
			catch { }
		}

		/// <summary>
		/// 61 makes tmrFadeOut_Tick fade the music back up as soon as the fade-out has reached 0,
		/// instead of waiting about 15 seconds; then the quiz is dropped.
		/// </summary>
		private void btnBack_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			this.FadeOutCounter = 61;
			this.CancelLabyrinth();
		}

		/// <summary>
		/// Stops vibration for this ring only and returns to the main page; the next ring or
		/// fade-back starts a new vibration thread.
		/// </summary>
		private void btnVibraOff_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			if (TimerVibrate == true) TimerVibrate = false;
			if (this.vibThr != null)
			{
				this.vibThr.Abort();
				this.vibThr = null;
			}
			Functions.VibrateStop();

			this.frmM.CurrentPage.CurSPage = 0;
			this.Invalidate();
		}

		/// <summary>
		/// A grid choice snoozes for its minutes in mode 0, a fixed length: the 10 button sets
		/// nAlarm.Snooze to 600 seconds. The previous values are saved, and tmrDoSnooze_Tick
		/// restores them after using these.
		/// </summary>
		private void btnSnoozeMin_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			ASnoozeButton b = (ASnoozeButton)sender;

			this.SnoozeTimeAfterSnooze = nAlarm.Snooze;
			this.SnoozeModeAfterSnooze = nAlarm.SnoozeMode;
			nAlarm.Snooze = 60 * b.Minutes;
			nAlarm.SnoozeMode = 0;

			object ssender = new object();
			MouseEventArgs ce = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);

			// Simulated press and release: MouseDown starts tmrContextMenu, so MouseUp finds it
			// running and treats this as a short press, with confirmation if configured.
			this.btnSnooze_MouseDown(ssender, ce, false);
			this.btnSnooze_MouseUp(ssender, ce, false);

			// If no quiz was opened by the snooze, the picker gives way to the main page.
			if (this.frmM.CurrentSubpage.Name == "sSnooze")
			{
				this.frmM.CurrentPage.CurSPage = 0;
				this.Invalidate();
			}
		}

		private void btnSnoozeBack_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			this.frmM.CurrentPage.CurSPage = 0;
			this.Invalidate();
		}

		/// <summary>
		/// Ends a held volume press and resets the repeat timer to its 800 ms first delay and its
		/// step counter to 0.
		/// </summary>
		private void btnVolU_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			this.tmrUpDown.Enabled = false;
			this.VolU = false;
			this.tmrUpDown.Interval = 800;
			this.tmrPower = 0;
		}

		/// <summary>
		/// Moves one step at press time, then tmrUpDown repeats while held; a running fade-in is
		/// stopped so it does not override the chosen volume. VolumeControl is first synced from
		/// the player if unknown.
		/// </summary>
		private void btnVolU_MouseDown(object sender, MouseEventArgs e, bool Movable)
		{
			if (mpPlayer != null)
			{
				if (TimerFadeIn == true) TimerFadeIn = false;

				//First: Current Volume is Equal to Real Volume
				if (this.VolumeControl == -1) this.VolumeControl = mpPlayer.Volume;

				this.VolumeControl++;

				if (this.VolumeControl > 100) this.VolumeControl = 100;
				mpPlayer.Volume = this.VolumeControl;
				this.lblVolume.Text = "Volume: " + VolumeControl.ToString() + "%";
				this.Invalidate(SetRect(this.lblVolume.Rectangle));

				VolU = true;
				this.tmrUpDown.Enabled = true;
			}
			else if (SndPlayer != null)
			{
				if (TimerFadeIn == true) TimerFadeIn = false;

				//First: Current Volume is Equal to Real Volume
				if (this.VolumeControl == -1) this.VolumeControl = SndPlayer.ReadVolume();

				this.VolumeControl++;

				if (this.VolumeControl > 100) this.VolumeControl = 100;

				SndPlayer.NewVolume(this.VolumeControl);
				lblVolume.Text = "Volume: " + this.VolumeControl.ToString() + "%";
				this.Invalidate(SetRect(this.lblVolume.Rectangle));

				VolU = true;
				this.tmrUpDown.Enabled = true;
			}
		}

		/// <summary>
		/// If mplay fails to skip, it is dropped for good and SoundPlayer gets the playlist
		/// (|-separated paths, missing files skipped) or the emergency sound; PlayNextSong then
		/// starts it. A missing emergency file throws out of this handler.
		/// </summary>
		private void btnNext_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			if (mpPlayer != null)
			{
				try
				{
					mpPlayer.Next();
				}
				catch
				{
					try
					{
						mpPlayer.Dispose();
					}
					catch { }
					mpPlayer = null;
					SndPlayer = new SoundPlayer();

					string strMP = nAlarm.Playlist;
					string[] paths = strMP.Split('|');
					int apath = 0;

					for (int i = 0; i < paths.Length; i++)
					{
						if (paths[i].Length > 0 && File.Exists(paths[i]) == true)
						{
							if (SndPlayer != null) SndPlayer.AddSong(paths[i]);
							apath++;
						}
					}

					if (apath < 1)
					{
						if (File.Exists(Variables.EmergencySound) == false) throw new System.IO.IOException(string.Format("Can't find emergency sound file: {0}", Variables.EmergencySound));
						if (SndPlayer != null) SndPlayer.AddSong(Variables.EmergencySound);
					}
				}
			}

			if (SndPlayer != null) PlayNextSong();
		}

		/// <summary>
		/// For SoundPlayer, TimerForcePlay follows the chosen state: cleared when this press
		/// pauses, set when it resumes.
		/// </summary>
		private void btnPlayPause_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			if (mpPlayer != null)
			{
				mpPlayer.Pause();
			}
			else if (SndPlayer != null)
			{
				if (SndPlayer.Playing() == true)
				{
					TimerForcePlay = false;
				}
				else
				{
					TimerForcePlay = true;
				}

				SndPlayer.PlayPause();
			}
		}

		private void btnPrev_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			if (mpPlayer != null)
			{
				mpPlayer.Previous();
			}
			else if (SndPlayer != null)
				SndPlayer.PrevSong();
		}

		private void btnVolD_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			this.tmrUpDown.Enabled = false;
			this.VolD = false;
			this.tmrUpDown.Interval = 800;
			this.tmrPower = 0;
		}

		private void btnVolD_MouseDown(object sender, MouseEventArgs e, bool Movable)
		{
			if (mpPlayer != null)
			{
				if (TimerFadeIn == true) TimerFadeIn = false;

				//First: Current Volume is Equal to Real Volume
				if (this.VolumeControl == -1) this.VolumeControl = mpPlayer.Volume;

				this.VolumeControl--;

				if (this.VolumeControl < 0) this.VolumeControl = 0;

				mpPlayer.Volume = this.VolumeControl;
				this.lblVolume.Text = "Volume: " + VolumeControl.ToString() + "%";
				this.Invalidate(SetRect(this.lblVolume.Rectangle));

				VolD = true;
				this.tmrUpDown.Enabled = true;
			}
			else if (SndPlayer != null)
			{
				if (TimerFadeIn == true) TimerFadeIn = false;

				//First: Current Volume is Equal to Real Volume
				if (this.VolumeControl == -1) this.VolumeControl = SndPlayer.ReadVolume();

				this.VolumeControl--;

				if (this.VolumeControl < 0) this.VolumeControl = 0;

				SndPlayer.NewVolume(this.VolumeControl);
				this.lblVolume.Text = "Volume: " + this.VolumeControl.ToString() + "%";
				this.Invalidate(SetRect(this.lblVolume.Rectangle));

				VolD = true;
				this.tmrUpDown.Enabled = true;
			}
		}

		/// <summary>
		/// Each answer button compares its own index with RightMath; a right answer ends the quiz
		/// through EndLabyrinth, a wrong one shows the red overlay.
		/// </summary>
		private void btnCalc4_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			if (RightMath == 3) EndLabyrinth();
			else InvisibleMaths();
		}

		private void btnCalc3_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			if (RightMath == 2) EndLabyrinth();
			else InvisibleMaths();
		}

		private void btnCalc2_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			if (RightMath == 1) EndLabyrinth();
			else InvisibleMaths();
		}

		private void btnCalc1_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			if (RightMath == 0) EndLabyrinth();
			else InvisibleMaths();
		}

		/// <summary>
		/// Collapses the media panel, shows the bar again and re-enables btnSnooze.
		/// </summary>
		private void btnPlayerDown_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			this.btnPlayerUp.Visible = true;
			this.btnPlayerDown.Visible = false;
			this.btnMediaText.Visible = false;
			this.lblCurrentSong.Visible = false;
			this.lblCurPos.Visible = false;
			this.lblVolume.Visible = false;
			this.btnVolD.Visible = false;
			this.btnVolU.Visible = false;
			this.btnPrev.Visible = false;
			this.btnNext.Visible = false;
			this.btnPlayPause.Visible = false;

			this.btnSnooze.Disabled = false;

			this.Invalidate();
		}

		/// <summary>
		/// Expands the media panel. btnSnooze is disabled meanwhile, because it comes earlier in
		/// Sticky and would otherwise take taps meant for the panel wherever the two overlap.
		/// </summary>
		private void btnPlayerUp_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			this.btnPlayerUp.Visible = false;
			this.btnPlayerDown.Visible = true;
			this.btnMediaText.Visible = true;
			this.lblCurrentSong.Visible = true;
			this.lblCurPos.Visible = true;
			this.lblVolume.Visible = true;
			this.btnVolD.Visible = true;
			this.btnVolU.Visible = true;
			this.btnPrev.Visible = true;
			this.btnNext.Visible = true;
			this.btnPlayPause.Visible = true;

			this.btnSnooze.Disabled = true;

			this.Invalidate();
		}

		/// <summary>
		/// A press starts the sensor lockout if it is not running and the 800 ms long-press timer;
		/// if that timer fires before release, the snooze picker opens and MouseUp then does
		/// nothing.
		/// </summary>
		private void btnSnooze_MouseDown(object sender, MouseEventArgs e, bool Movable)
		{
			this.tmrSensorDisabled.Enabled = true;
			this.tmrContextMenu.Enabled = true;
		}

		/// <summary>
		/// A release while tmrContextMenu still runs is a short press: it snoozes, or with
		/// ConfirmSnooze first demands quizzes or dialog answers. nopib marks the cases that snooze
		/// even though the long-press timer is off.
		/// </summary>
		private void btnSnooze_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			bool nopib = false;

			// An auto-snooze never asks for confirmation.
			if (this.IsAutoSnooze == true)
			{
				nopib = true;
				this.tmrContextMenu.Enabled = false;
			}
			else if (this.nAlarm.ConfirmSnooze == true && this.tmrContextMenu.Enabled == true)
			{
				//Stop context menu timer
				this.tmrContextMenu.Enabled = false;

				// SnoozeAfterQuiz makes EndLabyrinth snooze after ConfirmNeeded solved quizzes;
				// back stays true in modes 0 to 2, so this release only opens the quiz.
				this.SnoozeAfterQuizCount = 0;
				this.SnoozeAfterQuiz = true;

				bool back = true;

				// Every mode fades the music out while the user confirms; tmrFadeOut_Tick brings
				// it back about 15 seconds after it reaches silence if the quiz is still open.
				if (this.nAlarm.ConfirmSnoozeMode == 0)
				{
					//Close Confirm
					this.TimerFadeIn = false;
					this.IsFadeOut = true;
                    this.FadeOutVol = -1;
                    this.FadeOutCounter = 0;
					this.tmrFadeOut.Enabled = true;

					this.btnBack.Visible = true;
					this.btnCalcClockBg.Visible = false;
					this.lblCalcClock.Visible = false;

					Random r = new Random();
					// Random.Next(1, 3) returns 1 or 2, picking maths or maze with equal chance.
					int rn = r.Next(1, 3);
					if (rn == 1) //math
					{
						NextMath();
						this.ShowMaths();
					}
					else if (rn == 2) //maze
					{
						this.NextMaze();
						this.ShowMaze();
					}
				}
				else if (this.nAlarm.ConfirmSnoozeMode == 1)
				{
					//Close Confirm
					this.TimerFadeIn = false;
					this.IsFadeOut = true;
                    this.FadeOutVol = -1;
                    this.FadeOutCounter = 0;
					this.tmrFadeOut.Enabled = true;

					this.btnBack.Visible = true;
					this.btnCalcClockBg.Visible = false;
					this.lblCalcClock.Visible = false;

					this.NextMaze();
					this.ShowMaze();
				}
				else if (this.nAlarm.ConfirmSnoozeMode == 2)
				{
					//Close Confirm
					this.TimerFadeIn = false;
					this.IsFadeOut = true;
                    this.FadeOutVol = -1;
                    this.FadeOutCounter = 0;
					this.tmrFadeOut.Enabled = true;

					this.btnBack.Visible = true;
					this.btnCalcClockBg.Visible = false;
					this.lblCalcClock.Visible = false;

					this.NextMath();
					this.ShowMaths();
				}
				else if (this.nAlarm.ConfirmSnoozeMode == 3)
				{
					// Mode 3 asks ConfirmNeeded Yes/No questions with No as default; when all are
					// Yes the alarm snoozes, the first No brings the music back and cancels. With
					// ConfirmNeeded 0 no question is asked, back stays true and nothing happens.
					this.btnSnooze.Disabled = true;

					//Close Confirm
					this.TimerFadeIn = false;
					this.IsFadeOut = true;
                    this.FadeOutVol = -1;
                    this.FadeOutCounter = 0;
					this.tmrFadeOut.Enabled = true;

					for (int i = 0; i < nAlarm.ConfirmNeeded; i++)
					{
						DialogResult res = MessageBox.Show(Variables.Languages[139], "G-Alarm", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
						if (res == DialogResult.Yes)
						{
							nopib = true;
							back = false;
						}
						else
						{
							//Switch FadeOut
							this.FadeOutCounter = 61;
							back = true;

							break;
						}
					}

					this.btnSnooze.Disabled = false;
				}

				if (back == true) return;
			}

			// On the quiz paths this point is never reached, because they returned above.
			if (this.tmrContextMenu.Enabled == true || nopib == true)
			{
				//Stop context menu timer
				this.tmrContextMenu.Enabled = false;

				//Snooze
				this.Snooze();
			}
		}

		/// <summary>
		/// Stop silences vibration and speech at once; the snooze and backlight flags are saved
		/// first, so a declined close dialog can put the countdowns back.
		/// </summary>
		private void btnStop_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			bool snoozeAfter = this.TimerSnooze;
			bool bkl_sec_after = this.TimerBacklightOffSec;

			this.TimerSnooze = false;
			this.BacklightOff = Variables.BacklightOffSec;
			this.TimerBacklightOffSec = false;

			if (TimerVibrate == true) TimerVibrate = false;
			if (this.vibThr != null)
			{
				this.vibThr.Abort();
				this.vibThr = null;
			}
			Functions.VibrateStop();

			if (TimerTalk == true) TimerTalk = false;
			if (this.talkThr != null)
			{
				this.talkThr.Abort();
				this.talkThr = null;
			}
			Talker.Stop();

			// With ConfirmClose the form only closes after ConfirmNeeded solved quizzes, counted
			// by EndLabyrinth, or ConfirmNeeded Yes answers; modes 0 to 2 return here with the
			// music fading out.
			if (this.nAlarm.ConfirmClose == true)
			{
				this.CloseAfterQuiz = true;
				this.SnoozeAfterQuizCount = 0;

				bool back = true;

				if (this.nAlarm.ConfirmCloseMode == 0)
				{
					//Close Confirm
					this.TimerFadeIn = false;
					this.IsFadeOut = true;
                    this.FadeOutVol = -1;
                    this.FadeOutCounter = 0;
					this.tmrFadeOut.Enabled = true;

					this.btnBack.Visible = true;
					this.btnCalcClockBg.Visible = false;
					this.lblCalcClock.Visible = false;

					Random r = new Random();
					int rn = r.Next(1, 3);
					if (rn == 1) //maze
					{
						this.NextMaze();
						this.ShowMaze();
					}
					else if (rn == 2) //math
					{
						NextMath();
						this.ShowMaths();
					}
				}
				else if (this.nAlarm.ConfirmCloseMode == 1)
				{
					//Close Confirm
					this.TimerFadeIn = false;
					this.IsFadeOut = true;
                    this.FadeOutVol = -1;
                    this.FadeOutCounter = 0;
					this.tmrFadeOut.Enabled = true;

					this.btnBack.Visible = true;
					this.btnCalcClockBg.Visible = false;
					this.lblCalcClock.Visible = false;

					this.NextMaze();
					this.ShowMaze();
				}
				else if (this.nAlarm.ConfirmCloseMode == 2)
				{
					//Close Confirm
					this.TimerFadeIn = false;
					this.IsFadeOut = true;
                    this.FadeOutVol = -1;
                    this.FadeOutCounter = 0;
					this.tmrFadeOut.Enabled = true;

					this.btnBack.Visible = true;
					this.btnCalcClockBg.Visible = false;
					this.lblCalcClock.Visible = false;

					this.NextMath();
					this.ShowMaths();
				}
				else if (this.nAlarm.ConfirmCloseMode == 3)
				{
					this.btnSnooze.Disabled = true;

					//Close Confirm
					this.TimerFadeIn = false;
					this.IsFadeOut = true;
                    this.FadeOutVol = -1;
                    this.FadeOutCounter = 0;
					this.tmrFadeOut.Enabled = true;

					for (int i = 0; i < nAlarm.ConfirmNeeded; i++)
					{
						DialogResult res = MessageBox.Show(Variables.Languages[138], "G-Alarm", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
						if (res == DialogResult.Yes)
						{
							back = false;
						}
						else
						{
							this.TimerBacklightOffSec = bkl_sec_after;
							this.TimerSnooze = snoozeAfter;

							//Switch FadeOut
							this.FadeOutCounter = 61;
							back = true;

							break;
						}
					}

					// btnSnooze stays disabled while the media panel is expanded.
					if (this.btnPlayerDown.Visible == false)
					{
						btnSnooze.Disabled = false;
					}
				}

				if (back == true) return;
			}

			Close();
		}

		private void btnMinimize_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			Functions.MinimizeWindow(this.Handle);
			Functions.ShowTaskbar(this.TaskHeight);
		}

		/// <summary>
		/// Paints the current sub-page into the back buffer in layout orientation and copies it to
		/// the screen, rotating it for 90 and 270 degrees; full-screen and partial repaints take
		/// separate routes.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			int t = Environment.TickCount;
			// Caps the frame rate: a paint 25 ms after the previous one sleeps 15 ms first.
			if ((t - LastPaint) < MaxFramerateTime)
			{
				int d = MaxFramerateTime - (t - LastPaint);
				if (d > 0)
				{
					System.Threading.Thread.Sleep(d);
				}
			}
			if (LastPaint == 0) LastPaint = t - 1;

			// Read once: LOGPIXELSX is dots per inch, and multiplying by 39.3700787 inches per
			// metre gives dots per metre.
			if (this.myDPM == 0)
			{
				System.IntPtr hdc = e.Graphics.GetHdc();
				this.myDPM = GetDeviceCaps(hdc, 88/*LOGPIXELSX*/);
				this.myDPM *= 39.3700787;
				e.Graphics.ReleaseHdc(hdc);
			}

			Rectangle DrawRect = e.ClipRectangle;

			bool FullScreen = false;

			// A clip covering the whole form counts as full screen; for 90 and 270 its width and
			// height are swapped to match the unrotated buffer.
			if (DrawRect.X == 0 && DrawRect.Y == 0 && DrawRect.Width == this.Width && DrawRect.Height == this.Height)
			{
				FullScreen = true;

				if (this.Winkel == 270)
					DrawRect = new Rectangle(DrawRect.Y, DrawRect.X, DrawRect.Height, DrawRect.Width);
				else if (this.Winkel == 90)
					DrawRect = new Rectangle(DrawRect.Y, DrawRect.X, DrawRect.Height, DrawRect.Width);
			}

			this.PrepareBackBuffer();

			if (iWallpaper != null) myBackBufferGraphics.DrawImage(iWallpaper, 0, 0);
			using (Font f = new Font("Tahoma", 10, FontStyle.Bold))
			using (SolidBrush b = new SolidBrush(Color.Green))
				myBackBufferGraphics.DrawString(" ", f, b, new RectangleF(-100, -100, 99, 99));

			DoOnPaint(myBackBufferGraphics, DrawRect, frmM.CurrentSubpage, FullScreen);

			// On rotated screens a full repaint rotates the whole buffer; if rotation throws,
			// PortraitMode.CheckMode is called and the buffer is drawn unrotated.
			if (this.Winkel == 90 || this.Winkel == 270)
			{
				if (FullScreen == true)
				{
					//Rotate!!!
					try
					{
						using (Bitmap b = Rotator.RotateImage(this.Winkel, myBackBuffer))
						{
							e.Graphics.DrawImage(b, 0, 0);
						}
						DisposeBackBuffer();
						this.LastPaint = t;
					}
					catch
					{
						try
						{
							PortraitMode.CheckMode(DMD.DMDO_0);
						}
						catch { }

						if (myBackBuffer != null) e.Graphics.DrawImage(myBackBuffer, 0, 0);

						DisposeBackBuffer();
						this.LastPaint = t;
					}
					return;
				}
				else
				{
					// A partial repaint maps the screen clip into buffer coordinates, copies that
					// piece, rotates it and draws it at the clip's origin. For 270 with layout
					// width 240, clip (10, 20, 50, 30) reads buffer rectangle (190, 10, 30, 50).
					Rectangle rectScreen = new Rectangle();

					if (this.Winkel == 270)
						rectScreen = new Rectangle(
							AScale.FullWidth() * AScale.Ratio - DrawRect.Height - DrawRect.Y, DrawRect.X,
							DrawRect.Height, DrawRect.Width);
					else if (this.Winkel == 90)
						rectScreen = new Rectangle
							(DrawRect.Y, AScale.FullHeight(true) * AScale.Ratio - DrawRect.Width - DrawRect.X,
							DrawRect.Height, DrawRect.Width);

					Rectangle actScreen = new Rectangle(0, 0, rectScreen.Width, rectScreen.Height);

					Bitmap actBitmap = ABitmap.Bmp(actScreen.Width, actScreen.Height);
					using (Graphics grb = Graphics.FromImage(actBitmap))
					{
						grb.DrawImage(myBackBuffer, actScreen, rectScreen, GraphicsUnit.Pixel);
					}
					try
					{
						Bitmap rotated = Rotator.RotateImage(this.Winkel, actBitmap);
						actBitmap.Dispose();
						actBitmap = rotated;
					}
					catch
					{
						try
						{
							PortraitMode.CheckMode(DMD.DMDO_0);
						}
						catch { }
					}
					e.Graphics.DrawImage(actBitmap, e.ClipRectangle.X, e.ClipRectangle.Y);
					actBitmap.Dispose();

					DisposeBackBuffer();
					this.LastPaint = t;
				}
			}
			else
			{
				if (myBackBuffer != null) e.Graphics.DrawImage(myBackBuffer, 0, 0);

				DisposeBackBuffer();
				this.LastPaint = t;
			}
		}

		/// <summary>
		/// Draws the background and every visible control of thisS whose rectangle meets the clip;
		/// a partial clip arrives in screen coordinates and is first mapped into buffer coordinates
		/// as in OnPaint.
		/// </summary>
		private void DoOnPaint(Graphics bGraphics, Rectangle DrawRect, ASubPage thisS, bool FullScreen)
		{
			if (FullScreen == false)
			{
				if (this.Winkel == 270) // up is right
				{
					DrawRect = new Rectangle(AScale.FullWidth() * AScale.Ratio - DrawRect.Height - DrawRect.Y, DrawRect.X,
						DrawRect.Height, DrawRect.Width);
				}
				else if (this.Winkel == 90) // up is left
				{
					DrawRect = new Rectangle(DrawRect.Y, AScale.FullHeight(true) * AScale.Ratio - DrawRect.Width - DrawRect.X,
						DrawRect.Height, DrawRect.Width);
				}
			}

			// The maze page shows its texture instead of the wallpaper; without a texture the quiz
			// is ended through EndLabyrinth.
			if (frmM.CurrentSubpage.Name != "sMaze")
			{
				if (iWallpaper != null)
					bGraphics.DrawImage(iWallpaper, 0, 0);
				else
					bGraphics.Clear(Color.Black);
			}
			else
			{
				if (this.LabyrinthTxt != null)
					bGraphics.DrawImage((Bitmap)this.LabyrinthTxt, 0, 0);
				else
					EndLabyrinth();
			}

			// The snooze grid and the red wrong-answer overlay draw IImage pictures through a
			// device context, so this pass holds an HDC throughout, releasing it around each
			// button's bitmap draw.
			if (frmM.CurrentSubpage.Name == "sSnooze" || (this.btnWrongMaths != null && this.btnWrongMaths.Visible == true))
			{
				IntPtr hdc = bGraphics.GetHdc();


				foreach (AControl c in thisS.Sticky)
				{
					if (c.Visible == true)
					{
						try
						{
							if (c is AButton)
							{
								Rectangle rect = c.Rectangle;

								if (rect.IntersectsWith(DrawRect))
								{
									// a bitmap is drawn only while no HDC is held
									bGraphics.ReleaseHdc(hdc);
									try { ((AButton)c).Draw(bGraphics); }
									finally { hdc = bGraphics.GetHdc(); }
									((AButton)c).Draw(hdc);
								}
							}
							else if (c is ALabel)
							{
								Rectangle rect = c.Rectangle;

								if (rect.IntersectsWith(DrawRect))
								{
									((ALabel)c).Draw(bGraphics, 0);
								}
							}
							else if (c is ABall) ((ABall)c).Draw(bGraphics);
							else if (c is ASnoozeButton)
							{
								// ASnoozeButton draws its image through the HDC and its text
								// through the Graphics.
								Rectangle rect = c.Rectangle;
								if (rect.IntersectsWith(DrawRect))
									((ASnoozeButton)c).Draw(hdc, bGraphics);
							}
						}
						catch { }
					}
				}

				bGraphics.ReleaseHdc(hdc);
			}
			else
			{
				foreach (AControl c in thisS.Sticky)
				{
					if (c.Visible == true)
					{
						try
						{

							if (c is AButton)
							{
								Rectangle rect = c.Rectangle;

								if (rect.IntersectsWith(DrawRect))
								{
									((AButton)c).Draw(bGraphics);
								}
							}
							else if (c is ALabel)
							{
								if (c.Rectangle.IntersectsWith(DrawRect))
								{

									((ALabel)c).Draw(bGraphics, 0);
								}
							}

							// The ball is drawn whenever visible, without a clip test.
							if (c is ABall) ((ABall)c).Draw(bGraphics);
						}
						catch { }
					}
				}
			}
		}

		private void PrepareBackBuffer()
		{
			// A 32-bit RGB buffer in layout pixels. It is kept across paints, because
			// DisposeBackBuffer does nothing.
			if (myBackBuffer == null) myBackBuffer = ABitmap.Bmp(AScale.FullWidth() * AScale.Ratio, AScale.FullHeight(true) * AScale.Ratio, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			if (myBackBufferGraphics == null) myBackBufferGraphics = Graphics.FromImage(myBackBuffer);
		}

		private void DisposeBackBuffer()
		{
		}

		/// <summary>
		/// Empty, so no background is erased before OnPaint draws the full frame from the back
		/// buffer.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs paintg)
		{

		}

		/// <summary>
		/// Runs every 40 ms: main-page labels refresh about once a second, while during a quiz the
		/// quiz clock updates and, on the maze page, the ball moves every tick.
		/// </summary>
		private void tmrInvalidate_Tick(object sender, EventArgs e)
		{
			//Update Information
			if (frmM.CurrentSubpage.Name == "sMain" && Environment.TickCount - sMainLastPaint > 1000)
			{
				sMainLastPaint = Environment.TickCount;

				if (lblClock.Text != Functions.Now().ToString(Variables.TimeFormat))
				{
					lblClock.Text = Functions.Now().ToString(Variables.TimeFormat);
					Invalidate(this.SetRect(lblClock.Rectangle));
				}

				// During a snooze the date line shows the countdown: SnoozeTime 125 gives 2 min 5
				// sec. Language string 140, when present, is a template with |SNOOZEMINUTES| and
				// |SNOOZESECONDS| placeholders.
				if (this.TimerSnooze == true && SnoozeTime > 0)
				{
					int intmin = (int)(Convert.ToDouble(SnoozeTime) / 60d);
					int intsec = (int)(SnoozeTime - (intmin * 60));

					string snoozeText = "Snooze: " + intmin + " min " + intsec + " sec";
					if (Variables.Languages[140] != null && Variables.Languages[140].Length > 0)
						snoozeText = Variables.Languages[140].Replace("|SNOOZEMINUTES|", intmin.ToString()).Replace("|SNOOZESECONDS|", intsec.ToString());

					lblDate.Text = snoozeText;
					Invalidate(this.SetRect(lblDate.Rectangle));
				}
				else
				{
					if (lblDate.Text != Functions.Now().ToLongDateString())
					{
						lblDate.Text = Functions.Now().ToLongDateString();
						Invalidate(this.SetRect(lblDate.Rectangle));
					}
				}

				// Labels are invalidated only when their text changes, and media labels only while
				// visible.
				if (Variables.CurrentSong != this.lblCurrentSong.Text)
				{
					lblCurrentSong.Text = Variables.CurrentSong;
					if (lblCurrentSong.Visible == true) Invalidate(SetRect(lblCurrentSong.Rectangle));
				}

				if (mpPlayer != null)
				{
					//Update Volume
					if (this.VolumeControl == -1) this.VolumeControl = mpPlayer.Volume;
					if (lblVolume.Text != "Volume: " + VolumeControl.ToString() + "%")
					{
						lblVolume.Text = "Volume: " + VolumeControl.ToString() + "%";
						if (lblVolume.Visible == true) Invalidate(SetRect(lblVolume.Rectangle));
					}

					//Update CP/D
					try
					{
						// Position and duration can throw, for example while nothing is loaded;
						// the label is then cleared.
						if (lblCurPos.Text != mpPlayer.CurrentPositionString + " / " + mpPlayer.SongDurationString)
						{
							lblCurPos.Text = mpPlayer.CurrentPositionString + " / " + mpPlayer.SongDurationString;
							if (lblCurPos.Visible == true) Invalidate(SetRect(lblCurPos.Rectangle));
						}
					}
					catch
					{
						lblCurPos.Text = "";
						if (lblCurPos.Visible == true) Invalidate(SetRect(lblCurPos.Rectangle));
					}
				}
				else if (SndPlayer != null)
				{
					//Update Volume
					if (this.VolumeControl == -1 && SndPlayer != null) this.VolumeControl = SndPlayer.ReadVolume();

					if (lblVolume.Text != "Volume: " + VolumeControl.ToString() + "%")
					{
						lblVolume.Text = "Volume: " + VolumeControl.ToString() + "%";
						if (lblVolume.Visible == true) Invalidate(SetRect(lblVolume.Rectangle));
					}

					//Update CP/D
					try
					{
						if (lblCurPos.Text != SndPlayer.GetCurrentPosition() + " / " + SndPlayer.GetSongDuration())
						{
							lblCurPos.Text = SndPlayer.GetCurrentPosition() + " / " + SndPlayer.GetSongDuration();
							if (lblCurPos.Visible == true) Invalidate(SetRect(lblCurPos.Rectangle));
						}
					}
					catch
					{
						lblCurPos.Text = "";
						if (lblCurPos.Visible == true) Invalidate(SetRect(lblCurPos.Rectangle));
					}
				}
			}

			if (this.IsLabyrinth == true)
			{
				if (lblCalcClock.Text != Functions.Now().ToString(Variables.TimeFormat))
				{
					lblCalcClock.Text = Functions.Now().ToString(Variables.TimeFormat);
					Invalidate(this.SetRect(this.lblCalcClock.Rectangle));
				}

				if (frmM.CurrentSubpage.Name == "sMaze")
				{
					// The old ball square is kept so both the old and the new area are repainted
					// after the move.
					Rectangle oldball = new Rectangle(
						(int)(this.myBall.myBall.Position.X - (this.myBall.myBall.Radius)),
						(int)(this.myBall.myBall.Position.Y - (this.myBall.myBall.Radius)),
						2 * this.myBall.myBall.Radius, 2 * this.myBall.myBall.Radius);

					// Tilt steering: the g-vector is scaled to pixels with myDPM, calibration
					// offsets are subtracted in the same units, then physics and wall checks run
					// over the milliseconds since the last step.
					if (Variables.GSensor == true)
					{
						int newTickCount = Environment.TickCount;

						// in g
						if (this.mySensor == null)
							this.mySensor = GSensorFactory.CreateGSensor();
						// A sensor is created here if none was made at startup.
						GVector currentGVector = mySensor.GetGVector();

						// in PPI

						currentGVector = currentGVector.Scale(myDPM);

						// Calibration

						currentGVector.X -= ((Variables.CalX * this.myDPM));
						currentGVector.Y -= ((Variables.CalY * this.myDPM));
						currentGVector.Z -= ((Variables.CalZ * this.myDPM));

						// Apply physics

						ABall.Ball movedball = this.ApplyDevicePhysics(
							currentGVector,
							this.myBall.myBall,
							newTickCount - this.myLastPaint);

						this.myBall.myBall = this.ApplyScreenBounds(movedball);

						this.myLastPaint = newTickCount;
					}

					// Key steering moves the ball MoveSpeed pixels per tick in the held direction;
					// MoveSpeed grows by one each tick, so holding Right moves 1, 2, 3 … pixels
					// until MaxMoveSpeed.
					if (KeyHoldDown == true)
					{
						// nball is a copy of the struct; the bounded result is written back below.
						ABall.Ball nball = this.myBall.myBall;

						if (this.keyCode == Keys.Up) nball.Position.Y -= myBall.MoveSpeed;
						else if (this.keyCode == Keys.Down) nball.Position.Y += myBall.MoveSpeed;
						else if (this.keyCode == Keys.Left) nball.Position.X -= myBall.MoveSpeed;
						else if (this.keyCode == Keys.Right) nball.Position.X += myBall.MoveSpeed;

						this.myBall.myBall = this.ApplyScreenBounds(nball);

						if (this.myBall.MoveSpeed < this.myBall.MaxMoveSpeed) this.myBall.MoveSpeed++;
					}

					Rectangle newball = new Rectangle(
						(int)(this.myBall.myBall.Position.X - (this.myBall.myBall.Radius)),
						(int)(this.myBall.myBall.Position.Y - (this.myBall.myBall.Radius)),
						2 * this.myBall.myBall.Radius, 2 * this.myBall.myBall.Radius);

					Invalidate(this.SetRect(oldball));
					Invalidate(this.SetRect(newball));
				}
			}
		}

		/// <summary>
		/// Rotates touch coordinates into layout orientation, restarts the backlight-off countdown,
		/// grabs the ball if it was touched on the maze page, then presses the first visible,
		/// enabled control in Sticky order that the touch square meets.
		/// </summary>
		private void frmMain_MouseDown(object sender, MouseEventArgs e)
		{
			// While the wrong-answer screen is shown, input is ignored
			if (tmrWrongMaths.Enabled == true) return;

			// For 270 a touch at (x, y) becomes (screen height − y, x); for 90 it becomes (y,
			// screen width − x).
			if (Winkel == 270)
				e = new MouseEventArgs(e.Button, 1, Screen.PrimaryScreen.Bounds.Height - e.Y, e.X, 0);
			else if (Winkel == 90)
				e = new MouseEventArgs(e.Button, 1, e.Y, Screen.PrimaryScreen.Bounds.Width - e.X, 0);

			if (Variables.BacklightOffSec > 0)
			{
				this.BacklightOff = Variables.BacklightOffSec;
				this.TimerBacklightOffSec = true;
			}

			this.BacklightOff = Variables.BacklightOffSec;

			ASubPage thisP = frmM.CurrentSubpage;

			if (thisP.Name == "sMaze")
			{
				// The grab area is a square of side Radius centred on the ball, half its diameter,
				// tested against a 20-pixel square around the touch.
				Rectangle ballRect = new Rectangle(
					(int)(this.myBall.myBall.Position.X - (this.myBall.myBall.Radius / 2)),
					(int)(this.myBall.myBall.Position.Y - (this.myBall.myBall.Radius / 2)),
					this.myBall.myBall.Radius, this.myBall.myBall.Radius);

				Rectangle touchRect = new Rectangle(e.X - 10, e.Y - 10, 20, 20);

				if (ballRect.IntersectsWith(touchRect)) BallPress = true;
			}

			// The touch square is AScale.Scale(12) wide with its corner AScale.Scale(3) up and
			// left of the touch, so it reaches further right and down than up and left.
			Rectangle checkRect = new Rectangle(e.X - AScale.Scale(3), e.Y - AScale.Scale(3), AScale.Scale(12), AScale.Scale(12));

			foreach (AControl c in thisP.Sticky)
			{
				if (c.Visible == true && c.Disabled == false)
				{
					if (checkRect.IntersectsWith(c.Rectangle))
					{
						c.OnMouseDown(e, false);

						this.Invalidate(SetRect(c.Rectangle));

						MouseDownCtrl = c;

						break;
					}
				}
			}
		}

		/// <summary>
		/// Fires the release only on the control that took the MouseDown and only if the touch is
		/// still over it, so sliding off a button cancels it; Pressed is cleared on each control
		/// visited before the loop breaks.
		/// </summary>
		private void frmMain_MouseUp(object sender, MouseEventArgs e)
		{
			// While the wrong-answer screen is shown, input is ignored
			if (tmrWrongMaths.Enabled == true) return;

			if (Winkel == 270)
				e = new MouseEventArgs(e.Button, 1, Screen.PrimaryScreen.Bounds.Height - e.Y, e.X, 0);
			else if (Winkel == 90)
				e = new MouseEventArgs(e.Button, 1, e.Y, Screen.PrimaryScreen.Bounds.Width - e.X, 0);

			if (BallPress) BallPress = false;

			ASubPage thisP = frmM.CurrentSubpage;

			Rectangle checkRect = new Rectangle(e.X - AScale.Scale(3), e.Y - AScale.Scale(3), AScale.Scale(12), AScale.Scale(12));

			foreach (AControl c in thisP.Sticky)
			{
				if (c.Visible == true && c.Disabled == false)
				{
					if (checkRect.IntersectsWith(c.Rectangle) && MouseDownCtrl == c)
					{
						c.OnMouseUp(e, false);

						this.Invalidate(SetRect(c.Rectangle));
						break;
					}
				}

				if (MouseDownCtrl == c)
				{
					c.Pressed = false;
					this.Invalidate(SetRect(c.Rectangle));
				}
				else c.Pressed = false;
			}
		}

		/// <summary>
		/// Classifies one reading: X and Y within 2.5 of their calibration values and Z above 8
		/// count as FaceDown; anything else, or no sensor, counts as FaceUp. Z is compared without
		/// calibration.
		/// </summary>
		private ScreenOrientation IsFaceDown()
		{
			if (this.mySensor != null)
			{
				GVector vec = this.mySensor.GetGVector();

				double x = vec.X - Variables.CalX;
				double y = vec.Y - Variables.CalY;
				double z = vec.Z;

				if (x >= -2.5 && x <= 2.5 && y >= -2.5 && y <= 2.5 && z > 8)
					return ScreenOrientation.FaceDown;
				else
					return ScreenOrientation.FaceUp;
			}
			else
				return ScreenOrientation.FaceUp;
		}

		/// <summary>
		/// Static so the static VibratePattern can read them; they are shared by every instance of
		/// the form. Clearing TimerVibrate or TimerTalk ends the matching loop at its next check.
		/// </summary>
		private static bool TimerVibrate = false;
		private static DateTime vibStartTime = Functions.Now();
		private static TimeSpan vibTimeSpan = new TimeSpan(0, 0, 0);

		private static bool TimerTalk = false;
		private static DateTime talkStartTime = Functions.Now();
		private static TimeSpan talkTimeSpan = new TimeSpan(0, 0, 0);
		private static string TalkFormat = "itis |hours12| oclock |ampm| and |minutes| minutes";
		private static int TalkInterval = 2;

		/// <summary>
		/// Speaks the time from TalkFormat after the start delay and then every TalkInterval
		/// minutes. At 13:01 the default format reads itis 1 oclock pm and 1 minute; at 7:00 the
		/// minute part is dropped, leaving itis 7 oclock am.
		/// </summary>
		private void TalkingPattern()
		{
			while (TimerTalk == true)
			{
				if ((Functions.Now() - talkStartTime) >= talkTimeSpan)
				{
					DateTime ct = Functions.Now();
					string useFormat = TalkFormat.ToLower();

					// Removals run from the longest phrase to the bare placeholder, so a format
					// with only |minutes| still loses it on the hour.
					if (ct.Minute == 0)
					{
						useFormat = useFormat.Replace("and |minutes| minutes", "");
						useFormat = useFormat.Replace("and |minutes|", "");
						useFormat = useFormat.Replace(" minutes", "");
						useFormat = useFormat.Replace("|minutes|", "");
					}
					if (ct.Minute == 1)
					{
						useFormat = useFormat.Replace(" minutes", " minute");
					}

					// 12-hour clock: hour 0 becomes 12, and 13 becomes 1.
					int h12 = ct.Hour;
					if (h12 > 11) h12 -= 12;
					if (h12 == 0) h12 = 12;

					//hour, minute, second
					useFormat = useFormat.Replace("|hours12|", h12.ToString());
					useFormat = useFormat.Replace("|hours24|", ct.Hour.ToString());
					useFormat = useFormat.Replace("|minutes|", ct.Minute.ToString());
					useFormat = useFormat.Replace("|seconds|", ct.Second.ToString());

					if (ct.Hour >= 12) useFormat = useFormat.Replace("|ampm|", "pm");
					else useFormat = useFormat.Replace("|ampm|", "am");

					Talker.Read(useFormat);

					// Sleeps a whole interval after speaking; the thread ends when TimerTalk is
					// false at the loop test or when it is aborted.
					System.Threading.Thread.Sleep(TalkInterval * 60 * 1000);
				}
				else
					System.Threading.Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Gives three 200 ms pulses with 200 ms gaps, then 2 seconds of rest, until TimerVibrate
		/// is cleared; the flag is checked after each step, so a stop takes effect within about 200
		/// ms. Before the delay has passed it polls once a second.
		/// </summary>
		private static void VibratePattern()
		{
			while (TimerVibrate == true)
			{
				if ((Functions.Now() - vibStartTime) >= vibTimeSpan)
				{
					Functions.VibrateStart();
					System.Threading.Thread.Sleep(200);
					if (TimerVibrate == false) return;

					Functions.VibrateStop();
					System.Threading.Thread.Sleep(200);
					if (TimerVibrate == false) return;

					Functions.VibrateStart();
					System.Threading.Thread.Sleep(200);
					if (TimerVibrate == false) return;

					Functions.VibrateStop();
					System.Threading.Thread.Sleep(200);
					if (TimerVibrate == false) return;
					
					Functions.VibrateStart();
					System.Threading.Thread.Sleep(200);
					if (TimerVibrate == false) return;

					Functions.VibrateStop();
					System.Threading.Thread.Sleep(2000);
				}
				else
					System.Threading.Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Used when a snooze starts: optionally switches the screen off and gives up the backlight
		/// power requirement, letting the device power down.
		/// </summary>
		private void DisablePhone()
		{
			//Turn off LCD
			if (Variables.SnoozeBacklight == true) DisplayCtrl.PowerOff();

			//ReleaseBKL1
			if (Variables.BKLPower != System.IntPtr.Zero)
			{
				Functions.ReleasePowerRequirement(Variables.BKLPower);
				Variables.BKLPower = System.IntPtr.Zero;
			}
		}

		/// <summary>
		/// Wakes the device for ringing: backlight and audio power requirements, screen on, form in
		/// front, taskbar hidden. The first audio request waits one second; tmrPowerState then
		/// resets the idle timer every 9 seconds.
		/// </summary>
		private void EnablePhone()
		{
			Functions.ForcePower();

			//Request BLK1
			if (Variables.BKLPower == System.IntPtr.Zero) Variables.BKLPower = Functions.SetPowerRequirement("BKL1:", Functions.CEDevicePowerState.D1, 1, System.IntPtr.Zero, 0);

			//Turn on LCD
			DisplayCtrl.PowerOn();
			Functions.SetForegroundWindow(this.Handle);

			Functions.HideTaskbar(this.TaskHeight);

			//Request Sound
			if (this.WavStateHandle == System.IntPtr.Zero)
			{
				this.WavStateHandle = Functions.SetPowerRequirement("WAV1:", Functions.CEDevicePowerState.D0, 1, System.IntPtr.Zero, 0);
				System.Threading.Thread.Sleep(1000);
			}

			tmrPowerState.Enabled = true;
		}

		/// <summary>
		/// Runs at the timer's default interval while face-down or shake muting is on. A flip
		/// counts when the last three samples agree on one side and a fresh sample shows the other;
		/// a shake counts when the average of the last ten g-magnitudes exceeds 12. Both are
		/// ignored during quizzes, snooze and the sensor lockout.
		/// </summary>
		private void tmrFaceDown_Tick(object sender, EventArgs e)
		{
			// Portrait stands for no stable orientation and matches neither branch below.
			ScreenOrientation newOrient = ScreenOrientation.Portrait;
			if (this.ScrOrient[0] == ScreenOrientation.FaceDown && this.ScrOrient[1] == ScreenOrientation.FaceDown && this.ScrOrient[2] == ScreenOrientation.FaceDown)
				newOrient = ScreenOrientation.FaceDown;
			else if (this.ScrOrient[0] == ScreenOrientation.FaceUp && this.ScrOrient[1] == ScreenOrientation.FaceUp && this.ScrOrient[2] == ScreenOrientation.FaceUp)
				newOrient = ScreenOrientation.FaceUp;

			// only do this while alarm is running

			if (Variables.FaceDownMuting == true && this.mySensor != null && this.IsLabyrinth == false)
			{
				if (TimerSnooze == false || SnoozeTime <= 0)
				{
					if (this.tmrSensorDisabled.Enabled == false)
					{
						if (newOrient == ScreenOrientation.FaceUp && IsFaceDown() == ScreenOrientation.FaceDown)
						{
							if (Variables.FaceDownMode == 0)
							{
								// ConfirmSnooze is switched off around the simulated press so a
								// flip snoozes without a quiz; the snooze restarts the sensor
								// lockout, which prevents a second trigger straight away.
								bool ConfSave = this.nAlarm.ConfirmSnooze;
								this.nAlarm.ConfirmSnooze = false;

								Debug.W("frmAlarm", "FaceDown > Snooze");

								object fdsender = new object();
								MouseEventArgs fde = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);

								this.btnSnooze_MouseDown(fdsender, fde, false);
								this.btnSnooze_MouseUp(fdsender, fde, false);

								this.nAlarm.ConfirmSnooze = ConfSave;
							}
							else if (Variables.FaceDownMode == 1)
							{
								Debug.W("frmAlarm", "FaceDown > Close");
								Close();
								return;
							}
						}
						else if (newOrient == ScreenOrientation.FaceDown && IsFaceDown() == ScreenOrientation.FaceUp)
						{
							if (Variables.FaceDownMode == 0)
							{
								bool ConfSave = this.nAlarm.ConfirmSnooze;
								this.nAlarm.ConfirmSnooze = false;

								Debug.W("frmAlarm", "FaceDown > Snooze");

								object fdsender = new object();
								MouseEventArgs fde = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);

								this.btnSnooze_MouseDown(fdsender, fde, false);
								this.btnSnooze_MouseUp(fdsender, fde, false);

								this.nAlarm.ConfirmSnooze = ConfSave;
							}
							else if (Variables.FaceDownMode == 1)
							{
								Debug.W("frmAlarm", "FaceDown > Close");
								Close();
								return;
							}
						}
					}
				}
			}

			// New samples are stored after the checks, so a flip is compared against the history
			// from before it.
			if (Variables.FaceDownMuting == true && this.mySensor != null)
				ScrOrient[ScrOrientSample++] = this.IsFaceDown();
			ScrOrientSample %= ScrOrient.Length;

			// Magnitudes are recorded whenever a sensor exists, so the average is filled once
			// shake muting may act.
			if (mySensor != null) ShakeG[ShakeGmyCurrentSample++] = mySensor.GetGVector().Length;
			ShakeGmyCurrentSample %= ShakeG.Length;

			if (Variables.ShakeMuting == true && this.mySensor != null && this.IsLabyrinth == false)
			{
				if (TimerSnooze == false || SnoozeTime <= 0)
				{
					if (this.tmrSensorDisabled.Enabled == false)
					{
						double avg = 0;
						for (int i = 0; i < ShakeG.Length; i++)
						{
							avg += ShakeG[i];
						}
						avg /= ShakeG.Length;

						// The snooze path returns at once; the close path calls Close and falls
						// out of the method.
						if (avg > 12 && this.tmrSensorDisabled.Enabled == false)
						{
							if (Variables.ShakeMode == 0)
							{
								Debug.W("frmAlarm", "Shake > Snooze");

								bool ConfSave = this.nAlarm.ConfirmSnooze;
								this.nAlarm.ConfirmSnooze = false;

								object fdsender = new object();
								MouseEventArgs fde = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);

								this.btnSnooze_MouseDown(fdsender, fde, false);
								this.btnSnooze_MouseUp(fdsender, fde, false);

								this.nAlarm.ConfirmSnooze = ConfSave;

								return;
							}
							else if (Variables.ShakeMode == 1)
							{
								Debug.W("frmAlarm", "Shake > Close");
								Close();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// One-shot end of the 5-second sensor lockout: the orientation history restarts from
		/// Portrait with one fresh sample, so three agreeing samples are needed before a flip can
		/// count.
		/// </summary>
		private void tmrSensorDisabled_Tick(object sender, EventArgs e)
		{
			this.tmrSensorDisabled.Enabled = false;
			ScrOrient[0] = ScreenOrientation.Portrait;
			ScrOrient[1] = ScreenOrientation.Portrait;
			ScrOrient[2] = ScreenOrientation.Portrait;

			this.ScrOrientSample = 0;
			ScrOrient[ScrOrientSample++] = this.IsFaceDown();
			ScrOrientSample %= ScrOrient.Length;
		}

		/// <summary>
		/// Every 9 seconds while enabled, resets the system idle timer so the device does not
		/// suspend while ringing.
		/// </summary>
		private void tmrPowerState_Tick(object sender, EventArgs e)
		{
			Functions.SystemIdleTimerReset();
		}

		/// <summary>
		/// Starts a quiz for a wake-up round: MazesShown grows by one and difficulty by 0.5 each
		/// time; with mazes and maths both enabled one is picked at random, with neither nothing is
		/// shown.
		/// </summary>
		private void NextQuiz()
		{
			Debug.W("frmAlarm", "Next quiz");

			GC.Collect();

			 this.MazesShown++;
			 this.MathDifficulty += 0.5;

			if (System.Convert.ToBoolean(nAlarm.Labyrinth) == true && nAlarm.Maths == true)
			{
				Random r = new Random();
				int rn = r.Next(1, 3);
				switch (rn)
				{
					case 1: //Math
						NextMath();
						this.ShowMaths();
						break;
					case 2: //Maze
						this.NextMaze();
						this.ShowMaze();
						break;
				}
			}
			else if (System.Convert.ToBoolean(nAlarm.Labyrinth) == true && nAlarm.Maths == false)
			{
				this.NextMaze();
				this.ShowMaze();
			}
			else if (System.Convert.ToBoolean(nAlarm.Labyrinth) == false && nAlarm.Maths == true)
			{
				NextMath();
				this.ShowMaths();
			}
		}

		/// <summary>
		/// Shows the red overlay and starts the 2-second tmrWrongMaths; touch input is ignored
		/// until it ends.
		/// </summary>
		private void InvisibleMaths()
		{
			this.btnWrongMaths.Visible = true;
			this.Invalidate();

			tmrWrongMaths.Enabled = true;
		}

		/// <summary>
		/// Maths.AskQuestion fills the task text, four candidate results and the index of the right
		/// one, which the answer buttons compare against.
		/// </summary>
		private void NextMath()
		{
			Debug.W("frmAlarm", "Next calculation");

			string question; int[] results; int right;

			Maths math = new Maths();
			math.AskQuestion(MathDifficulty, out question, out results, out right);

			lblCalc1.Text = results[0].ToString();
			lblCalc2.Text = results[1].ToString();
			lblCalc3.Text = results[2].ToString();
			lblCalc4.Text = results[3].ToString();

			lblCalcTask.Text = question;
			this.RightMath = right;
		}

		/// <summary>
		/// Loads a random maze, different from the last one when there are several: the collision
		/// map from the _s image, the visible texture over the wallpaper, and the ball start from
		/// its text line. With no mazes loaded it prepares a maths task and returns.
		/// </summary>
		private void NextMaze()
		{
			Debug.W("frmAlarm", "Next maze");

			if (this.BallPositions.Count < 1)
			{
				this.NextMath();
				return;
			}

			Random r = new Random();
			// With CurrentMaze at -1 the loop below runs at least once; with a single maze it
			// accepts index 0 again.
			int no = CurrentMaze;

			// Picks a maze index different from the previous one, unless it is the only one.
			while (no < 0 || (no == CurrentMaze && MazeImages.Count > 1))
			{
				no = r.Next(0, MazeImages.Count);
			}
			CurrentMaze = no;

			Rectangle rect = new Rectangle(0, 0, AScale.FullWidth() * AScale.Ratio, AScale.FullHeight(true) * AScale.Ratio);

			//Create GImage Mazebitmap
			try
			{
				// The previous collision map is disposed before the next load; the map is
				// stretched to back-buffer size so its wall pixels line up with screen pixels.
				if (this.LabyrinthImg != null) ((Bitmap)this.LabyrinthImg).Dispose();
				this.LabyrinthImg = ASkin.PNGFromFile((string)MazeImages[CurrentMaze], AScale.FullWidth() * AScale.Ratio, AScale.FullHeight(true) * AScale.Ratio);
			}
			catch
			{
				this.LabyrinthImg = null;
			}


			// A texture failure nulls LabyrinthTxt, which makes DoOnPaint end the quiz at the next
			// paint.
			try
			{
				using (Graphics gr = Graphics.FromImage((Bitmap)this.LabyrinthTxt))
				{
					gr.Clear(Color.Black);

					if (iWallpaper != null)
						gr.DrawImage(iWallpaper, 0, 0);

					IntPtr hdc = gr.GetHdc();

					IImage b = ASkin.IPNGFromFile((string)TextureImages[CurrentMaze]);
					b.Draw(hdc, ref rect, null);

					gr.ReleaseHdc(hdc);
				}
			}
			catch
			{
				this.LabyrinthTxt = null;
			}

			// The start line is x,y in 240x320 layout units, the top-left of a 24-unit cell, and
			// the ball is centred in that cell. With ratio 2, radius 28 and x 48 the cell spans 96
			// to 144 and X becomes 96 + 28 + (48 − 56) / 2 = 120.
			string strMP = (string)this.BallPositions[CurrentMaze];

			string[] parts = strMP.Split(',');
			int sx = Convert.ToInt32(parts[0]);
			int sy = Convert.ToInt32(parts[1]);

			//Berechnen
			double xRatio = (double)(AScale.FullWidth() * AScale.Ratio) / 240d;
			double yRatio = (double)(AScale.FullHeight(true) * AScale.Ratio) / 320d;

			myBall.myBall.Position.X = (int)(xRatio * sx) + myBall.myBall.Radius + (((int)(xRatio * 24)) - 2 * myBall.myBall.Radius) / 2;
			myBall.myBall.Position.Y = (int)(yRatio * sy) + myBall.myBall.Radius + (((int)(yRatio * 24)) - 2 * myBall.myBall.Radius) / 2;
		}

		/// <summary>
		/// Index 2 is sMaze in the order sub-pages were added in the constructor.
		/// </summary>
		private void ShowMaze()
		{
			IsLabyrinth = true;
			this.frmM.CurrentPage.CurSPage = 2;
			this.Invalidate();
		}

		/// <summary>
		/// Index 1 is sCalc in the order sub-pages were added in the constructor.
		/// </summary>
		private void ShowMaths()
		{
			IsLabyrinth = true;
			this.frmM.CurrentPage.CurSPage = 1;
			this.Invalidate();
		}

		/// <summary>
		/// One integration step: position moves by the old velocity, then velocity gains the scaled
		/// g-vector. With velocity 100 px/s and 40 ms the ball moves 4 px; a scaled X component of
		/// 30 adds 30 × 40 / 300 = 4 px/s.
		/// </summary>
		private ABall.Ball ApplyDevicePhysics(GVector gVector, ABall.Ball ball, int millisecondsElapsed)
		{
			gVector = gVector.Scale(1d / Variables.myArbitraryFeelGoodConstant);

			ball.Position.X += ball.Velocity.X * millisecondsElapsed / 1000d;
			ball.Position.Y += ball.Velocity.Y * millisecondsElapsed / 1000d;

			ball.Velocity.X += gVector.X * millisecondsElapsed / 300d;
			ball.Velocity.Y += gVector.Y * millisecondsElapsed / 300d;

			return ball;
		}

		/// <summary>
		/// True when both colours lie within 20 of Compare on every channel. Against black,
		/// channels 0 to 20 pass; against pure green, red and blue must be 0 to 20 and green 235 to
		/// 255.
		/// </summary>
		private bool CompareColors(Color col1, Color col2, Color Compare)
		{
			int col1r = Convert.ToInt32(col1.R);
			int col2r = Convert.ToInt32(col2.R);
			int comr1 = Convert.ToInt32(Compare.R) - 20;
			int comr2 = Convert.ToInt32(Compare.R) + 20;
			int col1g = Convert.ToInt32(col1.G);
			int col2g = Convert.ToInt32(col2.G);
			int comg1 = Convert.ToInt32(Compare.G) - 20;
			int comg2 = Convert.ToInt32(Compare.G) + 20;
			int col1b = Convert.ToInt32(col1.B);
			int col2b = Convert.ToInt32(col2.B);
			int comb1 = Convert.ToInt32(Compare.B) - 20;
			int comb2 = Convert.ToInt32(Compare.B) + 20;

			if ((col1r >= comr1 && col1r <= comr2) &&
				(col2r >= comr1 && col2r <= comr2) &&
				(col1g >= comg1 && col1g <= comg2) &&
				(col2g >= comg1 && col2g <= comg2) &&
				(col1b >= comb1 && col1b <= comb2) &&
				(col2b >= comb1 && col2b <= comb2)) return true;

			return false;
		}

		/// <summary>
		/// Moves the live ball towards NewBall's position one pixel at a time, horizontally first,
		/// then vertically, updating myBall.myBall in place and returning it. Before each step two
		/// probe pixels just past the leading edge are read from the collision map: dark pixels
		/// stop that axis and zero its velocity, green at both probes solves the maze.
		/// </summary>
		private ABall.Ball ApplyScreenBounds(ABall.Ball NewBall)
		{
			try
			{
				Color BlackColor = Color.Black;
				Color TargetColor = Color.FromArgb(0, 255, 0);

				int oldX = (int)this.myBall.myBall.Position.X;
				int oldY = (int)this.myBall.myBall.Position.Y;

				// NewBall's velocity is taken over unchanged; only walls zero it.
				this.myBall.myBall.Velocity = NewBall.Velocity;
				ABall.Vector2D newBallPosition = NewBall.Position;

				// The target is clamped to the buffer; probes near the edge can still fall outside
				// the bitmap, which throws into the catch below.
				if (newBallPosition.X > AScale.FullWidth() * AScale.Ratio)
					newBallPosition.X = AScale.FullWidth() * AScale.Ratio;
				if (newBallPosition.X < 0)
					newBallPosition.X = 0;

				if (newBallPosition.Y > AScale.FullHeight(true) * AScale.Ratio)
					newBallPosition.Y = AScale.FullHeight(true) * AScale.Ratio;
				if (newBallPosition.Y < 0)
					newBallPosition.Y = 0;

				//Horizontal
				if (newBallPosition.X > this.myBall.myBall.Position.X)
				{
					//Rechts Gehen
					for (int si = oldX; si <= newBallPosition.X; si++)
					{
						// Probes sit one pixel right of the ball's square, one pixel inside its
						// top and bottom. Once blocked, the position stops changing, so the same
						// pixels are read for the rest of the loop.
						Color rectTColor = ((Bitmap)this.LabyrinthImg).GetPixel((int)(this.myBall.myBall.Position.X + this.myBall.myBall.Radius + 1),
																				(int)(this.myBall.myBall.Position.Y - this.myBall.myBall.Radius + 1));
						Color rectBColor = ((Bitmap)this.LabyrinthImg).GetPixel((int)(this.myBall.myBall.Position.X + this.myBall.myBall.Radius + 1),
																				(int)(this.myBall.myBall.Position.Y + this.myBall.myBall.Radius - 1));

						if (this.CompareColors(rectTColor, rectTColor, BlackColor) == false &&
							this.CompareColors(rectBColor, rectBColor, BlackColor) == false)
						{
							this.myBall.myBall.Position.X = si;
						}
						else
						{
							this.myBall.myBall.Velocity.X = 0;
						}

						// Reaching the target ends the maze at once; the position reached so far
						// is returned.
						if (this.CompareColors(rectTColor, rectBColor, TargetColor) == true)
						{
							EndLabyrinth();
							return this.myBall.myBall;
						}
					}
				}

				if (newBallPosition.X < this.myBall.myBall.Position.X)
				{
					//Links Gehen
					for (int si = oldX; si >= newBallPosition.X; si--)
					{
						Color rectTColor = ((Bitmap)this.LabyrinthImg).GetPixel((int)(this.myBall.myBall.Position.X - 1 - this.myBall.myBall.Radius),
																				(int)(this.myBall.myBall.Position.Y - this.myBall.myBall.Radius + 1));
						Color rectBColor = ((Bitmap)this.LabyrinthImg).GetPixel((int)(this.myBall.myBall.Position.X - 1 - this.myBall.myBall.Radius),
																				(int)(this.myBall.myBall.Position.Y + this.myBall.myBall.Radius - 1));

						if (this.CompareColors(rectTColor, rectTColor, BlackColor) == false &&
							this.CompareColors(rectBColor, rectBColor, BlackColor) == false)
						{
							this.myBall.myBall.Position.X = si;
						}
						else
						{
							this.myBall.myBall.Velocity.X = 0;
						}

						if (this.CompareColors(rectTColor, rectBColor, TargetColor) == true)
						{
							EndLabyrinth();
							return this.myBall.myBall;
						}
					}
				}

				if (newBallPosition.Y > this.myBall.myBall.Position.Y)
				{
					for (int si = oldY; si <= newBallPosition.Y; si++)
					{
						Color rectLColor = ((Bitmap)this.LabyrinthImg).GetPixel((int)(this.myBall.myBall.Position.X - this.myBall.myBall.Radius + 1),
																				(int)(this.myBall.myBall.Position.Y + this.myBall.myBall.Radius + 1));
						Color rectRColor = ((Bitmap)this.LabyrinthImg).GetPixel((int)(this.myBall.myBall.Position.X + this.myBall.myBall.Radius - 1),
																				(int)(this.myBall.myBall.Position.Y + this.myBall.myBall.Radius + 1));

						if (this.CompareColors(rectLColor, rectLColor, BlackColor) == false &&
							this.CompareColors(rectRColor, rectRColor, BlackColor) == false)
						{
							this.myBall.myBall.Position.Y = si;
						}
						else
						{
							this.myBall.myBall.Velocity.Y = 0;
						}

						if (this.CompareColors(rectLColor, rectRColor, TargetColor) == true)
						{
							EndLabyrinth();
							return this.myBall.myBall;
						}
					}
				}

				if (newBallPosition.Y < this.myBall.myBall.Position.Y)
				{
					for (int si = oldY; si >= newBallPosition.Y; si--)
					{
						Color rectLColor = ((Bitmap)this.LabyrinthImg).GetPixel((int)(this.myBall.myBall.Position.X - this.myBall.myBall.Radius + 1),
																				(int)(this.myBall.myBall.Position.Y - this.myBall.myBall.Radius - 1));
						Color rectRColor = ((Bitmap)this.LabyrinthImg).GetPixel((int)(this.myBall.myBall.Position.X + this.myBall.myBall.Radius - 1),
																				(int)(this.myBall.myBall.Position.Y - this.myBall.myBall.Radius - 1));

						if (this.CompareColors(rectLColor, rectLColor, BlackColor) == false &&
							this.CompareColors(rectRColor, rectRColor, BlackColor) == false)
						{
							this.myBall.myBall.Position.Y = si;
						}
						else
						{
							this.myBall.myBall.Velocity.Y = 0;
						}

						if (this.CompareColors(rectLColor, rectRColor, TargetColor) == true)
						{
							EndLabyrinth();
							return this.myBall.myBall;
						}
					}
				}
			}
			catch
			{
				// Any failure, such as a probe outside the bitmap or a missing map, halts the ball
				// where it is.
				this.myBall.myBall.Velocity.Y = 0;
				this.myBall.myBall.Velocity.X = 0;
			}

			return this.myBall.myBall;
		}

		/// <summary>
		/// Called when a quiz is solved or forced over: restarts the backlight countdown and light
		/// baseline, then counts towards a confirmed close or snooze, or continues the wake-up
		/// round.
		/// </summary>
		private void EndLabyrinth()
		{
			//BacklightOffSec is now optional!
			if (Variables.BacklightOffSec > 0)
			{
				this.BacklightOff = Variables.BacklightOffSec;
				this.TimerBacklightOffSec = true;
			}

			if (Variables.LightOnMuting == true && this.LightSensor != null)
			{
				Bright = LightSensor.GetLumens();
				BrightOld = Bright;
			}

			// Close confirmation: after ConfirmNeeded solved quizzes the form closes; otherwise
			// another quiz of the configured mode follows.
			if (this.CloseAfterQuiz == true)
			{
				this.SnoozeAfterQuizCount++;

				if (this.SnoozeAfterQuizCount >= this.nAlarm.ConfirmNeeded)
				{
					this.Close();
				}
				else
				{
					if (this.nAlarm.ConfirmCloseMode == 0)
					{
						this.btnBack.Visible = true;
						this.btnCalcClockBg.Visible = false;
						this.lblCalcClock.Visible = false;

						Random r = new Random();
						int rn = r.Next(1, 3);
						if (rn == 1) //math
						{
							this.NextMath();
							this.ShowMaths();
						}
						else if (rn == 2) //maze
						{
							this.NextMaze();
							this.ShowMaze();
						}
					}
					else if (this.nAlarm.ConfirmCloseMode == 1)
					{
						this.btnBack.Visible = true;
						this.btnCalcClockBg.Visible = false;
						this.lblCalcClock.Visible = false;

						this.NextMaze();
						this.ShowMaze();
					}
					else if (this.nAlarm.ConfirmCloseMode == 2)
					{
						this.btnBack.Visible = true;
						this.btnCalcClockBg.Visible = false;
						this.lblCalcClock.Visible = false;

						this.NextMath();
						this.ShowMaths();
					}
				}
			}
			else if (this.SnoozeAfterQuiz == true)
			{
				this.SnoozeAfterQuizCount++;

				if (this.SnoozeAfterQuizCount >= nAlarm.ConfirmNeeded)
				{
					this.SnoozeAfterQuiz = false;

					// ConfirmSnooze is off for the simulated press so it snoozes directly; it goes
					// back to true, which it must have been, since SnoozeAfterQuiz is only set
					// inside the ConfirmSnooze branch.
					object ssender = new object();
					MouseEventArgs ce = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);

					this.nAlarm.ConfirmSnooze = false;
					this.btnSnooze_MouseDown(ssender, ce, false);
					this.btnSnooze_MouseUp(ssender, ce, false);
					this.nAlarm.ConfirmSnooze = true;

					this.frmM.CurrentPage.CurSPage = 0;
					this.Invalidate();
				}
				else
				{
					if (this.nAlarm.ConfirmSnoozeMode == 0)
					{
						this.btnBack.Visible = true;
						this.btnCalcClockBg.Visible = false;
						this.lblCalcClock.Visible = false;

						Random r = new Random();
						int rn = r.Next(1, 3);
						if (rn == 1) //math
						{
							this.NextMath();
							this.ShowMaths();
						}
						else if (rn == 2) //maze
						{
							this.NextMaze();
							this.ShowMaze();
						}
					}
					else if (this.nAlarm.ConfirmSnoozeMode == 1)
					{
						this.btnBack.Visible = true;
						this.btnCalcClockBg.Visible = false;
						this.lblCalcClock.Visible = false;

						this.NextMaze();
						this.ShowMaze();
					}
					else if (this.nAlarm.ConfirmSnoozeMode == 2)
					{
						this.btnBack.Visible = true;
						this.btnCalcClockBg.Visible = false;
						this.lblCalcClock.Visible = false;

						this.NextMath();
						this.ShowMaths();
					}
				}
			}
			else
			{
				// Wake-up round: with MazesNumber 3 the round ends when MazesShown reaches 3, 6, 9
				// …, so three quizzes per ring; callers set MazesNumber to 1 so that any count
				// ends the round.
				if (this.MazesShown % nAlarm.MazesNumber != 0)
				{
					this.NextQuiz();
				}
				else
				{
					this.frmM.CurrentPage.CurSPage = 0;
					this.IsLabyrinth = false;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// After the 2-second overlay, a new task 0.5 harder replaces the one answered wrongly.
		/// </summary>
		private void tmrWrongMaths_Tick(object sender, EventArgs e)
		{
			tmrWrongMaths.Enabled = false;
			this.btnWrongMaths.Visible = false;

			this.MathDifficulty += 0.5;

			this.NextMath();
			this.ShowMaths();
		}

		/// <summary>
		/// Drags the grabbed ball: the finger becomes the target and ApplyScreenBounds walks there,
		/// so the ball stops at walls instead of jumping across them.
		/// </summary>
		private void frmMain_MouseMove(object sender, MouseEventArgs e)
		{
			// While the wrong-answer screen is shown, input is ignored
			if (tmrWrongMaths.Enabled == true) return;

			if (Winkel == 270)
				e = new MouseEventArgs(e.Button, 1, Screen.PrimaryScreen.Bounds.Height - e.Y, e.X, 0);
			else if (Winkel == 90)
				e = new MouseEventArgs(e.Button, 1, e.Y, Screen.PrimaryScreen.Bounds.Width - e.X, 0);

			if (BallPress == true && frmM.CurrentSubpage.Name == "sMaze")
			{
				Rectangle oldball = new Rectangle(
					(int)(this.myBall.myBall.Position.X - (this.myBall.myBall.Radius)),
					(int)(this.myBall.myBall.Position.Y - (this.myBall.myBall.Radius)),
					2 * this.myBall.myBall.Radius, 2 * this.myBall.myBall.Radius);

				ABall.Ball newball = myBall.myBall;
				newball.Position.X = e.X;
				newball.Position.Y = e.Y;

				myBall.myBall = ApplyScreenBounds(newball);

				Rectangle newballRect = new Rectangle(
					(int)(this.myBall.myBall.Position.X - (this.myBall.myBall.Radius)),
					(int)(this.myBall.myBall.Position.Y - (this.myBall.myBall.Radius)),
					2 * this.myBall.myBall.Radius, 2 * this.myBall.myBall.Radius);

				this.Invalidate(SetRect(oldball));
				this.Invalidate(SetRect(newballRect));
			}
		}

		/// <summary>
		/// Activation restarts the backlight-off countdown when one is configured.
		/// </summary>
		private void frmMain_Activated(object sender, EventArgs e)
		{
			if (Variables.BacklightOffSec > 0)
			{
				this.BacklightOff = Variables.BacklightOffSec;
				this.TimerBacklightOffSec = true;
			}
		}

		/// <summary>
		/// Gaining focus restarts the backlight-off countdown and hides the taskbar again.
		/// </summary>
		private void frmMain_GotFocus(object sender, EventArgs e)
		{
			IsFocused = true;

			if (Variables.BacklightOffSec > 0)
			{
				this.BacklightOff = Variables.BacklightOffSec;
				this.TimerBacklightOffSec = true;
			}


			if (this.IgnoreFocus == false) Functions.HideTaskbar(this.TaskHeight);
		}

		private void frmMain_KeyDown(object sender, KeyEventArgs e)
		{
			keyDown(e.KeyCode);
		}

		/// <summary>
		/// Ignores repeats while a key is held. Return, MButton, RButton and F23 snooze unless a
		/// quiz is up; any other key becomes the steering direction read by tmrInvalidate_Tick.
		/// </summary>
		private void keyDown(Keys inKeyCode)
		{
			if (this.KeyHoldDown == false)
			{
				if (
					inKeyCode == Keys.Return ||
					inKeyCode == Keys.MButton ||
					inKeyCode == Keys.RButton ||
					inKeyCode == Keys.F23
				)
				{
					this.KeyHoldDown = true;

					if (this.IsLabyrinth == false)
					{
						object ssender = new object();
						MouseEventArgs ce = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);

						this.btnSnooze_MouseDown(ssender, ce, false);
						this.btnSnooze_MouseUp(ssender, ce, false);
					}
				}
				else
				{
					this.keyCode = inKeyCode;
					this.KeyHoldDown = true;
				}
			}
		}

		/// <summary>
		/// Any key release ends steering and resets the ball speed to 1.
		/// </summary>
		private void frmMain_KeyUp(object sender, KeyEventArgs e)
		{
			this.KeyHoldDown = false;
			myBall.MoveSpeed = 1;
		}

		/// <summary>
		/// Another window taking focus gets the taskbar back.
		/// </summary>
		private void frmMain_LostFocus(object sender, EventArgs e)
		{
			if (IgnoreFocus == false)
				Functions.ShowTaskbar(this.TaskHeight);

			IsFocused = false;
		}

		/// <summary>
		/// Stops all timers and clears the Running registry value. The first close with a player
		/// present is cancelled: the form is minimized, sound stops, and tmrFirstClose then
		/// tmrClose dispose the players and close again with IsClosing set. The final pass disposes
		/// controls, stops vibration and speech, and restores saved volumes.
		/// </summary>
		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.tmrClock.Enabled = false;
			this.tmrFaceDown.Enabled = false;
			this.tmrInvalidate.Enabled = false;
			this.tmrPowerState.Enabled = false;
			this.tmrSensorDisabled.Enabled = false;
			this.tmrWrongMaths.Enabled = false;
			this.tmrUpDown.Enabled = false;
			this.tmrContextMenu.Enabled = false;

			this.tmrDoSnooze.Enabled = false;

			// -------- Reset running tag -----------

			Microsoft.Win32.RegistryKey ags = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Alarm", true);
			// The Running value is cleared only if the application's registry key exists.
			if (ags != null)
			{
				ags.SetValue("Running", 0);

				ags.Flush();
				ags.Close();
			}

			if (IsClosing == false)
			{
				// Language strings 205 and 206 are shown when 0 or 1 trial is left.
				if (mpPlayer != null || SndPlayer != null)
				{
					if (Variables.TrialLeft == 0)
						MessageBox.Show(Variables.Languages[205], "G-Alarm");
					else if (Variables.TrialLeft == 1)
						MessageBox.Show(Variables.Languages[206], "G-Alarm");

					Functions.MinimizeWindow(this.Handle);
					Functions.ShowTaskbar(this.TaskHeight);

					Talker.Stop();

					if (this.SndPlayer != null)
					{
						if (this.SndPlayer.Playing() == true)
							this.SndPlayer.PlayPause();
					}

					Talker.ReadStart -= new Talking.ReadStartHandler(this.Talker_ReadStart);
					Talker.ReadStop -= new Talking.ReadStopHandler(this.Talker_ReadStop);

					tmrFirstClose.Enabled = true;
					e.Cancel = true;
					return;
				}
			}

			if (myBall != null) myBall.Dispose();
			if (btnClockBg != null) btnClockBg.Dispose();
			if (btnCalcClockBg != null) btnCalcClockBg.Dispose();
			if (btnMediaText != null) btnMediaText.Dispose();
			if (btnPlayerUp != null) btnPlayerUp.Dispose();
			if (btnMinimize != null) btnMinimize.Dispose();
			if (btnStop != null) btnStop.Dispose();
			if (btnSnooze != null) btnSnooze.Dispose();
			if (btnBack != null) btnBack.Dispose();

			if (TimerVibrate == true) TimerVibrate = false;
			if (this.vibThr != null)
			{
				this.vibThr.Abort();
				this.vibThr = null;
			}
			Functions.VibrateStop();

			if (TimerTalk == true) TimerTalk = false;
			if (this.talkThr != null)
			{
				this.talkThr.Abort();
				this.talkThr = null;
			}
			Talker.Stop();

			// Each restore needs ForceVolume and a captured value; volume and ringer are only
			// written when they differ from the saved ones.
			if (nAlarm.ForceVolume == true && this.StartMode != -1) Functions.SetVolumeMode(this.StartMode);
			if (nAlarm.ForceVolume == true && Functions.GetStartVolume() != StartVolume && this.StartVolume != -1) Functions.SetStartVolume(this.StartVolume);
			if (nAlarm.ForceVolume == true && Functions.GetRingVolume() != StartRingerVolume && this.StartRingerVolume != -1) Functions.SetRingVolume(StartRingerVolume);
		}

		/// <summary>
		/// Once a second: checks the exit file and the ringing-time limit, starts playback on the
		/// first tick, counts down snooze, backlight and auto-snooze, applies light muting and
		/// fade-in, and restarts stalled playback.
		/// </summary>
		private void tmrClock_Tick(object sender, EventArgs e)
		{
			// A file named close in the startup folder closes the form on the next tick.
			if (File.Exists(Functions.StartupPath + "\\close") == true)
			{
				Debug.W("frmAlarm", "Caught exit signal");
                this.Close();
				return;
			}

			// Ringing time is the time since RunStart less the snoozed time; with RepeatMinutes 5
			// the form closes on the first tick where that exceeds 300 seconds.
			if (nAlarm.RepeatMinutes > 0)
			{
				//Check Time
				//- Snoozed Time
				TimeSpan ts = Functions.Now() - RunStart;
				ts = ts.Subtract(this.SnoozeTimeSpan);

				RunSeconds = (int)ts.TotalSeconds;
				if ((nAlarm.RepeatMinutes * 60) < RunSeconds)
				{
					Close();
					return;
				}
			}

			//Release Power
			if (mpPlayer != null)
			{
				// Once audio is playing, the backlight power requirement is released.
				if (mpPlayer.Playing == true)
				{
					if (Variables.BKLPower != System.IntPtr.Zero)
					{
						Functions.ReleasePowerRequirement(Variables.BKLPower);
						Variables.BKLPower = System.IntPtr.Zero;
					}
				}
			}
			else if (SndPlayer != null)
			{
				if (SndPlayer.Playing() == true)
				{
					if (Variables.BKLPower != System.IntPtr.Zero)
					{
						Functions.ReleasePowerRequirement(Variables.BKLPower);
						Variables.BKLPower = System.IntPtr.Zero;
					}
				}
			}

			// ForcePlayCount counts seconds of silence while force-play is on and no snooze runs,
			// going up to 5 and starting again at 0.
			if (TimerForcePlay == true &&
				((mpPlayer != null && mpPlayer.Playing == false) ||
				 (SndPlayer != null && SndPlayer.Playing() == false && SndPlayer.DoSleep == false)) &&
				SnoozeTime <= 0)
			{
				if (ForcePlayCount >= 5) ForcePlayCount = -1;
				ForcePlayCount++;
			}
			else ForcePlayCount = 0;

			// An incoming call snoozes; a running quiz is ended first by making MazesNumber 1 for
			// the duration of EndLabyrinth.
			if (TimerSnooze == false)
			{
				try
				{
					if (Functions.IsCalling() == true)
					{
						int mzn;

						if (this.IsLabyrinth == true)
						{
							mzn = this.nAlarm.MazesNumber;
							this.nAlarm.MazesNumber = 1;
							this.EndLabyrinth();
							this.nAlarm.MazesNumber = mzn;
						}

						object ssender = new object();
						MouseEventArgs ce = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);

						this.btnSnooze_MouseDown(ssender, ce, false);
						this.btnSnooze_MouseUp(ssender, ce, false);
					}
				}
				catch (Exception ex) { Debug.W("frmAlarm", ex); }
			}

			// Opens and shuts the media panel, or shuts and opens it, leaving it as it was.
			if (TimerMediaUpDown == true)
			{
				TimerMediaUpDown = false;
				MouseEventArgs e2 = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);

				if (this.btnPlayerDown.Visible == false)
				{
					this.btnPlayerUp_MouseUp(new object(), e2, false);
					this.btnPlayerDown_MouseUp(new object(), e2, false);
				}
				else
				{
					this.btnPlayerDown_MouseUp(new object(), e2, false);
					this.btnPlayerUp_MouseUp(new object(), e2, false);
				}
			}

			// First tick: sets shuffle and pause, loads the playlist (a|b|c, missing files
			// skipped) or else the emergency sound, sets fade-in or full volume and starts
			// playback. A missing emergency sound throws out of the tick.
			if (TimerPlay == true)
			{
				TimerPlay = false;
				Debug.W("frmAlarm", "tmrPlay");

				if (mpPlayer != null)
				{
					if (System.Convert.ToBoolean(nAlarm.Random) == true)
					{
						mpPlayer.Shuffle = true;
					}

					mpPlayer.PauseSleep = nAlarm.Pause;
				}
				else if (SndPlayer != null)
				{
					if (System.Convert.ToBoolean(nAlarm.Random) == true)
					{
						SndPlayer.RandomPlay = true;
					}

					SndPlayer.SleepTick = nAlarm.Pause;
				}

				string strMP = nAlarm.Playlist;
				string[] paths = strMP.Split('|');
				int apath = 0;

				for (int i = 0; i < paths.Length; i++)
				{
					if (paths[i].Length > 0 && File.Exists(paths[i]) == true)
					{
						if (mpPlayer != null)
						{
							mpPlayer.AddSong(paths[i]);
						}
						else if (SndPlayer != null)
						{
							SndPlayer.AddSong(paths[i]);
						}

						apath++;
					}
				}

				if (apath < 1)
				{
					if (File.Exists(Variables.EmergencySound) == false) throw new IOException(string.Format("Can't find emergency sound file: {0}", Variables.EmergencySound));

					if (mpPlayer != null)
					{
						mpPlayer.AddSong(Variables.EmergencySound);
					}
					else if (SndPlayer != null)
					{
						SndPlayer.AddSong(Variables.EmergencySound);
					}
				}

				if (System.Convert.ToBoolean(nAlarm.FadeIn) == true)
				{
					this.FadeInDurationCount = 0;
					TimerFadeIn = true;
				}
				else if (mpPlayer != null)
				{
					mpPlayer.Volume = 100;
				}
				else if (SndPlayer != null)
				{
					SndPlayer.NewVolume(100);
				}

				if (nAlarm.ForceVolume == true)
				{
					Functions.SetVolume(Functions.NextVolume(nAlarm.Volume - 1));
					Functions.SetRingVolume(Functions.NextRingVolume(nAlarm.Volume));
				}

                this.PlayNextSong();

				if (nAlarm.AutoSnooze > 0)
				{
					this.AutoSnooze = nAlarm.AutoSnooze;
					this.TimerAutoSnooze = true;
				}

				if (Variables.LightOnMuting == true && this.LightSensor != null)
				{
					this.Bright = LightSensor.GetLumens();
					this.BrightOld = this.Bright;
				}

				TimerForcePlay = true;
				TimerMediaUpDown = true;
			}

			// Snooze countdown from SnoozeEnd; during a call it is held at the full snooze length,
			// so it cannot reach 0 while the call lasts.
			if (TimerSnooze == true)
			{
				if (SnoozeEnd > Functions.Now())
				{
					TimeSpan snoozeTemp = SnoozeEnd - Functions.Now();
					SnoozeTime = Convert.ToInt32(snoozeTemp.TotalSeconds);
				}
				else
				{
					SnoozeTime = 0;
				}

				try
				{
					if (Functions.IsCalling() == true)
						SnoozeTime = nAlarm.Snooze;
				}
				catch (Exception ex)
				{
					Debug.W("frmAlarm", ex);
				}

				// Ten seconds before the end, screen, backlight and audio power are requested
				// again.
				if (SnoozeTime == 10) EnablePhone();

				// Snooze over: the ring count grows, audio power is requested, playback restarts
				// with fade-in or full volume if it stopped, then a new quiz round unless
				// NoMazeAfterSnooze, vibration, speech, backlight and auto-snooze timers and the
				// sensor baselines all start again.
				if (SnoozeTime <= 0)
				{
					this.RunTimes++;

					TimerSnooze = false;

					//Request Sound
					if (this.WavStateHandle == System.IntPtr.Zero)
					{
						this.WavStateHandle = Functions.SetPowerRequirement("WAV1:", Functions.CEDevicePowerState.D0, 1, System.IntPtr.Zero, 0);
						System.Threading.Thread.Sleep(1000);
					}

					if (mpPlayer != null)
					{
						if (mpPlayer.Playing == false)
						{
							if (nAlarm.ForceVolume == true)
							{
								this.StartVolume = Functions.GetStartVolume();
								this.StartRingerVolume = Functions.GetRingVolume();
								this.StartMode = Functions.GetVolumeMode();

								Functions.SetVolume(Functions.NextVolume(nAlarm.Volume - 1));
								Functions.SetRingVolume(Functions.NextRingVolume(nAlarm.Volume));
							}

							if (System.Convert.ToBoolean(nAlarm.FadeIn) == true)
							{
								mpPlayer.Volume = 0;
								this.FadeActVol = 0;
								this.FadeInDurationCount = 0;
								TimerFadeIn = true;
							}
							else
							{
								mpPlayer.Volume = 100;
							}

                            this.PlayNextSong();

							TimerMediaUpDown = true;
						}
					}
					else if (SndPlayer != null)
					{
						if (SndPlayer.Playing() == false)
						{
							if (nAlarm.ForceVolume == true)
							{
								this.StartVolume = Functions.GetStartVolume();
								this.StartRingerVolume = Functions.GetRingVolume();
								this.StartMode = Functions.GetVolumeMode();

								Functions.SetVolume(Functions.NextVolume(nAlarm.Volume - 1));
								Functions.SetRingVolume(Functions.NextRingVolume(nAlarm.Volume));
							}

							if (System.Convert.ToBoolean(nAlarm.FadeIn) == true)
							{
								SndPlayer.NewVolume(0);
								this.FadeActVol = 0;
								this.FadeInDurationCount = 0;
								TimerFadeIn = true;
							}
							else
							{
								SndPlayer.NewVolume(100);
							}

							this.PlayNextSong();

							TimerMediaUpDown = true;
						}
					}

					if (this.nAlarm.NoMazeAfterSnooze == false) this.NextQuiz();

					if (nAlarm.Vibrate == true)
					{
						vibTimeSpan = new TimeSpan(0, 0, nAlarm.VibrateDelay);
						vibStartTime = Functions.Now();

						TimerVibrate = true;
						this.vibThr = new System.Threading.Thread(new System.Threading.ThreadStart(VibratePattern));
						this.vibThr.Priority = System.Threading.ThreadPriority.AboveNormal;
						this.vibThr.Start();
					}

					if (nAlarm.TalkingAlarm == true)
					{
						talkTimeSpan = new TimeSpan(0, 0, nAlarm.TalkingAlarmDelay);
						TalkInterval = this.nAlarm.TalkingAlarmInterval;
						talkStartTime = Functions.Now();

						TimerTalk = true;
						this.talkThr = new System.Threading.Thread(new System.Threading.ThreadStart(this.TalkingPattern));
						this.talkThr.Start();
					}

					if (Variables.BacklightOffSec > 0)
					{
						this.BacklightOff = Variables.BacklightOffSec;
						this.TimerBacklightOffSec = true;
					}

					if (nAlarm.AutoSnooze > 0)
					{
						this.AutoSnooze = nAlarm.AutoSnooze;
						this.TimerAutoSnooze = true;
					}

					if (Variables.LightOnMuting == true && this.LightSensor != null)
					{
						Bright = LightSensor.GetLumens();
						BrightOld = Bright;
					}

					if (Variables.GSensor == true && Variables.FaceDownMuting == true)
					{
						this.ScrOrient[0] = ScreenOrientation.Portrait;
						this.ScrOrient[1] = ScreenOrientation.Portrait;
						this.ScrOrient[2] = ScreenOrientation.Portrait;

						this.ScrOrientSample = 0;
						ScrOrient[ScrOrientSample++] = this.IsFaceDown();
						ScrOrientSample %= ScrOrient.Length;
					}

					TimerForcePlay = true;
				}
			}

			// Backlight countdown, only while focused and with AlarmBacklight: it stops during
			// quizzes or when the setting is 0, and switches the screen off at 0.
			if (this.IsFocused &&
				TimerBacklightOffSec == true && Variables.AlarmBacklight == true)
			{
				if (Variables.BacklightOffSec == 0 || this.IsLabyrinth == true)
				{
					this.TimerBacklightOffSec = false;
					return;
				}

				BacklightOff -= 1;

				if (BacklightOff <= 0)
				{
					this.TimerBacklightOffSec = false;
					BacklightOff = Variables.BacklightOffSec;
					DisplayCtrl.PowerOff();

					if (Variables.LightOnMuting == true && this.LightSensor != null)
					{
						// LightSensorWait 2 makes the next three light checks only record readings
						// before any can trigger.
						this.LightSensorWait = 2;
						Bright = LightSensor.GetLumens();
						BrightOld = Bright;
					}
				}
			}

			// Auto-snooze counts seconds of ringing; at 0 it ends any quiz and snoozes with
			// IsAutoSnooze set, so there is no confirmation and RunStart is not reset.
			if (TimerAutoSnooze == true)
			{
				if (TimerSnooze == false || SnoozeTime <= 0)
				{
					if (AutoSnooze < 1 || nAlarm.AutoSnooze < 1)
					{
						TimerAutoSnooze = false;
					}
					else
					{
						AutoSnooze--;

						if (AutoSnooze == 0)
						{
							if (this.IsLabyrinth == true)
							{
								int mzn = this.nAlarm.MazesNumber;
								this.nAlarm.MazesNumber = 1;
								this.EndLabyrinth();
								this.nAlarm.MazesNumber = mzn;
							}

							this.DontResetAutoClose = true;
							this.IsAutoSnooze = true;

							this.btnSnooze_MouseDown(new object(), new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);
							this.btnSnooze_MouseUp(new object(), new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);

							this.DontResetAutoClose = false;
						}
					}
				}
			}

			// Fires when a reading exceeds both Bright and BrightOld by at least 10 for
			// sensitivity 2, 20 for 1 or 60 for 0. With sensitivity 1, Bright 5 and BrightOld 8,
			// 30 lux fires and 26 does not. Otherwise only darker readings replace the baseline.
			if (Variables.LightOnMuting == true && LightSensor != null && this.IsLabyrinth == false)
			{
				if (TimerSnooze == false || SnoozeTime <= 0)
				{
					if (this.tmrSensorDisabled.Enabled == false)
					{
						double lux = this.LightSensor.GetLumens();

						if (this.LightSensorWait >= 0)
						{
							LightSensorWait--;
							this.BrightOld = this.Bright;
							this.Bright = lux;
						}
						else if (Variables.LightSensorSensitivity == 2)
						{
							if (this.Bright - lux <= -10 &&
								this.BrightOld - lux <= -10)
							{
								if (Variables.LightOnMode == 0)
								{
									bool ConfSave = this.nAlarm.ConfirmSnooze;
									this.nAlarm.ConfirmSnooze = false;

									//Snooze
									this.btnSnooze_MouseDown(new object(), new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);
									this.btnSnooze_MouseUp(new object(), new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);

									this.nAlarm.ConfirmSnooze = ConfSave;
								}
								else if (Variables.LightOnMode == 1)
								{
									//Close
								    this.Close();
									return;
								}
							}
							else
							{
								if (this.Bright > lux)
								{
									this.BrightOld = this.Bright;
									this.Bright = lux;
								}
							}
						}
						else if (Variables.LightSensorSensitivity == 1)
						{
							if (this.Bright - lux <= -20 &&
								this.BrightOld - lux <= -20)
							{
								if (Variables.LightOnMode == 0)
								{
									bool ConfSave = this.nAlarm.ConfirmSnooze;
									this.nAlarm.ConfirmSnooze = false;

									//Snooze
									this.btnSnooze_MouseDown(new object(), new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);
									this.btnSnooze_MouseUp(new object(), new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);

									this.nAlarm.ConfirmSnooze = ConfSave;
								}
								else if (Variables.LightOnMode == 1)
								{
									//Close
                                    this.Close();
									return;
								}
							}
							else
							{
								if (this.Bright > lux)
								{
									this.BrightOld = this.Bright;
									this.Bright = lux;
								}
							}
						}
						else if (Variables.LightSensorSensitivity == 0)
						{
							if (this.Bright - lux <= -60 &&
								this.BrightOld - lux <= -60)
							{
								if (Variables.LightOnMode == 0)
								{
									bool ConfSave = this.nAlarm.ConfirmSnooze;
									this.nAlarm.ConfirmSnooze = false;

									//Snooze
									this.btnSnooze_MouseDown(new object(), new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);
									this.btnSnooze_MouseUp(new object(), new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), false);

									this.nAlarm.ConfirmSnooze = ConfSave;
								}
								else if (Variables.LightOnMode == 1)
								{
									//Close

                                    this.Close();
									return;
								}
							}
							else
							{
								if (this.Bright > lux)
								{
									this.BrightOld = this.Bright;
									this.Bright = lux;
								}
							}
						}
					}
				}
			}

			// Every FadeInDurationEvery seconds the volume rises by FadeInSteps and stops at 100;
			// with every 3, counts 0, 3, 6 … take a step.
			if (TimerFadeIn == true)
			{
				if (mpPlayer != null || SndPlayer != null)
				{
					if (FadeInDurationCount == 0 || (FadeInDurationCount % FadeInDurationEvery) == 0)
					{
						int vol_c = FadeActVol;
						int vol_n = vol_c + FadeInSteps;

						if (vol_n >= 100)
						{
							TimerFadeIn = false;
							vol_n = 100;
						}

						if (vol_c < 100)
						{
							vol_c = vol_n;

							if (mpPlayer != null) mpPlayer.Volume = vol_c;
							if (SndPlayer != null) SndPlayer.NewVolume(vol_c);

							this.FadeActVol = vol_c;
						}

						this.VolumeControl = vol_c;
					}

					FadeInDurationCount++;
				}
			}

			//Restart playback if it stopped unexpectedly
			if (TimerSnooze == false && mpPlayer != null &&
				mpPlayer.Playing == false && mpPlayer.Paused == false)
			{
				// After more than five seconds neither playing nor paused, outside snooze,
				// PlayNextSong is called on every further tick until playback resumes.
				WatchmenCount++;

				if (WatchmenCount > 5) //5 seconds
				{
					this.PlayNextSong();
				}
			}
			else
			{
				WatchmenCount = 0;
			}
		}

		/// <summary>
		/// Advances to the next song. mplay failures switch to SoundPlayer for good.
		/// SoundPlayer.NextSong returns the path it could not play, or an empty string; that path
		/// is removed and the call repeats, and an emptied list gets the emergency sound.
		/// </summary>
		private void PlayNextSong()
		{
			Debug.W("frmAlarm", "Play next song");

			if (mpPlayer != null)
			{
				try
				{
					mpPlayer.Next();
					return;
				}
				catch
				{
					try
					{
						mpPlayer.Dispose();
					}
					catch { }
					mpPlayer = null;
					SndPlayer = new SoundPlayer();

					string strMP = nAlarm.Playlist;
					string[] paths = strMP.Split('|');
					int apath = 0;

					for (int i = 0; i < paths.Length; i++)
					{
						if (paths[i].Length > 0 && File.Exists(paths[i]) == true)
						{
							if (SndPlayer != null) SndPlayer.AddSong(paths[i]);
							apath++;
						}
					}

					if (apath < 1)
					{
						if (File.Exists(Variables.EmergencySound) == false) throw new IOException(string.Format("Can't find emergency sound file: {0}", Variables.EmergencySound));
						if (SndPlayer != null) SndPlayer.AddSong(Variables.EmergencySound);
					}
				}
			}

			if (SndPlayer != null)
			{
                string toDel = SndPlayer.NextSong();
				if (toDel != "")
				{
					SndPlayer.RemoveSong(toDel);
					// Each repeat removes one entry, so the recursion ends; if the emergency sound
					// fails with nothing else left, IOException is thrown.
					if (toDel == Variables.EmergencySound && SndPlayer.PlayList.Count < 1) throw new IOException(string.Format("Can't play emergency sound file: {0}", Variables.EmergencySound));

					if (SndPlayer.PlayList.Count < 1)
					{
						if (File.Exists(Variables.EmergencySound) == false) throw new IOException(string.Format("Can't find emergency sound file: {0}", Variables.EmergencySound));
						SndPlayer.AddSong(Variables.EmergencySound);
					}
					this.PlayNextSong();
				}
			}
		}

		/// <summary>
		/// Repeats a held volume press every 100 ms after the first 800 ms; the step is tmrPower to
		/// the power 1.1, rounded, giving 0, 1, 2, 3, 5, 6 for the first six ticks. It also keeps
		/// the backlight countdown full.
		/// </summary>
		private void tmrUpDown_Tick(object sender, EventArgs e)
		{
			if (this.SndPlayer == null && this.mpPlayer == null) return;

			this.tmrUpDown.Interval = 100;

			if (VolD == true)
			{
				VolumeControl -= Convert.ToInt32(Math.Pow(this.tmrPower, 1.1));

				if (VolumeControl < 0) VolumeControl = 0;
			}
			if (VolU == true)
			{
				VolumeControl += Convert.ToInt32(Math.Pow(this.tmrPower, 1.1));

				if (VolumeControl > 100) VolumeControl = 100;
			}

			if (this.mpPlayer != null) this.mpPlayer.Volume = VolumeControl;
			else if (this.SndPlayer != null) this.SndPlayer.NewVolume(VolumeControl);

			lblVolume.Text = "Volume: " + VolumeControl.ToString() + "%";
			this.Invalidate(SetRect(this.lblVolume.Rectangle));

			this.tmrPower++;
			BacklightOff = Variables.BacklightOffSec;
		}

		/// <summary>
		/// Fires 800 ms into a snooze press still held: lifts the buttons and opens the snooze
		/// picker. While btnSnooze is disabled it keeps running without acting.
		/// </summary>
		private void tmrContextMenu_Tick(object sender, EventArgs e)
		{
			if (this.btnSnooze.Disabled == true) return;

			this.tmrContextMenu.Enabled = false;

			//Erhebe die Tasten
			this.btnSnooze.Pressed = false;
			this.btnStop.Pressed = false;

			this.btnVibraOff.Visible = true;

			// vibThr is null when vibration was stopped or never started, so the button shows only
			// when there is vibration to switch off.
			if (this.vibThr == null) this.btnVibraOff.Visible = false;

			this.frmM.CurrentPage.CurSPage = 3;
			this.Invalidate();
		}

		/// <summary>
		/// Stops the fade-out, restarts the 5-second sensor lockout (disabling first resets a
		/// running timer), resets the ringing clock unless auto-snoozing, closes instead after
		/// RepeatTimes rings, stops sound, vibration and speech, and leaves the rest to tmrDoSnooze
		/// 500 ms later.
		/// </summary>
		private void Snooze()
		{
			Debug.W("frmAlarm", "Snooze");

			this.tmrFadeOut.Enabled = false;

			//Abort forcePlay
			this.TimerForcePlay = false;

			this.tmrSensorDisabled.Enabled = false;
			this.tmrSensorDisabled.Enabled = true;

			if (this.DontResetAutoClose == false)
			{
				this.RunSeconds = 0;
				this.RunStart = Functions.Now();
			}

			if (this.TimerBacklightOffSec == true) this.TimerBacklightOffSec = false;

			// RepeatTimes 3 with RunTimes 3 means this was the third ring, so the press closes the
			// form.
			if (this.nAlarm.RepeatTimes > 0 && this.nAlarm.RepeatTimes <= this.RunTimes)
			{
				Close();
				return;
			}

			if (mpPlayer != null)
			{
				this.TimerForcePlay = false;
				mpPlayer.Stop();
			}
			else if (SndPlayer != null)
			{
			    this.TimerForcePlay = false;
				SndPlayer.StopPlayback();
			}

			if (TimerVibrate == true) TimerVibrate = false;
			if (TimerTalk == true) TimerTalk = false;

			if (this.vibThr != null)
			{
				this.vibThr.Abort();
				this.vibThr = null;
			}
			if (this.talkThr != null)
			{
				this.talkThr.Abort();
				this.talkThr = null;
			}
			Functions.VibrateStop();
			Talker.Stop();

			this.tmrDoSnooze.Enabled = true;

			return;
		}

		/// <summary>
		/// Runs the reload helper with the arguments snooze and the wake-up seconds, then waits for
		/// it to exit, blocking the UI thread meanwhile.
		/// </summary>
		private void SnoozeWakeUp(long Wakeup)
		{
			System.Diagnostics.ProcessStartInfo ProcInfo = new System.Diagnostics.ProcessStartInfo();
			ProcInfo.Arguments = "snooze " + System.Convert.ToString(Wakeup);
			ProcInfo.FileName = "\\Application Data\\syvarel\\G-Alarm\\GAlarmReload.exe";
			// Mono finds the phone path only through the shell.
			ProcInfo.UseShellExecute = true;

			System.Diagnostics.Process EntryProc = new System.Diagnostics.Process();
			EntryProc.StartInfo = ProcInfo;
			EntryProc.Start();
			EntryProc.WaitForExit();
			EntryProc.Dispose();
		}

		/// <summary>
		/// Drops an unfinished confirmation quiz: back to the main page, the clock replaces
		/// btnBack, any pending close or snooze is forgotten, and the backlight countdown and light
		/// baseline restart.
		/// </summary>
		private void CancelLabyrinth()
		{
			this.IsLabyrinth = false;
			this.frmM.CurrentPage.CurSPage = 0;
			this.Invalidate();

			this.btnBack.Visible = false;
			this.btnCalcClockBg.Visible = true;
			this.lblCalcClock.Visible = true;

			this.CloseAfterQuiz = false;
			this.SnoozeAfterQuiz = false;

			if (Variables.BacklightOffSec > 0)
			{
				this.BacklightOff = Variables.BacklightOffSec;
				this.TimerBacklightOffSec = true;
			}

			if (Variables.LightOnMuting == true && this.LightSensor != null)
			{
				Bright = LightSensor.GetLumens();
				BrightOld = Bright;
			}
		}

		/// <summary>
		/// Re-reads the rotation on every resize and shares it with AScale.
		/// </summary>
		private void frmMain_Resize(object sender, EventArgs e)
		{
			this.Winkel = PortraitMode.GetMode();
			AScale.Winkel = Winkel;
		}

		/// <summary>
		/// Maps a buffer rectangle to screen coordinates for Invalidate, the inverse of OnPaint's
		/// mapping: for 270 with layout width 240, (190, 10, 30, 50) becomes (10, 20, 50, 30).
		/// </summary>
		private Rectangle SetRect(Rectangle rect)
		{
			if (this.Winkel == 270)
				return new Rectangle(rect.Y, AScale.FullWidth() * AScale.Ratio - rect.X - rect.Width, rect.Height, rect.Width);
			else if (this.Winkel == 90)
				return new Rectangle(AScale.FullHeight(true)*AScale.Ratio - rect.Y - rect.Height, rect.X, rect.Height, rect.Width);
			else
				return rect;
		}

		/// <summary>
		/// Every 250 ms during a confirmation: stops vibration and speech and fades down by 5, so
		/// 100 reaches 0 in 20 ticks; then waits 61 ticks, about 15 seconds, and fades up by 5 to
		/// 100, restarting vibration at once and speech after its delay.
		/// </summary>
		private void tmrFadeOut_Tick(object sender, EventArgs e)
		{
			if (this.SndPlayer != null || this.mpPlayer != null)
			{
				if (this.IsFadeOut == true)
				{
					if (TimerVibrate == true) TimerVibrate = false;
					if (this.vibThr != null)
					{
						this.vibThr.Abort();
						this.vibThr = null;
					}
					Functions.VibrateStop();

					if (TimerTalk == true) TimerTalk = false;
					if (this.talkThr != null)
					{
						this.talkThr.Abort();
						this.talkThr = null;
					}
					Talker.Stop();

					// Players that can fade, mplay or a SoundPlayer with IsWMP, step the volume;
					// any other SoundPlayer is stopped outright.
					if (this.mpPlayer != null || (this.SndPlayer != null && this.SndPlayer.IsWMP == true))
					{
						if (this.FadeOutVol == -1 && this.mpPlayer != null) this.FadeOutVol = this.mpPlayer.Volume;
						else if (this.FadeOutVol == -1 && this.SndPlayer != null) this.FadeOutVol = this.SndPlayer.ReadVolume();

						bool updateVol = false;
						if (this.FadeOutVol > 0 && this.FadeOutVol - 5 >= 0)
						{
							this.FadeOutVol = this.FadeOutVol - 5;
							updateVol = true;
						}
						else if (this.FadeOutVol > 0 && this.FadeOutVol - 5 < 0)
						{
							this.FadeOutVol = 0;
							updateVol = true;
						}

						if (updateVol == true && this.mpPlayer != null) this.mpPlayer.Volume = this.FadeOutVol;
						else if (updateVol == true && this.SndPlayer != null) this.SndPlayer.NewVolume(this.FadeOutVol);

						if (this.FadeOutVol <= 0)
						{
							this.IsFadeOut = false;
						}

						this.VolumeControl = this.FadeOutVol;
					}
					else
					{
						if (this.SndPlayer != null) this.SndPlayer.StopPlayback();
						this.IsFadeOut = false;
					}
				}
				else // fade it back in
				{
					// Fade-back waits for FadeOutCounter to pass 60; btnBack and a declined dialog
					// set it to 61 to skip the wait.
					this.FadeOutCounter++;
					if (this.FadeOutCounter > 60)
					{
						if (this.mpPlayer != null || (this.SndPlayer != null && this.SndPlayer.IsWMP == true))
						{

							if (this.FadeOutVol < 100 && this.FadeOutVol + 5 <= 100)
							{
								this.FadeOutVol = this.FadeOutVol + 5;
							}
							else if (this.FadeOutVol < 100 && this.FadeOutVol + 5 > 100)
							{
								this.FadeOutVol = 100;
							}

							if (this.mpPlayer != null) this.mpPlayer.Volume = this.FadeOutVol;
							else if (this.SndPlayer != null) this.SndPlayer.NewVolume(this.FadeOutVol);

							this.VolumeControl = this.FadeOutVol;

							if (this.FadeOutVol >= 100)
							{
								if (nAlarm.Vibrate == true)
								{
									vibTimeSpan = new TimeSpan(0, 0, 0);
									vibStartTime = Functions.Now();

									TimerVibrate = true;
									this.vibThr = new System.Threading.Thread(new System.Threading.ThreadStart(VibratePattern));
									this.vibThr.Priority = System.Threading.ThreadPriority.AboveNormal;
									this.vibThr.Start();
								}

								if (nAlarm.TalkingAlarm == true)
								{
									talkTimeSpan = new TimeSpan(0, 0, nAlarm.TalkingAlarmDelay);
									TalkInterval = this.nAlarm.TalkingAlarmInterval;
									talkStartTime = Functions.Now();

									TimerTalk = true;
									this.talkThr = new System.Threading.Thread(new System.Threading.ThreadStart(this.TalkingPattern));
									this.talkThr.Start();
								}

								this.tmrFadeOut.Enabled = false;
							}
						}
						else
						{
							if (mpPlayer != null)
							{
								try
								{
									mpPlayer.Next();
								}
								catch
								{
									try
									{
										mpPlayer.Dispose();
									}
									catch { }
									mpPlayer = null;

									SndPlayer = new SoundPlayer();

									string strMP = nAlarm.Playlist;
									string[] paths = strMP.Split('|');
									int apath = 0;

									for (int i = 0; i < paths.Length; i++)
									{
										if (paths[i].Length > 0 && File.Exists(paths[i]) == true)
										{
											if (SndPlayer != null) SndPlayer.AddSong(paths[i]);
											apath++;
										}
									}

									if (apath < 1)
									{
										if (File.Exists(Variables.EmergencySound) == false) throw new IOException(string.Format("Can't find emergency sound file: {0}", Variables.EmergencySound));
										if (SndPlayer != null) SndPlayer.AddSong(Variables.EmergencySound);
									}
								}
							}

							if (SndPlayer != null) SndPlayer.NextSong();

							if (nAlarm.Vibrate == true)
							{
								vibTimeSpan = new TimeSpan(0, 0, 0);
								vibStartTime = Functions.Now();

								TimerVibrate = true;
								this.vibThr = new System.Threading.Thread(new System.Threading.ThreadStart(VibratePattern));
								this.vibThr.Priority = System.Threading.ThreadPriority.AboveNormal;
								this.vibThr.Start();
							}

							if (nAlarm.TalkingAlarm == true)
							{
								talkTimeSpan = new TimeSpan(0, 0, nAlarm.TalkingAlarmDelay);
								TalkInterval = this.nAlarm.TalkingAlarmInterval;
								talkStartTime = Functions.Now();

								TimerTalk = true;
								this.talkThr = new System.Threading.Thread(new System.Threading.ThreadStart(this.TalkingPattern));
								this.talkThr.Start();
							}

							this.tmrFadeOut.Enabled = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Half a second after the cancelled close, disposes both players and arms tmrClose for the
		/// final close one second later.
		/// </summary>
		private void tmrFirstClose_Tick(object sender, EventArgs e)
		{
			tmrFirstClose.Enabled = false;

			if (this.SndPlayer != null)
			{
				SndPlayer.Dispose();
				SndPlayer = null;
			}
			if (this.mpPlayer != null)
			{
				this.mpPlayer.Dispose();
				this.mpPlayer = null;
			}

			tmrClose.Enabled = true;
		}

		/// <summary>
		/// IsClosing lets the second Closing pass run through to the cleanup.
		/// </summary>
		private void tmrClose_Tick(object sender, EventArgs e)
		{
			tmrClose.Enabled = false;
			this.IsClosing = true;
			Close();
		}

		/// <summary>
		/// Computes and arms the snooze: stops playback, restores saved volumes, picks the length
		/// by SnoozeMode, optionally aligns it to the alarm start, schedules the wake-up helper,
		/// sets SnoozeEnd and powers the phone down.
		/// </summary>
		private void tmrDoSnooze_Tick(object sender, EventArgs e)
		{
			this.tmrDoSnooze.Enabled = false;

			if (mpPlayer != null)
			{
				this.TimerForcePlay = false;
				mpPlayer.Stop();
			}
			else if (SndPlayer != null)
			{
				this.TimerForcePlay = false;
				SndPlayer.StopPlayback();
			}

            if (nAlarm.ForceVolume == true && this.StartMode != -1) Functions.SetVolumeMode(this.StartMode);
			if (nAlarm.ForceVolume == true && Functions.GetStartVolume() != StartVolume && this.StartVolume != -1) Functions.SetStartVolume(this.StartVolume);
			if (nAlarm.ForceVolume == true && Functions.GetRingVolume() != StartRingerVolume && this.StartRingerVolume != -1) Functions.SetRingVolume(StartRingerVolume);

			SnoozeTime = nAlarm.Snooze;
			// Mode 1: uniform random from RandomMinSnooze to Snooze seconds inclusive, the +1
			// covering the exclusive upper bound of Random.Next.
			if (nAlarm.SnoozeMode == 1)
			{
				//Random
				Random r = new Random();
				SnoozeTime = r.Next(nAlarm.RandomMinSnooze, nAlarm.Snooze + 1);
			}
			else if (nAlarm.SnoozeMode == 2)
			{
				// Mode 2: each earlier snooze multiplies the length by (1 − DecreaseSnooze/100),
				// rounded, with a 15-second floor; Snooze 600 and 20% give 600, 480, 384 …
				this.DecreaseSteps++;

				SnoozeTime = nAlarm.Snooze;
				for (int i = 1; i <= DecreaseSteps; i++)
				{
					SnoozeTime = (long)(SnoozeTime * (1 - nAlarm.DecreaseSnooze / 100d) + 0.5);
				}

				if (SnoozeTime < 15) SnoozeTime = 15;
			}

			// Aligns the end to whole multiples of SnoozeTime after AlarmStartTime, at least 15
			// seconds ahead: start 7:00:00, SnoozeTime 300 and now 7:07:00 give 7:10:00, so 180
			// seconds.
			if (nAlarm.SnoozeInRelation == true)
			{
				DateTime nSnooze = Variables.AlarmStartTime.AddSeconds(SnoozeTime);
				while (nSnooze < Functions.Now().AddSeconds(15))
				{
					nSnooze = nSnooze.AddSeconds(SnoozeTime);
				}

				TimeSpan dif = nSnooze - Functions.Now();
				SnoozeTime = (long)dif.TotalSeconds;
			}

            // Auto-snoozes are not added to SnoozeTimeSpan, so they count as ringing time; the
            // flag is cleared here.
            if(this.IsAutoSnooze == false)
				this.SnoozeTimeSpan = this.SnoozeTimeSpan.Add(new TimeSpan(0, 0, (int)SnoozeTime));
			else
				this.IsAutoSnooze = false;

			// Sometimes the exact timed alarm event gets lost after resume for some reasons.
			// Wakeup Alarm so this thing is still running after alarm.
			// Wakeup should call this app again on resume
			long wakeup = SnoozeTime - 15;
			// The helper is told to wake 15 seconds early, or 9 seconds early when the snooze is
			// 15 seconds or shorter: 60 gives 45, 12 gives 3.
			if (wakeup <= 0) wakeup = SnoozeTime - 9;

			SnoozeWakeUp(wakeup);

			SnoozeEnd = Functions.Now().AddSeconds(SnoozeTime);

			// Restores the snooze mode and length that a snooze-grid choice replaced.
			if (this.SnoozeModeAfterSnooze > -1)
			{
				this.nAlarm.SnoozeMode = this.SnoozeModeAfterSnooze;
				this.SnoozeModeAfterSnooze = -1;
			}
			if (this.SnoozeTimeAfterSnooze > 0)
			{
				this.nAlarm.Snooze = this.SnoozeTimeAfterSnooze;
				this.SnoozeTimeAfterSnooze = -1;
			}

			// TimerSnooze makes tmrClock_Tick count down to SnoozeEnd.
			TimerSnooze = true;

			this.DisablePhone();
		}

		/// <summary>
		/// One-shot: reads a companion weather application's install folder and city list from the
		/// registry, sorts the forecasts, and for the first one adds Morgens, Mittags and Abends
		/// icons with two temperature labels each to the main page. Any exception is swallowed.
		/// </summary>
		private void tmrWeather_Tick(object sender, EventArgs e)
		{
			//Shut off weather timer
			this.tmrWeather.Enabled = false;

			try
			{
				GWeather.AWeather fWeather = null;

				//Get Installation container
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Security\\AppInstall\\syvarel G-Weather", false);
				if (key == null) return;
				string InstallDir = (string)key.GetValue("InstallDir", "");
				key.Close();
				if (InstallDir.EndsWith("\\") == false) InstallDir += "\\";

				//Read from internal memory
				Microsoft.Win32.RegistryKey rkGW = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather", false);
				if (rkGW == null) return;

				ArrayList weathers = new ArrayList();
				string citydata;
				string[] cities;
				int ai;
				GWeather.AWeather fweather;

				//Read cities
				citydata = (string)rkGW.GetValue("Cities", "");

				int TempUnit = (int)rkGW.GetValue("TempUnit", 0);

				rkGW.Close();

				//Seperate cities
				if (citydata.Length > 0)
				{
					cities = citydata.Split(';');

					for (ai = 0; ai < cities.Length; ai++)
					{
						if (cities[ai].Length > 0)
						{
							fweather = new GWeather.AWeather();
							fweather.Read(cities[ai]);
							weathers.Add(fweather);
						}
					}

					weathers.Sort();
				}

				if (weathers.Count < 1) return;

				fWeather = (GWeather.AWeather)weathers[0];

				if (fWeather.DayWeather.Length < 1 || fWeather.DayWeather[0] == null) return;

				// Every group is inserted at the same index just after btnSnooze, each in reverse,
				// giving Abends, Mittags, Morgens, each as icon, T label, H label, so labels paint
				// over their icon.
				int curIndex = this.sMain.Sticky.IndexOf(this.btnSnooze) + 1;

				if (fWeather.DayWeather[0].Morgens != null)
				{
					if (File.Exists(InstallDir + "skins\\default\\icons\\" + fWeather.DayWeather[0].Morgens.w_FileName.ToString() + ".png") == true)
					{
						this.btnMorgens = new AButton();
						// With the media player shown, icons sit 48 units above btnPlayerUp,
						// otherwise 51 above the bottom; they are 50 wide and MaxFramerateTime
						// high, centred at 1/6, 1/2 and 5/6 of the width.
						if (Variables.ShowMediaPlayer == true)
							this.btnMorgens.Rectangle = new Rectangle(AScale.FullWidth() / 6 - 25, this.btnPlayerUp.Top / AScale.Ratio - 48, 50, MaxFramerateTime);
						else
							this.btnMorgens.Rectangle = new Rectangle(AScale.FullWidth() / 6 - 25, AScale.FullHeight(true) - 51, 50, MaxFramerateTime);
						this.btnMorgens.Image = this.PNGFromFile(InstallDir + "skins\\default\\icons\\" + fWeather.DayWeather[0].Morgens.w_FileName.ToString() + ".png", this.btnMorgens.Rectangle);

						this.lblMorgensH = new ALabel();
						if (Variables.ShowMediaPlayer == true)
							this.lblMorgensH.Rectangle = new Rectangle(AScale.FullWidth() / 6, (this.btnPlayerUp.Top / AScale.Ratio) - 12, 24, 15);
						else
							this.lblMorgensH.Rectangle = new Rectangle(AScale.FullWidth() / 6, AScale.FullHeight(true) - 15, 24, 15);
						this.lblMorgensH.VAlign = TextVAlignment.Middle;
						this.lblMorgensH.HAlign = TextHAlignment.Right;
						this.lblMorgensH.fnt = new Font("Tahoma", 9, FontStyle.Regular);
						this.lblMorgensH.Text = FormatGrad(fWeather.DayWeather[0].Morgens.tx, TempUnit);

						this.lblMorgensT = new ALabel();
						if (Variables.ShowMediaPlayer == true)
							this.lblMorgensT.Rectangle = new Rectangle(AScale.FullWidth() / 6 - 24, (this.btnPlayerUp.Top / AScale.Ratio) - 12, 24, 15);
						else
							this.lblMorgensT.Rectangle = new Rectangle(AScale.FullWidth() / 6 - 24, AScale.FullHeight(true) - 15, 24, 15);
						this.lblMorgensT.VAlign = TextVAlignment.Middle;
						this.lblMorgensT.HAlign = TextHAlignment.Left;
						this.lblMorgensT.fnt = new Font("Tahoma", 9, FontStyle.Regular);
						this.lblMorgensT.Text = FormatGrad(fWeather.DayWeather[0].Morgens.tn, TempUnit);

						this.sMain.Sticky.Insert(curIndex, this.lblMorgensH); //Transparent
						this.sMain.Sticky.Insert(curIndex, this.lblMorgensT); //Transparent
						this.sMain.Sticky.Insert(curIndex, this.btnMorgens);
					}
				}

				if (fWeather.DayWeather[0].Mittags != null)
				{
					if (File.Exists(InstallDir + "skins\\default\\icons\\" + fWeather.DayWeather[0].Mittags.w_FileName.ToString() + ".png") == true)
					{
						this.btnMittags = new AButton();
						if (Variables.ShowMediaPlayer == true)
							this.btnMittags.Rectangle = new Rectangle(AScale.FullWidth() / 2 - 25, this.btnPlayerUp.Top / AScale.Ratio - 48, 50, MaxFramerateTime);
						else
							this.btnMittags.Rectangle = new Rectangle(AScale.FullWidth() / 2 - 25, AScale.FullHeight(true) - 51, 50, MaxFramerateTime);
						this.btnMittags.Image = this.PNGFromFile(InstallDir + "skins\\default\\icons\\" + fWeather.DayWeather[0].Mittags.w_FileName.ToString() + ".png", btnMittags.Rectangle);

						this.lblMittagsH = new ALabel();
						if (Variables.ShowMediaPlayer == true)
							this.lblMittagsH.Rectangle = new Rectangle(AScale.FullWidth() / 2, (this.btnPlayerUp.Top / AScale.Ratio) - 12, 24, 15);
						else
							this.lblMittagsH.Rectangle = new Rectangle(AScale.FullWidth() / 2, AScale.FullHeight(true) - 15, 24, 15);
						this.lblMittagsH.VAlign = TextVAlignment.Middle;
						this.lblMittagsH.HAlign = TextHAlignment.Right;
						this.lblMittagsH.fnt = new Font("Tahoma", 9, FontStyle.Regular);
						this.lblMittagsH.Text = FormatGrad(fWeather.DayWeather[0].Mittags.tx, TempUnit);

						this.lblMittagsT = new ALabel();
						if (Variables.ShowMediaPlayer == true)
							this.lblMittagsT.Rectangle = new Rectangle(AScale.FullWidth() / 2 - 24, (this.btnPlayerUp.Top / AScale.Ratio) - 12, 24, 15);
						else
							this.lblMittagsT.Rectangle = new Rectangle(AScale.FullWidth() / 2 - 24, AScale.FullHeight(true) - 15, 24, 15);
						this.lblMittagsT.VAlign = TextVAlignment.Middle;
						this.lblMittagsT.HAlign = TextHAlignment.Left;
						this.lblMittagsT.fnt = new Font("Tahoma", 9, FontStyle.Regular);
						this.lblMittagsT.Text = FormatGrad(fWeather.DayWeather[0].Mittags.tn, TempUnit);

						this.sMain.Sticky.Insert(curIndex, this.lblMittagsH); //Transparent
						this.sMain.Sticky.Insert(curIndex, this.lblMittagsT); //Transparent
						this.sMain.Sticky.Insert(curIndex, this.btnMittags);
					}
				}

				if (fWeather.DayWeather[0].Abends != null)
				{
					if (File.Exists(InstallDir + "skins\\default\\icons\\" + fWeather.DayWeather[0].Abends.w_FileName.ToString() + ".png") == true)
					{
						this.btnAbends = new AButton();
						if (Variables.ShowMediaPlayer == true)
							this.btnAbends.Rectangle = new Rectangle((5 * AScale.FullWidth()) / 6 - 25, this.btnPlayerUp.Top / AScale.Ratio - 48, 50, MaxFramerateTime);
						else
							this.btnAbends.Rectangle = new Rectangle((5 * AScale.FullWidth()) / 6 - 25, AScale.FullHeight(true) - 51, 50, MaxFramerateTime);
						this.btnAbends.Image = this.PNGFromFile(InstallDir + "skins\\default\\icons\\" + fWeather.DayWeather[0].Abends.w_FileName.ToString() + ".png", btnAbends.Rectangle);

						this.lblAbendsH = new ALabel();
						if (Variables.ShowMediaPlayer == true)
							this.lblAbendsH.Rectangle = new Rectangle((5 * AScale.FullWidth()) / 6, (this.btnPlayerUp.Top / AScale.Ratio) - 12, 24, 15);
						else
							this.lblAbendsH.Rectangle = new Rectangle((5 * AScale.FullWidth()) / 6, AScale.FullHeight(true) - 15, 24, 15);
						this.lblAbendsH.VAlign = TextVAlignment.Middle;
						this.lblAbendsH.HAlign = TextHAlignment.Right;
						this.lblAbendsH.fnt = new Font("Tahoma", 9, FontStyle.Regular);
						this.lblAbendsH.Text = FormatGrad(fWeather.DayWeather[0].Abends.tx, TempUnit);

						this.lblAbendsT = new ALabel();
						if (Variables.ShowMediaPlayer == true)
							this.lblAbendsT.Rectangle = new Rectangle((5 * AScale.FullWidth()) / 6 - 24, (this.btnPlayerUp.Top / AScale.Ratio) - 12, 24, 15);
						else
							this.lblAbendsT.Rectangle = new Rectangle((5 * AScale.FullWidth()) / 6 - 24, AScale.FullHeight(true) - 15, 24, 15);
						this.lblAbendsT.VAlign = TextVAlignment.Middle;
						this.lblAbendsT.HAlign = TextHAlignment.Left;
						this.lblAbendsT.fnt = new Font("Tahoma", 9, FontStyle.Regular);
						this.lblAbendsT.Text = FormatGrad(fWeather.DayWeather[0].Abends.tn, TempUnit);

						this.sMain.Sticky.Insert(curIndex, this.lblAbendsH); //Transparent
						this.sMain.Sticky.Insert(curIndex, this.lblAbendsT); //Transparent
						this.sMain.Sticky.Insert(curIndex, this.btnAbends);
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Rounds half away from zero to a whole degree, converting to Fahrenheit when TempUnit is
		/// 1; values beyond ±900 give an empty string. −3.5 gives −4°, and 20 with unit 1 gives
		/// 68°.
		/// </summary>
		private string FormatGrad(double d, int TempUnit)
		{
			if (d < -900 || d > 900) return "";
			if (TempUnit == 1) d = d * (9d / 5d) + 32d;

			if (d < 0)
			{
				int t = (int)(d - 0.5);
				return t.ToString("0") + "°";
			}
			else
			{
				return ((int)(d + 0.5)).ToString("0") + "°";
			}
		}

		#region Windows Forms-Designer generated code
		/// <summary>
		/// Timer intervals and handlers are set in InitializeComponent; the constructor and
		/// handlers enable them.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer tmrInvalidate;
		private System.Windows.Forms.Timer tmrSensorDisabled;
		private System.Windows.Forms.Timer tmrPowerState;
		private System.Windows.Forms.Timer tmrWrongMaths;
		private System.Windows.Forms.Timer tmrClock;
		private System.Windows.Forms.Timer tmrUpDown;
		private System.Windows.Forms.Timer tmrContextMenu;
		private System.Windows.Forms.Timer tmrFadeOut;
		private System.Windows.Forms.Timer tmrFaceDown;
		private System.Windows.Forms.Timer tmrClose;
		private System.Windows.Forms.Timer tmrDoSnooze;
		private System.Windows.Forms.Timer tmrWeather;
		private System.Windows.Forms.Timer tmrFirstClose;
		#endregion

		#region DLL Imports
		/// <summary>
		/// Used once in OnPaint to read the screen's dots per inch.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		static extern int GetDeviceCaps(System.IntPtr hdc, int nIndex);
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		static extern bool BitBlt(
			/*HDC*/System.IntPtr hdc,
			/*int*/int nXDest,
			/*int*/int nYDest,
			/*int*/int nWidth,
			/*int*/int nHeight,
			/*HDC*/System.IntPtr hdcSrc,
			/*int*/int nXSrc,
			/*int*/int nYSrc,
			/*DWORD*/uint dwRop
		);
		#endregion

		/// <summary>
		/// Defaults to blending btnSnooze into the background where the control overlaps it.
		/// </summary>
		private Bitmap PNGFromFile(string File, Rectangle rect)
		{
			return PNGFromFile(File, rect, true);
		}

		/// <summary>
		/// Builds a control bitmap of rect's size: the wallpaper under rect, then the skin PNG
		/// drawn through a device context. Returns null on any failure.
		/// </summary>
		private Bitmap PNGFromFile(string File, Rectangle rect, bool WithSnooze)
		{
			try
			{
				Bitmap ilb;
				Rectangle rectility = new Rectangle(0, 0, rect.Width, rect.Height);

				ilb = ABitmap.Bmp(rect.Width, rect.Height);
				using (Graphics igr = Graphics.FromImage(ilb))
				{
					bool wallpaperSet = false;

					// When rect overlaps btnSnooze without sharing its top-left corner,
					// btnSnooze's image is painted onto a wallpaper copy first, so transparent
					// parts of the new control show the snooze button beneath.
					if (WithSnooze == true && btnSnooze != null && btnSnooze.Width > 0 && btnSnooze.Height > 0 &&
						rect.IntersectsWith(btnSnooze.Rectangle) == true &&
						(rect.Top != btnSnooze.Rectangle.Top || rect.Left != btnSnooze.Rectangle.Left))
					{
						try
						{
							using (Bitmap iwb = ABitmap.Bmp(iWallpaper))
							{
								if (iwb != null)
								{
									using (Graphics iigr = Graphics.FromImage(iwb))
									{
										iigr.DrawImage(btnSnooze.Image, btnSnooze.Rectangle, new Rectangle(0, 0, btnSnooze.Width, btnSnooze.Height), GraphicsUnit.Pixel);
									}

									igr.DrawImage(iwb, rectility, rect, GraphicsUnit.Pixel);
								}
							}
							wallpaperSet = true;
						}
						catch { return null; }
					}

					if (wallpaperSet == false)
						igr.DrawImage(iWallpaper, rectility, rect, GraphicsUnit.Pixel);

					IImage image = ASkin.IPNGFromFile(File);
					if (image != null)
					{
						IntPtr hdc = igr.GetHdc();
						image.Draw(hdc, ref rectility, null);
						igr.ReleaseHdc(hdc);
					}
				}

				return ilb;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// True between a MouseDown on the ball and the next MouseUp; frmMain_MouseMove drags the
		/// ball only then.
		/// </summary>
		private bool BallPress = false;

		/// <summary>
		/// True from a key press until any key is released; it blocks key repeats and enables ball
		/// steering.
		/// </summary>
		private bool KeyHoldDown = false;

		/// <summary>
		/// Disposes the designer container, whose components are the timers when they were
		/// registered with it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the thirteen timers, all disabled: tmrInvalidate 40 ms, tmrFadeOut 250 ms,
		/// tmrDoSnooze, tmrWeather and tmrFirstClose 500 ms, tmrUpDown and tmrContextMenu 800 ms,
		/// tmrClock and tmrClose 1 s, tmrWrongMaths 2 s, tmrSensorDisabled 5 s, tmrPowerState 9 s,
		/// tmrFaceDown at the default. The form is borderless and covers the primary screen.
		/// </summary>
		private void InitializeComponent()
		{
			this.tmrInvalidate = new System.Windows.Forms.Timer();
			this.tmrSensorDisabled = new System.Windows.Forms.Timer();
			this.tmrPowerState = new System.Windows.Forms.Timer();
			this.tmrWrongMaths = new System.Windows.Forms.Timer();
			this.tmrClock = new System.Windows.Forms.Timer();
			this.tmrUpDown = new System.Windows.Forms.Timer();
			this.tmrContextMenu = new System.Windows.Forms.Timer();
			this.tmrFadeOut = new System.Windows.Forms.Timer();
			this.tmrFaceDown = new System.Windows.Forms.Timer();
			this.tmrClose = new System.Windows.Forms.Timer();
			this.tmrDoSnooze = new System.Windows.Forms.Timer();
			this.tmrWeather = new System.Windows.Forms.Timer();
			this.tmrFirstClose = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			//
			// tmrInvalidate
			//
			this.tmrInvalidate.Interval = MaxFramerateTime;
			this.tmrInvalidate.Tick += new System.EventHandler(this.tmrInvalidate_Tick);
			//
			// tmrSensorDisabled
			//
			this.tmrSensorDisabled.Interval = 5000;
			this.tmrSensorDisabled.Tick += new System.EventHandler(this.tmrSensorDisabled_Tick);
			//
			// tmrPowerState
			//
			this.tmrPowerState.Interval = 9000;
			this.tmrPowerState.Tick += new System.EventHandler(this.tmrPowerState_Tick);
			//
			// tmrWrongMaths
			//
			this.tmrWrongMaths.Interval = 2000;
			this.tmrWrongMaths.Tick += new System.EventHandler(this.tmrWrongMaths_Tick);
			//
			// tmrClock
			//
			this.tmrClock.Interval = 1000;
			this.tmrClock.Tick += new System.EventHandler(this.tmrClock_Tick);
			//
			// tmrUpDown
			//
			this.tmrUpDown.Interval = 800;
			this.tmrUpDown.Tick += new System.EventHandler(this.tmrUpDown_Tick);
			//
			// tmrContextMenu
			//
			this.tmrContextMenu.Interval = 800;
			this.tmrContextMenu.Tick += new System.EventHandler(this.tmrContextMenu_Tick);
			//
			// tmrFadeOut
			//
			this.tmrFadeOut.Interval = 250;
			this.tmrFadeOut.Tick += new System.EventHandler(this.tmrFadeOut_Tick);
			//
			// tmrFaceDown
			//
			this.tmrFaceDown.Tick += new System.EventHandler(this.tmrFaceDown_Tick);
			//
			// tmrClose
			//
			this.tmrClose.Interval = 1000;
			this.tmrClose.Tick += new System.EventHandler(this.tmrClose_Tick);
			//
			// tmrDoSnooze
			//
			this.tmrDoSnooze.Interval = 500;
			this.tmrDoSnooze.Tick += new System.EventHandler(this.tmrDoSnooze_Tick);
			//
			// tmrWeather
			//
			this.tmrWeather.Interval = 500;
			this.tmrWeather.Tick += new System.EventHandler(this.tmrWeather_Tick);
			//
			// tmrFirstClose
			//
			this.tmrFirstClose.Interval = 500;
			this.tmrFirstClose.Tick += new System.EventHandler(this.tmrFirstClose_Tick);
			//
			// frmMain
			//
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "frmMain";
			this.Text = "G-Alarm";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			// Without a window manager maximizing does not resize the window; the phone's screen is all of it.
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Bounds = Screen.PrimaryScreen.Bounds;

			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseUp);
			this.LostFocus += new System.EventHandler(this.frmMain_LostFocus);
			this.Activated += new System.EventHandler(this.frmMain_Activated);
			this.GotFocus += new System.EventHandler(this.frmMain_GotFocus);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyUp);
			this.Resize += new System.EventHandler(this.frmMain_Resize);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseMove);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyDown);
			this.ResumeLayout(false);
		}
	}
}
