/*
 * Turns the display on or off by sending one power-state request to the display driver through a
 * screen device context.
 */
using System;
using System.Runtime.InteropServices;

namespace GAlarm
{
	/// <summary>
	/// Switches the display on and off with the display driver's power management escape.
	/// </summary>
	public static class DisplayCtrl
	{
		const int SETPOWERMANAGEMENT = 6147;
		const int VideoPowerOn = 1;
		const int VideoPowerOff = 4;

		struct VIDEO_POWER_MANAGEMENT
		{
			public int Length;
			public int DPMSVersion;
			public int PowerState;
		}

		[DllImport("coredll.dll")]
		static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("coredll.dll")]
		static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("coredll.dll")]
		static extern int ExtEscape(IntPtr hdc, int nEscape, int cbInput, ref VIDEO_POWER_MANAGEMENT lpszInData, int cbOutput, IntPtr lpszOutData);

		public static void PowerOn()
		{
			SetPower(VideoPowerOn);
		}

		public static void PowerOff()
		{
			SetPower(VideoPowerOff);
		}

		private static void SetPower(int state)
		{
			VIDEO_POWER_MANAGEMENT vpm = new VIDEO_POWER_MANAGEMENT();
			// The escape reads its input size from Length, so the struct's marshalled size is
			// stored first.
			vpm.Length = Marshal.SizeOf(vpm);
			vpm.DPMSVersion = 1;
			vpm.PowerState = state;
			// A null window asks for the whole screen's context, which is released again straight
			// after the request.
			IntPtr hdc = GetDC(IntPtr.Zero);
			ExtEscape(hdc, SETPOWERMANAGEMENT, vpm.Length, ref vpm, 0, IntPtr.Zero);
			ReleaseDC(IntPtr.Zero, hdc);
		}
	}
}
