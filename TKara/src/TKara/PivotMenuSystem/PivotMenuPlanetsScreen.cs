/*
 * Defines the campaign planet picker. CampaignPlanetPivotItem draws one planet tile: two
 * counter-rotating starbursts behind the planet art, a done mark when every map has stars, and a
 * bottom strip with the game-mode icon and title, a pay icon or play button, and the star count.
 * CampaignPlanetsPivot loads one such tile per entry of Global.CampaignPlanets and lays them out
 * in a single row or, with a vertical menu, a single column. Selecting a tile opens a
 * CampaignPlanetScreen for that planet and marks the pivot for refresh, so the next Update
 * re-reads each tile's star counts and completion.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using FloodedRenderEngine.Helpers;
using static TKara.GameSettings;

namespace TKara.PivotMenuSystem
{
    class CampaignPlanetPivotItem : PivotMenuItem
    {
        /// <summary>
        /// Public so the selection handler can pass the planet to CampaignPlanetScreen.
        /// </summary>
        public CampaignPlanet planetItem;

        string nrOfStarsString;
        Vector2 nrOfStarsStringPivot;
        /// <summary>
        /// Shared by every planet tile; filled once by the first constructor that gets past the
        /// null checks.
        /// </summary>
        static Rectangle starOnSourceRectangle;
        static Rectangle starOffSourceRectangle;
        static Rectangle planetdone_srcRec;
        static Rectangle planettile_srcRec;
        static Rectangle levelbtn_play_srcRec;
        static Rectangle menuico_pay_srcRec;

        Rectangle gameModeSourceRectangle;
        /// <summary>
        /// True only when every map of this planet has bestStars above zero; a planet with no maps
        /// counts as done.
        /// </summary>
        bool hasPlayedAllMaps;
        string gameModeTitle;
        Vector2 gameModeTitlePivot;

        /// <summary>
        /// The base call guards against a missing tiles material, planet or tile name, passing a
        /// null texture or Rectangle.Empty, so the early exit below can run.
        /// </summary>
        public CampaignPlanetPivotItem(PivotCategory _motherPivot, CampaignPlanet _pli)
            : base(null, _motherPivot,
                    ((CampaignPlanetsScreen.CampaignTilesMaterial != null) ? CampaignPlanetsScreen.CampaignTilesMaterial.Texture : null),
                    null,
                    ((_pli != null && CampaignPlanetsScreen.CampaignTilesMaterial != null && _pli.tilename != null) 
                        ? CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName(_pli.tilename).SourceRectangle : Rectangle.Empty))
        {
            planetItem = _pli;

            // Without the material or planet the menu screen is closed and the tile is left unset.
            if (CampaignPlanetsScreen.CampaignTilesMaterial == null || _pli == null)
            {
                if (_motherPivot != null && _motherPivot.MotherScreen != null)
                    _motherPivot.MotherScreen.ExitScreen();
                return;
            }

            if(planetItem.title != null)
                gameModeTitle = planetItem.title.ToUpper();
            else
                gameModeTitle = "";

            // The game-mode icon tile is named from the numeric win condition, e.g. win condition
            // 2 gives "gm_2".
            gameModeSourceRectangle = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName(
                String.Format("gm_{0}",(int)_pli.winConditions)).SourceRectangle;

            Refresh();

            // A zero width marks the static rectangles as not yet filled, so only the first tile
            // looks them up.
            if (starOnSourceRectangle.Width == 0)
            {
                starOnSourceRectangle = Global.MenuMaterial.GetTileByName("ico_staron").SourceRectangle;
                starOffSourceRectangle = Global.MenuMaterial.GetTileByName("ico_staroff").SourceRectangle;

                planetdone_srcRec = Global.MenuMaterial.GetTileByName("ico_done").SourceRectangle;
                
                planettile_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("planettile").SourceRectangle;
                levelbtn_play_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("levelbtn_play").SourceRectangle;

                menuico_pay_srcRec = Global.MenuMaterial.GetTileByName("menuico_pay").SourceRectangle;
            }
        }

        /// <summary>
        /// Recomputes the star label and the completion flag from current map data, then
        /// re-measures text; called by the constructor and by CampaignPlanetsPivot.Update.
        /// </summary>
        public void Refresh()
        {
            // Example: 5 of 9 stars gives "5/9".
            nrOfStarsString = String.Format("{0}/{1}", planetItem.nrOfStars, planetItem.nrOfStarsMax);

            hasPlayedAllMaps = true;
            CampaignMap[] campaignMaps = Global.CampaignMapList[planetItem.index];
            for (int i = 0; i < campaignMaps.Length; i++)
            {
                if (campaignMaps[i].bestStars <= 0)
                {
                    hasPlayedAllMaps = false;
                    break;
                }
            }

            ResolutionChanged();
        }

        public override void ResolutionChanged()
        {
            if (nrOfStarsString != null && planetItem.title != null)
            {
                // The pivots are half the measured text size, so the text is drawn about its
                // centre.
                nrOfStarsStringPivot = TeakGame.screenManager.Font.MeasureString(nrOfStarsString) * new Vector2(0.5f, 0.5f);
                gameModeTitlePivot = TeakGame.screenManager.Font.MeasureString(planetItem.title) * new Vector2(0.5f, 0.5f);
            }

            base.ResolutionChanged();

            // Set after base.ResolutionChanged, so the tile always spans one grid cell.
            Width = Height = 1;
        }

        public override void HandleInput(InputState _input, bool _selected)
        {
            Vector2 itemSize = motherPivot.MenuItemSize;
            Vector2 itemSpacing = motherPivot.MenuItemSpacing;

            // Reacts to a new click or a held mouse button; other input is ignored.
            bool newClick = _input.NewClick;
            bool mouseDown = _input.IsMouseDown();

            if (newClick || mouseDown)
            {
                bool oneClick = false;
                bool mouseHover = false;

                // The hit test uses the current mouse position. The hit area is the lower half of
                // the tile: it starts half an item height down, is one item wide and half an item
                // tall. Example: 310x310 item at scale 1 gives a 310x155 area starting 155 pixels
                // below the top.
                if (InputHelper.ClickedOnObject((oneClick) ? _input.ClickPosition : _input.GetMousePosition(),
                    new Vector2(lastDrawPosition.X, lastDrawPosition.Y + itemSize.Y * 0.5f * Global.MenuScale),
                    Width * (int)(itemSize.X * Global.MenuScale), Height * (int)(itemSize.Y * 0.5f * Global.MenuScale)))
                {
                    if (newClick)
                        oneClick = newClick;
                    else
                        mouseHover = mouseDown;
                }

                // Only a click or hold inside that area reaches the base handler, which raises
                // Selected.
                if (oneClick || mouseHover)
                {
                    base.HandleInput(_input, _selected);
                }
            }
        }
        
        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            // Stored for HandleInput's hit test.
            lastDrawPosition = _position;

            Color planetColor = Color.White * _alpha;
            Color effectColor = Color.White * _alpha;

            Color starColor = Color.Black * _alpha;

            // Selection darkens the planet parts towards grey in proportion to selectionAlpha.
            if (selectionAlpha > 0)
                planetColor = Color.Lerp(Color.White, new Color(100, 100, 100), selectionAlpha) * _alpha;

            // The pressed state is cleared on every draw, so it lasts one frame.
            if (isPressed)
                isPressed = false;

            float scale = Global.MenuScale;

            Vector2 drawPos;
            //draw back effect
            drawPos = _position;
            // Centre of the tile's art; the Y offset uses 0.47 of the item width.
            drawPos.X += motherPivot.MenuItemSize.X * 0.5f * scale;
            drawPos.Y += motherPivot.MenuItemSize.X * 0.47f * scale;

            // The two starbursts turn at 0.3 times the total elapsed time in opposite directions.
            // Each is scaled so its height is 1.1 times the back tile's height.
            _spriteBatch.Draw(CampaignPlanetsScreen.CampaignTilesMaterial.Texture, drawPos, CampaignPlanetsScreen.effect_starburst1SourceRectangle, effectColor,
                Global.TotalElapsedTime * 0.3f, new Vector2((float)CampaignPlanetsScreen.effect_starburst1SourceRectangle.Width * 0.5f, 
                    (float)CampaignPlanetsScreen.effect_starburst1SourceRectangle.Height * 0.5f), 
                ((float)backSourceRectangle.Height) / ((float)CampaignPlanetsScreen.effect_starburst1SourceRectangle.Height) * scale * 1.1f, 
                SpriteEffects.None, 0.47f);
            
            _spriteBatch.Draw(CampaignPlanetsScreen.CampaignTilesMaterial.Texture, drawPos, CampaignPlanetsScreen.effect_starburst2SourceRectangle, effectColor,
                -Global.TotalElapsedTime * 0.3f, new Vector2((float)CampaignPlanetsScreen.effect_starburst2SourceRectangle.Width * 0.5f,
                    (float)CampaignPlanetsScreen.effect_starburst2SourceRectangle.Height * 0.5f), 
                ((float)backSourceRectangle.Height) / ((float)CampaignPlanetsScreen.effect_starburst2SourceRectangle.Height) * scale * 1.1f,
                SpriteEffects.None, 0.47f);

            // back
            _spriteBatch.Draw(texture, drawPos, backSourceRectangle, effectColor, 0, 
                new Vector2(backSourceRectangle.Width * 0.5f, backSourceRectangle.Height * 0.5f), scale,
                SpriteEffects.None, 0.46f);

            // The done mark is drawn over the back only when every map of the planet has stars.
            if (hasPlayedAllMaps)
            {
                float currScale = scale;
                _spriteBatch.Draw(Global.MenuMaterial.Texture, drawPos, planetdone_srcRec, planetColor, 0,
                    new Vector2(planetdone_srcRec.Width * 0.5f, planetdone_srcRec.Height * 0.5f), currScale,
                    SpriteEffects.None, 0.4f);
            }


            Vector2 backPosition = _position;
            float planetTileHeight = (float)planettile_srcRec.Height * scale;
            // Anchors the progress strip to the bottom of the item: its top is the item height
            // minus the strip height.
            backPosition.Y += motherPivot.MenuItemSize.Y * scale - planetTileHeight;

            // progress
            _spriteBatch.Draw(CampaignPlanetsScreen.CampaignTilesMaterial.Texture, 
                new Vector2(backPosition.X + motherPivot.MenuItemSize.X * 0.5f * scale, backPosition.Y), 
                planettile_srcRec, planetColor, 0,
                new Vector2(planettile_srcRec.Width * 0.5f, 0),
                new Vector2(scale), SpriteEffects.None, 0.45f);

            // game mode
            float gameModeIconHeight = planetTileHeight * 0.43f;


            drawPos = backPosition;
            // The mode icon is left-aligned 10 scaled pixels in, centred at 27% of the strip
            // height and sized to 43% of it.
            drawPos.Y += planetTileHeight * 0.27f;
            drawPos.X += 10 * scale;
            _spriteBatch.Draw(CampaignPlanetsScreen.CampaignTilesMaterial.Texture, drawPos, gameModeSourceRectangle, planetColor, 0,
                new Vector2(0, gameModeSourceRectangle.Height * 0.5f),
                new Vector2(gameModeIconHeight / gameModeSourceRectangle.Height),
                SpriteEffects.None, 0.4f);
            
            // game mode title
            drawPos = backPosition;
            drawPos.Y += planetTileHeight * 0.76f;
            drawPos.X += 15 * scale;
            _spriteBatch.DrawString(TeakGame.screenManager.Font, gameModeTitle, 
                drawPos, starColor, 0, new Vector2(0, gameModeTitlePivot.Y),
                scale * 0.8f, SpriteEffects.None, 0.3f);

            // in app purchase
            bool drawPlayButton = true;
            // A negative purchase type means the planet is free and always shows the play button.
            if (planetItem.inAppPurchaseType >= 0 && Global.InAppPurchaseManager != null)
            {
                if (!Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey(planetItem.inAppPurchaseType)
                    || !Global.InAppPurchaseManager.InAppPurchasesOwned[planetItem.inAppPurchaseType])
                {
                    // An unowned planet shows the pay icon when its type is above 4, or when key 1
                    // is not owned. Unowned types up to 4 stay playable once key 1 is owned.
                    if (planetItem.inAppPurchaseType > 4 || //campaign pack
                        !Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey(1) || !Global.InAppPurchaseManager.InAppPurchasesOwned[1]) // on campaingn pack1 aswell
                    {
                        _spriteBatch.Draw(Global.MenuMaterial.Texture, new Vector2(backPosition.X + (motherPivot.MenuItemSize.X - 15) * scale, backPosition.Y + planetTileHeight * 0.75f), menuico_pay_srcRec, planetColor, 0,
                            new Vector2(menuico_pay_srcRec.Width, menuico_pay_srcRec.Height * 0.5f),
                            new Vector2(scale * 0.4f),
                            SpriteEffects.None, 0.4f);

                        drawPlayButton = false;
                    }
                }
            }
            
            // Pay icon and play button share the same right-aligned spot, 15 scaled pixels in from
            // the right edge.
            if (drawPlayButton)
                _spriteBatch.Draw(CampaignPlanetsScreen.CampaignTilesMaterial.Texture, new Vector2(backPosition.X + (motherPivot.MenuItemSize.X - 15) * scale, backPosition.Y + planetTileHeight * 0.75f), levelbtn_play_srcRec, planetColor, 0,
                    new Vector2(levelbtn_play_srcRec.Width, levelbtn_play_srcRec.Height * 0.5f),
                    new Vector2(scale),
                    SpriteEffects.None, 0.4f);

            // progress text
            float textScale = scale;
            drawPos = backPosition;
            // The text is drawn about its centre, so subtracting the half width puts its right
            // edge 15 scaled pixels from the tile's right edge.
            drawPos.X += motherPivot.MenuItemSize.X * scale - (nrOfStarsStringPivot.X * textScale + 15 * scale);
            drawPos.Y += planetTileHeight * 0.27f;
            _spriteBatch.DrawString(TeakGame.screenManager.Font, nrOfStarsString, drawPos, planetColor, 0,
                nrOfStarsStringPivot, textScale, SpriteEffects.None, 0.3f);
            drawPos.Y += -planetTileHeight * 0.02f;
            // The star icon sits 5 scaled pixels left of the text, right-aligned by its origin,
            // and is lit when the planet has at least one star.
            drawPos.X += -5 * scale - (nrOfStarsStringPivot.X * textScale);
            _spriteBatch.Draw(Global.MenuMaterial.Texture, drawPos, (planetItem.nrOfStars > 0) ? starOnSourceRectangle : starOffSourceRectangle,
                planetColor, 0,
                new Vector2(starOnSourceRectangle.Width, starOnSourceRectangle.Height * 0.5f), new Vector2(scale * 1.5f),
                SpriteEffects.None, 0.4f);
        }
    }

    /// <summary>
    /// Hosts one CampaignPlanetPivotItem per campaign planet, loaded in the background into its own
    /// content manager.
    /// </summary>
    class CampaignPlanetsPivot : PivotCategory, IDisposable
    {
        ThreadSafeContentManager content;

        const int minimumNrOfScreens = 2;
        /// <summary>
        /// True at construction and after a planet is opened, so Update re-reads each tile's
        /// progress.
        /// </summary>
        bool needRefresh;

        /// <summary>
        /// Locked icon rectangle, set on each Load.
        /// </summary>
        public static Rectangle lockedPuzzle;

        public CampaignPlanetsPivot(PivotMenuScreenBase _motherScreen)
            : base(null, _motherScreen)
        {
            sortDirection = PivotCategory.SortDirection.TopToBottom;

            maxRows = 1;
            maxColumns = 1;

            // Widens the horizontal gap between planet tiles.
            menuItemSpacing.X = 60;

            needRefresh = true;
        }

        public override void LoadContent(ContentManager _content)
        {
            Run_BackgroundLoad(_content);
        }

        protected override void BackgroundLoad(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
            content = new ThreadSafeContentManager(motherScreen.ScreenManager.Game.Services, "Content");

            Load(content);

            base.BackgroundLoad(_content);
        }

        private void Load(ContentManager _content)
        {
            lockedPuzzle = Global.MenuMaterial.GetTileByName("menuico_locked").SourceRectangle;

            int nrOfCampaignPlanets = Global.CampaignPlanets.Length;
            for (int i = 0; i < nrOfCampaignPlanets; i++)
            {
                // A missing global table or null planet closes the menu screen and skips that
                // index instead of adding a tile.
                if (Global == null || Global.CampaignPlanets == null || i >= Global.CampaignPlanets.Length ||
                    Global.CampaignPlanets[i] == null)
                {
                    if (motherScreen != null)
                        motherScreen.ExitScreen();
                    continue;
                }
             
                CampaignPlanetPivotItem pivotMenuItem = new CampaignPlanetPivotItem(this, 
                    Global.CampaignPlanets[i]);
                // Every tile added here is a CampaignPlanetPivotItem, which Update and
                // planet_Selected rely on when casting.
                pivotMenuItem.Selected += new EventHandler<EventArgs>(planet_Selected);

                AddMenuItem(pivotMenuItem);
            }

            base.LoadContent(_content);

            // Runs after the items exist, so the row or column count below matches the item count.
            ResolutionChanged();
        }

        /// <summary>
        /// Unlike UnloadContent, this also disposes the content manager.
        /// </summary>
        public void Dispose()
        {
            if (content != null)
            {
                content.Unload();
                content.Dispose();
            }
            content = null;
        }

        public override void UnloadContent()
        {
            if (content != null)
            {
                content.Unload();
                content = null;
            }

            for (int i = 0; i < 3; i++)
                System.GC.Collect();

            base.UnloadContent();
        }

        public override void ResolutionChanged()
        {
            float savedScale = Global.MenuScale;

            // Fixed 310x310 cells regardless of earlier settings.
            menuItemSize = new Vector2(310, 310);

            maxRows = 1;
            if (Global.UseVerticalMenu)
            {
                maxColumns = 1;
                // A vertical menu gives one column with a row per planet; the other layout gives
                // one row with a column per planet. Two is used while no item list exists.
                maxRows = (menuItems == null) ? 2 : menuItems.Count;
            }
            else
            {
                maxColumns = (menuItems == null) ? 2 : menuItems.Count;
                maxRows = 1;
            }

            base.ResolutionChanged();

            Global.MenuScale = savedScale;
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _selected);
        }

        public override void Update(float _elapsedTime)
        {
            if (needRefresh)
            {
                int nrOfItems = menuItems.Count;
                for (int i = 0; i < nrOfItems; i++)
                {
                    // Re-checks the count on each pass so a list that shrinks during the loop is
                    // not read past its end.
                    if (menuItems.Count > i)
                    {
                        CampaignPlanetPivotItem campaignPlanetPivotItem = (CampaignPlanetPivotItem)menuItems[i];
                        campaignPlanetPivotItem.Refresh();
                    }
                }

                needRefresh = false;
            }
            base.Update(_elapsedTime);
        }

        void planet_Selected(object sender, EventArgs e)
        {
            CampaignPlanetPivotItem planetPivotItem = (CampaignPlanetPivotItem)sender;
            // Only flags the refresh; progress is re-read on the next Update.
            needRefresh = true;

            TeakGame.screenManager.AddScreen(new CampaignPlanetScreen(planetPivotItem.planetItem));
        }
    }
}
