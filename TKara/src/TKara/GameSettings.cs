/*
 * Keeps the game's shared state and configuration in one class built on GameSettingsBase. Static
 * fields hold the running puzzle: moves, score, combo, per-touch drag selection and the screen
 * event colour. The instance holds the campaign level table, the social-point ledger, local scores
 * and display flags. The constructor creates the score lists, then InitializeComponent builds the
 * seven-planet level table and resets puzzle state before calling the base initializer.
 * SetResolution derives layout, zoom and puzzle positions from the screen size, while score text,
 * event colours and social-point totals are worked out on demand from the shared fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework; //Vector2
using Microsoft.Xna.Framework.Content; //ContentMgr
using Microsoft.Xna.Framework.Net; //NetworkSession
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.DI;
using TripleTriadRunner;
using TripleTriadRunner.Draw;
using SharedClasses;

namespace TKara
{
    /// <summary>
    /// The instance is reached through Global, which casts the base class's GlobalBase. Most
    /// gameplay fields are static, so every screen shares them and they keep their values until
    /// some code assigns them again.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    class GameSettings : GameSettingsBase
    {
        #region CampaignMap

        /// <summary>
        /// Being a struct, a CampaignMap is copied on assignment, for example into CurrentMap. Its
        /// array fields are references, though, so a copy shares the same board arrays as the entry
        /// in CampaignMapList.
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
        [System.Reflection.Obfuscation(Feature = "properties renaming")]
        public struct CampaignMap
        {
            public string name;
            /// <summary>
            /// Each playable level uses its planet's condition, and the sixteenth level of every
            /// planet uses WinConditions.Final instead.
            /// </summary>
            public WinConditions winCondition;
            public LooseConditions looseCondition;

            public int rndSeed; //for generating map colors
            /// <summary>
            /// Every level in the table sets LooseConditions.Moves, with limits from 15 to 100.
            /// </summary>
            public int timeormoves;
            /// <summary>
            /// The level table uses values from 3 to 6, and the constructor default is 3.
            /// </summary>
            public int blockTypes;
            /// <summary>
            /// Besides -1, the level table stores 1000 on four levels and -5 on one.
            /// </summary>
            public int blockHelpMessage; //show the "match blocks" message when this level is loaded. Value: the blocktype to be matching, -1=don't use
            /// <summary>
            /// The table sets 1 on many later levels and on some Final levels, and leaves -1 on
            /// every Cover and MarkedExplosion level.
            /// </summary>
            public int specialBlock; //show the "special block" message when this level is loaded. Value: the blocktype to be matching, -1=don't use

            //optional map variables
            public int[,] initialBlocks;//the initial blocks (colors) on the map
            /// <summary>
            /// The table fills this in three ways. CollectStars marks cells with positive values,
            /// which are counted into mapObjectiveTotalAmount. Cover stores a smash count from 0 to
            /// 2 per cell alongside tintBlocks. The playable MarkedExplosion and Inplace levels
            /// fill the whole board with -1 and then set a few cells to values from 0 to 5.
            /// </summary>
            public int[,] markedBlocks;//for the CollectMarkedBlocksColor WinCondition
            /// <summary>
            /// The arrays in CampaignMap are indexed [x, y] and sized nrOfBlocks, which is 8 by 9.
            /// </summary>
            public int[,] lockedBlocks;//these blocks can't be moved (it has to be 1. Something else = bug)
            /// <summary>
            /// Filled only on Cover levels, cell by cell in step with markedBlocks, often through
            /// SetFillBlock so that the colour and the smash count are written together.
            /// </summary>
            public Color[,] tintBlocks;//for Cover WinCondition

            //generate map
            public int[] mapObjectiveTotalAmount;//for the CollectColor & CollectShape & CollectScore WinCondition
            /// <summary>
            /// On CollectColor levels this runs parallel to mapObjectiveTotalAmount: index i pairs
            /// a block type with its target, so the first level asks for 60 of each of three colour
            /// types. CollectStars, CollectScore and RemoveLocks levels leave it null and store a
            /// single target in mapObjectiveTotalAmount.
            /// </summary>
            public int[] mapObjectiveBlockType;//for the CollectColor & CollectShape & CollectScore WinCondition

            //How fast there needs to be matched to get stars
            public int[] timeormovesForStars;

            #region Artifact piece
            //for the TeakQuest WinCondition. -1=no artifactpiece on this level. 0-4 are the valid artifactpieces
            public int artifactPiece;
            #endregion

            #region Stats for best result on level (so that we can see if the player got platinum in time/moves)
            /// <summary>
            /// These four start at 0 in the constructor, and no level in the table sets them.
            /// </summary>
            public byte bestStars;
            public int bestMoves;
            public long bestTime;
            public long bestScore;
            #endregion

            /// <summary>
            /// Sets defaults for a struct-based level: 20 moves, 3 block types, no help messages,
            /// no artifact and no board arrays. Levels set only the fields that differ.
            /// </summary>
            public CampaignMap(string _name, WinConditions _winCondition)
            {
                // Every field is assigned here, and the object initializers in the level table
                // then override only the fields that differ.
                name = _name;
                winCondition = _winCondition;
                looseCondition = LooseConditions.Moves;
                rndSeed = 1;
                timeormoves = 20;
                blockTypes = 3;
                blockHelpMessage = -1;
                specialBlock = -1;

                initialBlocks = null;//null=no initial blocks
                markedBlocks = null;//null=no marked blocks
                lockedBlocks = null;//null=no locked blocks
                tintBlocks = null;

                mapObjectiveTotalAmount = null;
                mapObjectiveBlockType = null;

                // Left null here, but every level in the table sets it to { 8, 4, 0 }.
                timeormovesForStars = null;

                artifactPiece = -1;

                bestStars = 0;
                bestMoves = 0;
                bestTime = 0;
                bestScore = 0;
            }
        }
        #endregion

        #region Constants
        /// <summary>
        /// Up to 10 touches can drag at once. The per-touch arrays below are sized to this number.
        /// </summary>
        public static int MaxSimDrags = Math.Min(InputState.MaxTouchInputs, 10);
        /// <summary>
        /// Every board array in the level table is 8 columns (x) by 9 rows (y).
        /// </summary>
        public static Point nrOfBlocks = new Point(8, 9);//x,y
        public static int lockChanceFactor = 50;
        public static bool TimeBasedCombo = false;//If false, then the combo will reset if there are no matches in a move. If true, the combo will reset itself after x seconds
        public static bool MovementLocked = false;
        public static bool BlocksInMotion = false;
        /// <summary>
        /// Evaluates to 2.2. It is a different field from the static comboTime further down,
        /// because C# names are case-sensitive.
        /// </summary>
        public static float ComboTime = 1.0f * 2.2f;
        public const string AdMobInterstitial = "YOUR_ADMOB_INTERSTITIAL_ID";
        public static int nrOfBackgrounds = 2;
        #endregion

        #region Material
        /// <summary>
        /// MenuMaterial belongs to the instance and ObjectMaterial is static, and Dispose clears
        /// both.
        /// </summary>
        public Material MenuMaterial;
        public static Material ObjectMaterial;
        #endregion

        #region Screen / Viewmode
        /// <summary>
        /// Recomputed on each SetResolution call from the aspect ratio, as UseVerticalMenu is.
        /// </summary>
        public static bool UsePortraitGrid = false;
        public bool UseVerticalMenu = false;
        #endregion

        #region Rating
        //Rating
        public const string rating_hasreviewedKey = "rating_hasReviewed";
        public const string rating_launchcountKey = "rating_launchCount";
        #endregion

        #region Localization
        public const string strings_ClassnName = "TKara.Localization.Strings";
        #endregion

        #region Daily Challange
        public GlobalServicesManager.DailyChallange DailyChallangeData;
        /// <summary>
        /// Guards dc_currentMonth for the DC_CurrentMonth property. Only the read and the swap of
        /// the reference are locked, not the fields of the object that is returned.
        /// </summary>
        object dc_currentmonth_lock = new object();
        /// <summary>
        /// Callers fill the count fields, then call RefreshStrings to derive the month, the days
        /// left, the display strings and PointsPercent from them.
        /// </summary>
        public class DC_CurrentMonthData
        {
            /// <summary>
            /// RefreshStrings overwrites MonthName and DaysLeft. The remaining counts must be set
            /// before it is called.
            /// </summary>
            public string MonthName;
            public int DaysLeft;
            public int ChallangesDone;
            public int ChallangesTotal;
            public int PointsEarned;
            public int PointsTotal;
            /// <summary>
            /// Derived in RefreshStrings as PointsEarned / PointsTotal, so 30 of 120 gives 0.25.
            /// </summary>
            public float PointsPercent;

            public string MonthString;
            public string DayLeftString;
            public string ChallangesMadeString;
            public string StarCoinsEarnedString;

            /// <summary>
            /// DaysLeft does not count today. On the 28th of a 30-day month it is 2.
            /// </summary>
            public void RefreshStrings()
            {
                // Uses the current culture's full month name, so the text follows the device
                // language.
                MonthName = DateTime.Now.ToString("MMMM");
                DaysLeft = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month) - DateTime.Now.Day;
                // Each label comes from the localized strings table, and the value follows after a
                // colon, so the challenge line reads as a label followed by ": 3/10".
                MonthString = string.Format("{0}: {1}", SharedClasses.StringsBase.Get("dc_month"), MonthName);
                DayLeftString = string.Format("{0}: {1}", SharedClasses.StringsBase.Get("dc_daysleft"), DaysLeft);
                ChallangesMadeString = string.Format("{0}: {1}/{2}", SharedClasses.StringsBase.Get("dc_challengesmade"), ChallangesDone, ChallangesTotal);
                StarCoinsEarnedString = string.Format("{0}: {1}/{2}", SharedClasses.StringsBase.Get("dc_pointsearned"), PointsEarned, PointsTotal);
                // PointsPercent is a 0..1 fraction of PointsTotal.
                PointsPercent = (float)PointsEarned / (float)PointsTotal;
            }
        }
        /// <summary>
        /// Access goes through a lock so that the month data can be replaced from another thread
        /// while it is being read.
        /// </summary>
        public DC_CurrentMonthData DC_CurrentMonth { get { lock (dc_currentmonth_lock) { return dc_currentMonth; } } set { lock (dc_currentmonth_lock) { dc_currentMonth = value; } } }
        public DC_CurrentMonthData dc_currentMonth;
        #endregion

        #region Campaign
        public bool CampaignMode;
        /// <summary>
        /// Sizes both CampaignMapList and CampaignPlanets. InitializeComponent has one branch for
        /// each index from 0 to 6.
        /// </summary>
        const int nrOfPlanets = 7;

        #region Global campaign data
        /// <summary>
        /// What is the current selected level/map in the CampaignMapSelectionscreen?
        /// </summary>
        public static CampaignMap CurrentMap;//This is the campaign level, meanig the data for the selected first level, maze etc
        public static WinConditions winCondition;
        /// <summary>
        /// Static copies that are read during play. UpdateEventEffect checks looseCondition to
        /// choose between the moves warning and the time warning.
        /// </summary>
        public static LooseConditions looseCondition;
        public static float mapObjectiveFinalPartEndAnim;
        public static float[] mapObjectiveCompletePercent;
        #endregion

        /// <summary>
        /// Data for the campaign planets
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
        [System.Reflection.Obfuscation(Feature = "properties renaming")]
        public class CampaignPlanet
        {
            /// <summary>
            /// Set to the planet's position in CampaignPlanets at the end of InitializeComponent.
            /// </summary>
            public int index;
            /// <summary>
            /// Looked up from the string key "helptext_campaign_" plus name plus "_title". A
            /// missing string becomes "".
            /// </summary>
            public string title;
            public string name;
            public string tilename;
            public string medaltilename;
            public Color medaltint;
            public WinConditions winConditions;
            public BackgroundEnum background;
            /// <summary>
            /// The table sets 2, 3 and 4 on planets 4, 5 and 6, and the other planets keep -1.
            /// </summary>
            public int inAppPurchaseType;//-1=not in inapppurchase, 0+...

            public int nrOfStars;
            /// <summary>
            /// Equal to the level count times 3, so a 16-level planet allows 48 stars.
            /// </summary>
            public int nrOfStarsMax;

            /// <summary>
            /// Only planet 3 sets this, to scorePlanet_socialPoints (600). The other planets stay
            /// at 0.
            /// </summary>
            public int socialPointsRequired;

            public bool hasDisplayedHelpForPlanetOnce;
        }
        

        /// <summary>
        /// Indexed by planet, like CampaignMapList, so CampaignPlanets[p] describes the levels in
        /// CampaignMapList[p].
        /// </summary>
        public CampaignPlanet[] CampaignPlanets;

        #region Maps
        /// <summary>
        /// A jagged [planet][level] array of seven planets, each with 16 levels in play order. That
        /// order is not the numeric order of the level names: planet 0 plays collectstars1, then
        /// collectstars9, then collectstars10.
        /// </summary>
        public CampaignMap[][] CampaignMapList;
        #endregion
        #endregion

        #region Puzzle
        #region Generation info
        //generate map
        public static List<int> blockTypeMatches; //A list of the blocktypes that has been matched in the puzzle so far
        /// <summary>
        /// This static holds a LockedBlocks object and is not the CampaignMap.lockedBlocks board.
        /// InitializeComponent creates a fresh one.
        /// </summary>
        public static LockedBlocks lockedBlocks;
        public static KillerBlocks killerBlocks;
        public static bool deathByBlock = false;
        #endregion        

        /// <summary>
        /// Read by getScoreString and ResetDrawnScore to choose achievements and to use the "%"
        /// format in Puzzle mode.
        /// </summary>
        public static GameMode gameMode;
        public static Puzzle CurrentPuzzle;
        /// <summary>
        /// UpdateEventEffect queues the gamewon effect when this is non-null and its
        /// MapObjectiveComplete is set.
        /// </summary>
        public static SavedPuzzleBinary CurrentSavedPuzzle;

        /// <summary>
        /// isSlidingColumn and isSlidingRow are single flags shared by all touches, unlike the
        /// per-touch arrays below.
        /// </summary>
        public static bool isSlidingColumn = false;
        public static bool isSlidingRow = false;
        /// <summary>
        /// These per-touch arrays share one index, the drag slot, and each holds MaxSimDrags
        /// entries. InitializeComponent sets each selectedRow entry to -1 and leaves the other
        /// arrays as they are.
        /// </summary>
        public static bool[] isMouseDown = new bool[MaxSimDrags];

        public static int[] selectedRow = new int[MaxSimDrags];
        public static int[] selectedColumn = new int[MaxSimDrags];
        public static Vector2[] selectedBlock = new Vector2[MaxSimDrags];

        /// <summary>
        /// In time games UpdateEventEffect queues the warning while this is below 10.
        /// </summary>
        public static float timer;
        public static float elapsedPlayTime;

        public static int previousLevel = 0;
        public static float FuelAmount;
        private static int _currentLevel = 0;
        /// <summary>
        /// Is only used in classic mode
        /// </summary>
        public static int currentLevel
        {
            get
            {
                return _currentLevel;
            }
            set
            {
                _currentLevel = value;
            }
        }
        
        public static string majorLevelString="0";
        /// <summary>
        /// Not stored: each read recomputes it from _currentLevel through LevelHelper, so it
        /// follows currentLevel at once. majorLevelString is a separate field and is not updated
        /// here.
        /// </summary>
        public static int majorLevel
        {
            get
            {
                return LevelHelper.MajorLevelFromMinor(_currentLevel);
            }
        }

        /// <summary>
        /// The fuel bar fills one step per level inside each major level, plus animTime of the next
        /// step. If MajorLevelUp were 4, the step would be 0.25, and level 5 with animTime 1 would
        /// give 0.25 * 3 + 0.25 = 1.
        /// </summary>
        public static float GetFuelAmount(int currentLevel, float animTime)
        {
            float fuelStep = 1f / LevelHelper.MajorLevelUp;
            // Subtracting 2 makes level 2 the first slot of a major level. With a MajorLevelUp of
            // 4, level 6 wraps back to 0 steps and level 9 sits in the last slot.
            return fuelStep * ((currentLevel - 2) % LevelHelper.MajorLevelUp) + fuelStep * animTime;
        }

        /// <summary>
        /// A level counts as a major level-up when the fully animated fuel reaches exactly 1.
        /// </summary>
        public static bool IsMajorLevelUp(int currentLevel)
        {
            // With animTime 1 the sum is fuelStep times (slot + 1). That equals 1 in the last
            // slot, such as level 5 when MajorLevelUp is 4.
            return GetFuelAmount(currentLevel, 1f) == 1f;
        }

        private static int _moves = 0;
        public static string movesString = "0";
        public static int moves
        {
            get
            {
                return _moves;
            }
            set
            {
                // The string is rebuilt only when the value changes, so frequent reads and writes
                // do not allocate.
                if (_moves != value)
                {
                    movesString = value.ToString();
                }
                _moves = value;
            }
        }

        /// <summary>
        /// UpdateEventEffect reads this backing field directly and queues the warning while it is
        /// below 5 in moves games.
        /// </summary>
        private static int _movesLeft = 0;
        public static string movesLeftString = "0";
        public static int movesLeft
        {
            get
            {
                return _movesLeft;
            }
            set
            {
                if (_movesLeft != value)
                {
                    // A negative number of moves left is shown as "0".
                    movesLeftString = value >= 0 ? value.ToString() : "0";
                }
                _movesLeft = value;
            }
        }

        /// <summary>
        /// The real score. The value on screen trails it through drawnScore in getScoreString.
        /// </summary>
        public static int score = 0;
        /// <summary>
        /// InitializeComponent replaces it with an empty list.
        /// </summary>
        public static List<int> newBlocks;
        public static int nextBlock = 0;
        public static bool blockHelpNeeded = false;//Should the next newblock be shown enlarged with text as a tutorial/intropage?
        public static bool newBlockOnScreen = false;//Is the screen showing the newblock screen?
        public static bool addBlockNext = false;//Do we need to add the blocks stored in newBlocks, after the next move?

        #region Score multiplier
        //Best multiplier, current combo multiplier etc
        public static int bestCombo = 0;//The best combo ever, on a particular level, on all the levels this game
        public static int currentComboScore = 0;//Collecting the total score from combo removals. Used for displaying current combo score with a zoom animation.
        public static float levelPoints = 0;//The level points is what decided if you have to do a majorlevel up

        #region Bonus statistics (final)
        public static int numCombosLastLevel = 0;
        public static int numCombos = 0;
        #endregion

        #endregion
        
        #region Lock
        public static List<int> unlockedBlocks;
        #endregion

        public static int lockMaxAmount = 0;

        public static int multiplayer_ID = -1;
        #endregion

        #region Easing (score, level, queue)
        /// <summary>
        /// The value on screen, stepped toward score by each getScoreString call.
        /// InitializeComponent sets it to 0, and ResetDrawnScore snaps it to score.
        /// </summary>
        private static int drawnScore = 0;
        /// <summary>
        /// Rebuilt only when drawnScore moves. InitializeComponent sets it to "0", and
        /// getScoreString returns it unchanged while drawnScore equals score.
        /// </summary>
        private static string scoreString;

        /// <summary>
        /// Moves the shown score a step toward the real score on each call, and rebuilds the string
        /// only while they differ. The step grows with the gap. Counting up from 0 to 12000 moves
        /// 1000 per call until the gap is 10000 or less, then 100 per call, and so on. Math.Min and
        /// Math.Max stop the shown score from overshooting.
        /// </summary>
        public static string getScoreString()
        {
            // When the shown score already matches, no string is built, so calling this every
            // frame costs nothing once the count settles.
            if (drawnScore != score)
            {
                if (drawnScore > score)
                {
                    // Counting down uses its own bands. A gap of -150 moves 50 per call, and a gap
                    // of -50 moves 2 per call.
                    int difference = score - drawnScore;
                    if (difference < -1000) drawnScore = Math.Max(score, drawnScore - 1000);
                    else if (difference < -200) drawnScore = Math.Max(score, drawnScore - 100);
                    else if (difference < -100) drawnScore = Math.Max(score, drawnScore - 50);
                    else drawnScore = Math.Max(score, drawnScore - 2);
                }
                else
                {
                    // Only DirectHit, LimitedMoves and Time check achievements here. Puzzle and
                    // other modes only ease the number.
                    if (gameMode == GameMode.DirectHit)
                    {
                        // Achievements are checked on the way up, at the moment the shown score
                        // first passes the threshold, not when the real score does. The
                        // HasAchievement checks keep them from being added twice.
                        if (score >= 50000 && drawnScore < 50000 && !TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.GoldDiggerDirect))
                        {
                            TKara.ScreenManager.AchievementManager.Add(AchievementType.GoldDiggerDirect);
                        }
                    }
                    else if (gameMode == GameMode.LimitedMoves || gameMode == GameMode.Time)
                    {
                        // LimitedMoves and Time share a 100000 threshold, twice the DirectHit one,
                        // and each of the two modes awards its own achievement.
                        if (score >= 100000 && drawnScore < 100000)
                        {
                            if (gameMode == GameMode.LimitedMoves && !TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.GoldDiggerLimited))
                            {
                                TKara.ScreenManager.AchievementManager.Add(AchievementType.GoldDiggerLimited);
                            }
                            else if (gameMode == GameMode.Time && !TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.GoldDiggerTime))
                            {
                                TKara.ScreenManager.AchievementManager.Add(AchievementType.GoldDiggerTime);
                            }
                        }
                    }

                    int difference = score - drawnScore;
                    // A gap of 600 moves 50 per call, and a gap of 7 moves 2 per call. Math.Min
                    // stops the last step at score, so a gap of 7 goes to 5, 3, 1 and then 0.
                    if (difference > 10000) drawnScore = Math.Min(score, drawnScore + 1000);
                    else if (difference > 1000) drawnScore = Math.Min(score, drawnScore + 100);
                    else if (difference > 500) drawnScore = Math.Min(score, drawnScore + 50);
                    else if (difference > 100) drawnScore = Math.Min(score, drawnScore + 10);
                    else drawnScore = Math.Min(score, drawnScore + 2);
                }

                // In Puzzle mode the score is a percentage, so it is shown with a "%" sign.
                if (gameMode == GameMode.Puzzle) scoreString = string.Format("{0}%", drawnScore);
                else scoreString = drawnScore.ToString();
            }
            // Returns the cached text whether or not it changed during this call.
            return scoreString;
        }

        /// <summary>
        /// Jumps the shown score straight to the real score with no easing. Call this when a new
        /// game starts so the display does not count up from the last game.
        /// </summary>
        public static void ResetDrawnScore()
        {
            // Also rebuilds the text at once, so the next getScoreString call returns it without
            // stepping.
            drawnScore = score;
            if (gameMode == GameMode.Puzzle) scoreString = string.Format("{0}%", drawnScore);
            else scoreString = drawnScore.ToString();
        }
        #endregion

        #region Combo
        /// <summary>
        /// InCombo, ComboMultiplier and comboTime hold the running combo. ComboTime near the top is
        /// a separate value.
        /// </summary>
        public static bool InCombo = false;
        public static int ComboMultiplier = 0;
        public static float comboTime = 0;
        #endregion

        #region Positioning
        /// <summary>
        /// Both positions are in design units, meaning screen pixels divided by Scale, and
        /// SetResolution sets them. PuzzlePosition is a fixed offset from PuzzleGridPosition: (73,
        /// 170) in portrait and (233, 81) in landscape.
        /// </summary>
        public static Vector2 PuzzlePosition;
        public static Vector2 PuzzleGridPosition;
        /// <summary>
        /// SetResolution sets 88 by 86 in both layouts.
        /// </summary>
        public static Point tileSize;
        #endregion
                
        #region Settings
        public const float DefaultSFXVolume = 1.0f;
        public const float DefaultMusicVolume = 1.0f;
        #endregion

        #region Music / Background
        public static BackgroundScreen backgroundScreen;
        #endregion

        public bool HasDisplayedBlockHelpOnce;//Has the player been shown the new block help yet?
        public List<byte> HasDisplayedGameModeHelpOnce;//Has the player been shown the game maze/combo help yet?
        public bool HasDisplayedFinalHelpOnce;//Has the player been shown the final help message yet?
        public float TotalElapsedTime;//This is time from starting the app to the last draw

        #region Scoreboard
        /// <summary>
        /// One list per game mode, nrOfGameModes (3) in all, each created empty by the constructor.
        /// </summary>
        public List<ScoreboardEntry>[] LocalScores;
        #endregion

        #region Statistics
        public static Statistics stats;
        #endregion

        #region GameModes
        public const int nrOfGameModes = 3;
        #endregion

        #region Social points
        /// <summary>
        /// Passed to the base constructor along with the Game.
        /// </summary>
        public const string gameName = "TKara";
        /// <summary>
        /// Rebuilt from Social_pointscollected by social_RefreshSocialPoints. Adding a share does
        /// not change it by itself.
        /// </summary>
        public int SocialPoints = 0;
        public Dictionary<int, long>Social_sharewaitdate = new Dictionary<int, long>();//What id has this user waited to earn points for?

        /// <summary>
        /// none means idle. StartEventEffect will not let warning_lightdissmiss or gamewon replace
        /// an effect that is already queued.
        /// </summary>
        public enum EventEffectType
        {
            none = 0,
            score,
            warning_lightdissmiss,
            gamewon
        }
        /// <summary>
        /// Color.White * 0f zeroes every channel, alpha included, so each of these colours starts
        /// fully transparent.
        /// </summary>
        public Color EventEffect_last_color = Color.White * 0f;
        public Color EventEffect_next_color = Color.White  * 0f;
        public Color EventEffect_current_color = Color.White * 0f;
        public Color EventEffect_color = Color.White * 0f;
        /// <summary>
        /// The queued effect. UpdateEventEffect moves it into current when EventEffect_time reaches
        /// 0.
        /// </summary>
        public EventEffectType EventEffect_next_eventtype = EventEffectType.none;
        public EventEffectType EventEffect_current_eventtype = EventEffectType.none;
        /// <summary>
        /// Seconds to hold after fading back to none. It is set to 1 at that switch.
        /// </summary>
        public float EventEffect_waittime = 0f;
        /// <summary>
        /// Counts down from EventEffect_time_max to 0 at EventEffect_time_speed per second. The
        /// blend fraction is this value divided by the maximum.
        /// </summary>
        public float EventEffect_time = 0f;
        public float EventEffect_time_speed = 1f;
        /// <summary>
        /// A constant, so the wait check in UpdateEventEffect can compare EventEffect_time with it
        /// exactly after a switch assigns it.
        /// </summary>
        public const float EventEffect_time_max = 1f;

        /// <summary>
        /// The notification item type used for every "+points" message.
        /// </summary>
        public const string social_notification_itemtype = "socialpoints";

        public const int limitedMoves_socialPoints = 300;
        public const int scorePlanet_socialPoints = 600;

        /// <summary>
        /// One recorded share: a value to match, Value_int or Value_string when set, plus one flag
        /// for each network it was shared on.
        /// </summary>
        public class SharedItem
        {
            /// <summary>
            /// Social_pointscollected and SocialPointsAmount cover the five members before length,
            /// in this order.
            /// </summary>
            public enum SocialPointsType
            {
                follow = 0,
                sharemedalonmywall,
                sharescoreonmywall,
                sharegameonwall,
                winbattleagainstnewopponent,//from queue screen where players start challenges with other users 
                length,
                winbattleagainstmyopponent
            }

            /// <summary>
            /// Length sizes the OnNetwork flags and also serves as the "any network" value in
            /// socialpoints_HasValue.
            /// </summary>
            public enum SocialNetworkEnum
            {
                Facebook = 0,
                Twitter,
                Battle,
                WeChat,
                Length
            }

            public string Value_string;
            /// <summary>
            /// -1 means no int value. Matching and recording ignore Value_int unless it is 0 or
            /// more.
            /// </summary>
            public int Value_int = -1;

            /// <summary>
            /// Sized from SocialNetworkEnum.Length, so it holds one flag per network, four in all.
            /// </summary>
            public bool[] OnNetwork = new bool[(int)SocialNetworkEnum.Length];
        }

        public string twitter_Key()
        {
            return "YOUR_TWITTER_CONSUMER_KEY";
        }
        public string twitter_Secret()
        {
            return "YOUR_TWITTER_CONSUMER_SECRET";
        }
        public string twitter_CallbackUrl()
        {
            return "http://www.callback.example/twittercallback/";
        }
        public string facebook_AppId()
        {
            return "YOUR_FACEBOOK_APP_ID";
        }
        public string facebook_MinetixPageId()
        {
            return "YOUR_FACEBOOK_PAGE_ID";
        }
        #endregion
        #region Game Singleton
        /// <summary>
        /// Casts the base class's shared instance, so it assumes that instance is a GameSettings.
        /// </summary>
        public static GameSettings Global
        {
            get { return (GameSettings)GlobalBase; }
        }

        public override SharedClasses.ScreenManagerBase GetScreenManager()
        {
            return TKara.TeakGame.screenManager;
        }
        public override SharedClasses.NotificationManagerBase GetNotificationManager()
        {
            return TKara.ScreenManager.NotificationManager;
        }
        #endregion
        /// <summary>
        /// Parallel to LeaderboardId_gp: the same index names the same leaderboard in both.
        /// GetGameModeIndex finds that index from a database id.
        /// </summary>
        public int[] LeaderboardId_db = new int[] { 1, 2, 3 };
        public string[] LeaderboardId_gp = new string[] {
            "YOUR_LEADERBOARD_ID_1",
            "YOUR_LEADERBOARD_ID_2",
            "YOUR_LEADERBOARD_ID_3"
        };

        /// <summary>
        /// Amount of points each time type give
        /// </summary>
        public int[] SocialPointsAmount = new int[] { 100, 50, 50, 80, 100 };
        /// <summary>
        /// Store which point types and value has been collected
        /// </summary>
        public Dictionary<int, List<SharedItem>>[] Social_pointscollected = new Dictionary<int, List<SharedItem>>[(int)SharedItem.SocialPointsType.length];

        public static bool FitsTopAd;//True if IsPhone and different from the screenheight (which is 32 on iPhone and WP screens in portrait and landspace, otherwise its 50)
        public static bool DisplayHelp = false;//True when the help texts are ON (they matter here, when we want to close the help texts via. Esc)

        /// <summary>
        /// Runs before InitializeComponent. It sets identity, sign-in and touch options and creates
        /// the local score lists, and leaves the level table to InitializeComponent.
        /// </summary>
        public GameSettings(Game g) : base(g, gameName)
        {
            this.GameId = 1;

            ServiceManager.TrySignIn(false);
            // Turns on multi-touch tracking, which the per-touch arrays sized by MaxSimDrags
            // depend on.
            TrackMultipleTouches = true;

            //Scoreboard
            LocalScores = new List<ScoreboardEntry>[nrOfGameModes];
            for (int i = 0; i < LocalScores.Length; i++)
            {
                LocalScores[i] = new List<ScoreboardEntry>();
            }
        }

        /// <summary>
        /// Sets the tint colour and the smash count of one Cover cell together, so the two arrays
        /// stay in step.
        /// </summary>
        private void SetFillBlock(Color[,] cb, int[,] mb, int x, int y, int nrofSmashes, Color color)
        {
            cb[x, y] = color;
            mb[x, y] = nrofSmashes;
        }

        /// <summary>
        /// Builds seven planets with 16 levels each, the last of each being a Final level. Each
        /// planet's star maximum is its level count times 3. A missing title string becomes "".
        /// Puzzle state is reset afterwards, before the base class initializes.
        /// </summary>
        public override void InitializeComponent(ContentManager contentManager)
        {
            HasDisplayedGameModeHelpOnce = new List<byte>();
            HasDisplayedBlockHelpOnce = false;
            HasDisplayedFinalHelpOnce = false;

            #region Load campaign levels
            CampaignMapList = new CampaignMap[nrOfPlanets][];
            CampaignPlanets = new CampaignPlanet[nrOfPlanets];
            for (int planet = 0; planet < nrOfPlanets; planet++)
            { 
                if (GameSettings.Global.CampaignMapList[planet] == null)
                {
                    //level data
                    CampaignPlanets[planet] = new CampaignPlanet();
                    CampaignPlanets[planet].inAppPurchaseType = -1;
                    CampaignPlanets[planet].socialPointsRequired = 0;
                    CampaignPlanets[planet].background = BackgroundEnum.Background_GreenField;

                    if (planet == 0)
                    {
                        #region Level
                        CampaignPlanets[planet].name = "collectstars";
                        CampaignPlanets[planet].tilename = "planet_4";
                        CampaignPlanets[planet].medaltilename = "diamond1";
                        CampaignPlanets[planet].medaltint = new Color( 196,64,53);
                        CampaignPlanets[planet].winConditions = WinConditions.CollectStars;
                        CampaignPlanets[planet].background = BackgroundEnum.Background_RedSand;

                        //-------------  1
                        int[,] mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 2] = 1;
                        mb1[5, 2] = 1;
                        mb1[2, 6] = 1;
                        mb1[5, 6] = 1;
                        mb1[1, 4] = 1;
                        mb1[6, 4] = 1;

                        int[] totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap peakaboo1 = new CampaignMap("collectstars1", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 15,
                            rndSeed = 1,
                            blockTypes = 3,
                            mapObjectiveTotalAmount = totalAmount1,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  2
                        int[,] mb9 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb9[1, 0] = 1;
                        mb9[7, 0] = 1;
                        mb9[4, 2] = 1;
                        mb9[6, 3] = 1;
                        mb9[0, 4] = 1;
                        mb9[3, 5] = 1;
                        mb9[7, 6] = 1;
                        mb9[1, 7] = 1;
                        mb9[4, 8] = 1;

                        int[] totalAmount9 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb9[x, y] > 0) totalAmount9[0] += 1;
                            }
                        }

                        CampaignMap peakaboo9 = new CampaignMap("collectstars9", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 2,
                            blockTypes = 3,
                            mapObjectiveTotalAmount = totalAmount9,
                            markedBlocks = mb9,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  3
                        int[,] mb10 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb10[3, 2] = 1;
                        mb10[4, 2] = 1;
                        mb10[2, 3] = 1;
                        mb10[5, 3] = 1;
                        mb10[1, 4] = 1;
                        mb10[2, 4] = 1;
                        mb10[5, 4] = 1;
                        mb10[6, 4] = 1;
                        mb10[2, 5] = 1;
                        mb10[5, 5] = 1;
                        mb10[3, 6] = 1;
                        mb10[4, 6] = 1;

                        int[] totalAmount10 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb10[x, y] > 0) totalAmount10[0] += 1;
                            }
                        }

                        CampaignMap peakaboo10 = new CampaignMap("collectstars10", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 2,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount10,
                            markedBlocks = mb10,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  4
                        int[,] mb2 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 2; x < nrOfBlocks.X - 2; x++)
                        {
                            for (int y = 2; y < nrOfBlocks.Y - 2; y++)
                            {
                                mb2[x, y] = 1;
                            }
                        }

                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 3; y < nrOfBlocks.Y - 3; y++)
                            {
                                mb2[x, y] = 0;
                            }
                        }

                        int[] totalAmount2 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb2[x, y] > 0) totalAmount2[0] += 1;
                            }
                        }

                        CampaignMap peakaboo2 = new CampaignMap("collectstars2", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 2,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount2,
                            markedBlocks = mb2,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };


                        //-------------  5
                        int[,] mb11 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 2; x < nrOfBlocks.X - 5; x++)
                        {
                            for (int y = 2; y < nrOfBlocks.Y - 2; y++)
                            {
                                mb11[x, y] = 1;
                            }
                        }

                        for (int x = 5; x < nrOfBlocks.X - 2; x++)
                        {
                            for (int y = 2; y < nrOfBlocks.Y - 2; y++)
                            {
                                mb11[x, y] = 1;
                            }
                        }

                        mb11[1, 2] = 1;
                        mb11[6, 2] = 1; 
                        mb11[3, 4] = 1; 
                        mb11[4, 4] = 1; 
                        mb11[1, 6] = 1; 
                        mb11[6, 6] = 1; 
                        

                        int[] totalAmount11 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb11[x, y] > 0) totalAmount11[0] += 1;
                            }
                        }

                        CampaignMap peakaboo11 = new CampaignMap("collectstars11", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 2,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount11,
                            markedBlocks = mb11,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  6
                        int[,] mb3 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 3; y < nrOfBlocks.Y - 3; y++)
                            {
                                mb3[x, y] = 1;
                            }
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 4; y < nrOfBlocks.Y - 4; y++)
                            {
                                mb3[x, y] = 1;
                            }
                        }

                        mb3[0, 0] = 1;
                        mb3[7, 0] = 1;
                        mb3[1, 1] = 1;
                        mb3[6, 1] = 1;
                        mb3[2, 2] = 1;
                        mb3[5, 2] = 1;
                        mb3[2, 6] = 1;
                        mb3[5, 6] = 1;
                        mb3[1, 7] = 1;
                        mb3[6, 7] = 1;
                        mb3[0, 8] = 1;
                        mb3[7, 8] = 1;

                        int[] totalAmount3 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb3[x, y] > 0) totalAmount3[0] += 1;
                            }
                        }

                        CampaignMap peakaboo3 = new CampaignMap("collectstars3", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 25,
                            rndSeed = 3,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount3,
                            markedBlocks = mb3,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  7
                        int[,] mb12 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb12[x, y] = 1;
                            }
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 4; y < nrOfBlocks.Y - 4; y++)
                            {
                                mb12[x, y] = 1;
                            }
                        }

                        int[] totalAmount12 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb12[x, y] > 0) totalAmount12[0] += 1;
                            }
                        }

                        CampaignMap peakaboo12 = new CampaignMap("collectstars12", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 25,
                            rndSeed = 4,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount12,
                            markedBlocks = mb12,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  8
                        int[,] mb4 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 1; x < nrOfBlocks.X - 1; x++)
                        {
                            for (int y = 1; y < nrOfBlocks.Y - 1; y++)
                            {
                                mb4[x, y] = 1;
                            }
                        }
                        for (int x = 2; x < nrOfBlocks.X - 2; x++)
                        {
                            for (int y = 2; y < nrOfBlocks.Y - 2; y++)
                            {
                                mb4[x, y] = 0;
                            }
                        }
                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 3; y < nrOfBlocks.Y - 3; y++)
                            {
                                mb4[x, y] = 1;
                            }
                        }

                        int[] totalAmount4 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb4[x, y] > 0) totalAmount4[0] += 1;
                            }
                        }

                        CampaignMap peakaboo4 = new CampaignMap("collectstars4", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 4,
                            blockTypes = 5,
                            mapObjectiveTotalAmount = totalAmount4,
                            specialBlock = 1, blockHelpMessage = 1000,
                            markedBlocks = mb4,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  9
                        int[,] mb13 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 2; x < nrOfBlocks.X - 5; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb13[x, y] = 1;
                            }
                        }
                        for (int x = 5; x < nrOfBlocks.X - 2; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb13[x, y] = 1;
                            }
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 2; y < nrOfBlocks.Y - 6; y++)
                            {
                                mb13[x, y] = 1;
                            }
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 6; y < nrOfBlocks.Y - 2; y++)
                            {
                                mb13[x, y] = 1;
                            }
                        }

                        int[] totalAmount13 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb13[x, y] > 0) totalAmount13[0] += 1;
                            }
                        }

                        CampaignMap peakaboo13 = new CampaignMap("collectstars13", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 4,
                            blockTypes = 5,
                            mapObjectiveTotalAmount = totalAmount13,
                            specialBlock = 1,
                            markedBlocks = mb13,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  10
                        int[,] mb14 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y - 7; y++)
                            {
                                mb14[x, y] = 1;
                            }
                        }
                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 3; y < nrOfBlocks.Y - 3; y++)
                            {
                                mb14[x, y] = 1;
                            }
                        }
                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y - 7; y++)
                            {
                                mb14[x, y] = 1;
                            }
                        }
                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 7; y < nrOfBlocks.Y; y++)
                            {
                                mb14[x, y] = 1;
                            }
                        }

                        for (int x = 1; x < nrOfBlocks.X - 1; x++)
                        {
                            for (int y = 4; y < nrOfBlocks.Y - 4; y++)
                            {
                                mb14[x, y] = 1;
                            }
                        }

                        mb14[0, 0] = 1;
                        mb14[1, 0] = 1;
                        mb14[6, 0] = 1;
                        mb14[7, 0] = 1;
                        mb14[1, 1] = 1;
                        mb14[6, 1] = 1;
                        mb14[2, 2] = 1;
                        mb14[5, 2] = 1;
                        mb14[2, 6] = 1;
                        mb14[5, 6] = 1;
                        mb14[1, 7] = 1;
                        mb14[6, 7] = 1;
                        mb14[0, 8] = 1;
                        mb14[1, 8] = 1;
                        mb14[6, 8] = 1;
                        mb14[7, 8] = 1;

                        int[] totalAmount14 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb14[x, y] > 0) totalAmount14[0] += 1;
                            }
                        }

                        CampaignMap peakaboo14 = new CampaignMap("collectstars14", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 4,
                            blockTypes = 5,
                            mapObjectiveTotalAmount = totalAmount14,
                            specialBlock = 1,
                            markedBlocks = mb14,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  11
                        int[,] mb5 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb5[0, 0] = 1;
                        mb5[2, 0] = 1;
                        mb5[4, 0] = 1;
                        mb5[6, 0] = 1;
                        mb5[1, 1] = 1;
                        mb5[3, 1] = 1;
                        mb5[5, 1] = 1;
                        mb5[7, 1] = 1;
                        mb5[0, 2] = 1;
                        mb5[2, 2] = 1;
                        mb5[4, 2] = 1;
                        mb5[6, 2] = 1;
                        mb5[1, 3] = 1;
                        mb5[3, 3] = 1;
                        mb5[5, 3] = 1;
                        mb5[7, 3] = 1;
                        mb5[0, 4] = 1;
                        mb5[2, 4] = 1;
                        mb5[4, 4] = 1;
                        mb5[6, 4] = 1;
                        mb5[1, 5] = 1;
                        mb5[3, 5] = 1;
                        mb5[5, 5] = 1;
                        mb5[7, 5] = 1;
                        mb5[0, 6] = 1;
                        mb5[2, 6] = 1;
                        mb5[4, 6] = 1;
                        mb5[6, 6] = 1;
                        mb5[1, 7] = 1;
                        mb5[3, 7] = 1;
                        mb5[5, 7] = 1;
                        mb5[7, 7] = 1;
                        mb5[0, 8] = 1;
                        mb5[2, 8] = 1;
                        mb5[4, 8] = 1;
                        mb5[6, 8] = 1;

                        int[] totalAmount5 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb5[x, y] > 0) totalAmount5[0] += 1;
                            }
                        }

                        CampaignMap peakaboo5 = new CampaignMap("collectstars5", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 5,
                            blockTypes = 5,
                            mapObjectiveTotalAmount = totalAmount5,
                            specialBlock = 1,
                            markedBlocks = mb5,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  12
                        int[,] mb6 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb6[x, y] = 1;
                            }
                        }
                        for (int x = 1; x < nrOfBlocks.X - 1; x++)
                        {
                            for (int y = 1; y < nrOfBlocks.Y - 1; y++)
                            {
                                mb6[x, y] = 0;
                            }
                        }

                        for (int x = 2; x < nrOfBlocks.X - 2; x++)
                        {
                            for (int y = 2; y < nrOfBlocks.Y - 2; y++)
                            {
                                mb6[x, y] = 1;
                            }
                        }
                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 3; y < nrOfBlocks.Y - 3; y++)
                            {
                                mb6[x, y] = 0;
                            }
                        }


                        int[] totalAmount6 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb6[x, y] > 0) totalAmount6[0] += 1;
                            }
                        }

                        CampaignMap peakaboo6 = new CampaignMap("collectstars6", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 5,
                            blockTypes = 6,
                            mapObjectiveTotalAmount = totalAmount6,
                            specialBlock = 1,
                            markedBlocks = mb6,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  13
                        int[,] mb15 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb15[x, y] = 1;
                            }
                        }
                        mb15[1, 1] = 0;
                        mb15[2, 1] = 0;
                        mb15[5, 1] = 0;
                        mb15[6, 1] = 0;

                        mb15[0, 2] = 0;
                        mb15[1, 2] = 0;
                        mb15[6, 2] = 0;
                        mb15[7, 2] = 0;

                        mb15[0, 3] = 0;
                        mb15[7, 3] = 0;

                        mb15[0, 5] = 0;
                        mb15[7, 5] = 0;

                        mb15[0, 6] = 0;
                        mb15[1, 6] = 0;
                        mb15[6, 6] = 0;
                        mb15[7, 6] = 0;

                        mb15[1, 1] = 7;
                        mb15[2, 1] = 7;
                        mb15[5, 1] = 7;
                        mb15[6, 1] = 7;

                        int[] totalAmount15 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb15[x, y] > 0) totalAmount15[0] += 1;
                            }
                        }

                        CampaignMap peakaboo15 = new CampaignMap("collectstars15", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 45,
                            rndSeed = 5,
                            blockTypes = 6,
                            mapObjectiveTotalAmount = totalAmount15,
                            specialBlock = 1,
                            markedBlocks = mb15,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  14
                        int[,] mb16 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb16[x, y] = 1;
                            }
                        }
                        for (int x = 2; x < nrOfBlocks.X - 5; x++)
                        {
                            for (int y = 1; y < nrOfBlocks.Y - 5; y++)
                            {
                                mb16[x, y] = 0;
                            }
                        }

                        for (int x = 5; x < nrOfBlocks.X - 2; x++)
                        {
                            for (int y = 1; y < nrOfBlocks.Y - 5; y++)
                            {
                                mb16[x, y] = 0;
                            }
                        }

                        mb16[1, 6] = 0;
                        mb16[6, 6] = 0;

                        for (int x = 2; x < nrOfBlocks.X - 2; x++)
                        {
                            for (int y = 7; y < nrOfBlocks.Y - 1; y++)
                            {
                                mb16[x, y] = 0;
                            }
                        }
                        int[] totalAmount16 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb16[x, y] > 0) totalAmount16[0] += 1;
                            }
                        }

                        CampaignMap peakaboo16 = new CampaignMap("collectstars16", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 50,
                            rndSeed = 5,
                            blockTypes = 6,
                            mapObjectiveTotalAmount = totalAmount16,
                            specialBlock = 1,
                            markedBlocks = mb16,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  15
                        int[,] mb7 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb7[x, y] = 1;
                            }
                        }

                        int[] totalAmount7 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb7[x, y] > 0) totalAmount7[0] += 1;
                            }
                        }

                        CampaignMap peakaboo7 = new CampaignMap("collectstars7", WinConditions.CollectStars)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 50,
                            rndSeed = 5,
                            blockTypes = 6,
                            mapObjectiveTotalAmount = totalAmount7,
                            specialBlock = 1,
                            markedBlocks = mb7,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  16
                        CampaignMap peakaboo_final = new CampaignMap("collectstars_final", WinConditions.Final)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 7,
                            blockTypes = 5,
                            mapObjectiveTotalAmount = totalAmount7,
                            specialBlock = 1,
                            artifactPiece = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        Global.CampaignMapList[planet] = new CampaignMap[] { peakaboo1, peakaboo9, peakaboo10, peakaboo2, peakaboo11, peakaboo3, peakaboo12, peakaboo4, peakaboo13, peakaboo14, peakaboo5, peakaboo6, peakaboo15, peakaboo16, peakaboo7, peakaboo_final };
                        #endregion Level
                    }
                    else if (planet == 1)
                    {
                        #region Level
                        CampaignPlanets[planet].name = "cover";
                        CampaignPlanets[planet].tilename = "planet_2";
                        CampaignPlanets[planet].medaltilename = "diamond1";
                        CampaignPlanets[planet].medaltint = new Color(179, 60, 19);
                        CampaignPlanets[planet].winConditions = WinConditions.Cover;
                        CampaignPlanets[planet].background = BackgroundEnum.Background_RedPlanet;

                        #region Cover levels
                        //-------------  1
                        Color[,] mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        int[,] mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 2; x < nrOfBlocks.X - 2; x++)
                        {
                            for (int y = 2; y < nrOfBlocks.Y - 2; y++)
                            {
                                mb1[x, y] = 1;
                                mbc1[x, y] = new Color(240, 231, 0);
                            }
                        }
                        mb1[3, 4] = 0;
                        mbc1[3, 4] = new Color(240, 231, 0);
                        mb1[4, 4] = 0;
                        mbc1[4, 4] = new Color(240, 231, 0);

                        CampaignMap cover1 = new CampaignMap("cover1", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 15,
                            rndSeed = 1,
                            tintBlocks = mbc1,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  2
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        mb1[2, 2] = 1;
                        mbc1[2, 2] = new Color(36, 36, 36);
                        mb1[2, 3] = 1;
                        mbc1[2, 3] = new Color(36, 36, 36);
                        mb1[2, 4] = 1;
                        mbc1[2, 4] = new Color(36, 36, 36);

                        mb1[5, 2] = 1;
                        mbc1[5, 2] = new Color(36, 36, 36);
                        mb1[5, 3] = 1;
                        mbc1[5, 3] = new Color(36, 36, 36);
                        mb1[5, 4] = 1;
                        mbc1[5, 4] = new Color(36, 36, 36);

                        for (int x = 2; x < nrOfBlocks.X - 2; x++)
                        {
                            mb1[x, 7] = 2;
                            mbc1[x, 7] = new Color(36, 36, 36);
                        }

                        mb1[2, 3] = 2;
                        mbc1[2, 3] = new Color(36, 36, 36);
                        mb1[5, 3] = 2;
                        mbc1[5, 3] = new Color(36, 36, 36);

                        mb1[1, 6] = 2;
                        mbc1[1, 6] = new Color(36, 36, 36);
                        mb1[6, 6] = 2;
                        mbc1[6, 6] = new Color(36, 36, 36);

                        CampaignMap cover9 = new CampaignMap("cover9", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 1,
                            tintBlocks = mbc1,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  3
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];


                        SetFillBlock(mbc1, mb1, 1, 0, 1, new Color(90, 160, 30));
                        SetFillBlock(mbc1, mb1, 2, 0, 1, new Color(90, 160, 30));

                        SetFillBlock(mbc1, mb1, 2, 1, 1, new Color(70, 120, 20));
                        SetFillBlock(mbc1, mb1, 3, 1, 1, new Color(90, 160, 30));
                        SetFillBlock(mbc1, mb1, 6, 1, 1, new Color(90, 60, 20));

                        SetFillBlock(mbc1, mb1, 2, 2, 1, new Color(70, 120, 20));
                        SetFillBlock(mbc1, mb1, 3, 2, 1, new Color(70, 120, 20));
                        SetFillBlock(mbc1, mb1, 5, 2, 1, new Color(90, 60, 20));
                        SetFillBlock(mbc1, mb1, 6, 2, 1, new Color(90, 60, 20));

                        SetFillBlock(mbc1, mb1, 4, 3, 1, new Color(90, 60, 20));

                        SetFillBlock(mbc1, mb1, 3, 4, 1, new Color(90, 60, 20));

                        SetFillBlock(mbc1, mb1, 3, 5, 1, new Color(90, 60, 20));
                        SetFillBlock(mbc1, mb1, 4, 5, 1, new Color(90, 60, 20));

                        SetFillBlock(mbc1, mb1, 1, 6, 1, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 2, 6, 1, new Color(90, 60, 20));
                        SetFillBlock(mbc1, mb1, 5, 6, 1, new Color(90, 60, 20));
                        SetFillBlock(mbc1, mb1, 6, 6, 1, new Color(160, 30, 30));

                        SetFillBlock(mbc1, mb1, 0, 7, 1, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 1, 7, 2, new Color(200, 60, 60));
                        SetFillBlock(mbc1, mb1, 2, 7, 1, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 5, 7, 1, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 6, 7, 2, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 7, 7, 1, new Color(200, 60, 60));

                        SetFillBlock(mbc1, mb1, 1, 8, 1, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 6, 8, 1, new Color(160, 30, 30));

                        CampaignMap cover10 = new CampaignMap("cover10", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 1,
                            tintBlocks = mbc1,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };


                        //-------------  4
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 1; y < nrOfBlocks.Y - 1; y++)
                            {
                                mb1[x, y] = 2;
                                mbc1[x, y] = new Color(240, 146, 0);
                            }
                        }

                        for (int x = 1; x < nrOfBlocks.X - 1; x++)
                        {
                            for (int y = 3; y < nrOfBlocks.Y - 3; y++)
                            {
                                mb1[x, y] = 2;
                                mbc1[x, y] = new Color(240, 146, 0);
                            }
                        }

                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 3; y < nrOfBlocks.Y - 3; y++)
                            {
                                mb1[x, y] = 1;
                                mbc1[x, y] = new Color(240, 146, 0);
                            }
                        }

                        CampaignMap cover2 = new CampaignMap("cover2", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 1,
                            tintBlocks = mbc1,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  5
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 2; x < nrOfBlocks.X - 2; x++)
                        {
                            for (int y = 2; y < nrOfBlocks.Y - 4; y++)
                            {
                                mb1[x, y] = 1;
                                mbc1[x, y] = new Color(90, 160, 30);
                            }
                        }
                        mb1[1, 3] = 1;
                        mbc1[1, 3] = new Color(90, 160, 30);

                        mb1[3, 1] = 1;
                        mbc1[3, 1] = new Color(90, 160, 30);

                        mb1[6, 3] = 1;
                        mbc1[6, 3] = new Color(90, 160, 30);


                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 5; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = 2;
                                mbc1[x, y] = new Color(107, 61, 17);
                            }
                        }
                        mb1[2, 8] = 2;
                        mbc1[2, 8] = new Color(63, 84, 0);
                        mb1[5, 8] = 2;
                        mbc1[5, 8] = new Color(63, 84, 0);

                        mb1[2, 8] = 2;
                        mbc1[0, 8] = new Color(63, 84, 0);

                        mb1[0, 8] = 1;
                        mbc1[1, 8] = new Color(63, 84, 0);

                        mb1[1, 8] = 1;
                        mbc1[6, 8] = new Color(63, 84, 0);

                        mb1[6, 8] = 1;
                        mbc1[7, 8] = new Color(63, 84, 0);

                        mb1[7, 8] = 1;
                        CampaignMap cover3 = new CampaignMap("cover3", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 3,
                            tintBlocks = mbc1,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  6
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 2; x < nrOfBlocks.X - 2; x++)
                        {
                            for (int y = 2; y < nrOfBlocks.Y - 3; y++)
                            {
                                mb1[x, y] = 2;
                                mbc1[x, y] = new Color(190, 0, 0);
                            }
                        }
                        mb1[1, 3] = 2;
                        mbc1[1, 3] = new Color(190, 0, 0);
                        mb1[6, 3] = 2;
                        mbc1[6, 3] = new Color(190, 0, 0);

                        mb1[0, 3] = 1;
                        mbc1[0, 3] = new Color(240, 0, 0);

                        mb1[1, 2] = 1;
                        mbc1[1, 2] = new Color(240, 0, 0);
                        mb1[1, 4] = 1;
                        mbc1[1, 4] = new Color(240, 0, 0);

                        mb1[2, 1] = 1;
                        mbc1[2, 1] = new Color(240, 0, 0);
                        mb1[2, 5] = 1;
                        mbc1[2, 5] = new Color(240, 0, 0);

                        mb1[3, 2] = 1;
                        mbc1[3, 2] = new Color(240, 0, 0);
                        mb1[3, 6] = 1;
                        mbc1[3, 6] = new Color(240, 0, 0);

                        mb1[4, 2] = 1;
                        mbc1[4, 2] = new Color(240, 0, 0);
                        mb1[4, 6] = 1;
                        mbc1[4, 6] = new Color(240, 0, 0);

                        mb1[5, 1] = 1;
                        mbc1[5, 1] = new Color(240, 0, 0);
                        mb1[5, 5] = 1;
                        mbc1[5, 5] = new Color(240, 0, 0);

                        mb1[6, 2] = 1;
                        mbc1[6, 2] = new Color(240, 0, 0);
                        mb1[6, 4] = 1;
                        mbc1[6, 4] = new Color(240, 0, 0);

                        mb1[7, 3] = 1;
                        mbc1[7, 3] = new Color(240, 0, 0);

                        CampaignMap cover4 = new CampaignMap("cover4", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 25,
                            rndSeed = 1,
                            tintBlocks = mbc1,
                            markedBlocks = mb1,
                            blockTypes = 4,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  7
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int y = 0; y < nrOfBlocks.Y; y++)
                        {
                            SetFillBlock(mbc1, mb1, 0, y, 1, new Color(70, 110, 190));
                        }
                        SetFillBlock(mbc1, mb1, 1, 0, 1, new Color(70, 110, 190));
                        SetFillBlock(mbc1, mb1, 1, 3, 1, new Color(70, 110, 190));
                        SetFillBlock(mbc1, mb1, 1, 4, 1, new Color(70, 110, 190));
                        SetFillBlock(mbc1, mb1, 2, 3, 1, new Color(70, 110, 190));
                        SetFillBlock(mbc1, mb1, 2, 4, 1, new Color(70, 110, 190));
                        SetFillBlock(mbc1, mb1, 3, 4, 1, new Color(70, 110, 190));
                        SetFillBlock(mbc1, mb1, 5, 3, 1, new Color(70, 110, 190));

                        for (int x = 5; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 4; y < 7; y++)
                            {
                                SetFillBlock(mbc1, mb1, x, y, 1, new Color(70, 110, 190));
                            }
                        }
                        SetFillBlock(mbc1, mb1, 5, 6, 0, Color.Black);

                        for (int y = 1; y < nrOfBlocks.Y - 2; y++)
                        {
                            SetFillBlock(mbc1, mb1, 4, y, 2, new Color(36, 36, 36));
                        }

                        SetFillBlock(mbc1, mb1, 1, 6, 2, new Color(36, 36, 36));
                        SetFillBlock(mbc1, mb1, 2, 5, 2, new Color(36, 36, 36));
                        SetFillBlock(mbc1, mb1, 2, 7, 2, new Color(36, 36, 36));
                        SetFillBlock(mbc1, mb1, 3, 5, 2, new Color(36, 36, 36));
                        SetFillBlock(mbc1, mb1, 3, 7, 2, new Color(36, 36, 36));

                        SetFillBlock(mbc1, mb1, 2, 6, 1, new Color(64, 64, 64));
                        SetFillBlock(mbc1, mb1, 3, 6, 1, new Color(64, 64, 64));

                        SetFillBlock(mbc1, mb1, 5, 1, 1, new Color(36, 36, 36));
                        SetFillBlock(mbc1, mb1, 6, 2, 1, new Color(36, 36, 36));
                        SetFillBlock(mbc1, mb1, 7, 1, 1, new Color(36, 36, 36));
                        
                        CampaignMap cover11 = new CampaignMap("cover11", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 1,
                            tintBlocks = mbc1,
                            markedBlocks = mb1,
                            blockTypes = 4,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  8
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 3; x < 5; x++)
                        {
                            for (int y = 0; y < 3; y++)
                            {
                                SetFillBlock(mbc1, mb1, x, y, 2, new Color(160, 30, 30));
                            }
                        }
                        for (int x = 3; x < 5; x++)
                        {
                            for (int y = 3; y < 5; y++)
                            {
                                SetFillBlock(mbc1, mb1, x, y, 2, new Color(100, 20, 20));
                            }
                        }
                        SetFillBlock(mbc1, mb1, 2, 1, 2, new Color(220, 100, 100));
                        SetFillBlock(mbc1, mb1, 5, 1, 2, new Color(220, 100, 100));

                        SetFillBlock(mbc1, mb1, 1, 2, 2, new Color(220, 100, 100));
                        SetFillBlock(mbc1, mb1, 6, 2, 2, new Color(220, 100, 100));

                        SetFillBlock(mbc1, mb1, 2, 2, 2, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 5, 2, 2, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 1, 3, 2, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 2, 3, 2, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 5, 3, 2, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 6, 3, 2, new Color(160, 30, 30));

                        SetFillBlock(mbc1, mb1, 2, 4, 2, new Color(100, 20, 20));
                        SetFillBlock(mbc1, mb1, 5, 4, 2, new Color(100, 20, 20));

                        for (int x = 3; x < 5; x++)
                        {
                            for (int y = 5; y < 8; y++)
                            {
                                SetFillBlock(mbc1, mb1, x, y, 1, new Color(90, 160, 30));
                            }
                        }
                        SetFillBlock(mbc1, mb1, 1, 5, 1, new Color(90, 160, 30));
                        SetFillBlock(mbc1, mb1, 6, 5, 1, new Color(90, 160, 30));

                        SetFillBlock(mbc1, mb1, 2, 7, 1, new Color(90, 160, 30));
                        SetFillBlock(mbc1, mb1, 5, 7, 1, new Color(90, 160, 30));

                        SetFillBlock(mbc1, mb1, 2, 6, 1, new Color(150, 220, 100));
                        SetFillBlock(mbc1, mb1, 5, 6, 1, new Color(150, 220, 100));

                        SetFillBlock(mbc1, mb1, 1, 6, 1, new Color(70, 120, 20));
                        SetFillBlock(mbc1, mb1, 6, 6, 1, new Color(70, 120, 20));

                        SetFillBlock(mbc1, mb1, 3, 8, 1, new Color(70, 120, 20));
                        SetFillBlock(mbc1, mb1, 4, 8, 1, new Color(70, 120, 20));


                        CampaignMap cover12 = new CampaignMap("cover12", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 1,
                            tintBlocks = mbc1,
                            markedBlocks = mb1,
                            blockTypes = 4,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  9
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                SetFillBlock(mbc1, mb1, x, y, 1, new Color(149,179,215));
                            }
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            int y = 1;
                            switch (x)
                            {
                                case 1: case 4: case 7:
                                    y++;
                                    break;
                                case 2: case 3:
                                    y += 2;
                                    break;
                            }
                            SetFillBlock(mbc1, mb1, x, y, 1, new Color(160, 30, 30));
                            SetFillBlock(mbc1, mb1, x, y + 1, 1, new Color(240, 140, 0));
                            SetFillBlock(mbc1, mb1, x, y + 2, 1, new Color(240, 230, 0));
                            SetFillBlock(mbc1, mb1, x, y + 3, 1, new Color(90, 160, 30));
                            SetFillBlock(mbc1, mb1, x, y + 4, 1, new Color(40, 80, 230));
                            SetFillBlock(mbc1, mb1, x, y + 5, 1, new Color(140, 30, 230));
                        }

                        CampaignMap cover13 = new CampaignMap("cover13", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35, 
                            rndSeed = 1,
                            tintBlocks = mbc1,
                            markedBlocks = mb1, 
                            blockTypes = 4,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  10
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 1; x < nrOfBlocks.X - 1; x++)
                        {
                            for (int y = 1; y < nrOfBlocks.Y - 2; y++)
                            {
                                mb1[x, y] = 2;
                                mbc1[x, y] = new Color(255, 234, 1);
                            }
                        }

                        for (int y = 2; y < nrOfBlocks.Y - 3; y++)
                        {
                            int x = 0;
                            mb1[x, y] = 1;
                            mbc1[x, y] = new Color(255, 234, 1);
                        }
                        for (int y = 2; y < nrOfBlocks.Y - 3; y++)
                        {
                            int x = 7;
                            mb1[x, y] = 1;
                            mbc1[x, y] = new Color(255, 234, 1);
                        }
                        for (int x = 2; x < nrOfBlocks.X - 2; x++)
                        {
                            int y = 0;
                            mb1[x, y] = 1;
                            mbc1[x, y] = new Color(255, 234, 1);
                        }
                        for (int x = 2; x < nrOfBlocks.X - 2; x++)
                        {
                            int y = 7;
                            mb1[x, y] = 1;
                            mbc1[x, y] = new Color(255, 234, 1);
                        }

                        mbc1[2, 2] = new Color(36, 36, 36);
                        mbc1[5, 2] = new Color(36, 36, 36);

                        mbc1[2, 3] = new Color(36, 36, 36);
                        mbc1[5, 3] = new Color(36, 36, 36);

                        mbc1[1, 5] = new Color(36, 36, 36);
                        mbc1[6, 5] = new Color(36, 36, 36);

                        mbc1[2, 6] = new Color(36, 36, 36);
                        mbc1[3, 6] = new Color(36, 36, 36);
                        mbc1[4, 6] = new Color(36, 36, 36);
                        mbc1[5, 6] = new Color(36, 36, 36);

                        CampaignMap cover5 = new CampaignMap("cover5", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 2,
                            tintBlocks = mbc1,
                            markedBlocks = mb1,
                            blockTypes = 4,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  11
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            SetFillBlock(mbc1, mb1, x, 0, 1, new Color(0, 50, 100));
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            SetFillBlock(mbc1, mb1, x, 1, 1, new Color(50, 70, 150));
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            SetFillBlock(mbc1, mb1, x, 2, 1, new Color(120, 60, 140));
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            SetFillBlock(mbc1, mb1, x, 3, 1, new Color(230, 100, 60));
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            SetFillBlock(mbc1, mb1, x, 4, 1, new Color(255, 160, 40));
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            SetFillBlock(mbc1, mb1, x, 5, 1, new Color(255, 220, 100));
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            SetFillBlock(mbc1, mb1, x, 6, 1, new Color(255, 250, 100));
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            SetFillBlock(mbc1, mb1, x, 7, 1, new Color(64, 64, 64));
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            SetFillBlock(mbc1, mb1, x, 8, 2, new Color(36, 36, 36));
                        }

                        SetFillBlock(mbc1, mb1, 6, 3, 1, new Color(64, 64, 64));

                        SetFillBlock(mbc1, mb1, 2, 4, 1, new Color(64, 64, 64));
                        SetFillBlock(mbc1, mb1, 6, 4, 1, new Color(64, 64, 64));

                        SetFillBlock(mbc1, mb1, 2, 5, 1, new Color(64, 64, 64));
                        SetFillBlock(mbc1, mb1, 5, 5, 1, new Color(64, 64, 64));
                        SetFillBlock(mbc1, mb1, 6, 5, 1, new Color(64, 64, 64));

                        SetFillBlock(mbc1, mb1, 1, 6, 1, new Color(64, 64, 64));
                        SetFillBlock(mbc1, mb1, 2, 6, 1, new Color(36, 36, 36));
                        SetFillBlock(mbc1, mb1, 3, 6, 1, new Color(64, 64, 64));
                        SetFillBlock(mbc1, mb1, 5, 6, 1, new Color(64, 64, 64));
                        SetFillBlock(mbc1, mb1, 6, 6, 1, new Color(36, 36, 36));

                        SetFillBlock(mbc1, mb1, 2, 7, 1, new Color(36, 36, 36));
                        SetFillBlock(mbc1, mb1, 5, 7, 1, new Color(36, 36, 36));
                        SetFillBlock(mbc1, mb1, 6, 7, 1, new Color(36, 36, 36));

                        CampaignMap cover14 = new CampaignMap("cover14", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 3,
                            tintBlocks = mbc1,
                            markedBlocks = mb1, 
                            blockTypes = 4,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  12
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = 1;
                                mbc1[x, y] = new Color(74, 207, 228);
                            }
                        }

                        for (int y = 1; y < nrOfBlocks.Y; y++)
                        {
                            int x = 1;
                            mb1[x, y] = 2;
                            mbc1[x, y] = new Color(90, 160, 30);
                        }

                        mb1[0, 2] = 2;
                        mbc1[0, 2] = new Color(218, 0, 66);

                        mbc1[1, 1] = new Color(218, 0, 66);
                        mbc1[1, 2] = new Color(237, 244, 0);
                        mbc1[1, 3] = new Color(218, 0, 66);

                        mb1[2, 2] = 2;
                        mbc1[2, 2] = new Color(218, 0, 66);

                        for (int y = 4; y < nrOfBlocks.Y; y++)
                        {
                            int x = 4;
                            mb1[x, y] = 2;
                            mbc1[x, y] = new Color(90, 160, 30);
                        }

                        mb1[3, 5] = 2;
                        mbc1[3, 5] = new Color(218, 0, 66);

                        mbc1[4, 4] = new Color(218, 0, 66);
                        mbc1[4, 5] = new Color(237, 244, 0);
                        mbc1[4, 6] = new Color(218, 0, 66);

                        mb1[5, 5] = 2;
                        mbc1[5, 5] = new Color(218, 0, 66);

                        for (int y = 0; y < nrOfBlocks.Y; y++)
                        {
                            int x = 6;
                            mb1[x, y] = 2;
                            mbc1[x, y] = new Color(90, 160, 30);
                        }

                        mb1[5, 1] = 2;
                        mbc1[5, 1] = new Color(218, 0, 66);

                        mbc1[6, 0] = new Color(218, 0, 66);
                        mbc1[6, 1] = new Color(237, 244, 0);
                        mbc1[6, 2] = new Color(218, 0, 66);

                        mb1[7, 1] = 2;
                        mbc1[7, 1] = new Color(218, 0, 66);

                        CampaignMap cover6 = new CampaignMap("cover6", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 42,
                            rndSeed = 4,
                            tintBlocks = mbc1,
                            markedBlocks = mb1, 
                            blockTypes = 4,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  13
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mbc1[x, y] = new Color(74, 207, 228);
                                mb1[x, y] = 1;
                            }
                        }

                        for (int x = 1; x < nrOfBlocks.X - 1; x++)
                        {
                            for (int y = 5; y < nrOfBlocks.Y - 1; y++)
                            {
                                mbc1[x, y] = new Color(208, 20, 24);
                                mb1[x, y] = 2;
                            }
                        }

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 4; y < nrOfBlocks.Y - 4; y++)
                            {
                                mbc1[x, y] = new Color(39, 39, 39);
                                mb1[x, y] = 2;
                            }
                        }

                        for (int x = 1; x < nrOfBlocks.X - 1; x++)
                        {
                            for (int y = 3; y < nrOfBlocks.Y - 5; y++)
                            {
                                mbc1[x, y] = new Color(39, 39, 39);
                                mb1[x, y] = 2;
                            }
                        }

                        for (int x = 2; x < nrOfBlocks.X - 2; x++)
                        {
                            for (int y = 2; y < nrOfBlocks.Y - 6; y++)
                            {
                                mbc1[x, y] = new Color(39, 39, 39);
                                mb1[x, y] = 2;
                            }
                        }
                        mbc1[4, 1] = new Color(39, 39, 39);
                        mb1[4, 1] = 2;

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 8; y < nrOfBlocks.Y; y++)
                            {
                                mbc1[x, y] = new Color(46, 98, 0);
                                mb1[x, y] = 2;
                            }
                        }

                        mbc1[3, 6] = new Color(94, 56, 26);
                        mb1[3, 6] = 1;
                        mbc1[3, 7] = new Color(94, 56, 26);
                        mb1[3, 7] = 1;
                        mbc1[5, 6] = new Color(94, 56, 26);
                        mb1[5, 6] = 1;

                        CampaignMap cover7 = new CampaignMap("cover7", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 45,
                            rndSeed = 2,
                            tintBlocks = mbc1,
                            markedBlocks = mb1,
                            blockTypes = 5,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  14
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y - 2; y++)
                            {
                                SetFillBlock(mbc1, mb1, x, y, 1, new Color(130, 230, 240));
                            }
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            SetFillBlock(mbc1, mb1, x, 8, 2, new Color(255, 220, 100));
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            SetFillBlock(mbc1, mb1, x, 7, 2, new Color(240, 140, 0));
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            SetFillBlock(mbc1, mb1, x, 1, 2, new Color(200, 240, 240));
                        }

                        SetFillBlock(mbc1, mb1, 6, 0, 2, new Color(200, 240, 240));
                        SetFillBlock(mbc1, mb1, 7, 0, 2, new Color(200, 240, 240));


                        SetFillBlock(mbc1, mb1, 0, 2, 2, new Color(200, 240, 240));
                        SetFillBlock(mbc1, mb1, 2, 2, 2, new Color(200, 240, 240));

                        for (int x = 3; x < 5; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y - 1; y++)
                            {
                                SetFillBlock(mbc1, mb1, x, y, 2, new Color(90, 160, 30));
                            }
                        }
                        SetFillBlock(mbc1, mb1, 1, 2, 2, new Color(90, 160, 30));
                        SetFillBlock(mbc1, mb1, 1, 3, 2, new Color(90, 160, 30));

                        SetFillBlock(mbc1, mb1, 2, 4, 2, new Color(90, 160, 30));

                        SetFillBlock(mbc1, mb1, 6, 3, 2, new Color(90, 160, 30));
                        SetFillBlock(mbc1, mb1, 6, 4, 2, new Color(90, 160, 30));

                        SetFillBlock(mbc1, mb1, 5, 5, 2, new Color(90, 160, 30));


                        SetFillBlock(mbc1, mb1, 1, 4, 2, new Color(46, 98, 0));
                        SetFillBlock(mbc1, mb1, 6, 5, 2, new Color(46, 98, 0));

                        SetFillBlock(mbc1, mb1, 3, 8, 2, new Color(46, 98, 0));
                        SetFillBlock(mbc1, mb1, 4, 8, 2, new Color(46, 98, 0));

                        CampaignMap cover15 = new CampaignMap("cover15", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 53,
                            rndSeed = 4,
                            tintBlocks = mbc1,
                            markedBlocks = mb1, 
                            blockTypes = 5,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  15
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y - 1; y++)
                            {
                                SetFillBlock(mbc1, mb1, x, y, 2, new Color(220, 100, 100));
                            }
                        }
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            SetFillBlock(mbc1, mb1, x, 8, 2, new Color(130, 230, 240));
                        }


                        SetFillBlock(mbc1, mb1, 0, 0, 2, new Color(130, 230, 240));
                        SetFillBlock(mbc1, mb1, 7, 0, 2, new Color(130, 230, 240));
                        SetFillBlock(mbc1, mb1, 0, 7, 2, new Color(130, 230, 240));
                        SetFillBlock(mbc1, mb1, 7, 7, 2, new Color(130, 230, 240));


                        for (int x = 1; x < nrOfBlocks.X - 1; x++)
                        {
                            for (int y = 1; y < nrOfBlocks.Y - 2; y++)
                            {
                                SetFillBlock(mbc1, mb1, x, y, 2, new Color(160, 30, 30));
                            }
                        }

                        SetFillBlock(mbc1, mb1, 0, 3, 2, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 0, 4, 2, new Color(160, 30, 30));

                        SetFillBlock(mbc1, mb1, 3, 0, 2, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 4, 0, 2, new Color(160, 30, 30));

                        SetFillBlock(mbc1, mb1, 7, 3, 2, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 7, 4, 2, new Color(160, 30, 30));

                        SetFillBlock(mbc1, mb1, 3, 7, 2, new Color(160, 30, 30));
                        SetFillBlock(mbc1, mb1, 4, 7, 2, new Color(160, 30, 30));

                        SetFillBlock(mbc1, mb1, 1, 1, 2, new Color(100, 20, 20));
                        SetFillBlock(mbc1, mb1, 6, 1, 2, new Color(100, 20, 20));
                        SetFillBlock(mbc1, mb1, 1, 6, 2, new Color(100, 20, 20));
                        SetFillBlock(mbc1, mb1, 6, 6, 2, new Color(100, 20, 20));

                        for (int x = 3; x < 5; x++)
                        {
                            for (int y = 2; y < nrOfBlocks.Y - 3; y++)
                            {
                                SetFillBlock(mbc1, mb1, x, y, 2, new Color(100, 20, 20));
                            }
                        }
                        for (int x = 2; x < 6; x++)
                        {
                            for (int y = 3; y < nrOfBlocks.Y - 4; y++)
                            {
                                SetFillBlock(mbc1, mb1, x, y, 2, new Color(100, 20, 20));
                            }
                        }

                        for (int x = 3; x < 5; x++)
                        {
                            for (int y = 3; y < nrOfBlocks.Y - 4; y++)
                            {
                                SetFillBlock(mbc1, mb1, x, y, 2, new Color(255, 255, 0));
                            }
                        }

                        SetFillBlock(mbc1, mb1, 3, 8, 2, new Color(90, 160, 30));
                        SetFillBlock(mbc1, mb1, 4, 8, 2, new Color(90, 160, 30));

                        CampaignMap cover16 = new CampaignMap("cover16", WinConditions.Cover)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 60,
                            rndSeed = 5,
                            tintBlocks = mbc1,
                            markedBlocks = mb1,
                            blockTypes = 5,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  16
                        mbc1 = new Color[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        CampaignMap cover_final = new CampaignMap("cover_final", WinConditions.Final)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 5,
                            tintBlocks = mbc1,
                            markedBlocks = mb1,
                            blockTypes = 5,
                            artifactPiece = 2,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };
                        #endregion
                        Global.CampaignMapList[planet] = new CampaignMap[] { cover1, cover9, cover10, cover2, cover3, cover4, cover11, cover12, cover13, cover5, cover14, cover6, cover7, cover15, cover16, cover_final };
                        #endregion
                    }
                    else if (planet == 2)
                    {
                        #region Level
                        CampaignPlanets[planet].name = "collectcolor";
                        CampaignPlanets[planet].tilename = "planet_1";
                        CampaignPlanets[planet].medaltilename = "diamond1";
                        CampaignPlanets[planet].medaltint = new Color(184, 142, 14);
                        CampaignPlanets[planet].winConditions = WinConditions.CollectColor;
                        CampaignPlanets[planet].background = BackgroundEnum.Background_GreenField;

                        #region Collect color levels

                        //-------------  1
                        int[,] mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        int[] totalAmount1 = new int[3] { 60, 60, 60 };//cake color, chocolate color, cream color
                        int[] blockType1 = new int[3] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor };
                        CampaignMap cake1 = new CampaignMap("collectcolor1", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 1,
                            blockTypes = 3,
                            mapObjectiveBlockType = blockType1,
                            mapObjectiveTotalAmount = totalAmount1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  2
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[4, 4] = 1;

                        int[] totalAmount9 = new int[3] { 80, 80, 80 };
                        int[] blockType9 = new int[3] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor };
                        CampaignMap cake9 = new CampaignMap("collectcolor9", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 3,
                            blockTypes = 3,
                            mapObjectiveBlockType = blockType9,
                            mapObjectiveTotalAmount = totalAmount9,
                            blockHelpMessage = -5, //"match"
                            lockedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  3
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[5, 4] = 1;
                        mb1[2, 4] = 1;

                        int[] totalAmount2 = new int[3] { 90, 90, 90 };
                        int[] blockType2 = new int[3] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor };
                        CampaignMap cake2 = new CampaignMap("collectcolor2", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 3,
                            blockTypes = 3,
                            mapObjectiveBlockType = blockType2,
                            mapObjectiveTotalAmount = totalAmount2,
                            lockedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  4
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 2] = 1;
                        mb1[5, 4] = 1;
                        mb1[2, 6] = 1;

                        int[] totalAmount10 = new int[3] { 100, 100, 100 };
                        int[] blockType10 = new int[3] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor };
                        CampaignMap cake10 = new CampaignMap("collectcolor10", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 45,
                            rndSeed = 3,
                            blockTypes = 3,
                            mapObjectiveBlockType = blockType10,
                            mapObjectiveTotalAmount = totalAmount10,
                            lockedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };
                        //-------------  5
                        int[] totalAmount3 = new int[4] { 60, 60, 60, 60 };
                        int[] blockType3 = new int[4] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor, (int)Blocks.BlockType.MarzipanColor };
                        CampaignMap cake3 = new CampaignMap("collectcolor3", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 50,
                            rndSeed = 1,
                            blockTypes = 4,
                            mapObjectiveBlockType = blockType3,
                            mapObjectiveTotalAmount = totalAmount3,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  6
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 6] = 1;

                        int[] totalAmount11 = new int[4] { 70, 70, 70, 70 };
                        int[] blockType11 = new int[4] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor, (int)Blocks.BlockType.MarzipanColor };
                        CampaignMap cake11 = new CampaignMap("collectcolor11", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 55,
                            rndSeed = 1,
                            blockTypes = 4,
                            mapObjectiveBlockType = blockType11,
                            mapObjectiveTotalAmount = totalAmount11,
                            lockedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };
                        
                        //-------------  7
                        int[] totalAmount4 = new int[4] { 85, 85, 85, 85 };
                        int[] blockType4 = new int[4] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor, (int)Blocks.BlockType.MarzipanColor };
                        CampaignMap cake4 = new CampaignMap("collectcolor4", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 60,
                            rndSeed = 1,
                            blockTypes = 4,
                            mapObjectiveBlockType = blockType4,
                            mapObjectiveTotalAmount = totalAmount4,
                            specialBlock = 1, blockHelpMessage = 1000,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  8
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[5, 4] = 1;
                        mb1[2, 4] = 1;

                        int[] totalAmount12 = new int[4] { 90, 90, 90, 90 };
                        int[] blockType12 = new int[4] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor, (int)Blocks.BlockType.MarzipanColor };
                        CampaignMap cake12 = new CampaignMap("collectcolor12", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 65,
                            rndSeed = 1,
                            blockTypes = 4,
                            mapObjectiveBlockType = blockType12,
                            mapObjectiveTotalAmount = totalAmount12,
                            lockedBlocks = mb1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  9
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 2] = 1;
                        mb1[5, 4] = 1;
                        mb1[2, 6] = 1;

                        int[] totalAmount5 = new int[4] { 95, 95, 95, 95 };
                        int[] blockType5 = new int[4] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor, (int)Blocks.BlockType.MarzipanColor };
                        CampaignMap cake5 = new CampaignMap("collectcolor5", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 70,
                            rndSeed = 3,
                            blockTypes = 4,
                            mapObjectiveBlockType = blockType5,
                            mapObjectiveTotalAmount = totalAmount5,
                            lockedBlocks = mb1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  10
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 2] = 1;
                        mb1[5, 2] = 1;
                        mb1[2, 6] = 1;
                        mb1[5, 6] = 1;

                        int[] totalAmount13 = new int[4] { 100, 100, 100, 100 };
                        int[] blockType13 = new int[4] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor, (int)Blocks.BlockType.MarzipanColor };
                        CampaignMap cake13 = new CampaignMap("collectcolor13", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 75,
                            rndSeed = 1,
                            blockTypes = 4,
                            mapObjectiveBlockType = blockType13,
                            mapObjectiveTotalAmount = totalAmount13,
                            lockedBlocks = mb1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  11
                        int[] totalAmount6 = new int[5] { 75, 75, 75, 75, 75 };
                        int[] blockType6 = new int[5] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor, (int)Blocks.BlockType.MarzipanColor, (int)Blocks.BlockType.NougatColor };
                        CampaignMap cake6 = new CampaignMap("collectcolor6", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 80,
                            rndSeed = 1,
                            blockTypes = 5,
                            mapObjectiveBlockType = blockType6,
                            mapObjectiveTotalAmount = totalAmount6,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  12
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[5, 4] = 1;
                        mb1[2, 4] = 1;

                        int[] totalAmount14 = new int[5] { 80, 80, 80, 80, 80 };
                        int[] blockType14 = new int[5] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor, (int)Blocks.BlockType.MarzipanColor, (int)Blocks.BlockType.NougatColor };
                        CampaignMap cake14 = new CampaignMap("collectcolor14", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 85,
                            rndSeed = 1,
                            blockTypes = 5,
                            mapObjectiveBlockType = blockType14,
                            mapObjectiveTotalAmount = totalAmount14,
                            lockedBlocks = mb1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  13
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 2] = 1;
                        mb1[5, 4] = 1;
                        mb1[2, 6] = 1;

                        int[] totalAmount15 = new int[5] { 80, 80, 80, 80, 80 };
                        int[] blockType15 = new int[5] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor, (int)Blocks.BlockType.MarzipanColor, (int)Blocks.BlockType.NougatColor };
                        CampaignMap cake15 = new CampaignMap("collectcolor15", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 85,
                            rndSeed = 1,
                            blockTypes = 5,
                            mapObjectiveBlockType = blockType15,
                            mapObjectiveTotalAmount = totalAmount15,
                            lockedBlocks = mb1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  14
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 2] = 1;
                        mb1[5, 2] = 1;
                        mb1[2, 6] = 1;
                        mb1[5, 6] = 1;

                        int[] totalAmount7 = new int[5] { 90, 90, 90, 90, 90 };
                        int[] blockType7 = new int[5] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor, (int)Blocks.BlockType.MarzipanColor, (int)Blocks.BlockType.NougatColor };
                        CampaignMap cake7 = new CampaignMap("collectcolor7", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 90,
                            rndSeed = 1,
                            blockTypes = 5,
                            mapObjectiveBlockType = blockType7,
                            mapObjectiveTotalAmount = totalAmount7,
                            lockedBlocks = mb1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  15
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[0, 0] = 1;
                        mb1[7, 0] = 1;
                        mb1[2, 4] = 1;
                        mb1[5, 4] = 1;
                        mb1[0, 8] = 1;
                        mb1[7, 8] = 1;
                        
                        int[] totalAmount16 = new int[5] { 90, 90, 90, 90, 90 };
                        int[] blockType16 = new int[5] { (int)Blocks.BlockType.CakeColor, (int)Blocks.BlockType.ChocolateColor, (int)Blocks.BlockType.CreamColor, (int)Blocks.BlockType.MarzipanColor, (int)Blocks.BlockType.NougatColor };
                        CampaignMap cake16 = new CampaignMap("collectcolor16", WinConditions.CollectColor)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 100,
                            rndSeed = 1,
                            blockTypes = 5,
                            mapObjectiveBlockType = blockType16,
                            mapObjectiveTotalAmount = totalAmount16,
                            lockedBlocks = mb1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  16
                        CampaignMap cake_final = new CampaignMap("collectcolor_final", WinConditions.Final)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 6,
                            blockTypes = 5,
                            mapObjectiveTotalAmount = totalAmount16,
                            specialBlock = 1,
                            artifactPiece = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };
                        #endregion
                        Global.CampaignMapList[planet] = new CampaignMap[] { cake1, cake9, cake2, cake10, cake3, cake11, cake4, cake12, cake5, cake13, cake6, cake14, cake15, cake7, cake16, cake_final };
                        #endregion
                    }
                    else if (planet == 3)
                    {
                        #region Level
                        CampaignPlanets[planet].name = "collectscore";
                        CampaignPlanets[planet].tilename = "planet_7";
                        CampaignPlanets[planet].medaltilename = "diamond1";
                        CampaignPlanets[planet].medaltint = new Color(92, 169, 29);
                        CampaignPlanets[planet].winConditions = WinConditions.CollectScore;
                        CampaignPlanets[planet].socialPointsRequired = scorePlanet_socialPoints;
                        CampaignPlanets[planet].background = BackgroundEnum.Background_GreenSwamp;

                        #region Collect score levels

                        //-------------  1
                        int[] totalAmount1 = new int[1] { 1000 };//1000 score
                        int[,] mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        CampaignMap collectscore1 = new CampaignMap("collectscore1", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 1,
                            blockTypes = 3,
                            mapObjectiveTotalAmount = totalAmount1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  2
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[4, 4] = 1;
                        CampaignMap collectscore2 = new CampaignMap("collectscore2", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 2,
                            blockTypes = 3,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  3
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[5, 4] = 1;
                        mb1[2, 4] = 1;
                        CampaignMap collectscore3 = new CampaignMap("collectscore3", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 3,
                            blockTypes = 3,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  4
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 2] = 1;
                        mb1[5, 4] = 1;
                        mb1[2, 6] = 1;
                        CampaignMap collectscore4 = new CampaignMap("collectscore4", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 4,
                            blockTypes = 3,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  5
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        CampaignMap collectscore5 = new CampaignMap("collectscore5", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 5,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  6
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 6] = 1;
                        CampaignMap collectscore6 = new CampaignMap("collectscore6", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 1,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  7
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[5, 4] = 1;
                        mb1[2, 4] = 1;
                        CampaignMap collectscore7 = new CampaignMap("collectscore7", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 2,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  8
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 2] = 1;
                        mb1[5, 4] = 1;
                        mb1[2, 6] = 1;
                        CampaignMap collectscore8 = new CampaignMap("collectscore8", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 3,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  9
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 2] = 1;
                        mb1[5, 2] = 1;
                        mb1[2, 6] = 1;
                        mb1[5, 6] = 1;
                        CampaignMap collectscore9 = new CampaignMap("collectscore9", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 4,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb1,
                            specialBlock = 1, blockHelpMessage = 1000,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  10
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 2] = 1;
                        mb1[5, 2] = 1;
                        mb1[1, 4] = 1;
                        mb1[6, 4] = 1;
                        mb1[2, 6] = 1;
                        mb1[5, 6] = 1;
                        CampaignMap collectscore10 = new CampaignMap("collectscore10", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 5,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  11
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        CampaignMap collectscore11 = new CampaignMap("collectscore11", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 50,
                            rndSeed = 1,
                            blockTypes = 5,
                            mapObjectiveTotalAmount = totalAmount1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  12
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[5, 4] = 1;
                        mb1[2, 4] = 1;
                        CampaignMap collectscore12 = new CampaignMap("collectscore12", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 50,
                            rndSeed = 2,
                            blockTypes = 5,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  13
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 2] = 1;
                        mb1[5, 4] = 1;
                        mb1[2, 6] = 1;
                        CampaignMap collectscore13 = new CampaignMap("collectscore13", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 50,
                            rndSeed = 3,
                            blockTypes = 5,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  14
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[2, 2] = 1;
                        mb1[5, 2] = 1;
                        mb1[2, 6] = 1;
                        mb1[5, 6] = 1;
                        CampaignMap collectscore14 = new CampaignMap("collectscore14", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 50,
                            rndSeed = 4,
                            blockTypes = 5,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  15
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb1[0, 0] = 1;
                        mb1[7, 0] = 1;
                        mb1[2, 4] = 1;
                        mb1[5, 4] = 1;
                        mb1[0, 8] = 1;
                        mb1[7, 8] = 1;
                        CampaignMap collectscore15 = new CampaignMap("collectscore15", WinConditions.CollectScore)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 60,
                            rndSeed = 5,
                            blockTypes = 5,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  16
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        CampaignMap collectscore_final = new CampaignMap("collectscore_final", WinConditions.Final)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 1,
                            blockTypes = 5,
                            mapObjectiveTotalAmount = totalAmount1,
                            specialBlock = 1,
                            artifactPiece = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };
                        #endregion
                        Global.CampaignMapList[planet] = new CampaignMap[] { collectscore1, collectscore2, collectscore3, collectscore4, collectscore5, collectscore6, collectscore7, collectscore8, collectscore9, collectscore10, collectscore11, collectscore12, collectscore13, collectscore14, collectscore15, collectscore_final };
                        #endregion
                    }
                    else if (planet == 4)
                    {
                        #region Level
                        CampaignPlanets[planet].name = "markedexplosion";
                        CampaignPlanets[planet].tilename = "planet_3";
                        CampaignPlanets[planet].medaltilename = "diamond1";
                        CampaignPlanets[planet].medaltint = new Color(28, 132, 200);
                        CampaignPlanets[planet].inAppPurchaseType = 2;
                        CampaignPlanets[planet].winConditions = WinConditions.MarkedExplosion;
                        CampaignPlanets[planet].background = BackgroundEnum.Background_YellowFlowers;
                        int[,] mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[2, 4] = 0;
                        mb1[5, 4] = 1;


                        //-------------  1
                        CampaignMap explode1 = new CampaignMap("markedexplosion1", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 15,
                            rndSeed = 1,
                            blockTypes = 4,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  2
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[2, 2] = 0;
                        mb1[6, 4] = 1;
                        mb1[3, 7] = 2;

                        CampaignMap explode9 = new CampaignMap("markedexplosion2", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 25,
                            rndSeed = 1,
                            blockTypes = 4,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  3
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[2, 2] = 2;
                        mb1[5, 2] = 0;
                        mb1[2, 6] = 0;
                        mb1[5, 6] = 2;

                        CampaignMap explode10 = new CampaignMap("markedexplosion3", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 1,
                            blockTypes = 4,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  4
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[2, 2] = 2;
                        mb1[5, 2] = 1;
                        mb1[1, 4] = 1;
                        mb1[6, 4] = 0;
                        mb1[2, 6] = 0;
                        mb1[5, 6] = 2;


                        CampaignMap explode2 = new CampaignMap("markedexplosion9", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 1,
                            blockTypes = 4,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  5
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[2, 2] = 0;
                        mb1[5, 2] = 1;
                        mb1[2, 6] = 2;
                        mb1[5, 6] = 3;


                        CampaignMap explode3 = new CampaignMap("markedexplosion4", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 2,
                            blockTypes = 5,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  6
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[6, 1] = 2;
                        mb1[6, 7] = 1;
                        mb1[1, 7] = 2;
                        mb1[1, 1] = 1;
                        mb1[3, 3] = 0;
                        mb1[4, 5] = 0;

                        CampaignMap explode11 = new CampaignMap("markedexplosion5", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 2,
                            blockTypes = 5,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  7
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[1, 1] = 2;
                        mb1[4, 2] = 1;
                        mb1[1, 3] = 3;
                        mb1[4, 4] = 0;
                        mb1[6, 4] = 0;
                        mb1[1, 5] = 3;
                        mb1[4, 6] = 1;
                        mb1[1, 7] = 2;

                        CampaignMap explode17 = new CampaignMap("markedexplosion10", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 2,
                            blockTypes = 5,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  8
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];


                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[1, 1] = 3;
                        mb1[6, 1] = 3;
                        mb1[2, 3] = 2;
                        mb1[5, 3] = 0;

                        mb1[2, 5] = 0;
                        mb1[5, 5] = 2;

                        mb1[1, 7] = 3;
                        mb1[6, 7] = 3;

                        CampaignMap explode4 = new CampaignMap("markedexplosion11", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 2,
                            blockTypes = 5,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  9
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[1, 1] = 1;
                        mb1[3, 1] = 1;
                        mb1[6, 1] = 3;

                        mb1[2, 3] = 2;
                        mb1[4, 3] = 2;

                        mb1[3, 5] = 0;
                        mb1[5, 5] = 0;


                        mb1[1, 7] = 1;
                        mb1[4, 7] = 3;
                        mb1[6, 7] = 3;

                        CampaignMap explode12 = new CampaignMap("markedexplosion12", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 45,
                            rndSeed = 2,
                            blockTypes = 5,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  10
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[2, 1] = 2;
                        mb1[5, 1] = 2;

                        mb1[2, 3] = 0;
                        mb1[5, 3] = 0;

                        mb1[0, 4] = 2;
                        mb1[7, 4] = 2;

                        mb1[2, 5] = 0;
                        mb1[5, 5] = 0;

                        mb1[2, 7] = 2;
                        mb1[5, 7] = 2;

                        CampaignMap explode13 = new CampaignMap("markedexplosion13", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 45,
                            rndSeed = 2,
                            blockTypes = 5,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  11
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[3, 1] = 5;

                        mb1[4, 3] = 0;

                        mb1[3, 5] = 4;

                        mb1[4, 7] = 2;


                        CampaignMap explode5 = new CampaignMap("markedexplosion6", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 4,
                            blockTypes = 6,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  12
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[2, 2] = 0;
                        mb1[5, 2] = 1;

                        mb1[2, 4] = 2;
                        mb1[5, 4] = 4;

                        mb1[2, 6] = 3;
                        mb1[5, 6] = 5;


                        CampaignMap explode18 = new CampaignMap("markedexplosion7", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 45,
                            rndSeed = 3,
                            blockTypes = 6,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  13
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[2, 1] = 3;
                        mb1[5, 1] = 3;

                        mb1[1, 3] = 2;
                        mb1[6, 3] = 2;

                        mb1[1, 5] = 1;
                        mb1[6, 5] = 1;

                        mb1[2, 7] = 5;
                        mb1[5, 7] = 5;


                        CampaignMap explode14 = new CampaignMap("markedexplosion14", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 50,
                            rndSeed = 3,
                            blockTypes = 6,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  14
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[1, 1] = 5;
                        mb1[6, 1] = 5;

                        mb1[2, 3] = 0;
                        mb1[5, 3] = 2;

                        mb1[2, 5] = 2;
                        mb1[5, 5] = 0;

                        mb1[1, 7] = 5;
                        mb1[6, 7] = 5;

                        CampaignMap explode15 = new CampaignMap("markedexplosion15", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 55,
                            rndSeed = 3,
                            blockTypes = 6,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  15
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }
                        mb1[2, 1] = 1;
                        mb1[5, 1] = 2;

                        mb1[0, 3] = 2;
                        mb1[2, 3] = 0;
                        mb1[5, 3] = 0;
                        mb1[7, 3] = 1;

                        mb1[0, 5] = 1;
                        mb1[2, 5] = 0;
                        mb1[5, 5] = 0;
                        mb1[7, 5] = 2;

                        mb1[2, 7] = 2;
                        mb1[5, 7] = 1;


                        CampaignMap explode16 = new CampaignMap("markedexplosion16", WinConditions.MarkedExplosion)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 65,
                            rndSeed = 3,
                            blockTypes = 6,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  16
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        CampaignMap explode_final = new CampaignMap("markedexplosion_final", WinConditions.Final)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 3,
                            blockTypes = 5,
                            artifactPiece = 3,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };
                        Global.CampaignMapList[planet] = new CampaignMap[] { explode1, explode9, explode10, explode2, explode3, explode11, explode17, explode4, explode12, explode13, explode5, explode18, explode14, explode15, explode16, explode_final };
                        #endregion
                    }
                    else if (planet == 5)
                    {
                        #region Level
                        CampaignPlanets[planet].name = "removelocks";
                        CampaignPlanets[planet].tilename = "planet_5";
                        CampaignPlanets[planet].medaltilename = "diamond1";
                        CampaignPlanets[planet].medaltint = new Color(148, 83, 242);
                        CampaignPlanets[planet].inAppPurchaseType = 3;
                        CampaignPlanets[planet].winConditions = WinConditions.RemoveLocks;
                        CampaignPlanets[planet].background = BackgroundEnum.Background_PurpHedge;

                        //-------------  1
                        int[,] mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb_locked1[2, 2] = 1;
                        mb_locked1[5, 2] = 1;
                        mb_locked1[2, 6] = 1;
                        mb_locked1[5, 6] = 1;

                        int[] totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock1 = new CampaignMap("removelocks1", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 15,
                            rndSeed = 1,
                            blockTypes = 3,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  2
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb_locked1[3, 3] = 1;
                        mb_locked1[4, 3] = 1;
                        mb_locked1[3, 5] = 1;
                        mb_locked1[4, 5] = 1;

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock9 = new CampaignMap("removelocks9", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 15,
                            rndSeed = 4,
                            blockTypes = 3,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  3
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb_locked1[2, 2] = 1;
                        mb_locked1[5, 2] = 1;
                        mb_locked1[1, 4] = 1;
                        mb_locked1[6, 4] = 1;
                        mb_locked1[2, 6] = 1;
                        mb_locked1[5, 6] = 1;

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock10 = new CampaignMap("removelocks10", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 15,
                            rndSeed = 4,
                            blockTypes = 3,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  4
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb_locked1[1, 2] = 1;
                        mb_locked1[6, 2] = 1;
                        mb_locked1[1, 4] = 1;
                        mb_locked1[3, 4] = 1;
                        mb_locked1[4, 4] = 1;
                        mb_locked1[6, 4] = 1;
                        mb_locked1[1, 6] = 1;
                        mb_locked1[6, 6] = 1;

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock11 = new CampaignMap("removelocks11", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 3,
                            blockTypes = 3,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  5
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb_locked1[2, 2] = 1;
                        mb_locked1[5, 2] = 1;
                        mb_locked1[3, 3] = 1;
                        mb_locked1[4, 3] = 1;
                        mb_locked1[3, 5] = 1;
                        mb_locked1[4, 5] = 1;
                        mb_locked1[2, 6] = 1;
                        mb_locked1[5, 6] = 1;

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock12 = new CampaignMap("removelocks12", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 5,
                            blockTypes = 3,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  6
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 3; y < nrOfBlocks.Y - 3; y++)
                            {
                                mb_locked1[x, y] = 1;
                            }
                        }
                        mb_locked1[3, 1] = 1;
                        mb_locked1[4, 1] = 1;
                        mb_locked1[3, 7] = 1;
                        mb_locked1[4, 7] = 1;

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock2 = new CampaignMap("removelocks2", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 4,
                            blockTypes = 3,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  7
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 1; x < nrOfBlocks.X - 1; x++)
                        {
                            for (int y = 4; y < nrOfBlocks.Y - 4; y++)
                            {
                                mb_locked1[x, y] = 1;
                            }
                        }
                        mb_locked1[3, 1] = 1;
                        mb_locked1[4, 1] = 1;
                        mb_locked1[3, 7] = 1;
                        mb_locked1[4, 7] = 1;

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock3 = new CampaignMap("removelocks3", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 25,
                            rndSeed = 5,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  8
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb_locked1[3, 2] = 1;
                        mb_locked1[4, 2] = 1;
                        mb_locked1[2, 3] = 1;
                        mb_locked1[5, 3] = 1;
                        mb_locked1[1, 4] = 1;
                        mb_locked1[6, 4] = 1;
                        mb_locked1[2, 5] = 1;
                        mb_locked1[5, 5] = 1;
                        mb_locked1[3, 6] = 1;
                        mb_locked1[4, 6] = 1;
                        

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock13 = new CampaignMap("removelocks13", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 25,
                            rndSeed = 5,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  9
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb_locked1[1, 1] = 1;
                        mb_locked1[3, 1] = 1;
                        mb_locked1[4, 1] = 1;
                        mb_locked1[6, 1] = 1;

                        mb_locked1[1, 4] = 1;
                        mb_locked1[3, 4] = 1;
                        mb_locked1[4, 4] = 1;
                        mb_locked1[6, 4] = 1;

                        mb_locked1[1, 7] = 1;
                        mb_locked1[3, 7] = 1;
                        mb_locked1[4, 7] = 1;
                        mb_locked1[6, 7] = 1;
                        

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock4 = new CampaignMap("removelocks4", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 25,
                            rndSeed = 7,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            specialBlock = 1, blockHelpMessage = 1000,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  10
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb_locked1[0, 0] = 1;
                        mb_locked1[7, 0] = 1;

                        mb_locked1[1, 1] = 1;
                        mb_locked1[6, 1] = 1;

                        mb_locked1[2, 2] = 1;
                        mb_locked1[5, 2] = 1;

                        mb_locked1[2, 6] = 1;
                        mb_locked1[5, 6] = 1;

                        mb_locked1[1, 7] = 1;
                        mb_locked1[6, 7] = 1;

                        mb_locked1[0, 8] = 1;
                        mb_locked1[7, 8] = 1;

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock14 = new CampaignMap("removelocks14", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 25,
                            rndSeed = 7,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  11
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 2; x < nrOfBlocks.X - 2; x++)
                        {
                            for (int y = 2; y < nrOfBlocks.Y - 2; y++)
                            {
                                mb_locked1[x, y] = 1;
                            }
                        }

                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 3; y < nrOfBlocks.Y - 3; y++)
                            {
                                mb_locked1[x, y] = 0;
                            }
                        }

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock15 = new CampaignMap("removelocks15", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 7,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  12
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        mb_locked1[0, 0] = 1;
                        mb_locked1[2, 0] = 1;
                        mb_locked1[5, 0] = 1;
                        mb_locked1[7, 0] = 1;

                        mb_locked1[0, 2] = 1;
                        mb_locked1[7, 2] = 1;

                        mb_locked1[0, 4] = 1;
                        mb_locked1[3, 4] = 1;
                        mb_locked1[4, 4] = 1;
                        mb_locked1[7, 4] = 1;

                        mb_locked1[0, 6] = 1;
                        mb_locked1[7, 6] = 1;

                        mb_locked1[0, 8] = 1;
                        mb_locked1[2, 8] = 1;
                        mb_locked1[5, 8] = 1;
                        mb_locked1[7, 8] = 1;

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock5 = new CampaignMap("removelocks5", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 7,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  13
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 1; x < nrOfBlocks.X - 5; x++)
                        {
                            for (int y = 1; y < nrOfBlocks.Y - 6; y++)
                            {
                                mb_locked1[x, y] = 1;
                            }
                        }

                        for (int x = 5; x < nrOfBlocks.X - 1; x++)
                        {
                            for (int y = 1; y < nrOfBlocks.Y - 6; y++)
                            {
                                mb_locked1[x, y] = 1;
                            }
                        }

                        for (int x = 1; x < nrOfBlocks.X - 5; x++)
                        {
                            for (int y = 6; y < nrOfBlocks.Y - 1; y++)
                            {
                                mb_locked1[x, y] = 1;
                            }
                        }

                        for (int x = 5; x < nrOfBlocks.X - 1; x++)
                        {
                            for (int y = 6; y < nrOfBlocks.Y - 1; y++)
                            {
                                mb_locked1[x, y] = 1;
                            }
                        }

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock6 = new CampaignMap("removelocks6", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 7,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  14
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 1; x < nrOfBlocks.X - 6; x++)
                        {
                            for (int y = 1; y < nrOfBlocks.Y - 5; y++)
                            {
                                mb_locked1[x, y] = 1;
                            }
                        }

                        for (int x = 6; x < nrOfBlocks.X - 1; x++)
                        {
                            for (int y = 1; y < nrOfBlocks.Y - 5; y++)
                            {
                                mb_locked1[x, y] = 1;
                            }
                        }

                        for (int x = 1; x < nrOfBlocks.X - 6; x++)
                        {
                            for (int y = 5; y < nrOfBlocks.Y - 1; y++)
                            {
                                mb_locked1[x, y] = 1;
                            }
                        }

                        for (int x = 6; x < nrOfBlocks.X - 1; x++)
                        {
                            for (int y = 5; y < nrOfBlocks.Y - 1; y++)
                            {
                                mb_locked1[x, y] = 1;
                            }
                        }
                        mb_locked1[2, 1] = 1;
                        mb_locked1[5, 1] = 1;
                        mb_locked1[2, 7] = 1;
                        mb_locked1[5, 7] = 1;

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock16 = new CampaignMap("removelocks16", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 7,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  15
                        mb_locked1 = new int[nrOfBlocks.X, nrOfBlocks.Y];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y - 8; y++)
                            {
                                mb_locked1[x, y] = 1;
                            }
                        }

                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y - 8; y++)
                            {
                                mb_locked1[x, y] = 0;
                            }
                        }

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 8; y < nrOfBlocks.Y; y++)
                            {
                                mb_locked1[x, y] = 1;
                            }
                        }

                        for (int x = 3; x < nrOfBlocks.X - 3; x++)
                        {
                            for (int y = 8; y < nrOfBlocks.Y; y++)
                            {
                                mb_locked1[x, y] = 0;
                            }
                        }

                        mb_locked1[0, 1] = 1;
                        mb_locked1[1, 1] = 1;
                        mb_locked1[0, 2] = 1;
                        mb_locked1[6, 1] = 1;
                        mb_locked1[7, 1] = 1;
                        mb_locked1[7, 2] = 1;

                        mb_locked1[0, 6] = 1;
                        mb_locked1[0, 7] = 1;
                        mb_locked1[1, 7] = 1;
                        mb_locked1[7, 6] = 1;
                        mb_locked1[6, 7] = 1;
                        mb_locked1[7, 7] = 1;

                        totalAmount1 = new int[1];
                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                if (mb_locked1[x, y] > 0) totalAmount1[0] += 1;
                            }
                        }

                        CampaignMap lock7 = new CampaignMap("removelocks7", WinConditions.RemoveLocks)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 45,
                            rndSeed = 8,
                            blockTypes = 4,
                            mapObjectiveTotalAmount = totalAmount1,
                            lockedBlocks = mb_locked1,
                            specialBlock = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  last
                        CampaignMap lock_final = new CampaignMap("removelocks_final", WinConditions.Final)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 6,
                            blockTypes = 5,
                            mapObjectiveTotalAmount = totalAmount1,
                            specialBlock = 1,
                            artifactPiece = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };
                        Global.CampaignMapList[planet] = new CampaignMap[] { lock1, lock9, lock10, lock11, lock12, lock2, lock3, lock13, lock4, lock14, lock15, lock5, lock6, lock16, lock7, lock_final };
                        #endregion
                    }
                    else if (planet == 6)
                    {
                        #region Level
                        CampaignPlanets[planet].name = "inplace";
                        CampaignPlanets[planet].tilename = "planet_6";
                        CampaignPlanets[planet].medaltilename = "diamond1";
                        CampaignPlanets[planet].medaltint = new Color(21, 196, 187);
                        CampaignPlanets[planet].inAppPurchaseType = 4;
                        CampaignPlanets[planet].winConditions = WinConditions.Inplace;
                        CampaignPlanets[planet].background = BackgroundEnum.Background_Turkoz;

                        //-------------  1
                        int[,] mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[2, 4] = 0;
                        mb1[5, 4] = 1;

                        CampaignMap inplace1 = new CampaignMap("inplace1", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 15,
                            rndSeed = 7,
                            blockTypes = 3,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  2
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[1, 3] = 1;
                        mb1[5, 2] = 2;
                        mb1[4, 6] = 0;

                        CampaignMap inplace2 = new CampaignMap("inplace2", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 15,
                            rndSeed = 1,
                            blockTypes = 3,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  3
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[4, 2] = 2;
                        mb1[1, 4] = 1;
                        mb1[6, 4] = 1;
                        mb1[3, 6] = 0;

                        CampaignMap inplace9 = new CampaignMap("inplace9", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 15,
                            rndSeed = 2,
                            blockTypes = 3,
                            markedBlocks = mb1, 
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  4
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[3, 1] = 3;
                        mb1[6, 3] = 1;
                        mb1[1, 5] = 0;
                        mb1[4, 7] = 2;

                        CampaignMap inplace10 = new CampaignMap("inplace10", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 15,
                            rndSeed = 3,
                            blockTypes = 4,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  5
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[6, 1] = 3;
                        mb1[2, 3] = 1;
                        mb1[5, 5] = 1;
                        mb1[1, 7] = 3;

                        CampaignMap inplace3 = new CampaignMap("inplace3", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 15,
                            rndSeed = 2,
                            blockTypes = 4,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  6
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[0, 4] = 1;
                        mb1[2, 4] = 0;
                        mb1[5, 4] = 2;
                        mb1[7, 4] = 3;

                        CampaignMap inplace4 = new CampaignMap("inplace4", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 15,
                            rndSeed = 8,
                            blockTypes = 4,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  7
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[3, 2] = 3;
                        mb1[6, 2] = 1;
                        mb1[1, 5] = 0;
                        mb1[4, 6] = 2;

                        CampaignMap inplace11 = new CampaignMap("inplace11", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 8,
                            blockTypes = 4,
                            markedBlocks = mb1, 
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  8
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[4, 1] = 1;
                        mb1[3, 3] = 3;
                        mb1[4, 5] = 2;
                        mb1[3, 7] = 0;

                        CampaignMap inplace5 = new CampaignMap("inplace5", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 7,
                            blockTypes = 4,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  9
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[3, 2] = 3;
                        mb1[4, 2] = 3;
                        mb1[1, 6] = 0;
                        mb1[6, 6] = 2;


                        CampaignMap inplace12 = new CampaignMap("inplace12", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 7,
                            blockTypes = 4,
                            markedBlocks = mb1, 
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  10
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[1, 2] = 3;
                        mb1[6, 2] = 1;
                        mb1[2, 6] = 2;
                        mb1[5, 6] = 0;

                        CampaignMap inplace6 = new CampaignMap("inplace6", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 7,
                            blockTypes = 5,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  11
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[1, 1] = 4;
                        mb1[3, 3] = 5;
                        mb1[4, 5] = 5;
                        mb1[6, 7] = 4;

                        CampaignMap inplace7 = new CampaignMap("inplace7", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 20,
                            rndSeed = 9,
                            blockTypes = 6,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  12
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[6, 2] = 2;
                        mb1[3, 4] = 1;
                        mb1[4, 4] = 3;
                        mb1[1, 6] = 0;

                        CampaignMap inplace13 = new CampaignMap("inplace13", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 25,
                            rndSeed = 9,
                            blockTypes = 6,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  13
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[2, 1] = 3;
                        mb1[6, 2] = 2;
                        mb1[4, 4] = 1;
                        mb1[1, 6] = 0;
                        mb1[5, 7] = 3;


                        CampaignMap inplace14 = new CampaignMap("inplace14", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 30,
                            rndSeed = 2,
                            blockTypes = 6,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };
                        //-------------  14
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[6, 1] = 2;
                        mb1[0, 2] = 1;
                        mb1[4, 3] = 0;
                        mb1[3, 5] = 0;
                        mb1[7, 6] = 1;
                        mb1[1, 7] = 2;


                        CampaignMap inplace15 = new CampaignMap("inplace15", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 9,
                            blockTypes = 6,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  15
                        mb1 = new int[nrOfBlocks.X, nrOfBlocks.Y];

                        for (int x = 0; x < nrOfBlocks.X; x++)
                        {
                            for (int y = 0; y < nrOfBlocks.Y; y++)
                            {
                                mb1[x, y] = -1;
                            }
                        }

                        mb1[1, 1] = 2;
                        mb1[6, 2] = 5;
                        mb1[2, 4] = 0;
                        mb1[5, 4] = 4;
                        mb1[6, 6] = 3;
                        mb1[1, 7] = 1;

                        CampaignMap inplace16 = new CampaignMap("inplace16", WinConditions.Inplace)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 40,
                            rndSeed = 7,
                            blockTypes = 6,
                            markedBlocks = mb1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        //-------------  16
                        CampaignMap inplace_final = new CampaignMap("inplace_final", WinConditions.Final)
                        {
                            looseCondition = LooseConditions.Moves,
                            timeormoves = 35,
                            rndSeed = 8,
                            blockTypes = 5,
                            specialBlock = 1,
                            artifactPiece = 1,
                            timeormovesForStars = new int[3] { 8, 4, 0 }
                        };

                        Global.CampaignMapList[planet] = new CampaignMap[] { inplace1, inplace2, inplace9, inplace10, inplace3, inplace4, inplace11, inplace5, inplace12, inplace6, inplace7, inplace13, inplace14, inplace15, inplace16, inplace_final };
                        #endregion
                    }

                    CampaignPlanets[planet].title = SharedClasses.StringsBase.Get("helptext_campaign_" + CampaignPlanets[planet].name + "_title");
                    if (CampaignPlanets[planet].title == null) CampaignPlanets[planet].title = "";
                    CampaignPlanets[planet].index = planet;
                    CampaignPlanets[planet].nrOfStarsMax = CampaignMapList[planet].Length * 3;
                }
            }
            #endregion
            HasDisplayedBlockHelpOnce = false;

            blockTypeMatches = new List<int>();
            lockedBlocks = new LockedBlocks();
            killerBlocks = new KillerBlocks();
            unlockedBlocks = new List<int>();

            for (int i = 0; i < MaxSimDrags; i++)
            {
                selectedRow[i] = -1;
            }
            newBlocks = new List<int>();
            blockHelpNeeded = false;
            newBlockOnScreen = false;
            nextBlock = 0;
            bestCombo = 0;
            drawnScore = 0;
            scoreString = "0";

            multiplayer_ID = -1;
            lockMaxAmount = 0;

            base.InitializeComponent(contentManager);
        }

        /// <summary>
        /// Static materials and the background are released here because they would otherwise
        /// outlive this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            stats = null;
            MenuMaterial = null;
            ObjectMaterial = null;

            // The null check lets Dispose run when no background was ever set, and UnloadContent
            // runs before the reference is dropped.
            if (backgroundScreen != null) { backgroundScreen.UnloadContent(); backgroundScreen = null; }
            // The base class is disposed last, after the fields above are cleared.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets shared defaults for message boxes and pivot menus. It reads
        /// TeakGame.screenManager's content and bold font, so the screen manager must be loaded
        /// first.
        /// </summary>
        public static void LoadPivotCategory()
        {
            CommonMsgScreenBase.SetDefault(0.8f, 0.7f, 0, TeakGame.screenManager.FontBold, null);
            float minHeight = 0.34f ;
            Vector2 titleSize = new Vector2(10, 5);
            // The three menu colours are the same beige, with the first one scaled by 0.8.
            SharedClasses.PivotMenuSystem.PivotCategory.PreLoadContent(TeakGame.screenManager.Content, TeakGame.screenManager.FontBold,
                                                         true, true, new Color(229, 221, 209) * 0.8f, new Color(229, 221, 209),  new Color(229, 221, 209), minHeight, 0.65f, titleSize);
        }

        #region Resolution
        /// <summary>
        /// Picks the portrait or landscape layout from the aspect ratio, then derives the zoom, the
        /// menu scale and the puzzle position. The returned resolution is the requested one,
        /// unchanged.
        /// </summary>
        public override Point SetResolution(int preferredWidth, int preferredHeight)
        {
            // Stores the requested size, and the layout code below reads it through
            // screenResolution.
            screenResolution = new Point(preferredWidth, preferredHeight);
            // A separate copy is returned, so it stays the requested size whatever the layout code
            // does.
            Point prefResResult = new Point(screenResolution.X, screenResolution.Y);
            texturesFolder = "Textures";

            // Portrait layout is used only when the screen is taller than 4:3 (1.333). A 768x1024
            // screen stays in landscape layout.
            UsePortraitGrid = (screenResolution.Y > (screenResolution.X)) && ((float)screenResolution.Y / (float)screenResolution.X > (1024f / 768f));
            // Reset on every call and possibly set back to true at the end for portrait screens.
            UseVerticalMenu = false;

            // The design sizes are 1174x984 for landscape and 850x1176 for portrait, before
            // margins.
            Point baseResolution = Point.Zero;
            float screenHeight = 0;
            float screenWidth = 0;
            // In landscape the design area is 1174x984 plus margins, giving 1194x1084. On a
            // 1920x1080 screen, 1920 is wider than 1080 * 1.1015, so height limits the zoom: 1080
            // / 1084 = 0.996.
            if (!UsePortraitGrid) { baseResolution = new Point(1174, 984); screenHeight = baseResolution.Y + 44 + 56; screenWidth = baseResolution.X + 10 + 10; }
            else {baseResolution = new Point(850, 1176); screenHeight = baseResolution.Y + 0; screenWidth = baseResolution.X + 0;}
            // Landscape gives 1194 / 1084, about 1.10, and portrait gives 850 / 1176, about 0.72.
            float screenFormat = screenWidth / screenHeight;

            // A screen wider than the design ratio is limited by its height, otherwise by its
            // width, so the whole design area fits inside the screen.
            if (screenResolution.X > screenResolution.Y * screenFormat) { ZoomFullHD = screenResolution.Y / screenHeight; }
            else { ZoomFullHD = screenResolution.X / screenWidth; }
            // Scale and Zoom start equal to ZoomFullHD, and the portrait branch below may replace
            // all three.
            Scale = ZoomFullHD;

            Zoom = ZoomFullHD;
            // Runs after Zoom is set and before MenuScale reads DPIScale.
            SetDPIScale();

            float height = 0;
            // Landscape phones reserve two menu rows, and every other case reserves three.
            if (!UsePortraitGrid && Global.IsPhone)
            {
                height = (SharedClasses.PivotMenuSystem.PivotCategory.default_menuItemSize.Y + SharedClasses.PivotMenuSystem.PivotCategory.default_menuItemSpacing.Y) * 2 + SharedClasses.PivotMenuSystem.PivotCategory.titleHeight;
            }
            else
            {
                height = (SharedClasses.PivotMenuSystem.PivotCategory.default_menuItemSize.Y + SharedClasses.PivotMenuSystem.PivotCategory.default_menuItemSpacing.Y) * 3 + SharedClasses.PivotMenuSystem.PivotCategory.titleHeight;
            }
            // The menu must fit two rows on a landscape phone and three rows otherwise, with 30%
            // spare height. The scale is also never larger than the DPI scale.
            Global.MenuScale = Math.Min(DPIScale, screenResolution.Y / (height * 1.3f));

            if (UsePortraitGrid)
            {
                tileSize = new Point(88, 86);
                // On screens taller than 1366:768 (1.779) that are phones or narrow, 61 units are
                // cut from each side. A 1080x2400 phone gets a Scale of 1080 / 728 = 1.48.
                if ((((float)screenResolution.Y / (float)screenResolution.X) > (1366f / 768f)) && (screenResolution.X < 600 / DPIScale || IsPhone))
                {
                    PuzzleGridPosition.X = -61; 
                    // This chained assignment overwrites the zoom from the aspect-ratio step, so
                    // in portrait the width alone sets the scale.
                    Zoom = ZoomFullHD = Scale = (float)screenResolution.X / (float)(baseResolution.X - 122);
                }
                else if (((float)screenResolution.Y / (float)screenResolution.X) < (1280f / 768f))
                {
                    // For ratios from 4:3 up to 1280:768 (1.667) the full 850-unit width is shown.
                    // An 850x1200 screen gets a Scale of 1.
                    PuzzleGridPosition.X = 0;
                    Zoom = ZoomFullHD = Scale = (float)screenResolution.X / (float)(baseResolution.X);
                }
                else
                {
                    // The remaining portrait screens trim 41 units from each side. A 768x1300
                    // screen gets a Scale of 768 / 768 = 1.
                    PuzzleGridPosition.X = -41;
                    Zoom = ZoomFullHD = Scale = (float)screenResolution.X / (float)(baseResolution.X - 82);
                }

                // Any extra height goes above the grid so that it sits at the bottom. The grid is
                // never pushed above the top.
                PuzzleGridPosition.Y = Math.Max(0, screenResolution.Y / Scale - (baseResolution.Y + 30));
                PuzzlePosition.X = PuzzleGridPosition.X + 73;
                PuzzlePosition.Y = PuzzleGridPosition.Y + 170;
            }
            else
            {
                tileSize = new Point(88, 86);
                // X centres the design area, and Y places its bottom 44 units above the bottom of
                // the screen. On 1920x1080 with a Scale of 1080 / 1084, X is about (1927 - 1174) /
                // 2 = 377 and Y is 1084 - 1028 = 56.
                PuzzleGridPosition = new Vector2((screenResolution.X / Global.Scale - (baseResolution.X)) * 0.5f, screenResolution.Y / Scale - (baseResolution.Y + 44));
                PuzzlePosition = new Vector2(PuzzleGridPosition.X + 233, PuzzleGridPosition.Y + 81);
            }

            // Gives the drawing layer the real pixel size, not the design size.
            DrawingManager.NativeResolution = screenResolution;


            // A portrait phone always gets the vertical menu. Other portrait screens get it when
            // the 620-unit horizontal menu would not fit at MenuScale.
            if (IsPhone && (screenResolution.X <= screenResolution.Y))
            {
                UseVerticalMenu = true;
            }
            else if ((screenResolution.X <= screenResolution.Y) && ((MenuScale * 620) >= screenResolution.X))
            {
                UseVerticalMenu = true;
            }

            return prefResResult;
        }
        #endregion

        /// <summary>
        /// follow and sharegame store key 0 with value 1, which is the pair the short
        /// socialpoints_HasValue overload checks.
        /// </summary>
        public void social_AddToShareList_follow(SharedItem.SocialNetworkEnum network)
        {
            social_AddToShareList_common(SharedItem.SocialPointsType.follow, 0, 1, null, network, false);
        }
        /// <summary>
        /// Keyed by yearmonth, with the medal as the value, so one month can hold several medals.
        /// </summary>
        public void social_AddToShareList_medal(int yearmonth, int medal, SharedItem.SocialNetworkEnum network)
        {
            social_AddToShareList_common(SharedItem.SocialPointsType.sharemedalonmywall, yearmonth, medal, null, network, false);
        }
        /// <summary>
        /// Keyed by game mode, with the score as the value.
        /// </summary>
        public void social_AddToShareList_score(int gamemode, int score, SharedItem.SocialNetworkEnum network)
        {
            social_AddToShareList_common(SharedItem.SocialPointsType.sharescoreonmywall, gamemode, score, null, network, false);
        }
        public void social_AddToShareList_sharegame(SharedItem.SocialNetworkEnum network)
        {
            social_AddToShareList_common(SharedItem.SocialPointsType.sharegameonwall, 0, 1, null, network, false);
        }
        /// <summary>
        /// Keyed by user id, with the challenge id as the value, so a user's list grows by one
        /// entry for each new challenge id.
        /// </summary>
        public void social_AddToShareList_battle(int _userid, int _challengeid, SharedItem.SocialNetworkEnum network)
        {
            social_AddToShareList_common(SharedItem.SocialPointsType.winbattleagainstnewopponent,_userid,_challengeid,null, network, false);
        }
        /// <summary>
        /// Shared entry point for every social reward type. An empty string is treated as no
        /// string, and a call with a negative int and no string records nothing. An entry that
        /// matches an existing one by string or by int is reused, so sharing the same item again
        /// only sets one more network flag on it.
        /// </summary>
        public void social_AddToShareList_common(SharedItem.SocialPointsType sptype, int key, int value_int, string value_string, SharedItem.SocialNetworkEnum network, bool _loadeddata)
        {
            if (value_string != null && value_string.Length == 0) value_string = null;
            // With no usable value there is nothing to match against later, so returning here
            // keeps entries that could never be found out of the lists.
            if (value_int < 0 && value_string == null) return;
            SharedItem share = null;

            // Slots are created only when first needed, so a type with no shares stays null, and
            // readers check for that.
            if (Social_pointscollected[(int)sptype] == null)
            {
                Social_pointscollected[(int)sptype] = new Dictionary<int,List<SharedItem>>();
            }

            Dictionary<int, List<SharedItem>> sharesByKey = Social_pointscollected[(int)sptype];
            // A new key gets an empty list at once, so the new entry below is created without a
            // search.
            if (!sharesByKey.ContainsKey(key))
            {
                sharesByKey.Add(key, new List<SharedItem>());
            }
            else
            {
                // A linear search in which the first entry matching by string or by int is reused.
                for (int i = 0; i < sharesByKey[key].Count; i++)
                {
                    if ((value_string != null && sharesByKey[key][i].Value_string == value_string) || (value_int >= 0 && sharesByKey[key][i].Value_int == value_int))
                    {
                        share = sharesByKey[key][i];
                        break;
                    }
                }
            }

            if (share == null)
            {
                share = new SharedItem();
                share.Value_string = value_string;
                share.Value_int = value_int;
                sharesByKey[key].Add(share);

                // The "+points" notification appears only for a newly created entry and never
                // while rebuilding from loaded data, so restoring saved shares does not announce
                // points again.
                if (!_loadeddata)
                {
                    if (sptype == SharedItem.SocialPointsType.winbattleagainstnewopponent) //Win against multiple new opponents give lower points
                    {
                        // The first battle win against a user shows the full amount and later ones
                        // show a fifth. With an amount of 100, the second win shows "+20".
                        SharedClasses.NotificationManagerBase.Global.Add("+" + (SocialPointsAmount[(int)SharedItem.SocialPointsType.winbattleagainstnewopponent] / (sharesByKey[key].Count > 1 ? 5 : 1)).ToString(), 0, social_notification_itemtype);
                    }
                    else SharedClasses.NotificationManagerBase.Global.Add("+"+SocialPointsAmount[(int)sptype].ToString(), 0, social_notification_itemtype);
                }
            }

            // The network flag is set even when the entry already existed, so one item can count
            // on several networks.
            share.OnNetwork[(int)network] = true;
        }
        /// <summary>
        /// The first stored entry for a user counts as the first challenge and is worth the full
        /// amount. Any other challenge id for a known user is worth a fifth, and an unknown user is
        /// worth 0.
        /// </summary>
        public int social_GetBattleValue(int _userid, int _challengeid)
        {
            // A null slot and an unknown user both fall through to 0.
            if (Social_pointscollected[(int)SharedItem.SocialPointsType.winbattleagainstnewopponent] != null)
            {
                if (Social_pointscollected[(int)SharedItem.SocialPointsType.winbattleagainstnewopponent].ContainsKey(_userid))
                {
                    // This indexes [0] directly, so it relies on every list for a known user
                    // holding at least one entry. AddToShareList_common always adds one right
                    // after creating the key.
                    if (Social_pointscollected[(int)SharedItem.SocialPointsType.winbattleagainstnewopponent][_userid][0].Value_int == _challengeid) //The first challenge gives higher value!
                    {
                        return SocialPointsAmount[(int)SharedItem.SocialPointsType.winbattleagainstnewopponent];
                    }
                    // Integer division, so an amount of 100 gives 20.
                    return SocialPointsAmount[(int)SharedItem.SocialPointsType.winbattleagainstnewopponent] / 5;
                }
            }
            return 0;
        }
        /// <summary>
        /// This overload checks the key 0 and value 1 that follow and sharegame store.
        /// </summary>
        public bool socialpoints_HasValue(SharedItem.SocialPointsType _socialpointstype, SharedItem.SocialNetworkEnum _socialnetwork)
        {
            return socialpoints_HasValue(_socialpointstype, _socialnetwork, 0, 1, null);
        }
        /// <summary>
        /// Matches entries the way social_AddToShareList_common does, by string or by int, then
        /// checks the network flag.
        /// </summary>
        public bool socialpoints_HasValue(SharedItem.SocialPointsType _socialpointstype, SharedItem.SocialNetworkEnum _socialnetwork, int _key, int _value_int, string _value_string)
        {
            Dictionary<int, List<SharedItem>> sharesByKey = Social_pointscollected[(int)_socialpointstype];
            // A missing type slot or a missing key means nothing was recorded, so the answer is
            // false.
            if (sharesByKey != null && sharesByKey.ContainsKey(_key))
            {
                for (int i = 0; i < sharesByKey[_key].Count; i++)
                {
                    if ((_value_string != null && sharesByKey[_key][i].Value_string == _value_string) || (_value_int >= 0 && sharesByKey[_key][i].Value_int == _value_int))
                    {
                        // Passing SocialNetworkEnum.Length as the network means "on any network".
                        // The length check guards against OnNetwork arrays that are shorter than
                        // the current enum.
                        if ((_socialnetwork == SharedItem.SocialNetworkEnum.Length) || ((sharesByKey[_key][i].OnNetwork.Length > (int)_socialnetwork) && (sharesByKey[_key][i].OnNetwork[(int)_socialnetwork])))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Rebuilds the total from scratch on each call, so it can be run repeatedly without adding
        /// points twice.
        /// </summary>
        public void social_RefreshSocialPoints()
        {
            SocialPoints = 0;
            // Walks the five type slots, skipping null slots because they hold no shares.
            for (int i = 0; i < Social_pointscollected.Length; i++)
            {
                if (Social_pointscollected[i] != null)
                {
                    foreach (List<SharedItem> list in Social_pointscollected[i].Values)
                    {
                        if (list.Count > 0)
                        {
                            if (i == (int)SharedItem.SocialPointsType.winbattleagainstnewopponent)
                            {
                                // For battle wins, each user key gives full points for its first
                                // entry and a fifth for every other entry. Three wins against one
                                // user give 100 + 2 * 20 = 140.
                                SocialPoints += (Math.Min(1, list.Count) * SocialPointsAmount[i])//First one gives full amount
                                                + (Math.Max(0, list.Count - 1) * SocialPointsAmount[i] / 5);//Others less points
                            }
                            else
                            {
                                // The battle points above ignore the network flags, while these
                                // types count each set flag separately.
                                foreach (SharedItem share in list)
                                {
                                    if (share != null && share.OnNetwork != null)
                                    {
                                        for (int j = 0; j < share.OnNetwork.Length; j++)
                                        {
                                            if (share.OnNetwork[j])
                                            {
                                                // For the other types, every set network flag on
                                                // every entry adds the amount once. Two entries
                                                // that are each shared on one network give 2 *
                                                // amount.
                                                SocialPoints += SocialPointsAmount[i];
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        #region Effects
        /// <summary>
        /// A warning or win effect never replaces one that is already queued, and a request for the
        /// effect that is already running is ignored. Only a score effect can overwrite the queue.
        /// </summary>
        public void StartEventEffect(Color _eventColor, EventEffectType _eventType)
        {
            if ((_eventType == EventEffectType.warning_lightdissmiss) || (_eventType == EventEffectType.gamewon))
            {
                if (EventEffect_next_eventtype != EventEffectType.none)
                    return;
            }

            if (EventEffect_current_eventtype == _eventType) return;
            // This only queues the effect. UpdateEventEffect applies it the next time its fade
            // timer reaches 0.
            EventEffect_next_color = _eventColor;
            EventEffect_next_eventtype = _eventType;
        }
        /// <summary>
        /// Fades EventEffect_color from the last colour to the current one as EventEffect_time runs
        /// down to 0. When it reaches 0, the queued effect becomes current and the next one is
        /// chosen from the game state.
        /// </summary>
        public void UpdateEventEffect(float _elapsedTime)
        {
            // This branch runs while a fade is in progress or something is queued. Otherwise the
            // idle branch below decides whether to queue an effect.
            if (EventEffect_time > 0 || EventEffect_next_eventtype != EventEffectType.none) //Dissappear 
            {
                // After fading back to none, the effect holds for the 1 second wait before
                // anything new starts, so warnings pulse instead of staying lit.
                if (EventEffect_waittime > 0 && EventEffect_time == EventEffect_time_max && EventEffect_current_eventtype == EventEffectType.none)
                {
                    // During the hold only this wait counts down, and EventEffect_time stays at
                    // its maximum until the wait reaches 0.
                    EventEffect_waittime = Math.Max(0, EventEffect_waittime - _elapsedTime);
                }
                else
                {
                    // At speed 3 the fade from 1 to 0 takes 1/3 second, and at speed 1 it takes a
                    // full second.
                    EventEffect_time = Math.Max(0, EventEffect_time - (_elapsedTime * EventEffect_time_speed));
                }
                float quad = EventEffect_time / EventEffect_time_max;

                // At quad 1 this is the last colour and at quad 0 the current one, so the colour
                // moves from the old effect to the new one as the timer runs down.
                EventEffect_color = Color.Lerp(EventEffect_current_color, EventEffect_last_color, quad);//Start/Dissappear

                // The switch happens only when the timer is at 0 and something is current or
                // queued, so the fully idle state does not keep reloading itself.
                if (EventEffect_time <= 0 && ((EventEffect_current_eventtype != EventEffectType.none) || (EventEffect_next_eventtype != EventEffectType.none)))
                {
                    //Start next (end "now")                
                    EventEffect_current_eventtype = EventEffect_next_eventtype;
                    // The old current colour becomes the starting colour of the next fade.
                    EventEffect_last_color = EventEffect_current_color;
                    EventEffect_current_color = EventEffect_next_color;
                    // Only a switch to none gets the 1-second hold.
                    EventEffect_waittime = EventEffect_current_eventtype == EventEffectType.none ? 1f : 0;
                    EventEffect_time = EventEffect_time_max;
                    // Active effects fade in three times faster, taking 1/3 second. Fading back to
                    // none takes a full second.
                    EventEffect_time_speed = EventEffect_current_eventtype != EventEffectType.none ? 3f : 1f;
                    // The next effect is chosen from game state right after the switch, so a win
                    // or warning condition that still holds queues the same effect again.
                    if ((CurrentSavedPuzzle != null && CurrentSavedPuzzle.MapObjectiveComplete)
                        || GameplayScreen.GameWon)
                    {
                        EventEffect_next_eventtype = EventEffectType.gamewon;
                        EventEffect_next_color = Color.Yellow;

                    }
                    else
                    {
                        // The warning is queued while fewer than 5 moves are left in a moves game
                        // or fewer than 10 seconds in a time game. A win always takes priority
                        // over it.
                        if (looseCondition == LooseConditions.Moves && _movesLeft < 5
                            || looseCondition == LooseConditions.Time && timer < 10f
                            )
                        {
                            EventEffect_next_eventtype = EventEffectType.warning_lightdissmiss;
                            EventEffect_next_color = Color.OrangeRed;
                        }
                        else
                        {
                            EventEffect_next_eventtype = EventEffectType.none;
                            EventEffect_next_color = Color.White * 0;
                        }
                    }
                }
            }
            else
            {
                // When idle, this starts the first effect. Without it, nothing would leave the
                // idle branch.
                if ((CurrentSavedPuzzle != null && CurrentSavedPuzzle.MapObjectiveComplete)
                    || GameplayScreen.GameWon
                    )
                {
                    // From idle, a win queues gamewon, and the warning is considered only when
                    // nothing is queued.
                    StartEventEffect(Color.Yellow, EventEffectType.gamewon);
                }
                else if (EventEffect_next_eventtype == EventEffectType.none)
                {
                    // The same thresholds as in the active branch: fewer than 5 moves, or under 10
                    // seconds.
                    if (looseCondition == LooseConditions.Moves && _movesLeft < 5
                        || looseCondition == LooseConditions.Time && timer < 10f
                        )
                    {
                        StartEventEffect(Color.OrangeRed, EventEffectType.warning_lightdissmiss);
                    }
                }
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Elapsed time is added only once the engine is initialized, so TotalElapsedTime does not
        /// count loading.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            #region Engine reset?
            if (!IsInitialized)
            {
                return;
            }

            // Adds game time reported by the update loop, so it grows only while Update is called.
            TotalElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            #endregion
        }
        #endregion


        #region DisplayMessage
        /// <summary>
        /// Shows a single-button box with the localized OK label. No Selected handler is attached
        /// here.
        /// </summary>
        public override void DisplayMessage(String _title, String _message)
        {
            CommonMsgScreenBase screen = new CommonMsgScreenBase(_title, TeakGame.screenManager.FontBold, 0, _message);
            screen.AddButton(false, "ok", 175, StringsBase.Get("com_btn_ok"));
            TeakGame.screenManager.AddScreen(screen, false);
        }

        /// <summary>
        /// Any button other than "ok", including a back or dismiss, reports Cancel.
        /// </summary>
        public override void DisplayQuestionMessage(string _title, string _message, string _okTitle, string _cancelTitle)
        {
            CommonMsgScreenBase screen = new CommonMsgScreenBase(_title, TeakGame.screenManager.FontBold, 0, _message);
            // Buttons are added cancel first, then ok, and the handler below tells them apart only
            // by the "ok" id.
            screen.AddButton(true, "cancel", 175, _cancelTitle);
            screen.AddButton(false, "ok", 175, _okTitle);
            // Each selection calls OnDisplayQuestionMessage once, with OK or with Cancel.
            screen.Selected += delegate(object o, CommonMsgBtnEventArgs args)
            {
                if (args.ID_string == "ok")
                {

                    OnDisplayQuestionMessage(QuestionMessageBoxResult.OK);
                }
                else
                {
                    OnDisplayQuestionMessage(QuestionMessageBoxResult.Cancel);
                }
            };
            TeakGame.screenManager.AddScreen(screen, false);
        }
        #endregion

        #region ToDrawableString
        /// <summary>
        /// Replaces characters the font cannot draw with "□" and cuts long text to maxchars,
        /// counting the ellipsis. Text of 8 characters with maxchars 5 gives 4 characters plus "…".
        /// Null text, empty text or a missing font give "".
        /// </summary>
        public override string ToDrawableString(string text, int maxchars)
        {
            string returnString = "";
            if (text != null && text.Length > 0 && TeakGame.screenManager != null && TeakGame.screenManager.Font != null)
            {
                foreach (char c in text)
                {
                    // Text is cut only when maxchars is positive and the text is longer than it.
                    // The check runs before each character, so the ellipsis takes the last of the
                    // maxchars places.
                    if (maxchars > 0 && text.Length > maxchars && returnString.Length >= maxchars - 1)
                    {
                        returnString += "…";
                        break;
                    }
                    // Each character is looked up in the font's character list.
                    if (TeakGame.screenManager.Font.Characters.Contains(c))
                    {
                        returnString += c;
                    }
                    else
                    {
                        // Each unsupported character is replaced one for one, so the replacement
                        // does not change the length count.
                        returnString += "□";
                    }
                }
            }
            return returnString;
        }
        #endregion

        #region Leaderboard
		/// <summary>
		/// Maps a database leaderboard id to its position in LeaderboardId_db, which is also the
		/// index into LeaderboardId_gp. It returns -1 when the id is not listed.
		/// </summary>
		public int GetGameModeIndex(int leaderboardId)
		{
			// A linear scan in which the first matching index is returned.
			for (int i = 0; i < LeaderboardId_db.Length; i++)
			{
				if (LeaderboardId_db[i] == leaderboardId)
				{
					return i;
				}
			}
			return -1;
		}
        #endregion

    }
}
