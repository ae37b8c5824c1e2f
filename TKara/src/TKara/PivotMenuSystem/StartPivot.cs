/*
 * LoadContent does not build the tiles itself but hands off to Run_BackgroundLoad, and the
 * BackgroundLoad override builds them through Load before calling its base. Load sets the layout,
 * empties the list and adds five small tiles through AddTile, each wired to a Selected handler.
 * Four of the handlers open a screen unless one of that type is already open, and the fifth opens
 * the rate page.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using static TKara.GameSettings;

namespace TKara.PivotMenuSystem
{
    /// <summary>
    /// The main menu's "other" category: tiles for the credits, the help, the achievement list,
    /// the store and the rate page.
    /// </summary>
    class StartPivot : PivotCategory
    {
        public StartPivot(string _name, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherScreen)
        {
        }

        public override void LoadContent(ContentManager _content)
        {
            // No tiles are added here, so until the background load reaches Load the category has
            // only the items it already held.
            Run_BackgroundLoad(_content);
        }

        protected override void BackgroundLoad(ContentManager _content)
        {
            Load(_content);
            // Load runs first, so the base's own background work sees the rebuilt tile list.
            base.BackgroundLoad(_content);
        }

        public override void ResolutionChanged()
        {
            // Columns of small tiles when the menu scrolls sideways, rows of two when it scrolls
            // down.
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Horizontal)
            {
                // A phone gets 2 rows and any other device gets 3.
                maxRows = Global.IsPhone ? 2 : 3;
                sortDirection = SortDirection.TopToBottom;
            }
            else
            {
                maxColumns = 2;
                sortDirection = SortDirection.LeftToRight;
            }
            base.ResolutionChanged();
        }

        private void Load(ContentManager _content)
        {
            // The layout is set before the tiles are added, so they are placed with the current
            // scroll direction.
            ResolutionChanged();
            // Cleared first so a reload does not add the tiles twice.
            menuItems.Clear();

            AddTile(StringsBase.Get("menu_credits"), "logo", credits_Selected);
            AddTile(StringsBase.Get("menu_helpmenu_horizontal"), "menuico_info", help_Selected);
            AddTile(StringsBase.Get("com_achievements"), "menuico_achivments", achievements_Selected);
            AddTile(StringsBase.Get("buy_btn_gotostore"), "menuico_pay", store_Selected);
            // If the rate title string is missing, "{0}" is used as the format, so the tile shows
            // just the game name.
            AddTile(string.Format(StringsBase.Get("feedb_rate_title") ?? "{0}", StringsBase.Get("title_gamename")), "ico_staron", rate_Selected);

            // This is called after the tiles exist and from the background path, not from
            // LoadContent.
            base.LoadContent(_content);
        }

        private void AddTile(string _name, string _icon, EventHandler<EventArgs> _selected)
        {
            // Each icon is looked up by name in the menu material, and every tile here gets the
            // 150x150 tile size.
            PivotMenuItem item = new PivotMenuItem_BotLine(_name, this, Global.MenuMaterial.GetTileByName(_icon).SourceRectangle, menuTile_150x150SourceRectangle);
            item.Selected += _selected;
            AddMenuItem(item);
        }

        private void credits_Selected(object sender, EventArgs e)
        {
            // The checks keep repeated taps from stacking a second copy of the same screen.
            if (!TeakGame.screenManager.ContainsScreen(typeof(CreditsScreen)))
                TeakGame.screenManager.AddScreen(new CreditsScreen());
        }

        private void help_Selected(object sender, EventArgs e)
        {
            if (!TeakGame.screenManager.ContainsScreen(typeof(HelpScreen)))
                TeakGame.screenManager.AddScreen(new HelpScreen(false));
        }

        private void achievements_Selected(object sender, EventArgs e)
        {
            if (!TeakGame.screenManager.ContainsScreen(typeof(AchievementScreen)))
                TeakGame.screenManager.AddScreen(new AchievementScreen());
        }

        private void store_Selected(object sender, EventArgs e)
        {
            if (!TeakGame.screenManager.ContainsScreen(typeof(BuyScreen)))
                TeakGame.screenManager.AddScreen(new BuyScreen(InAppPurchaseType.length));
        }

        private void rate_Selected(object sender, EventArgs e)
        {
            // Without an in-app purchase manager the tap does nothing.
            if (Global.InAppPurchaseManager != null)
                Global.InAppPurchaseManager.OpenRateGamePage();
        }
    }
}
