// Stand-in for the phone's media player that GAlarmScreen's mplay remote-controls: it listens on
// 127.0.0.1:10717, takes one UTF-8 command a line and answers each with one line, except commands
// starting "fast_", which get no answer. It keeps a playlist and plays it in order or shuffled, with
// a pause between songs, but outputs no sound: a song lasts as long as its WAV header says, and a
// file that does not tell its length plays until it is skipped or stopped.
//   addfile=<path>  next  previous  pause (toggles play/pause)  stop  exit
//   playing / paused / stopped -> True|False    volume[=0..100] -> volume
//   shuffle=True|False  pausetime=<seconds>  currentsong -> path or "stopped"
//   position / duration -> seconds (0 when unknown)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class MediaPlayer
{
	static readonly object Lock = new object();
	static List<string> Files = new List<string>();
	static List<int> Order = new List<int>();	// the play order, as indexes into Files
	static int Pos = -1;				// the current song's place in Order
	static bool Shuffle;
	static double PauseTime;			// seconds between two songs
	static int Volume = 100;
	static string State = "stopped";		// "playing", "paused" or "stopped"
	static double Duration;				// of the current song, 0 when unknown
	static double Offset;				// playing time carried over into the current song
	static Stopwatch Clock = new Stopwatch();	// playing time since the song started or resumed
	static Random Rnd = new Random();
	static CultureInfo Inv = CultureInfo.InvariantCulture;
	static TcpListener Listener = new TcpListener(IPAddress.Loopback, 10717);

	static void Main()
	{
		Listener.Start();
		while (true)
		{
			TcpClient c = Listener.AcceptTcpClient();
			new Thread(() => Serve(c)) { IsBackground = true }.Start();
		}
	}

	static void Serve(TcpClient c)
	{
		try
		{
			NetworkStream s = c.GetStream();
			StreamReader r = new StreamReader(s, new UTF8Encoding(false));
			string line;
			while ((line = r.ReadLine()) != null)
			{
				string reply;
				lock (Lock)
					reply = Do(line.StartsWith("fast_") ? line.Substring(5) : line);
				if (line.StartsWith("fast_"))
					continue;
				byte[] b = Encoding.UTF8.GetBytes(reply + "\n");
				s.Write(b, 0, b.Length);
			}
		}
		catch (IOException)
		{
		}
		c.Close();
	}

	static string Do(string line)
	{
		int eq = line.IndexOf('=');
		string cmd = eq < 0 ? line : line.Substring(0, eq);
		string arg = eq < 0 ? "" : line.Substring(eq + 1);
		Update();
		try
		{
			switch (cmd)
			{
				case "addfile":
					Files.Add(arg);
					Order.Insert(Shuffle ? Rnd.Next(Pos + 1, Order.Count + 1) : Order.Count, Files.Count - 1);
					return "ok";
				case "next":
					Go(Pos + 1, 0);
					return "ok";
				case "previous":
					Go(Math.Max(Pos - 1, 0), 0);
					return "ok";
				case "pause":
					if (State == "playing")
					{
						Clock.Stop();
						State = "paused";
					}
					else if (State == "paused")
					{
						Clock.Start();
						State = "playing";
					}
					else
						Go(Math.Max(Pos, 0), 0);
					return "ok";
				case "stop":
					State = "stopped";
					Clock.Reset();
					Offset = 0;
					return "ok";
				case "playing":
				case "paused":
				case "stopped":
					return (State == cmd).ToString();
				case "volume":
					if (arg != "")
						Volume = Math.Max(0, Math.Min(100, Convert.ToInt32(arg)));
					return Volume.ToString();
				case "shuffle":
					Shuffle = Convert.ToBoolean(arg);
					Reorder(Pos + 1);
					return "ok";
				case "pausetime":
					PauseTime = Convert.ToDouble(arg, Inv);
					return "ok";
				case "currentsong":
					return State == "stopped" || Pos < 0 ? "stopped" : Files[Order[Pos]];
				case "position":
					return (State == "stopped" ? 0 : Duration > 0 ? Math.Min(Played(), Duration) : Played()).ToString(Inv);
				case "duration":
					return Duration.ToString(Inv);
				case "exit":
					Listener.Stop();
					Environment.Exit(0);
					break;
			}
			return "unknown command";
		}
		catch (FormatException)
		{
			return "bad value";
		}
	}

	static double Played()
	{
		return Offset + Clock.Elapsed.TotalSeconds;
	}

	// Songs that have ended while nobody asked: after each one and the pause, the next one starts.
	static void Update()
	{
		while (State == "playing" && Duration > 0 && Played() >= Duration + PauseTime)
			Go(Pos + 1, Played() - Duration - PauseTime);
	}

	// Starts the song at place p in the order (past the end: the first, of a new shuffled round).
	static void Go(int p, double played)
	{
		if (Files.Count == 0)
			return;
		if (p >= Order.Count)
		{
			p = 0;
			Reorder(0);
		}
		Pos = p;
		try
		{
			Duration = Wav.Seconds(Files[Order[Pos]]);
		}
		catch (IOException)
		{
			Duration = 0;
		}
		State = "playing";
		Offset = played;
		Clock.Restart();
	}

	// Shuffled: the songs from place p on get a random order. In order: the playlist order, the
	// current song kept.
	static void Reorder(int p)
	{
		if (Shuffle)
		{
			for (int i = Order.Count - 1; i > p; i--)
			{
				int j = Rnd.Next(p, i + 1), t = Order[i];
				Order[i] = Order[j];
				Order[j] = t;
			}
			return;
		}
		int cur = Pos >= 0 ? Order[Pos] : -1;
		Order.Sort();
		Pos = cur;
	}
}
