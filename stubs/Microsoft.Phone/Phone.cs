// A plain stand-in for the Windows Phone that GRExt was written for (its SDK's Microsoft.Phone assembly),
// which these machines lack: only the members GRExt calls. Each keeps what it was last asked and prints
// one line saying what the phone does; the real phone's SDK takes its place on the phone.
using System;

namespace Microsoft.Devices
{
	public class VibrateController
	{
		public static VibrateController Default = new VibrateController();
		
		// the running vibration's length, zero once stopped
		public TimeSpan Duration = TimeSpan.Zero;
		
		public void Start(TimeSpan duration)
		{
			Duration = duration;
			Console.WriteLine("phone: vibrating for " + duration.TotalSeconds + " s");
		}
		
		public void Stop()
		{
			Duration = TimeSpan.Zero;
			Console.WriteLine("phone: vibration stopped");
		}
	}
}

namespace Microsoft.Phone.Tasks
{
	public class MarketplaceReviewTask
	{
		/// <summary>
		/// The real task has no ShownCount; tests read it to count Show calls.
		/// </summary>
		public static int ShownCount = 0;
		
		public void Show()
		{
			ShownCount++;
			Console.WriteLine("phone: store review page shown");
		}
	}
	
	public class EmailComposeTask
	{
		public static int ShownCount = 0;
		
		public void Show()
		{
			ShownCount++;
			Console.WriteLine("phone: mail compose page shown");
		}
	}
}
