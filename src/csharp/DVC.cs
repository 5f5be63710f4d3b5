/*
 * Starts the default VibrateController for a duration given in seconds, and stops it on request.
 */
using System;
using Microsoft.Devices;

namespace GRExt
{
	public class DvcManager
	{
		public void startVibrate(double duration)
		{
			VibrateController.Default.Start(TimeSpan.FromSeconds(duration));
		}
		
		public void stopVibration()
		{
			VibrateController.Default.Stop();
		}
	}
}
