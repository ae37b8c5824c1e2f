using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SharedClasses;

namespace TKara
{
	/// <summary>
	/// Types of sparks
	/// </summary>
	internal enum SparkType
	{
		/// <summary>
		/// No spark
		/// </summary>
		None,
		/// <summary>
		/// 2d sparks
		/// </summary>
		twodim,
		/// <summary>
		/// 3d sparks
		/// </summary>
		threedim
	}

	/// <summary>
	/// Vibration helper class
	/// </summary>
	internal struct VibrateHelper
	{
		/// <summary>
		/// -1 means idle, 0 means the time has run out and the stop is still pending, and a
		/// positive value is the seconds left.
		/// </summary>
		private static float vibrateTimer = -1;

		/// <summary>
		/// Updates the vibration (should be called every update frame)
		/// </summary>
		/// <param name="elapsedTime">Elapsed time since last update frame</param>
		public static void Update(float elapsedTime)
		{
			// The stop happens on the frame after the timer reaches 0, so a vibration always ends
			// one Update later than its length.
			if (vibrateTimer == 0)
			{
                SetVibrate(false);
                vibrateTimer = -1;
			}
			else if (vibrateTimer > 0)
			{
				// Clamped at 0 so that a large elapsedTime lands exactly on the value the branch
				// above looks for. Without the clamp the timer would go negative and the vibration
				// would never be stopped.
				vibrateTimer = Math.Max(0, vibrateTimer - elapsedTime);
			}
		}

		/// <summary>
		/// Vibrate for a set ammount of seconds
		/// </summary>
		/// <param name="length">Seconds to vibrate</param>
		public static void VibrateSeconds(float length)
		{
            SetVibrate(true);
			// A zero length leaves the timer at 0, so the next Update turns the vibration off. A
			// negative length leaves it in the idle state and nothing ever stops it.
			vibrateTimer = length;
		}

		/// <summary>
		/// Stops the vibration
		/// </summary>
		public static void StopVibrate()
		{
			SetVibrate(false);
			vibrateTimer = -1;
		}

		/// <summary>
		/// Set vibration state
		/// </summary>
		/// <param name="state">State</param>
        public static void SetVibrate(bool state)
        {
			
        }
	}

    /// <summary>
    /// Statistics for the game
    /// </summary>
    public class Statistics
    {
        /// <summary>
        /// Is the last played game a new highscore for the currently mode?
        /// </summary>
        public bool IsNewHighscore;
        /// <summary>
        /// Each array is indexed by (int)GameMode and has three slots, so a game mode value outside
        /// 0..2 throws.
        /// </summary>
        long[] localHighScore = new long[GameSettings.nrOfGameModes];
        string[] localHighScoreString = new string[GameSettings.nrOfGameModes];
        long[] worldWideHighScore = new long[GameSettings.nrOfGameModes];
        string[] worldWideHighScoreString = new string[GameSettings.nrOfGameModes];

        /// <summary>
        /// Get local high score
        /// </summary>
        /// <param name="gameMode">Game mode to get</param>
        /// <returns>High score</returns>
        public long GetLocalHighScore(GameMode gameMode)
        {
            return localHighScore[(int)gameMode];
        }

        /// <summary>
        /// Set local high score
        /// </summary>
        /// <param name="gameMode">Game mode</param>
        /// <param name="newScore">New high score</param>
        public void SetLocalHighScore(GameMode gameMode, long newScore)
        {
            // The text is rebuilt only when the score changes or has no text yet, so repeated
            // calls with the same score do not allocate a new string.
            if (localHighScore[(int)gameMode] != newScore || localHighScoreString[(int)gameMode] == null)
            {
                localHighScoreString[(int)gameMode] = "Local: " + newScore;
            }
            localHighScore[(int)gameMode] = newScore;
        }

        /// <summary>
        /// Get global high score
        /// </summary>
        /// <param name="gameMode">Game mode to get</param>
        /// <returns>High score</returns>
        public long GetGlobalHighScore(GameMode gameMode)
        {
            return worldWideHighScore[(int)gameMode];
        }

        /// <summary>
        /// Set global high score
        /// </summary>
        /// <param name="gameMode">Game mode</param>
        /// <param name="newScore">New high score</param>
        public void SetGlobalHighScore(GameMode gameMode, long newScore)
        {
            // Unlike the local setter, there is no null check here. Initialize therefore sets the
            // global text by hand after calling this with 0.
            if (worldWideHighScore[(int)gameMode] != newScore)
            {
                worldWideHighScoreString[(int)gameMode] = "Global: " + newScore;
            }
            worldWideHighScore[(int)gameMode] = newScore;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Statistics() { }

        /// <summary>
        /// Initialize
        /// </summary>
        public void Initialize()
        {
            // The first entry of each LocalScores list is taken as the best score, which relies on
            // SaveStats keeping those lists sorted.
            for (int i = 0; i < GameSettings.nrOfGameModes; i++)
            {
                // This is set first so that SetLocalHighScore(…, 0) with a stored score of 0 keeps
                // "0" rather than building "Local: 0".
                localHighScoreString[i] = "0";
                if (GameSettings.Global.LocalScores[i].Count > 0)
                {
                    SetLocalHighScore((GameMode)i, GameSettings.Global.LocalScores[i][0].score_raw);
                }
                else
                {
                    SetLocalHighScore((GameMode)i, 0);
                }
                SetGlobalHighScore((GameMode)i, 0);
                // This overrides any "Global: " text, because SetGlobalHighScore(…, 0) leaves the
                // string unset when the stored value is already 0.
                worldWideHighScoreString[i] = "0";
            }
        }

        /// <summary>
        /// Save stats
        /// </summary>
        /// <param name="screenManager">Screen manabger</param>
        /// <param name="score">New score</param>
        /// <param name="moves">Number of moves</param>
        /// <param name="currentLevel">Current level</param>
        /// <param name="elapsedTime">Elapsed time</param>
        /// <param name="challengeID">Challenge ID</param>
        public void SaveStats(ScreenManager screenManager, int score, int moves, int currentLevel, float elapsedTime, int challengeID)
        {
            // Reset on every call; set below when the score beats the best of the local list.
            IsNewHighscore = false;
            // Turn-based multiplayer games are not recorded here, either locally or on
            // leaderboards.
            if (GameSettings.multiplayer_ID >= 0 && GameSettings.Global.GlobalServicesManager.UseTurn)
            {
                return;
            }
            // In LimitedMoves mode a score of 0 is dropped. The other listed modes record any
            // score, and all remaining modes record nothing.
            if (GameSettings.gameMode == GameMode.Normal || GameSettings.gameMode == GameMode.DirectHit || (GameSettings.gameMode == GameMode.LimitedMoves && score > 0))
            {
                if (GameSettings.Global.ServiceManager.OnlineUser != null && challengeID > -1)
                {
                    GameSettings.Global.GlobalServicesManager.GlobalServices.ChallengePlayed(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, challengeID, score, GameSettings.Global.GameId);
                }
                
                SolneRix.MinetixGamesServiceReference.Score scoreEntry = new SolneRix.MinetixGamesServiceReference.Score();
                scoreEntry.Data = moves.ToString();
                scoreEntry.Dated = DateTime.Now;
                scoreEntry.Points = score;
                if (GameSettings.Global.ServiceManager.OnlineUser != null)
                {
                    scoreEntry.UserName = GameSettings.Global.ServiceManager.OnlineUser.UserName;
                }
                scoreEntry.UserId = GameSettings.Global.ServiceManager.OnlineUserID;
                int localBoardID = GameSettings.Global.LeaderboardId_db[(int)GameSettings.gameMode];
                // The entry is passed by ref and may be filled in or replaced by the submit call.
                // The user-name fallback below is therefore applied after submitting.
                GameSettings.Global.ServiceManager.SubmitLeaderboardScore(ref scoreEntry, GameSettings.Global.LeaderboardId_gp[(int)GameSettings.gameMode], localBoardID, new[] { moves });
                if (scoreEntry.UserId > 0 && scoreEntry.UserName == null)
                {
                    scoreEntry.UserName = "";
                }
                else if (scoreEntry.UserId <= 0)
                {
                    // Entries with no online user (UserId of 0 or less) are always shown as "Me",
                    // whatever the submit call set.
                    scoreEntry.UserName = "Me";
                }
                ScoreboardEntry entry = new ScoreboardEntry(scoreEntry);
                IsNewHighscore = score > (GameSettings.Global.LocalScores[(int)GameSettings.gameMode].Count > 0 ? GameSettings.Global.LocalScores[(int)GameSettings.gameMode][0].score_raw : 0);
                GameSettings.Global.LocalScores[(int)GameSettings.gameMode].Add(entry);
                // The list is sorted before trimming so that only the ten best entries survive,
                // given the ordering of CompareScores.
                GameSettings.Global.LocalScores[(int)GameSettings.gameMode].Sort(GameSettings.CompareScores);
                if (GameSettings.Global.LocalScores[(int)GameSettings.gameMode].Count > 10)
                {
                    GameSettings.Global.LocalScores[(int)GameSettings.gameMode].RemoveRange(10, GameSettings.Global.LocalScores[(int)GameSettings.gameMode].Count - 10);
                }
                // The data is saved only if the new entry made the top ten. If it was trimmed off,
                // the stored data is unchanged.
                if (GameSettings.Global.LocalScores[(int)GameSettings.gameMode].Contains(entry))
                {
                    GameSettings.Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.userdata_save);
                }
            }
        }

        /// <summary>
        /// Get LocalHighScore string
        /// </summary>
        /// <param name="score">Score</param>
        /// <param name="gameMode">Game mode</param>
        /// <returns>LocalHighScore string</returns>
        public string LocalHighScoreString(long score, GameMode gameMode)
        {
            // A live score only raises the shown text, so the text tracks the best of the stored
            // and current score. As a side effect, the stored local high score is raised too.
            if (score > localHighScore[(int)gameMode] || localHighScoreString[(int)gameMode] == null)
            {
                SetLocalHighScore(gameMode, score);
            }
            return localHighScoreString[(int)gameMode];
        }

        /// <summary>
        /// Get WorldWideHighScore string
        /// </summary>
        /// <param name="score">Score</param>
        /// <param name="gameMode">Game mode</param>
        /// <returns>WorldWideHighScore string</returns>
        public string WorldWideHighScoreString(long score, GameMode gameMode)
        {
            if (score > worldWideHighScore[(int)gameMode])
            {
                SetGlobalHighScore(gameMode, score);
            }
            return worldWideHighScoreString[(int)gameMode];
        }
    }

    /// <summary>
    /// Notification manager
    /// </summary>
    public class NotificationManager : NotificationManagerBase
    {
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="content"></param>
		/// <param name="_font"></param>
		public NotificationManager(ContentManager content, SpriteFont _font)
			: base(content, _font, GameSettings.Global.DPIScale * 1.0f)
		{
			// The box and its border use the same color, so no separate border shows.
			boxColor = new Color(85, 109, 31);
			boxBorderColor = new Color(85, 109, 31);
		}

        /// <summary>
        /// Add new notication
        /// </summary>
        /// <param name="message">Text to show</param>
        /// <param name="itemid">Item ID</param>
        /// <param name="itemtype">Item type</param>
        /// <param name="userid">User ID</param>
        public override void Add(string message, int itemid, string itemtype, int userid)
        {
            if (TeakGame.screenManager != null && GameSettings.Global != null && GameSettings.Global.MenuMaterial != null)
            {
                // Social-point notices get an icon from the menu sheet and skip the challenge or
                // turn refresh and the plain add below.
                if (itemtype == "socialpoints")
                {
                    base.Add(message, itemid, itemtype, userid, GameSettings.Global.MenuMaterial.Texture, GameSettings.Global.MenuMaterial.GetTileByName("sp_ico").SourceRectangle);
                    return;
                }
                else if (GameSettings.Global.GlobalServicesManager.UseChallenges)
                {
                    // This simplifies to: no gameplay screen, or an ID that matches neither the
                    // open match nor (-1 and below) any match. A notice for the match being played
                    // does not trigger a refresh.
                    if ((!TeakGame.screenManager.ContainsScreen(typeof(GameplayScreen)) || GameSettings.multiplayer_ID != itemid) && (!TeakGame.screenManager.ContainsScreen(typeof(GameplayScreen)) || GameSettings.multiplayer_ID < 0))
                    {
                        GameSettings.Global.GlobalServicesManager.GlobalServices_GetChallenges(false, false);
                    }
                }
                else if (GameSettings.Global.GlobalServicesManager.UseTurn)
                {
                    if (TeakGame.screenManager.ContainsScreen(typeof(GameplayScreen)) && GameSettings.multiplayer_ID == itemid)
                    {
                        if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData != null &&
                            GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.nextupUserID != GameSettings.Global.ServiceManager.OnlineUserID) {
                            // The current game is refetched only while it is the other player's
                            // turn, so an incoming notice can bring in their move.
                            GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_GetGame(GameSettings.multiplayer_ID, false, false);
                        }
                    }
                    else if (!TeakGame.screenManager.ContainsScreen(typeof(GameplayScreen)) || GameSettings.multiplayer_ID < 0)
                    {
                        GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_GetGames(false, false);
                    }
                }
                // Notices about the match now on screen are not shown. Item IDs of 0 or less are
                // always shown.
                if (itemid <= 0 || !TeakGame.screenManager.ContainsScreen(typeof(GameplayScreen)) || GameSettings.multiplayer_ID != itemid)
                {
                    base.Add(message, itemid, itemtype, userid);
                }
            }
        }

        /// <summary>
        /// Item clicked
        /// </summary>
        /// <param name="notification">Notification</param>
        protected override void ItemClicked(NotificationManagerBase.Notification notification)
        {
            if (TeakGame.screenManager != null && GameSettings.Global != null)
            {
                if (notification.ItemType == "socialpoints")
                {
                    if (!TeakGame.screenManager.ContainsScreen(typeof(GameplayScreen)) && !TeakGame.screenManager.ContainsScreen(typeof(SocialScreen)))
                    {
                        TeakGame.screenManager.ExitScreens(typeof(MainMenuScreen));
                        // As a launch from a notification does: the main menu lies under the
                        // screen (from the title screen there is none yet) and loads the menus' font.
                        BackgroundScreen.LoadSpaceContent(TeakGame.screenManager.Content);
                        if (!TeakGame.screenManager.ContainsScreen(typeof(MainMenuScreen)))
                            TeakGame.screenManager.AddScreen(new MainMenuScreen());
                        TeakGame.screenManager.AddScreen(new SocialScreen());
                    }
                }
                else if (notification.ItemID > 0)
                {
                    bool doGame = false;
                    // Clicking a notice for the match already being played does nothing.
                    if (TeakGame.screenManager.ContainsScreen(typeof(GameplayScreen)) && GameSettings.multiplayer_ID == notification.ItemID)
                    {
                    }
                    else if (TeakGame.screenManager.ContainsScreen(typeof(GameplayScreen)) || !TeakGame.screenManager.ContainsScreen(typeof(ChallengesScreen)))
                    {
                        // A challenges screen is opened unless one is already open and no game is
                        // running.
                        doGame = true;
                    }
                    if (doGame)
                    {
                        // Screens are cleared down to the main menu before adding, so the new
                        // screen sits directly on top of it.
                        TeakGame.screenManager.ExitScreens(typeof(MainMenuScreen));
                        TeakGame.screenManager.AddScreen(new ChallengesScreen());
                    }
                }
            }
        }
    }
}
