/*
 * Keeps one TAPI session and one open cellular line, held in hLineApp and hLine, and reads or sets
 * that line's equipment state. Initialize must run before the other calls. Shutdown closes both
 * handles and zeroes them, so Initialize can run again. Toggling reads the current level first and
 * then sets the other one.
 */
using System;
using System.Runtime.InteropServices;

namespace GAlarm
{
	/// <summary>
	/// Switches the phone radio through TAPI: the cellular line's equipment state is minimum in
	/// flight mode (radio off) and full with the phone on.
	/// </summary>
	public class FlightMode
	{
		const int LINEEQUIPSTATE_MINIMUM = 1;
		const int LINEEQUIPSTATE_FULL = 5;
		const int LINEINITIALIZEEXOPTION_USEEVENT = 2;
		const int LINECALLPRIVILEGE_NONE = 1;
		const int LINEMEDIAMODE_INTERACTIVEVOICE = 4;
		const int TAPI_API_VERSION = 0x00020000;

		struct LINEINITIALIZEEXPARAMS
		{
			public int dwTotalSize;
			public int dwNeededSize;
			public int dwUsedSize;
			public int dwOptions;
			public IntPtr hEvent;
			public int dwCompletionKey;
		}

		[DllImport("coredll.dll")]
		static extern int lineInitializeEx(out IntPtr hLineApp, IntPtr hInstance, IntPtr lpfnCallback, string lpszFriendlyAppName, out int lpdwNumDevs, ref int lpdwAPIVersion, ref LINEINITIALIZEEXPARAMS lpLineInitializeExParams);

		[DllImport("coredll.dll")]
		static extern int lineOpen(IntPtr hLineApp, int dwDeviceID, out IntPtr lphLine, int dwAPIVersion, int dwExtVersion, IntPtr dwCallbackInstance, int dwPrivileges, int dwMediaModes, IntPtr lpCallParams);

		[DllImport("coredll.dll")]
		static extern int lineClose(IntPtr hLine);

		[DllImport("coredll.dll")]
		static extern int lineShutdown(IntPtr hLineApp);

		[DllImport("cellcore.dll")]
		static extern int lineGetEquipmentState(IntPtr hLine, out int lpdwFunctionalityLevel, out int lpdwRadioSupport);

		[DllImport("cellcore.dll")]
		static extern int lineSetEquipmentState(IntPtr hLine, int dwFunctionalityLevel);

		private IntPtr hLineApp = IntPtr.Zero;
		private IntPtr hLine = IntPtr.Zero;

		/// <summary>
		/// Opens the cellular line: the first line that reports an equipment state.
		/// </summary>
		public void Initialize()
		{
			LINEINITIALIZEEXPARAMS p = new LINEINITIALIZEEXPARAMS();
			p.dwTotalSize = Marshal.SizeOf(p);
			// With the event option, TAPI signals through an event handle instead of a callback,
			// so no callback is passed.
			p.dwOptions = LINEINITIALIZEEXOPTION_USEEVENT;
			// version goes in as the requested API version and comes back as the one granted,
			// which lineOpen then uses.
			int devices, version = TAPI_API_VERSION;
			if (lineInitializeEx(out hLineApp, IntPtr.Zero, IntPtr.Zero, "G-Alarm", out devices, ref version, ref p) != 0)
				return;

			for (int i = 0; i < devices; i++)
			{
				int level, support;
				// Each attempt overwrites hLine. A line that opens but reports no equipment state
				// is closed and the search moves on, and if no line qualifies, hLine ends as zero.
				if (lineOpen(hLineApp, i, out hLine, version, 0, IntPtr.Zero, LINECALLPRIVILEGE_NONE, LINEMEDIAMODE_INTERACTIVEVOICE, IntPtr.Zero) != 0)
					continue;
				if (lineGetEquipmentState(hLine, out level, out support) == 0)
					return;
				lineClose(hLine);
			}
			hLine = IntPtr.Zero;
		}

		/// <summary>
		/// 1 while the radio is off, else 0 (also when the line cannot tell).
		/// </summary>
		public int IsFlightMode()
		{
			int level, support;
			if (lineGetEquipmentState(hLine, out level, out support) != 0)
				return 0;
			return level == LINEEQUIPSTATE_MINIMUM ? 1 : 0;
		}

		public void ToggleFlightMode()
		{
			// A line that cannot report its state counts as not in flight mode, so the toggle then
			// turns the radio off.
			if (IsFlightMode() == 1)
				EnablePhone();
			else
				lineSetEquipmentState(hLine, LINEEQUIPSTATE_MINIMUM);
		}

		public void EnablePhone()
		{
			lineSetEquipmentState(hLine, LINEEQUIPSTATE_FULL);
		}

		public void Shutdown()
		{
			if (hLine != IntPtr.Zero) lineClose(hLine);
			if (hLineApp != IntPtr.Zero) lineShutdown(hLineApp);
			hLine = IntPtr.Zero;
			hLineApp = IntPtr.Zero;
		}
	}
}
