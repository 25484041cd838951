using System;

namespace GAlarm
{
	partial class Functions
	{
		/// <summary>
		/// Shows a song in the media panel: a path by its file name without the extension, a
		/// title as it is, "" clears.
		/// </summary>
		public static void DisplayTrack(string Track)
		{
			int i = Track.LastIndexOfAny(new char[] { '\\', '/' });
			if (i >= 0)
			{
				Track = Track.Substring(i + 1);
				if (Track.LastIndexOf('.') > 0)
					Track = Track.Substring(0, Track.LastIndexOf('.'));
			}
			Variables.CurrentSong = Track;
		}
	}
}
