/*
 * Shows the panel that appears over the puzzle board when play is paused or a level ends, and for
 * turn-based battles a score board for both players. The constructor compares the finished run
 * with the stored record, writes any new best stars, score, moves and time into
 * GameSettings.CurrentMap, and builds the stat strings once. Update drives the open and close
 * animations, the star-award steps, fireworks and the score board's change animations. Draw lays
 * the panel out around the puzzle grid and stores the button rectangles that HandleInput tests on
 * later clicks. When a click sets transitioningOn to false, Update plays the closing animation in
 * reverse order and then calls ExitScreen.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;
using FloodedRenderEngine.Helpers;
using TransferencePowered;
using SharedClasses;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.DrawingPlanes;
#endregion

namespace TKara
{
    /// <summary>
    /// A popup message box that has a text
    /// </summary>
    class PauseMenuScreen : GameScreen, IDisposable
    {
        #region Fields

        /// <summary>
        /// Created in BackgroundLoad for this screen's assets alone. Unloaded by UnloadContent and
        /// unloaded and disposed by Dispose, and null after either.
        /// </summary>
        ThreadSafeContentManager content = null;

		/// <summary>
		/// Seconds until the next fireworks volley. Update lowers it every frame, and after each
		/// volley sets it to 7 minus 2 per star, so 0 stars wait 7 s and 3 stars wait 1 s.
		/// </summary>
		float explosionWait;
        /// <summary>
        /// Built once in the constructor from the run that just ended, so they do not follow later
        /// changes to GameSettings.
        /// </summary>
        string timeString, movesString;

        string titleText;
        Texture2D ico_ResetTexture;
        Texture2D ico_MenuTexture;
        Texture2D ico_PlayTexture;
		Texture2D btnTexture;
        /// <summary>
        /// Top-left corners of the two bottom buttons, assigned in Draw and read by HandleInput, so
        /// a click before the first Draw is tested at (0,0). Which corner each holds depends on
        /// multiplayer_ID: in a battle the left button is the menu and the right one is play,
        /// otherwise the left is reset and the right is menu.
        /// </summary>
        Vector2 resetButtonPos;
        Vector2 menuButtonPos;

        /// <summary>
        /// Battle score-board textures, loaded only when multiplayer_ID is above zero and otherwise
        /// left null.
        /// </summary>
        Texture2D turn_cloud_greenman_texture;
        Texture2D turn_cloud_redman_texture;
        Texture2D turn_cloud_scoreplate_texture;
        Texture2D turn_effect_beam_texture;
        Texture2D turn_menuitem_battlesword_texture;
        Texture2D turn_ico_crown_texture;
        /// <summary>
        /// Per-player score plus any positive bonus, in the order of the decoded turn data. The
        /// last array keeps the value before the most recent change so Draw can animate from the
        /// old number to the new one.
        /// </summary>
        ulong[] turn_last_score;
        ulong[] turn_current_score;
        /// <summary>
        /// Counts down from 1 to 0 over one second after a score change.
        /// </summary>
        float turn_score_anim;
        /// <summary>
        /// Starts at -1 so the first Update that sees turn data always registers a change and
        /// starts the next-up animation.
        /// </summary>
        int turn_current_nextupuserid;
        int turn_last_nextupuserid;
        float turn_newuser_anim;
        /// <summary>
        /// Largest of the first two bonus entries. A change sets turn_winnerbonus_anim to 1, and
        /// the bonus labels fade in as it falls to 0.
        /// </summary>
        int turn_current_winnerbonus;
        float turn_winnerbonus_anim;
        /// <summary>
        /// The icon rectangle comes from the battle menu sheet in Load. The touch rectangle is
        /// rebuilt on every Draw around the icon and used by the next HandleInput.
        /// </summary>
        Rectangle turn_fav_icoon_srcrec;
        Rectangle turn_fav_touchrec;
        /// <summary>
        /// Set by HandleInput while the mouse is held on the favourite icon, and cleared by Draw
        /// after one darker frame.
        /// </summary>
        bool turn_fav_pressed;
        /// <summary>
        /// -1 means not yet looked up, 0 means the opponent is not in the friend list, 1 means they
        /// are. Draw resolves -1 and ToggleFavorite updates it.
        /// </summary>
        int turn_opponent_isfav;
        int turn_opponent_userid;

        Texture2D border_leftrightTexture;
		Texture2D border_topbotTexture;
        /// <summary>
        /// Grows without limit. Draw uses it modulo 1 for two sprites that scan down the panel.
        /// </summary>
        float backAnimTime;
        Texture2D backanimTexture;

		/// <summary>
		/// Fade of the panel's text and buttons, 0 to 1. It only starts rising after both border
		/// animations reach 1.
		/// </summary>
		float contentAlphaTime;
		/// <summary>
		/// True while the panel is opening or open. Setting it to false is the only way to start
		/// the close, and HandleInput ignores all input once it is false.
		/// </summary>
		bool transitioningOn;
		/// <summary>
		/// Opening runs borderBackAnim1 (top and bottom borders widen), then borderBackAnim2 (side
		/// borders and black fill grow), then contentAlphaTime. Each takes half a second. Closing
		/// unwinds them in reverse at four times the rate, 0.25 s each.
		/// </summary>
		float borderBackAnim1;
		float borderBackAnim2;
        /// <summary>
        /// Empty means no stored best result, and Draw then skips the whole "best" column.
        /// </summary>
        string bestmovesString = "";
		string besttimeString = "";

		/// <summary>
		/// Star count to reach, set in the constructor. lastBestStars is the count currently drawn
		/// filled, and Update raises it one star at a time until the two match.
		/// </summary>
		int newNrOfStars;
		Rectangle starSourceRectangle;
		Rectangle starFillSourceRectangle;
		int lastBestStars;
		/// <summary>
		/// Climbs at one unit per second toward the next whole star. Each whole value it reaches is
		/// one step of the award animation.
		/// </summary>
		float bestStarsAnim;

		/// <summary>
		/// -1 when no campaign episode was given. The artifact rectangles and the medal drawing
		/// need it to be zero or more.
		/// </summary>
		int episodeIndex;

		/// <summary>
		/// Used for a Cover win: the marked blocks fade in over 1 s, stay for just over 1 s, then
		/// fade out over 1 s.
		/// </summary>
		bool coverFadeInPatternOn;
		float coverFadeInPatternTime;
		float coverFadeInPatternWait;

		/// <summary>
		/// Static, so it is shared by every instance. The first Draw that shows the artifact sets
		/// it and notifies the campaign screen once. The constructor and UnloadContent clear it.
		/// </summary>
		public static bool IsDrawingArtifact;
		Rectangle artifactSourceRectangle;
		Rectangle effect_starburst1SourceRectangle;
		Rectangle effect_starburst2SourceRectangle;


		/// <summary>
		/// Panel rectangle in unzoomed units, recomputed by each Draw. Update reads it for firework
		/// spacing and star particle positions, so it holds the previous frame's layout and is all
		/// zero before the first Draw.
		/// </summary>
		float blackX, blackY, blackWidth, blackHeight;


        #endregion

        #region Events

        /// <summary>
        /// Raised only outside battles, when the reset button is clicked.
        /// </summary>
        public event EventHandler<EventArgs> resetPuzzleEvent;

        /// <summary>
        /// Raised by the menu button or by the Back button.
        /// </summary>
        public event EventHandler<EventArgs> quitPuzzleEvent;

        #endregion

        #region Initialization

		/// <summary>
		/// Used when there is no campaign episode; -1 turns off the artifact display.
		/// </summary>
		public PauseMenuScreen(string title)
            : this(title, -1) {
        }

        /// <summary>
        /// Must run before LoadContent. Besides setting up the screen, it writes new records
        /// straight into GameSettings.CurrentMap.
        /// </summary>
        public PauseMenuScreen(string title, int _episodeIndex)
        {
            titleText = title;
			episodeIndex = _episodeIndex;

            // Marks the screen as a popup so the gameplay screen beneath stays visible.
            IsPopup = true;
			IsDrawingArtifact = false;

			coverFadeInPatternOn = false;
			coverFadeInPatternTime = 0;
			coverFadeInPatternWait = 0;
            
			lastBestStars = 0;
			bestStarsAnim = 0;
			// Final maps keep no stars or best results. For them newNrOfStars stays 0 unless the
			// puzzle-mode block below sets it.
			if (GameSettings.winCondition != WinConditions.Final)
			{
				lastBestStars = GameSettings.CurrentMap.bestStars;

				// A record is only considered once the saved puzzle reports the map objective as
				// complete. A paused, unfinished run leaves the stored bests untouched.
				if (GameSettings.winCondition != WinConditions.Final && GameSettings.CurrentSavedPuzzle != null && GameSettings.CurrentSavedPuzzle.MapObjectiveComplete)
				{
					if (GameSettings.winCondition == WinConditions.Cover)
					{
						// A completed Cover map replays its marked pattern over the board. Update
						// and Draw run that fade.
						coverFadeInPatternOn = true;
					}

					if (GameSettings.looseCondition == LooseConditions.Moves)
					{
						// In move-limited maps more moves left is better. A new record is taken
						// when movesLeft beats bestMoves, or when nothing is stored yet (zero
						// stars and zero best moves). The thresholds run from best to worst: with
						// {10,5,1} and 6 moves left, 6 < 10 but 6 >= 5, so 2 stars.
						if (GameSettings.CurrentMap.bestMoves < GameSettings.movesLeft || (GameSettings.CurrentMap.bestStars == 0 && GameSettings.CurrentMap.bestMoves == 0))
						{
							byte stars = 0;
							// With no thresholds, or fewer than three, the record still updates
							// but with 0 stars.
							if (GameSettings.CurrentMap.timeormovesForStars != null && GameSettings.CurrentMap.timeormovesForStars.Length >= 3)
							{
								if (GameSettings.movesLeft >= GameSettings.CurrentMap.timeormovesForStars[0])
								{
									stars = 3;
								}
								else if (GameSettings.movesLeft >= GameSettings.CurrentMap.timeormovesForStars[1])
								{
									stars = 2;
								}
								else if (GameSettings.movesLeft >= GameSettings.CurrentMap.timeormovesForStars[2])
								{
									stars = 1;
								}
							}
							GameSettings.CurrentMap.bestStars = stars;
							GameSettings.CurrentMap.bestScore = GameSettings.score;
							GameSettings.CurrentMap.bestMoves = GameSettings.movesLeft;
                            // Elapsed play time in seconds is stored as TimeSpan ticks. 75 s
                            // becomes 750,000,000 ticks.
                            GameSettings.CurrentMap.bestTime = TimeSpan.FromSeconds(GameSettings.elapsedPlayTime).Ticks;
						}
						else if (GameSettings.CurrentMap.bestMoves == GameSettings.movesLeft && GameSettings.CurrentMap.bestScore < GameSettings.score)
						{
							// Same moves left but a higher score keeps the stars and moves and
							// only refreshes the score and time.
							GameSettings.CurrentMap.bestScore = GameSettings.score;
                            GameSettings.CurrentMap.bestTime = TimeSpan.FromSeconds(GameSettings.elapsedPlayTime).Ticks;
						}
					}
					else if (GameSettings.looseCondition == LooseConditions.Time || (GameSettings.CurrentMap.bestStars == 0 && GameSettings.CurrentMap.bestTime == 0))
					{
						// This branch runs for time-limited maps, and also for any other loss
						// condition while no record exists (zero stars and zero best time).
						// Remaining timer seconds become ticks, and more time left is better. The
						// star thresholds are compared with this tick value directly.
						long newTime = TimeSpan.FromSeconds(GameSettings.timer).Ticks;

						// A later finish with more time left beats the stored value. An exact tie
						// is handled in the next branch.
						if (GameSettings.CurrentMap.bestTime < newTime)
						{
							byte stars = 0;
							if (GameSettings.CurrentMap.timeormovesForStars != null && GameSettings.CurrentMap.timeormovesForStars.Length >= 3)
							{
								if (newTime >= GameSettings.CurrentMap.timeormovesForStars[0])
								{
									stars = 3;
								}
								else if (newTime >= GameSettings.CurrentMap.timeormovesForStars[1])
								{
									stars = 2;
								}
								else if (newTime >= GameSettings.CurrentMap.timeormovesForStars[2])
								{
									stars = 1;
								}
							}
							GameSettings.CurrentMap.bestStars = stars;
							GameSettings.CurrentMap.bestScore = GameSettings.score;
							// Unlike the moves branch, this stores the moves used, not the moves
							// left.
							GameSettings.CurrentMap.bestMoves = GameSettings.moves;
							GameSettings.CurrentMap.bestTime = newTime;
						}
						else if (GameSettings.CurrentMap.bestTime == newTime && GameSettings.CurrentMap.bestScore < GameSettings.score)
						{
							GameSettings.CurrentMap.bestScore = GameSettings.score;
							GameSettings.CurrentMap.bestMoves = GameSettings.moves;
						}
					}
				}

				// Reads the stored value, so it is the new record's stars when one was set and
				// otherwise the older best. When nothing changed it equals lastBestStars and no
				// star animation runs.
				newNrOfStars = GameSettings.CurrentMap.bestStars;
			}

			// Puzzle mode replaces the star logic. Fewer moves is better and MedalMaxMoves runs
			// from the tightest limit to the loosest. Example with {20,30,40}: a saved best of 35
			// gives 1 star, this run's 25 moves gives 2, so lastBestStars is 1, newNrOfStars is 2,
			// and Update animates the second star in.
			if (GameSettings.gameMode == GameMode.Puzzle)
			{
				newNrOfStars = 0;
				int currentStars = 0;
				// Puzzle mode expects CurrentSavedPuzzle and CurrentPuzzle to be set. A
				// BestTimePlayed of zero means the puzzle was never solved, so the saved stars
				// count as 0.
				if (GameSettings.CurrentSavedPuzzle.BestTimePlayed > 0)
				{
					int bestMoves = GameSettings.CurrentSavedPuzzle.BestMoves;

					if (bestMoves <= GameSettings.CurrentPuzzle.MedalMaxMoves[0])
					{
						currentStars = 3;
					}
					else if (bestMoves <= GameSettings.CurrentPuzzle.MedalMaxMoves[1])
					{
						currentStars = 2;
					}
					else if (bestMoves <= GameSettings.CurrentPuzzle.MedalMaxMoves[2])
					{
						currentStars = 1;
					}
				}

				// Only a solved run (score exactly 100) earns stars from this game. Otherwise
				// newNrOfStars stays 0 here.
				if (GameSettings.score == 100)
				{
					int moves = GameSettings.moves;

					if (moves <= GameSettings.CurrentPuzzle.MedalMaxMoves[0])
					{
						newNrOfStars = 3;
					}
					else if (moves <= GameSettings.CurrentPuzzle.MedalMaxMoves[1])
					{
						newNrOfStars = 2;
					}
					else if (moves <= GameSettings.CurrentPuzzle.MedalMaxMoves[2])
					{
						newNrOfStars = 1;
					}
				}

				lastBestStars = currentStars;
				// Taking the maximum means a worse run never shows fewer stars than the saved
				// best.
				newNrOfStars = Math.Max(currentStars, newNrOfStars);
			}

			if (GameSettings.gameMode == GameMode.Puzzle)
			{
				// TimeSpan.ToString gives "hh:mm:ss" followed by any fraction, and the substring
				// keeps the first eight characters. 75.5 s gives "00:01:15.5000000", which becomes
				// "00:01:15".
				movesString = StringsBase.Get("stat_moves") + " " + GameSettings.movesString;
				timeString = StringsBase.Get("stat_time") + " " + TimeSpan.FromSeconds(GameSettings.elapsedPlayTime).ToString().Substring(0, 8);
			}
			else if (GameSettings.looseCondition == LooseConditions.Moves)
			{
				// Move-limited maps show moves left over the map's move limit, for example
				// "12/30".
				movesString = StringsBase.Get("stat_moves") + " " + GameSettings.movesLeft.ToString() + "/" + GameSettings.CurrentMap.timeormoves.ToString();
				timeString = StringsBase.Get("stat_time") + " " + TimeSpan.FromSeconds(GameSettings.elapsedPlayTime).ToString().Substring(0, 8);
			}
			else if (GameSettings.looseCondition == LooseConditions.Time)
			{
				movesString = StringsBase.Get("stat_moves") + " " + GameSettings.movesString;
				// Time-limited maps show the remaining timer over the limit, both cut to hh:mm:ss.
				timeString = StringsBase.Get("stat_time") + " " + TimeSpan.FromSeconds(GameSettings.timer).ToString().Substring(0, 8) + "/" + TimeSpan.FromSeconds(GameSettings.CurrentMap.timeormoves).ToString().Substring(0, 8);
			}

			// The best column is filled only when the saved puzzle has a positive BestMoves.
			// Outside puzzle mode the gate reads the saved puzzle, but the values shown come from
			// CurrentMap, which already includes any record written above.
			if (GameSettings.CurrentSavedPuzzle != null && GameSettings.CurrentSavedPuzzle.BestMoves > 0)
			{
				if (GameSettings.gameMode == GameMode.Puzzle)
				{
					bestmovesString = StringsBase.Get("stat_moves") + " " + GameSettings.CurrentSavedPuzzle.BestMoves.ToString();
					besttimeString = StringsBase.Get("stat_time") + " " + TimeSpan.FromTicks(GameSettings.CurrentSavedPuzzle.BestTimePlayed).ToString().Substring(0, 8);
				}
				else if (GameSettings.looseCondition == LooseConditions.Moves)
				{
					bestmovesString = StringsBase.Get("stat_moves") + " " + GameSettings.CurrentMap.bestMoves.ToString() + "/" + GameSettings.CurrentMap.timeormoves.ToString();
					besttimeString = StringsBase.Get("stat_time") + " " + TimeSpan.FromTicks(GameSettings.CurrentMap.bestTime).ToString().Substring(0, 8);
				}
				else if (GameSettings.looseCondition == LooseConditions.Time)
				{
					bestmovesString = StringsBase.Get("stat_moves") + " " + GameSettings.CurrentMap.bestMoves.ToString();
					besttimeString = StringsBase.Get("stat_time") + " " + TimeSpan.FromTicks(GameSettings.CurrentMap.bestTime).ToString().Substring(0, 8) + "/" + TimeSpan.FromSeconds(GameSettings.CurrentMap.timeormoves).ToString().Substring(0, 8);
				}
			}

			// -1 is never a real user id, so the first Update that sees a next-up id records it as
			// a change.
			turn_current_nextupuserid = -1;
			turn_last_nextupuserid = -1;

			// Opening starts right away. The first Update begins widening the top and bottom
			// borders.
			transitioningOn = true;

			// Closing takes longer than opening: 0.75 s against 0.5 s.
			TransitionOffTime = 0.75f;
			TransitionOnTime = 0.5f;

			// Only taps are enabled as gestures. The buttons are handled through click positions
			// in HandleInput.
			EnabledGestures = GestureType.Tap;
        }


        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            // Loading is started through Run_BackgroundLoad instead of loading textures directly
            // here.
            Run_BackgroundLoad();
        }


        protected override void BackgroundLoad()
        {
            // Each screen gets its own content manager so that Unload releases only this panel's
            // textures and not ones shared with the gameplay screen.
            content = new ThreadSafeContentManager(ScreenManager.Game.Services, "Content");

            // Textures must be loaded before base.BackgroundLoad, and Draw uses the border sizes
            // from its first frame.
            Load(content);

            base.BackgroundLoad();
        }

        private void Load(ContentManager _content)
        {


			// Zero makes the first fireworks volley fire as soon as Update's other conditions
			// hold.
			if ((GameSettings.winCondition != WinConditions.Final && GameSettings.score == 100) || (GameSettings.winCondition != WinConditions.Final && GameSettings.CurrentSavedPuzzle != null && GameSettings.CurrentSavedPuzzle.MapObjectiveComplete))
			{
				//Fireworks
				explosionWait = 0;
			}

			
			// The sizes of these two border textures set the panel's width and height in Draw.
			border_leftrightTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_border_leftright");
			border_topbotTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_border_topbot");
			borderBackAnim1 = 0;
			borderBackAnim2 = 0;
			contentAlphaTime = 0f;
			backanimTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_backanim");
            backAnimTime = 0;
            ico_ResetTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_icoretry");
            // The menu icon is loaded only for battles. Outside them it stays null and Draw never
            // picks it.
            if (GameSettings.multiplayer_ID > 0)
            {
                ico_MenuTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_icomenu");
            }
            ico_PlayTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_icoplay");
			btnTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/menuMode_NormBtn");

            if (GameSettings.multiplayer_ID > 0)
            {
                turn_cloud_greenman_texture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/turn_cloud_greenman");
                turn_cloud_redman_texture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/turn_cloud_redman");
                turn_cloud_scoreplate_texture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/turn_cloud_scoreplate");
                turn_effect_beam_texture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/turn_effect_beam");
                turn_menuitem_battlesword_texture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/turn_menuitem_battlesword");
                turn_ico_crown_texture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/turn_ico_crown");
                // Favourite state starts unknown, and Draw looks it up on its first battle frame.
                turn_fav_pressed = false;
                turn_opponent_isfav = -1;
                if (GameSettings.multiplayer_ID >= 0)
                {
                    turn_fav_icoon_srcrec = BattleScreenBase.BattleMenuMaterial.GetTileByName("ico_favbtn_on").SourceRectangle;
                }
            }

			// Empty and filled star tiles from the shared object sheet, used by the star row and
			// to place star particles.
			starSourceRectangle = GameSettings.ObjectMaterial.GetTileByName("star").SourceRectangle;
			starFillSourceRectangle = GameSettings.ObjectMaterial.GetTileByName("star_fill").SourceRectangle;

			// Artifact tiles are only looked up for a Final map that carries an artifact piece and
			// has a known episode. Otherwise artifactSourceRectangle keeps zero width, and Draw
			// checks that width before showing the medal.
			if (GameSettings.winCondition == WinConditions.Final && GameSettings.CurrentMap.artifactPiece >= 0 && episodeIndex >= 0)
			{
				artifactSourceRectangle = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName(GameSettings.Global.CampaignPlanets[episodeIndex].medaltilename).SourceRectangle;
				effect_starburst1SourceRectangle = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("effect_starburst1").SourceRectangle;
				effect_starburst2SourceRectangle = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("effect_starburst2").SourceRectangle;
			}

            base.LoadContent();
        }

        /// <summary>
        /// Unloads and disposes the content manager. A second call does nothing because the field
        /// is cleared.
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

        /// <summary>
        /// Drops every texture reference and unloads the content manager without disposing it, then
        /// clears the static artifact flag so a later panel can notify the campaign screen again.
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();
            btnTexture = null;
            ico_ResetTexture = null;
            ico_MenuTexture = null;
            ico_PlayTexture = null;
            border_leftrightTexture = null;
			border_topbotTexture = null;
            turn_cloud_greenman_texture = null;
            turn_cloud_redman_texture = null;
            turn_cloud_scoreplate_texture = null;
            turn_effect_beam_texture = null;
            turn_menuitem_battlesword_texture = null;
            turn_ico_crown_texture = null;
			IsDrawingArtifact = false;

            if (content != null)
            {
                content.Unload();
            }
            content = null;

            // Runs three forced collections in a row after the unload.
            for (int i = 0; i < 3; i++)
            {
                System.GC.Collect();
            }
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Finds the opponent as the other entry of a two-player turn: if the local user is
        /// playerIDs[0], the opponent is index 1, otherwise index 0. It then removes or adds that
        /// user as a friend, depending on whether GetFriend finds them. Removal also drops them
        /// from the local OnlineFriends list. Both paths set turn_opponent_isfav so the icon
        /// changes colour on the next Draw. Requires Turn_CurrentData to be present and does
        /// nothing for an opponent id of zero or less.
        /// </summary>
        void ToggleFavorite()
        {
            int opponent = GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.playerIDs[0] == GameSettings.Global.ServiceManager.OnlineUserID ? 1 : 0;
            turn_opponent_userid = GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.playerIDs[opponent];
            if (turn_opponent_userid > 0)
            {
                if (GameSettings.Global.ServiceManager.GetFriend(turn_opponent_userid).HasValue)
                {
                    GameSettings.Global.GlobalServicesManager.GlobalServices.RemoveFriend(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, turn_opponent_userid + "", SolneRix.MinetixGamesServiceReference.UserServiceEnum.MexondGames, GameSettings.Global.GameId);
                    GameSettings.Global.ServiceManager.OnlineFriends.RemoveAll(x => x.UserID == turn_opponent_userid);
                    turn_opponent_isfav = 0;
                }
                else
                {
                    GameSettings.Global.GlobalServicesManager.GlobalServices_AddFriend(turn_opponent_userid + "", GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.playerNames[opponent],SolneRix.MinetixGamesServiceReference.UserServiceEnum.MexondGames);
                    turn_opponent_isfav = 1;
                }

            }
        }

		/// <summary>
		/// Input only counts while the panel is opening or open. Each action sets transitioningOn
		/// to false, and Update then closes and exits the screen.
		/// </summary>
		public override void HandleInput(InputState input)
		{
			base.HandleInput(input);

			
			if (transitioningOn)
			{
                // hover and beingHeld are fixed at false, so the favourite toggles only on a new
                // click inside the touch rectangle. Holding the mouse there only marks the icon as
                // pressed for the next Draw.
                if (GameSettings.multiplayer_ID >= 0)
                {
                    turn_fav_pressed = false;
                    bool pressed = input.NewClick;
                    bool hold = pressed || input.IsMouseDown();
                    bool hover = false;
                    bool beingHeld = false;
                    if ((hold || hover) &&(InputHelper.ClickedOnObject(input.GetMousePosition(), turn_fav_touchrec) || hover))
                    {
                        if (pressed || beingHeld)
                        {
                            ToggleFavorite();
                        }
                        turn_fav_pressed = true;
                    }
                }

                // Both swipe flags are fixed at false, so the block below runs only on a new
                // click.
                bool gestureSwipe = false;
                bool gestureSwipePartCompleted = false;


				if (input.NewClick ||
					gestureSwipe || gestureSwipePartCompleted)
				{
					// Hit test against the rectangle Draw last stored for the reset button, at the
					// button texture's scaled size. In a battle that rectangle belongs to the
					// right-hand play button.
					if (input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, resetButtonPos, (int)(btnTexture.Width * GameSettings.Global.Scale), (int)(btnTexture.Height * GameSettings.Global.Scale)))
					{
                        if (GameSettings.multiplayer_ID > 0)
                        {
                            // A battle only closes the panel when it is the local user's turn and
                            // the decoded turn is not completed. No event is raised in that case.
                            if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData != null
                                    && GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.nextupUserID == GameSettings.Global.ServiceManager.OnlineUserID
                                    && GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded != null
                                    && !GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Completed)
                            {
                                transitioningOn = false;
                            }
                        }
                        else
                        {
                            // Outside battles, subscribers restart the level before the panel
                            // starts closing.
                            if (resetPuzzleEvent != null)
                            {
                                resetPuzzleEvent(this, EventArgs.Empty);
                            }
                            transitioningOn = false;
                        }
					}
					else if(input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, menuButtonPos, (int)(btnTexture.Width * GameSettings.Global.Scale), (int)(btnTexture.Height * GameSettings.Global.Scale)))
					{
						// The menu button raises the quit event for the owner to handle, then
						// starts the close.
						if (quitPuzzleEvent != null)
						{
							quitPuzzleEvent(this, EventArgs.Empty);
						}
						transitioningOn = false;
					}
					else if (input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, GameplayScreen.menuBtnPosition - GameplayScreen.btnSizeHalf, (int)(GameplayScreen.btnSize.X), (int)(GameplayScreen.btnSize.Y))
						&& ((GameSettings.gameMode == GameMode.Puzzle  && GameSettings.score < 100) || (GameSettings.winCondition != WinConditions.Final && GameSettings.CurrentSavedPuzzle != null && !GameSettings.CurrentSavedPuzzle.MapObjectiveComplete)))
					{
						// A tap on the gameplay screen's own menu button resumes play. That is
						// only allowed when the level is unfinished: a puzzle below score 100, or
						// a non-Final map whose objective is not complete. Draw shows the resume
						// label under the same test.
						transitioningOn = false;
					}
					
				}
				else
					if (
					 !GameSettings.Global.useGamePad
					&& !GameSettings.Global.useSteamController
						&& input.IsNewButtonPress(Buttons.Back))
					{
							// The Back button quits only when neither a gamepad nor the Steam
							// controller is in use.
							if (quitPuzzleEvent != null)
							{
								quitPuzzleEvent(this, EventArgs.Empty);
							}
						transitioningOn = false;
					}
				
				
			}
			
		}

        /// <summary>
        /// Updates the state of the popup.
        /// </summary>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Each frame it checks the battle, updates the timers, may fire fireworks, runs the
            // cover fade, steps the open or close animation, and finally exits the screen once
            // closing has finished.
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            if (GameSettings.multiplayer_ID > 0)
            {
                // When the battle data could not be fetched, the panel closes at once, skipping
                // the animations. The return also stops all timers below for that frame.
                if (GameplayScreen.turn_GetGameFailed)
                {
                    if (!IsExiting)
                    {
                        ExitScreen();
                    }
                    return;
                }
                // Battle animations, including their decay, only advance while this screen is on
                // top and uncovered, so they pause while covered.
                if (!otherScreenHasFocus && !coveredByOtherScreen)
                {

                    if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData != null && GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded != null)
                    {

                        // The winner bonus is read only when there is one bonus entry per player.
                        // The larger of the first two is what the labels show.
                        if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.SBonus != null && GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.SBonus.Length == GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.playerIDs.Length)
                        {
                            int winnerBonus = Math.Max(GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.SBonus[0], GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.SBonus[1]);
                            if (winnerBonus != turn_current_winnerbonus)
                            {
                                turn_current_winnerbonus = winnerBonus;
                                turn_winnerbonus_anim = 1;
                            }
                        }

                        if (turn_current_nextupuserid != GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.nextupUserID)
                        {
                            turn_last_nextupuserid = turn_current_nextupuserid;
                            turn_newuser_anim = 1;
                            turn_current_nextupuserid = GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.nextupUserID;
                        }
                        // The arrays are remade whenever the score count changes. New arrays start
                        // at zero, so the first real scores register as a change and animate up
                        // from 0.
                        if (turn_last_score == null || turn_last_score.Length != GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Score.Length)
                        {
                            turn_last_score = new ulong[GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Score.Length];
                        }
                        if (turn_current_score == null || turn_current_score.Length != GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Score.Length)
                        {
                            turn_current_score = new ulong[GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Score.Length];
                        }
                        // Combines base score and any positive bonus per player. The break after
                        // the first changed entry means only one player's score updates per frame.
                        // If both change, index 0 animates this frame and index 1 on the next,
                        // which restarts turn_score_anim.
                        for (int i = 0; i < turn_current_score.Length; i++)
                        {
                            ulong turnScore = GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Score[i];
                            // SBonus may be missing or shorter than Score. Missing or non-positive
                            // bonuses add nothing.
                            if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.SBonus != null && GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.SBonus.Length > i)
                            {
                                if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.SBonus[i] > 0)
                                {
                                    turnScore += (ulong)GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.SBonus[i];
                                }
                            }
                            if (turn_current_score[i] != turnScore)
                            {
                                turn_last_score[i] = turn_current_score[i];
                                turn_current_score[i] = turnScore;
                                turn_score_anim = 1;
                                break;
                            }
                        }
                    }
                    // All three battle timers fall by one per second and stop at zero.
                    turn_score_anim = Math.Max(0, turn_score_anim - elapsedTime);
                    turn_winnerbonus_anim= Math.Max(0, turn_winnerbonus_anim - elapsedTime);
                    turn_newuser_anim = Math.Max(0, turn_newuser_anim - elapsedTime);
                }
            }

			// Runs every frame and goes below zero between volleys. Any value at or below zero
			// lets the next volley fire.
			explosionWait -= elapsedTime;

			

			backAnimTime += elapsedTime;


			// Fireworks wait until the content has fully faded in and the star-award animation has
			// caught up. They only run for a Final map with score 100, or for a completed
			// non-Final map.
			if (contentAlphaTime == 1 && lastBestStars == newNrOfStars)
			{
				if ((GameSettings.winCondition == WinConditions.Final && GameSettings.score == 100) || (GameSettings.winCondition != WinConditions.Final && GameSettings.CurrentSavedPuzzle != null && GameSettings.CurrentSavedPuzzle.MapObjectiveComplete))
				{
					// Only while TransitionPosition is 0, so no fireworks start while the screen
					// is transitioning.
					if (explosionWait <= 0 && TransitionPosition == 0)
					{
						// The spawn range skips a central band 0.6 of the panel wide. With a
						// 1280-wide screen, Zoom 1 and blackWidth 500: min is 204.8, the gap is
						// 300, max is 1120 − 300 = 820, and the midpoint is 512.4. A roll of 600
						// is in the upper half and moves to 900, so X lands in 204.8–512.4 or
						// 812.4–1120.
						float extraWidthBetweenExplosionSpawns = (blackWidth * 0.6f);
						float minExplosionX = (GameSettings.Global.screenResolution.X * 0.16f) / GameSettings.Global.Zoom;
						float maxExplosionX = (GameSettings.Global.screenResolution.X * 0.875f) / GameSettings.Global.Zoom - extraWidthBetweenExplosionSpawns;
						
						// Rockets start at the bottom edge of the screen, in unzoomed units.
						Vector2 explosionPosition = new Vector2(0, GameSettings.Global.screenResolution.Y / GameSettings.Global.Zoom);
						
						float randX = RandomMath.RandomBetween(minExplosionX,maxExplosionX);
						if (randX - minExplosionX > (maxExplosionX - minExplosionX) * 0.5f)
						{
							randX += extraWidthBetweenExplosionSpawns;
						}
						explosionPosition.X = randX;
						// On phones the first rocket is skipped, so each volley there has one
						// rocket instead of two.
						if (!GameSettings.Global.IsPhone)
						{
							TeakGame.fireWorks.AddParticle(explosionPosition);
						}
						
						randX = RandomMath.RandomBetween(minExplosionX, maxExplosionX);
						if (randX - minExplosionX > (maxExplosionX - minExplosionX) * 0.5f)
						{
							randX += extraWidthBetweenExplosionSpawns;
						}
						explosionPosition.X = randX;
						TeakGame.fireWorks.AddParticle(explosionPosition);

						// The wait goes down with the star count, so better results fire more
						// often.
						explosionWait = 7;

						explosionWait -= newNrOfStars * 2;
					}
				}
			}

			if (coverFadeInPatternOn)
			{
				// Fades in over one second, then counts a second of hold before turning off. The
				// else branch then fades the pattern out over another second.
				coverFadeInPatternTime = Math.Min(1, coverFadeInPatternTime + elapsedTime);
				if (coverFadeInPatternTime == 1)
				{
					coverFadeInPatternWait += elapsedTime;
					if (coverFadeInPatternWait > 1)
					{
						coverFadeInPatternOn = false;
					}
				}
			}
			else
			{
				if (coverFadeInPatternTime > 0)
				{
					coverFadeInPatternTime = Math.Max(0, coverFadeInPatternTime - elapsedTime);
				}

			}
			// The stages run strictly in sequence: borderBackAnim2 only moves once borderBackAnim1
			// is 1, and content alpha only moves once borderBackAnim2 is 1. Each rises at 2 per
			// second.
			if (transitioningOn)
			{
				if (borderBackAnim1 < 1)
				{
					borderBackAnim1 = Math.Min(1, borderBackAnim1 + elapsedTime * 2);
				}
				else
				{
					borderBackAnim2 = Math.Min(1, borderBackAnim2 + elapsedTime * 2);
					if (borderBackAnim2 == 1)
					{
						contentAlphaTime = Math.Min(1, contentAlphaTime + elapsedTime * 2);
						
						// Awards missing stars one by one after the content is visible. The loop
						// finds the first whole number above bestStarsAnim, moves toward it at 1
						// per second, and breaks so only one step runs per frame. Example with
						// lastBestStars 1 and newNrOfStars 3: reaching 1 does nothing because star
						// 1 is already filled, reaching 2 bursts on the right star, reaching 3
						// bursts on the centre star. The counts then match and the check stops.
						if (contentAlphaTime == 1 && lastBestStars != newNrOfStars)
						{
							for (int i = 0; i < 4; i++)
							{
								if (bestStarsAnim < i)
								{
									bestStarsAnim = Math.Min(i, bestStarsAnim + elapsedTime * 1);

									if (lastBestStars < i && bestStarsAnim == i && newNrOfStars >= i)
									{
										lastBestStars = i;

										FloodedRenderEngine.ParticleSystem fx = FloodedRenderEngine.SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.BlockExpTwo);

										// Star 1 sits left of centre, star 2 right of centre and
										// star 3 in the centre, matching the star row in Draw.
										// Each burst is 40 particles plus a sound.
										Vector2 starPosition = new Vector2(blackX + blackWidth * 0.5f - starSourceRectangle.Width, blackY + blackHeight * 0.3f);
										if (i == 2)
										{
											starPosition.X = blackX + blackWidth * 0.5f + starSourceRectangle.Width;
										}else if (i == 3)
										{
											starPosition.X = blackX + blackWidth * 0.5f;
										}
										for (int fxi = 0; fxi < 40; fxi++)
										{
											fx.AddParticle(new Vector3(starPosition, 0), Vector3.Zero);
										}
										AudioManagerBase.PlayCue(SoundType.SFX, SoundName.pattern_2S);
									}
									break;
								}
							}
						}
					}
				}
			}
			else
			{
				// Closing reverses the stages at 4 per second: content fades first, then the side
				// borders and black fill, then the top and bottom borders.
				if (contentAlphaTime > 0)
				{
					contentAlphaTime = Math.Max(0, contentAlphaTime - elapsedTime * 4);
				}
				else if (borderBackAnim2 > 0)
				{
					borderBackAnim2 = Math.Max(0, borderBackAnim2 - elapsedTime * 4);
				}
				else
				{
					borderBackAnim1 = Math.Max(0, borderBackAnim1 - elapsedTime * 4);
				}
			}

			// The screen exits only after the top and bottom borders have fully shrunk. The
			// IsExiting check keeps ExitScreen from being called again while the exit transition
			// runs.
			if (!transitioningOn && borderBackAnim1 == 0 && IsExiting == false)
			{
				ExitScreen();
			}

        }

        /// <summary>
        /// Draws the popup.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            // Each call rebuilds the panel rectangle, draws borders, text, buttons and effects,
            // and stores the button positions HandleInput tests. It is one SpriteBatch pass,
            // followed by a particle pass in puzzle or campaign mode.
            base.Draw(elapsedTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();
            float wordScale = 0.55f * GameSettings.Global.Scale;
            float titleScale = 0.85f * GameSettings.Global.Scale;

            // Text colours are multiplied by contentAlphaTime, so text stays hidden until the
            // borders are open.
            Color btnTextColor = new Color(142, 127, 92) * contentAlphaTime;
			Color titleColor = new Color(232, 210, 86) * contentAlphaTime;

			// The gameplay screen's vertical transition offset is in screen pixels, so dividing by
			// Zoom moves the panel with the board as it slides.
			float yTransOffset = GameplayScreen.transitionYOffset;

			// The panel is centred on the puzzle grid. Its width is the top border's width, and
			// its height is the side border plus a top and bottom border. Example: an 8×8 grid of
			// 64-unit tiles is 512 wide, so a 600-wide border gives blackX = PuzzlePosition.X −
			// 44.
			blackX = GameSettings.PuzzlePosition.X + (GameSettings.nrOfBlocks.X * GameSettings.tileSize.X - border_topbotTexture.Width) * 0.5f;
			blackY = GameSettings.PuzzlePosition.Y + (GameSettings.nrOfBlocks.Y * GameSettings.tileSize.Y - border_leftrightTexture.Height) * 0.5f - border_topbotTexture.Height + yTransOffset / GameSettings.Global.Zoom;

			blackWidth = border_topbotTexture.Width;
			blackHeight = border_leftrightTexture.Height + border_topbotTexture.Height * 2;
            
			// While opening or closing, two black halves grow in from the top and bottom edges
			// toward the middle. At borderBackAnim2 = 0.5 each covers a quarter of the height. The
			// side borders are drawn with a cropped source rectangle so they grow the same way,
			// mirrored on the right edge.
			if (borderBackAnim2 < 1)
			{
				DrawingManager.DrawFilledRectangle(0, new Rectangle((int)((blackX) * GameSettings.Global.Zoom), (int)((blackY) * GameSettings.Global.Zoom), (int)(blackWidth * GameSettings.Global.Zoom), (int)(blackHeight * 0.5f * borderBackAnim2 * GameSettings.Global.Zoom)), Color.Black * borderBackAnim2 * 0.85f, true, spriteBatch);
				DrawingManager.DrawFilledRectangle(0, new Rectangle((int)((blackX) * GameSettings.Global.Zoom), (int)((blackY + blackHeight * 0.5f + blackHeight * 0.5f * (1 - borderBackAnim2)) * GameSettings.Global.Zoom), (int)(blackWidth * GameSettings.Global.Zoom), (int)(blackHeight * 0.5f * borderBackAnim2 * GameSettings.Global.Zoom)), Color.Black * borderBackAnim2 * 0.85f, true, spriteBatch);

				Vector2 position = new Vector2((blackX + 0) * GameSettings.Global.Zoom, (blackY + border_topbotTexture.Height) * GameSettings.Global.Zoom);
				Rectangle srec = new Rectangle(0, 0, border_leftrightTexture.Width, (int)(border_leftrightTexture.Height * 0.5f * borderBackAnim2));
				spriteBatch.Draw(border_leftrightTexture, position, srec, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
				position.X += (blackWidth - border_leftrightTexture.Width) * GameSettings.Global.Zoom;
				spriteBatch.Draw(border_leftrightTexture, position, srec, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.FlipHorizontally, 0);
				
				position = new Vector2((blackX + 0) * GameSettings.Global.Zoom, (blackY + border_topbotTexture.Height + border_leftrightTexture.Height * 0.5f + border_leftrightTexture.Height * 0.5f * (1 - borderBackAnim2)) * GameSettings.Global.Zoom);
				// Source rectangle for the lower half of the side border, starting at the row that
				// matches the lower black fill's current top edge.
				srec = new Rectangle(0, (int)(border_leftrightTexture.Height * 0.5f + border_leftrightTexture.Height * 0.5f * (1 - borderBackAnim2)), border_leftrightTexture.Width, (int)(border_leftrightTexture.Height * 0.5f * borderBackAnim2));
				spriteBatch.Draw(border_leftrightTexture, position, srec, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
				position.X += (blackWidth - border_leftrightTexture.Width) * GameSettings.Global.Zoom;
				spriteBatch.Draw(border_leftrightTexture, position, srec, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.FlipHorizontally, 0);
			}
			else
			{
				// Fully open: one black rectangle at 85% opacity with full, uncropped side
				// borders.
				DrawingManager.DrawFilledRectangle(0, new Rectangle((int)((blackX) * GameSettings.Global.Zoom), (int)((blackY) * GameSettings.Global.Zoom), (int)(blackWidth * GameSettings.Global.Zoom), (int)(blackHeight * GameSettings.Global.Zoom)), Color.Black * 0.85f, true, spriteBatch);

				Vector2 position = new Vector2((blackX + 0) * GameSettings.Global.Zoom, (blackY + border_topbotTexture.Height) * GameSettings.Global.Zoom);
				spriteBatch.Draw(border_leftrightTexture, position, null, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
				position.X += (blackWidth - border_leftrightTexture.Width) * GameSettings.Global.Zoom;
				spriteBatch.Draw(border_leftrightTexture, position, null, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.FlipHorizontally, 0);
			
			}

			// The top and bottom borders grow outward from the centre. Both the position and the
			// source crop start half a width times (1 − borderBackAnim1) in. At 0.5 the middle
			// half of the texture is shown. The bottom border is the same texture flipped
			// vertically.
			Vector2 position2 = new Vector2((blackX + blackWidth * 0.5f * (1 - borderBackAnim1)) * GameSettings.Global.Zoom, (blackY + 0) * GameSettings.Global.Zoom);
			Rectangle srec2 = new Rectangle((int)(border_topbotTexture.Width * 0.5f * (1 - borderBackAnim1)), 0, (int)(border_topbotTexture.Width * borderBackAnim1), border_topbotTexture.Height);
			spriteBatch.Draw(border_topbotTexture, position2, srec2, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
			position2.Y += (blackHeight - border_topbotTexture.Height) * GameSettings.Global.Zoom;
			spriteBatch.Draw(border_topbotTexture, position2, srec2, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.FlipVertically, 0);

            float subTextScale = 0.75f * GameSettings.Global.Scale;
			// Title and score are centred horizontally on the screen, 300 and 380 units below the
			// panel top.
			Vector2 pulsePos = new Vector2((GameSettings.Global.screenResolution.X - this.ScreenManager.FontBold.MeasureString(titleText).X * titleScale) * 0.5f, (blackY + 300) * GameSettings.Global.Zoom);
			Vector2 scorePos = new Vector2((GameSettings.Global.screenResolution.X - this.ScreenManager.FontBold.MeasureString(GameSettings.getScoreString()).X * subTextScale) * 0.5f, (blackY + 380) * GameSettings.Global.Zoom);
			// Title and score appear only for a negative multiplayer_ID. Zero or above shows
			// neither, and only above zero draws the battle board.
			if (GameSettings.multiplayer_ID < 0)
			{
				spriteBatch.DrawString(ScreenManager.FontBold, titleText, pulsePos, titleColor * contentAlphaTime, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0);
			
				if (GameSettings.gameMode == GameMode.Puzzle)
				{
					spriteBatch.DrawString(ScreenManager.FontBold, GameSettings.getScoreString(), scorePos, titleColor * contentAlphaTime, 0f, Vector2.Zero, subTextScale, SpriteEffects.None, 0);
				}
			}

			Color btnTextAltColor = new Color(208, 200, 152) * contentAlphaTime;
            if (GameSettings.multiplayer_ID > 0)
            {
                // The scores are drawn once Update has made their arrays: a panel opened during
                // another screen's Update is drawn before its own first Update.
                if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData != null && turn_last_score != null)
                {
                    float animValue = turn_newuser_anim;

                    // The board fades and slides down 30 units into place with content alpha,
                    // using SmoothStep, and it also follows the screen's own TransitionAlpha.
                    float showAnim = contentAlphaTime;
                    bool on = transitioningOn;
                    Color clr = new Color(255, 255, 255) * showAnim * TransitionAlpha;
                    float Scale = GameSettings.Global.Scale;
                    float yOffsAnim = -30 * (1 - MathHelper.SmoothStep(0, 1,showAnim)) * Scale;
                    Vector2 screenPos = new Vector2((blackX + blackWidth * 0.5f) * GameSettings.Global.Zoom, (blackY + blackHeight * 0.5f) * GameSettings.Global.Zoom + yOffsAnim);
                    bool turnComplete = GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded != null && GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Completed;

                    // The local user always fills the left (green) column and the opponent the
                    // right (red) one. p2i is the local user's index and p1i the opponent's. So
                    // p2Name and p1s are the local name and score, p1Name and p2s the opponent's.
                    int p1i = 0;
                    int p2i = 0;
                    ulong p1s = 0;
                    ulong p1so = 0;
                    ulong p2s = 0;
                    ulong p2so = 0;
                    if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.playerIDs[0] == GameSettings.Global.ServiceManager.OnlineUserID)
                    {
                        p1i = 1;
                        p2i = 0;
                    }
                    else
                    {
                        p1i = 0;
                        p2i = 1;
                    }

                    string p2Name = GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.playerNames[p2i];
                    string p1Name = GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.playerNames[p1i];

                    // Scores are only read when there is one per player. Otherwise both show 0.
                    if (turn_current_score != null && turn_current_score.Length == GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.playerIDs.Length)
                    {
                        p1s = turn_current_score[p2i];
                        p1so = turn_last_score[p2i];
                        p2s = turn_current_score[p1i];
                        p2so = turn_last_score[p1i];
                    }

                    // The opponent name's half size serves as its drawing origin and also moves
                    // the favourite icon to the left of that name.
                    Vector2 xpName = this.ScreenManager.Font.MeasureString(p1Name) * 0.5f;
                    float bonusAnimAlphaP1 = 0;
                    float bonusAnimAlphaP2 = 0;
                    string bonusName = null;

                    // After a completed turn, each player with a positive bonus gets a label that
                    // fades in as turn_winnerbonus_anim falls. Both labels show the larger bonus.
                    if (turnComplete && GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.SBonus != null)
                    {
                        bonusAnimAlphaP1 = GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.SBonus[p2i] > 0 ? 1 - turn_winnerbonus_anim : 0;
                        bonusAnimAlphaP2 = GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.SBonus[p1i] > 0 ? 1 - turn_winnerbonus_anim : 0;
                        bonusName = "(+" + turn_current_winnerbonus + ")";
                    }

                    // Offsets from the board centre, before scaling, for the two scores below the
                    // clouds.
                    Vector2 oldscorepos = new Vector2(-120, 80);
                    Vector2 newscorepos = new Vector2(120, 80);
                    float oldalpha = 1;
                    float newalpha = 1;


                    float xpScale = 0.9f * Scale;
                    
                    float bouceP1 = 0;
                    float bouceP2 = 0;



                    // After a finished turn the higher score's cloud is full brightness and
                    // slightly enlarged. On a tie both are.
                    if (turnComplete)
                    {
                        bool p1 = p1s > p2s;
                        
                        if (p1s == p2s)
                        {
                            bouceP1 = 1;
                            bouceP2 = 1;
                        }
                        else
                        {
                            bouceP1 = (p1 ? 1 : 0);
                            bouceP2 = (p1 ? 0 : 1);
                        }
                    }
                    else
                    {
                        // While the turn runs, the player who is next up is highlighted as
                        // turn_newuser_anim falls from 1 to 0. When the local user becomes next
                        // up, the value is 1 − anim and the bounce is min(1, 2×value), so at anim
                        // 0.75 the left cloud is at 0.5 and full from anim 0.5 on. When the
                        // opponent becomes next up, the bounce is 1 − min(1, 2×anim), so the right
                        // cloud stays dim until anim 0.5 and brightens as it reaches 0.
                        bool nextupP1 = turn_current_nextupuserid == GameSettings.Global.ServiceManager.OnlineUserID;
                        bool oldnextupp1 = turn_last_nextupuserid == GameSettings.Global.ServiceManager.OnlineUserID;
                        bool nextupP2 = turn_current_nextupuserid > 0 && !nextupP1;
                        bool oldnextupp2 = turn_last_nextupuserid > 0 && !oldnextupp1;
                        float newp1value = (nextupP1 ? 1 - animValue : (oldnextupp1 ? animValue : 0));
                        bouceP1 = Math.Min(1, newp1value * 2f);
                        float newp2value =  (nextupP2 ? animValue : (oldnextupp2 ? 1 - animValue : 1));
                        bouceP2 = 1 - Math.Min(1, newp2value * 2f);


                        // Score change animation during the first half-second of turn_score_anim:
                        // animValuebonus runs 1→0 while the anim goes 1→0.5. The old number rises
                        // 40 units and fades out, and the new one starts 40 units lower with alpha
                        // 1 − animValuebonus and settles into place. After that only the new
                        // number is drawn.
                        if (turn_last_score[p2i] != p1s || turn_last_score[p1i] != p2s)
                        {
                            float animValuebonus = Math.Max(0, (turn_score_anim - 0.5f) * 2);
                            if (turn_score_anim > 0)
                            {
                                if (turn_last_score[p2i] != p1s)
                                {
                                    oldalpha = animValuebonus;
                                    spriteBatch.DrawString(ScreenManager.Font, (turn_last_score[p2i]) + "", screenPos + new Vector2(oldscorepos.X, oldscorepos.Y - 40 * (1 - animValuebonus)) * Scale, clr * oldalpha, 0, ScreenManager.Font.MeasureString((turn_last_score[p2i]) + "") * 0.5f, new Vector2(1 * Scale), SpriteEffects.None, 0);
                                    oldscorepos.Y += 40 * animValuebonus;
                                    oldalpha = 1 - animValuebonus;
                                }
                                if (turn_last_score[p1i] != p2s)
                                {
                                    newalpha = animValuebonus;
                                    spriteBatch.DrawString(ScreenManager.Font, (turn_last_score[p1i]) + "", screenPos + new Vector2(newscorepos.X, newscorepos.Y - 40 * (1 - animValuebonus)) * Scale, clr * newalpha, 0, ScreenManager.Font.MeasureString((turn_last_score[p1i]) + "") * 0.5f, new Vector2(1 * Scale), SpriteEffects.None, 0);
                                    newscorepos.Y += 40 * animValuebonus;
                                    newalpha = 1 - animValuebonus;
                                }
                            }
                        }
                        
                    }
                    
                    //Draw p1
                    spriteBatch.Draw(turn_cloud_greenman_texture, screenPos + new Vector2(-120, 0) * Scale, null, Color.Lerp(Color.White * 0.5f, Color.White, bouceP1) * showAnim * TransitionAlpha, 0f,
                        new Vector2(0.5f * turn_cloud_greenman_texture.Width, 0.5f * turn_cloud_greenman_texture.Height),
                        new Vector2(Scale + 0.1f * bouceP1), SpriteEffects.None, 0f);
                    // Names sit 80 units above the cloud centres. The local name is centred on its
                    // own measured size, and the opponent's uses xpName.
                    spriteBatch.DrawString(ScreenManager.Font, p2Name, screenPos + new Vector2(-120, -80) * Scale, clr, 0, ScreenManager.Font.MeasureString(p2Name) * 0.5f, new Vector2(xpScale), SpriteEffects.None, 0);

                    spriteBatch.Draw(turn_cloud_scoreplate_texture, screenPos + new Vector2(-120, 78) * Scale, null, Color.White * showAnim * TransitionAlpha, 0f,
                        new Vector2(0.5f * turn_cloud_scoreplate_texture.Width, 0.5f * turn_cloud_scoreplate_texture.Height),
                        new Vector2(Scale * 1.2f,Scale), SpriteEffects.None, 0f);
                    spriteBatch.DrawString(ScreenManager.Font, p1s + "", screenPos + oldscorepos * Scale, clr * oldalpha, 0, ScreenManager.Font.MeasureString((p1s) + "") * 0.5f, new Vector2(1f * Scale), SpriteEffects.None, 0);
                    // A beam flashes behind a changing score. Its alpha is a triangle of the
                    // score's alpha that peaks at 1 when that alpha is 0.5: both 0.25 and 0.75
                    // give 0.5.
                    if (!turnComplete && turn_last_score[p2i] != p1s && oldalpha < 1)
                    {
                        float flashAnimAlpha = oldalpha > 0.5f ? Math.Max(0,1 - ((oldalpha * 2) - 1)) : (oldalpha * 2);

                        spriteBatch.Draw(turn_effect_beam_texture, screenPos + new Vector2(-120, 75 + 10 * oldalpha) * Scale, null, Color.White * flashAnimAlpha * showAnim * TransitionAlpha, 0f,
                            new Vector2(0.5f * turn_effect_beam_texture.Width, 0.5f * turn_effect_beam_texture.Height),
                            new Vector2(Scale * 0.6f + flashAnimAlpha * 0.5f, Scale), SpriteEffects.None, 0f);
                    }
                    if (bonusAnimAlphaP1 > 0 && bonusName != null)
                    {
                        spriteBatch.DrawString(ScreenManager.Font, bonusName, screenPos + new Vector2(-120, 120 + 10 * bonusAnimAlphaP1) * Scale, clr * bonusAnimAlphaP1, 0, ScreenManager.Font.MeasureString(bonusName) * 0.5f, new Vector2(1f * Scale), SpriteEffects.None, 0);
                    }

                    // A negative lives entry puts the "xx" marker on that player's cloud.
                    if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded != null && GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Lives[p2i] < 0)
                    {
                        string stringsleft = "xx";
                        spriteBatch.DrawString(ScreenManager.Font, stringsleft, screenPos + new Vector2(-120, -20) * Scale, clr, 0, ScreenManager.Font.MeasureString(stringsleft) * 0.5f, new Vector2(1f * Scale), SpriteEffects.None, 0);
                    }

                    spriteBatch.Draw(turn_menuitem_battlesword_texture, screenPos, null, Color.White * showAnim * TransitionAlpha, 0f,
                        new Vector2(0.5f * turn_menuitem_battlesword_texture.Width, 0.5f * turn_menuitem_battlesword_texture.Height),
                        new Vector2(Scale * 0.8f), SpriteEffects.None, 0f);


                    //Draw p2
                    spriteBatch.Draw(turn_cloud_redman_texture, screenPos + new Vector2(120, 0) * Scale, null, Color.Lerp(Color.White * 0.5f, Color.White, bouceP2) * showAnim * TransitionAlpha, 0f,
                        new Vector2(0.5f * turn_cloud_redman_texture.Width, 0.5f * turn_cloud_redman_texture.Height),
                        new Vector2(Scale + 0.1f * bouceP2), SpriteEffects.None, 0f);
                    spriteBatch.DrawString(ScreenManager.Font, p1Name, screenPos + new Vector2(120, -80) * Scale, clr, 0, xpName, new Vector2(xpScale), SpriteEffects.None, 0);

                    spriteBatch.Draw(turn_cloud_scoreplate_texture, screenPos + new Vector2(120, 78) * Scale, null, Color.White * showAnim * TransitionAlpha, 0f,
                        new Vector2(0.5f * turn_cloud_scoreplate_texture.Width, 0.5f * turn_cloud_scoreplate_texture.Height),
                        new Vector2(Scale * 1.2f, Scale), SpriteEffects.None, 0f);

                    spriteBatch.DrawString(ScreenManager.Font, p2s + "", screenPos + newscorepos * Scale, clr * newalpha, 0, ScreenManager.Font.MeasureString((p2s) + "") * 0.5f, new Vector2(1f * Scale), SpriteEffects.None, 0);
                    if (!turnComplete && turn_last_score[p1i] != p2s && newalpha < 1)
                    {
                        float flashAnimAlpha = newalpha > 0.5f ? Math.Max(0, 1 - ((newalpha * 2) - 1)) : (newalpha * 2);

                        spriteBatch.Draw(turn_effect_beam_texture, screenPos + new Vector2(120, 75 + 10 * newalpha) * Scale, null, Color.White * flashAnimAlpha * showAnim * TransitionAlpha, 0f,
                            new Vector2(0.5f * turn_effect_beam_texture.Width, 0.5f * turn_effect_beam_texture.Height),
                            new Vector2(Scale * 0.6f + flashAnimAlpha * 0.5f, Scale), SpriteEffects.None, 0f);
                    }
                    if (bonusAnimAlphaP2 > 0 && bonusName != null)
                    {
                        spriteBatch.DrawString(ScreenManager.Font, bonusName, screenPos + new Vector2(120, 120 + 10 * bonusAnimAlphaP2) * Scale, clr * bonusAnimAlphaP2, 0, ScreenManager.Font.MeasureString(bonusName) * 0.5f, new Vector2(1f * Scale), SpriteEffects.None, 0);
                    }

                    if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded != null && GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Lives[p1i] < 0)
                    {
                        string stringsleft = "xx";
                        spriteBatch.DrawString(ScreenManager.Font, stringsleft, screenPos + new Vector2(120, -20) * Scale, clr, 0, ScreenManager.Font.MeasureString(stringsleft) * 0.5f, new Vector2(1f * Scale), SpriteEffects.None, 0);
                    }

                    // The crown goes over the higher score. On a tie the first crown lands on the
                    // right, since p1s > p2s is false, and the second call adds the left one.
                    if (turnComplete)
                    {
                        spriteBatch.Draw(turn_ico_crown_texture, screenPos + new Vector2(p1s > p2s ? -120 : 120, -50) * Scale, null, Color.White * showAnim * TransitionAlpha, 0f,
                            new Vector2(0.5f * turn_ico_crown_texture.Width, 0.5f * turn_ico_crown_texture.Height),
                            new Vector2(Scale + 0.1f), SpriteEffects.None, 0f);
                        if (p1s == p2s)
                        {
                            spriteBatch.Draw(turn_ico_crown_texture, screenPos + new Vector2(-120, -50) * Scale, null, Color.White * showAnim * TransitionAlpha, 0f,
                             new Vector2(0.5f * turn_ico_crown_texture.Width, 0.5f * turn_ico_crown_texture.Height),
                             new Vector2(Scale + 0.1f), SpriteEffects.None, 0f);
                        }
                    }
                    // Only while opening, a wide beam flashes across the board centre as the
                    // content fades in, again peaking at half alpha.
                    if (on && showAnim < 1)
                    {
                        float flashAnimAlpha = showAnim > 0.5f ? Math.Max(0, 1 - ((showAnim * 2) - 1)) : (showAnim * 2);

                        spriteBatch.Draw(turn_effect_beam_texture, screenPos + new Vector2(0, 0) * Scale, null, Color.White * flashAnimAlpha * TransitionAlpha, 0f,
                            new Vector2(0.5f * turn_effect_beam_texture.Width, 0.5f * turn_effect_beam_texture.Height),
                            new Vector2(Scale * 3f + flashAnimAlpha * 2, Scale * 3f), SpriteEffects.FlipHorizontally, 0f);
                    }


                    //draw fav btn

                    if (turn_opponent_isfav == -1 && GameSettings.Global.GlobalServicesManager.Turn_CurrentData != null && GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo != null && GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.turnID == GameSettings.multiplayer_ID && GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.playerIDs.Length > 1)
                    {

                        // Looks up the opponent's friend status once per turn id, while it is
                        // still unknown and the turn data matches this battle. Opponent ids of
                        // zero or less leave it unknown.
                        turn_opponent_userid = GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.playerIDs[0] == GameSettings.Global.ServiceManager.OnlineUserID ? GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.playerIDs[1] : GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.playerIDs[0];
                        if (turn_opponent_userid > 0)
                        {
                            turn_opponent_isfav = GameSettings.Global.ServiceManager.GetFriend(turn_opponent_userid).HasValue ? 1 : 0;
                        }
                    }
                    // The icon is placed in scaled screen units next to the opponent's name. The
                    // touch rectangle is 1.2 times the icon and centred on it, and HandleInput
                    // uses it on the next input.
                    Vector2 favIconPos = new Vector2(((blackX + blackWidth * 0.5f + 120) - turn_fav_icoon_srcrec.Width * 0.5f) * GameSettings.Global.Scale - xpName.X * xpScale, (blackY + blackHeight * 0.5f - 85) * GameSettings.Global.Scale);
                    turn_fav_touchrec = new Rectangle((int)(favIconPos.X - turn_fav_icoon_srcrec.Width * 0.6f), (int)(favIconPos.Y - turn_fav_icoon_srcrec.Height * 0.6f), (int)(turn_fav_icoon_srcrec.Width * 1.2f), (int)(turn_fav_icoon_srcrec.Height * 1.2f));
                    
                    Rectangle src = turn_fav_icoon_srcrec;
                    // Friends draw full white and others dark grey. A held press overrides both
                    // for one frame and clears the flag.
                    Color favclr = turn_opponent_isfav == 1 ? Color.White * contentAlphaTime : new Color(80,80,80) * contentAlphaTime;
                    if (turn_fav_pressed)
                    {
                        favclr = new Color(100, 100, 100) * contentAlphaTime;
                        turn_fav_pressed = false;
                    }
                    spriteBatch.Draw(BattleScreenBase.BattleMenuMaterial.Texture, favIconPos, src, favclr, 0f, new Vector2(src.Width * 0.5f, src.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0f);
                    
                }
            }
            else
            {
				//Draw Moves/Time for single player
				if (GameSettings.Global.DailyChallangeData == null)
				{
					// The current and best stat columns are skipped during a daily challenge. They
					// sit above the bottom buttons, current on the left and best further right.
					Vector2 movesPos = new Vector2((blackX + 90) * GameSettings.Global.Scale, (blackY + blackHeight - 164 - 6 - btnTexture.Height) * GameSettings.Global.Scale);
					float animBonusScale = 0.45f * GameSettings.Global.Scale;
					
					string currentWord = StringsBase.Get("pausemenuscreen_current");
					spriteBatch.DrawString(ScreenManager.FontBold, currentWord, movesPos, titleColor, 0, Vector2.Zero, wordScale, SpriteEffects.None, 0);
					movesPos.Y += 50 * GameSettings.Global.Scale;
					spriteBatch.DrawString(ScreenManager.FontBold, movesString, movesPos, btnTextAltColor, 0, Vector2.Zero, animBonusScale, SpriteEffects.None, 0);
					movesPos.Y += 35 * GameSettings.Global.Scale;
					
					spriteBatch.DrawString(ScreenManager.FontBold, timeString, movesPos, btnTextAltColor, 0, Vector2.Zero, animBonusScale, SpriteEffects.None, 0);

					if (bestmovesString.Length > 0)
					{
						Vector2 movesPos1 = new Vector2((blackX + 470) * GameSettings.Global.Scale, (blackY + blackHeight - 164 - 6 - btnTexture.Height) * GameSettings.Global.Scale);
						float animBonusScale1 = 0.45f * GameSettings.Global.Scale;

						string bestWord = StringsBase.Get("pausemenuscreen_best");
						spriteBatch.DrawString(ScreenManager.FontBold, bestWord, movesPos1, titleColor, 0, Vector2.Zero, wordScale, SpriteEffects.None, 0);
						movesPos1.Y += 50 * GameSettings.Global.Scale;
						spriteBatch.DrawString(ScreenManager.FontBold, bestmovesString, movesPos1, btnTextAltColor, 0, Vector2.Zero, animBonusScale1, SpriteEffects.None, 0);
						movesPos1.Y += 35 * GameSettings.Global.Scale;

						spriteBatch.DrawString(ScreenManager.FontBold, besttimeString, movesPos1, btnTextAltColor, 0, Vector2.Zero, animBonusScale1, SpriteEffects.None, 0);
						
					}
				}
            }

			//Draw Back button
			Vector2 backPos = new Vector2((blackX + 6) * GameSettings.Global.Scale, (blackY + blackHeight - btnTexture.Height - 6) * GameSettings.Global.Scale);
            // The left button sits 6 units in from the panel's bottom-left corner. Its role and
            // its position field depend on whether this is a battle.
            spriteBatch.Draw(btnTexture, backPos, null, Color.White * contentAlphaTime, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);

            Texture2D iconTexture = ico_ResetTexture;
            string resetword = null;
            if (GameSettings.multiplayer_ID > 0)
            {
                // In a battle the left button is the menu button, so its position goes to
                // menuButtonPos and HandleInput raises the quit event for it.
                menuButtonPos = backPos;
                resetword = StringsBase.Get("com_menu");
                iconTexture = ico_MenuTexture;
            }
            else
            {
                resetButtonPos = backPos;
                if (GameSettings.gameMode == GameMode.Puzzle)
                {
                    resetword = StringsBase.Get("com_reset");
                }
                else
                {
                    resetword = StringsBase.Get("com_restart");
                }
            }
			backPos.X += btnTexture.Width * 0.5f * GameSettings.Global.Scale;
			backPos.Y += btnTexture.Height * 0.5f * GameSettings.Global.Scale;
			spriteBatch.DrawString(ScreenManager.FontBold, resetword, backPos, btnTextColor, 0, ScreenManager.FontBold.MeasureString(resetword) * 0.5f, wordScale, SpriteEffects.None, 0);
			// The label is centred on the button. The icon then goes 14 pixels in from the
			// button's left edge, centred vertically by its origin.
			backPos.X += -btnTexture.Width * 0.5f * GameSettings.Global.Scale + 14;

            if (iconTexture != null)
            {
                spriteBatch.Draw(iconTexture, backPos, null, Color.White * contentAlphaTime, 0f, new Vector2(0, ico_ResetTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0);
            }
			//Draw Continue Button
			
            if (GameSettings.multiplayer_ID < 0 || GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded == null || !GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Completed)
            {
                // The right button is hidden only when a battle's turn is completed. Outside
                // battles it is the menu button. In a battle it is the play button, whose position
                // goes to resetButtonPos.
                Color titleColor2 = btnTextColor;
                Texture2D currentIconTexture = ico_PlayTexture;

                Vector2 continuePos = new Vector2((blackX + blackWidth - btnTexture.Width - 6) * GameSettings.Global.Scale, (blackY + blackHeight - btnTexture.Height - 6) * GameSettings.Global.Scale);
                spriteBatch.Draw(btnTexture, continuePos, null, Color.White * contentAlphaTime, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);

                string resumeWord = null;
                if (GameSettings.multiplayer_ID > 0)
                {
                    resetButtonPos = continuePos;
                    // When it is not the local user's turn, the button reads as a wait message, is
                    // dimmed to half and shows no icon. HandleInput also refuses the click then.
                    if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData != null && GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.nextupUserID == GameSettings.Global.ServiceManager.OnlineUserID)
                    {
                        resumeWord = StringsBase.Get("com_play").ToUpper();
                        
                    }
                    else
                    {
                        resumeWord = StringsBase.Get("user_pleasewait").ToUpper();
                        titleColor2 = titleColor2 * 0.5f;
                        currentIconTexture = null;
                    }

                }
                else
                {
                    menuButtonPos = continuePos;
                    resumeWord = StringsBase.Get("com_menu");
                }
                continuePos.X += btnTexture.Width * 0.5f * GameSettings.Global.Scale;
                continuePos.Y += btnTexture.Height * 0.5f * GameSettings.Global.Scale;
                spriteBatch.DrawString(ScreenManager.FontBold, resumeWord, continuePos, titleColor2, 0, ScreenManager.FontBold.MeasureString(resumeWord) * 0.5f, wordScale, SpriteEffects.None, 0);

                // The icon's origin is its right edge, so it ends 14 pixels in from the button's
                // right edge.
                continuePos.X += btnTexture.Width * 0.5f * GameSettings.Global.Scale - 14;
                if (currentIconTexture != null)
                {
                    spriteBatch.Draw(currentIconTexture, continuePos, null, Color.White * contentAlphaTime, 0f, new Vector2(currentIconTexture.Width, currentIconTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0);
                }
            }


			if (GameSettings.multiplayer_ID < 0)
			{
				// The star row needs thresholds: the map's star thresholds outside puzzle mode, or
				// the puzzle's medal limits in puzzle mode.
				if ((GameSettings.gameMode != GameMode.Puzzle && GameSettings.CurrentMap.timeormovesForStars != null) || (GameSettings.gameMode == GameMode.Puzzle && GameSettings.CurrentPuzzle.MedalMaxMoves != null))
				{
					// Left, right and centre stars show thresholds [2], [1] and [0], the
					// requirement for 1, 2 and 3 stars. They fill when lastBestStars exceeds 0, 1
					// and 2, so during the award animation they fill in that order. The centre
					// star is drawn larger.
					Vector2 starPos = new Vector2((blackX + blackWidth * 0.5f - starSourceRectangle.Width) * GameSettings.Global.Zoom, (blackY + blackHeight * 0.3f) * GameSettings.Global.Zoom);

					spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, starPos, lastBestStars > 0 ? starFillSourceRectangle : starSourceRectangle, Color.White * contentAlphaTime, 0f, new Vector2(starSourceRectangle.Width * 0.5f, starSourceRectangle.Height * 0.5f), GameSettings.Global.Scale * 0.6f, SpriteEffects.None, 0);

					// Map thresholds are shown over the map's limit. Puzzle medal limits above
					// 9999 are shown as "--".
					string text = GameSettings.gameMode != GameMode.Puzzle ? GameSettings.CurrentMap.timeormovesForStars[2] + "/" + GameSettings.CurrentMap.timeormoves : GameSettings.CurrentPuzzle.MedalMaxMoves[2] > 9999 ? "--" : GameSettings.CurrentPuzzle.MedalMaxMoves[2] + "";
					spriteBatch.DrawString(ScreenManager.Font, text, starPos + new Vector2(0, 50 * GameSettings.Global.Scale), Color.White * contentAlphaTime, 0, ScreenManager.Font.MeasureString(text) * 0.5f, GameSettings.Global.Scale * 0.8f, SpriteEffects.None, 0);

					starPos.X = (blackX + blackWidth * 0.5f + starSourceRectangle.Width) * GameSettings.Global.Zoom;

					spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, starPos, lastBestStars > 1 ? starFillSourceRectangle : starSourceRectangle, Color.White * contentAlphaTime, 0f, new Vector2(starSourceRectangle.Width * 0.5f, starSourceRectangle.Height * 0.5f), GameSettings.Global.Scale * 0.6f, SpriteEffects.None, 0);

					text = GameSettings.gameMode != GameMode.Puzzle ? GameSettings.CurrentMap.timeormovesForStars[1] + "/" + GameSettings.CurrentMap.timeormoves : GameSettings.CurrentPuzzle.MedalMaxMoves[1] > 9999 ? "--" : GameSettings.CurrentPuzzle.MedalMaxMoves[1] + "";
					spriteBatch.DrawString(ScreenManager.Font, text, starPos + new Vector2(0, 50 * GameSettings.Global.Scale), Color.White * contentAlphaTime, 0, ScreenManager.Font.MeasureString(text) * 0.5f, GameSettings.Global.Scale * 0.8f, SpriteEffects.None, 0);

					starPos.X = (blackX + blackWidth * 0.5f) * GameSettings.Global.Zoom;

					spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, starPos, lastBestStars > 2 ? starFillSourceRectangle : starSourceRectangle, Color.White * contentAlphaTime, 0f, new Vector2(starSourceRectangle.Width * 0.5f, starSourceRectangle.Height * 0.5f), GameSettings.Global.Scale * 1, SpriteEffects.None, 0);

					text = GameSettings.gameMode != GameMode.Puzzle ? GameSettings.CurrentMap.timeormovesForStars[0] + "/" + GameSettings.CurrentMap.timeormoves : GameSettings.CurrentPuzzle.MedalMaxMoves[0] > 9999 ? "--" : GameSettings.CurrentPuzzle.MedalMaxMoves[0] + "";
					spriteBatch.DrawString(ScreenManager.Font, text, starPos + new Vector2(0, 50 * GameSettings.Global.Scale), Color.White * contentAlphaTime, 0, ScreenManager.Font.MeasureString(text) * 0.5f, GameSettings.Global.Scale * 0.8f, SpriteEffects.None, 0);
				}
			}

			


			// The same check as in HandleInput (a battle's board is not there until its turn data
			// is).
			if ((GameSettings.gameMode == GameMode.Puzzle && GameSettings.score < 100) || (GameSettings.winCondition != WinConditions.Final && GameSettings.CurrentSavedPuzzle != null && !GameSettings.CurrentSavedPuzzle.MapObjectiveComplete))
			{
				// The resume label sits on the gameplay screen's own menu button and follows its
				// transition offsets and alpha.
				Vector2 resumePos = GameplayScreen.menuBtnPosition + new Vector2(GameplayScreen.transitionXOffset, GameplayScreen.transitionYOffset);
				string resumeWord = (GameSettings.gameMode == GameMode.Puzzle  ? StringsBase.Get("com_resume") : StringsBase.Get("com_resume")).ToUpper();
				spriteBatch.DrawString(ScreenManager.FontBold, resumeWord, resumePos, GameplayScreen.btnTextColor * TransitionAlpha, 0, ScreenManager.FontBold.MeasureString(resumeWord) * 0.5f, GameplayScreen.btnTextScale, SpriteEffects.None, 0);
			}



			// A sprite scans down the panel from 5% to 95% of its height, one pass every 5 s. It
			// fades in over the first 10% of the pass and out over the last 10%. Example:
			// backAnimTime 4.9 gives offset 0.98 and alpha 0.2.
			float yAnimOffset = (backAnimTime * 0.2f) % 1;
			float animAlpha = 1;

			if (yAnimOffset < 0.1f)
			{
				animAlpha = yAnimOffset * 10;
			}
			if (yAnimOffset > 0.9f)
			{
				animAlpha = 1 - (yAnimOffset - 0.9f) * 10;
			}
			spriteBatch.Draw(backanimTexture, new Vector2((blackX + blackWidth * 0.5f) * GameSettings.Global.Scale, (blackY + blackHeight * 0.05f + blackHeight * yAnimOffset * 0.9f) * GameSettings.Global.Scale), null, Color.White * animAlpha * contentAlphaTime, 0f, new Vector2(backanimTexture.Width * 0.5f, backanimTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0);

			// A second scanner at 0.15 cycles per second, one pass about every 6.7 s, so the two
			// drift apart.
			yAnimOffset = (backAnimTime * 0.15f) % 1;
			animAlpha = 1;

			if (yAnimOffset < 0.1f)
			{
				animAlpha = yAnimOffset * 10;
			}
			if (yAnimOffset > 0.9f)
			{
				animAlpha = 1 - (yAnimOffset - 0.9f) * 10;
			}
			spriteBatch.Draw(backanimTexture, new Vector2((blackX + blackWidth * 0.5f) * GameSettings.Global.Scale, (blackY + blackHeight * 0.05f + blackHeight * yAnimOffset * 0.9f) * GameSettings.Global.Scale), null, Color.White * animAlpha * contentAlphaTime, 0f, new Vector2(backanimTexture.Width * 0.5f, backanimTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0);

			// Each marked block (any value other than 0 and −100) is filled with its tint from the
			// map at the cover fade's alpha, shifted down with the gameplay transition.
			if (coverFadeInPatternTime > 0)
			{
				if (GameSettings.winCondition == WinConditions.Cover)
				{
					for (int i = 0; i < GameSettings.nrOfBlocks.X; i++)
					{
						for (int k = 0; k < GameSettings.nrOfBlocks.Y; k++)
						{
							if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, k] != 0 && GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, k] != -100)
							{
								if (GameSettings.winCondition == WinConditions.Cover)
								{
									Vector2 positionBlock = new Vector2(i * GameSettings.tileSize.X, k * GameSettings.tileSize.Y);
									positionBlock.X = (positionBlock.X + GameSettings.PuzzlePosition.X) * GameSettings.Global.Scale;
									positionBlock.Y = (positionBlock.Y + GameSettings.PuzzlePosition.Y) * GameSettings.Global.Scale;
									if (yTransOffset != 0)
									{
										positionBlock.Y += yTransOffset;
									}

									Color colorTint = Color.White;

									colorTint = GameSettings.CurrentMap.tintBlocks[i, k];

									DrawingManager.DrawFilledRectangle(0, new Rectangle((int)positionBlock.X, (int)positionBlock.Y, (int)(GameSettings.tileSize.X * GameSettings.Global.Scale), (int)(GameSettings.tileSize.Y * GameSettings.Global.Scale)), colorTint * coverFadeInPatternTime, false, spriteBatch);

								}
							}
						}
					}
				}
			}

			//Draw artifact
			if (GameSettings.winCondition == WinConditions.Final && GameSettings.CurrentMap.artifactPiece >= 0
				&& artifactSourceRectangle.Width > 0
				&& GameSettings.winCondition == WinConditions.Final && GameSettings.CurrentSavedPuzzle.MapObjectiveComplete)
			{
				
				// On the first frame the artifact applies, the static flag is set and the first
				// CampaignPlanetsScreen among the open screens is told the episode's final map is
				// done. The medal is drawn from the next frame on. Requires a saved puzzle whose
				// objective is complete.
				if (IsDrawingArtifact == false)
				{
					IsDrawingArtifact = true;
					GameScreenBase[] screens = screenManager.GetScreens();
					for (int i = 0; i < screens.Length; i++)
					{
						if (screens.Length > i && screens[i] != null && screens[i] is CampaignPlanetsScreen)
						{
							((CampaignPlanetsScreen)screens[i]).FinalMapCompleted(episodeIndex);
							break;
						}
					}
				}
				else
				{
					// While closing, the medal fades with the side-border animation. While opening
					// it stays fully opaque.
					float unlockAlpha = transitioningOn ? 1 : borderBackAnim2;

					Vector2 unlockPos = new Vector2(blackX + blackWidth * 0.5f, blackY  + blackHeight * 0.6f);

					unlockPos *= GameSettings.Global.Scale;
					float unlockScale = GameSettings.Global.Scale;
					float unlockBurstScale = GameSettings.Global.Scale * 2.5f;
					// While opening, the medal grows to 1.5 times size and rises from the panel
					// centre to 60% of its height during the first stage. During the second stage
					// it shrinks back while the bursts shrink from 4 to 2.5 times scale.
					if (transitioningOn && borderBackAnim2 < 1)
					{
						if (borderBackAnim1 < 1)
						{
							unlockBurstScale = GameSettings.Global.Scale * 4f;
							unlockScale = MathHelper.Lerp(unlockScale, unlockScale * 1.5f, MathHelper.SmoothStep(0, 1, borderBackAnim1));
							unlockPos = Vector2.Lerp(new Vector2(blackX + blackWidth * 0.5f, blackY + blackHeight * 0.5f + 1) * GameSettings.Global.Scale, unlockPos, borderBackAnim1);
						}
						else
						{
							unlockBurstScale = MathHelper.Lerp(GameSettings.Global.Scale * 4f, GameSettings.Global.Scale * 2.5f, MathHelper.SmoothStep(0, 1, borderBackAnim2));
							unlockScale = MathHelper.Lerp(unlockScale  * 1.5f, unlockScale, MathHelper.SmoothStep(0, 1, borderBackAnim2));
						}
					}

					// Two starbursts turn in opposite directions, using total elapsed time as the
					// angle in radians, and fade with borderBackAnim1.
					spriteBatch.Draw(CampaignPlanetsScreen.CampaignTilesMaterial.Texture, unlockPos, effect_starburst2SourceRectangle, new Color(209, 126, 19) * borderBackAnim1, -GameSettings.Global.TotalElapsedTime, new Vector2(effect_starburst2SourceRectangle.Width * 0.5f, effect_starburst2SourceRectangle.Height * 0.5f), unlockBurstScale, SpriteEffects.None, 0);
					spriteBatch.Draw(CampaignPlanetsScreen.CampaignTilesMaterial.Texture, unlockPos, effect_starburst1SourceRectangle, new Color(209, 126, 19) * borderBackAnim1, GameSettings.Global.TotalElapsedTime, new Vector2(effect_starburst1SourceRectangle.Width * 0.5f, effect_starburst1SourceRectangle.Height * 0.5f), unlockBurstScale, SpriteEffects.None, 0);

					Color clrMedalTint = GameSettings.Global.CampaignPlanets[episodeIndex].medaltint;
					spriteBatch.Draw(CampaignPlanetsScreen.CampaignTilesMaterial.Texture, unlockPos, artifactSourceRectangle, clrMedalTint * unlockAlpha, 0f, new Vector2(artifactSourceRectangle.Width * 0.5f, artifactSourceRectangle.Height * 0.5f), unlockScale, SpriteEffects.None, 0);
					
				}

			}




            spriteBatch.End();


            // In puzzle or campaign mode the particle effects, including star bursts and
            // fireworks, are drawn after this panel so they appear above it. ScreenManager then
            // records that particles were drawn.
            if (GameSettings.gameMode == GameMode.Puzzle || GameSettings.Global.CampaignMode)
            {
                FloodedRenderEngine.SceneManager.ParticleEffectManager.Draw(spriteBatch, BlendState.AlphaBlend, this.ScreenManager.CameraMain);
                ScreenManager.ParticlesHasBeenDrawn = true;
            }
        }
		#endregion
    }
}
