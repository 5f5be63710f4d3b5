/*
 * Holds in-app purchase data. ProductData and LicenseData are read-only records fixed at
 * construction. IAPManager is a shared instance whose Products and Licenses dictionaries are keyed
 * by string and can be replaced from outside. IAPManager also opens the phone's marketplace review
 * and email compose screens.
 */
using System.Collections.Generic;
using Microsoft.Phone.Tasks;

namespace GRExt
{
	public enum ProdType
	{
		Unknown,
		Durable,
		Consumable
	}

	public class ProductData
	{
		private string _id;
		private string _name;
		private string _description;
		private string _fprice;
		private ProdType _type;
		
		/// <summary>
		/// productType is cast straight to ProdType with no range check. The values 0, 1 and 2
		/// become Unknown, Durable and Consumable; any other int is kept as an unnamed enum value.
		/// </summary>
		public ProductData(string id, string name, string description, string formattedPrice, int productType)
		{
			_id = id;
			_name = name;
			_description = description;
			_fprice = formattedPrice;
			_type = (ProdType)productType;
		}
		
		public string ID
		{
		    get { return _id; }
		}
	
		public string Name
		{
		    get { return _name; }
		}
		
		public string Description
		{
		    get { return _description; }
		}

		public string FormattedPrice
		{
		    get { return _fprice; }
		}

		public ProdType ProductType
		{
		    get { return _type; }
		}
		
		/// <summary>
		/// Builds a new object from the same field values; because strings are immutable, the copy
		/// and the original share no mutable state.
		/// </summary>
		public ProductData Clone()
		{
			return new ProductData(_id, _name, _description, _fprice, (int)_type);
		}
	}
	
	public class LicenseData
	{
		private string _id = "";
		private bool _isactive = false;
		private bool _isconsumable = false;
		
		public LicenseData(string id, bool isActive, bool isConsumable)
		{
			_id = id;
			_isactive = isActive;
			_isconsumable = isConsumable;
		}
		
		public string ID
		{
		    get { return _id; }
		}

		public bool IsActive
		{
		    get { return _isactive; }
		}
		
		public bool IsConsumable
		{
		    get { return _isconsumable; }
		}
	}
	
	public class IAPManager
	{
		/// <summary>
		/// The constructor is protected, so outside code reaches the class through the static
		/// Manager instance or a subclass.
		/// </summary>
		protected IAPManager()
		{
			_products = new Dictionary<string, ProductData>();
			_licenses = new Dictionary<string, LicenseData>();
		}
		
		public static IAPManager Manager = new IAPManager();
		private Dictionary<string, ProductData> _products;
		private Dictionary<string, LicenseData> _licenses;
		/// <summary>
		/// The fixed text that DebugMessage returns; nothing here changes it.
		/// </summary>
		private string _debugmessage = "this is not a windows phone";

		public void requestReviewPage()
		{
			new MarketplaceReviewTask().Show();
		}
		
		public void requestMailPage()
		{
			// Opens the compose screen with no recipient, subject or body filled in.
			new EmailComposeTask().Show();
		}
		
		public Dictionary<string, ProductData> Products
		{
		    get { return _products; }
			set { _products = value; }
		}
		
		public Dictionary<string, LicenseData> Licenses
		{
		    get { return _licenses; }
			set { _licenses = value; }
		}
		
		public string DebugMessage
		{
		    get { return _debugmessage; }
		}

	}
}
