using System;
using System.Collections.Generic;
using System.IO;
using SharedClasses;
using SolneRix.MinetixGamesServiceReference;

namespace TKara
{
    /// <summary>
    /// What kind of board a save holds.
    /// </summary>
    public enum SaveFileType { PicturePuzzle, TroubleBlock, Campaign, ScoreAttack }

    /// <summary>
    /// A saved board, kept as "&lt;userName&gt;_&lt;name&gt;.data" in the save container, written
    /// with a BinaryWriter (SavedPuzzle is the older XML form). Every member is written and read
    /// back in the same order; a missing, foreign or short file leaves Loaded false and the
    /// members at their defaults.
    /// </summary>
    public class SavedPuzzleBinary : ICloneable
    {
        /// <summary>
        /// First int of every file: "TKSB" read as a little-endian int, then the format version.
        /// </summary>
        private const int fileMagic = 0x42534B54;
        private const int fileVersion = 1;
        private const string extension = ".data";

        string name;
        public string Name { get { return name; } set { name = value; } }

        string userName;
        SaveFileType saveFileType;

        int percentCompleted;
        public int PercentCompleted { get { return percentCompleted; } set { percentCompleted = value; } }

        long timePlayed;
        public long TimePlayed { get { return timePlayed; } set { timePlayed = value; } }

        long timeLeft;
        public long TimeLeft { get { return timeLeft; } set { timeLeft = value; } }

        long besttimePlayed;
        public long BestTimePlayed { get { return besttimePlayed; } set { besttimePlayed = value; } }

        int moves;
        public int Moves { get { return moves; } set { moves = value; } }

        int movesLeft;
        public int MovesLeft { get { return movesLeft; } set { movesLeft = value; } }

        int bestCombo;
        public int BestCombo { get { return bestCombo; } set { bestCombo = value; } }

        int level;
        public int Level { get { return level; } set { level = value; } }

        int combos;
        public int Combos { get { return combos; } set { combos = value; } }

        int combosLastLevel;
        public int CombosLastLevel { get { return combosLastLevel; } set { combosLastLevel = value; } }

        int lockMaxAmount;
        public int LockMaxAmount { get { return lockMaxAmount; } set { lockMaxAmount = value; } }

        int bestmoves;
        public int BestMoves { get { return bestmoves; } set { bestmoves = value; } }

        /// <summary>
        /// The level meter, scaled by 10000 (see PatternLoader.SavePuzzle).
        /// </summary>
        int levelPoints;
        public int LevelPoints { get { return levelPoints; } set { levelPoints = value; } }

        int challengeID;
        public int ChallengeID { get { return challengeID; } set { challengeID = value; } }

        /// <summary>
        /// Block types row by row, index = y * width + x.
        /// </summary>
        int[] patternData;
        public int[] PatternData { get { return patternData; } set { patternData = value; } }

        List<LockedBlock> lockedBlocks;
        public List<LockedBlock> LockedBlocks { get { return lockedBlocks; } set { lockedBlocks = value; } }

        List<KillerBlock> killerBlocks;
        public List<KillerBlock> KillerBlocks { get { return killerBlocks; } set { killerBlocks = value; } }

        List<int> unlockedBlocks;
        public List<int> UnlockedBlocks { get { return unlockedBlocks; } set { unlockedBlocks = value; } }

        List<int> blockTypeMatches;
        public List<int> BlockTypeMatches { get { return blockTypeMatches; } set { blockTypeMatches = value; } }

        /// <summary>
        /// Campaign objective grid [x, y]; -1 marks a cell with no objective.
        /// </summary>
        int[,] markedBlocks;
        public int[,] MarkedBlocks { get { return markedBlocks; } set { markedBlocks = value; } }

        bool mapObjectiveComplete;
        public bool MapObjectiveComplete { get { return mapObjectiveComplete; } set { mapObjectiveComplete = value; } }

        int[] mapObjectiveCurrentAmount;
        public int[] MapObjectiveCurrentAmount { get { return mapObjectiveCurrentAmount; } set { mapObjectiveCurrentAmount = value; } }

        bool loaded;
        public bool Loaded { get { return loaded; } }

        /// <summary>
        /// Counted by the SaveManager; after a few failed writes it stops retrying.
        /// </summary>
        public int TimesSaveFailed;

        /// <summary>
        /// A new, empty save (Loaded is false).
        /// </summary>
        public SavedPuzzleBinary(string puzzleName, string userName, SaveFileType type)
        {
            this.name = puzzleName;
            this.userName = userName;
            this.saveFileType = type;
            challengeID = -1;
            lockedBlocks = new List<LockedBlock>();
            killerBlocks = new List<KillerBlock>();
            unlockedBlocks = new List<int>();
            blockTypeMatches = new List<int>();
        }

        /// <summary>
        /// Reads "&lt;userName&gt;_&lt;puzzleName&gt;.data" from the container's content path. A
        /// container passed in stays open; a null one is opened on the save path and closed here.
        /// </summary>
        public SavedPuzzleBinary(StorageContainerUniversal sc, string puzzleName, string userName, SaveFileType type)
            : this(puzzleName, userName, type)
        {
            bool shouldDisposeContainer = false;
            if (sc == null)
            {
                sc = new StorageContainerUniversal(GameSettings.Global.SaveManager.SavePath);
                shouldDisposeContainer = true;
            }

            try
            {
                string fullPath = FullPath(sc);
                bool roaming = GameSettings.Global.SaveManager.SupportRoamingSettings;
                if (sc.FileExists(fullPath, roaming))
                {
                    SavedPuzzleBinary read = new SavedPuzzleBinary(puzzleName, userName, type);
                    using (Stream s = sc.OpenFile(fullPath, FileMode.Open))
                    using (BinaryReader reader = new BinaryReader(s))
                    {
                        read.Read(reader);
                    }
                    // Only a file read to its end replaces the defaults.
                    read.CopyTo(this);
                    loaded = true;
                }
            }
            catch (Exception)
            {
                // Short, damaged or unreadable files count as no save.
                loaded = false;
            }
            finally
            {
                if (shouldDisposeContainer)
                    sc.Dispose();
            }
        }

        /// <summary>
        /// The board of an online turn game, built from the decoded turn data: this player's score
        /// and lives, the shared board, its locks and killers. ChallengeID is the game's id.
        /// </summary>
        public SavedPuzzleBinary(GlobalServicesManager.DecodedTurnData turnData, TurnData turn)
            : this(turn.turnInfo.turnID.ToString() + "_turn", GameSettings.Global.ServiceManager.LastServiceID_nonnull, SaveFileType.ScoreAttack)
        {
            challengeID = turn.turnInfo.turnID;

            // The same player index GameplayScreen uses when it sends a move.
            int playerIndex = (turn.turnInfo.playerIDs != null && turn.turnInfo.playerIDs.Length > 0 && turn.turnInfo.playerIDs[0] == GameSettings.Global.ServiceManager.OnlineUserID) ? 0 : 1;

            moves = turnData.Moves;
            if (turnData.Score != null && turnData.Score.Length > playerIndex)
                percentCompleted = (int)turnData.Score[playerIndex];
            if (turnData.Lives != null && turnData.Lives.Length > playerIndex)
                movesLeft = turnData.Lives[playerIndex];

            level = LevelHelper.turn_MinorLevelFromRound(turn.turnInfo.currentround);
            unlockedBlocks = LevelHelper.BlockTypesForLevel(level);
            // The lock cap follows the level as on a major level-up (majorLevel + 1), from the
            // second major level on.
            int majorLevel = LevelHelper.MajorLevelFromMinor(level);
            lockMaxAmount = majorLevel > 1 ? majorLevel + 1 : 0;

            if (turnData.Blocks != null)
            {
                int width = turnData.Blocks.GetLength(0);
                int height = turnData.Blocks.GetLength(1);
                patternData = new int[width * height];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        patternData[y * width + x] = turnData.Blocks[x, y];
            }

            if (turnData.Locks != null)
            {
                foreach (var p in turnData.Locks)
                {
                    LockedBlock lockedBlock = new LockedBlock(p.X, p.Y, true);
                    lockedBlock.locked = true;
                    lockedBlocks.Add(lockedBlock);
                }
            }

            if (turnData.Killers != null)
            {
                // Each killer is {x, y, killInMoves}.
                foreach (int[] k in turnData.Killers)
                {
                    if (k != null && k.Length >= 3)
                        killerBlocks.Add(new KillerBlock(k[0], k[1], k[2], moves));
                }
            }

            loaded = patternData != null;
        }

        private string FullPath(StorageContainerUniversal sc)
        {
            return Path.Combine(sc.ContentPath, userName + "_" + name + extension);
        }

        /// <summary>
        /// Writes the file, replacing any older one. Returns false when the save has no name;
        /// write errors are thrown to the caller, which counts them in TimesSaveFailed.
        /// </summary>
        public bool Save(StorageContainerUniversal sc)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            bool shouldDisposeContainer = false;
            if (sc == null)
            {
                sc = new StorageContainerUniversal(GameSettings.Global.SaveManager.SavePath);
                shouldDisposeContainer = true;
            }

            try
            {
                string fullPath = FullPath(sc);
                bool roaming = GameSettings.Global.SaveManager.SupportRoamingSettings;
                if (sc.FileExists(fullPath, roaming))
                    sc.DeleteFile(fullPath, roaming);

                using (Stream s = sc.CreateFile(fullPath, roaming))
                using (BinaryWriter writer = new BinaryWriter(s))
                {
                    Write(writer);
                }
            }
            finally
            {
                if (shouldDisposeContainer)
                    sc.Dispose();
            }

            TimesSaveFailed = 0;
            return true;
        }

        private void Write(BinaryWriter writer)
        {
            writer.Write(fileMagic);
            writer.Write(fileVersion);
            writer.Write((int)saveFileType);

            writer.Write(name ?? "");
            writer.Write(percentCompleted);
            writer.Write(timePlayed);
            writer.Write(timeLeft);
            writer.Write(besttimePlayed);
            writer.Write(moves);
            writer.Write(movesLeft);
            writer.Write(bestCombo);
            writer.Write(level);
            writer.Write(combos);
            writer.Write(combosLastLevel);
            writer.Write(lockMaxAmount);
            writer.Write(bestmoves);
            writer.Write(levelPoints);
            writer.Write(challengeID);

            WriteInts(writer, patternData);

            // Only active tiles are stored: x, y and whether the countdown has run out.
            List<LockedBlock> locks = ActiveLocks(lockedBlocks);
            writer.Write(locks.Count);
            foreach (LockedBlock lockedBlock in locks)
            {
                writer.Write(lockedBlock.x);
                writer.Write(lockedBlock.y);
                writer.Write(lockedBlock.locked);
            }

            // x, y and the moves still to go.
            List<KillerBlock> killers = ActiveKillers(killerBlocks);
            writer.Write(killers.Count);
            foreach (KillerBlock killerBlock in killers)
            {
                writer.Write(killerBlock.x);
                writer.Write(killerBlock.y);
                writer.Write(killerBlock.killInMoves);
            }

            WriteInts(writer, unlockedBlocks == null ? null : unlockedBlocks.ToArray());
            WriteInts(writer, blockTypeMatches == null ? null : blockTypeMatches.ToArray());

            if (markedBlocks == null)
            {
                writer.Write(-1);
            }
            else
            {
                int width = markedBlocks.GetLength(0);
                int height = markedBlocks.GetLength(1);
                writer.Write(width);
                writer.Write(height);
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        writer.Write(markedBlocks[x, y]);
            }

            writer.Write(mapObjectiveComplete);
            WriteInts(writer, mapObjectiveCurrentAmount);
        }

        private void Read(BinaryReader reader)
        {
            if (reader.ReadInt32() != fileMagic || reader.ReadInt32() != fileVersion)
                throw new InvalidDataException("not a saved board of this version");
            saveFileType = (SaveFileType)reader.ReadInt32();

            name = reader.ReadString();
            percentCompleted = reader.ReadInt32();
            timePlayed = reader.ReadInt64();
            timeLeft = reader.ReadInt64();
            besttimePlayed = reader.ReadInt64();
            moves = reader.ReadInt32();
            movesLeft = reader.ReadInt32();
            bestCombo = reader.ReadInt32();
            level = reader.ReadInt32();
            combos = reader.ReadInt32();
            combosLastLevel = reader.ReadInt32();
            lockMaxAmount = reader.ReadInt32();
            bestmoves = reader.ReadInt32();
            levelPoints = reader.ReadInt32();
            challengeID = reader.ReadInt32();

            patternData = ReadInts(reader);

            int count = ReadCount(reader, 9);
            lockedBlocks = new List<LockedBlock>(count);
            for (int i = 0; i < count; i++)
            {
                int x = reader.ReadInt32();
                int y = reader.ReadInt32();
                bool locked = reader.ReadBoolean();
                LockedBlock lockedBlock = new LockedBlock(x, y, locked);
                lockedBlock.locked = locked;
                lockedBlocks.Add(lockedBlock);
            }

            count = ReadCount(reader, 12);
            killerBlocks = new List<KillerBlock>(count);
            for (int i = 0; i < count; i++)
            {
                int x = reader.ReadInt32();
                int y = reader.ReadInt32();
                int killInMoves = reader.ReadInt32();
                killerBlocks.Add(new KillerBlock(x, y, killInMoves, moves));
            }

            int[] ints = ReadInts(reader);
            unlockedBlocks = ints == null ? new List<int>() : new List<int>(ints);
            ints = ReadInts(reader);
            blockTypeMatches = ints == null ? new List<int>() : new List<int>(ints);

            int width = reader.ReadInt32();
            if (width < 0)
            {
                markedBlocks = null;
            }
            else
            {
                int height = ReadCount(reader, 4 * Math.Max(1, width));
                markedBlocks = new int[width, height];
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        markedBlocks[x, y] = reader.ReadInt32();
            }

            mapObjectiveComplete = reader.ReadBoolean();
            mapObjectiveCurrentAmount = ReadInts(reader);
        }

        /// <summary>
        /// An int array as its length (-1 for null) and its values.
        /// </summary>
        private static void WriteInts(BinaryWriter writer, int[] values)
        {
            if (values == null)
            {
                writer.Write(-1);
                return;
            }
            writer.Write(values.Length);
            foreach (int value in values)
                writer.Write(value);
        }

        private static int[] ReadInts(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            if (length < 0)
                return null;
            CheckRemaining(reader, (long)length * 4);
            int[] values = new int[length];
            for (int i = 0; i < length; i++)
                values[i] = reader.ReadInt32();
            return values;
        }

        /// <summary>
        /// Reads a count and checks that count elements of elementSize bytes are still in the
        /// file, so a damaged count can't allocate a huge list.
        /// </summary>
        private static int ReadCount(BinaryReader reader, int elementSize)
        {
            int count = reader.ReadInt32();
            if (count < 0)
                throw new InvalidDataException("negative count");
            CheckRemaining(reader, (long)count * elementSize);
            return count;
        }

        private static void CheckRemaining(BinaryReader reader, long bytes)
        {
            if (bytes > reader.BaseStream.Length - reader.BaseStream.Position)
                throw new EndOfStreamException();
        }

        private static List<LockedBlock> ActiveLocks(List<LockedBlock> list)
        {
            List<LockedBlock> result = new List<LockedBlock>();
            if (list != null)
                foreach (LockedBlock lockedBlock in list)
                    if (lockedBlock.active) result.Add(lockedBlock);
            return result;
        }

        private static List<KillerBlock> ActiveKillers(List<KillerBlock> list)
        {
            List<KillerBlock> result = new List<KillerBlock>();
            if (list != null)
                foreach (KillerBlock killerBlock in list)
                    if (killerBlock.active) result.Add(killerBlock);
            return result;
        }

        /// <summary>
        /// Copies every member into target: arrays and lists are copied, and the Locker and
        /// Killer tiles are new objects in the same state, so later play doesn't change the copy.
        /// </summary>
        private void CopyTo(SavedPuzzleBinary target)
        {
            target.name = name;
            target.userName = userName;
            target.saveFileType = saveFileType;
            target.percentCompleted = percentCompleted;
            target.timePlayed = timePlayed;
            target.timeLeft = timeLeft;
            target.besttimePlayed = besttimePlayed;
            target.moves = moves;
            target.movesLeft = movesLeft;
            target.bestCombo = bestCombo;
            target.level = level;
            target.combos = combos;
            target.combosLastLevel = combosLastLevel;
            target.lockMaxAmount = lockMaxAmount;
            target.bestmoves = bestmoves;
            target.levelPoints = levelPoints;
            target.challengeID = challengeID;
            target.patternData = patternData == null ? null : (int[])patternData.Clone();

            target.lockedBlocks = new List<LockedBlock>();
            foreach (LockedBlock lockedBlock in ActiveLocks(lockedBlocks))
            {
                LockedBlock copy = new LockedBlock(lockedBlock.x, lockedBlock.y, lockedBlock.locked);
                copy.locked = lockedBlock.locked;
                target.lockedBlocks.Add(copy);
            }

            target.killerBlocks = new List<KillerBlock>();
            foreach (KillerBlock killerBlock in ActiveKillers(killerBlocks))
                target.killerBlocks.Add(new KillerBlock(killerBlock.x, killerBlock.y, killerBlock.killInMoves, moves));

            target.unlockedBlocks = unlockedBlocks == null ? null : new List<int>(unlockedBlocks);
            target.blockTypeMatches = blockTypeMatches == null ? null : new List<int>(blockTypeMatches);
            target.markedBlocks = markedBlocks == null ? null : (int[,])markedBlocks.Clone();
            target.mapObjectiveComplete = mapObjectiveComplete;
            target.mapObjectiveCurrentAmount = mapObjectiveCurrentAmount == null ? null : (int[])mapObjectiveCurrentAmount.Clone();
        }

        /// <summary>
        /// A copy for the save cache; it reports Loaded, as it holds a whole board.
        /// </summary>
        public object Clone()
        {
            SavedPuzzleBinary sp = new SavedPuzzleBinary(name, userName, saveFileType);
            CopyTo(sp);
            sp.loaded = true;
            return sp;
        }
    }
}
