/*
 * Runs the library end to end with a file path and a coin count as arguments. It loads the
 * encrypted player data, adds the coins and one character, saves it, and reads the file again so
 * the printed counts come from disk. It then stores a product and licence in the shared IAPManager
 * catalogue, reads them back, and drives vibration and the review and mail pages.
 */
using System;

namespace GRExt.Example
{
	// Plays a game's part: run as `dotnet run --project example -- PATH COINS`.
	public class Program
	{
		public static void Main(string[] args)
		{
			string path = args[0];
			ShadowPlayerData playerData = FileManager.readData(path, null, true);
			playerData.CoinCount += Convert.ToInt32(args[1]);
			ShadowItemData character = new ShadowItemData();
			// The ID follows the list's size, so with two characters already stored the new one
			// gets ID 2.
			character.ID = playerData.CharacterDatas.Count;
			playerData.CharacterDatas.Add(character);
			FileManager.writeData(playerData, path, true);

			playerData = FileManager.readData(path, null, true);
			Console.WriteLine("coins: " + playerData.CoinCount + ", characters: " + playerData.CharacterDatas.Count);

			ProductData product = new ProductData("coins100", "100 coins", "A bag of 100 coins", "$0.99", (int)ProdType.Consumable);
			IAPManager.Manager.Products[product.ID] = product;
			IAPManager.Manager.Licenses[product.ID] = new LicenseData(product.ID, true, true);
			product = IAPManager.Manager.Products["coins100"];
			LicenseData license = IAPManager.Manager.Licenses["coins100"];
			Console.WriteLine(IAPManager.Manager.DebugMessage + ": product " + product.ID + " (" + product.Name + ", " + product.FormattedPrice + ", " + product.ProductType + "), licence active: " + license.IsActive);

			DvcManager device = new DvcManager();
			device.startVibrate(0.5);
			device.stopVibration();
			IAPManager.Manager.requestReviewPage();
			IAPManager.Manager.requestMailPage();
		}
	}
}
