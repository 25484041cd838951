// Stand-in for Windows Media Player's COM interop (WMPLib), with only the members GAlarmScreen's
// WMPlayer uses. No sound is output: a song "plays" for as long as its file says (the WAV header;
// any other file plays until it is stopped), and the play state follows the time that has passed.
using System;
using System.Diagnostics;
using System.IO;

namespace WMPLib
{
	public enum WMPPlayState
	{
		wmppsUndefined = 0, wmppsStopped = 1, wmppsPaused = 2, wmppsPlaying = 3, wmppsBuffering = 6,
		wmppsMediaEnded = 8, wmppsLast = 12
	}

	public interface WindowsMediaPlayer
	{
		string URL { set; }
		WMPPlayState playState { get; }
		IWMPControls controls { get; }
		IWMPSettings settings { get; }
		void close();
	}

	public class WindowsMediaPlayerClass : WindowsMediaPlayer
	{
		private string url = "";
		private IWMPControls ctl = new IWMPControls();
		private IWMPSettings set = new IWMPSettings();

		// Opening a file reads its length; a file that cannot be opened throws.
		public string URL
		{
			set
			{
				ctl.stop();
				ctl.currentItem = new IWMPMedia(Wav.Seconds(value));
				url = value;
				if (set.autoStart)
					ctl.play();
			}
		}

		public WMPPlayState playState { get { return url == "" ? WMPPlayState.wmppsUndefined : ctl.State; } }
		public IWMPControls controls { get { return ctl; } }
		public IWMPSettings settings { get { return set; } }

		public void close()
		{
			ctl.stop();
			url = "";
		}
	}

	public class IWMPMedia
	{
		internal double duration;

		internal IWMPMedia(double seconds)
		{
			duration = seconds;
		}

		public string durationString { get { return IWMPControls.MinSec(duration); } }
	}

	public class IWMPControls
	{
		public IWMPMedia currentItem = new IWMPMedia(0);
		private WMPPlayState state = WMPPlayState.wmppsStopped;
		private Stopwatch clock = new Stopwatch();

		// A song with a known length has ended once that much playing time has passed.
		internal WMPPlayState State
		{
			get
			{
				if (state == WMPPlayState.wmppsPlaying && currentItem.duration > 0 && clock.Elapsed.TotalSeconds >= currentItem.duration)
				{
					clock.Reset();
					state = WMPPlayState.wmppsMediaEnded;
				}
				return state;
			}
		}

		public string currentPositionString { get { return MinSec(State == WMPPlayState.wmppsMediaEnded ? 0 : clock.Elapsed.TotalSeconds); } }

		public void play()
		{
			if (State == WMPPlayState.wmppsPlaying) return;
			state = WMPPlayState.wmppsPlaying;
			clock.Start();
		}

		public void pause()
		{
			if (State != WMPPlayState.wmppsPlaying) return;
			clock.Stop();
			state = WMPPlayState.wmppsPaused;
		}

		public void stop()
		{
			clock.Reset();
			state = WMPPlayState.wmppsStopped;
		}

		internal static string MinSec(double seconds)
		{
			int s = (int)seconds;
			return (s / 60).ToString("00") + ":" + (s % 60).ToString("00");
		}
	}

	public class IWMPSettings
	{
		public bool autoStart = true;
		private int vol = 100;
		private bool loop = false;

		public int volume
		{
			get { return vol; }
			set { vol = Math.Max(0, Math.Min(100, value)); }
		}

		public void setMode(string mode, bool value)
		{
			if (mode == "loop") loop = value;
		}

		public bool getMode(string mode)
		{
			return mode == "loop" && loop;
		}
	}
}
