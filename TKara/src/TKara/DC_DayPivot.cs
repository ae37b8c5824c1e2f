/*
 * A pivot category lists one day's daily challenges. LoadContent subscribes to the global
 * services' day-completed event and then requests that day's data. The callback rebuilds the items
 * from the returned challenges, renames the pivot, sets DC_DayScreen.isDayComplete, refreshes the
 * parent's progress meter on the first result only, and re-lays out the items. A failed result
 * shows an error and closes the parent screen. Selecting a challenge opens a play message; its
 * "play" button pushes a loading screen with the challenge data passed through
 * DectryptDailyChallangeData. The casts require motherScreen to be a DC_DayScreen.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolneRix;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TKara
{
    class DC_DayPivot : PivotCategory
    {
        #region Members

        private int year;
        private int month;
        private int day;

        /// <summary>
        /// Stays true until the first successful result, so the progress meter is refreshed only
        /// once.
        /// </summary>
        private bool initialRefresh;

        #endregion

        #region Initialize

        /// <summary>
        /// Initiate pivot info menu
        /// </summary>
        /// <param name="_name"></param>
        /// <param name="_motherScreen"></param>
        public DC_DayPivot(string _name, PivotMenuScreen _motherScreen, int _year, int _month, int _day)
            : base(_name, _motherScreen)
        {
            year = _year;
            month = _month;
            day = _day;

            initialRefresh = true;
        }

        #region Resolution change
        /// <summary>
        /// Notify from menu screen on resolution changes
        /// </summary>
        public override void ResolutionChanged()
        {
            // Vertical scrolling uses a 4-by-2 grid filled spot by spot from left to right, and
            // the items are re-sorted at once. Horizontal scrolling uses two rows filled top to
            // bottom and leaves maxColumns unchanged.
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                maxRows = 4;
                maxColumns = 2;
                sortDirection = SortDirection.FillSpotLTR;
                SortMenuItems();
            }
            else
            {
                maxRows = 2;
                sortDirection = SortDirection.TopToBottom;
            }
            base.ResolutionChanged();
        }
        #endregion

        #region Load & Unload
        public override void LoadContent(ContentManager content)
        {
            // The handler is attached before the request is sent, so the reply is routed to
            // GetDayCompletedEvent.
            GameSettings.Global.GlobalServicesManager.GlobalServices.DC_GetDayCompletedEvent += new DC_GetDayCompletedEventArgs(GetDayCompletedEvent);
            GameSettings.Global.GlobalServicesManager.GlobalServices_DC_GetDay(true, year, month, day);

            base.LoadContent(content);
        }

        public override void UnloadContent()
        {
            if (GameSettings.Global != null && 
                GameSettings.Global.GlobalServicesManager != null && 
                GameSettings.Global.GlobalServicesManager.GlobalServices != null)
            {
                // Removing a new delegate for the same method and target detaches the handler
                // added in LoadContent. The null checks let unloading proceed when the global
                // services are gone.
                GameSettings.Global.GlobalServicesManager.GlobalServices.DC_GetDayCompletedEvent -= new DC_GetDayCompletedEventArgs(GetDayCompletedEvent);
            }

            base.UnloadContent();
        }
        #endregion

        #endregion

        #region Callbacks and callback subscribtions
        /// <summary>
        /// Callback for day challanges get
        /// </summary>
        protected void GetDayCompletedEvent(object sender, SolneRix.MinetixGamesServiceReference.DC_DayData dayData)
        {
            // Data without a challenge list counts as a failure and takes the else path.
            if (dayData != null && dayData.challenges != null)
            {
                if (menuItems == null)
                    menuItems = new List<PivotMenuItem>();
                // Clearing first makes a repeated callback replace the items rather than append
                // duplicates.
                menuItems.Clear();

                name = string.Format(StringsBase.Get("dc_challengesday"), day);
                
                // The flag starts true and any incomplete challenge clears it. Example: three
                // challenges with one incomplete give false; an empty list leaves it true.
                DC_DayScreen.isDayComplete = true;
                foreach (SolneRix.MinetixGamesServiceReference.DC_ChallengeData challangeData in dayData.challenges)
                {
                    DC_DayPivotItem item = new DC_DayPivotItem(challangeData.name, this, challangeData);
                    item.Selected += new EventHandler<EventArgs>(challangeItem_Selected);
                    AddMenuItem(item);

                    if (challangeData != null && challangeData.isCompleted == false)
                        DC_DayScreen.isDayComplete = false;
                }

                // Only the first result copies the month's percent into the meter; later results
                // leave the drawn value as it is.
                if (initialRefresh == true)
                    ((DC_DayScreen)motherScreen).progressMeter.Refresh();
                initialRefresh = false;

                // Calls this class's override, which re-sorts the new items in vertical mode
                // before the base layout.
                ResolutionChanged();
            }
            else
            {
                // The error text is skipped when the screen is already exiting, but ExitScreen is
                // still called.
                if (motherScreen.IsExiting == false)
                    GameSettings.Global.DisplayMessage(StringsBase.Get("error_failedretrievedatasignedin"));
                motherScreen.ExitScreen();
            }
        }
        #endregion

        #region Update & Draw

        /// <summary>
        /// Update
        /// </summary>
        public override void Update(float _elapsedTime)
        {
            base.Update(_elapsedTime);
        }
        #endregion

        #region Item Selected
        void challangeItem_Selected(object sender, System.EventArgs e)
        {
            // Taps are ignored while the meter is animating, so a challenge cannot be opened
            // during the fill animation or a medal message.
            if (((DC_DayScreen)motherScreen).progressMeter.IsAnimating())
                return;

            DC_PlayMsg msg = new DC_PlayMsg(((DC_DayPivotItem)sender).ChallangeData, false);
            msg.Selected += new EventHandler<SharedClasses.CommonMsgBtnEventArgs>(playMsg_Selected);
            motherScreen.ScreenManager.AddScreen(msg);
        }

        void playMsg_Selected(object sender, SharedClasses.CommonMsgBtnEventArgs e)
        {
            DC_PlayMsg s = (DC_PlayMsg)sender;
            // Any button ID other than "play" does nothing here.
            if (e.ID_string == "play")
                motherScreen.ScreenManager.AddScreen(new LoadingScreen(GameSettings.Global.GlobalServicesManager.DectryptDailyChallangeData(s.ChallangeData), false));
        }
        #endregion

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _selected);

            // An empty pivot gets a fixed width after the base draw, for example 600 at MenuScale
            // 2.
            if (menuItems == null || menuItems.Count == 0)
                Width = 300.0f * GameSettings.Global.MenuScale;
        }
    }
}
