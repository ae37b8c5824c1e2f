using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Microsoft.Xna.Framework;
using System.Collections;

using Xamarin.InAppBilling;
using Android.Preferences;

namespace SharedClasses {
    public class ProductData {
        public bool IsActive;
        public string FormattedPrice;
    }

    public class ProductsData {
        public bool IsActive = true;
        public Dictionary<int, ProductData> Products = new Dictionary<int, ProductData>();
    }


    public abstract class InAppPurchaseManagerBase {

        // event for when listing is retrieved
        public class ProductListingEventArgs : EventArgs {
            public ProductsData productsData;
        }

        public delegate void ProductListingEventHandler(object sender, ProductListingEventArgs e);
        public ProductListingEventHandler OnProductListingEvent;

        private bool isGettingProducts = false;
        private float isGettingProductsTime = 0;
        private const float isGettingProductsTimeMax = 10;

        // get obtained products purchased
        public Dictionary<int, bool> InAppPurchasesOwned = new Dictionary<int, bool>();

        #region store

        private InAppBillingServiceConnection _serviceConnection;
        private IList<Product> _products;

        private bool tryingToBuying;

        protected abstract List<string> GetSKUList();
        protected abstract string gpskey { get; }

        // constructor
        public InAppPurchaseManagerBase() {


            _serviceConnection = new InAppBillingServiceConnection(Microsoft.Xna.Framework.Game.Activity, gpskey);
            _serviceConnection.OnConnected += () => {

                _serviceConnection.BillingHandler.OnProductPurchased += (int response, Purchase purchase, string purchaseData, string purchaseSignature) => {

                    // product purchased
                    tryingToBuying = false;
                    SetIAPOwned(purchase.ProductId);
                };

                _serviceConnection.BillingHandler.BuyProductError += (int responseCode, string sku) => {

                    tryingToBuying = false;
                    if (responseCode == Xamarin.InAppBilling.BillingResult.ItemAlreadyOwned) { SetIAPOwned(sku); }

                };

                UpdateLicenses();
            };
            _serviceConnection.OnInAppBillingError += (error, message) => GameSettings.Global.DisplayMessage(message);
            _serviceConnection.Connect();
        }

        // get purchases if needed
        protected virtual void RefreshIncludedInAppPurchases() { }

        public virtual void Initialize() {
            isGettingProducts = false;

            //get inapppackages
            this.RefreshIncludedInAppPurchases();
        }

        /// <summary>
        /// sets up the product list for them to be available at IAP screens
        /// </summary>
        public void GetProductListing() {
            // dont do anything if its busy
            if (isGettingProducts) { return; }

            isGettingProducts = true;
            isGettingProductsTime = isGettingProductsTimeMax;

            //try to load itmes async, if it fails then return
            try {

                this.GetProductListings_async();

            }
            //perform this one so the event get activatedevent when its not able to get products, example when no device is not sharing the internet
            catch (NotImplementedException) { throw; }
            catch {
                GetProductListingCompleted(null);
            }
        }

        private async void GetProductListings_async() {

            bool failedToLoadProducts = false;

            try {

                // get items from store
                List<string> productIds = this.GetSKUList();
                
                _products = await _serviceConnection.BillingHandler.QueryInventoryAsync(productIds, ItemType.Product);

                // if no products loaded
                if (_products == null) {
                    // tell it failed to load products
                    GetProductListingCompleted(null);
                    return;
                }

            }
            catch { failedToLoadProducts = true; }

            // write IAPS
            ProductsData productsData = null;
            if (!failedToLoadProducts) {

                // build products data
                productsData = new ProductsData();
                productsData.IsActive = !GameSettings.Global.IsTrial;

                // cycle through purchased items, find what to add to IAP screen
                foreach (Product p in _products) {

                    // try to find match if it exists
                    InAppPurchaseType IAPType = InAppPurchaseType.length;
                    for (int i = 0; i < (int)InAppPurchaseType.length; i++) {
                        if (p.ProductId == ((InAppPurchaseType)i).ToString()) { IAPType = (InAppPurchaseType)i; }
                    }

                    // if exists, then add to list of prices
                    if (IAPType != InAppPurchaseType.length) {
                        ProductData productData = new ProductData();

                        productData.IsActive = InAppPurchasesOwned.ContainsKey((int)IAPType) && InAppPurchasesOwned[(int)IAPType];
                        productData.FormattedPrice = p.Price;

                        productsData.Products.Add((int)IAPType, productData);
                    }
                }
                
            }

            

            // notify that it was completed
            GetProductListingCompleted(productsData);

        }

        private void SetAllOwnedPurchasesToFalse() {
            for (int i = 0; i < (int)InAppPurchaseType.length; i++) {
                if (this.InAppPurchasesOwned.ContainsKey(i)) {
                    this.InAppPurchasesOwned[i] = false;
                }
            }
        }

        private void SavePurchasesLocally() {

            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Microsoft.Xna.Framework.Game.Activity);
            ISharedPreferencesEditor editor = null;

            // save owned purchases
            for (byte i = 0; i < (int)InAppPurchaseType.length; i++) {
                if (this.InAppPurchasesOwned.ContainsKey(i)) {

                    if (editor == null) { editor = prefs.Edit(); }
                    
                    editor.PutBoolean("iap_" + i, this.InAppPurchasesOwned[i]);
                }
            }
            if (editor != null) { editor.Commit(); } 
        }

        private void LoadPurchasesLocally() {

            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Microsoft.Xna.Framework.Game.Activity);

            // load saved purchases
            for (byte i = 0; i < (byte)InAppPurchaseType.length; i++) {
                if (prefs.GetBoolean("iap_" + i, false)) {
                    if (!this.InAppPurchasesOwned.ContainsKey(i)) {
                        InAppPurchasesOwned.Add(i, true);
                    }
                    else {
                        InAppPurchasesOwned[i] = true;
                    }
                }
            }
        }

        public void OpenRateGamePage() {

            var uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + Microsoft.Xna.Framework.Game.Activity.PackageName);
            Microsoft.Xna.Framework.Game.Activity.StartActivity(new Intent(Intent.ActionView, uri));
        }

        /// <summary>
        /// This is called after all the products and their prices are recieved
        /// </summary>
        /// <param name="_productsData"></param>
        private void GetProductListingCompleted(ProductsData _productsData) {
            isGettingProducts = false;

            // read once: a store screen closing on the game thread may unhook it meanwhile
            ProductListingEventHandler onProductListingEvent = this.OnProductListingEvent;
            if (onProductListingEvent != null) {

                ProductListingEventArgs e = new ProductListingEventArgs();
                e.productsData = _productsData;

                // notify of retrieved product listing
                onProductListingEvent(this, e);
            }
        }

        /// <summary>
        /// Used to begin a purchase of a given item
        /// </summary>
        /// <param name="_purchaseType"></param>
        public void Purchase(InAppPurchaseType _purchaseType) {

            // dont allow to buy another item while trying to buy one right now
            if (tryingToBuying) { return; }

            Product product = null;

            if (_products != null) {
                // try to find product from loaded products
                foreach (Product p in _products) {
                    if (p.ProductId == _purchaseType.ToString()) {
                        product = p;
                        break;
                    }
                }
            }



            // try to purchase product
            tryingToBuying = true;
            if (product != null) {

                _serviceConnection.BillingHandler.BuyProduct(product);

            }
            else {
                _serviceConnection.BillingHandler.BuyProduct(_purchaseType.ToString(), ItemType.Product, "noploaded_" + (GameSettings.Global != null && GameSettings.Global.ServiceManager != null && GameSettings.Global.ServiceManager.OnlineUserID > 0 ? GameSettings.Global.ServiceManager.OnlineUserID.ToString() : "nomuser"));
            }
        }


        public bool IsPurchasing { get { return tryingToBuying; } }


        /// <summary>
        /// updates Licenses in the game based on IAP purchases made
        /// </summary>
        public void UpdateLicenses() {
            IList<Purchase> purchases = _serviceConnection.BillingHandler.GetPurchases(ItemType.Product);
            if (purchases != null) {
                foreach (Purchase p in purchases) {

                    // check if find iap product
                    for (int i = 0; i < (int)InAppPurchaseType.length; i++) {
                        if (p.ProductId == ((InAppPurchaseType)i).ToString()) {

                            // save that if purchased
                            if (!InAppPurchasesOwned.ContainsKey(i)) {
                                InAppPurchasesOwned.Add(i, true);
                            } else { InAppPurchasesOwned[i] = true; }
                        }
                    }
                }
            }

            // refresh all included in app purchases in game
            this.RefreshIncludedInAppPurchases();
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="_elapsedTime"></param>
        public virtual void Update(float _elapsedTime) {

            // wait max 10 seconds for product listing to pass by
            if (isGettingProducts) {
                isGettingProductsTime -= _elapsedTime;

                // if waited too long and still not received, then cancel
                if (isGettingProductsTime <= 0) { isGettingProducts = false; }
            }
        }

        public void MainActivityActivityResult(int requestCode, Result resultCode, Intent data) {
            
            // the purchase screen (if one was open) has closed
            tryingToBuying = false;
            if(_serviceConnection != null) {
                // send info result to handler
                _serviceConnection.BillingHandler.HandleActivityResult(requestCode, resultCode, data);
            }

            // refresh licenses
            this.UpdateLicenses();
        }

        public void MainActivityOnDestroy() {
            if (_serviceConnection != null) {
                _serviceConnection.Disconnect();
            }
        }

        /// <summary>
        /// this method uses the reference between ids and iaps id's only to set bools, if there is any changes for this, then this doesnt work
        /// </summary>
        /// <param name="_productId"></param>
        void SetIAPOwned(string _productId) {
            
            // see if there is any enum that is mathcing with the product id
            for(int i = 0; i < (int)InAppPurchaseType.length; i++) {
                // dictionary reference with element type, even this is bad it only exists in here, so good since its private
                if (((InAppPurchaseType)i).ToString() == _productId) {
                    if(!InAppPurchasesOwned.ContainsKey(i)) { InAppPurchasesOwned.Add(i, true); }
                    else { InAppPurchasesOwned[i] = true; }
                }
            }
        }
        #endregion

        protected virtual void NrOfActiveInAppPurchasesChanged() { }
    }
}
