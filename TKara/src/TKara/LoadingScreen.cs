using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using FloodedRenderEngine;

namespace TKara
{
    /// <summary>
    /// Shows the loading image, then swaps itself for the gameplay screen once it has been fully
    /// drawn.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        private bool hasBeenDrawn;  // this is to increase performance
        private string puzzleName;
        private GameMode gameMode;
        private int[] campaignMap;
        private int challengeID;
        private GlobalServicesManager.DailyChallange dailyChallange;
        private bool fromtombstone;

        /// <summary>
        /// Opens a loading screen for the puzzle of the daily challange
        /// </summary>
        public LoadingScreen(GlobalServicesManager.DailyChallange _dailyChallange, bool _fromtombstone)
            : this(_dailyChallange.gameMode, (int[])null, null, -1, _fromtombstone)
        { dailyChallange = _dailyChallange;
        }
        /// <summary>
        /// Loads by name or challenge ID, with no campaign map.
        /// </summary>
        public LoadingScreen(GameMode _gameMode, string _puzzleName, int _challengeID, bool _fromtombstone)
            : this(_gameMode, (int[])null, _puzzleName,_challengeID, _fromtombstone) { }


        /// <summary>
        /// The constructor for the loading screen when the creator wants to load a free play puzzle
        /// </summary>
        /// <param name="_gameMode">The gamemode</param>
        /// <param name="_campaignMap">The campaign map. This should only be included if loading one puzzle of a campaign map in challange mode</param>
        /// <param name="_puzzleName">The name of the puzzle (not including the path name beforehand</param>
        /// <param name="_challengeID">The challange ID. This should only be included if loading one puzzle in challange mode</param>
        /// <param name="_fromtombstone">Bool if the gameplayscreen should save state? used to revert to a previous state if the app was killed due to low memory</param>
        public LoadingScreen(GameMode _gameMode, int[] _campaignMap, string _puzzleName, int _challengeID, bool _fromtombstone)
        {
            hasBeenDrawn = false;
            puzzleName = _puzzleName;
            gameMode = _gameMode;
            campaignMap = _campaignMap;
            challengeID = _challengeID;
            fromtombstone = _fromtombstone;
            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;
        }

        bool loadStarted = false;
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            // load the level when the loading screen animation has ended
            // only start the load once! but wait until the animation has been drawn atleast once. this increases performance
            if (loadStarted == false && IsExiting == false && hasBeenDrawn == true)  
            {
                // Exiting first and setting the flag makes sure only one gameplay screen is ever
                // added.
                ExitScreen();
                loadStarted = true;
                // Precedence: daily challenge, then puzzle by name, then a single challenge ID,
                // then the campaign map.
                GameplayScreen gameplayScreen;
                if (dailyChallange != null)
                {
                    // Adding below the top keeps the loading screen on top while it fades out.
                    this.ScreenManager.AddScreenBelowTop(gameplayScreen = new GameplayScreen(dailyChallange));
                }
                else
                    if (gameMode == GameMode.Puzzle)
                    {
                        this.ScreenManager.AddScreenBelowTop(gameplayScreen = new GameplayScreen(gameMode, puzzleName));
                    }
                    else
                        if (campaignMap == null)
                        {
                            this.ScreenManager.AddScreenBelowTop(gameplayScreen = new GameplayScreen(gameMode, challengeID));
                        }
                        else
                        {
                            this.ScreenManager.AddScreenBelowTop(gameplayScreen = new GameplayScreen(gameMode, campaignMap));
                        }
                if (fromtombstone == true)
                {
                    // The newly added gameplay screen restores its state.
                    gameplayScreen.applicationResumeTombstoning();
                }
            }
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
            screenManager.SpriteBatch.Begin();
            screenManager.SpriteBatch.Draw(GameSettings.Global.LoadingTexture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), null, Color.White * TransitionAlpha, 0f, new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0f);
            screenManager.SpriteBatch.End();

            // Only a frame at full alpha counts, so a frame drawn mid fade-in does not start the
            // load.
            if (TransitionAlpha == 1)
            {
                hasBeenDrawn = true;
            }
        }
    }
}
