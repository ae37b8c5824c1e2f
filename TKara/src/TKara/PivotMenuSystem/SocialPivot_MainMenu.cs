/*
 * Builds the social section of the main menu: a challenges info tile and a social points tile,
 * opening ChallengesScreen and SocialScreen. The challenges tile is large (310x310) for horizontal
 * scrolling off phones and small (310x150) otherwise. The tiles are rebuilt only when that size
 * class changes, on load or on resolution change once content has loaded.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using static TKara.GameSettings;

namespace TKara.PivotMenuSystem
{
    class SocialPivot_MainMenu : PivotCategory
    {
        /// <summary>
        /// Size class the tiles were last built for; -1 forces the first build.
        /// </summary>
        int addedTileSize;

        public SocialPivot_MainMenu(string _name, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherScreen)
        {
            maxColumns = 1;

            addedTileSize = -1;

            maxColumns = 1;

            sortDirection = PivotCategory.SortDirection.TopToBottom;
        }

        public override void  LoadContent(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
 	        Run_BackgroundLoad(_content);
        }

        protected override void BackgroundLoad(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
 	        Load(_content);

            base.BackgroundLoad(_content);
        }

        public override void ResolutionChanged()
        {
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Horizontal)
            {
                // Horizontal scrolling allows three rows, or two on phones; vertical scrolling
                // uses two.
                maxRows = (Global.IsPhone)?2:3;
            }
            else
                maxRows = 2;

            // Before content has loaded, Load builds the tiles instead.
            if (contentLoaded)
                ReAddTilesIfNeeded();
            
            base.ResolutionChanged();
        }

        private void Load(ContentManager _content)
        {
            ReAddTilesIfNeeded();

            base.LoadContent(_content);
        }

        private void ReAddTilesIfNeeded()
        {
            int currSize = 1;
            if(motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Horizontal && !Global.IsPhone)
                currSize = 2;

            // Clears and re-adds both tiles only when the size class changed, so repeated
            // resolution changes with the same layout keep the items.
            if (addedTileSize != currSize)
            {
                Rectangle challengesTileSourceRectangle = (currSize == 1) ? menuTile_310x150SourceRectangle : menuTile_310x310SourceRectangle;
            
                menuItems.Clear();

                PivotMenuItem challengesInfo = new ChallengesInfoItem(this, challengesTileSourceRectangle);
                challengesInfo.Selected += new EventHandler<EventArgs>(challanges_selected);
                AddMenuItem(challengesInfo);

                // The social tile uses the 310x150 tile in both size classes.
                PivotMenuItem_BotLine socialTile = new PivotMenuItem_BotLine(
                    StringsBase.Get("sp_socialpoints"), this, null, Global.MenuMaterial.GetTileByName("menuico_share").SourceRectangle, PivotCategory.menuTile_310x150SourceRectangle,
                    Rectangle.Empty, new Color(87, 172, 247) * 0.4f, Color.Black * 0.5f, false, false);
                socialTile.Selected += new EventHandler<EventArgs>(social_selected);
                AddMenuItem(socialTile);

                addedTileSize = currSize;
            }
        }

        private void social_selected(object sender, EventArgs e)
        {
            // Adds the screen only if no instance is already on the stack, so repeated selection
            // opens one copy.
            if (!TeakGame.screenManager.ContainsScreen(typeof(SocialScreen)))
            {
                TeakGame.screenManager.AddScreen(new SocialScreen());
            }
        }

        private void challanges_selected(object sender, EventArgs e)
        {
            if (!TeakGame.screenManager.ContainsScreen(typeof(ChallengesScreen)))
            {
                TeakGame.screenManager.AddScreen(new ChallengesScreen());
            }
        }
    }
}
