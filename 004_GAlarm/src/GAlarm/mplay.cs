using System;
using System.Net.Sockets;
using System.Threading;
using System.Globalization;

namespace GAlarm
{
	public class mplay : IDisposable
	{

#region Attributes
		private const int MaxTries = 5;
		private ANetworkClient client;

		private Thread SendThread;
		private bool IsSending;
		private bool SuccessfulSend;

		private string SendCommand = "";
		private string SendRetVal = "";
#endregion


		~mplay()
		{
			// Sent from the finalizer's own thread: Mono makes no new thread once it shuts down.
			DoFastSend("fast_exit");
		}


		public void Dispose()
		{
			// Sent before the connection is closed; the finalizer has nothing left to send.
			DoFastSend("fast_exit");
			if (this.client != null) this.client.Socket.Close();
			GC.SuppressFinalize(this);
		}


		public int Volume
		{
			get
			{
				string RetVal = "0";
				Send("volume", ref RetVal);
				try
				{
					// An empty or non-numeric reply, including after a failed send, yields 0.
					return Convert.ToInt32(RetVal);
				}
				catch
				{
					return 0;
				}
			}
			set
			{
				FastSend("volume=" + value);
			}
		}


		public void Next()
		{
			// Unlike the other commands, a failed skip throws.
			if (! Send("next"))
			{
				throw new Exception();
			}
		}


		public void Pause()
		{
			Send("pause");
		}


		public void Previous()
		{
			Send("previous");
		}


		public void Stop()
		{
			Send("stop");
		}


		public void AddSong(string File)
		{
			Send("addfile=" + File);
		}


		public bool Playing
		{
			get
			{
				string RetVal = "False";
				Send("playing", ref RetVal);

				try
				{
					return Convert.ToBoolean(RetVal);
				}
				catch
				{
					return false;
				}
			}
		}


		public bool Stopped
		{
			get
			{
				string RetVal = "False";
				Send("stopped", ref RetVal);

				try
				{
					return Convert.ToBoolean(RetVal);
				}
				catch
				{
					return false;
				}
			}
		}


		public bool Paused
		{
			get
			{
				string RetVal = "False";
				Send("paused", ref RetVal);

				try
				{
					return Convert.ToBoolean(RetVal);
				}
				catch
				{
					return false;
				}
			}
		}


		public bool Shuffle
		{
			set
			{
				FastSend("shuffle=" + value);
			}
		}


		public int PauseSleep
		{
			set
			{
				FastSend("pausetime=" + value);
			}
		}


		public string CurrentPositionString
		{
			get
			{
				bool b = true;

				try
				{
					string RetVal = "";
					b = Send("currentsong", ref RetVal);

					if (RetVal.ToLower() == "stopped")
					{
						RetVal = "";
					}

					Functions.DisplayTrack(RetVal);
				}
				catch
				{

				}

				// If the track query failed, the position is not queried.
				if (! b)
				{
					return "0:00";
				}


				string RetVal2 = "0";
				Send("position", ref RetVal2);

				try
				{
					// Seconds are rounded to nearest, e.g. 83.6 becomes 84 and shows "1:24"; the
					// invariant culture makes "." the decimal separator.
					System.TimeSpan ts = new System.TimeSpan(0, 0, (int) (Convert.ToDouble(RetVal2, CultureInfo.InvariantCulture) + 0.5));

					return ts.Minutes + ":" + ts.Seconds.ToString("00");
				}
				catch
				{
					return "0:00";
				}
			}
		}


		public string SongDurationString
		{
			get
			{
				string RetVal = "0";
				Send("duration", ref RetVal);

				try
				{
					System.TimeSpan ts = new System.TimeSpan(0, 0, (int) (Convert.ToDouble(RetVal, CultureInfo.InvariantCulture) + 0.5));

					return ts.Minutes + ":" + ts.Seconds.ToString("00");
				}
				catch
				{
					return "0:00";
				}
			}
		}


		public bool Send(string Command)
		{
			string RetVal = "";
			return Send(Command, ref RetVal);
		}


		private void FastSend(string Command)
		{
			// The "fast_" prefix marks commands that get no reply. Each thread gets its own command,
			// so that two quick ones (Shuffle, then PauseSleep) both go out.
			Thread FastThread = new Thread(new ParameterizedThreadStart(this.DoFastSend));
			FastThread.Start("fast_" + Command);
		}

#region Thread_DoFastSend
		private void DoFastSend(object FastSendCommand)
		{
			while (IsSending)
			{
				Thread.Sleep(100);
			}

			// Fast commands are fire-and-forget: no reply is read, and they are dropped if no
			// connection has been made yet.
			if (this.client != null)
			{
				try
				{
					this.client.Send((string)FastSendCommand);
				}
				catch
				{
				}
			}
		}
#endregion

#region Thread_DoSend
		public bool Send(string Command, ref string RetVal)
		{
			try
			{
				// Only one command is in flight at a time, since the worker reports back through
				// shared fields.
				while (this.IsSending)
				{
					Thread.Sleep(100);
				}

				// Just to be sure
				if (this.SendThread != null)
				{
					this.SendThread.Abort();
					this.SendThread = null;
				}

				// Send the command
				this.SendCommand = Command;
				this.IsSending = true;
				this.SendThread = new Thread(new ThreadStart(this.DoSend));
				this.SendThread.Start();

				int StartTime = System.Environment.TickCount;
				// Waits at most 2500 ms for the worker; past that the worker is aborted, the
				// connection closed so that a late reply is not read as the next command's, and the
				// call reports failure with an empty reply.
				while (this.IsSending && System.Environment.TickCount - StartTime < 2500)
				{
					Thread.Sleep(50);
				}

				if (this.IsSending)
				{
					// Abort

					this.SendThread.Abort();
					this.SendThread = null;
					if (this.client != null) this.client.Socket.Close();
					this.SuccessfulSend = false;
					this.IsSending = false;
					this.SendRetVal = "";
				}

				RetVal = this.SendRetVal;
				return this.SuccessfulSend;
			}
			catch
			{
				return false;
			}
		}


		private void DoSend()
		{
			int Tries = 0;
			bool Successful = false;

			// Connect if no connection available: none yet, or the player broke or closed it (with
			// no command pending, a connection turns readable when the player closes it)
			if (this.client == null || ! this.client.Socket.Connected || this.client.Socket.Poll(0, SelectMode.SelectRead))
			{
				// Connects to the player on loopback port 10717, with the same retry pacing; the
				// broken connection is closed first.
				if (this.client != null) this.client.Socket.Close();
				while (Tries < MaxTries && ! Successful)
				{
					// Each attempt has its own socket, closed when the attempt fails.
					Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					try
					{
						// Connect
						System.Net.IPEndPoint endpoint = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 10717);
						socket.Connect(endpoint);
						this.client = new ANetworkClient(socket);
						Successful = true; 
					}
					catch
					{
						socket.Close();
						Thread.Sleep(1000);
						Tries++;
						Successful = false;
					}
				}
			}
			else
			{
				Successful = true;
			}

			if (! Successful)
			{
				this.SuccessfulSend = false;
				this.IsSending = false;
				return;
			}


			// Send the command
			Tries = 0;
			Successful = false;

			// Each failed attempt sleeps 1 s, so the caller's 2500 ms limit usually aborts this
			// thread after about three attempts rather than five.
			while (Tries < MaxTries && ! Successful)
			{
				try
				{
					this.client.Send(this.SendCommand);

					// Wait for the return value
					byte[] data = new byte[2048];
					string streamdata = "";
					// A single Receive of up to 2048 bytes is taken as the whole reply; newlines
					// are then stripped.
					int L = this.client.Socket.Receive(data, data.Length, SocketFlags.None);
					streamdata += System.Text.Encoding.UTF8.GetString(data, 0, L);
					this.SendRetVal = streamdata.Replace("\n", "");
					Successful = true;
				}
				catch
				{
					Thread.Sleep(1000);
					Tries++;
					Successful = false;
				}
			}


			this.SuccessfulSend = Successful;
			this.IsSending = false;
		}
#endregion

	}

}
