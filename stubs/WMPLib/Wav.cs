// Part of the WMPLib and player stand-ins: how long a sound file plays, read from its RIFF/WAVE
// header (data bytes / bytes per second); 0 when the file does not tell. A missing file throws.
using System;
using System.IO;

static class Wav
{
	public static double Seconds(string file)
	{
		using (BinaryReader r = new BinaryReader(File.OpenRead(file)))
		{
			try
			{
				if (new string(r.ReadChars(4)) != "RIFF") return 0;
				r.ReadInt32();
				if (new string(r.ReadChars(4)) != "WAVE") return 0;
				int rate = 0;
				while (true)
				{
					string id = new string(r.ReadChars(4));
					int size = r.ReadInt32();
					if (id == "data") return rate > 0 ? (double)size / rate : 0;
					byte[] chunk = r.ReadBytes(size + (size & 1));
					if (id == "fmt " && size >= 12) rate = BitConverter.ToInt32(chunk, 8);
				}
			}
			catch (EndOfStreamException)
			{
				return 0;
			}
		}
	}
}
