using System;

namespace Sensors
{
	public static class GSensorFactory
	{
		/// <summary>
		/// Returns null when the phone has no G-sensor that can be read.
		/// </summary>
		public static IGSensor CreateGSensor()
		{
			try{return SamsungGSensor.Create();}catch(Exception){}
			return null;
		}
	}
}
