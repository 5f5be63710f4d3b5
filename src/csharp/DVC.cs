namespace GRExt
{
	public class DvcManager
	{
		public void startVibrate(double duration)
		{
		
		}
		
		public void stopVibration()
		{
		
		}
	}
}
