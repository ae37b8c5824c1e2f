/*
 * Keeps the game's online services for turn-based battles, daily challenges, shared social items
 * and scores in step with the game. Turn state travels as a web-safe Base64 string, and
 * Turn_WriteValuesToDataString and Turn_LoadValuesFromDataString must write and read the same
 * field order, which is version, header, scores, block grid, locks, killers, lives and bonuses.
 * Turn_GetGameSuccessful decodes the server's data into Turn_CurrentData_decoded only when the
 * cached copy is for another turn or data index. Completed daily challenges wait in a queue and
 * are resent by Update until the server confirms them. Social share data goes to and from one
 * named cloud save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SharedClasses;
using Microsoft.Xna.Framework;
using Java.Net;
using SolneRix;
using SolneRix.MinetixGamesServiceReference;

public class GlobalServicesManager : GlobalServicesManagerBase
{
    #region Variables & Constructor

    /// <summary>
    /// Each message property gives the base class a localized string, looked up by its key through
    /// StringsBase.
    /// </summary>
    protected override string msg_battlejoinowngame_string
    {
        get { return StringsBase.Get("battle_joinowngame"); }
    }

    protected override string msg_getdatafailedmexond_string
    {
        get { return StringsBase.Get("user_getdatafailedmexond"); }
    }

    protected override string msg_battlesendfailed_string
    {
        get { return StringsBase.Get("battle_sendreqfailed"); }
    }

    protected override string msg_battlecodenotfound_string
    {
        get { return StringsBase.Get("battle_codenotfound"); }
    }

    protected override string msg_battlealreadyjoined_string
    {
        get { return StringsBase.Get("battle_alreadyjoined"); }
    }

    protected override string msg_battlejoinfailed_string
    {
        get { return StringsBase.Get("battle_joinfailed"); }
    }

    protected override string gameurl_string
    {
        get { return "http://www.game-studio.example/tkara"; }
    }

    /// <summary>
    /// Read-only views of the flags that the constructor sets; the challenge and turn handlers
    /// below check them before doing any work.
    /// </summary>
    public bool UseChallenges
    {
        get
        {
            return useChallenges;
        }
    }

    public bool UseTurn
    {
        get
        {
            return useTurn;
        }
    }

    /// <summary>
    /// Holds one turn's game state as decoded from, or about to be encoded to, the shared data
    /// string. isLoading is true while a decode is filling the fields. Blocks is indexed [x, y],
    /// Locks holds grid points, and each Killers entry holds exactly three ints.
    /// </summary>
    public class DecodedTurnData
    {
        public int dataindex;
        public int turnid;
        public bool isLoading = true;
        public int FirstPlayerUserId;
        public bool Completed;
        public ulong[] Score;
        public int Moves;
        public int MovesMax;
        public int[,] Blocks;
        public Point[] Locks;
        public int[][] Killers;
        public int[] Lives;
        public int[] SBonus;
    }

    /// <summary>
    /// Cache of the current battle's decoded state; turnid and dataindex record which server
    /// snapshot it came from, so the same data is not decoded twice.
    /// </summary>
    public DecodedTurnData Turn_CurrentData_decoded;

    /// <summary>
    /// The version of the saved data (used for multiplayers, challenges)
    /// </summary>
    /// <remarks>
    /// Used when saved data is shared with opponent, so each player has
    /// to have the same software version of the game in order to play
    /// </remarks>
    private const int turn_read_version = 1000;

    /// <summary>
    /// Number of moves for each round
    /// </summary>
    private const int turn_nrOfMovesPerRound = 30;

    /// <summary>
    /// The version of the saved data 
    /// </summary>
    /// <remarks>
    /// Used when saved data is saved and loaded from cloud from our server
    /// </remarks>
    public const int cloudsave_read_version = 1000;

    /// <summary>
    /// Turn-based battles and cloud saves are switched on and the older challenge flow is switched
    /// off, so GetChallengesSuccessful skips its own work while useChallenges stays false.
    /// </summary>
    public GlobalServicesManager()
    {
        useCloudSaves = true;
        useChallenges = false;
        useTurn = true;

        invite_openChatOnNoMuser = true;
        invite_code_send_EmailSms = true;
    }

    #endregion
    #region Turn

    protected override void Turn_NewGameSuccessful(TurnInvite turnInvite)
    {
        base.Turn_NewGameSuccessful(turnInvite);
    }

    /// <summary>
    /// Refreshes the battle list, awards the challenge achievements and adds the opponent of each
    /// won turn to the battle share list.
    /// </summary>
    protected override void Turn_GetGamesSuccessful()
    {
        base.Turn_GetGamesSuccessful();

        BattlesPivotBase.RefreshAsap();

        if (useTurn && Turn_Completed != null)
        {
            //Achievements
            if (!TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.IChallangeYou)
                || !TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.Challenger))
            {
                // Counts the completed turns that this player won; the count is only made while at
                // least one of the two achievements is still missing.
                int turnCount = 0;

                for (int i = 0; i < GameSettings.Global.GlobalServicesManager.Turn_Completed.Length; i++)
                {
                    if (GameSettings.Global.GlobalServicesManager.Turn_Completed[i].isWinner)
                    {
                        turnCount++;
                    }
                }

                // One win earns IChallangeYou and ten wins earn Challenger. For example, 3 wins
                // add only the first, and 12 wins add both if neither is held yet.
                if (turnCount >= 1 && !TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.IChallangeYou))
                {
                    TKara.ScreenManager.AchievementManager.Add(AchievementType.IChallangeYou);
                }

                if (turnCount >= 10 && !TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.Challenger))
                {
                    TKara.ScreenManager.AchievementManager.Add(AchievementType.Challenger);
                }
            }

            if (Turn_Completed != null && Turn_Completed.Length > 0)
            {
                // Each won turn is handed to the share list, which expects the opponent's id and
                // the turn id.
                for (int i = 0; i < Turn_Completed.Length; i++)
                {
                    TurnInfo turnInfo = Turn_Completed[i];
                    if (turnInfo.isWinner)
                    {
                        // The opponent is whichever of the first two player ids is not the
                        // signed-in user, so this pick assumes a two-player turn.
                        GameSettings.Global.social_AddToShareList_battle(turnInfo.playerIDs[0] == GameSettings.Global.ServiceManager.OnlineUserID ? turnInfo.playerIDs[1] : turnInfo.playerIDs[0], turnInfo.turnID, GameSettings.SharedItem.SocialNetworkEnum.Battle);
                    }
                }
                // Social points are refreshed once, after all wins have been added, not once per
                // win.
                GameSettings.Global.social_RefreshSocialPoints();
            }
        }
    }

    protected override void Turn_PlayedSuccessful(Turn_PlayedCompletedEventArgs e)
    {
        base.Turn_PlayedSuccessful(e);
    }

    /// <summary>
    /// Sets the gameplay screen's failure flag, the same flag a decode raises when the data's
    /// version is too new.
    /// </summary>
    protected override void Turn_GetGameFailed(object sender)
    {
        base.Turn_GetGameFailed(sender);

        TKara.GameplayScreen.turn_GetGameFailed = true;
    }

    /// <summary>
    /// Decodes only when the fetched turn is the battle being played (multiplayer_ID above zero and
    /// equal to the turn id). Decoding also needs the cache to be empty or built from a different
    /// turn or data index.
    /// </summary>
    protected override void Turn_GetGameSuccessful()
    {
        base.Turn_GetGameSuccessful();

        if (GameSettings.multiplayer_ID > 0 &&  Turn_CurrentData.turnInfo.turnID == GameSettings.multiplayer_ID)
        {
            if (Turn_CurrentData_decoded == null
                || Turn_CurrentData_decoded.turnid != Turn_CurrentData.turnInfo.turnID
                || Turn_CurrentData_decoded.dataindex != Turn_CurrentData.dataindex)
            {
                Turn_LoadValuesFromDataString(Turn_CurrentData.data, Turn_CurrentData.dataindex, Turn_CurrentData.turnInfo.turnID);
            }
        }
    }

    /// <summary>
    /// Fills Turn_CurrentData_decoded from a data string. If the string is empty and this is the
    /// first move (data index 0), it builds a fresh game instead. An empty string with any other
    /// index leaves the cache as it is.
    /// </summary>
    public void Turn_LoadValuesFromDataString(string data, int _dataindex, int _turnid)
    {
        // A trimmed length of at least 2 is needed, so a blank or one-character string is treated
        // as no data.
        if (data != null && data.Trim().Length > 1)
        {
            MemoryStream ms = null;
            try
            {
                // The existing object and its arrays are reused, so the arrays below are only
                // reallocated when a decoded length differs from the cached one.
                if (Turn_CurrentData_decoded == null) { Turn_CurrentData_decoded = new DecodedTurnData(); }

                Turn_CurrentData_decoded.isLoading = true;
                // The ids are set before any bytes are read. After a failed or too-new decode, the
                // cache still claims this snapshot, and Turn_GetGameSuccessful will not try the
                // same data again.
                Turn_CurrentData_decoded.turnid = _turnid;
                Turn_CurrentData_decoded.dataindex = _dataindex;

                // Once BinaryReader owns the stream, ms is cleared so the finally block only
                // disposes it if the reader could not be created; otherwise disposing the reader
                // closes the stream.
                ms = new MemoryStream(StringHelper.FromWebSafeBase64(data));
                using (BinaryReader bin = new BinaryReader(ms))
                {
                    ms = null;

                    // Data written by a newer format than turn_read_version is not parsed. The
                    // player is told to update, and the fields keep their previous values.
                    if (bin.ReadInt32() > turn_read_version)
                    {
                        GameSettings.Global.DisplayMessage(StringsBase.Get("battle_needtoupdate"));

                        TKara.GameplayScreen.turn_GetGameFailed = true;
                    }
                    else
                    {
                        Turn_CurrentData_decoded.FirstPlayerUserId = bin.ReadInt32();
                        Turn_CurrentData_decoded.Completed = bin.ReadBoolean();
                        Turn_CurrentData_decoded.Moves = bin.ReadInt32();
                        Turn_CurrentData_decoded.MovesMax = bin.ReadInt32();

                        // Each count is checked against the bytes left before anything is
                        // allocated, so a corrupt count throws instead of creating a huge array.
                        // The catch then ends the decode, leaving the fields read so far updated.
                        int scoreLength = ReadElementCount(bin, 1, sizeof(ulong));
                        if (Turn_CurrentData_decoded.Score == null || Turn_CurrentData_decoded.Score.Length != scoreLength)
                        {
                            Turn_CurrentData_decoded.Score = new ulong[scoreLength];
                        }
                        for (int i = 0; i < scoreLength; i++)
                        {
                            Turn_CurrentData_decoded.Score[i] = bin.ReadUInt64();
                        }

                        // The grid is stored column by column: the width, then the height, then
                        // width × height ints with y varying fastest. The height check uses the
                        // width as its row count, so an 8 × 10 grid needs 320 bytes left.
                        int blocksWidth = bin.ReadInt32();
                        int blocksHeight = ReadElementCount(bin, blocksWidth, sizeof(int));
                        if (Turn_CurrentData_decoded.Blocks == null || Turn_CurrentData_decoded.Blocks.GetLength(0) != blocksWidth || Turn_CurrentData_decoded.Blocks.GetLength(1) != blocksHeight)
                        {
                            Turn_CurrentData_decoded.Blocks = new int[blocksWidth, blocksHeight];
                        }
                        for (int x = 0; x < blocksWidth; x++)
                        {
                            for (int y = 0; y < blocksHeight; y++)
                            {
                                Turn_CurrentData_decoded.Blocks[x, y] = bin.ReadInt32();
                            }
                        }

                        // Each lock takes two ints (X then Y), so 8 bytes per entry are checked.
                        int locksLength = ReadElementCount(bin, 1, 2 * sizeof(int));
                        if (Turn_CurrentData_decoded.Locks == null || locksLength != Turn_CurrentData_decoded.Locks.Length)
                        {
                            // A count of zero is stored as null, not as an empty array, which
                            // matches the writer turning a null Locks into a count of 0.
                            Turn_CurrentData_decoded.Locks = (locksLength == 0 ? null : new Point[locksLength]);
                        }

                        for (int i = 0; i < locksLength; i++)
                        {
                            Turn_CurrentData_decoded.Locks[i] = new Point(bin.ReadInt32(), bin.ReadInt32());
                        }

                        // Each killer takes three ints, so 12 bytes per entry are checked, and a
                        // count of zero again gives null.
                        int killersLength = ReadElementCount(bin, 1, 3 * sizeof(int));
                        if (Turn_CurrentData_decoded.Killers == null || killersLength != Turn_CurrentData_decoded.Killers.Length)
                        {
                            Turn_CurrentData_decoded.Killers = (killersLength == 0 ? null : new int[killersLength][]);
                        }
                        for (int i = 0; i < killersLength; i++)
                        {
                            Turn_CurrentData_decoded.Killers[i] = new int[3] { bin.ReadInt32(), bin.ReadInt32(), bin.ReadInt32() };
                        }

                        // Lives and SBonus come back as arrays even when empty, unlike Locks and
                        // Killers.
                        int livesLength = ReadElementCount(bin, 1, sizeof(int));
                        if (Turn_CurrentData_decoded.Lives == null || livesLength != Turn_CurrentData_decoded.Lives.Length)
                        {
                            Turn_CurrentData_decoded.Lives = new int[livesLength];
                        }
                        for (int i = 0; i < livesLength; i++)
                        {
                            Turn_CurrentData_decoded.Lives[i] = bin.ReadInt32();
                        }

                        int sbonusLength = ReadElementCount(bin, 1, sizeof(int));
                        if (Turn_CurrentData_decoded.SBonus == null || sbonusLength != Turn_CurrentData_decoded.SBonus.Length)
                        {
                            Turn_CurrentData_decoded.SBonus = new int[sbonusLength];
                        }
                        for (int i = 0; i < sbonusLength; i++)
                        {
                            Turn_CurrentData_decoded.SBonus[i] = bin.ReadInt32();
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Loading is marked finished in every case, even when parsing threw and the fields
                // are only partly updated.
                Turn_CurrentData_decoded.isLoading = false;

                if (ms != null)
                    ms.Dispose();
            }
        }
        else if(_dataindex == 0)
        {
            Turn_CurrentData_decoded = new DecodedTurnData();

            Turn_CurrentData_decoded.dataindex = _dataindex;
            Turn_CurrentData_decoded.turnid = _turnid;
            Turn_CurrentData_decoded.isLoading = true;
            Turn_CurrentData_decoded.Completed = false;
            Turn_CurrentData_decoded.FirstPlayerUserId = GameSettings.Global.ServiceManager.OnlineUserID;
            Turn_CurrentData_decoded.Moves = 0;
            Turn_CurrentData_decoded.MovesMax = turn_nrOfMovesPerRound;

            // Scores, lives and bonuses each get one zeroed entry per player id in the turn, so a
            // two-player turn gets arrays of length 2.
            Turn_CurrentData_decoded.Score = new ulong[Turn_CurrentData.turnInfo.playerIDs.Length];
            for (int i = 0; i < Turn_CurrentData_decoded.Score.Length; i++) { Turn_CurrentData_decoded.Score[i] = 0;  }

            Turn_CurrentData_decoded.Blocks = new int[GameSettings.nrOfBlocks.X, GameSettings.nrOfBlocks.Y];
            Turn_CurrentData_decoded.Locks = null;
            Turn_CurrentData_decoded.Killers = null;
            Turn_CurrentData_decoded.Lives = new int[Turn_CurrentData.turnInfo.playerIDs.Length];
            for (int i = 0; i < Turn_CurrentData_decoded.Lives.Length; i++) { Turn_CurrentData_decoded.Lives[i] = 0; }
            Turn_CurrentData_decoded.SBonus = new int[Turn_CurrentData.turnInfo.playerIDs.Length];
            for (int i = 0; i < Turn_CurrentData_decoded.SBonus.Length; i++) { Turn_CurrentData_decoded.SBonus[i] = 0; }

            List<int> blockTypes = TKara.LevelHelper.BlockTypesForLevel(TKara.LevelHelper.turn_MinorLevelFromRound(0));
            // The starting grid is filled from the block types for the first round's level, with
            // the turn id passed to the generator.
            TKara.Blocks.GenerateRandomBlocks(ref Turn_CurrentData_decoded.Blocks, Turn_CurrentData.turnInfo.turnID, blockTypes);

            Turn_CurrentData_decoded.isLoading = false;
        }
    }

    /// <summary>
    /// Reads an element count and throws EndOfStreamException if rows × count × elementSize is more
    /// than the bytes left in the stream, or if either number is negative. For example, 3 scores of
    /// 8 bytes need 24 bytes remaining.
    /// </summary>
    private static int ReadElementCount(BinaryReader bin, int rows, int elementSize)
    {
        int count = bin.ReadInt32();
        long remaining = bin.BaseStream.Length - bin.BaseStream.Position;
        // The product is computed as long, so large counts cannot wrap around into a small or
        // negative size that would pass the check.
        if (rows < 0 || count < 0 || (long)rows * count * elementSize > remaining)
            throw new EndOfStreamException();
        return count;
    }

    /// <summary>
    /// Encodes a DecodedTurnData into the web-safe Base64 form that Turn_LoadValuesFromDataString
    /// reads, and returns null if writing throws. Score and Blocks must be non-null, because their
    /// lengths are read directly.
    /// </summary>
    public string Turn_WriteValuesToDataString(DecodedTurnData dataobject)
    {
        string retval = null;
        MemoryStream ms = null;
        try
        {
            ms = new MemoryStream();
            using (BinaryWriter bin = new BinaryWriter(ms))
            {
                ms = null;

                // The current format version goes first, because the reader checks it before
                // anything else.
                bin.Write(turn_read_version);
                bin.Write(dataobject.FirstPlayerUserId);
                bin.Write(dataobject.Completed);
                bin.Write(dataobject.Moves);
                bin.Write(dataobject.MovesMax);

                // Each list is written as a count followed by its items. Any change in order or
                // types here must be made in the reader too.
                int scoreLength = dataobject.Score.Length;
                bin.Write(scoreLength);
                for (int i = 0; i < scoreLength; i++)
                {
                    bin.Write(dataobject.Score[i]);
                }

                int blocksWidth = dataobject.Blocks.GetLength(0);
                int blocksHeight = dataobject.Blocks.GetLength(1);
                bin.Write(blocksWidth);
                bin.Write(blocksHeight);
                for (int x = 0; x < blocksWidth; x++)
                {
                    for (int y = 0; y < blocksHeight; y++)
                    {
                        bin.Write(dataobject.Blocks[x, y]);
                    }
                }

                // A null Locks or Killers is written as a count of 0, which the reader turns back
                // into null.
                int locksLength = dataobject.Locks == null ? 0 : dataobject.Locks.Length;
                bin.Write(locksLength);
                for (int i = 0; i < locksLength; i++)
                {
                    bin.Write(dataobject.Locks[i].X);
                    bin.Write(dataobject.Locks[i].Y);
                }

                int killersLength = dataobject.Killers == null ? 0 : dataobject.Killers.Length;
                bin.Write(killersLength);
                for (int i = 0; i < killersLength; i++)
                {
                    bin.Write(dataobject.Killers[i][0]);
                    bin.Write(dataobject.Killers[i][1]);
                    bin.Write(dataobject.Killers[i][2]);
                }

                int livesLength = dataobject.Lives == null ? 0 : dataobject.Lives.Length;
                bin.Write(livesLength);
                for (int i = 0; i < livesLength; i++)
                {
                    bin.Write(dataobject.Lives[i]);
                }

                int sbonusLength = dataobject.SBonus == null ? 0 : dataobject.SBonus.Length;
                bin.Write(sbonusLength);
                for (int i = 0; i < sbonusLength; i++)
                {
                    bin.Write(dataobject.SBonus[i]);
                }

                // The written bytes are read back from position 0 into an array before being
                // encoded.
                bin.BaseStream.Flush();
                bin.BaseStream.Position = 0;
                byte[] allBytes = new byte[bin.BaseStream.Length];
                for (int i = 0; i < allBytes.Length; i++)
                {
                    allBytes[i] = (byte)bin.BaseStream.ReadByte();
                }

                retval = StringHelper.ToWebSafeBase64(allBytes);
            }
        }
        catch
        {
        }
        finally
        {
            if (ms != null)
                ms.Dispose();
        }

        return retval;
    }

    #endregion
    #region Daily Challanges

    /// <summary>
    /// Holds one daily challenge as parsed from the server's data string. loaderror records whether
    /// parsing failed, and previouslyCompleted comes from the server's isCompleted flag.
    /// </summary>
    public class DailyChallange
    {
        public DC_ChallengeData challangeData;
        public bool loaderror;
        public int challangeid;
        public GameMode gameMode;
        public WinConditions winConditions;
        public LooseConditions looseCondition;
        public int rndSeed;
        public int initialLevel;
        public int timeormoves;
        public int objectiveAmount;
        public int objectiveVar;
        public bool previouslyCompleted;
    }

    /// <summary>
    /// Copies the server fields, then parses the pipe-separated data. An empty string leaves every
    /// parsed field at its default and does not count as an error.
    /// </summary>
    public DailyChallange DectryptDailyChallangeData(DC_ChallengeData _challangeData)
    {
        DailyChallange _dailyChallange = new DailyChallange();

        _dailyChallange.challangeData = _challangeData;
        _dailyChallange.previouslyCompleted = _challangeData.isCompleted;
        _dailyChallange.loaderror = false;
        _dailyChallange.challangeid = _challangeData.challengeid;

        try
        {
            string challengeDataString = _challangeData.data;

            if (!string.IsNullOrEmpty(challengeDataString))
            {
                // Field 0 is not read. For example, "a|2|5|1|3|42|60|100" gives gameMode 2,
                // initialLevel 5, looseCondition 1, winConditions 3, rndSeed 42, timeormoves 60
                // and objectiveAmount 100.
                string[] fields = challengeDataString.Split(new char[] { '|' });
                _dailyChallange.gameMode = (GameMode)int.Parse(fields[1]);
                _dailyChallange.initialLevel = int.Parse(fields[2]);
                _dailyChallange.looseCondition = (LooseConditions)int.Parse(fields[3]);
                _dailyChallange.winConditions = (WinConditions)int.Parse(fields[4]);
                _dailyChallange.rndSeed = int.Parse(fields[5]);
                _dailyChallange.timeormoves = int.Parse(fields[6]);
                _dailyChallange.objectiveAmount = int.Parse(fields[7]);

                // The ninth field is optional; when it is absent, objectiveVar stays 0.
                if (fields.Length > 8)
                {
                    _dailyChallange.objectiveVar = int.Parse(fields[8]);
                }
            }
        }
        catch
        {
            // A missing field or bad number sets loaderror, and the fields parsed before it keep
            // their values.
            _dailyChallange.loaderror = true;
        }

        return _dailyChallange;
    }

    /// <summary>
    /// Creates the month summary if needed and copies the server's counts and points into it. Its
    /// display strings are rebuilt before the base handler runs.
    /// </summary>
    protected override void DC_GetMonthSuccessful(DC_MonthData monthData)
    {
        if (GameSettings.Global.DC_CurrentMonth == null) { GameSettings.Global.DC_CurrentMonth = new GameSettings.DC_CurrentMonthData(); }
        GameSettings.Global.DC_CurrentMonth.ChallangesDone = monthData.nrofcdone;
        GameSettings.Global.DC_CurrentMonth.ChallangesTotal = monthData.nrofctotal;
        GameSettings.Global.DC_CurrentMonth.PointsEarned = monthData.points;
        GameSettings.Global.DC_CurrentMonth.PointsTotal = monthData.pointstotal;
        GameSettings.Global.DC_CurrentMonth.RefreshStrings();

        base.DC_GetMonthSuccessful(monthData);
    }

    /// <summary>
    /// Ids still waiting for server confirmation, the last id the base call accepted, and a resend
    /// countdown that is negative when no resend is due.
    /// </summary>
    private List<int> dc_newChallengesCompleted = new List<int>();
    private int dc_lastChallengeComplete = -1;
    private float dc_trySendChallengeCompleteTime = -1;

    /// <summary>
    /// Queues the id once, sends it through the base, and starts a countdown of 10 in Update's
    /// elapsed-time units. If no success arrives before it runs out, Update sends again.
    /// </summary>
    public override bool GlobalServices_DC_ChallengeComplete(bool ignoreWebServiceAction, int challangeid)
    {
        if (!dc_newChallengesCompleted.Contains(challangeid))
            dc_newChallengesCompleted.Add(challangeid);

        bool retval = base.GlobalServices_DC_ChallengeComplete(ignoreWebServiceAction, challangeid);

        if (retval)
        {
            dc_lastChallengeComplete = challangeid;
        }

        // The countdown restarts on every call, including the calls made from Update and from the
        // success handler.
        dc_trySendChallengeCompleteTime = 10f;

        return retval;
    }

    /// <summary>
    /// Stops the resend countdown, drops the confirmed id from the queue and sends the next queued
    /// id, if any. For example, with queue [5] and last id 5, the queue empties and nothing more is
    /// sent.
    /// </summary>
    protected override void DC_ChallengeCompleteSuccessful()
    {
        dc_trySendChallengeCompleteTime = -1f;

        if (dc_newChallengesCompleted.Count > 0)
        {
            if (dc_newChallengesCompleted.Contains(dc_lastChallengeComplete))
                dc_newChallengesCompleted.Remove(dc_lastChallengeComplete);
            // Sending the next id restarts the countdown, so the queue drains one confirmation at
            // a time.
            if (dc_newChallengesCompleted.Count > 0)
                GlobalServices_DC_ChallengeComplete(true, dc_newChallengesCompleted[0]);
        }

        //refresh day screen
        if (TKara.TeakGame.screenManager != null && TKara.TeakGame.screenManager.ContainsScreen(typeof(TKara.DC_DayScreen)))
        {
            // If the day screen is open, it reloads the day it is showing so the completion
            // appears there.
            GlobalServices_DC_GetDay(true, TKara.DC_DayScreen.year, TKara.DC_DayScreen.month, TKara.DC_DayScreen.day);
        }

        base.DC_ChallengeCompleteSuccessful();
    }

    #endregion
    #region Save Local/Cloud

    /// <summary>
    /// The social save format version, the cloud save name shared by reading and writing, and the
    /// number of per-network flags read from the last downloaded copy.
    /// </summary>
    private const int social_read_version = 1000;
    private const string social_shared_OnlineSaveName = "social_shared";
    private int social_downloaded_nrofOnlineItems = 0;

    /// <summary>
    /// Uploads the social share data when there is at least one local item and the cloud has no
    /// copy of it, or the local item count is higher than the downloaded count.
    /// </summary>
    public void SaveInCloudIfNeeded()
    {
        bool saveIsNeeded = false;

        int currentNrofItems = 0;

        // The local count is the number of wait-date entries plus the number of list items in
        // every points dictionary. Three wait dates and two lists of 2 items give 7.
        currentNrofItems += GameSettings.Global.Social_sharewaitdate.Values.Count;

        for (int i = 0; i < GameSettings.Global.Social_pointscollected.Length; i++)
        {
            if (GameSettings.Global.Social_pointscollected[i] != null)
            {
                foreach (var a in GameSettings.Global.Social_pointscollected[i].Values)
                {
                    currentNrofItems += a.Count;
                }
            }
        }

        if (cloud_saves == null || !cloud_saves.ContainsKey(social_shared_OnlineSaveName) || currentNrofItems > social_downloaded_nrofOnlineItems)
        {
            if (currentNrofItems > 0)
                saveIsNeeded = true;
        }

        if (saveIsNeeded)
        {
            string cloudData = null;

            MemoryStream ms = null;
            try
            {
                ms = new MemoryStream();
                // The layout is the version, then the wait-date count with int key and long value
                // pairs, then the type count with each type's index and keys. Each key is followed
                // by its items, and each item holds an int, a length-prefixed string and its
                // OnNetwork flags. GetCloudSavesCompleted reads the same order.
                using (BinaryWriter bin = new BinaryWriter(ms))
                {
                    bin.Write(social_read_version);

                    //Write wait dates list
                    bin.Write(GameSettings.Global.Social_sharewaitdate.Keys.Count);
                    foreach (var a in GameSettings.Global.Social_sharewaitdate.Keys)
                    {
                        bin.Write(a);
                        bin.Write(GameSettings.Global.Social_sharewaitdate[a]);
                    }

                    //Write points collected list
                    int pointsSocialTypesCount = GameSettings.Global.Social_pointscollected.Length;
                    bin.Write(pointsSocialTypesCount);
                    for (int i = 0; i < pointsSocialTypesCount; i++)
                    {
                        // The type index is written in front of each type's entries, and the
                        // reader casts it back to SocialPointsType.
                        bin.Write(i);

                        var pointsOfType = GameSettings.Global.Social_pointscollected[i];
                        bin.Write(pointsOfType == null ? 0 : pointsOfType.Keys.Count);
                        if (pointsOfType != null)
                        {
                            foreach (var a in pointsOfType.Keys)
                            {
                                bin.Write(a);
                                bin.Write(pointsOfType[a].Count);
                                foreach (var b in pointsOfType[a])
                                {
                                    bin.Write(b.Value_int);
                                    // A null string is written as empty, because BinaryWriter
                                    // cannot write null.
                                    bin.Write(b.Value_string == null ? "" : b.Value_string);
                                    bin.Write(b.OnNetwork.Length);
                                    foreach (var c in b.OnNetwork)
                                    {
                                        bin.Write(c);
                                    }
                                }
                            }
                        }
                    }

                    bin.BaseStream.Flush();
                    bin.BaseStream.Position = 0;
                    byte[] allBytes = new byte[bin.BaseStream.Length];
                    for (int i = 0; i < allBytes.Length; i++)
                    {
                        allBytes[i] = (byte)bin.BaseStream.ReadByte();
                    }

                    cloudData = StringHelper.ToWebSafeBase64(allBytes);
                }
            }
            catch
            {
            }
            finally
            {
                if (ms != null)
                    ms.Dispose();
            }

            // The encoded data is handed to the base save call under the shared save name.
            GameSettings.Global.GlobalServicesManager.GlobalServices_SaveData(social_shared_OnlineSaveName, cloudData);
        }
    }

    /// <summary>
    /// After the base stores the cloud saves, merges the shared social save into local state, then
    /// uploads local items if the cloud copy has fewer.
    /// </summary>
    public override void GetCloudSavesCompleted()
    {
        base.GetCloudSavesCompleted();

        if (cloud_saves != null)
        {
            foreach (var a in cloud_saves.Values)
            {
                try
                {
                    // Only the save with the shared social name is decoded; any other save is
                    // ignored here.
                    if (a.SaveName == social_shared_OnlineSaveName)
                    {
                        // The count is reset before parsing, so it reflects only this download,
                        // even if decoding fails partway.
                        social_downloaded_nrofOnlineItems = 0;

                        if (a.SaveData != null && a.SaveData.Trim().Length > 1)
                        {
                            MemoryStream ms = null;
                            try
                            {
                                ms = new MemoryStream(StringHelper.FromWebSafeBase64(a.SaveData));
                                using (BinaryReader bin = new BinaryReader(ms))
                                {
                                    ms = null;

                                    int version = bin.ReadInt32();

                                    //Read wait dates list
                                    int waitDatesCount = bin.ReadInt32();
                                    for (int i = 0; i < waitDatesCount; i++)
                                    {
                                        int key = bin.ReadInt32();
                                        long val = bin.ReadInt64();
                                        // A wait date already held locally is kept, and the cloud
                                        // value is used only for keys that are missing.
                                        if (!GameSettings.Global.Social_sharewaitdate.ContainsKey(key))
                                        {
                                            GameSettings.Global.Social_sharewaitdate.Add(key, val);
                                        }
                                    }

                                    //Read points collected list
                                    int pointsSocialTypesCount = bin.ReadInt32();
                                    for (int i = 0; i < pointsSocialTypesCount; i++)
                                    {
                                        int pointsSocialType = bin.ReadInt32();
                                        // The wait-date counter variable is reused here to hold
                                        // the number of keys for this points type.
                                        waitDatesCount = bin.ReadInt32();
                                        for (int j = 0; j < waitDatesCount; j++)
                                        {
                                            int itemKey = bin.ReadInt32();
                                            int itemValue_Count = bin.ReadInt32();
                                            for (int k = 0; k < itemValue_Count; k++)
                                            {
                                                int itempValue_int = bin.ReadInt32();
                                                string itempValue_str = bin.ReadString();
                                                int onlineListLength = bin.ReadInt32();
                                                for (int l = 0; l < onlineListLength; l++)
                                                {
                                                    // The flag's position in the OnNetwork list is cast
                                                    // to SocialNetworkEnum, so the order of that list
                                                    // must match the enum. An item is added once for
                                                    // each network flagged true.
                                                    if (bin.ReadBoolean())
                                                    {
                                                        GameSettings.Global.social_AddToShareList_common((GameSettings.SharedItem.SocialPointsType)pointsSocialType, itemKey, itempValue_int, itempValue_str, (GameSettings.SharedItem.SocialNetworkEnum)l, true);
                                                    }

                                                    // Every flag is counted, whether true or false, so 2
                                                    // items on 3 networks add 6.
                                                    social_downloaded_nrofOnlineItems++;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            catch
                            {
                            }
                            finally
                            {
                                if (ms != null)
                                    ms.Dispose();

                                // Social points are refreshed even if decoding failed, so whatever
                                // was merged so far is shown.
                                GameSettings.Global.social_RefreshSocialPoints();
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            // Runs after the merge, so the comparison uses the count just downloaded.
            SaveInCloudIfNeeded();
        }
    }

    public override void SaveCloudDataCompleted(SavedData saveData)
    {
        base.SaveCloudDataCompleted(saveData);
    }

    #endregion

    #region Sign In/Out

    protected override void SignOutSuccessful()
    {
        base.SignOutSuccessful();

        TKara.ScreenManager.AchievementManager.Reset();
    }

    /// <summary>
    /// Does not call the base. A skipped fetch only pushes local social data to the cloud, and a
    /// full refresh rechecks achievements online.
    /// </summary>
    protected override void refreshServiceData(bool _openPushChannel, bool _skipGet)
    {
        if (_skipGet)
        {
            SaveInCloudIfNeeded();
        }

        if (!_skipGet)
        {
            TKara.ScreenManager.AchievementManager.CheckEarnedAchivementsOnline();
        }
    }

    protected override void SignInSuccessful()
    {
        base.SignInSuccessful();
    }

    protected override void CreateUserSuccessful()
    {
        base.CreateUserSuccessful();
    }

    #endregion
    #region Challenges

    protected override void SendChallengeSuccessful(TurnInvite challengeInvite)
    {
        base.SendChallengeSuccessful(challengeInvite);
    }

    protected override void GetChallengesSuccessful()
    {
        base.GetChallengesSuccessful();

        BattlesPivotBase.RefreshAsap();

        if (useChallenges)
        {
            if (Challenges_Completed != null && Challenges_Completed.Length > 0)
            {
                for (int i = 0; i < Challenges_Completed.Length; i++)
                {
                    if (Challenges_Completed[i].isWinner)
                    {
                        GameSettings.Global.social_AddToShareList_battle(Challenges_Completed[i].challengerUserID, Challenges_Completed[i].challengeID, GameSettings.SharedItem.SocialNetworkEnum.Battle);
                    }
                }
                GameSettings.Global.social_RefreshSocialPoints();
            }

            GameSettings.Global.SaveManager.LoadSavedChallengePuzzles();
        }
    }

    #endregion
    #region Scores

    /// <summary>
    /// Does not call the base. When the saved points equal the local best for that leaderboard's
    /// game mode, that local entry is marked as online.
    /// </summary>
    protected override void GlobalServices_SaveScoreCompletedEvent(object sender, SavedScoreEventArgs e)
    {
        if (e != null && e.savedScore != null)
        {
            // A negative index means the leaderboard id matches no game mode, and the entry is
            // left unchanged.
            int localbest_index = GameSettings.Global.GetGameModeIndex(e.savedScore.LeaderboardId);
            if (localbest_index >= 0 && GameSettings.Global.LocalScores[localbest_index][0].score_raw == e.savedScore.Points)
                GameSettings.Global.LocalScores[localbest_index][0].isOnline = true;
        }
    }

    #endregion
    #region Update

    /// <summary>
    /// Counts down the daily-challenge resend timer and resends the oldest queued id when the timer
    /// reaches zero.
    /// </summary>
    public override void Update(float _elapsedTime)
    {
        base.Update(_elapsedTime);

        if (dc_trySendChallengeCompleteTime > 0)
        {
            dc_trySendChallengeCompleteTime -= _elapsedTime;
            // The countdown is only set again by the resend call itself, so an empty queue leaves
            // it at or below zero and stops the retries.
            if (dc_trySendChallengeCompleteTime <= 0 && dc_newChallengesCompleted.Count > 0)
            {
                GlobalServices_DC_ChallengeComplete(true, dc_newChallengesCompleted[0]);
            }
        }
    }

    #endregion
}
