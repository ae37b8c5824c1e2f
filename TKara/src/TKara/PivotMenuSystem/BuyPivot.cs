/*
 * Builds the store tile for one in-app purchase, either the puzzle pack or a campaign planet pack.
 * The pack picture and a text tile ending in "Loading.." are added first. The pivot then
 * subscribes to the purchase manager's product-listing event and requests the listing. When the
 * listing arrives, OnProductListing stores the price and raises a flag, and the next Draw swaps
 * the placeholder text for the final text and adds a buy button. Input and purchases are blocked
 * once the pack counts as owned.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using FloodedRenderEngine.Helpers;
using static TKara.GameSettings;

namespace TKara.PivotMenuSystem
{
    class BuyPivot : PivotCategory
    {
        /// <summary>
        /// Private content manager created in BackgroundLoad and unloaded in UnloadContent, so the
        /// pack picture is released with this pivot.
        /// </summary>
        ThreadSafeContentManager content;

        /// <summary>
        /// Purchases run only when the screen manager holds exactly this many screens, or when a
        /// FullAdScreen is present.
        /// </summary>
        const int minimumNrOfScreens = 2;

        /// <summary>
        /// Index into Global.CampaignPlanets and Global.CampaignMapList for the planet whose
        /// purchase type matches; stays -1 for the puzzle pack.
        /// </summary>
        int planetIndex = -1;

        InAppPurchaseType inAppPurchaseType;
        string productPrice;
        /// <summary>
        /// Set by OnProductListing and cleared by Draw, which rebuilds the items once per listing.
        /// </summary>
        bool addProduct = false;
        /// <summary>
        /// True until the first product listing has been handled; while true, the buy button does
        /// nothing.
        /// </summary>
        bool isLoadingProductData;

        /// <summary>
        /// True for planet packs in the meadow-to-desert range when key 1 is owned; such a pack is
        /// treated as already owned.
        /// </summary>
        bool isPlanetAndOwnsCampaignPack1 = false;

        public BuyPivot(PivotMenuScreenBase _motherScreen, InAppPurchaseType _inAppPurchaseType)
            : base(null, _motherScreen)
        {
            inAppPurchaseType = _inAppPurchaseType;

            productPrice = "";

            addProduct = false;

            isLoadingProductData = true;

            if (inAppPurchaseType == InAppPurchaseType.Puzzle1)
            {
                name = StringsBase.Get("buy_menucat_" + _inAppPurchaseType.ToString());
            }
            else
            {
                // Linear search for the first planet whose stored purchase type equals this
                // pivot's type.
                for (int i = 0; i < Global.CampaignPlanets.Length; i++)
                {
                    if (Global.CampaignPlanets[i].inAppPurchaseType == (int)inAppPurchaseType)
                    {
                        planetIndex = i;
                        break;
                    }
                }
               
                name = String.Format(StringsBase.Get("buy_menucat_campaignpack"), Global.CampaignPlanets[planetIndex].title);

                // Relies on the enum's numeric order: only types between CampaignMeadowPack and
                // CampaignDesertPack inclusive take this check.
                if(inAppPurchaseType >= InAppPurchaseType.CampaignMeadowPack && 
                    inAppPurchaseType <= InAppPurchaseType.CampaignDesertPack)
                    isPlanetAndOwnsCampaignPack1 = Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey(1) && Global.InAppPurchaseManager.InAppPurchasesOwned[1];
            }

            // A 3x3 grid filled left to right, so the picture, info text and buy button take
            // consecutive spots.
            maxRows = 3;
            maxColumns = 3;

            sortDirection = PivotCategory.SortDirection.FillSpotLTR;

            SortMenuItems();
        }

        public override void  LoadContent(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
 	        Run_BackgroundLoad(_content);
        }

        protected override void BackgroundLoad(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
            // Runs from Run_BackgroundLoad and creates a fresh manager on each load; UnloadContent
            // unloads it.
            content = new ThreadSafeContentManager(motherScreen.ScreenManager.Game.Services, "Content");

            Load(content);

            base.BackgroundLoad(_content);
        }

        private void Load(ContentManager _content)
        {
            if (inAppPurchaseType == InAppPurchaseType.Puzzle1)
            {
                // Item 0 is the pack picture; Draw relies on the info text being item 1 when it
                // replaces it.
                PivotMenuItem packageInfo = new BuyScreenPictureItem(this, _content.Load<Texture2D>("Textures/Menu/menubuy_ppspace"),
                    Rectangle.Empty, Global.MenuMaterial.GetTileByName("menutile_310xfull_dark").SourceRectangle);
                AddMenuItem(packageInfo);

                // Placeholder text until the price arrives; Draw removes it and adds the final
                // text.
                PivotMenuItem packageInfo2 = new PivotMenuItem(
                    StringsBase.Get("buy_info_puzzlepack1") +
                    "\n\n Loading..", this, null, Global.MenuMaterial.GetTileByName("menutile_310x150_dark").SourceRectangle);
                AddMenuItem(packageInfo2);
            }
            else
            {
                PivotMenuItem packageInfo = new BuyScreenPictureItem(this, 
                    _content.Load<Texture2D>("Textures/Menu/menubuy_p" + planetIndex),
                    Rectangle.Empty, Global.MenuMaterial.GetTileByName("menutile_310xfull_dark").SourceRectangle);
                AddMenuItem(packageInfo);

                PivotMenuItem packageInfo2 = new PivotMenuItem(String.Format(
                    StringsBase.Get("buy_info_planet2"), Global.CampaignPlanets[planetIndex].title, Global.CampaignMapList[planetIndex].Length) +
                    "\n\n Loading..", this, null, Global.MenuMaterial.GetTileByName("menutile_310x150_dark").SourceRectangle);
                AddMenuItem(packageInfo2);
            }


            SortMenuItems();

            ResolutionChanged();


            // Subscribes before requesting the listing so a reply raised during GetProductListing
            // is not missed.
            Global.InAppPurchaseManager.OnProductListingEvent +=
                new InAppPurchaseManagerBase.ProductListingEventHandler(OnProductListing);
            Global.InAppPurchaseManager.GetProductListing();


            base.LoadContent(_content);
        }

        public override void UnloadContent()
        {
            if (Global != null)
            {
                // A new delegate for the same method and target compares equal, so this removes
                // the handler added in Load.
                Global.InAppPurchaseManager.OnProductListingEvent -=
                                    new InAppPurchaseManagerBase.ProductListingEventHandler(this.OnProductListing);
            }
            
            if (content != null)
                content.Unload();
            content = null;

            // Runs three full garbage collections after the content is unloaded.
            for (int i = 0; i < 3; i++)
                System.GC.Collect();

            base.UnloadContent();
        }

        void OnProductListing(object sender, InAppPurchaseManagerBase.ProductListingEventArgs e)
        {
            // Only the first listing after construction is used; later events are ignored.
            if (!isLoadingProductData)
                return;

            try
            {
                // Products is indexed by the purchase type's integer value; a missing entry or any
                // other exception leaves the price empty.
                string price = e.productsData.Products[(int)inAppPurchaseType].FormattedPrice;
                if (price != null)
                    price = price.Replace('\u00a0'.ToString(), "");

                productPrice = Global.ToDrawableString(price) ;
            }
            catch
            {
                productPrice = "";
            }

            // The items are not rebuilt here; Draw picks up addProduct on its next call.
            isLoadingProductData = false;
            addProduct = true;
        }

        public override void ResolutionChanged()
        {
            // Clamps the global menu scale only for the base layout pass, then restores it so
            // other pivots keep the shared value.
            float savedScale = Global.MenuScale;
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                // Chooses a scale at which three item widths plus spacing fit the screen width.
                Global.MenuScale = Math.Min(Global.MenuScale,
                    Global.screenResolution.X / ((menuItemSize.X + menuItemSpacing.X) * 3));
            }

            base.ResolutionChanged();

            Global.MenuScale = savedScale;
        }

        void buypack_Selected(object sender, EventArgs e)
        {
            // Two screens on the stack, or an ad screen, means no other dialog sits above the
            // menu.
            if (motherScreen.ScreenManager.NrOfScreens() == minimumNrOfScreens ||
                motherScreen.ScreenManager.ContainsScreen(typeof(FullAdScreen)))
            {
                // Purchase only after the listing loaded, when the planet is not covered by key 1,
                // and when this type is absent or false in the owned map.
                if (!isLoadingProductData && !isPlanetAndOwnsCampaignPack1 &&
                    (!Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey((int)inAppPurchaseType)
                    || !Global.InAppPurchaseManager.InAppPurchasesOwned[(int)inAppPurchaseType]))
                    Global.InAppPurchaseManager.Purchase(inAppPurchaseType);
            }
        }

        public override void HandleInput(InputState _input, Vector2 _position)
        {
            // Owned packs swallow all input, so neither the buy button nor any other tile reacts.
            if(isPlanetAndOwnsCampaignPack1 ||
                (Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey((int)inAppPurchaseType)
                    && Global.InAppPurchaseManager.InAppPurchasesOwned[(int)inAppPurchaseType]))
               return;

            base.HandleInput(_input, _position);
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            float savedScale = Global.MenuScale;
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                // Example: item width plus spacing 320, saved scale 1, screen width 800: width
                // 960, scale min(1, 800/960) ≈ 0.833.
                float pivotWith = ((menuItemSize.X + menuItemSpacing.X) * 3);
                Global.MenuScale = Math.Min(Global.MenuScale,
                    Global.screenResolution.X / pivotWith);

                // Shifts left by half the gap between the clamped three-wide width and a two-wide
                // width at the saved scale; with the numbers above, (800 - 640) * 0.5 = 80 pixels.
                _position.X -= (pivotWith * Global.MenuScale - (menuItemSize.X + menuItemSpacing.X) * 2 * savedScale) * 0.5f;
            }

            if (addProduct)
            {
                addProduct = false;
                string info = null;
                if (inAppPurchaseType == InAppPurchaseType.Puzzle1)
                {
                    info = StringsBase.Get("buy_info_puzzlepack1");
                }
                else
                {
                    info = String.Format(
                    StringsBase.Get("buy_info_planet2"), Global.CampaignPlanets[planetIndex].title, Global.CampaignMapList[planetIndex].Length);
                }

                // A price of zero or one character is not shown; an empty price from a failed
                // listing yields text without the price line.
                if (productPrice != null && productPrice.Length > 1)
                {
                    info += "\n\n" + String.Format(
                        StringsBase.Get("buy_info_only"), productPrice);
                }

                // Removes the "Loading.." text at index 1 and keeps the picture at index 0.
                if (menuItems.Count > 1)
                    menuItems.RemoveAt(1);
                
                PivotMenuItem packageInfo2 = new PivotMenuItem(info, this, null,
                    Global.MenuMaterial.GetTileByName("menutile_310x150_dark").SourceRectangle);
                AddMenuItem(packageInfo2);

                packageInfo2 = new BuyAddonBtn(
                    StringsBase.Get("buy_buy"), this, PivotCategory.menuTile_150x150SourceRectangle, inAppPurchaseType);
                // Only the buy button gets the purchase handler; the text tile is not selectable
                // to buy.
                packageInfo2.Selected += new EventHandler<EventArgs>(buypack_Selected);
                AddMenuItem(packageInfo2);

                // Re-sorts so the new text and button move into the grid spots after the picture.
                SortMenuItems();
            }


            base.Draw(_spriteBatch, _position, _selected);

            // Restores the scale saved at the start, as in ResolutionChanged.
            Global.MenuScale = savedScale;
        }
    }
}
