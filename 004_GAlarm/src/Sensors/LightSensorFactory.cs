/*
 * Tries two sensor types in order and returns the first one created without error, or null.
 */
using System;

namespace Sensors
{
	public static class LightSensorFactory
	{
		public static ILightSensor CreateLightSensor()
		{
			try{return SamsungLightSensor.Create();}catch(Exception){}
			try{return HTCLightSensor.Create();}catch(Exception){}
			return null;
		}
	}
}
