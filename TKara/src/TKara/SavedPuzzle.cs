/*
 * Keeps one puzzle's progress for one user as XML in a storage container. Load reads
 * "<userName>_<puzzleName>.data" with XmlSerializer and copies the deserialized fields into this
 * instance. If that attempt throws, a second pass walks the XML by hand, recovers a subset of
 * fields and resets the rest. Save first turns the XmlIgnore lists LockedBlocks and KillerBlocks
 * into Point and Vector3 lists, serializes to memory and then replaces the file. Clone makes an
 * in-memory copy that is marked as loaded, and both Load and Save accept a null container by
 * creating and disposing their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using System.Xml;
using SharedClasses;
using System.Reflection;

namespace TKara
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Obfuscation(Feature = "properties renaming")]
    public class SavedPuzzle : ICloneable
    {
		string name;
        public string Name { get { return name; } set { name = value; } }

		int percentCompleted;
		public int PercentCompleted { get { return percentCompleted; } set { percentCompleted = value;} }

		long timePlayed;
		public long TimePlayed { get { return timePlayed; } set { timePlayed = value;} }

		long timeLeft;
        public long TimeLeft { get { return timeLeft; } set { timeLeft = value; } }

		int moves;
        public int Moves { get { return moves; } set { moves = value; } }

		int bestCombo;
        public int BestCombo { get { return bestCombo; } set { bestCombo = value; } }

		int level;
        public int Level { get { return level; } set { level = value; } }

		int combos;
        public int Combos { get { return combos; } set { combos = value; } }

		int combosLastLevel;
        public int CombosLastLevel { get { return combosLastLevel; } set { combosLastLevel = value; } }

		int blockTypes;
        public int BlockTypes { get { return blockTypes; } set { blockTypes = value; } }

		List<int> blockTypeMatches;
        public List<int> BlockTypeMatches { get { return blockTypeMatches; } set { blockTypeMatches = value; } }

		int lockMaxAmount;
        public int LockMaxAmount { get { return lockMaxAmount; } set { lockMaxAmount = value; } }

		/// <summary>
		/// LockedBlock lists are not serialized directly; Save mirrors them into LockedBlocksReal
		/// and Load rebuilds them from it.
		/// </summary>
		[XmlIgnore]
        List<LockedBlock> lockedBlocks;
        [XmlIgnore]
        public List<LockedBlock> LockedBlocks { get { return lockedBlocks; } set { lockedBlocks = value; } }

        /// <summary>
        /// Serialized form of LockedBlocks: each Point holds a block's x and y.
        /// </summary>
        List<Point> lockedBlocksReal;
        public List<Point> LockedBlocksReal { get { return lockedBlocksReal; } set { lockedBlocksReal = value; } }

        /// <summary>
        /// Has no public property, so XmlSerializer never writes it; it comes only from the
        /// constructor or Load arguments and forms the first part of the file name.
        /// </summary>
        string userName;
        /// <summary>
        /// Exposed read-only, so XmlSerializer does not serialize it. Load sets it to true after a
        /// deserialization or fallback parse, and to false when the file is missing; Clone always
        /// sets it to true.
        /// </summary>
        bool loaded;
        public bool Loaded { get { return loaded; } }

        [XmlIgnore]
		List<KillerBlock> killerBlocks;
        [XmlIgnore]
        public List<KillerBlock> KillerBlocks { get { return killerBlocks; } set { killerBlocks = value; } }

		/// <summary>
		/// Serialized form of KillerBlocks: X and Y are the block position and Z is killInMoves,
		/// and Load casts all three back to int.
		/// </summary>
		List<Vector3> killerBlocksReal;
        public List<Vector3> KillerBlocksReal { get { return killerBlocksReal; } set { killerBlocksReal = value; } }

		int movesLeft;
        public int MovesLeft { get { return movesLeft; } set { movesLeft = value; } }

        List<int> unlockedBlocks;
        public List<int> UnlockedBlocks { get { return unlockedBlocks; } set { unlockedBlocks = value; } }

        int levelPoints;
        public int LevelPoints { get { return levelPoints; } set { levelPoints = value; } }

		int bestmoves;
        public int BestMoves { get { return bestmoves; } set { bestmoves = value; } }

		long besttimePlayed;
        public long BestTimePlayed { get { return besttimePlayed; } set { besttimePlayed = value; } }

		int challengeID;
        public int ChallengeID { get { return challengeID; } set { challengeID = value; } }

        /// <summary>
        /// When no save file exists, Load sets this to 81 zeros (9 * 9).
        /// </summary>
        int[] patternData;
        public int[] PatternData { get { return patternData; } set { patternData = value; } }

        public object Clone()
        {
            // PatternData is copied element by element through Array.Clone, so changing a cell in
            // the copy does not touch this instance.
            SavedPuzzle sp = new SavedPuzzle
            {
                patternData = this.PatternData.Clone() as int[],
                userName = this.userName,
                name = Name,
                percentCompleted = PercentCompleted,
                timePlayed = TimePlayed,
                timeLeft = TimeLeft,
                moves = Moves,
                bestCombo = BestCombo,
                level = Level,
                combos = Combos,
                combosLastLevel = CombosLastLevel,
                lockMaxAmount = LockMaxAmount,
                lockedBlocks = new List<LockedBlock>()
            };
            // GetRange(0, Count) returns a new list of the same elements, so adding or removing
            // blocks in one puzzle does not change the other's list.
            sp.lockedBlocks.AddRange(this.LockedBlocks.GetRange(0, this.LockedBlocks.Count));
            sp.blockTypes = BlockTypes;
            // The clone and this instance share the same list object here, and also for
            // UnlockedBlocks below, so a change to either list shows in both.
            sp.blockTypeMatches = BlockTypeMatches;
            // LockedBlocksReal and KillerBlocksReal are not set in the clone; Save rebuilds them
            // from the block lists before serializing, so they are not needed until then.
            sp.killerBlocks = new List<KillerBlock>();
            sp.killerBlocks.AddRange(this.KillerBlocks.GetRange(0, this.KillerBlocks.Count));
            sp.movesLeft = MovesLeft;
            sp.unlockedBlocks = UnlockedBlocks;
            sp.levelPoints = LevelPoints;
            sp.bestmoves = BestMoves;
            sp.besttimePlayed = BestTimePlayed;
            sp.challengeID = ChallengeID;
            sp.loaded = true;
            return sp;
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the instance that Load
        /// deserializes into.
        /// </summary>
        public SavedPuzzle()
        {
            // -1 is the starting ChallengeID; the fallback parser uses the same value when the
            // element text is empty.
            challengeID = -1;
        }

        public SavedPuzzle(string puzzleName, string userName)
        {
            this.name = puzzleName;
            this.userName = userName;
            challengeID = -1;
        }

        /// <summary>
        /// Loads with inList false, so every stored field is read, not just the summary values.
        /// </summary>
        public SavedPuzzle(StorageContainerUniversal sc, string puzzleName, string userName)
        {
            Load(sc, puzzleName, userName, false);
        }

        /// <summary>
        /// With inList true, only PercentCompleted, TimePlayed and Moves are copied from the file;
        /// every other field keeps its current value.
        /// </summary>
        public void Load(StorageContainerUniversal sc, string puzzleName, string userName, bool inList)
        {
            // Reset before reading, so a summary load or a fallback parse that finds no usable ID
            // still ends with -1.
            challengeID = -1;
		    name = puzzleName;
			this.userName = userName;
            bool shouldDisposeContainer = true;
            // A container made here uses an empty string argument and is disposed at the end; a
            // container passed by the caller stays open.
            if (sc == null)
                sc = new StorageContainerUniversal("");
            else
                shouldDisposeContainer = false;
            string extension = ".data";
            // For user "u" and puzzle "p" this gives "u_p.data". Save builds the same name, so the
            // two must stay in step.
            string fileName = userName + "_" + puzzleName + extension;
            string fullPath = Path.Combine(sc.ContentPath, fileName);
            // Whether roaming storage is checked comes from the global save settings, the same
            // flag Save passes.
            if (sc.FileExists(fullPath, GameSettings.Global.SaveManager.SupportRoamingSettings))
            {
                try
                {
                    using (var s = sc.OpenFile(fullPath, FileMode.Open))
                    {
                        if (s == null)
                        {
                            patternData = new int[9 * 9];
                            loaded = false;
                        }
                        using (var reader = XmlReader.Create(s))
                        {
                            var sr = new XmlSerializer(typeof(SavedPuzzle));
                            // CanDeserialize checks that the reader is on a root element the
                            // serializer recognizes. If it returns false, no field is copied and
                            // loaded is not changed.
                            if (sr.CanDeserialize(reader))
                            {
                                var sp = (SavedPuzzle)sr.Deserialize(reader);
                                // A null result is replaced by a default instance, so the copies
                                // below take default values and ChallengeID becomes -1.
                                if (sp == null)
                                    sp = new SavedPuzzle();
                                PercentCompleted = sp.PercentCompleted;
                                TimePlayed = sp.TimePlayed;
                                Moves = sp.Moves;
                                if (!inList)
                                {
                                    TimeLeft = sp.TimeLeft;
                                    BestCombo = sp.BestCombo;
                                    Level = sp.Level;
                                    Combos = sp.Combos;
                                    CombosLastLevel = sp.CombosLastLevel;
                                    BlockTypes = sp.BlockTypes;
                                    LockMaxAmount = sp.LockMaxAmount;
                                    LockedBlocksReal = sp.LockedBlocksReal;
                                    // Rebuilds the runtime block list from the serialized points,
                                    // one LockedBlock per Point.
                                    this.LockedBlocks = new List<LockedBlock>();
                                    for (int i = 0; i < LockedBlocksReal.Count; i++)
                                    {
                                        this.LockedBlocks.Add(new LockedBlock(LockedBlocksReal[i].X, LockedBlocksReal[i].Y));
                                    }
                                    this.patternData = sp.PatternData;
                                    BlockTypeMatches = sp.BlockTypeMatches;
                                    // A file without a KillerBlocksReal element leaves the
                                    // deserialized list null, so an empty list is used and the
                                    // loop below adds nothing.
                                    if (sp.KillerBlocksReal == null)
                                    {
                                        KillerBlocksReal = new List<Vector3>();
                                    }
                                    else
                                        KillerBlocksReal = sp.KillerBlocksReal;
                                    this.KillerBlocks = new List<KillerBlock>();
                                    for (int i = 0; i < KillerBlocksReal.Count; i++)
                                    {
                                        // Z holds killInMoves as written by Save and is cast back
                                        // to int. The Moves value loaded above is passed as the
                                        // fourth argument.
                                        this.KillerBlocks.Add(new KillerBlock((int)KillerBlocksReal[i].X, (int)KillerBlocksReal[i].Y, (int)KillerBlocksReal[i].Z, Moves));
                                    }
                                    MovesLeft = sp.MovesLeft;
                                    // Same null handling as KillerBlocksReal, so UnlockedBlocks is
                                    // never null after a full load.
                                    if (sp.UnlockedBlocks == null)
                                    {
                                        UnlockedBlocks = new List<int>();
                                    }
                                    else
                                        UnlockedBlocks = sp.UnlockedBlocks;
                                    LevelPoints = sp.LevelPoints;
                                    BestTimePlayed = sp.BestTimePlayed;
                                    BestMoves = sp.BestMoves;
                                    ChallengeID = sp.ChallengeID;
                                }
                                loaded = true;
                            }
                            reader.Close();
                        }
                        if (s != null)
                            s.Close();
                    }
                }
                catch
                {
                    // Any exception in the first attempt lands here, and the file is reopened and
                    // read node by node. nodeName is the most recent element name and decides
                    // where each text node goes.
                    string nodeName = "";
                    string parentNodeName = "";
                    using (var s = sc.OpenFile(fullPath, FileMode.Open))
                    {
                        using (var reader = XmlReader.Create(s))
                        {
                            var patternData = new List<int>();
                            LockedBlocks = new List<LockedBlock>();
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element)
                                    nodeName = reader.Name;
                                // Nested "int" elements do not replace parentNodeName. For
                                // <PatternData><int>4</int></PatternData>, the text "4" arrives
                                // with nodeName "int" and parentNodeName "PatternData", so it is
                                // added to the pattern.
                                if (reader.NodeType == XmlNodeType.Element && nodeName != "int")
                                    parentNodeName = nodeName;
                                else
                                    if (reader.NodeType == XmlNodeType.Text)
                                    switch (nodeName)
                                    {
                                        // Each numeric case maps empty element text to a default
                                        // value and parses anything else with Convert, which uses
                                        // the current culture.
                                        case "PercentCompleted":
                                            {
                                                if (reader.Value.Length == 0)
                                                {
                                                    PercentCompleted = 0;
                                                }
                                                else
                                                    PercentCompleted = Convert.ToInt32(reader.Value);
                                            }
                                            break;
                                        case "TimePlayed":
                                            {
                                                if (reader.Value.Length == 0)
                                                {
                                                    TimePlayed = 0;
                                                }
                                                else
                                                    TimePlayed = TimeSpan.FromSeconds((double)Convert.ToSingle(reader.Value)).Ticks;
                                            }
                                            break;
                                        case "Moves":
                                            {
                                                if (reader.Value.Length == 0)
                                                {
                                                    Moves = 0;
                                                }
                                                else
                                                    Moves = Convert.ToInt32(reader.Value);
                                            }
                                            break;
                                        case "TimeLeft":
                                            {
                                                if (reader.Value.Length == 0)
                                                {
                                                    TimeLeft = 0;
                                                }
                                                else
                                                    TimeLeft = TimeSpan.FromSeconds((double)Convert.ToSingle(reader.Value)).Ticks;
                                            }
                                            break;
                                        case "BestCombo":
                                            {
                                                if (reader.Value.Length == 0)
                                                {
                                                    BestCombo = 0;
                                                }
                                                else
                                                    BestCombo = Convert.ToInt32(reader.Value);
                                            }
                                            break;
                                        case "ChallangeID":
                                            {
                                                if (reader.Value.Length == 0)
                                                {
                                                    // Empty text gives -1, the same starting value the
                                                    // constructors use.
                                                    ChallengeID = -1;
                                                }
                                                else
                                                    ChallengeID = Convert.ToInt32(reader.Value);
                                            }
                                            break;
                                        case "Level":
                                            {
                                                if (reader.Value.Length == 0)
                                                {
                                                    Level = 0;
                                                }
                                                else
                                                    Level = Convert.ToInt32(reader.Value);
                                            }
                                            break;
                                        case "Combos":
                                            {
                                                if (reader.Value.Length == 0)
                                                {
                                                    Combos = 0;
                                                }
                                                else
                                                    Combos = Convert.ToInt32(reader.Value);
                                            }
                                            break;
                                        case "CombosLastLevel":
                                            {
                                                if (reader.Value.Length == 0)
                                                {
                                                    CombosLastLevel = 0;
                                                }
                                                else
                                                    CombosLastLevel = Convert.ToInt32(reader.Value);
                                            }
                                            break;
                                        case "BlockTypes":
                                            {
                                                if (reader.Value.Length == 0)
                                                {
                                                    BlockTypes = 0;
                                                }
                                                else
                                                    BlockTypes = Convert.ToInt32(reader.Value);
                                            }
                                            break;
                                        case "LockMaxAmount":
                                            {
                                                if (reader.Value.Length == 0)
                                                {
                                                    LockMaxAmount = 0;
                                                }
                                                else
                                                    LockMaxAmount = Convert.ToInt32(reader.Value);
                                            }
                                            break;
                                        case "LockedBlocksReal":
                                            {
                                                // Any text under this element only replaces
                                                // LockedBlocksReal with a new empty list; no points
                                                // are read into it.
                                                LockedBlocksReal = new List<Point>();
                                            }
                                            break;
                                        case "int":
                                            {
                                                // Only ints under PatternData are collected. Ints
                                                // inside any other list element are skipped.
                                                if (parentNodeName == "PatternData")
                                                {
                                                    patternData.Add(Convert.ToInt32(reader.Value));
                                                }
                                            }
                                            break;
                                    }
                            }
                            // The array length is the number of ints found, so it can differ from
                            // the 81 cells made when no file exists.
                            this.patternData = patternData.ToArray();
                            // Fields that this parse does not recover are reset to empty lists or
                            // zero, so nothing left from an earlier load stays behind.
                            BlockTypeMatches = new List<int>();
                            KillerBlocksReal = new List<Vector3>();
                            KillerBlocks = new List<KillerBlock>();
                            MovesLeft = 0;
                            UnlockedBlocks = new List<int>();
                            LevelPoints = 0;
                            BestTimePlayed = 0;
                            BestMoves = 0;
                            // Set to true even though only part of the data was recovered.
                            loaded = true;
                            reader.Close();
                        }
                        s.Close();
                    }
                }
            }
            else
            {
                // With no file, only name, userName and ChallengeID (-1) have been set, and the
                // pattern starts as 81 zero cells.
                patternData = new int[9 * 9];
                loaded = false;
            }
            // Only a container created at the start of this method is disposed; a caller's
            // container is left open.
            if (shouldDisposeContainer)
                sc.Dispose();
        }

        /// <summary>
        /// Save writes the whole object as UTF-16 XML to "&lt;userName&gt;_&lt;name&gt;.data". Any
        /// exception is swallowed, and the method returns false when the file was not written.
        /// </summary>
        public bool Save(StorageContainerUniversal sc)
        {
            // Same ownership rule as Load: a container created here is disposed before returning.
            bool shouldDisposeContainer = true;
            if (sc == null)
                sc = new StorageContainerUniversal("");
            else
                shouldDisposeContainer = false;
            string extension = ".data";
            string fullPath = Path.Combine(sc.ContentPath, userName + "_" + name + extension);
            bool saved = false;
            try
            {
                // LockedBlocks and KillerBlocks are XmlIgnore, so their contents only reach the
                // file through these lists rebuilt just before serializing.
                LockedBlocksReal = new List<Point>();
                for (int i = 0; i < this.LockedBlocks.Count; i++)
                {
                    LockedBlocksReal.Add(new Point(this.LockedBlocks[i].x, this.LockedBlocks[i].y));
                }
                KillerBlocksReal = new List<Vector3>();
                for (int i = 0; i < this.KillerBlocks.Count; i++)
                {
                    // killInMoves goes into the Vector3's Z component; Load reads it back as
                    // (int)Z.
                    KillerBlocksReal.Add(new Vector3(this.KillerBlocks[i].x, this.KillerBlocks[i].y, this.KillerBlocks[i].killInMoves));
                }
                // The XML is built in memory first, so an exception thrown while serializing
                // happens before the file on disk is deleted.
                var buffer = new MemoryStream();
                var settings = new XmlWriterSettings();
                settings.Encoding = Encoding.Unicode;
                using (var writer = XmlWriter.Create(buffer, settings))
                {
                    var serializer = new XmlSerializer(typeof(SavedPuzzle));
                    serializer.Serialize(writer, this);
                    writer.Close();
                }
                byte[] bytes = buffer.ToArray();
                // Any existing file is deleted, and a new one is created and filled with the
                // buffered bytes.
                if (sc.FileExists(fullPath, GameSettings.Global.SaveManager.SupportRoamingSettings))
                    sc.DeleteFile(fullPath, GameSettings.Global.SaveManager.SupportRoamingSettings);
                using (var s = sc.CreateFile(fullPath, GameSettings.Global.SaveManager.SupportRoamingSettings))
                {
                    s.Write(bytes, 0, bytes.Length);
                    s.Close();
                }
                // Reached only after the bytes are written, so a false return means an exception
                // happened before this point.
                saved = true;
            }
            catch
            { }
            if (shouldDisposeContainer)
                sc.Dispose();
            return saved;
        }
    }
}
