/*
 * Checks DvcManager and IAPManager's page requests through the phone classes' static state:
 * VibrateController.Default's Duration and each task's ShownCount.
 */
using System;
using Microsoft.Devices;
using Microsoft.Phone.Tasks;
using Xunit;

namespace GRExt.Tests
{
	public class PhoneTests
	{
		[Fact]
		public void VibrationStartsForTheGivenTimeThenStops()
		{
			DvcManager device = new DvcManager();

			// The argument is in seconds, so 0.5 becomes 500 milliseconds.
			device.startVibrate(0.5);
			Assert.Equal(TimeSpan.FromMilliseconds(500), VibrateController.Default.Duration);

			device.stopVibration();
			Assert.Equal(TimeSpan.Zero, VibrateController.Default.Duration);
		}

		[Fact]
		public void ReviewAndMailPagesAreShown()
		{
			// The counters are static and outlive single tests, so each is compared against the
			// value read here.
			int reviews = MarketplaceReviewTask.ShownCount, mails = EmailComposeTask.ShownCount;

			IAPManager.Manager.requestReviewPage();
			Assert.Equal(reviews + 1, MarketplaceReviewTask.ShownCount);
			Assert.Equal(mails, EmailComposeTask.ShownCount);

			IAPManager.Manager.requestMailPage();
			Assert.Equal(mails + 1, EmailComposeTask.ShownCount);
		}
	}
}
