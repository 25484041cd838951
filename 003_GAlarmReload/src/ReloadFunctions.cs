/*
 * Wraps the coredll user notification calls in managed types for the reload program. Callers list
 * handles with GetUserNotificationHandles, read each one with GetUserNotification, remove one with
 * ClearUserNotification and create one with SetUserNotification, and handles cross the boundary as
 * int. The private CE_ structs mirror the native layouts. The public classes carry only the parts
 * this program reads or sets, and times are converted between SystemTime and DateTime at
 * whole-second precision.
 */
using System;
using System.Runtime.InteropServices;

namespace GAlarmReload
{
	/// <summary>
	/// The system notification calls of coredll: a notification starts an application with its
	/// arguments at a time or on an event.
	/// </summary>
	public class ReloadFunctions {
		/// <summary>
		/// The folder that holds GAlarmScreen.exe.
		/// </summary>
		public static string GAlarmStartupPath = @"\Application Data\syvarel\G-Alarm";

		/// <summary>
		/// The values are the native CNT_ codes and go straight into dwType, so they must not be
		/// renumbered.
		/// </summary>
		public enum NotificationType {
			Event = 1,
			Time = 2,
			Period = 3,
			ClassicTime = 4
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SystemTime {
			public short Year;
			public short Month;
			public short DayOfWeek;
			public short Day;
			public short Hour;
			public short Minute;
			public short Second;
			public short Millisecond;

			/// <summary>
			/// The day of the week is worked out from the date, so an impossible date such as 31
			/// February throws here.
			/// </summary>
			public SystemTime(short year, short month, short day, short hour, short minute, short second) {
				Year = year;
				Month = month;
				DayOfWeek = (short)new DateTime(year, month, day).DayOfWeek;
				Day = day;
				Hour = hour;
				Minute = minute;
				Second = second;
				Millisecond = 0;
			}

			/// <summary>
			/// Day of week and milliseconds are dropped; the cast throws when the fields do not
			/// form a valid date, for example a zeroed time.
			/// </summary>
			public static explicit operator DateTime(SystemTime st) {
				return new DateTime(st.Year, st.Month, st.Day, st.Hour, st.Minute, st.Second);
			}
		}

		public class UserNotificationTrigger {
			public NotificationType Type;
			public string Application;
			public string Arguments;
			public DateTime StartTime;
		}

		/// <summary>
		/// No dialog, sound or light: the notification only starts its application.
		/// </summary>
		public class UserNotification {
		}

		public class UserNotificationInfoHeader {
			public UserNotificationTrigger UserNotificationTrigger;
		}

		/// <summary>
		/// Field order and string marshalling follow the native trigger struct; dwSize must hold
		/// its marshalled size before the call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct CE_NOTIFICATION_TRIGGER {
			public int dwSize;
			public int dwType;
			public int dwEvent;
			public string lpszApplication;
			public string lpszArguments;
			public SystemTime stStartTime;
			public SystemTime stEndTime;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct CE_USER_NOTIFICATION {
			public int ActionFlags;
			public string pwszDialogTitle;
			public string pwszDialogText;
			public string pwszSound;
			public int nMaxSound;
			public int dwReserved;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct CE_NOTIFICATION_INFO_HEADER {
			public IntPtr hNotification;
			public int dwStatus;
			public IntPtr pcent;
			public IntPtr pceun;
		}

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool CeGetUserNotificationHandles(IntPtr[] rghNotifications, int cHandles, out int pcHandlesNeeded);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool CeGetUserNotification(IntPtr hNotification, int cBufferSize, out int pcBytesNeeded, IntPtr pBuffer);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool CeClearUserNotification(IntPtr hNotification);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern IntPtr CeSetUserNotificationEx(IntPtr hNotification, ref CE_NOTIFICATION_TRIGGER pcnt, ref CE_USER_NOTIFICATION pceun);

		public static int[] GetUserNotificationHandles() {
			int needed = 0;
			// The first call, with no array, only reports how many handles exist; the second fills
			// an array of that size. With no notifications the second call is skipped and an empty
			// array results.
			CeGetUserNotificationHandles(null, 0, out needed);
			IntPtr[] handles = new IntPtr[needed];
			if (needed > 0 && !CeGetUserNotificationHandles(handles, needed, out needed)) {
				return new int[0];
			}
			int[] result = new int[handles.Length];
			for (int i = 0; i < handles.Length; i++) {
				result[i] = handles[i].ToInt32();
			}
			return result;
		}

		/// <summary>
		/// The notification's trigger, or null when there is no such notification.
		/// </summary>
		public static UserNotificationInfoHeader GetUserNotification(int handle) {
			int needed = 0;
			// Same two-step pattern: a zero-size call learns the buffer size, and zero means there
			// is no such handle.
			CeGetUserNotification(new IntPtr(handle), 0, out needed, IntPtr.Zero);
			if (needed == 0) {
				return null;
			}
			IntPtr buffer = Marshal.AllocHGlobal(needed);
			try {
				if (!CeGetUserNotification(new IntPtr(handle), needed, out needed, buffer)) {
					return null;
				}
				CE_NOTIFICATION_INFO_HEADER header = (CE_NOTIFICATION_INFO_HEADER)Marshal.PtrToStructure(buffer, typeof(CE_NOTIFICATION_INFO_HEADER));
				UserNotificationInfoHeader info = new UserNotificationInfoHeader();
				// Everything needed is copied out of the native buffer before finally frees it; a
				// header without a trigger yields an info whose trigger is null.
				if (header.pcent != IntPtr.Zero) {
					CE_NOTIFICATION_TRIGGER cent = (CE_NOTIFICATION_TRIGGER)Marshal.PtrToStructure(header.pcent, typeof(CE_NOTIFICATION_TRIGGER));
					info.UserNotificationTrigger = new UserNotificationTrigger();
					info.UserNotificationTrigger.Type = (NotificationType)cent.dwType;
					info.UserNotificationTrigger.Application = cent.lpszApplication;
					info.UserNotificationTrigger.Arguments = cent.lpszArguments;
					info.UserNotificationTrigger.StartTime = (DateTime)cent.stStartTime;
				}
				return info;
			} finally {
				Marshal.FreeHGlobal(buffer);
			}
		}

		public static bool ClearUserNotification(int handle) {
			return CeClearUserNotification(new IntPtr(handle));
		}

		public static int SetUserNotification(UserNotificationTrigger trigger, UserNotification notification) {
			CE_NOTIFICATION_TRIGGER cent = new CE_NOTIFICATION_TRIGGER();
			cent.dwSize = Marshal.SizeOf(typeof(CE_NOTIFICATION_TRIGGER));
			cent.dwType = (int)trigger.Type;
			cent.lpszApplication = trigger.Application;
			cent.lpszArguments = trigger.Arguments;
			// Only whole seconds carry over, and the end time repeats the start.
			cent.stStartTime = new SystemTime((short)trigger.StartTime.Year, (short)trigger.StartTime.Month, (short)trigger.StartTime.Day, (short)trigger.StartTime.Hour, (short)trigger.StartTime.Minute, (short)trigger.StartTime.Second);
			cent.stEndTime = cent.stStartTime;
			CE_USER_NOTIFICATION ceun = new CE_USER_NOTIFICATION();
			// A zero handle asks for a new notification; the all-zero user notification sets no
			// action flags, and the result is the new handle, or 0 on failure.
			return CeSetUserNotificationEx(IntPtr.Zero, ref cent, ref ceun).ToInt32();
		}
	}
}
