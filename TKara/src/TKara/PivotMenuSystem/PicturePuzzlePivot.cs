/*
 * Presents a menu category of picture puzzles loaded from a named puzzle list, which is either the
 * default list or one tied to an in-app purchase. If that purchase is not owned, it shows only a
 * buy item, and Draw keeps checking ownership until it is. Once unlocked, Draw waits until the
 * screen is idle and exactly two screens are open, then asks SaveManager for the list. ListLoaded
 * builds a PicturePuzzleItem per entry, and later refreshes, triggered after a puzzle is chosen,
 * call RefreshList to copy saved progress, medals and lock state into the items. ResolutionChanged
 * and Draw both restore the global MenuScale after their base calls.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using FloodedRenderEngine.Helpers;

namespace TKara.PivotMenuSystem
{
    class PicturePuzzlePivot : PivotCategory, IDisposable
    {
        /// <summary>
        /// Owned by this pivot; created in BackgroundLoad and released by Dispose or UnloadContent.
        /// </summary>
        private ThreadSafeContentManager content = null;
        bool needRefresh;
        /// <summary>
        /// True until the first list request is sent; afterwards a pending refresh calls
        /// RefreshList instead of requesting again.
        /// </summary>
        bool firstRefresh;

        /// <summary>
        /// Static so PicturePuzzleItem.Draw can draw the same lock icon; it is set in Load.
        /// </summary>
        public static Rectangle lockedPuzzle;

        /// <summary>
        /// Draw and buy_Selected act only when the screen manager holds exactly this many screens,
        /// so nothing happens while another screen is on top.
        /// </summary>
        const int minimumNrOfScreens = 2;

        InAppPurchaseType purchaseType;
        string puzzleListName;

        bool isLocked;
        bool isLoading;
        public bool IsLoading { get { return isLoading; } }
        
        bool graphicsContentLoaded;
        public bool GraphicsContentLoaded { get { return graphicsContentLoaded; } }
        
        /// <summary>
        /// InAppPurchaseType.length stands for "no purchase": the pivot is never locked and reads
        /// the list named "PuzzleList".
        /// </summary>
        public PicturePuzzlePivot(string _name, PivotMenuScreenBase _motherScreen)
            : this(_name, _motherScreen, InAppPurchaseType.length)
        { }

        public PicturePuzzlePivot(string _name, PivotMenuScreenBase _motherScreen, InAppPurchaseType _purchaseType)
            : base(_name, _motherScreen)
        {
            sortDirection = SortDirection.TopToBottom;

            // Two rows on a phone without the portrait grid, otherwise three.
            maxRows = GameSettings.Global.IsPhone && !GameSettings.UsePortraitGrid ? 2 : 3;

            purchaseType = _purchaseType;
            if (purchaseType == InAppPurchaseType.length)
            {
                isLocked = false;
                puzzleListName = "PuzzleList";
            }
            else
            {
                // Locked when the purchase has no ownership entry or is recorded as not owned; the
                // list name is then the enum member's name.
                isLocked = !GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey((int)_purchaseType) || GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned[(int)_purchaseType] == false;
                puzzleListName = _purchaseType.ToString();
            }

            isLoading = false;
            needRefresh = true;
            firstRefresh = true;
            graphicsContentLoaded = false;
        }
        public override void LoadContent(ContentManager _content)
        {
            Run_BackgroundLoad(_content);
        }
        public void Dispose()
        {
            if (content != null)
            {
                content.Unload();
                content.Dispose();
            }
            content = null;
        }

        protected override void BackgroundLoad(ContentManager _content)
        {
            // A separate content manager rooted at "Content" loads this pivot's own textures, such
            // as the buy image, so they can be unloaded independently of the _content passed in.
            content = new ThreadSafeContentManager(motherScreen.ScreenManager.Game.Services, "Content");

            Load(content);

            base.BackgroundLoad(_content);
        }
        private void Load(ContentManager _content)
        {

            lockedPuzzle = GameSettings.Global.MenuMaterial.GetTileByName("menuico_locked").SourceRectangle;

            if (isLocked)
            {
                // The locked state shows a single large buy item that uses the 310x310 menu tile.
                PivotMenuItem ppi_pla = new PivotMenuItem(StringsBase.Get("buy_info_puzzlepack1"), this,
                    _content.Load<Texture2D>("Textures/Menu/menubuy_ppspace"),
                    new Rectangle(0, 0, 0, 0), menuTile_310x310SourceRectangle);

                ppi_pla.Selected += new EventHandler<EventArgs>(buy_Selected);
                AddMenuItem(ppi_pla);
                SortMenuItems();
            }

            ResolutionChanged();

            // Draw does nothing beyond the base drawing until this flag is set.
            graphicsContentLoaded = true;

        }
        public override void UnloadContent()
        {
            if (content != null)
            {
                content.Unload();
                content = null;
            }
            // Forces three full garbage collections after unloading the pivot's content.
            for (int i = 0; i < 3; i++)
                System.GC.Collect();

            base.UnloadContent();
        }
        // Select
        void buy_Selected(object sender, EventArgs e)
        {
            // Leaves the menu screen and opens a purchase screen for puzzlepack1, but only if the
            // pack is still unowned and no other screen is already open.
            if (motherScreen.ScreenManager.NrOfScreens() == minimumNrOfScreens) //check if alredy have in-app screen
            {
                if (!GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey((int)purchaseType) || GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned[(int)purchaseType] == false)
                {
                    motherScreen.ExitScreen();
                    TeakGame.screenManager.AddScreen(new BuyScreen(InAppPurchaseType.puzzlepack1));
                }
            }
        }

        public override void ResolutionChanged()
        {
            // The base call may change the shared MenuScale, so it is saved here and restored at
            // the end.
            float lastScale = GameSettings.Global.MenuScale;

            maxRows = GameSettings.Global.IsPhone && !GameSettings.UsePortraitGrid ? 2 : 3;

            if (isLocked)
            {
                // The locked view uses a fixed 3x3 grid filled left to right.
                maxColumns = 3;
                maxRows = 3;

                sortDirection = SortDirection.FillSpotLTR;
                SortMenuItems();
            }
            else if (GameSettings.Global.UseVerticalMenu)
            {
                maxColumns = 2;
                // Two columns with enough rows for all items, e.g. 7 items give 7/2+1 = 4 rows.
                maxRows = menuItems.Count / 2 + 1;

                sortDirection = SortDirection.FillSpotLTR;
                SortMenuItems();
            }
            else
                sortDirection = SortDirection.TopToBottom;

            base.ResolutionChanged();

            GameSettings.Global.MenuScale = lastScale;
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            float lastScale = GameSettings.Global.MenuScale;

            base.Draw(_spriteBatch, _position, _selected);

            //if there is no content return
            if (!graphicsContentLoaded)
            {
                GameSettings.Global.MenuScale = lastScale;
                return;
            }

            if (isLocked)
            {
                // If the purchase has been completed while this pivot is shown, the buy item is
                // cleared and the pivot is unlocked in the same call. needRefresh is still true at
                // that point, so the list load below can start.
                if (GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey((int)purchaseType) && GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned[(int)purchaseType])
                {
                    contentLoaded = false;
                    isLocked = false;
                    menuItems.Clear();
                }
                else
                {
                    // Still unowned: the buy item counts as loaded and no puzzle list is
                    // requested.
                    contentLoaded = true;
                    GameSettings.Global.MenuScale = lastScale;
                    return;
                }
            }

            //check to load the list
            if (motherScreen != null && motherScreen.TransitionPosition == 0 && !motherScreen.IsExiting && motherScreen.LoadComplete && !((PicturePuzzleScreen)motherScreen).IsLoading && needRefresh && !GameSettings.Global.SaveManager.LoadingPuzzleList && TeakGame.screenManager.NrOfScreens() == minimumNrOfScreens)
            {
                // Entered only when the screen is fully on, not exiting, done loading, no puzzle
                // or list load is in progress, a refresh is pending and exactly two screens exist;
                // contentLoaded stays false until the list is filled.
                contentLoaded = false;
                if (firstRefresh)
                {
                    try
                    {
                        //the SaveManager calls ListLoaded when the list is ready
                        GameSettings.Global.SaveManager.PuzzleListLoaded += ListLoaded;
                        // Any exception from subscribing or requesting is swallowed, and isLoading
                        // and firstRefresh are still updated below.
                        GameSettings.Global.SaveManager.LoadPuzzleListRequest(false, puzzleListName, motherScreen.ScreenManager.Content);
                    }
                    catch { }

                    isLoading = true;
                    firstRefresh = false;
                }
                else
                {
                    // Its possible that the ListLoaded event is fired before the graphicsContentLoaded property is true so that
                    // RefreshList() is never called for results of the first ListLoaded event. Therefore, we need to call it here,
                    // but only if we are sure that ListLoaded event has being called at least once before.
                    RefreshList();
                }
                // Cleared so the load or refresh runs once; ppi_Selected sets it again when a
                // puzzle is opened.
                needRefresh = false;
            }

            GameSettings.Global.MenuScale = lastScale;
        }

        private void RefreshList()
        {
            // Saved puzzles are keyed by "<service id>_<puzzle name>".
            string serviceId = GameSettings.Global.ServiceManager.LastServiceID_nonnull;
            int i = 0;
            SavedPuzzleBinary lastSavedPuzzle = null;
            byte unlockedPackCount = 0;

            foreach (PicturePuzzleItem ppi in menuItems)
            {
                if (GameSettings.Global.SaveManager.SavedPuzzles.ContainsKey(serviceId + "_" + ppi.puzzleListItem.Name))
                {
                    SavedPuzzleBinary spb = GameSettings.Global.SaveManager.SavedPuzzles[serviceId + "_" + ppi.puzzleListItem.Name];//any player! no name check here!
                    ppi.puzzleListItem.Completed = spb.PercentCompleted.ToString() + "%";

                    int bestMedal = 0;
                    // A BestMoves of 0 or less means unsolved and gives no medal. With
                    // MedalMaxMoves {20, 30, 40}, 25 moves gives medal 2, while 45 moves gives
                    // medal 0 but still counts as solved.
                    if (spb.BestMoves > 0)
                    {
                        if (spb.BestMoves <= ppi.puzzleListItem.MedalMaxMoves[0])
                            bestMedal = 1;
                        else if (spb.BestMoves <= ppi.puzzleListItem.MedalMaxMoves[1])
                            bestMedal = 2;
                        else if (spb.BestMoves <= ppi.puzzleListItem.MedalMaxMoves[2])
                            bestMedal = 3;

                        unlockedPackCount++;
                    }
                    ppi.puzzleListItem.BestMedal = bestMedal;

                    //check unlocked // only for packs
                    if (lastSavedPuzzle != null && i > 0 && lastSavedPuzzle.BestMoves <= 0)//packs
                    {
                        ppi.Locked = true;
                    }
                    else if ((lastSavedPuzzle != null && lastSavedPuzzle.BestMoves > 0) || i == 0)
                    {
                        ppi.Locked = false;
                    }
                    lastSavedPuzzle = spb;

                    // Recomputes the item's text pivots for the new percentage string.
                    ppi.ResolutionChanged();
                }
                else
                {
                    // An unsaved puzzle right after a solved one is unlocked. Resetting
                    // lastSavedPuzzle means the items after it keep their current lock state until
                    // another saved puzzle is found.
                    if (lastSavedPuzzle != null && lastSavedPuzzle.BestMoves > 0)
                    {
                        ppi.Locked = false;
                        lastSavedPuzzle = null;
                    }
                }
                i++;
            }

            contentLoaded = true;
        }

        private void ListLoaded(object sender, SaveManager.PuzzleListLoadedEventArgs e)
        {
            // PuzzleListLoaded is shared by all pivots, so lists for other names are ignored and
            // this handler stays subscribed.
            if (puzzleListName != e.puzzleListName)
                return;

            isLoading = false;
            // Unsubscribes after the first matching list, so later loads do not rebuild the items;
            // further updates go through RefreshList.
            GameSettings.Global.SaveManager.PuzzleListLoaded -= ListLoaded;

            menuItems.Clear();

            int i = 0;
            foreach (PuzzleListItem pli in e.puzzleList.PuzzleItems)
            {
                PicturePuzzleItem ppi = new PicturePuzzleItem(this, pli);
                // Only the first four puzzles (indices 0 to 3) are playable in trial mode.
                if (i > 3)
                {
                    ppi.NotInTrial = true;
                }

                //check unlocked // only for packs
                if (i > 0 && e.puzzleList.PuzzleItems[i - 1].BestMedal <= 0)//packs
                {
                    // Initial lock state comes from the list data: locked when the preceding
                    // puzzle has no medal.
                    ppi.Locked = true;
                }

                ppi.Selected += new EventHandler<EventArgs>(ppi_Selected);
                this.AddMenuItem(ppi);

                i++;
            }

            ResolutionChanged();
            base.LoadContent(null);
        }


        void ppi_Selected(object sender, EventArgs e)
        {
            PicturePuzzleItem ppi = (PicturePuzzleItem)sender;
            // Trial restriction is checked before the lock, so a trial user sees the trial screen
            // even for a locked puzzle.
            if (GameSettings.Global.IsTrial && ppi.NotInTrial)
            {
                TrialScreen ts = new TrialScreen();
                TeakGame.screenManager.AddScreen(ts);
                return;
            }
            if (ppi.Locked)
            {
                string m = StringsBase.Get("message_tounlock");
                TeakGame.screenManager.AddScreen(new MessageBoxClassicScreen(m));
                return;
            }

            //Refresh the puzzle list after the loading, not here
            needRefresh = true;
            
            // needRefresh is set first, so once the puzzle screen closes and only two screens
            // remain, Draw calls RefreshList to show the new progress.
            TeakGame.screenManager.AddScreen(new LoadingScreen(GameMode.Puzzle, ppi.puzzleListItem.Name, -1, false));
        }
    }
}
