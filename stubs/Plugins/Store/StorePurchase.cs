// Stand-in for the in-app purchase plug-in's StorePurchase (headless): one purchase, saved and loaded as JSON.
namespace Store
{
	public class StorePurchase
	{
		public string productId;
		public string receipt;
		public string signature;
		public bool restore;
	}
}
