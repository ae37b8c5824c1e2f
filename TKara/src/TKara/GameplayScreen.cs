/*
 * Runs one round of the tile-sliding game as a screen. It first writes the chosen setup into
 * shared static GameSettings state: an endless mode, a named puzzle, a campaign map, a daily
 * challenge or a turn-based online match. It then loads textures, fonts and effects, and each
 * frame turns touches and controller moves into row and column slides on the Blocks board while
 * deciding game over, wins, level-ups and help prompts. Intialize must run before LoadContent, and
 * HandleInput fills per-drag touch slots that Update then consumes. The static transition offsets
 * that Update computes are what Draw and the camera use to slide the board in and out. In online
 * matches Update also polls the turn service and writes the board into the turn data it uploads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System.IO;
using System.Timers;
using FloodedRenderEngine;
using SolneRix;
using SharedClasses.Helpers;
using SharedClasses;

namespace TKara
{
    /// <summary>
    /// Screen that owns one game session. IDisposable here only releases the help screen made by
    /// the constructors; textures, fonts and effects are released separately in UnloadContent.
    /// </summary>
    class GameplayScreen : GameScreen, IDisposable
    {
        /// <summary>
        /// Number of Draw calls, capped at 60. Update lets the camera follow TransitionPosition
        /// only once this exceeds 3, so during the first frames the board stays at its starting
        /// offset.
        /// </summary>
        private int drawTimes = 0;
        private NrFont nrFontDigi;
        private NrFont nrFontSmall;
        private NrFont nrFontBig;
        /// <summary>
        /// The board for this session. Each Intialize call creates a new, empty Blocks; Load,
        /// retry, reset and turn refresh fill it through blocks.Load.
        /// </summary>
        private Blocks blocks;
        /// <summary>
        /// Screen-space centre of the pause/menu button, set in SetPositions. HandleInput hit-tests
        /// around it and Draw places the button label there; being public static, any code can read
        /// the last computed value.
        /// </summary>
        static public Vector2 menuBtnPosition;
        /// <summary>
        /// Half the unscaled measured size of the menu label, used as the DrawString origin so the
        /// text is centred on menuBtnPosition.
        /// </summary>
        private Vector2 menuBtnOrigin;
        private string menuBtnText;
        static public Vector2 helpBtnPosition;
        private Vector2 helpBtnOrigin;
        private string helpBtnText;
        /// <summary>
        /// Seconds between polls of the turn service while the opponent plays. Draw also uses this
        /// value as a horizontal offset when placing the first hint arrow next to the counter.
        /// </summary>
        private const float turn_GetGameTimeMax = 30f;
        /// <summary>
        /// Reset to false by Intialize. When it is true during an online match, Update exits the
        /// screen at once and skips everything else that frame.
        /// </summary>
        static public bool turn_GetGameFailed = false;
        /// <summary>
        /// Button hit-box size in screen pixels: 160 by 50 at Scale 1. HandleInput widens it by 5
        /// scaled pixels on every side before testing clicks.
        /// </summary>
        public static Vector2 btnSize;
        /// <summary>
        /// Half of btnSize. HandleInput subtracts it from the button centres to get the top-left
        /// corner of each hit box.
        /// </summary>
        public static Vector2 btnSizeHalf;
        /// <summary>
        /// Label scale, 0.52 times the global Scale, applied around the label origins computed in
        /// SetPositions.
        /// </summary>
        public static float btnTextScale;
        public static Color btnTextColor = new Color(178, 134, 88);
        private bool wantsToOpenPause; //Used when starting the game with a tombstoned gamestate    
        /// <summary>
        /// Load stores a help screen here. Update adds it only once this screen is uncovered and
        /// fully transitioned on, and only when no pause menu is pending, then clears it so it is
        /// added once.
        /// </summary>
        private GameScreen wantsToAddScreen; //Used when starting the game with a tombstoned gamestate    
        /// <summary>
        /// Update sets this to true once the screen is uncovered and its TransitionPosition is
        /// below 0.5.
        /// </summary>
        public static bool OnScreen = true;
        /// <summary>
        /// Fade of the two button labels, kept between 0 and 1. Draw moves it by 4 per second
        /// toward 1 or toward 0, depending on how many screens are stacked.
        /// </summary>
        private float btnAlpha = 1;
        /// <summary>
        /// Controller cursor position in screen pixels. Update eases it toward the selected block
        /// at 1000 scaled pixels per second, jumps when more than 500 scaled pixels away, and snaps
        /// when within 20.
        /// </summary>
        private Vector2 selectedBlockMarkerPosition;
        /// <summary>
        /// Countdown in seconds, lowered toward zero by Update on controller-driven devices.
        /// </summary>
        private float selectBlockRepeatTime = 0f;
        /// <summary>
        /// Pending controller slide in pixels for drag slot 0. Update spends it gradually, at most
        /// ten tile widths per second, and zeroes it during combos, locked movement or a playfield
        /// reset.
        /// </summary>
        private Vector2 moveBlock;
        /// <summary>
        /// Puzzle name used by blocks.Load; for daily challenges Intialize replaces it with dc_
        /// plus the challenge id.
        /// </summary>
        private String puzzleName;
        /// <summary>
        /// 0 when the board is fully on screen, 1 when fully slid away. Once drawTimes passes 3,
        /// Update sets it to a SmoothStep of TransitionPosition.
        /// </summary>
        public static float transitionOffset = 1f;
        /// <summary>
        /// Vertical slide in pixels, BackgroundScreen.TransitionYOffsetMax times transitionOffset.
        /// Draw adds it to almost every position; during a shake Update overwrites it with the
        /// shake amount.
        /// </summary>
        public static float transitionYOffset;
        public static float transitionXOffset;
        /// <summary>
        /// Set when a puzzle reaches a score of 100 or a session is reset; readable through
        /// GameWon. Intialize and ResetPuzzle clear it.
        /// </summary>
        private static bool gameWon = false;
        public static bool GameWon { get { return gameWon; } }
        /// <summary>
        /// Marks that the end of the game has been handled: the end screen was added and stats or
        /// saves were processed. While it is true, Update skips the gameplay block.
        /// </summary>
        private bool isGameOver = false;
        private UISystem uiSystem;
        /// <summary>
        /// Seconds left on the help hint: 6.5 with controllers and 4.5 with touch. Draw counts it
        /// down, and the hint fades out over its last second.
        /// </summary>
        private float pressForHelpTime;
        /// <summary>
        /// Seconds since the last move upload, or since the last poll while waiting on the
        /// opponent. Uploads wait until this exceeds 3 unless the turn's moves are used up.
        /// </summary>
        private float turn_timesincelastsend = 0f;
        private const float turn_timesincelastsend_min = 3f;
        /// <summary>
        /// GameSettings.moves at the last upload or refresh. An upload only happens once the move
        /// count has grown past it.
        /// </summary>
        private int turn_last_send_moves = 0;
        /// <summary>
        /// Server round at the last refresh. When the round reported by the turn data differs,
        /// Update reloads the playfield.
        /// </summary>
        private int turn_last_round = 0;
        public static bool turn_refreshingplayfield = false;
        private Rectangle effect_starburst1_srcRec;
        /// <summary>
        /// Seconds the two hint arrows stay visible. It starts at 6, Draw counts it down, and the
        /// arrows fade over the final second.
        /// </summary>
        private float dc_arrow_animtime = dc_arrow_animtimeMax;
        private const float dc_arrow_animtimeMax = 6f;
        /// <summary>
        /// Length in seconds of the daily-challenge medal burst. Once medalwon_animtime reaches it,
        /// Update leaves for the day screen.
        /// </summary>
        private const float medalwon_animtimeMax = 3f;
        private Rectangle dc_arrow_srcRec;
        private Rectangle dc_ico_big_srcRec;
        private Rectangle dc_hud_srcRec;
        private Rectangle dc_hud_fill_srcRec;
        private Rectangle dc_infobtn_srcRec;
        /// <summary>
        /// Hit rectangle of the daily-challenge info button. Draw rebuilds it every frame from the
        /// drawn icon and then widens it by 10 scaled pixels per side, so HandleInput tests a
        /// target larger than the icon.
        /// </summary>
        private Rectangle dc_infobtn_pos = new Rectangle();
        /// <summary>
        /// Set by HandleInput while the info button is pressed. It darkens the icon on the next
        /// Draw, which then clears it.
        /// </summary>
        private bool dc_infobtn_ispressed = false;
        private bool isDailyChallange = false;
        private string dc_collectWhatString;
        private string dc_drawNrString;
        private int dc_lastDrawnNr = -1;
        private float medalwon_animtime = 0f;
        /// <summary>
        /// Tile index rather than a rectangle; Draw looks up the source rectangle from
        /// ObjectMaterial.Tiles each frame.
        /// </summary>
        private int grid_marbleTileIndex;
        private Rectangle grid_marble_frontTexture;        
        private Rectangle stoneGrid_LineHorTexture;
        private Rectangle stoneGrid_LineVerTexture;
        private Rectangle stoneGrid_BackTexture;
        private Rectangle stoneGridLandscapeTopTexture;
        private Rectangle stoneGridLandscapeLeftTexture;
        private Rectangle stoneGridLandscapeRightTexture;
        private Rectangle stoneGridLandscapeBottomTexture;
        private Rectangle stoneGridPortraitTopTexture;
        private Rectangle stoneGridPortraitLeftTexture;
        private Rectangle stoneGridPortraitRightTexture;
        private Rectangle stoneGridPortraitBottomTexture;
        private Rectangle stoneGridPortraitBottomPanelTexture;
        private Rectangle helpboxTexture;
        private Rectangle timesUpTexture;
        private Rectangle messSkullOverTexture;
        /// <summary>
        /// Seconds the game-over or times-up message stays up. It is set to 2 when a loss is
        /// detected, and HandleInput ignores all input while it is positive.
        /// </summary>
        private float timesUpTime = 0f;
        /// <summary>
        /// True while the loss message phase runs. It is separate from isGameOver, which is set
        /// only after the message time has run out.
        /// </summary>
        private bool gameOver = false;
        /// <summary>
        /// The time countdown does not run until the first tile grab sets this flag.
        /// </summary>
        private bool started_timer = false;
        /// <summary>
        /// On maps with a win condition, the first time a loss condition is seen only this flag is
        /// set; game over starts on a later check if the condition still holds.
        /// </summary>
        private bool hasDoneMapObjectiveCompleteCheck = false;
        /// <summary>
        /// Planet index and map index into CampaignMapList; null outside campaign play. Index 0
        /// also selects the planet's background, medal tile and once-only help flag.
        /// </summary>
        private int[] campaignMap = null;
        private Rectangle artifactSourceRectangle;
        /// <summary>
        /// For each drag slot, the index into InputStateBase.TouchStates of the touch it follows,
        /// or -1 when the slot is free. There are MaxSimDrags slots.
        /// </summary>
        private int[] mouseTouchIndex = Enumerable.Repeat(-1, GameSettings.MaxSimDrags).ToArray();
        private bool[] isMousePressed = new bool[GameSettings.MaxSimDrags];
        private Vector2[] mousePosition = new Vector2[GameSettings.MaxSimDrags];
        /// <summary>
        /// Screen position where each slot's grab began. The touch path compares it with the
        /// current touch to decide the drag axis.
        /// </summary>
        private Vector2[] mouseDownPosition = new Vector2[GameSettings.MaxSimDrags];
        /// <summary>
        /// Net pixels each slot has slid its row (X) or column (Y) since the grab. DirectHit uses
        /// it to slide the line back to where it started.
        /// </summary>
        private Vector2[] lastMovement = new Vector2[GameSettings.MaxSimDrags];
        /// <summary>
        /// Grid cell where each slot's grab began. (-1,-1) marks a DirectHit drag whose pattern was
        /// accepted.
        /// </summary>
        private Point[] lastBlockPos = new Point[GameSettings.MaxSimDrags];
        /// <summary>
        /// Created by every constructor except the puzzle one. Load gives it the ScreenManager only
        /// in the three endless modes.
        /// </summary>
        private HelpScreen patternsScreen;
        /// <summary>
        /// Created only by the puzzle-name constructor. HandleInput uses it for the help button and
        /// right trigger in Puzzle mode.
        /// </summary>
        private PuzzleInfoScreen puzzleInfoScreen;
        /// <summary>
        /// Fades a centred message at 0.5 per second. The text is drawn at 40 percent of the screen
        /// height with alpha equal to the remaining time.
        /// </summary>
        private float messageTextTime = 0f;
        private string messageText;
        /// <summary>
        /// Seconds of camera shake remaining. Update jitters the camera by up to 4 full-HD pixels,
        /// multiplied by the time left, and counts it down.
        /// </summary>
        public static float ShakeTime = 0;
        /// <summary>
        /// True while a failed DirectHit drag is sliding back. It stops FindPattern from being
        /// called again until the line is back in place.
        /// </summary>
        private bool isMovingBack = false;

        /// <summary>
        /// Chains to the int-id constructor with -1; Intialize stores that as multiplayer_ID, which
        /// the rest of the screen reads as no online match.
        /// </summary>
        public GameplayScreen(GameMode gameMode)
            : this(gameMode, -1)
        {
            gameOver = false;
            isGameOver = false;
            started_timer = false;
        }

        /// <summary>
        /// Campaign or plain endless play. A non-null _campaignMap holds a planet index and a map
        /// index; null gives play with no win condition.
        /// </summary>
        public GameplayScreen(GameMode gameMode, int[] _campaignMap)
        {
            gameOver = false;
            isGameOver = false;
            started_timer = false;
            Intialize(gameMode, null, _campaignMap, "", -1);
            patternsScreen = new HelpScreen(true);
            this.EnabledGestures = GestureType.Tap;
        }
        /// <summary>
        /// Daily challenge play. The challenge's game mode, conditions, seed and objective become
        /// the session's map through Intialize.
        /// </summary>
        public GameplayScreen(GlobalServicesManager.DailyChallange _dailyChallange)
        {
            gameOver = false;
            isGameOver = false;
            started_timer = false;
            Intialize(_dailyChallange.gameMode, _dailyChallange, null, "", -1);
            patternsScreen = new HelpScreen(true);
            this.EnabledGestures = GestureType.Tap;
        }
        /// <summary>
        /// Online match play. An id above 0 makes Intialize set movesLeft to -2, so Update treats
        /// the board as not yet synced.
        /// </summary>
        public GameplayScreen(GameMode gameMode, int _multiplayerid)
        {
            gameOver = false;
            isGameOver = false;
            started_timer = false;
            Intialize(gameMode, null, null, "", _multiplayerid);
            patternsScreen = new HelpScreen(true);
            this.EnabledGestures = GestureType.Tap;
        }

        /// <summary>
        /// Puzzle play. The name is handed to blocks.Load, and this constructor makes a
        /// PuzzleInfoScreen rather than the pattern help screen.
        /// </summary>
        public GameplayScreen(GameMode gameMode, String puzzleName)
        {
            gameOver = false;
            isGameOver = false;
            started_timer = false;
            Intialize(gameMode, null, null, puzzleName, -1);
            puzzleInfoScreen = new PuzzleInfoScreen();
            this.EnabledGestures = GestureType.Tap;
        }

        /// <summary>
        /// Resets per-session state and writes mode, win and loss conditions, level and scoring
        /// fields into GameSettings. The retry handler also calls it on the same instance.
        /// Conditions are settled first, then a Standard loss condition is replaced by one chosen
        /// by mode. The new Blocks is only constructed here; its content is loaded later by Load or
        /// by the retry handler.
        /// </summary>
        private void Intialize(GameMode gameMode, GlobalServicesManager.DailyChallange _dailyChallange, int[] _campaignMap, String puzzleName, int _multiplayerid)
        {
            inputActionSet = InputStateBase.ActionSetName.InGameControls;
            medalwon_animtime = 0f;
            // The screen takes 1.7 seconds to slide on and 1 second to slide off.
            TransitionOnTime = 1.7f;
            TransitionOffTime = 1f;
            // -1 means no online match. Load and Update treat any value of 0 or more as a match.
            GameSettings.multiplayer_ID = _multiplayerid;
            GameplayScreen.turn_GetGameFailed = false;            
            turn_hasRecievedData = false;
            turn_last_send_moves = 0;
            turn_last_round = 0;
            GameplayScreen.turn_refreshingplayfield = false;
            // movesLeft -2 means no turn data has been applied yet, and Update refreshes the
            // playfield while it holds that value. Clearing the decoded data keeps an earlier
            // match's turn from being used.
            if (_multiplayerid > 0)
            {
                GameSettings.movesLeft = -2;
                GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded = null;
            }
            drawTimes = 0;
            btnAlpha = 1;
            // Read before the flags below are reset. It is true only when this same instance had
            // fully ended and the board sits fully on screen, as on a retry. In that case
            // transitionOffset is left at 0 so the board does not slide in again.
            bool wasCovered = (GameplayScreen.transitionOffset == 0f && this.isGameOver && this.gameOver);
            gameOver = false;
            isGameOver = false;
            started_timer = false;
            GameSettings.mapObjectiveFinalPartEndAnim = 0f;            
            hasDoneMapObjectiveCompleteCheck = false;
            GameSettings.gameMode = gameMode;
            campaignMap = _campaignMap;
            GameSettings.Global.CampaignMode = false;
            isDailyChallange = _dailyChallange != null;                        
            GameSettings.Global.DailyChallangeData = _dailyChallange;
            // Builds a CampaignMap with a single objective from the challenge and installs it as
            // GameSettings.CurrentMap. Its name, dc_ plus the challenge id, is also the save key
            // removed when the challenge ends.
            if (_dailyChallange != null)
            {                
                puzzleName = string.Format("dc_{0}", _dailyChallange.challangeid);
                GameSettings.winCondition = _dailyChallange.winConditions;
                GameSettings.looseCondition = _dailyChallange.looseCondition;
                GameSettings.CampaignMap currentMap = new GameSettings.CampaignMap(null, _dailyChallange.winConditions);
                currentMap.timeormoves = _dailyChallange.timeormoves;
                currentMap.mapObjectiveTotalAmount = new int[1] { _dailyChallange.objectiveAmount };
                currentMap.rndSeed = _dailyChallange.rndSeed;
                currentMap.looseCondition = _dailyChallange.looseCondition;
                currentMap.name = puzzleName;
                // The challenge's starting level is set for both previous and current level.
                // Update plays the level-up screen whenever these two differ, so equal values
                // avoid an immediate level-up.
                GameSettings.previousLevel = _dailyChallange.initialLevel;
                GameSettings.currentLevel = _dailyChallange.initialLevel;
                GameSettings.CurrentMap = currentMap;
                // One progress slot. Draw reads it for the HUD fill width and the collected
                // number.
                GameSettings.mapObjectiveCompletePercent = new float[1];
                // For CollectColor challenges, objectiveVar is the block type to collect; Draw
                // also uses it to pick the gem icon.
                if (_dailyChallange.winConditions == WinConditions.CollectColor)
                    GameSettings.CurrentMap.mapObjectiveBlockType = new int[1] { _dailyChallange.objectiveVar };
            }
            else if (_campaignMap == null)
            {
                // Endless, puzzle and online play have no win condition. Standard is resolved per
                // mode just below.
                GameSettings.winCondition = WinConditions.None;                
                GameSettings.looseCondition = LooseConditions.Standard;
            }
            else
            {
                // Campaign: the map's own conditions apply, and CampaignMode switches on the
                // campaign-only branches in Load and Update.
                GameSettings.CurrentMap = GameSettings.Global.CampaignMapList[_campaignMap[0]][_campaignMap[1]];
                GameSettings.winCondition = GameSettings.CurrentMap.winCondition;
                GameSettings.looseCondition = GameSettings.CurrentMap.looseCondition;
                GameSettings.Global.CampaignMode = true;
            }
            // Standard becomes a concrete loss by mode: DirectHit uses Lives, LimitedMoves uses
            // Moves and ScoreAttack uses Time. Other modes, such as Puzzle, keep Standard, so
            // neither loss branch in Update fires for them.
            if (GameSettings.looseCondition == LooseConditions.Standard)
            {
                if (gameMode == GameMode.DirectHit)
                {
                    GameSettings.looseCondition = LooseConditions.Lives;
                }
                else if (gameMode == GameMode.LimitedMoves)
                {
                    GameSettings.looseCondition = LooseConditions.Moves;
                }
                else if (gameMode == GameMode.ScoreAttack)
                {
                    GameSettings.looseCondition = LooseConditions.Time;
                }
            }
            this.puzzleName = puzzleName;
            // Clear every slot's selected block so the controller cursor starts at the top-left
            // cell.
            for (int i = 0; i < GameSettings.MaxSimDrags; i++)
                GameSettings.selectedBlock[i] = Vector2.Zero;

            GameSettings.FuelAmount = 0;
            blocks = new Blocks();
            GameSettings.score = 0;
            GameSettings.moves = 0;
            // Daily challenges keep the starting level set above; every other session starts at
            // level 1.
            if (!isDailyChallange)
            {
                GameSettings.previousLevel = 1;
                GameSettings.currentLevel = 1;
            }
            GameSettings.unlockedBlocks = LevelHelper.OriginalUnlockedBlocks();
            GameSettings.numCombos = 0;
            GameSettings.timer = 0f;
            GameSettings.elapsedPlayTime = 0f;
            moveBlock = Vector2.Zero;
            // A fresh session starts fully slid away (offset 1) and slides in as the transition
            // runs.
            if (!wasCovered)
                GameplayScreen.transitionOffset = 1f;
            GameplayScreen.transitionYOffset = BackgroundScreen.TransitionYOffsetMax * GameplayScreen.transitionOffset;
            GameplayScreen.transitionXOffset = 0f;
            // Camera at screen centre minus the transition offsets, both divided by Scale so the
            // position is in unscaled units. Update recomputes it each frame once drawTimes passes
            // 3.
            TeakGame.screenManager.CameraMain.Position = ((TeakGame.screenManager.CameraMain.ScreenCenter / GameSettings.Global.Scale) - (new Vector2(transitionXOffset, transitionYOffset) / GameSettings.Global.Scale));

            for (int i = 0; i < GameSettings.MaxSimDrags; i++)
            {
                GameSettings.isMouseDown[i] = false;
                mousePosition[i] = Vector2.Zero;
                mouseDownPosition[i] = Vector2.Zero;
                isMousePressed[i] = false;
            }
            // Puzzles and maps with a win condition get a Pause label, because HandleInput opens
            // the pause menu for them. Other sessions get a Menu label, and pressing it saves and
            // leaves.
            if (gameMode == GameMode.Puzzle || GameSettings.winCondition != WinConditions.None)
                menuBtnText = SharedClasses.StringsBase.Get("com_pause").ToUpper();
            else
                menuBtnText = SharedClasses.StringsBase.Get("com_menu");

            helpBtnText = SharedClasses.StringsBase.Get("menu_helpmenu_horizontal");            
            messageTextTime = 0f;
            messageText = "";
            gameWon = false;
            // UnloadContent sets this back to false.
            GameSettings.Global.IsPlaying = true;            
        }

        /// <summary>
        /// Measures the labels and places both buttons relative to the grid. It needs FontBold, so
        /// it runs at the end of Load and again on ResolutionChanged. X uses ZoomFullHD and Y uses
        /// Zoom. Example: a landscape grid at X 0 with ZoomFullHD 1 puts the menu button at x 860
        /// and the help button at x 308.
        /// </summary>
        private void SetPositions()
        {
            menuBtnOrigin = this.ScreenManager.FontBold.MeasureString(menuBtnText) / 2;
            helpBtnOrigin = this.ScreenManager.FontBold.MeasureString(helpBtnText) / 2;
            btnSize = new Vector2(160, 50) * GameSettings.Global.Scale;
            btnSizeHalf = btnSize / 2;
            btnTextScale = 0.52f * GameSettings.Global.Scale;
            if (GameSettings.UsePortraitGrid)
            {
                // Portrait layout puts both buttons 1000 unscaled units below the grid top;
                // landscape, below, uses 910.
                float innerPosY = (GameSettings.PuzzleGridPosition.Y + 1000) * GameSettings.Global.Zoom;
                menuBtnPosition = new Vector2((GameSettings.PuzzleGridPosition.X + 701) * GameSettings.Global.ZoomFullHD, innerPosY);
                helpBtnPosition = new Vector2((GameSettings.PuzzleGridPosition.X + 151) * GameSettings.Global.ZoomFullHD, innerPosY);
            }
            else
            {
                float innerPosY = (GameSettings.PuzzleGridPosition.Y + 910) * GameSettings.Global.Zoom;
                menuBtnPosition = new Vector2((GameSettings.PuzzleGridPosition.X + 860) * GameSettings.Global.ZoomFullHD, innerPosY);
                helpBtnPosition = new Vector2((GameSettings.PuzzleGridPosition.X + 308) * GameSettings.Global.ZoomFullHD, innerPosY);
            }            
        }
        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            Load(ScreenManager.Content);
        }

        /// <summary>
        /// Loads everything the session draws and decides what to show first. The tile material is
        /// loaded once and kept in static GameSettings; fonts, source rectangles, the mode's
        /// background and effect content follow. blocks.Load relies on the conditions Intialize
        /// set, and SetPositions runs after the fonts exist. A pending help or pause screen is
        /// chosen last, and Update shows it once the transition finishes.
        /// </summary>
        private void Load(ContentManager _content)
        {
            // Hand the screen manager only to the help screen that was created: patternsScreen in
            // the three endless modes, puzzleInfoScreen in Puzzle mode.
            if (GameSettings.gameMode == GameMode.ScoreAttack || GameSettings.gameMode == GameMode.DirectHit || GameSettings.gameMode == GameMode.LimitedMoves)
            {
                patternsScreen.ScreenManager = this.ScreenManager;
            }

            else if (GameSettings.gameMode == GameMode.Puzzle)
            {
                puzzleInfoScreen.ScreenManager = this.ScreenManager;
            }
            
            // The tile material is shared across sessions and loaded only while null. Low-memory
            // devices load the _low variant, and Draw doubles the scale of several frame and
            // message tiles when IsLowMemoryDevice is set.
            if(GameSettings.ObjectMaterial == null)
            {
                String texture = "GameTiles";
                if (GameSettings.Global.IsLowMemoryDevice)
                    texture = "GameTiles_low";
                GameSettings.ObjectMaterial = Material.LoadMaterial(_content, Path.Combine("Textures\\Tiles", texture));
            }
            
            nrFontDigi = new NrFont("font_digitnumbers", 26, 38);

            nrFontSmall = new NrFont("Score_UI", 17, 25);
            nrFontBig = new NrFont("Score", 52, 90, -8);
            helpboxTexture = GameSettings.ObjectMaterial.GetTileByName("helpbox").SourceRectangle;
            // Controller players see the help hint two seconds longer than touch players.
            if (GameSettings.Global.isXbox || GameSettings.Global.useGamePad || GameSettings.Global.useSteamController)
                pressForHelpTime = 6.5f;
            else
                pressForHelpTime = 4.5f;
            
            uiSystem = new UISystem();
            uiSystem.LoadContent(_content, this.ScreenManager.SpriteBatch.GraphicsDevice);

            // For an online match, request the game state now. Update keeps the board unplayable
            // until the decoded turn data arrives and is applied.
            if (GameSettings.multiplayer_ID >= 0)
            {
                turn_hasRecievedData = false;

                wantsToOpenPause = true;
                GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded = null;
                GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_GetGame(GameSettings.multiplayer_ID, false, true);
            }

            // Both hint arrows are prepared for every session; Draw shows them in all modes except
            // Puzzle.
            dc_arrow_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("messageArrowNext").SourceRectangle;
            dc_arrow_animtime = dc_arrow_animtimeMax;
            if (isDailyChallange)
            {
                dc_hud_srcRec = GameSettings.ObjectMaterial.GetTileByName("dc_hud").SourceRectangle;
                dc_hud_fill_srcRec = GameSettings.ObjectMaterial.GetTileByName("dc_hud_fill").SourceRectangle;
                dc_infobtn_srcRec = GameSettings.ObjectMaterial.GetTileByName("dc_infobtn").SourceRectangle;
                dc_ico_big_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("dc_ico_big").SourceRectangle;
                effect_starburst1_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("effect_starburst1").SourceRectangle;
                // Combo and score challenges show a text label; CollectColor challenges draw the
                // target gem instead, so no string is needed for them.
                if (GameSettings.Global.DailyChallangeData.winConditions == WinConditions.CollectCombos)
                    dc_collectWhatString = StringsBase.Get("dc_combos");
                else if (GameSettings.Global.DailyChallangeData.winConditions == WinConditions.CollectScore)
                    dc_collectWhatString = StringsBase.Get("dc_score");
            }

            dc_drawNrString = null;
            dc_lastDrawnNr = -1;

            grid_marbleTileIndex = GameSettings.ObjectMaterial.GetTileByName("grid_marble").TileIndex;
            grid_marble_frontTexture = GameSettings.ObjectMaterial.GetTileByName("grid_marble_front").SourceRectangle;
            stoneGrid_LineHorTexture = GameSettings.ObjectMaterial.GetTileByName("stoneGrid_linehor").SourceRectangle;
            stoneGrid_LineVerTexture = GameSettings.ObjectMaterial.GetTileByName("stoneGrid_linevert").SourceRectangle;
            stoneGrid_BackTexture = GameSettings.ObjectMaterial.GetTileByName("stoneGrid_back").SourceRectangle;

            stoneGridPortraitTopTexture = GameSettings.ObjectMaterial.GetTileByName("stoneGrid_stand_top").SourceRectangle;
            stoneGridPortraitLeftTexture = GameSettings.ObjectMaterial.GetTileByName("stoneGrid_stand_left").SourceRectangle;
            stoneGridPortraitRightTexture = GameSettings.ObjectMaterial.GetTileByName("stoneGrid_stand_right").SourceRectangle;
            stoneGridPortraitBottomTexture = GameSettings.ObjectMaterial.GetTileByName("stoneGrid_stand_bot").SourceRectangle;
            stoneGridPortraitBottomPanelTexture = GameSettings.ObjectMaterial.GetTileByName("stoneGrid_stand_bot_panel").SourceRectangle;

            stoneGridLandscapeTopTexture = GameSettings.ObjectMaterial.GetTileByName("stoneGrid_top").SourceRectangle;
            stoneGridLandscapeLeftTexture = GameSettings.ObjectMaterial.GetTileByName("stoneGrid_left").SourceRectangle;
            stoneGridLandscapeRightTexture = GameSettings.ObjectMaterial.GetTileByName("stoneGrid_right").SourceRectangle;
            stoneGridLandscapeBottomTexture = GameSettings.ObjectMaterial.GetTileByName("stoneGrid_bot").SourceRectangle;
            // Moves and Lives losses show the game-over tile and Time losses show the times-up
            // tile. Puzzles have no loss message.
            if (GameSettings.gameMode != GameMode.Puzzle)
            {
                if (GameSettings.looseCondition == LooseConditions.Moves || GameSettings.looseCondition == LooseConditions.Lives)
                {
                    timesUpTexture = GameSettings.ObjectMaterial.GetTileByName("MessGameOver").SourceRectangle;
                }
                else
                {
                    timesUpTexture = GameSettings.ObjectMaterial.GetTileByName("MessTimesUp").SourceRectangle;
                }
            }
            messSkullOverTexture = GameSettings.ObjectMaterial.GetTileByName("MessSkullOver").SourceRectangle;
            // Only maps with an artifact piece load the planet's medal tile. Draw shows it in the
            // middle of the board after a Final map is won.
            if (GameSettings.winCondition != WinConditions.None && GameSettings.CurrentMap.artifactPiece >= 0)
                artifactSourceRectangle = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName(GameSettings.Global.CampaignPlanets[campaignMap[0]].medaltilename).SourceRectangle;

            // The false argument loads normally; ResetPuzzle passes true when reloading.
            blocks.Load(_content, GameSettings.gameMode, puzzleName, false);

            // Puzzle backgrounds come from the puzzle data, parsed case-insensitively. A name that
            // does not parse leaves the green field default.
            if (GameSettings.gameMode == GameMode.Puzzle)
            {
                SharedClasses.BackgroundEnum backfground = SharedClasses.BackgroundEnum.Background_GreenField;
                try
                {
                    backfground = (SharedClasses.BackgroundEnum)Enum.Parse(typeof(SharedClasses.BackgroundEnum),
                        GameSettings.CurrentPuzzle.Background, true);
                }
                catch
                {                    
                }
                PatternLoader.LoadBackground(backfground, this.ScreenManager.Content);
            }
            else if (GameSettings.multiplayer_ID > 0)
                PatternLoader.LoadBackground(SharedClasses.BackgroundEnum.Background_GreenField, this.ScreenManager.Content);
            else if (GameSettings.winCondition == WinConditions.None || GameSettings.Global.DailyChallangeData != null)
            {
                if (GameSettings.majorLevel == 2)
                    PatternLoader.LoadBackground(SharedClasses.BackgroundEnum.Background_RedPlanet, this.ScreenManager.Content);
                else if (GameSettings.majorLevel == 3)
                    PatternLoader.LoadBackground(SharedClasses.BackgroundEnum.Background_YellowFlowers, this.ScreenManager.Content);
                else if (GameSettings.majorLevel == 4)
                    PatternLoader.LoadBackground(SharedClasses.BackgroundEnum.Background_RedSand, this.ScreenManager.Content);
                else if (GameSettings.majorLevel == 5)
                    PatternLoader.LoadBackground(SharedClasses.BackgroundEnum.Background_PurpHedge, this.ScreenManager.Content);
                else if (GameSettings.majorLevel == 6)
                    PatternLoader.LoadBackground(SharedClasses.BackgroundEnum.Background_Turkoz, this.ScreenManager.Content);
                else if (GameSettings.majorLevel == 7)
                    PatternLoader.LoadBackground(SharedClasses.BackgroundEnum.Background_GreenSwamp, this.ScreenManager.Content);
                else
                    PatternLoader.LoadBackground(SharedClasses.BackgroundEnum.Background_GreenField, this.ScreenManager.Content);
            }
            else
                PatternLoader.LoadBackground(GameSettings.Global.CampaignPlanets[campaignMap[0]].background, this.ScreenManager.Content);
                            
            // These effect classes keep their content in static state, so they are loaded per
            // session here and unloaded in UnloadContent.
            MultiplierEffect.LoadContent(this.ScreenManager.FontBold, nrFontBig, this.ScreenManager.Content);
            ScoreEffect.LoadContent(this.ScreenManager.FontBold, nrFontSmall, this.ScreenManager.Content);
            MessageEffect.LoadContent(this.ScreenManager.Content);
            LockedBlock.LoadContent(_content, this.ScreenManager.FontBold);
            KillerBlock.LoadContent(_content, this.ScreenManager.FontBold);
            ComboMultiplierTexts.LoadContent(nrFontBig, this.ScreenManager.Content);
            ScoreRecievedTexts.LoadContent(this.ScreenManager.Content);
            GameSettings.lockedBlocks.LoadContent();

            SetPositions();
            
            // Three forced garbage collections after the heavy loads, before gameplay starts.
            for (int i = 0; i < 3; i++)
            {
                GC.Collect();
            }            
            wantsToAddScreen = null;
            wantsToOpenPause = false;
            // Daily challenges get no help screen. Campaign maps with blockHelpMessage of 0 or
            // more, or -5, show that special-block help unless a saved puzzle was resumed.
            // Otherwise the mode help shows once per game mode outside the campaign, once for
            // Final maps, or once per planet. The flags are set here so later sessions skip it.
            if (GameSettings.Global.DailyChallangeData == null)
            {
                bool hasAddedBlockHelp = false;
                if (GameSettings.Global.CampaignMode)
                {
                    if (GameSettings.CurrentMap.blockHelpMessage >= 0 || GameSettings.CurrentMap.blockHelpMessage == -5)
                    {
                        if (!GameSettings.CurrentSavedPuzzle.Loaded)
                        {
                            wantsToAddScreen = new SpecialBlockHelpScreen(Blocks.patterns, GameSettings.CurrentMap.blockHelpMessage);
                            hasAddedBlockHelp = true;
                        }
                    }                  
                }
                if (!hasAddedBlockHelp)
                {
                    bool hasntDisplayedForGameMode = false;
                    if (!GameSettings.Global.CampaignMode)
                    {
                        if (!GameSettings.Global.HasDisplayedGameModeHelpOnce.Contains((byte)GameSettings.gameMode))
                        {
                            hasntDisplayedForGameMode = true;
                            GameSettings.Global.HasDisplayedGameModeHelpOnce.Add((byte)GameSettings.gameMode);
                        }

                    }
                    else if (GameSettings.winCondition == WinConditions.Final)
                    {
                        if (!GameSettings.Global.HasDisplayedFinalHelpOnce)
                        {
                            hasntDisplayedForGameMode = true;
                            GameSettings.Global.HasDisplayedFinalHelpOnce = true;
                        }
                    }
                    else if (!GameSettings.Global.CampaignPlanets[campaignMap[0]].hasDisplayedHelpForPlanetOnce)
                    {
                        hasntDisplayedForGameMode = true;
                        GameSettings.Global.CampaignPlanets[campaignMap[0]].hasDisplayedHelpForPlanetOnce = true;
                    }
                    if (hasntDisplayedForGameMode)
                    {
                        wantsToAddScreen = new SpecialBlockHelpScreen(Blocks.patterns, true);
                    }
                }
            }
            // After resuming from tombstone, puzzle and campaign sessions open the pause menu
            // rather than dropping the player straight into play.
            if (fromTombstone)
            {
                if (GameSettings.gameMode == GameMode.Puzzle || GameSettings.Global.CampaignMode)
                                            wantsToOpenPause = true;
            }
            base.LoadContent();
        }
        
        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            this.wantsToOpenPause = false;
            this.wantsToAddScreen = null;
            if (nrFontDigi != null)
                nrFontDigi.UnloadContent();
            nrFontDigi = null;
            if (nrFontBig != null)
                nrFontBig.UnloadContent();
            nrFontBig = null;
            if (nrFontSmall != null)
                nrFontSmall.UnloadContent();
            nrFontSmall = null;            
            if (uiSystem != null)
                uiSystem.UnloadContent();
            MultiplierEffect.UnloadContent();
            ScoreEffect.UnloadContent();
            MessageEffect.UnloadContent();
            LockedBlock.UnloadContent();
            KillerBlock.UnloadContent();
            if (this.blocks != null)
                this.blocks.UnloadContent();
            GameSettings.Global.IsPlaying = false;
        }

        /// <summary>
        /// Releases only the pattern help screen; content is released by UnloadContent.
        /// </summary>
        public void Dispose()
        {
            if (patternsScreen != null)
                patternsScreen.Dispose();
            patternsScreen = null;
        }

        /// <summary>
        /// Rebuilds UI layout and button positions for the new resolution before the base handling.
        /// </summary>
        public override void ResolutionChanged()
        {
            if (uiSystem != null)
                uiSystem.ResolutionChanged();
            SetPositions();
            base.ResolutionChanged();
        }
        protected void TrialScreenAccepted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs when the trial limit screen is dismissed. A board in the middle of a reset is
        /// replaced with a fresh random board before saving. The session is then saved, online
        /// players are sent back to the challenge list, and the screen exits.
        /// </summary>
        protected void TrialScreenCancelled(object sender, EventArgs e)
        {
            if (this.blocks != null && this.blocks.DoResetPlayfield)
            {
                Blocks.RemoveAllBlocks();
                Blocks.GenerateRandomBlocks(true, true);
                this.blocks.DoResetPlayfield = false;
            }
            PatternLoader.SavePuzzle(this.ScreenManager.Content, blocks.GetBlocks(), false, campaignMap);
            if (GameSettings.multiplayer_ID >= 0)
            {
                if (!screenManager.ContainsScreen(typeof(ChallengesScreen)))
                    screenManager.AddScreen(new ChallengesScreen());
            }
            ExitScreen();
        }

        /// <summary>
        /// True once turn data has been applied to the board. Until then HandleInput ignores input
        /// and Update keeps the pause menu up.
        /// </summary>
        bool turn_hasRecievedData = false;
        /// <summary>
        /// Reloads the board in DirectHit mode, then records the server's round and the current
        /// move count as the baseline. Only moves made after this point trigger an upload.
        /// </summary>
        private void turn_RefreshPlayfield()
        {
            SolneRix.MinetixGamesServiceReference.TurnData td = GameSettings.Global.GlobalServicesManager.Turn_CurrentData;
            blocks.Load(screenManager.Content, GameMode.DirectHit, null, false);
            turn_last_round = td.turnInfo.currentround;
            turn_last_send_moves = GameSettings.moves;
            turn_hasRecievedData = true;
        }
        /// <summary>
        /// Updates the state of the game.
        /// </summary>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // After continue or quit chose to show an ad, updates stop until ExitScreen has
            // started.
            if (soonToExit && !IsExiting)
                return;

            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            if (GameSettings.multiplayer_ID >= 0 && !IsExiting)
            {
                if (GameplayScreen.turn_GetGameFailed)
                {
                    if (!IsExiting) 
                        ExitScreen();
                    return;
                }
                // Snapshot taken before any refresh this frame, so the waiting branch below still
                // runs on the frame in which data first arrives.
                bool second = !turn_hasRecievedData;
                // While no data has arrived, keep the pause menu open during the transition;
                // OpenPauseMenu ignores repeat calls.
                if (!turn_hasRecievedData && !IsExiting && TransitionPosition > 0)
                    this.OpenPauseMenu();

                SolneRix.MinetixGamesServiceReference.TurnData td = GameSettings.Global.GlobalServicesManager.Turn_CurrentData;

                bool nextupisme = false;
                // Turn logic runs only once the board is fully on screen.
                if (GameplayScreen.transitionOffset == 0f)
                {
                    if (td != null)
                    {
                        nextupisme = (td.turnInfo.nextupUserID == GameSettings.Global.ServiceManager.OnlineUserID);
                        GlobalServicesManager.DecodedTurnData data = GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded;
                        // Turn decisions wait until the decoded data exists and has finished
                        // loading.
                        if (data != null && !data.isLoading)
                        {
                            if (nextupisme)
                            {
                                // Refresh when no data was applied yet, when a new round started,
                                // when movesLeft still holds the -2 placeholder, or when the
                                // server reports more moves than the local count.
                                if (!turn_hasRecievedData || turn_last_round != td.turnInfo.currentround || GameSettings.movesLeft == -2 || GameSettings.moves < data.Moves)
                                    turn_RefreshPlayfield();
                                else
                                {
                                    // Upload only when the board is settled, with no blocks moving
                                    // and no combo running, and at least one new move has been
                                    // made since the last upload.
                                    if (!GameSettings.BlocksInMotion && !GameSettings.InCombo && 
                                        (turn_last_send_moves < GameSettings.moves))
                                    {
                                        // Throttled: wait more than 3 seconds since the last
                                        // upload unless every move of the turn is used, which
                                        // sends at once. Example: with MovesMax 5, reaching move 5
                                        // sends immediately, while move 3 waits for the 3 seconds.
                                        if ((turn_timesincelastsend > GameplayScreen.turn_timesincelastsend_min || GameSettings.moves >= data.MovesMax))
                                        {
                                            GlobalServicesManager.DecodedTurnData td_data = data;
                                            turn_last_send_moves = GameSettings.moves;
                                            turn_timesincelastsend = 0f;
                                            //send move
                                            //user who's turn it is
                                            int user_id = GameSettings.Global.ServiceManager.OnlineUserID;
                                            //what round it is
                                            int currentround = td.turnInfo.currentround;
                                            //my playerindex
                                            int playerindex = td.turnInfo.playerIDs[0] == GameSettings.Global.ServiceManager.OnlineUserID ? 0 : 1;
                                            //other player index
                                            int otherPlayerIndex = td.turnInfo.playerIDs[0] == GameSettings.Global.ServiceManager.OnlineUserID ? 1 : 0;
                                            //did I get trapped result
                                            bool playerIGotTrapped = false;
                                            //to decide which player won if we got trapped
                                            int[] by_userids = null;
                                            //my score if trapped
                                            int[] by_score = null;

                                            // Write this player's move count, score and remaining
                                            // lives into their slot of the turn data.
                                            td_data.Moves = GameSettings.moves;
                                            td_data.Score[playerindex] = (ulong)GameSettings.score;
                                            td_data.Lives[playerindex] = GameSettings.movesLeft;
                                            
                                                // Copy every cell's full block type into the turn
                                                // grid and collect the locked cells. An empty lock
                                                // list is stored as null.
                                                Block[][] currentBlocks = this.blocks.GetBlocks();
                                                List<Point> locks = new List<Point>();
                                                                                            for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
                                            {
                                                for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                                                {
                                                    td_data.Blocks[x, y] = currentBlocks[x][y].FullBlockType;
                                                    if (GameSettings.lockedBlocks.IsBlockLocked(x, y))
                                                        locks.Add(new Point(x, y));
                                                }
                                            }
                                            td_data.Locks = (locks.Count > 0) ? locks.ToArray() : null;
                                            // Killer blocks are stored as triples of x, y and
                                            // moves left until they fire; an empty list becomes
                                            // null.
                                            List<KillerBlock> killerblocks = GameSettings.killerBlocks.GetRange();
                                            List<int[]> killerblocks_int = new List<int[]>();
                                            for(int i = 0; i < killerblocks.Count; i++)
                                                killerblocks_int.Add(new int[3] { killerblocks[i].x, killerblocks[i].y, killerblocks[i].killInMoves });
                                            td_data.Killers = (killerblocks_int.Count > 0) ? killerblocks_int.ToArray() : null;

                                            //if the nextup player has played all of his moves
                                            if (GameSettings.moves >= data.MovesMax || GameSettings.movesLeft == -1)
                                            {
                                                //setting nextuserid to opposite so when they refresh the data they're not re-playing an old round
                                                //they will be able to check if nextdata = 0 to see if the round is complete
                                                td.turnInfo.nextupUserID = -1;
                                                //and setting the user id to the opposite
                                                user_id = td.turnInfo.playerIDs[otherPlayerIndex];
                                                // movesLeft -1 means the local player is out of
                                                // lives, so the game-over message shows for 2
                                                // seconds.
                                                if (GameSettings.movesLeft == -1)
                                                {
                                                    this.timesUpTime = 2f;
                                                    SharedClasses.AudioManagerBase.PlayCue(SharedClasses.SoundType.SFX, SharedClasses.SoundName.game_over);
                                                    gameOver = true;
                                                }
                                                //if we're not the first player we need to check if the opponent is done playing                                                
                                                if (data.FirstPlayerUserId != GameSettings.Global.ServiceManager.OnlineUserID)
                                                {
                                                    // The second player ends the match when either
                                                    // player is trapped. A surviving player gets a 1000
                                                    // bonus, and by_userids with by_score carry the
                                                    // final totals. Example: with scores 400 and 650,
                                                    // player 0 surviving and no earlier bonus, the
                                                    // totals are 1400 and 650.
                                                    if (GameSettings.movesLeft == -1 || data.Lives[otherPlayerIndex] < 0)
                                                    {
                                                        playerIGotTrapped = true;
                                                        //inform others that game ended                                                        
                                                        td_data.Completed = true;
                                                        if (GameSettings.movesLeft >= 0)
                                                            td_data.SBonus[playerindex] = 1000;
                                                        else if (data.Lives[otherPlayerIndex] >= 0)
                                                            td_data.SBonus[otherPlayerIndex] = 1000;

                                                        by_userids = td.turnInfo.playerIDs;                                                        
                                                        by_score = new int[td.turnInfo.playerIDs.Length];
                                                        by_score[0] = (int)td_data.Score[0] + td_data.SBonus[0];
                                                        by_score[1] = (int)td_data.Score[1] + td_data.SBonus[1];                                                        
                                                    }
                                                    else
                                                        currentround++;
                                                }                                                
                                                // Prepare the next turn's board: reset moves, clear
                                                // killers and locks, and fill random blocks for the
                                                // new round's level. The seed comes from the current
                                                // clock's millisecond, second and minute.
                                                td_data.Moves = 0;
                                                td_data.Killers = null;
                                                td_data.Locks = null;
                                                //refresh the playfield
                                                List<int> pattern = LevelHelper.BlockTypesForLevel(LevelHelper.turn_MinorLevelFromRound(currentround));
                                                Blocks.GenerateRandomBlocks(ref td_data.Blocks, DateTime.Now.Millisecond + DateTime.Now.Second + DateTime.Now.Minute, pattern);
                                            }

                                            // Upload the turn. user_id is the local player, or the
                                            // opponent once this player's moves are used up.
                                            GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_Played(null, GameSettings.multiplayer_ID, by_score, by_userids, currentround, playerIGotTrapped, user_id, GameSettings.Global.GlobalServicesManager.Turn_WriteValuesToDataString(td_data));
                                        }
                                        else
                                            this.turn_timesincelastsend += elapsedTime;

                                    }
                                    else
                                    {
                                        this.turn_timesincelastsend += elapsedTime;
                                    }
                                }
                            }
                            else
                            //opponent turn
                            {
                                // While the opponent plays, movesLeft is held at -2 so that the
                                // refresh condition above fires when the turn comes back.
                                GameSettings.movesLeft = -2;
                                // Poll for the opponent's turn every 30 seconds, but only while no
                                // web action is pending. A getgame already in flight restarts the
                                // timer.
                                if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.none)
                                {
                                    //time to get info from network
                                    if (turn_timesincelastsend > GameplayScreen.turn_GetGameTimeMax)
                                    {
                                        this.turn_timesincelastsend = 0f;
                                        GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_GetGame(GameSettings.multiplayer_ID, false, true);
                                    }
                                    else
                                        this.turn_timesincelastsend += elapsedTime;
                                }
                                else if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.turn_getgame)
                                    this.turn_timesincelastsend = 0f;
                            }

                        }
                    }

                    // Normal play is skipped when there is no usable data, while waiting on the
                    // opponent, or after being trapped once no combo runs. The loss message then
                    // counts down, or otherwise the pause menu opens when this screen is settled
                    // on top. Effects keep animating and the frame returns early.
                    if (!turn_hasRecievedData || second || td == null || !nextupisme || (GameSettings.movesLeft == -1 && !GameSettings.InCombo))
                    {
                        if (GameplayScreen.transitionOffset == 0f)
                        {
                            if (gameOver)
                            {
                                timesUpTime = Math.Max(0f, timesUpTime - elapsedTime);
                                if (timesUpTime == 0f)
                                    gameOver = false;
                            }
                            else if (!IsExiting && !coveredByOtherScreen && !otherScreenHasFocus && this.TransitionPosition == 0f)
                            {
                                this.OpenPauseMenu();
                            }
                            blocks.UpdateEffects(elapsedTime);
                            return;
                        }

                    }
                }
            }

            // Deferred screens from Load wait until the board has fully slid in and nothing covers
            // it. The pause menu has priority over help.
            if (!coveredByOtherScreen && this.TransitionPosition == 0f)
            {
                if (wantsToOpenPause)
                {
                    OpenPauseMenu();
                }
                else if (wantsToAddScreen != null)
                {
                    screenManager.AddScreen(wantsToAddScreen);
                    wantsToAddScreen = null;
                }
            }
            if (!coveredByOtherScreen && TransitionPosition < 0.5f)
            {
                GameplayScreen.OnScreen = true;
            }

            // Gameplay runs only when this screen is active, the end has not been handled and the
            // transition is complete.
            if (IsActive && !isGameOver && this.TransitionPosition == 0f)
            {
                // In the trial version, play beyond level 5 is interrupted by the trial screen,
                // except in Puzzle mode.
                if (GameSettings.Global.IsTrial && GameSettings.currentLevel > 5 && !otherScreenHasFocus && !coveredByOtherScreen && GameSettings.gameMode != GameMode.Puzzle)
                {
                    TrialScreen trialScreen = new TrialScreen();
                    trialScreen.AcceptedEH += new EventHandler<EventArgs>(TrialScreenAccepted);
                    trialScreen.CancelledEH += new EventHandler<EventArgs>(TrialScreenCancelled);
                    this.ScreenManager.AddScreen(trialScreen);
                }
                
                // Loss and win checks stop once a map objective is complete. Turn-based matches
                // use the sync logic above instead.
                if (GameSettings.CurrentSavedPuzzle != null && !GameSettings.CurrentSavedPuzzle.MapObjectiveComplete)
                {
                    if (GameSettings.multiplayer_ID < 0 || !GameSettings.Global.GlobalServicesManager.UseTurn)
                    {
                        if (GameSettings.looseCondition == LooseConditions.Time)
                        {
                            //if doing a propermove, hold back on updating timer                
                            if (!GameSettings.InCombo && !blocks.DoResetPlayfield)
                                if (GameSettings.timer >= 0f || (GameSettings.winCondition != WinConditions.None && !gameOver && hasDoneMapObjectiveCompleteCheck))
                                {
                                    // The countdown rate depends on the level and starts only
                                    // after the first tile grab.
                                    if (started_timer)
                                        GameSettings.timer -= LevelHelper.CountdownTimePerSecond(GameSettings.currentLevel) * elapsedTime;
                                    if ((GameSettings.looseCondition == LooseConditions.Lives && GameSettings.levelPoints < 0f) ||
                                        (GameSettings.looseCondition == LooseConditions.Time && GameSettings.timer < 0f))
                                    {
                                        if (GameSettings.winCondition == WinConditions.None || hasDoneMapObjectiveCompleteCheck)
                                        {
                                            gameOver = true;
                                            this.timesUpTime = 2f;
                                            SharedClasses.AudioManagerBase.PlayCue(SharedClasses.SoundType.SFX, SharedClasses.SoundName.game_over);
                                        }
                                        else if (GameSettings.winCondition != WinConditions.None)
                                        {
                                            hasDoneMapObjectiveCompleteCheck = true;
                                        }
                                    }
                                }
                            // Once the loss message's 2 seconds run out, handle the end exactly
                            // once, then mark isGameOver.
                            if (gameOver && !IsExiting)
                            {
                                timesUpTime = Math.Max(0f, timesUpTime - elapsedTime);
                                if (this.timesUpTime == 0f)
                                {
                                    // A daily challenge leaves for the day screen and flags it to
                                    // show the failed message; the flag stops a second exit.
                                    if (isDailyChallange)
                                    {
                                        if (!DC_DayScreen.challangeCompleteMsg_show)
                                        {
                                            ExitScreen();                                            
                                            DC_DayScreen.challangeCompleteMsg_show = true; DC_DayScreen.challangeCompleteMsg_gameover = true;
                                            DailyChallengePlayedEvent(true);
                                        }
                                        else
                                            return;
                                    }
                                    else
                                    {
                                        // Other sessions get one GameOverScreen. Retry is offered
                                        // only outside online matches, since retry re-initializes
                                        // this session with no match id.
                                        if (ScreenManager.ContainsScreen(typeof(GameOverScreen)))
                                            return;
                                        GameOverScreen goScreen = new GameOverScreen();
                                        goScreen.continueEvent += new EventHandler<EventArgs>(gameoverScreen_continueEvent);
                                        if (GameSettings.multiplayer_ID == -1)
                                            goScreen.retryEvent += new EventHandler<EventArgs>(gameoverScreen_retryEvent);
                                        this.ScreenManager.AddScreen(goScreen);
                                    }
                                    // Campaign maps delete the map's save. Other sessions save
                                    // stats (except daily challenges) and delete either the
                                    // challenge save or the mode save, keyed by service id.
                                    if (GameSettings.winCondition != WinConditions.None)
                                    {
                                        String serviceid = GameSettings.Global.ServiceManager.LastServiceID_nonnull;
                                        GameSettings.Global.SaveManager.RemovePuzzleRequest(serviceid + "_" + GameSettings.CurrentMap.name);
                                    }
                                    else
                                    {
                                        if (!isDailyChallange)
                                            GameSettings.stats.SaveStats(ScreenManager,
                                            GameSettings.score, GameSettings.moves, GameSettings.currentLevel,
                                            GameSettings.elapsedPlayTime, GameSettings.multiplayer_ID);
                                        String serviceid = GameSettings.Global.ServiceManager.LastServiceID_nonnull;
                                        if (GameSettings.multiplayer_ID >= 0)
                                        {
                                            if (GameSettings.Global.GlobalServicesManager.UseChallenges)
                                                GameSettings.Global.SaveManager.RemovePuzzleRequest(serviceid + "_" + GameSettings.multiplayer_ID.ToString() + "_challenge");
                                        }
                                        else
                                            GameSettings.Global.SaveManager.RemovePuzzleRequest(serviceid + "_" + GameSettings.gameMode.ToString());
                                    }
                                    this.isGameOver = true;
                                }
                                else
                                    return;
                            }
                        }
                        else if ((GameSettings.looseCondition == LooseConditions.Moves && GameSettings.movesLeft == 0) ||
                            (GameSettings.looseCondition == LooseConditions.Lives && GameSettings.movesLeft < 0))
                        {
                            // Once the loss holds, further moves are locked while blocks settle.
                            // The end is declared only when motion and combos have stopped and no
                            // reset is running.
                            if (GameSettings.BlocksInMotion)
                                GameSettings.MovementLocked = true;
                            if (!GameSettings.InCombo && !gameOver && !GameSettings.BlocksInMotion && !blocks.DoResetPlayfield)
                            {
                                if (GameSettings.winCondition == WinConditions.None || hasDoneMapObjectiveCompleteCheck)
                                {
                                    gameOver = true;
                                    this.timesUpTime = 2f;
                                    SharedClasses.AudioManagerBase.PlayCue(SharedClasses.SoundType.SFX, SharedClasses.SoundName.game_over);
                                }
                                else if (GameSettings.winCondition != WinConditions.None)
                                {
                                    hasDoneMapObjectiveCompleteCheck = true;
                                }
                            }
                            // Same end handling as the time branch: after the 2-second message,
                            // the day screen, game-over screen and save cleanup run once.
                            if (!IsExiting && gameOver)
                            {
                                timesUpTime = Math.Max(0f, timesUpTime - elapsedTime);
                                if (this.timesUpTime == 0f)
                                {
                                    if (isDailyChallange)
                                    {
                                        if (!DC_DayScreen.challangeCompleteMsg_show)
                                        {
                                            ExitScreen();
                                            DC_DayScreen.challangeCompleteMsg_show = true; DC_DayScreen.challangeCompleteMsg_gameover = true;
                                            DailyChallengePlayedEvent(true);
                                        }
                                        else
                                            return;
                                    }
                                    else
                                    {
                                        if (ScreenManager.ContainsScreen(typeof(GameOverScreen)))
                                            return;
                                        GameOverScreen goScreen = new GameOverScreen();
                                        goScreen.continueEvent += new EventHandler<EventArgs>(gameoverScreen_continueEvent);
                                        if (GameSettings.multiplayer_ID == -1)
                                            goScreen.retryEvent += new EventHandler<EventArgs>(gameoverScreen_retryEvent);
                                        this.ScreenManager.AddScreen(goScreen);
                                    }
                                    if (GameSettings.winCondition != WinConditions.None)
                                    {
                                        String serviceid = GameSettings.Global.ServiceManager.LastServiceID_nonnull;
                                        GameSettings.Global.SaveManager.RemovePuzzleRequest(serviceid + "_" + GameSettings.CurrentMap.name);
                                    }
                                    else
                                    {
                                        if (!isDailyChallange)
                                            GameSettings.stats.SaveStats(ScreenManager,
                                            GameSettings.score, GameSettings.moves, GameSettings.currentLevel,
                                            GameSettings.elapsedPlayTime, GameSettings.multiplayer_ID);
                                        String serviceid = GameSettings.Global.ServiceManager.LastServiceID_nonnull;
                                        if (GameSettings.multiplayer_ID >= 0)
                                        {
                                            if (GameSettings.Global.GlobalServicesManager.UseChallenges)
                                                GameSettings.Global.SaveManager.RemovePuzzleRequest(serviceid + "_" + GameSettings.multiplayer_ID.ToString() + "_challenge");
                                        }
                                        else
                                            GameSettings.Global.SaveManager.RemovePuzzleRequest(serviceid + "_" + GameSettings.gameMode.ToString());
                                    }
                                    this.isGameOver = true;
                                }
                                else
                                    return;
                            }
                        }
                        else if (GameSettings.gameMode == GameMode.Puzzle && GameSettings.score >= 100 && !gameWon)
                        {
                            if (ScreenManager.ContainsScreen(typeof(PauseMenuScreen)))
                                return;
                            PauseMenuScreen pauseMenu = new PauseMenuScreen(SharedClasses.StringsBase.Get("gameover_puzzlecomp"));
                            pauseMenu.resetPuzzleEvent += new EventHandler<EventArgs>(ResetPuzzleMenuEntrySelected);
                            pauseMenu.quitPuzzleEvent += new EventHandler<EventArgs>(QuitPuzzleMenuEntrySelected);
                            this.ScreenManager.AddScreen(pauseMenu);
                            SharedClasses.AudioManagerBase.PlayCue(SharedClasses.SoundType.SFX, SharedClasses.SoundName.level_complete);
                            //check achievements: puzzled, more puzzled, just enough, more is more
                            if (!TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.MorePuzzled) || !TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.JustEnough) || !TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.MoreIsMore))
                            {
                                // Counts completed saved puzzles and how many fall inside the gold
                                // or silver move limits, for the three puzzle-count achievements.
                                int nrOfPuzzlesComplete = 0;
                                int nrOfPuzzlesInGold = 0;
                                int nrOfPuzzlesInSilver = 0;
                                bool alreadyIncluded = false;
                                foreach (SavedPuzzleBinary savedPuzzle in GameSettings.Global.SaveManager.SavedPuzzles.Values)
                                {
                                    if (savedPuzzle.BestTimePlayed > 0)
                                    {
                                        nrOfPuzzlesComplete++;
                                        int moves = savedPuzzle.BestMoves;
                                        // For the current puzzle's saved entry, the moves just made
                                        // are used instead of the saved best when the new result is
                                        // better, or when it has never been completed.
                                        if (savedPuzzle.Name == GameSettings.CurrentPuzzle.Name && ((GameSettings.score == 100 && GameSettings.moves < moves) || GameSettings.CurrentSavedPuzzle.BestTimePlayed == 0))
                                            moves = GameSettings.moves;
                                        // At or below MedalMaxMoves[0] counts as gold; otherwise
                                        // at or below MedalMaxMoves[1] counts as silver.
                                        if (moves <= GameSettings.CurrentPuzzle.MedalMaxMoves[0])
                                            nrOfPuzzlesInGold++;
                                        else if (moves <= GameSettings.CurrentPuzzle.MedalMaxMoves[1])
                                            nrOfPuzzlesInSilver++;
                                        if (savedPuzzle.Name == GameSettings.CurrentPuzzle.Name)
                                            alreadyIncluded = true;
                                    }
                                }
                                // A puzzle that is not yet saved as completed is graded here with
                                // the moves just made.
                                if (!alreadyIncluded)
                                {
                                    int moves = GameSettings.moves;
                                    if (moves <= GameSettings.CurrentPuzzle.MedalMaxMoves[0])
                                        nrOfPuzzlesInGold++;
                                    else if (moves <= GameSettings.CurrentPuzzle.MedalMaxMoves[1])
                                        nrOfPuzzlesInSilver++;
                                }
                                // Thresholds: 10 completed puzzles, 5 with gold or silver, and 5
                                // with silver.
                                if (nrOfPuzzlesComplete >= 10 && !TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.MorePuzzled))
                                    TKara.ScreenManager.AchievementManager.Add(AchievementType.MorePuzzled);
                                if (((nrOfPuzzlesInGold + nrOfPuzzlesInSilver) >= 5) && !TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.JustEnough))
                                    TKara.ScreenManager.AchievementManager.Add(AchievementType.JustEnough);
                                if (nrOfPuzzlesInSilver >= 5 && !TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.MoreIsMore))
                                    TKara.ScreenManager.AchievementManager.Add(AchievementType.MoreIsMore);
                            }
                            if(!TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.Puzzled))
                                TKara.ScreenManager.AchievementManager.Add(AchievementType.Puzzled);
                            PatternLoader.SavePuzzle(this.ScreenManager.Content, blocks.GetBlocks(), false, campaignMap);
                            gameWon = true;
                        }
                    }

                    // A slot may grab only when it is pressed and movement is free: not locked,
                    // not resetting, not DirectHit with blocks in motion, levelPoints below 1, and
                    // no combo running unless combos are time based.
                    for (int i = 0; i < GameSettings.MaxSimDrags; i++)
                    {
                        if (isMousePressed[i] && !GameSettings.MovementLocked && !blocks.DoResetPlayfield &&
                            (GameSettings.gameMode != GameMode.DirectHit || !GameSettings.BlocksInMotion) && GameSettings.levelPoints < 1f && ((!GameSettings.TimeBasedCombo && !GameSettings.InCombo) || GameSettings.TimeBasedCombo))
                        {
                            if (isMousePressed[i])
                            {
                                // The press counts only inside the grid, whose size is tile size
                                // times block count, scaled.
                                if (mousePosition[i].X > GameSettings.PuzzlePosition.X * GameSettings.Global.Scale &&
                                    mousePosition[i].Y > GameSettings.PuzzlePosition.Y * GameSettings.Global.Scale &&
                                    mousePosition[i].X < GameSettings.PuzzlePosition.X * GameSettings.Global.Scale + GameSettings.CurrentPuzzle.TileSize.X * GameSettings.Global.Scale * GameSettings.nrOfBlocks.X &&
                                    mousePosition[i].Y < GameSettings.PuzzlePosition.Y * GameSettings.Global.Scale + GameSettings.CurrentPuzzle.TileSize.Y * GameSettings.Global.Scale * GameSettings.nrOfBlocks.Y)
                                {
                                    // New grab: play the grab sound, start the timer, and record
                                    // the press point and the cell under it as both the selected
                                    // block and the start cell.
                                    if (!GameSettings.isMouseDown[i])
                                    {
                                        SharedClasses.AudioManagerBase.PlayCue(SharedClasses.SoundType.SFX, SharedClasses.SoundName.grab_tile);
                                        started_timer = true;
                                        mouseDownPosition[i] = mousePosition[i];
                                        GameSettings.selectedRow[i] = (int)((mousePosition[i].Y - GameSettings.PuzzlePosition.Y * GameSettings.Global.Scale) / (GameSettings.CurrentPuzzle.TileSize.X * GameSettings.Global.Scale));
                                        GameSettings.selectedColumn[i] = (int)((mousePosition[i].X - GameSettings.PuzzlePosition.X * GameSettings.Global.Scale) / (GameSettings.CurrentPuzzle.TileSize.X * GameSettings.Global.Scale));
                                        GameSettings.selectedBlock[i].X = GameSettings.selectedColumn[i];
                                        GameSettings.selectedBlock[i].Y = GameSettings.selectedRow[i];
                                        lastBlockPos[i].X = GameSettings.selectedColumn[i];
                                        lastBlockPos[i].Y = GameSettings.selectedRow[i];
                                            
                                    }
                                    GameSettings.isMouseDown[i] = true;
                                }
                            }
                            else
                            {
                                if (!GameSettings.isMouseDown[i])
                                {
                                    SharedClasses.AudioManagerBase.PlayCue(SharedClasses.SoundType.SFX, SharedClasses.SoundName.grab_tile);
                                    started_timer = true;                                            
                                }
                                GameSettings.isMouseDown[i] = true;
                            }
                        }
                        else
                        {
                            // The slot was released, or is no longer allowed to hold.
                            if (GameSettings.isMouseDown[i])
                            {
                                // In DirectHit a release keeps the move only if FindPattern
                                // succeeds. Otherwise the line slides back toward its start at
                                // 1900 zoomed pixels per second, over several frames, until its
                                // net movement returns to zero.
                                if (GameSettings.gameMode == GameMode.DirectHit)
                                {
                                    if (!isMovingBack && blocks.FindPattern(true))
                                    {
                                        lastMovement[i] = Vector2.Zero;
                                        lastBlockPos[i] = new Point(-1, -1);
                                    }
                                    else
                                    {
                                        isMovingBack = true;
                                        float moveAmount = 0;
                                        // Slide back against the net X movement, or toward the
                                        // start cell when movement is zero but the block ended
                                        // right of it, clamping at zero so it never overshoots.
                                        // Example at 60 fps and Zoom 1: about 31.7 pixels per
                                        // frame, so a 95-pixel slide returns in 3 frames.
                                        if (lastMovement[i].X > 0 || (lastMovement[i].X == 0 && lastBlockPos[i].X >= 0 && lastBlockPos[i].X < GameSettings.selectedBlock[i].X))
                                        {
                                            moveAmount = -1900 * elapsedTime * GameSettings.Global.Zoom;
                                            lastMovement[i].X += moveAmount;
                                            blocks.SlideRow(moveAmount, i);
                                            if (lastMovement[i].X < 0)
                                                lastMovement[i].X = 0;
                                        }
                                        else if (lastMovement[i].X < 0 || (lastMovement[i].X == 0 && lastBlockPos[i].X >= 0 && lastBlockPos[i].X > GameSettings.selectedBlock[i].X))
                                        {
                                            moveAmount = 1900 * elapsedTime * GameSettings.Global.Zoom;
                                            lastMovement[i].X += moveAmount;
                                            blocks.SlideRow(moveAmount, i);
                                            if (lastMovement[i].X > 0)
                                                lastMovement[i].X = 0;
                                        }
                                        else if (lastMovement[i].Y > 0 || (lastMovement[i].Y == 0 && lastBlockPos[i].X >= 0 && lastBlockPos[i].Y < GameSettings.selectedBlock[i].Y))
                                        {
                                            moveAmount = -1900 * elapsedTime * GameSettings.Global.Zoom;
                                            lastMovement[i].Y += moveAmount;
                                            blocks.SlideColumn(moveAmount, i);
                                            if (lastMovement[i].Y < 0)
                                                lastMovement[i].Y = 0;
                                        }
                                        else if (lastMovement[i].Y < 0 || (lastMovement[i].Y == 0 && lastBlockPos[i].X >= 0 && lastBlockPos[i].Y > GameSettings.selectedBlock[i].Y))
                                        {
                                            moveAmount = 1900 * elapsedTime * GameSettings.Global.Zoom;
                                            lastMovement[i].Y += moveAmount;
                                            blocks.SlideColumn(moveAmount, i);
                                            if (lastMovement[i].Y > 0)
                                                lastMovement[i].Y = 0;
                                        }
                                    }
                                    // The drag ends when net movement is zero and either the
                                    // pattern was accepted (-1) or the block is back at its start
                                    // cell.
                                    if (lastMovement[i] == Vector2.Zero && (lastBlockPos[i].X == -1 || (lastBlockPos[i].X == GameSettings.selectedBlock[i].X && lastBlockPos[i].Y == GameSettings.selectedBlock[i].Y)))
                                    {
                                        SharedClasses.AudioManagerBase.PlayCue(SharedClasses.SoundType.SFX, SharedClasses.SoundName.slip_tile);
                                        GameSettings.isMouseDown[i] = false;
                                        isMovingBack = false;
                                    }
                                }
                                else
                                {
                                    // Outside DirectHit, releasing ends the drag immediately and
                                    // clears the slot's movement history.
                                    SharedClasses.AudioManagerBase.PlayCue(SharedClasses.SoundType.SFX, SharedClasses.SoundName.slip_tile);
                                    GameSettings.isMouseDown[i] = false;
                                    lastMovement[i] = Vector2.Zero;
                                    lastBlockPos[i] = Point.Zero;
                                }
                            }
                        }
                    }



                    // During combos, locked movement or a reset, pending controller moves and net
                    // movement are dropped, so nothing slides back or carries over.
                    if ((!GameSettings.TimeBasedCombo && GameSettings.InCombo) || GameSettings.TimeBasedCombo || GameSettings.MovementLocked || blocks.DoResetPlayfield)
                    {
                        moveBlock = Vector2.Zero;
                        for (int i = 0; i < GameSettings.MaxSimDrags; i++)
                        {
                            lastMovement[i] = Vector2.Zero;
                        }
                    }
                    // anyIsDown is true when at least one slot still has isMouseDown set.
                    bool anyIsDown = false;
                    for (int i = 0; i < GameSettings.MaxSimDrags; i++)
                    {
                        if (GameSettings.isMouseDown[i])
                        {
                            anyIsDown = true;
                            break;
                        }
                    }
                    // anyIsPressed is true when any slot is pressed this frame. Otherwise the
                    // controller path below handles movement.
                    if (anyIsDown)
                    {
                        bool anyIsPressed = false;
                        for (int i = 0; i < GameSettings.MaxSimDrags; i++)
                        {
                            if (isMousePressed[i])
                            {
                                anyIsPressed= true;
                                break;
                            }
                        }
                        if (anyIsPressed)
                        {
                            for (int i = 0; i < GameSettings.MaxSimDrags; i++)
                            {

                                // With several fingers down, a slot that has not yet picked an
                                // axis copies the axis of another pressed slot that already has
                                // one. All fingers then slide the same way.
                                if (GameSettings.selectedRow[i] > -1 && GameSettings.selectedColumn[i] > -1 && isMousePressed[i])
                                {
                                    for (int j = 0; j < GameSettings.MaxSimDrags; j++)
                                    {
                                        if (i != j)
                                        {
                                            if (isMousePressed[j] && GameSettings.selectedRow[j] == -1 && GameSettings.selectedColumn[j] > -1)
                                            {
                                                GameSettings.selectedRow[i] = -1;
                                                break;
                                            }
                                            else if (isMousePressed[j] && GameSettings.selectedRow[j] > -1 && GameSettings.selectedColumn[j] == -1)
                                            {
                                                GameSettings.selectedColumn[i] = -1;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            GameSettings.isSlidingRow = false;
                            GameSettings.isSlidingColumn = false;
                            // Touch path: each pressed slot locks to an axis, and its touch
                            // movement is applied to the board.
                            if (!GameSettings.Global.useGamePad)
                            {
                                for (int i = 0; i < GameSettings.MaxSimDrags; i++)
                                {
                                    if (isMousePressed[i] && GameSettings.selectedRow[i] > -1 && GameSettings.selectedColumn[i] > -1 && isMousePressed[i])
                                    {

                                        // Once the drag passes 15 scaled pixels along X, the
                                        // column index is dropped and the drag becomes a row
                                        // slide; along Y it becomes a column slide. X is checked
                                        // first, so a drag past the limit on both axes becomes a
                                        // row slide.
                                        float dragDistX = Math.Abs(mouseDownPosition[i].X - InputStateBase.TouchStates[mouseTouchIndex[i]].Position.X);
                                        float dragDistY = Math.Abs(mouseDownPosition[i].Y - InputStateBase.TouchStates[mouseTouchIndex[i]].Position.Y);
                                        float axisLockDistance = 15 * GameSettings.Global.Scale;
                                        if (dragDistX > (axisLockDistance))
                                        {
                                            GameSettings.selectedColumn[i] = -1;
                                        }
                                        else if (dragDistY > (axisLockDistance))
                                        {
                                            GameSettings.selectedRow[i] = -1;
                                        }
                                    }

                                    // While the axis is undecided both the row and the column
                                    // follow the finger. Once one index is -1 only the other axis
                                    // moves, and the touch movement is applied negated.
                                    if (mouseTouchIndex[i] >= 0)
                                    {
                                        float slideAmount = 0;
                                        if ((GameSettings.selectedRow[i] > -1) ||
                                            (GameSettings.selectedColumn[i] == -1 && (Math.Abs(InputStateBase.TouchStates[mouseTouchIndex[i]].Movement.X) >= Math.Abs(InputStateBase.TouchStates[mouseTouchIndex[i]].Movement.Y))))
                                        {
                                            slideAmount = -InputStateBase.TouchStates[mouseTouchIndex[i]].Movement.X;
                                            blocks.SlideRow(slideAmount, i);
                                            lastMovement[i].X += slideAmount;
                                            GameSettings.isSlidingRow = true;
                                        }
                                        if ((GameSettings.selectedColumn[i] > -1) ||
                                            (GameSettings.selectedRow[i] == -1 && (Math.Abs(InputStateBase.TouchStates[mouseTouchIndex[i]].Movement.X) <= Math.Abs(InputStateBase.TouchStates[mouseTouchIndex[i]].Movement.Y))))
                                        {
                                            slideAmount = -InputStateBase.TouchStates[mouseTouchIndex[i]].Movement.Y;
                                            blocks.SlideColumn(slideAmount, i);
                                            lastMovement[i].Y += slideAmount;
                                            GameSettings.isSlidingColumn = true;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Controller path: with no touch pressed, slot 0 spends moveBlock.
                            // Steps are capped at ten tile widths per second. Example: with
                            // 100-pixel tiles, Scale 1 and a 1/60 s frame, each step is at most
                            // 16.7 pixels, so a one-tile move takes 6 frames.
                            float MaxMoveAmount = 10;
                            float moveAmount = 0;
                            if (GameSettings.Global.useGamePad || GameSettings.Global.useSteamController)
                            {
                                GameSettings.isSlidingRow = false;
                                GameSettings.isSlidingColumn = false;
                            }
                            int i = 0;
                            // Once net movement passes 3 pixels on one axis, the other pending
                            // axis is dropped so only one line slides.
                            if (Math.Abs(lastMovement[i].X) > Math.Abs(lastMovement[i].Y) && Math.Abs(lastMovement[i].X) > 3)
                                moveBlock.Y = 0;
                            else if (Math.Abs(lastMovement[i].Y) > 3)
                                moveBlock.X = 0;

                            if (Math.Abs(moveBlock.X) > 0)
                            {
                                GameSettings.selectedRow[i] = (int)GameSettings.selectedBlock[i].Y;
                                if (moveBlock.X < 0)
                                {
                                    float moveAmountMax = -(GameSettings.tileSize.X * GameSettings.Global.Scale) * (elapsedTime * MaxMoveAmount);
                                    moveAmount = Math.Max(moveAmountMax, moveBlock.X);
                                    // What was spent is removed from the pending amount, which
                                    // stops at zero.
                                    moveBlock.X = Math.Min(moveBlock.X - moveAmountMax, 0);
                                }
                                else
                                {
                                    float moveAmountMax = GameSettings.tileSize.X * GameSettings.Global.Scale * (elapsedTime * MaxMoveAmount);
                                    moveAmount = Math.Min(moveAmountMax, moveBlock.X);
                                    moveBlock.X = Math.Max(moveBlock.X - moveAmountMax, 0);
                                }
                                lastMovement[i].X += moveAmount;
                                blocks.SlideRow(moveAmount, 0);
                                if (GameSettings.Global.useGamePad || GameSettings.Global.useSteamController)
                                    GameSettings.isSlidingRow = true;
                            }
                            else if (Math.Abs(moveBlock.Y) > 0)
                            {
                                GameSettings.selectedColumn[i] = (int)GameSettings.selectedBlock[0].X;
                                if (moveBlock.Y < 0)
                                {
                                    float moveAmountMax = -(GameSettings.tileSize.Y * GameSettings.Global.Scale) * (elapsedTime * MaxMoveAmount);
                                    moveAmount = Math.Max(moveAmountMax, moveBlock.Y);
                                    moveBlock.Y = Math.Min(moveBlock.Y - moveAmountMax, 0);
                                }
                                else
                                {
                                    float moveAmountMax = GameSettings.tileSize.Y * GameSettings.Global.Scale * (elapsedTime * MaxMoveAmount);
                                    moveAmount = Math.Min(moveAmountMax, moveBlock.Y);
                                    moveBlock.Y = Math.Max(moveBlock.Y - moveAmountMax, 0);
                                }
                                lastMovement[i].Y += moveAmount;
                                blocks.SlideColumn(moveAmount, 0);
                                if (GameSettings.Global.useGamePad || GameSettings.Global.useSteamController)
                                    GameSettings.isSlidingColumn = true;
                            }
                        }
                    }
                    blocks.Update(elapsedTime);
                }

                // Outside turn-based matches: campaign completion, level-ups and new-block
                // introductions, at most one per frame in this order.
                if (GameSettings.multiplayer_ID < 0 || !GameSettings.Global.GlobalServicesManager.UseTurn)
                {
                    if (GameSettings.winCondition != WinConditions.None && GameSettings.CurrentSavedPuzzle.MapObjectiveComplete)
                    {
                        // mapObjectiveFinalPartEndAnim rises 0.2 per second and reaches 1 after 5
                        // seconds. During its first half, rows are cleared from the top. Example:
                        // at 0.25 on an 8-row board, 0.5 times 8 gives 4 cleared rows; all rows
                        // are gone by 0.5.
                        if (GameSettings.CurrentMap.artifactPiece >= 0 && GameSettings.mapObjectiveFinalPartEndAnim < 1f)
                        {
                            GameSettings.mapObjectiveFinalPartEndAnim = Math.Min(1f, GameSettings.mapObjectiveFinalPartEndAnim + elapsedTime * 0.2f);
                            int moveTowardsCompletion = (int)(Math.Min(1f, GameSettings.mapObjectiveFinalPartEndAnim * 2f) * GameSettings.nrOfBlocks.Y);
                            for (int i = 0; i < moveTowardsCompletion; i++)
                            {
                                for (int j = 0; j < GameSettings.nrOfBlocks.X; j++)
                                {
                                    if (!Blocks.blocks[j][i].IsEmpty)
                                    {
                                        blocks.RemoveBlock(j, i);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A won daily challenge plays the 3-second medal burst, then leaves
                            // for the day screen. It reports completion to the service unless
                            // already done before, deletes the save and saves user data.
                            if (isDailyChallange)
                            {
                                //shine effect
                                if (medalwon_animtime < medalwon_animtimeMax)
                                    medalwon_animtime = Math.Min(medalwon_animtimeMax, medalwon_animtime + elapsedTime);
                                else if (!DC_DayScreen.challangeCompleteMsg_show)
                                {
                                    SharedClasses.AudioManagerBase.PlayCue(SharedClasses.SoundType.SFX, SharedClasses.SoundName.level_complete);
                                    ExitScreen();
                                    DC_DayScreen.challangeCompleteMsg_show = true; DC_DayScreen.challangeCompleteMsg_gameover = false;
                                    DailyChallengePlayedEvent(false);
                                    if (!GameSettings.Global.DailyChallangeData.previouslyCompleted)
                                        GameSettings.Global.GlobalServicesManager.GlobalServices_DC_ChallengeComplete(true, GameSettings.Global.DailyChallangeData.challangeid);
                                    String serviceid = GameSettings.Global.ServiceManager.LastServiceID_nonnull;
                                    GameSettings.Global.SaveManager.RemovePuzzleRequest(serviceid + "_" + GameSettings.CurrentMap.name);
                                    GameSettings.Global.SaveManager.SaveLoadRequest(SharedClasses.SaveManagerBase.SaveLoadRequestFlag.userdata_save);
                                }
                            }
                            else
                            {
                                // A won campaign map shows the completion menu for its planet once
                                // and saves the board.
                                if (!ScreenManager.ContainsScreen(typeof(PauseMenuScreen)))
                                {
                                    SharedClasses.AudioManagerBase.PlayCue(SharedClasses.SoundType.SFX, SharedClasses.SoundName.level_complete);
                                    PauseMenuScreen pauseMenu = new PauseMenuScreen(SharedClasses.StringsBase.Get("gameover_puzzlecomp"), campaignMap[0]);
                                    pauseMenu.resetPuzzleEvent += new EventHandler<EventArgs>(ResetPuzzleMenuEntrySelected);
                                    pauseMenu.quitPuzzleEvent += new EventHandler<EventArgs>(QuitPuzzleMenuEntrySelected);
                                    this.ScreenManager.AddScreen(pauseMenu);
                                    PatternLoader.SavePuzzle(this.ScreenManager.Content, blocks.GetBlocks(), false, campaignMap);
                                }
                            }
                        }
                    }
                    else if (GameSettings.previousLevel != GameSettings.currentLevel)
                    {
                        GameSettings.previousLevel = GameSettings.currentLevel;
                        SharedClasses.AudioManagerBase.PlayCue(SharedClasses.SoundType.SFX, SharedClasses.SoundName.level_complete);
                        this.ScreenManager.AddScreen(new LevelUpScreen(Blocks.patterns));
                    }
                    else if (!GameSettings.blockHelpNeeded && GameSettings.newBlocks.Count > 0)
                    {
                        GameSettings.blockHelpNeeded = true;
                        GameSettings.nextBlock = GameSettings.newBlocks[GameSettings.newBlocks.Count - 1];
                        GameSettings.newBlocks.Remove(GameSettings.nextBlock);
                    }
                    else if (GameSettings.newBlockOnScreen)
                    {
                        // When the new block appears, its help shows the first time only. -5
                        // raises the lock limit; any other value unlocks that block type.
                        if (!GameSettings.Global.HasDisplayedBlockHelpOnce)
                        {
                            this.ScreenManager.AddScreen(new SpecialBlockHelpScreen(Blocks.patterns));
                            GameSettings.Global.HasDisplayedBlockHelpOnce = true;
                        }
                        if (GameSettings.nextBlock == -5)
                            GameSettings.lockMaxAmount++;
                        else
                            GameSettings.unlockedBlocks.Add(GameSettings.nextBlock);
                        GameSettings.blockHelpNeeded = false;
                        GameSettings.newBlockOnScreen = false;
                        GameSettings.nextBlock = 0;
                    }
                }
                // Play time accumulates until a puzzle reaches 100 or an objective map is
                // complete.
                if ((GameSettings.score < 100 || GameSettings.gameMode != GameMode.Puzzle) && (GameSettings.CurrentSavedPuzzle == null || !GameSettings.CurrentSavedPuzzle.MapObjectiveComplete || GameSettings.winCondition == WinConditions.None))
                    GameSettings.elapsedPlayTime += elapsedTime;
            }
            else
            {
                // While inactive or covered, only the locked blocks keep updating.
                GameSettings.lockedBlocks.Update(elapsedTime, true);
            }
            blocks.UpdateEffects(elapsedTime);
            if (GameSettings.Global.isXbox || GameSettings.Global.useGamePad || GameSettings.Global.useSteamController)
            {
                Vector2 newPosition = new Vector2((GameSettings.PuzzlePosition.X + GameSettings.selectedBlock[0].X * GameSettings.tileSize.X) * GameSettings.Global.Scale,
                    (GameSettings.PuzzlePosition.Y + GameSettings.selectedBlock[0].Y * GameSettings.tileSize.Y) * GameSettings.Global.Scale);
                // The controller cursor jumps when more than 500 scaled pixels away, glides at
                // 1000 scaled pixels per second on each axis, and snaps once within 20.
                if (Vector2.Distance(newPosition, selectedBlockMarkerPosition) > 500 * GameSettings.Global.Scale)
                {
                    selectedBlockMarkerPosition = newPosition;
                }
                if (newPosition.X > selectedBlockMarkerPosition.X)
                {
                    selectedBlockMarkerPosition.X = Math.Min(newPosition.X, selectedBlockMarkerPosition.X + elapsedTime * 1000 * GameSettings.Global.Scale);
                }
                if (newPosition.X < selectedBlockMarkerPosition.X)
                {
                    selectedBlockMarkerPosition.X = Math.Max(newPosition.X, selectedBlockMarkerPosition.X - elapsedTime * 1000 * GameSettings.Global.Scale);
                }

                if (newPosition.Y > selectedBlockMarkerPosition.Y)
                {
                    selectedBlockMarkerPosition.Y = Math.Min(newPosition.Y, selectedBlockMarkerPosition.Y + elapsedTime * 1000 * GameSettings.Global.Scale);
                }
                if (newPosition.Y < selectedBlockMarkerPosition.Y)
                {
                    selectedBlockMarkerPosition.Y = Math.Max(newPosition.Y, selectedBlockMarkerPosition.Y - elapsedTime * 1000 * GameSettings.Global.Scale);
                }
                if (Vector2.Distance(newPosition, selectedBlockMarkerPosition) < 20 * GameSettings.Global.Scale) //snap to block
                {
                    selectedBlockMarkerPosition = newPosition;
                }
                selectBlockRepeatTime = Math.Max(0f, selectBlockRepeatTime - elapsedTime);

            }

            // After a few drawn frames the slide follows TransitionPosition through SmoothStep,
            // and the camera is repositioned to match.
            if (drawTimes > 3)
            {
                transitionOffset = MathHelper.SmoothStep(0, 1f, TransitionPosition);
                transitionYOffset = BackgroundScreen.TransitionYOffsetMax * transitionOffset;
                transitionXOffset = 0f;

                this.ScreenManager.CameraMain.Position = ((this.ScreenManager.CameraMain.ScreenCenter / GameSettings.Global.Scale) - (new Vector2(transitionXOffset, transitionYOffset) / GameSettings.Global.Scale));
            }
            else if (GameplayScreen.transitionOffset == 1f)
            {
                this.TransitionPosition = 1f;
            }
            if (ShakeTime > 0)
            {
                // Random jitter of up to 4 full-HD pixels per axis, scaled by the shake time left.
                // Example: with 0.5 seconds left and ZoomFullHD 1, the offset is at most 2 pixels.
                Vector2 shakeAmount = new Vector2(RandomMath.RandomBetween(-4, 4) * ShakeTime *  GameSettings.Global.ZoomFullHD, RandomMath.RandomBetween(-4, 4) * ShakeTime *  GameSettings.Global.ZoomFullHD);
                ShakeTime -= elapsedTime;
                if (ShakeTime <= 0)
                {
                    // When the shake ends, the camera returns to its transition position without
                    // the jitter.
                    this.ScreenManager.CameraMain.Position = (this.ScreenManager.CameraMain.ScreenCenter / GameSettings.Global.Scale) - new Vector2(transitionXOffset, transitionYOffset) / GameSettings.Global.Scale;
                }
                else
                {
                    this.ScreenManager.CameraMain.Position = (this.ScreenManager.CameraMain.ScreenCenter / GameSettings.Global.Scale) + shakeAmount / GameSettings.Global.Scale -
                        new Vector2(transitionXOffset, transitionYOffset) / GameSettings.Global.Scale;
                }
                this.ScreenManager.CameraMain.Update(elapsedTime);
                // The shake amount replaces the transition offsets, so Draw shifts the HUD along
                // with the camera.
                transitionYOffset = shakeAmount.Y;
                transitionXOffset = shakeAmount.X;
            }
            GameSettings.Global.UpdateEventEffect(elapsedTime);
        }

        /// <summary>
        /// Retry restarts on this same instance: Intialize runs with the current mode, challenge,
        /// map and puzzle, then the board reloads. Endless sessions switch back to the green field
        /// background, and an ad screen follows when ads are enabled.
        /// </summary>
        private void gameoverScreen_retryEvent(object sender, EventArgs e)
        {
            if (GameSettings.gameMode != GameMode.Puzzle && GameSettings.winCondition == WinConditions.None)
                PatternLoader.LoadBackground(BackgroundEnum.Background_GreenField, this.ScreenManager.Content);            
            Intialize(GameSettings.gameMode, GameSettings.Global.DailyChallangeData, campaignMap, puzzleName, -1);
            blocks.Load(screenManager.Content, GameSettings.gameMode, puzzleName, false);
            if (SharedClasses.Helpers.Ads.AdHelperBase.Current != null && SharedClasses.Helpers.Ads.AdHelperBase.Current.DisplayAds)
            {
                FullAdScreen fullAdScreen = new FullAdScreen();
                this.ScreenManager.AddScreen(fullAdScreen);
                return;
            }
        }

        /// <summary>
        /// Set when an ad is shown before exit. Update and HandleInput then freeze until the ad
        /// closes and ExitScreen runs.
        /// </summary>
        bool soonToExit = false;

        /// <summary>
        /// After game over: online players go back to the challenge list, and offline endless
        /// players to the menu for their mode. With ads enabled the exit waits for the ad to close.
        /// </summary>
        private void gameoverScreen_continueEvent(object sender, EventArgs e)
        {
            if (GameSettings.multiplayer_ID >= 0)
            {
                if (!screenManager.ContainsScreen(typeof(ChallengesScreen)))
                    screenManager.AddScreen(new ChallengesScreen());
            }
            else if (!IsExiting && !isDailyChallange && GameSettings.gameMode != GameMode.Puzzle && GameSettings.winCondition == WinConditions.None)
                screenManager.AddScreen(new ScoreAttackMenuScreen(GameSettings.gameMode));
            if (SharedClasses.Helpers.Ads.AdHelperBase.Current != null && SharedClasses.Helpers.Ads.AdHelperBase.Current.DisplayAds)
            {
                soonToExit = true;
                FullAdScreen fullAdScreen = new FullAdScreen();
                fullAdScreen.ClosedEH += new EventHandler<EventArgs>(fas_ClosedEH);
                this.ScreenManager.AddScreen(fullAdScreen);
                return;
            }
            ExitScreen();
        }

        void fas_ClosedEH(object sender, EventArgs e)
        {
            ExitScreen();
        }

        private void DailyChallengePlayedEvent(bool _failed)
        {
            
        }

        private void PlayMoveCursorSound()
        {
            SharedClasses.AudioManagerBase.PlayCue(SharedClasses.SoundType.SFX, SharedClasses.SoundName.scroll);
        }

        /// <summary>
        /// Lets the game respond to player input.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            else if (timesUpTime > 0)
                return;
            else if (soonToExit)
                return;

            if (GameSettings.multiplayer_ID >= 0)
            {
                if (!turn_hasRecievedData || GameSettings.Global.GlobalServicesManager.Turn_CurrentData == null || GameSettings.Global.GlobalServicesManager.Turn_CurrentData.turnInfo.nextupUserID != GameSettings.Global.ServiceManager.OnlineUserID)
                    return;
            }

            int nrOfDrags = GameSettings.MaxSimDrags;
            if (GameSettings.gameMode == GameMode.DirectHit || GameSettings.gameMode == GameMode.LimitedMoves)
                nrOfDrags = 1;
            if (!GameSettings.Global.useGamePad)
            {
                // A touch that starts inside the grid claims the first free slot. Touches starting
                // elsewhere never drive the board.
                for (int i = 0; i < InputStateBase.TouchStates.Length; i++)
                {
                    if (InputStateBase.TouchStates[i].NewTouch && InputStateBase.TouchStates[i].Position.X >= GameSettings.PuzzlePosition.X * GameSettings.Global.Scale &&
                        InputStateBase.TouchStates[i].Position.X <= (GameSettings.PuzzlePosition.X + GameSettings.tileSize.X * GameSettings.nrOfBlocks.X) * GameSettings.Global.Scale &&
                        InputStateBase.TouchStates[i].Position.Y >= GameSettings.PuzzlePosition.Y * GameSettings.Global.Scale &&
                        InputStateBase.TouchStates[i].Position.Y <= (GameSettings.PuzzlePosition.Y + GameSettings.tileSize.Y * GameSettings.nrOfBlocks.Y) * GameSettings.Global.Scale)
                    {
                        for (int j = 0; j < nrOfDrags; j++)
                        {
                            if (mouseTouchIndex[j] == -1)
                            {
                                mouseTouchIndex[j] = i;
                                break;
                            }
                        }
                    }
                }

                // Copy each claimed touch's state into its slot. A released touch frees the slot
                // at once, while its last position is kept.
                for (int i = 0; i < GameSettings.MaxSimDrags; i++)
                {
                    if (mouseTouchIndex[i] >= 0)
                    {
                        isMousePressed[i] = InputStateBase.TouchStates[mouseTouchIndex[i]].TouchDown;
                        mousePosition[i] = InputStateBase.TouchStates[mouseTouchIndex[i]].Position;
                        if (!isMousePressed[i])
                            mouseTouchIndex[i] = -1;
                    }
                    else
                    {
                        if (isMousePressed[i])
                            isMousePressed[i] = false;
                    }
                }
            }

            // Only clicks at or below the top of the button row, or the Back button, reach the
            // button tests.
            if ((input.NewClick && input.ClickPosition.Y >= menuBtnPosition.Y - (btnSizeHalf.Y + 5 * GameSettings.Global.Scale)) || input.IsNewButtonRelease(Buttons.Back, GameSettings.Global.Host))
            {
                // Menu hit box: the button size plus 5 scaled pixels on each side, centred on
                // menuBtnPosition. Back triggers the same action.
                if (InputHelper.ClickedOnObject(input.ClickPosition, new Vector2(menuBtnPosition.X - (btnSizeHalf.X + 5 * GameSettings.Global.Scale), menuBtnPosition.Y - (btnSizeHalf.Y + 5 * GameSettings.Global.Scale)), (int)btnSize.X + (int)(10 * GameSettings.Global.Scale), (int)btnSize.Y + (int)(10 * GameSettings.Global.Scale)) || input.IsNewButtonRelease(Buttons.Back, GameSettings.Global.Host))

                {
                    // A board in the middle of a reset is replaced with a fresh random board
                    // before pausing or saving.
                    if (this.blocks != null && this.blocks.DoResetPlayfield)
                    {
                        Blocks.RemoveAllBlocks();
                        Blocks.GenerateRandomBlocks(true, true);
                        this.blocks.DoResetPlayfield = false;
                    }
                    // Puzzles and objective maps pause. Other sessions save the board and leave,
                    // going to the challenge list for online matches.
                    if (GameSettings.gameMode == GameMode.Puzzle || GameSettings.winCondition != WinConditions.None)
                        OpenPauseMenu();
                    else
                    {
                        PatternLoader.SavePuzzle(this.ScreenManager.Content, blocks.GetBlocks(), false, campaignMap);
                        if (GameSettings.multiplayer_ID >= 0)
                        {
                            if (!screenManager.ContainsScreen(typeof(ChallengesScreen)))
                                screenManager.AddScreen(new ChallengesScreen());
                        }
                        ExitScreen();
                    }
                }

                // The help button opens puzzle info in Puzzle mode, or otherwise the pattern help,
                // unless it is already on the stack.
                if (InputHelper.ClickedOnObject(input.ClickPosition, new Vector2(helpBtnPosition.X - (btnSizeHalf.X + 5 * GameSettings.Global.Scale), helpBtnPosition.Y - (btnSizeHalf.Y + 5 * GameSettings.Global.Scale)), (int)btnSize.X + (int)(10 * GameSettings.Global.Scale), (int)btnSize.Y + (int)(10 * GameSettings.Global.Scale)))
                {
                    if (GameSettings.gameMode == GameMode.Puzzle)
                        puzzleInfoScreen.Show(true);
                    else if (!screenManager.ContainsScreen(patternsScreen.GetType()))
                        this.ScreenManager.AddScreen(patternsScreen);
                }

            }
            // The daily info button darkens while held and opens the challenge description on a
            // new click.
            if (isDailyChallange)
            {
                if (input.NewClick || input.IsMouseDown())
                {
                    if (InputHelper.ClickedOnObject(input.NewClick ? input.ClickPosition : input.GetMousePosition(), dc_infobtn_pos))
                    {
                        if (input.NewClick)
                        {
                            DC_PlayMsg screen = new DC_PlayMsg(GameSettings.Global.DailyChallangeData.challangeData, false);
                            this.screenManager.AddScreen(screen);
                        }
                        this.dc_infobtn_ispressed = true;
                    }
                }
            }
            if (input.IsNewButtonPress(Buttons.RightTrigger, GameSettings.Global.Host))
            {
                if (GameSettings.gameMode == GameMode.Puzzle)
                    puzzleInfoScreen.Show(false, true);
            }
        }

        /// <summary>
        /// Shows a single pause menu; a completed daily challenge never pauses. Clearing
        /// wantsToOpenPause stops Update from opening it again.
        /// </summary>
        private void OpenPauseMenu()
        {
            if (isDailyChallange && GameSettings.CurrentSavedPuzzle != null && GameSettings.CurrentSavedPuzzle.MapObjectiveComplete)
                return;
            if (ScreenManager.ContainsScreen(typeof(PauseMenuScreen)))
                return;
            PauseMenuScreen pauseMenu = new PauseMenuScreen(SharedClasses.StringsBase.Get("pause_gamepaused"));
            pauseMenu.resetPuzzleEvent += new EventHandler<EventArgs>(ResetPuzzleMenuEntrySelected);
            pauseMenu.quitPuzzleEvent += new EventHandler<EventArgs>(QuitPuzzleMenuEntrySelected);
            this.ScreenManager.AddScreen(pauseMenu);
            wantsToOpenPause = false;
        }

        /// <summary>
        /// Clears scores, timers and end flags and marks the objective incomplete, then reloads the
        /// board with the reset flag true. Daily challenges keep their level.
        /// </summary>
        private void ResetPuzzle(object sender, EventArgs e)
        {
            GameSettings.elapsedPlayTime = 0f;
            GameSettings.timer = 0f;
            GameSettings.score = 0;
            GameSettings.moves = 0;
            if (!isDailyChallange)
            {
                GameSettings.currentLevel = 1;
                GameSettings.previousLevel = 1;
            }
            GameSettings.numCombos = 0;
            GameSettings.CurrentSavedPuzzle.MapObjectiveComplete = false;
            this.isGameOver = false;
            this.gameOver = false;
            started_timer = false;
            gameWon = false;
            this.messageTextTime = 1f;
            blocks.Load(this.ScreenManager.Content, GameSettings.gameMode, puzzleName, true);
        }

        /// <summary>
        /// Declining the reset returns to the pause menu.
        /// </summary>
        private void CancelResetPuzzle(object sender, EventArgs e)
        {
            OpenPauseMenu();
        }

        /// <summary>
        /// A completed puzzle or map resets without asking; otherwise the player must confirm
        /// first.
        /// </summary>
        private void ResetPuzzleMenuEntrySelected(object sender, EventArgs e)
        {
            if ((GameSettings.gameMode == GameMode.Puzzle && GameSettings.CurrentSavedPuzzle.PercentCompleted == 100) ||
                (GameSettings.winCondition != WinConditions.None && GameSettings.CurrentSavedPuzzle.MapObjectiveComplete))
            {
                ResetPuzzle(this, EventArgs.Empty);
            }
            else
            {
                MessageBoxClassicScreen areYouSureScreen = new MessageBoxClassicScreen(StringsBase.Get("puzzle_reset_areyousure"));
                areYouSureScreen.AcceptedEH += new EventHandler<EventArgs>(ResetPuzzle);
                areYouSureScreen.CancelledEH += new EventHandler<EventArgs>(CancelResetPuzzle);
                this.ScreenManager.AddScreen(areYouSureScreen);
            }
        }

        /// <summary>
        /// Always saves the board before leaving. An ad is shown only after a completed puzzle or a
        /// completed non-Final objective, and the exit then waits for it.
        /// </summary>
        private void QuitPuzzleMenuEntrySelected(object sender, EventArgs e)
        {
            PatternLoader.SavePuzzle(this.ScreenManager.Content, blocks.GetBlocks(), false, campaignMap);
            if ((GameSettings.gameMode == GameMode.Puzzle && GameSettings.score >= 100) || (GameSettings.gameMode != GameMode.Puzzle && 
                GameSettings.winCondition != WinConditions.Final && GameSettings.CurrentSavedPuzzle != null && GameSettings.CurrentSavedPuzzle.MapObjectiveComplete))
            {
                if (SharedClasses.Helpers.Ads.AdHelperBase.Current != null && SharedClasses.Helpers.Ads.AdHelperBase.Current.DisplayAds)
                {
                    soonToExit = true;
                    FullAdScreen fullAdScreen = new FullAdScreen();
                    fullAdScreen.ClosedEH += new EventHandler<EventArgs>(fas_ClosedEH);
                    this.ScreenManager.AddScreen(fullAdScreen);
                    return;
                }
                ExitScreen();
            }
            else
                ExitScreen();
        }

        /// <summary>
        /// On termination, a board in the middle of a reset is regenerated, then saved, unless an
        /// endless game has already ended.
        /// </summary>
        public override void applicationWillTerminate()
        {
            if (this.blocks != null && this.blocks.DoResetPlayfield)
            {
                Blocks.RemoveAllBlocks();
                Blocks.GenerateRandomBlocks(true, true);
                this.blocks.DoResetPlayfield = false;
            }
            if (!isGameOver || GameSettings.gameMode == GameMode.Puzzle || GameSettings.winCondition != WinConditions.None)
                PatternLoader.SavePuzzle(this.ScreenManager.Content, blocks.GetBlocks(), true, campaignMap);
            
        }

        /// <summary>
        /// Records the mode, win condition and daily flag, plus one identifier: the puzzle name,
        /// the challenge id or the campaign map. Then it saves the board under the same rule as
        /// termination.
        /// </summary>
        public override void applicationIsTombstoning()
        {
            if (this.blocks != null && this.blocks.DoResetPlayfield)
            {
                Blocks.RemoveAllBlocks();
                Blocks.GenerateRandomBlocks(true, true);
                this.blocks.DoResetPlayfield = false;
            }
            SharedClasses.ScreenManagerBase.AddTombstoneVariable("gs_GameMode", (int)GameSettings.gameMode);
            SharedClasses.ScreenManagerBase.AddTombstoneVariable("gs_WinCondition", (int)GameSettings.winCondition);
            SharedClasses.ScreenManagerBase.AddTombstoneVariable("gs_isdailychallange", isDailyChallange);
            if (!isDailyChallange)
            {
                if (GameSettings.gameMode == GameMode.Puzzle)
                {                    
                    SharedClasses.ScreenManagerBase.AddTombstoneVariable("gs_PuzzleName", puzzleName);
                }                    
                else if (GameSettings.multiplayer_ID >= 0)
                {
                    SharedClasses.ScreenManagerBase.AddTombstoneVariable("gs_ChallengeID", GameSettings.multiplayer_ID);
                }                    
                else if (GameSettings.winCondition != WinConditions.None && campaignMap != null)
                {
                    SharedClasses.ScreenManagerBase.AddTombstoneVariable("gs_CurrentMap", campaignMap);
                }
            }
            if (!isGameOver || GameSettings.gameMode == GameMode.Puzzle || GameSettings.winCondition != WinConditions.None)
                PatternLoader.SavePuzzle(this.ScreenManager.Content, blocks.GetBlocks(), true, campaignMap);
        }

        /// <summary>
        /// Set on resume from tombstone; Load then queues the pause menu for puzzles and campaign
        /// maps.
        /// </summary>
        bool fromTombstone = false;

        public override void applicationResumeTombstoning()
        {
            fromTombstone = true;
            base.applicationResumeTombstoning();
        }

        /// <summary>
        /// Draws the game from background to foreground.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
            spriteBatch.Begin();
            Texture2D ObjectTexture = GameSettings.ObjectMaterial.Texture;
            Vector2 innerPos = new Vector2(GameSettings.PuzzleGridPosition.X * GameSettings.Global.Scale + transitionXOffset,
                GameSettings.PuzzleGridPosition.Y * GameSettings.Global.Scale + transitionYOffset);
            Vector2 boardSize;
            Vector2 boardOrigo;
            if (GameSettings.UsePortraitGrid)
            {
                // In portrait, the back tile is stretched to fill the inner area. boardSize is the
                // board size in screen pixels, and the lines and artifact are scaled and placed
                // from it.
                boardSize = new Vector2(
                    (stoneGridPortraitBottomTexture.Width - stoneGridPortraitLeftTexture.Width - stoneGridPortraitRightTexture.Width) * GameSettings.Global.Scale,
                    stoneGridPortraitLeftTexture.Height * GameSettings.Global.Scale);
                // Board origin is just inside the left and top frame pieces; the grid lines and
                // artifact are placed from it.
                boardOrigo = innerPos + new Vector2(stoneGridPortraitLeftTexture.Width, stoneGridPortraitTopTexture.Height) * GameSettings.Global.Scale;
                spriteBatch.Draw(ObjectTexture, boardOrigo,
                    stoneGrid_BackTexture, Color.White, 0f, Vector2.Zero, boardSize, SpriteEffects.None, 0f);
                spriteBatch.Draw(ObjectTexture, innerPos, 
                    stoneGridPortraitTopTexture, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0f);
                // Frame pieces sit at fixed unscaled offsets: left at y 168, right at x 779,
                // bottom at y 946.
                spriteBatch.Draw(ObjectTexture, 
                    innerPos + new Vector2(0, 168 * GameSettings.Global.Scale), 
                    stoneGridPortraitLeftTexture, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0f);
                spriteBatch.Draw(ObjectTexture,
                    innerPos + new Vector2(779 * GameSettings.Global.Scale, 168 * GameSettings.Global.Scale),
                    stoneGridPortraitRightTexture, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0f);
                spriteBatch.Draw(ObjectTexture,
                    innerPos + new Vector2(0, 946 * GameSettings.Global.Scale),
                    stoneGridPortraitBottomTexture, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0f);
                // The bottom panel is skipped on phones whose layout fits the top ad.
                if (!GameSettings.UsePortraitGrid || !GameSettings.Global.IsPhone || !GameSettings.FitsTopAd)
                {
                    spriteBatch.Draw(ObjectTexture,
                        innerPos + new Vector2(327 * GameSettings.Global.Scale, 1037 * GameSettings.Global.Scale),
                        stoneGridPortraitBottomPanelTexture, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0f);
                }
            }
            else
            {
                // Landscape board area is 708 by 778 unscaled units.
                boardSize = new Vector2(708 * GameSettings.Global.Scale, 778 * GameSettings.Global.Scale);
                // On low-memory devices the frame tiles are drawn at twice the scale, and the
                // board origin offsets are doubled too.
                float heightWidthMulti = 1f;
                if (GameSettings.Global.IsLowMemoryDevice)
                    heightWidthMulti *= 2f;
                boardOrigo = innerPos + new Vector2(53f + stoneGridLandscapeLeftTexture.Width * heightWidthMulti, stoneGridLandscapeTopTexture.Height * heightWidthMulti) * GameSettings.Global.Scale;
                spriteBatch.Draw(ObjectTexture, boardOrigo,
                    stoneGrid_BackTexture, Color.White, 0f, Vector2.Zero, boardSize, SpriteEffects.None, 0f);
                spriteBatch.Draw(ObjectTexture, innerPos + new Vector2(152 * GameSettings.Global.Scale, 0),
                    stoneGridLandscapeTopTexture, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale * heightWidthMulti, SpriteEffects.None, 0f);
                spriteBatch.Draw(ObjectTexture, innerPos + new Vector2(53 * GameSettings.Global.Scale, 79 * GameSettings.Global.Scale),
                    stoneGridLandscapeLeftTexture, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale * heightWidthMulti, SpriteEffects.None, 0f);
                spriteBatch.Draw(ObjectTexture, innerPos + new Vector2((939) * GameSettings.Global.Scale, 79 * GameSettings.Global.Scale),
                    stoneGridLandscapeRightTexture, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale * heightWidthMulti, SpriteEffects.None, 0f);
                spriteBatch.Draw(ObjectTexture, innerPos + new Vector2(0, (79 + 778) * GameSettings.Global.Scale), 
                    stoneGridLandscapeBottomTexture, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale * heightWidthMulti, SpriteEffects.None, 0f);
            }
        

            Color penColor = Color.White;
            Color penColor2 = Color.White;
            float tval = 1f;
            float tOffset = 0;
            float xOffset = 0;
            float yOffset = 0;
            Rectangle horSrc = stoneGrid_LineHorTexture;
            Rectangle verSrc = stoneGrid_LineVerTexture;            
            // After a Final map is won, the grid lines animate with the end animation. Before 0.5
            // the horizontal line is cropped from the top as the animation grows. From 0.5 on,
            // both lines are cropped by 200 per side, shifted 200 and faded in. Example: at 0.75,
            // tval is 0.5.
            if (GameSettings.winCondition == WinConditions.Final)
            {
                if (GameSettings.CurrentSavedPuzzle.MapObjectiveComplete)
                {
                    if (GameSettings.mapObjectiveFinalPartEndAnim >= 0.5f)
                    {
                        tval = MathHelper.Clamp((GameSettings.mapObjectiveFinalPartEndAnim - 0.5f) * 2f, 0f, 1f);
                        penColor = penColor2 = Color.White * tval;
                        yOffset = 200;
                        horSrc.Y += 200;
                        horSrc.Height -= 400;
                        xOffset = 200;
                        verSrc.X += 200;
                        verSrc.Width -= 400;
                        
                    }
                    else
                    {
                        tOffset = Math.Min(1f, (GameSettings.mapObjectiveFinalPartEndAnim - 0.05f) * 2f);                    
                        yOffset = MathHelper.Clamp(stoneGrid_LineHorTexture.Height * tOffset, 0f, stoneGrid_LineHorTexture.Height);
                        horSrc.Y += (int)yOffset;
                        horSrc.Height = (int)(stoneGrid_LineHorTexture.Height - yOffset);
                    }
                }
                // While a Final map is in play, the lines flicker with objective progress.
                // Example: with progress 1 and play time mod 0.05 equal to 0.03, tval is 0.7.
                if (GameSettings.mapObjectiveFinalPartEndAnim < 0.5f)
                {
                    tval = 1f - ((GameSettings.elapsedPlayTime % 0.05f) * 10) * GameSettings.mapObjectiveCompletePercent[0];
                    penColor *= tval;
                    penColor2 = penColor * (1f - (((GameSettings.elapsedPlayTime % 0.1f) - 0.05f) * 10f) * GameSettings.mapObjectiveCompletePercent[0]);
                }
            }
            
            spriteBatch.Draw(ObjectTexture, boardOrigo + new Vector2(0, (yOffset + 44) * GameSettings.Global.Scale),
                horSrc, penColor, 0f, Vector2.Zero, 
                new Vector2(boardSize.X, GameSettings.Global.Scale), SpriteEffects.None, 0f);

            if (GameSettings.CurrentSavedPuzzle != null)
            {
                // The vertical line is hidden during the first half of the Final end animation.
                if (!GameSettings.CurrentSavedPuzzle.MapObjectiveComplete || GameSettings.mapObjectiveFinalPartEndAnim >= 0.5f)
                {
                    spriteBatch.Draw(ObjectTexture, boardOrigo + new Vector2((xOffset + 43) * GameSettings.Global.Scale, 0),
                        verSrc, penColor2, 0f, Vector2.Zero,
                        new Vector2(GameSettings.Global.Scale, boardSize.Y), SpriteEffects.None, 0f);
                }
            }
            // The won Final map shows the planet's artifact, tinted and faded with tval, in the
            // board centre unless the pause menu is drawing it.
            if (GameSettings.winCondition == WinConditions.Final && GameSettings.CurrentSavedPuzzle.MapObjectiveComplete && GameSettings.mapObjectiveFinalPartEndAnim >= 0.5f && !PauseMenuScreen.IsDrawingArtifact)
            {
                Vector2 artifactPos = boardOrigo + new Vector2(boardSize.X * 0.5f, boardSize.Y * 0.5f);
                Color artColor = GameSettings.Global.CampaignPlanets[campaignMap[0]].medaltint * tval;
                spriteBatch.Draw(CampaignPlanetsScreen.CampaignTilesMaterial.Texture, artifactPos, artifactSourceRectangle, artColor, 0f,
                    new Vector2(artifactSourceRectangle.Width * 0.5f, artifactSourceRectangle.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0f);
            }
            Rectangle gridMarbleSrc = GameSettings.ObjectMaterial.Tiles[grid_marbleTileIndex].SourceRectangle;
            // The fuel gauge shows the bottom FuelAmount part of the marble tile. Example: with a
            // 200-pixel tile and FuelAmount 0.25, the top 150 rows are skipped and 50 are drawn
            // 150 units lower.
            int gridMarbleY = (int)(gridMarbleSrc.Height * (1 - GameSettings.FuelAmount));
     
            Vector2 marbleBgPos;
            if (GameSettings.UsePortraitGrid)
            {
                marbleBgPos = new Vector2((GameSettings.PuzzleGridPosition.X + 691f) * GameSettings.Global.Scale + transitionXOffset,
                    (GameSettings.PuzzleGridPosition.Y - 4 + gridMarbleY) * GameSettings.Global.Scale + transitionYOffset);
                spriteBatch.Draw(ObjectTexture, marbleBgPos,
                    new Rectangle(gridMarbleSrc.X, gridMarbleSrc.Y + gridMarbleY, gridMarbleSrc.Width, (int)(gridMarbleSrc.Height * GameSettings.FuelAmount)),
                    Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0f);                                   
                // The front overlay is moved back up by the cropped height so it covers the whole
                // gauge.
                marbleBgPos.Y -= (gridMarbleY + 8) * GameSettings.Global.Scale;
                marbleBgPos.X -= 10 * GameSettings.Global.Scale;                
                spriteBatch.Draw(ObjectTexture, marbleBgPos,
                    grid_marble_frontTexture, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0f);
            }
            else
            {
                // Landscape draws the same gauge at 0.9 scale, with its offsets scaled to match.
                marbleBgPos = new Vector2((GameSettings.PuzzleGridPosition.X + 74 ) * GameSettings.Global.Scale + transitionXOffset,
                    (GameSettings.PuzzleGridPosition.Y + 2 + gridMarbleY * 0.9f) * GameSettings.Global.Scale + transitionYOffset);
                spriteBatch.Draw(ObjectTexture, marbleBgPos,
                    new Rectangle(gridMarbleSrc.X, gridMarbleSrc.Y + gridMarbleY, gridMarbleSrc.Width, (int)(gridMarbleSrc.Height * GameSettings.FuelAmount)),
                    Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale * 0.9f, SpriteEffects.None, 0f);                                   
                marbleBgPos.Y -= (gridMarbleY + 9) * GameSettings.Global.Scale * 0.9f;
                marbleBgPos.X -= 10 * GameSettings.Global.Scale * 0.9f;                
                spriteBatch.Draw(ObjectTexture, marbleBgPos,
                    grid_marble_frontTexture, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale * 0.9f, SpriteEffects.None, 0f);
            }
            
            
            // Labels fade in only while few screens are stacked: at most three, or four for
            // campaign maps. Otherwise they fade out.
            if ((GameSettings.gameMode == GameMode.Puzzle && screenManager.NrOfScreens() <= (1 + 2)) ||
                (GameSettings.gameMode != GameMode.Puzzle && GameSettings.winCondition != WinConditions.None && !isDailyChallange
                && screenManager.NrOfScreens() <= (1 + 3)) || 
                (GameSettings.gameMode != GameMode.Puzzle && GameSettings.winCondition == WinConditions.None && !isDailyChallange && screenManager.NrOfScreens() <= (1 + 2)) ||
                (isDailyChallange && screenManager.NrOfScreens() <= (1 + 2)))
            {
                btnAlpha = Math.Min(1, btnAlpha + elapsedTime * 4f);
            }
            else
                btnAlpha = Math.Max(0, btnAlpha - elapsedTime * 4f);

            Vector2 tmpPos = helpBtnPosition;
            tmpPos.X += transitionXOffset;
            tmpPos.Y += transitionYOffset;
            spriteBatch.DrawString(this.ScreenManager.FontBold, helpBtnText,
                tmpPos, btnTextColor * btnAlpha, 0f,
                helpBtnOrigin, btnTextScale, SpriteEffects.None, 0f);
            // The menu label reuses the help label's Y and only takes its own X.
            tmpPos.X = menuBtnPosition.X + transitionXOffset;
            spriteBatch.DrawString(this.ScreenManager.FontBold, menuBtnText, 
                tmpPos, btnTextColor * btnAlpha, 0f,
                menuBtnOrigin, btnTextScale, SpriteEffects.None, 0f);
            //Buttons (menu)
            uiSystem.Draw(spriteBatch, this.ScreenManager.Font, this.ScreenManager.FontBold, nrFontDigi, transitionXOffset, transitionYOffset, TransitionAlpha, elapsedTime);
            // Target for the second hint arrow. It stays at zero outside daily challenges.
            Vector2 goal1Position = Vector2.Zero;

            if (isDailyChallange)
            {
                Color iconColor = Color.White * TransitionAlpha;
                float dc_ScaleX = GameSettings.Global.Scale * 0.9f;
                float dc_PosY = 0f;
                // The HUD is drawn twice, once plain to the left of centre and once flipped to the
                // right, forming one symmetric bar.
                spriteBatch.Draw(ObjectTexture, new Vector2(((GameSettings.Global.screenResolution.X) * 0.5f), dc_PosY),
                    dc_hud_srcRec, iconColor, 0f, new Vector2(dc_hud_srcRec.Width, 0), dc_ScaleX, SpriteEffects.None, 0f);
                spriteBatch.Draw(ObjectTexture, new Vector2(((GameSettings.Global.screenResolution.X) * 0.5f), dc_PosY),
                    dc_hud_srcRec, iconColor, 0f, new Vector2(0, 0), dc_ScaleX, SpriteEffects.FlipHorizontally, 0f);
                // Fill width is 347 unscaled units times progress, capped at 1.
                spriteBatch.Draw(ObjectTexture, new Vector2((((GameSettings.Global.screenResolution.X) * 0.5f))- ((dc_hud_srcRec.Width * 0.474f) * dc_ScaleX), 
                    ((dc_hud_srcRec.Height * 0.4f) * dc_ScaleX) + dc_PosY),
                    dc_hud_fill_srcRec, iconColor, 0f, new Vector2(0, dc_hud_fill_srcRec.Height * 0.5f), 
                    new Vector2(347 * Math.Min(1f, GameSettings.mapObjectiveCompletePercent[0]) * dc_ScaleX, dc_ScaleX), 
                    SpriteEffects.None, 0f);                
                dc_infobtn_pos = new Rectangle((int)((GameSettings.Global.screenResolution.X * 0.5f) + ((dc_hud_srcRec.Width * 0.65f) - (dc_infobtn_srcRec.Width * 0.5f)) * dc_ScaleX),
                    (int)(((dc_hud_srcRec.Height * 0.4f) - (dc_infobtn_srcRec.Height * 0.5f)) * dc_ScaleX) + (int)dc_PosY,
                    (int)(dc_infobtn_srcRec.Width * dc_ScaleX), (int)(dc_infobtn_srcRec.Height * dc_ScaleX));
                spriteBatch.Draw(ObjectTexture, dc_infobtn_pos,
                    dc_infobtn_srcRec, dc_infobtn_ispressed ? new Color(50, 50, 50) * TransitionAlpha : iconColor, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                // Widen the hit box after drawing so HandleInput tests a larger area than the
                // icon.
                int gem_infobtn_pos_add_w = (int)(10 * dc_ScaleX);
                dc_infobtn_pos.X -= gem_infobtn_pos_add_w;
                dc_infobtn_pos.Y -= gem_infobtn_pos_add_w;
                dc_infobtn_pos.Width += gem_infobtn_pos_add_w * 2;
                dc_infobtn_pos.Height += gem_infobtn_pos_add_w * 2;
                dc_infobtn_ispressed = false;
                //Draw if it's images or text
                goal1Position = new Vector2((((GameSettings.Global.screenResolution.X) * 0.5f)) - ((dc_hud_srcRec.Width * 0.52f) * dc_ScaleX),
                    ((dc_hud_srcRec.Height * 0.4f) * dc_ScaleX) + dc_PosY); 
                if (GameSettings.Global.DailyChallangeData.winConditions == WinConditions.CollectColor)
                {
                    Rectangle gemSrc = GameSettings.CurrentPuzzle.BlockTypeData[GameSettings.Global.DailyChallangeData.objectiveVar].SourceRectangle;
                    this.ScreenManager.SpriteBatch.Draw(GameSettings.CurrentPuzzle.Texture, goal1Position,
                        gemSrc, iconColor, 0f, new Vector2(gemSrc.Width * 1f, gemSrc.Height * 0.5f), dc_ScaleX * 0.6f, SpriteEffects.None, 0f);
                }
                else
                {
                    spriteBatch.DrawString(this.ScreenManager.Font, dc_collectWhatString, goal1Position,
                        Color.Black * TransitionAlpha, 0f, this.ScreenManager.Font.MeasureString(dc_collectWhatString) * new Vector2(1, 0.5f), 
                        dc_ScaleX, SpriteEffects.None, 0f);
                }
                //draw nr
                int dc_nToDraw = (int)Math.Round(GameSettings.Global.DailyChallangeData.objectiveAmount * GameSettings.mapObjectiveCompletePercent[0]);
                if (dc_drawNrString == null || dc_lastDrawnNr != dc_nToDraw)
                {
                    dc_drawNrString = dc_nToDraw.ToString();
                }
                nrFontDigi.DrawText(spriteBatch, dc_drawNrString,
                    new Vector2(((GameSettings.Global.screenResolution.X) * 0.5f), (dc_hud_srcRec.Height * 0.4f) * dc_ScaleX + dc_PosY),                    
                    iconColor, dc_ScaleX * 0.7f);
            }

            // The board draws with its own batch, so this pass ends first and a new one begins
            // afterwards.
            spriteBatch.End();

            blocks.Draw(spriteBatch, elapsedTime, transitionXOffset, transitionYOffset);
            spriteBatch.Begin();

            //draw arrows
            if (dc_arrow_animtime > 0)
            {
                if (GameSettings.gameMode != GameMode.Puzzle)
                {
                    Color iconColor = Color.White * TransitionAlpha;
                    float dc_ScaleX = GameSettings.Global.Scale * 0.9f;
                    float thisAlpha = Math.Min(dc_arrow_animtime, 1);
                    float dc_offset_sin = (float)Math.Sin(GameSettings.Global.TotalElapsedTime * 3f) * 10 * dc_ScaleX;
                    for (int i = 0; i < 2; i++)
                    {
                        Vector2 vec = Vector2.Zero;
                        float rotate = 0;

                        if (i == 0)
                        {
                            rotate = MathHelper.PiOver2;
                            vec = uiSystem.CounterPosition;
                            vec.X += turn_GetGameTimeMax * GameSettings.Global.Scale * 0.6f;
                            vec.Y += -10 * GameSettings.Global.Scale + dc_offset_sin;
                        }
                        else
                        {
                            rotate = -MathHelper.PiOver2;
                            vec = goal1Position;
                            vec.X += -GameSettings.tileSize.X * 0.5f * dc_ScaleX * 0.6f;
                            vec.Y += GameSettings.tileSize.Y * 0.5f * dc_ScaleX * 0.6f - 10 * dc_ScaleX + dc_offset_sin;
                        }
                        this.ScreenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, vec,
                            dc_arrow_srcRec, iconColor * thisAlpha, rotate, new Vector2(dc_arrow_srcRec.Width * 1f, dc_arrow_srcRec.Height * 0.5f), dc_ScaleX * 1.3f, SpriteEffects.None, 0f);
                    }
                }
                dc_arrow_animtime = Math.Max(0, dc_arrow_animtime - elapsedTime);
            }

            if (messageTextTime > 0f)
            {
                float tmpScale = 0.5f * GameSettings.Global.Scale;
                messageTextTime = Math.Max(messageTextTime - (elapsedTime * 0.5f), 0f);
                spriteBatch.DrawString(this.ScreenManager.Font, messageText, 
                    new Vector2((GameSettings.Global.screenResolution.X / 2f), GameSettings.Global.screenResolution.Y * 0.4f), new Color(1f, 1f, 1f) * messageTextTime, 0f, this.ScreenManager.Font.MeasureString(messageText) * 0.5f, tmpScale, SpriteEffects.None, 0f);
            }

            // During the help hint, Puzzle mode draws the target image, which moves from the grid
            // toward the help button and shrinks during the last second. Each cell's PatternData
            // index picks its tile. Example: index 7 with 4 tiles per row gives column 3, row 1.
            if (pressForHelpTime > 0)
            {
                pressForHelpTime = Math.Max(0, pressForHelpTime - elapsedTime);
                if (!gameWon)
                {
                    Color blockColor = new Color(1f, 1f, 1f) * Math.Min(1f, pressForHelpTime);
                    Color textColor = new Color(0f, 0f, 0f) * Math.Min(1f, pressForHelpTime);
                    Vector2 pos = new Vector2(helpBtnPosition.X, helpBtnPosition.Y - btnSizeHalf.Y - (helpboxTexture.Height * 0.5f * GameSettings.Global.Scale) + transitionYOffset);

                    if (GameSettings.gameMode == GameMode.Puzzle)
                    {
                        Rectangle source = new Rectangle(0, 0, 0, 0);
                        source.Width = GameSettings.CurrentPuzzle.TileSize.X;
                        source.Height = GameSettings.CurrentPuzzle.TileSize.Y;
                        Vector2 finalPos = new Vector2(GameSettings.PuzzlePosition.X * GameSettings.Global.Scale, 
                            (GameSettings.PuzzlePosition.Y *GameSettings.Global.Scale) + transitionYOffset);
                        Rectangle tmpSource = new Rectangle(0, 0, 10, 10);
                        tmpSource.X = 5;
                        tmpSource.Y = 5;                       
                        Color tmpColor = Color.White * TransitionAlpha;
                        for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                        {
                            for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
                            {
                                source.X = GameSettings.CurrentPuzzle.PatternData[GameSettings.nrOfBlocks.X * y + x] % GameSettings.CurrentPuzzle.TilesPerRow * source.Width;
                                source.Y = GameSettings.CurrentPuzzle.PatternData[GameSettings.nrOfBlocks.X * y + x] / GameSettings.CurrentPuzzle.TilesPerRow * source.Height;
                                Vector2 tmpFinalPos = Vector2.Lerp(new Vector2(helpBtnPosition.X, helpBtnPosition.Y + transitionYOffset), finalPos, Math.Min(1, pressForHelpTime));
                                this.ScreenManager.SpriteBatch.Draw(GameSettings.CurrentPuzzle.Texture, tmpFinalPos, source, tmpColor, 0f, Vector2.Zero, GameSettings.Global.Scale * Math.Min(1, pressForHelpTime), SpriteEffects.None, 0f);
                                finalPos.X += source.Width * GameSettings.Global.Scale;
                            }
                            finalPos.X = GameSettings.PuzzlePosition.X * GameSettings.Global.Scale;
                            finalPos.Y += source.Height * GameSettings.Global.Scale;
                        }
                    }

                    // Help box centred above the help button, with its label 20 scaled pixels
                    // above the box centre.
                    spriteBatch.Draw(ObjectTexture, pos, helpboxTexture, blockColor, 0f,
                        new Vector2(helpboxTexture.Width, helpboxTexture.Height) / 2, GameSettings.Global.Scale, SpriteEffects.None, 0f);

                    string text = StringsBase.Get("menu_helpmenu_horizontal");
                    spriteBatch.DrawString(this.ScreenManager.FontBold, text, new Vector2(pos.X, pos.Y - 20 * GameSettings.Global.Scale), textColor, 0f,
                        this.ScreenManager.FontBold.MeasureString(text) / 2, GameSettings.Global.Scale * 0.5f, SpriteEffects.None, 0f);
                }
            }

            // Shows the skull message when a block caused the loss, otherwise the game-over or
            // times-up tile. It fades over the last second.
            if (timesUpTime > 0f)
            {
                Rectangle srcRec;
                if (GameSettings.deathByBlock)
                {
                    srcRec = messSkullOverTexture;
                }
                else {
                    srcRec = timesUpTexture;
                }
                float tScale = GameSettings.Global.Scale;
                if (GameSettings.Global.IsLowMemoryDevice)
                    tScale *= 2;
                spriteBatch.Draw(ObjectTexture, 
                    new Vector2((GameSettings.Global.screenResolution.X / 2f) + transitionXOffset, (GameSettings.Global.screenResolution.Y / 2.5f) + transitionYOffset), 
                    srcRec, new Color(1f, 1f, 1f) * Math.Min(1f, timesUpTime), 0f,
                    new Vector2(srcRec.Width * 0.5f, srcRec.Height * 0.5f), tScale, SpriteEffects.None, 0f);
            }
            if (isDailyChallange && medalwon_animtime > 0 && GameSettings.CurrentSavedPuzzle.MapObjectiveComplete)
            {
                // Medal burst alpha rises over the first second and falls over the last. Its scale
                // grows by 0.25 per second, and the two starbursts rotate in opposite directions.
                float alp = medalwon_animtime < 1f ? Math.Min(1, medalwon_animtime) : Math.Min(1, medalwon_animtimeMax - medalwon_animtime);
                float tScale = (1 + (Math.Min(medalwon_animtimeMax, medalwon_animtime) * 0.25f)) * GameSettings.Global.MenuScale;
                spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, 
                    new Vector2((GameSettings.Global.screenResolution.X / 2f) + transitionXOffset, (GameSettings.Global.screenResolution.Y / 2f) + transitionYOffset), 
                    effect_starburst1_srcRec, new Color(1f, 1f, 1f) * alp, GameSettings.Global.TotalElapsedTime,
                    new Vector2(effect_starburst1_srcRec.Width * 0.5f, effect_starburst1_srcRec.Height * 0.5f), tScale * 2f * 0.9f, SpriteEffects.None, 0f);
                spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture,
                    new Vector2((GameSettings.Global.screenResolution.X / 2f) + transitionXOffset, (GameSettings.Global.screenResolution.Y / 2f) + transitionYOffset),
                    effect_starburst1_srcRec, new Color(1f, 1f, 1f) * alp, -GameSettings.Global.TotalElapsedTime,
                    new Vector2(effect_starburst1_srcRec.Width * 0.5f, effect_starburst1_srcRec.Height * 0.5f), tScale * 2f, SpriteEffects.None, 0f);
                spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture,
                    new Vector2((GameSettings.Global.screenResolution.X / 2f) + transitionXOffset, (GameSettings.Global.screenResolution.Y / 2f) + transitionYOffset),
                    dc_ico_big_srcRec, new Color(1f, 1f, 1f) * alp, 0f,
                    new Vector2(dc_ico_big_srcRec.Width * 0.5f, dc_ico_big_srcRec.Height * 0.5f), tScale * 0.6f, SpriteEffects.None, 0f);
            }
            // Background overlay drawn over the frame, sized from the frame pieces and doubled on
            // low-memory devices.
            if (GameSettings.backgroundScreen != null)
            {
                if (GameSettings.UsePortraitGrid)
                    GameSettings.backgroundScreen.DrawOverGrid(spriteBatch,
                        new Point(stoneGridPortraitBottomTexture.Width, stoneGridPortraitTopTexture.Height + stoneGridPortraitLeftTexture.Height + stoneGridPortraitBottomTexture.Height),
                        transitionXOffset, transitionYOffset, TransitionAlpha);
                else
                {
                    int pixelSize = 1;
                    if (GameSettings.Global.IsLowMemoryDevice)
                        pixelSize = 2;
                    int width = stoneGridLandscapeBottomTexture.Width * pixelSize;
                    int height = (stoneGridLandscapeTopTexture.Height + stoneGridLandscapeLeftTexture.Height + stoneGridLandscapeBottomTexture.Height) * pixelSize;
                    GameSettings.backgroundScreen.DrawOverGrid(spriteBatch,
                        new Point(width, height),
                        transitionXOffset, transitionYOffset, TransitionAlpha);
                }
            }
            spriteBatch.End();
            // Particles are drawn here only while the level-up screen is inactive, and
            // ParticlesHasBeenDrawn records that they were drawn.
            if (!TKara.LevelUpScreen.IsActive)
            {
                FloodedRenderEngine.SceneManager.ParticleEffectManager.Draw(spriteBatch, BlendState.AlphaBlend, this.ScreenManager.CameraMain);
                this.ScreenManager.ParticlesHasBeenDrawn = true;
            }

            // The cap at 60 keeps the counter bounded; Update only checks whether it is above 3.
            if (this.drawTimes < 60)
                this.drawTimes++;
        }        
    }
}
