/*
 * Wraps the native SIM functions to ask whether the phone is PIN-locked and to unlock it with a
 * PIN. IsLocked and PIN each open their own handle with SimInitialize and release it with
 * SimDeinitialize before returning, so no handle is kept between calls. After a successful unlock,
 * PIN also switches the phone radio on through FlightMode.
 */
using System.Runtime.InteropServices;
using System.Threading;

namespace GAlarm
{
	public class SIM
	{
        // PIN Functions for WM devices

        public const int SIM_LOCKFACILITY_CNTRL = 0x0;				// Control Key
		public const int SIM_LOCKFACILITY_PH_SIM = 0x1;				// Lock - if change SIM
		public const int SIM_LOCKFACILITY_PH_FSIM = 0x2;			// 
		public const int SIM_LOCKFACILITY_SIM = 0x3;				// SIM PIN1
		public const int SIM_LOCKFACILITY_SIM_PIN2 = 0x4;			// SIM PIN2
		public const int SIM_LOCKFACILITY_SIM_FIXEDIALING = 0x5;	// 
		public const int SIM_LOCKFACILITY_NETWORKPERS = 0x6;		// NETWORK PIN
		public const int SIM_LOCKFACILITY_NETWORKSUBPERS = 0x7;		// 
		public const int SIM_LOCKFACILITY_SERVICEPROVPERS = 0x8;	// 
		public const int SIM_LOCKFACILITY_CORPPERS = 0x9;			// 


        [DllImport("cellcore.dll")]
		public static extern int SimInitialize (uint dwFlags, int lpfnCallBack, uint dwParam, ref int lphSim);

        [DllImport("cellcore.dll")]
		public static extern int SimDeinitialize (int hSim);

        [DllImport("cellcore.dll", SetLastError=true)]
		public static extern int SimSetLockingStatus (int hSim, uint dwLockingFacility, string lpszPassword, bool fEnabled);

        [DllImport("cellcore.dll")]
        public static extern int SimGetPhoneLockedState(int hSim, out uint lpdwLockedState);

        [DllImport("cellcore.dll", SetLastError=true)]
        public static extern int SimGetLockingStatus (int hSim, uint dwLockingFacility, ref string lpszPassword, ref bool fEnabled);

        [DllImport("cellcore.dll")]
		public static extern int SimUnlockPhone (int hSim, string lpszPassword, string lpszNewPin);

		/// <summary>
		/// Any failing SIM call yields false, so false means unlocked or unknown; only lock state 2
		/// yields true.
		/// </summary>
		public bool IsLocked()
		{
			int hSim = 0;

			//initialierer pin funktionaliteten
			int result = SimInitialize(0x0, 0, 0, ref hSim);
			if(result != 0)	{
				return false;
			}

			//Finder enheden er låst
			uint pdwLockedState;
			result = SimGetPhoneLockedState(hSim, out pdwLockedState);
			if(result != 0)	{
				SimDeinitialize(hSim);
				return false;
			}

			//Afinitialierer pin funktionaliteten
			result = SimDeinitialize(hSim);

			if(pdwLockedState == 0x1) { 
				// Enheden er ulåst
				return false;
			} else if (pdwLockedState == 0x2) { 
				//Enheden er låst
				return true;
			}
		
		return false;

		}

		public bool PIN(string pin)
		{
			// The values -1 and 0 mean no PIN is set, and the method reports success without
			// touching the SIM.
			if (pin == "-1" || pin == "0")
				return true;

			int hSim = 0;

			int result = SimInitialize (0x0, 0, 0, ref hSim);

			if(result != 0)	{
				return false;
			}

			// Waits half a second after initializing before reading the lock state.
			Thread.Sleep(500);
			uint pdwLockedState;
			SimGetPhoneLockedState(hSim, out pdwLockedState);

			Debug.W("SIM", string.Format("Lockstate: {0}", pdwLockedState));
			// Any state other than 1 leads to an unlock attempt; a failed unlock releases the
			// handle and returns false.
			if(pdwLockedState != 0x1) {   
				// Enheden er låst, og vi gør et forsøg på at låse den op med pinkoden.
				result = SimUnlockPhone(hSim, pin, null);
				if(result != 0)	{
					SimDeinitialize(hSim);
					return false;
				}
				result = SimDeinitialize(hSim);
				
				// FlightMode is initialized, used and shut down in this order whenever the PIN
				// unlocks the phone.
				FlightMode flight = new FlightMode();
				flight.Initialize();
				flight.EnablePhone();
				flight.Shutdown();
			} else {
				SimDeinitialize(hSim);
			}

			// True here means the phone was already unlocked or the PIN was accepted.
			return true;
		}
	}
}
