/*
 * A pivot menu for score attack modes. Given GameMode.None, it offers one score pivot for each of
 * the three modes. Given a specific mode, it shows that mode's score pivot followed by leaderboard
 * pivots, and adds the rivals pivot only when an online user with a user name exists. The chosen
 * mode is saved as an integer when the application is tombstoned. ResolutionChanged switches
 * between vertical and horizontal scrolling, and cancelling exits the screen.
 */
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;
using SharedClasses.Sound;
using TKara.PivotMenuSystem;
using SolneRix.MinetixGamesServiceReference;

namespace TKara
{
    class ScoreAttackMenuScreen : PivotMenuScreen
    {
        #region Private Fields

        /// <summary>
        /// The mode this screen was built for; it is kept so that it can be saved when tombstoning.
        /// </summary>
        GameMode gameMode;                

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_gameMode">The game mode for which this screen was chosen.</param>
        public ScoreAttackMenuScreen(GameMode _gameMode)
            : base()
        {
            gameMode = _gameMode;

            // GameMode.None means no mode was chosen yet, so the screen acts as a mode chooser.
            if (_gameMode == GameMode.None)
            {
                categories.Add(new ScoreAttackPivot(GameMode.DirectHit, this));
                categories.Add(new ScoreAttackPivot(GameMode.Time, this));
                categories.Add(new ScoreAttackPivot(GameMode.LimitedMoves, this));
            }
            else
            {
                categories.Add(new ScoreAttackPivot(_gameMode, true, false, this));
                // A rivals leaderboard needs a signed-in user with a user name. Without one, the
                // screen has three pivots instead of four.
                if (GameSettings.Global.ServiceManager.OnlineUser != null &&
                    GameSettings.Global.ServiceManager.OnlineUser.UserName != null)
                    categories.Add(new LeaderboardPivot(_gameMode, LeaderboardScope.Rivals, LeaderboardType.rivals, false, this));
                categories.Add(new LeaderboardPivot(_gameMode, LeaderboardScope.Global, LeaderboardType.top, false, this));
                categories.Add(new LeaderboardPivot(_gameMode, LeaderboardScope.Rivals, LeaderboardType.top, true, this));
            }

            // Half a second each way for the screen transitions.
            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            DisplayBackBtn = true;

            EnabledGestures = GestureType.Tap | GestureType.Hold;
        }

        #endregion

        #region ScreenManagerBase Override Methods

        public override void applicationIsTombstoning()
        {
            // Saved as an int under the key "GameMode" alongside the base screen's own tombstone
            // data.
            ScreenManagerBase.AddTombstoneVariable("GameMode", (int)gameMode);

            base.applicationIsTombstoning();
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>        
        public override void LoadContent()
        {            
            base.LoadContent();
        }

        /// <summary>
        /// Unload graphics content for the screen.
        /// </summary>
        public override void UnloadContent()
        {            
            base.UnloadContent();
        }

        public override void ResolutionChanged()
        {
            // The scroll direction follows the global vertical-menu setting and is chosen before
            // the base call runs.
            if (GameSettings.Global.UseVerticalMenu)
                scrollDirection = ScrollDirection.Vertical;
            else
                scrollDirection = ScrollDirection.Horizontal;

            base.ResolutionChanged();
        }

        /// <summary>
        /// Handles input for the screen.
        /// </summary>
        public override void HandleInput(InputState input)
        {            
            base.HandleInput(input);
        }

        protected override void OnCancel()
        {
            // Exits the screen before the base cancel handling runs.
            ExitScreen();
            base.OnCancel();
        }

        /// <summary>
        /// Updates the state of the game.
        /// </summary>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {       
            // Profile info is only requested while this screen is on top and uncovered.
            if (!otherScreenHasFocus && !coveredByOtherScreen)
            {            
                ScreenManager.DisplayProfileInfo();
            }

            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws the screen.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);                       
        }
        #endregion
    }
}
