// Stand-in for Xamarin.InAppBilling (Google Play billing): connects, lists no products, owns
// nothing, and every purchase ends unpaid. Only a test's own TestMarkOwned call makes an item owned.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Xamarin.InAppBilling
{
    public class InAppBillingServiceConnection
    {
        static readonly HashSet<string> owned = new HashSet<string>();

        public event Action OnConnected;
        /// <summary>Never raised here: the connection always succeeds.</summary>
        public event Action<int, string> OnInAppBillingError;

        public InAppBillingServiceConnection(Activity activity, string publicKey)
        {
            BillingHandler = new InAppBillingHandler();
        }

        public InAppBillingHandler BillingHandler { get; private set; }

        public void Connect()
        {
            if (OnConnected != null)
                OnConnected();
        }

        public void Disconnect()
        {
        }

        /// <summary>For tests only: GetPurchases lists the product from now on.</summary>
        public static void TestMarkOwned(string productId)
        {
            lock (owned) owned.Add(productId);
        }

        /// <summary>For tests only: takes back a TestMarkOwned, so later tests find the product unpaid.</summary>
        public static void TestUnmarkOwned(string productId)
        {
            lock (owned) owned.Remove(productId);
        }

        internal static bool IsOwned(string productId)
        {
            lock (owned) return owned.Contains(productId);
        }

        internal static List<Purchase> OwnedPurchases()
        {
            var list = new List<Purchase>();
            lock (owned)
                foreach (var id in owned) list.Add(new Purchase { ProductId = id });
            return list;
        }
    }

    public class InAppBillingHandler
    {
        /// <summary>Never raised here: no purchase is ever paid.</summary>
        public event Action<int, Purchase, string, string> OnProductPurchased;
        public event Action<int, string> BuyProductError;

        /// <summary>The store lists nothing here: an empty list.</summary>
        public Task<IList<Product>> QueryInventoryAsync(IList<string> skuList, string itemType)
        {
            return Task.FromResult<IList<Product>>(new List<Product>());
        }

        public void BuyProduct(Product product)
        {
            BuyProduct(product.ProductId, ItemType.Product, "");
        }

        /// <summary>
        /// The Play store is not here: the purchase ends unpaid as cancelled (already owned if a
        /// test marked it so).
        /// </summary>
        public void BuyProduct(string sku, string itemType, string payload)
        {
            bool isOwned = InAppBillingServiceConnection.IsOwned(sku);
            Console.WriteLine("[Billing] purchase of " + sku + (isOwned ? ": already owned" : ": not paid (no Play store here)"));
            if (BuyProductError != null)
                BuyProductError(isOwned ? BillingResult.ItemAlreadyOwned : BillingResult.UserCancelled, sku);
        }

        public IList<Purchase> GetPurchases(string itemType)
        {
            return InAppBillingServiceConnection.OwnedPurchases();
        }

        /// <summary>No purchase screen is ever opened here, so there is no result to handle.</summary>
        public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }

    public class Product
    {
        public string ProductId { get; set; }
        public string Price { get; set; }
    }

    public class Purchase
    {
        public string ProductId { get; set; }
    }

    public static class ItemType
    {
        public const string Product = "inapp";
    }

    public static class BillingResult
    {
        public const int UserCancelled = 1;
        public const int ItemAlreadyOwned = 7;
    }
}

namespace Xamarin.InAppBilling.Utilities
{
    public static class Security
    {
        /// <summary>Makes no key: always an empty string.</summary>
        public static string Unify(string[] element, int[] order)
        {
            return "";
        }
    }
}
