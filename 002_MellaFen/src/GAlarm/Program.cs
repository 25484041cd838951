using System;
using System.Windows.Forms;

namespace GAlarm
{
	static class Program
	{
		#region PFPFUNCTIONS
		[MTAThread]
		static void Main(string[] args)
		{
			// Exactly one argument, the alarm ID, is expected; any other count exits without
			// showing a form.
			if (args.Length == 1)
			{
				// A non-numeric argument makes Convert.ToInt64 throw before the form opens. An alarm
				// that cannot be read leaves the form disposed, and no window opens.
				GAlarm.PopupForm frm = new GAlarm.PopupForm(Convert.ToInt64(args[0]));
				if (!frm.IsDisposed) Application.Run(frm);
			}
		}
		#endregion
	}
}
