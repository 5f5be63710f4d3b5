/*
 * Checks that IAPManager's shared Manager returns the same product and licence objects a caller
 * stores. It also checks that ProductData.Clone returns a separate object with equal members.
 */
using System.Collections.Generic;
using Xunit;

namespace GRExt.Tests
{
	public class IAPTests
	{
		[Fact]
		public void ManagerKeepsTheCatalogueACallerSets()
		{
			ProductData product = new ProductData("coins100", "100 coins", "A bag of coins", "$0.99", 2);
			LicenseData license = new LicenseData("coins100", true, true);
			// Products is replaced as a whole dictionary, while Licenses gets one entry added in
			// place.
			IAPManager.Manager.Products = new Dictionary<string, ProductData> { { product.ID, product } };
			IAPManager.Manager.Licenses[license.ID] = license;

			Assert.Same(product, IAPManager.Manager.Products["coins100"]);
			Assert.Same(license, IAPManager.Manager.Licenses["coins100"]);
		}

		[Fact]
		public void CloneIsEqualButSeparate()
		{
			ProductData product = new ProductData("coins100", "100 coins", "A bag of coins", "$0.99", 2);

			ProductData clone = product.Clone();

			Assert.NotSame(product, clone);
			Assert.Equivalent(product, clone, true);
			// The type passed to the constructor as the int 2 reads back as ProdType.Consumable.
			Assert.Equal(ProdType.Consumable, clone.ProductType);
		}
	}
}
