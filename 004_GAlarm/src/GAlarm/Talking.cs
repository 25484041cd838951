using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace GAlarm
{
	/// <summary>
	/// The speaking clock. A talker is a folder of recorded clips, one WAV file per word
	/// ("itis.wav", "7.wav", "oclock.wav" ...), read one after the other.
	/// </summary>
	public class Talking
	{
		public delegate void ReadStartHandler();
		public event ReadStartHandler ReadStart;
		public delegate void ReadStopHandler();
		public event ReadStopHandler ReadStop;

		/// <summary>
		/// The folder of the talker that reads.
		/// </summary>
		public static string Directory = "";

		const int SND_SYNC = 0x0;
		const int SND_NODEFAULT = 0x2;
		const int SND_FILENAME = 0x20000;

		[DllImport("coredll.dll")]
		static extern bool PlaySound(string pszSound, IntPtr hmod, int fdwSound);

		private volatile bool stopped;

		/// <summary>
		/// Plays the clip of each word of the text in turn; a word without a clip is left out.
		/// Returns when all is read or Stop is called.
		/// </summary>
		public void Read(string text)
		{
			stopped = false;
			if (ReadStart != null) ReadStart();
			try
			{
				foreach (string word in text.Split(' '))
				{
					if (stopped) break;
					if (word.Length == 0) continue;

					string clip = Directory + "\\" + word + ".wav";
					if (File.Exists(clip))
						PlaySound(clip, IntPtr.Zero, SND_FILENAME | SND_SYNC | SND_NODEFAULT);
				}
			}
			finally
			{
				if (ReadStop != null) ReadStop();
			}
		}

		public void Stop()
		{
			stopped = true;
			PlaySound(null, IntPtr.Zero, 0);
		}
	}

	partial class Functions
	{
		/// <summary>
		/// The talkers installed in the "talking" folder beside the program, one folder each. For
		/// each: its folder, then the lines of its info.txt (such as "format=itis |hours24| oclock").
		/// </summary>
		public static ArrayList GetInstalledTalkers()
		{
			ArrayList talkers = new ArrayList();
			string root = StartupPath + "\\talking";
			if (!System.IO.Directory.Exists(root)) return talkers;

			foreach (string dir in System.IO.Directory.GetDirectories(root))
			{
				ArrayList talker = new ArrayList();
				string folder = root + "\\" + Path.GetFileName(dir);
				talker.Add(folder);
				if (File.Exists(folder + "\\info.txt"))
					talker.AddRange(File.ReadAllLines(folder + "\\info.txt"));
				talkers.Add(talker);
			}
			return talkers;
		}
	}
}
