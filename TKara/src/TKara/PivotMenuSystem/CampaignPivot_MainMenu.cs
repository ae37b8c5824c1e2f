/*
 * Builds a main-menu category with four tiles: campaign, score attack, picture puzzle and daily
 * challenges. Each tile opens its screen when selected. LoadContent starts a background load,
 * which sets the layout, builds the tiles and then runs the base load. With horizontal scrolling
 * the grid has 8 columns and 2 rows on phones or 3 otherwise. With vertical scrolling it has two
 * columns. Tiles are rebuilt only when the needed tile size changes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SharedClasses;
using SharedClasses.GameStates;
using SharedClasses.PivotMenuSystem;

namespace TKara.PivotMenuSystem
{
    internal class CampaignPivot_MainMenu : PivotCategory
    {
        /// <summary>
        /// The tile size the current items were built for. It is -1 until the first build, so the
        /// first ReAddTilesIfNeeded always builds.
        /// </summary>
        private int addedTileSize;

        public CampaignPivot_MainMenu(string _name, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherScreen)
        {
            addedTileSize = -1;
        }

        public override void LoadContent(ContentManager _content)
        {
            Run_BackgroundLoad(_content);
        }

        protected override void BackgroundLoad(ContentManager _content)
        {
            Load(_content);
            base.BackgroundLoad(_content);
        }

        public override void ResolutionChanged()
        {
            // Uses the screen's scroll direction when there is a screen. Otherwise a resolution
            // wider than it is tall counts as horizontal.
            if (motherScreen != null
                    ? motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Horizontal
                    : GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y)
            {
                maxRows = (GameSettings.Global.IsPhone ? 2 : 3);
                maxColumns = 8;
                sortDirection = SortDirection.TopToBottom;
            }
            else
            {
                maxColumns = 2;
                // Rows cover all items at the first item's height; for example, 4 items of height
                // 2 give 8. The value is -1 while there are no items.
                maxRows = (menuItems != null && menuItems.Count > 0 && menuItems[0] != null ? menuItems.Count * menuItems[0].Height : -1);
                sortDirection = SortDirection.LeftToRight;
            }

            // Before loading, Load builds the tiles itself, so this rebuild only runs once content
            // is loaded.
            if (contentLoaded)
            {
                ReAddTilesIfNeeded();
            }
            base.ResolutionChanged();
        }

        private void Load(ContentManager _content)
        {
            // Sets the layout first, then the tiles, then the base load.
            ResolutionChanged();
            ReAddTilesIfNeeded();
            base.LoadContent(_content);
        }

        private void ReAddTilesIfNeeded()
        {
            int _size = 2;
            // Size 3 uses the full-height tile and is chosen only for horizontal scrolling off
            // phones. Otherwise size 2 uses the 310x310 rectangle.
            if (motherScreen.scrollDirection==PivotMenuScreenBase.ScrollDirection.Horizontal && !GameSettings.Global.IsPhone)
            {
                _size = 3;
            }

            if (addedTileSize != _size)
            {
                Microsoft.Xna.Framework.Rectangle _rect = (_size >= 3 ? GameSettings.Global.MenuMaterial.GetTileByName("menutile_310xfull").SourceRectangle : menuTile_310x310SourceRectangle);

                // Clearing first keeps a size change from leaving duplicate tiles.
                menuItems.Clear();

                PivotMenuItem _item;
                
                _item = new CampaignPivotIem_MainMenu(GameMode.None, StringsBase.Get("menu_campaign"), this, GameSettings.Global.MenuMaterial.GetTileByName("menu_story").SourceRectangle, _rect);
                _item.Selected += campaign_selected;
                AddMenuItem(_item);

                _item = new PivotMenuItem_BotLine(StringsBase.Get("menu_scoreattack"), this, GameSettings.Global.MenuMaterial.GetTileByName("menu_scoreattack").SourceRectangle, _rect);
                _item.Selected += scoreattack_selected;
                AddMenuItem(_item);

                _item = new CampaignPivotIem_MainMenu(GameMode.Puzzle, StringsBase.Get("menu_picturepuzzle"), this, GameSettings.Global.MenuMaterial.GetTileByName("menu_picturepuzzle").SourceRectangle, _rect);
                _item.Selected += picturepuzzle_selected;
                AddMenuItem(_item);

                // This tile also gets a translucent tint colour.
                _item = new PivotMenuItem_BotLine(StringsBase.Get("dc_dailychallenges"), this, null, GameSettings.Global.MenuMaterial.GetTileByName("menu_dc").SourceRectangle, _rect, Microsoft.Xna.Framework.Rectangle.Empty, new Color(186, 167, 100) * 0.4f);
                _item.Selected += dailychallanges_selected;
                AddMenuItem(_item);
                
                addedTileSize = _size;
            }
        }

        private void campaign_selected(object sender, System.EventArgs e)
        {
            // Each handler adds its screen only when no screen of that type is open, so repeated
            // taps don't stack copies.
            if (!TeakGame.screenManager.ContainsScreen(typeof(CampaignPlanetsScreen)))
            {
                TeakGame.screenManager.AddScreen(new CampaignPlanetsScreen());
            }
        }

        private void scoreattack_selected(object sender, System.EventArgs e)
        {
            if (!TeakGame.screenManager.ContainsScreen(typeof(ScoreAttackMenuScreen)))
            {
                TeakGame.screenManager.AddScreen(new ScoreAttackMenuScreen(GameMode.None));
            }
        }

        private void picturepuzzle_selected(object sender, System.EventArgs e)
        {
            if (!TeakGame.screenManager.ContainsScreen(typeof(PicturePuzzleScreen)))
            {
                TeakGame.screenManager.AddScreen(new PicturePuzzleScreen());
            }
        }

        private void dailychallanges_selected(object sender, System.EventArgs e)
        {
            if (!TeakGame.screenManager.ContainsScreen(typeof(DC_DayScreen)))
            {
                // Passes today's day of the month from the local clock.
                TeakGame.screenManager.AddScreen(new DC_DayScreen(System.DateTime.Now.Day));
            }
        }
    }
}
