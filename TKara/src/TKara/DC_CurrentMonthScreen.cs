/*
 * Shows the current month's daily-challenge progress as a pivot menu with a month-info pivot and a
 * pivot for the year and month read from the clock at construction. Behind the pivots it draws a
 * dimmed backdrop, a dark band edged by two menu-line sprites, and a progress meter centred in
 * that band. from_day is the state carried through the screen: it is saved when the app tombstones
 * and passed to a new DC_DayScreen when this screen exits. LoadContent must run before drawing,
 * because it creates the progress meter and resolves the menu-line rectangle that
 * DrawBetweenBackAndPivots uses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using SolneRix;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using System;
using System.Linq;

namespace TKara
{
    class DC_CurrentMonthScreen : PivotMenuScreen
    {
        /// <summary>
        /// Source rectangle of the "menuline" tile in the menu texture, used for both line sprites
        /// that edge the band.
        /// </summary>
        private Rectangle menuline_srcRec;

        /// <summary>
        /// Created only in LoadContent, so Draw must not run before LoadContent.
        /// </summary>
        private DC_ProgressMeter progressMeter;

        /// <summary>
        /// Day this screen was opened from; used only to reopen DC_DayScreen on exit and to restore
        /// the screen after tombstoning.
        /// </summary>
        private int from_day;
        private int year;
        private int month;

        public DC_CurrentMonthScreen(int _from_day)
        {
            from_day = _from_day;

            // Read once, so the month pivot keeps the month that was current when the screen was
            // built.
            year = System.DateTime.Now.Year;
            month = System.DateTime.Now.Month;

            // The order of adding sets the pivot order: month info first, then the month pivot,
            // whose title is the upper-cased loading text.
            categories.Add(new DC_MonthInfoPivot(StringsBase.Get("dc_monthprogress"), this));
            categories.Add(new DC_CurrentMonthPivot(StringsBase.Get("com_loading").ToUpper(), this, year, month));

            this.DisplayBackBtn = true;

            this.TransitionOnTime = 0.5f;
            this.TransitionOffTime = 0.5f;

            // Only taps and holds are delivered to this screen's input handling.
            EnabledGestures = GestureType.Tap | GestureType.Hold;
        }

        #region Content

        /// <summary>
        /// Load content
        /// </summary>
        public override void LoadContent()
        {
            // Resolved once here rather than per frame; the progress meter resolves its own tiles
            // in its LoadContent.
            menuline_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuline").SourceRectangle;

            progressMeter = new DC_ProgressMeter();
            progressMeter.LoadContent();

            base.LoadContent();
        }

        #endregion

        #region Tombstoning

        /// <summary>
        /// Handle Tombstone of application
        /// </summary>
        public override void applicationIsTombstoning()
        {
            // Add variables to ensure the correct recovery of this screen
            ScreenManagerBase.AddTombstoneVariable("dc_currentmonthscreen_fromday", from_day);
            base.applicationIsTombstoning();
        }

        #endregion

        #region Resolution

        /// <summary>
        /// Resolution changed
        /// </summary>
        public override void ResolutionChanged()
        {
            // The scroll direction is assigned before the base call, and the crop check below
            // reads it.
            if (GameSettings.Global.UseVerticalMenu == true)
                scrollDirection = PivotMenuScreenBase.ScrollDirection.Vertical;
            else
                scrollDirection = PivotMenuScreenBase.ScrollDirection.Horizontal;

            // When visible area gets bigger -> crop back btn
            base.ResolutionChanged();
            // On large screens in vertical mode, a back button that reaches below
            // basePosition_tl.Y is moved to a scaled top-left spot. Example: with MenuScale 1.5
            // its Y becomes 30.
            if (GameSettings.Global.IsPhone == false &&
                GameSettings.Global.TinyTablet == false &&
                scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical &&
                backBtn_Rectangle.Bottom > basePosition_tl.Y)
            {
                // The width and height are given as zero and left to SetBackBtnSize on the next
                // line.
                backBtn_Rectangle = new Rectangle((int)(PivotCategory.btn_offset_largescreen * GameSettings.Global.MenuScale), (int)(20.0f * GameSettings.Global.MenuScale), 0, 0);
                SetBackBtnSize();
            }
        }

        #endregion

        #region Open / Close Screen + Back btn

        /// <summary>
        /// Cancel - close screen
        /// </summary>
        protected override void OnCancel()
        {
            // Repeated cancels during the exit transition return here and do not call ExitScreen
            // again.
            if (IsExiting == true)
                return;
            ExitScreen();
            base.OnCancel();
        }

        /// <summary>
        /// Exit screen
        /// </summary>
        public override void ExitScreen()
        {
            // Open day screen
            if (this.ScreenManager.ContainsScreen(typeof(DC_DayScreen)) == false)
                this.ScreenManager.AddScreen(new DC_DayScreen(from_day));

            // The day screen is pushed before this screen's own exit starts; the ContainsScreen
            // check keeps a second DC_DayScreen from being stacked when one is already present.
            base.ExitScreen();
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Handle input received from gamePad etc.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // While exiting, input is dropped, so no pivot item can be selected during the
            // transition out.
            if (IsExiting == true)
                return;

            base.HandleInput(input);
        }

        #endregion

        #region Update / Draw

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draw screen
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
        }

        // Real draw called from base PivotMenuScreenBase.Draw
        protected override void DrawBetweenBackAndPivots(float elapsedTime)
        {
            // Draw black
            screenManager.DrawRectangle(new Rectangle(0, 0, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y), Color.Black * 0.7f * TransitionAlpha);

            // Draw lines behind menu to add depth
            float menuline_height = 94.0f * GameSettings.Global.MenuScale;
            // The band's top line follows the back button: with TransitionPosition 0, Bottom 120,
            // Height 80 and MenuScale 1 the top line is at 120 - 40 + 47 = 127. As
            // TransitionPosition rises toward 1, the first term shrinks and the lines slide up.
            float topMenulineY = (1.0f - TransitionPosition) * BackBtn_Rectangle.Bottom - BackBtn_Rectangle.Height * 0.5f + menuline_height * 0.5f;
            // The second line sits one line height above the first; in the example it is at 127 -
            // 94 = 33.
            float botMenulineY = topMenulineY - menuline_height;

            // Blank tile tinted black fills the band from botMenulineY down for one line height,
            // so it spans the space between the two lines.
            screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Rectangle(0, (int)botMenulineY, GameSettings.Global.screenResolution.X, (int)menuline_height), new Rectangle?(this.ScreenManager.Blank_srcRec), Color.Black * 0.65f * TransitionAlpha, 0, Vector2.Zero, SpriteEffects.None, 0.091f);
            // The line tile is stretched to the full screen width: with a 1280 px screen and a 256
            // px tile, the X scale is 5. Its origin is centred, and it is flipped vertically for
            // the upper edge.
            screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, botMenulineY), new Rectangle?(menuline_srcRec), Color.White * TransitionAlpha, 0, new Vector2(menuline_srcRec.Width * 0.5f, (float)menuline_srcRec.Height * 0.5f), new Vector2((float)GameSettings.Global.screenResolution.X / (float)menuline_srcRec.Width, GameSettings.Global.MenuScale), SpriteEffects.FlipVertically, 0.090f);
            // Same sprite, unflipped, on the lower edge at topMenulineY.
            screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, topMenulineY), new Rectangle?(menuline_srcRec), Color.White * TransitionAlpha, 0, new Vector2(menuline_srcRec.Width * 0.5f, (float)menuline_srcRec.Height * 0.5f), new Vector2((float)GameSettings.Global.screenResolution.X / (float)menuline_srcRec.Width, GameSettings.Global.MenuScale), SpriteEffects.None, 0.090f);

            // Draw progress meter
            float barX = (GameSettings.Global.screenResolution.X < 900) ? (float)BackBtn_Rectangle.Right : 0;
            float barWidth = (float)GameSettings.Global.screenResolution.X - barX;
            // topMenulineY minus half a line height equals botMenulineY plus half, so the meter is
            // vertically centred in the band.
            progressMeter.Draw(screenManager.SpriteBatch, new Vector2(barX + barWidth * 0.5f, topMenulineY - menuline_height * 0.5f), GameSettings.Global.MenuScale, barWidth, TransitionAlpha, elapsedTime, 0.089f);

            // Draw pivot stuff
            base.DrawBetweenBackAndPivots(elapsedTime);
        }

        #endregion
    }
}
