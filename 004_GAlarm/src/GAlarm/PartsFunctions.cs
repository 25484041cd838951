using System;
using System.IO;
using System.Reflection;

namespace GAlarm
{
	/// <summary>
	/// For the parts alone: the two Functions members they use, until the screen links 002's
	/// Functions.cs, which has both. Drop this file then.
	/// </summary>
	partial class Functions
	{
		public static string StartupPath
		{
			get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
		}

		public static DateTime Now()
		{
			return DateTime.UtcNow.ToLocalTime();
		}
	}
}
