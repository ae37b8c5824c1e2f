/*
 * Reads and writes one user's saved game state as a binary stream: the help flag, scoreboard
 * entries grouped by slot, planet help flags, best results per planet, pending and stored SP
 * records, and a few help flags. readData follows the stream layout named by the inherited
 * LoadedFileVersion and reads older layouts into the same fields. writeData writes only the
 * version-1700 layout, or hands the whole write to GameSettings.Global.SaveManager when
 * WriteFromActiveData is set. Both methods set the inherited hasData when a section holds content,
 * so the field order in the two methods must stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SharedClasses {
    public class SavedUserData : SavedUserDataBase {
        #region Public methods
        /// <summary>
        /// Passes false for the active-data flag, so writeData serializes this object's own fields.
        /// </summary>
        public SavedUserData(string _serviceid) : base(_serviceid, false) { }
        /// <summary>
        /// When _writeFromActiveData is true, writeData ignores every field below and lets
        /// SaveManager.WriteActiveUserData write the stream.
        /// </summary>
        public SavedUserData(string _serviceid, bool _writeFromActiveData) : base(_serviceid, _writeFromActiveData) { }
        #endregion

        #region Structures
        /// <summary>
        /// Stored as a string name followed by a boolean; planethelp_s holds these in file order.
        /// </summary>
        public struct PlanetHelp {
            public string name;
            public bool hasdisplayed;
        }

        /// <summary>
        /// On disk in this field order: name, bestStars (one byte from 1700, an Int16 before),
        /// bestMoves as Int32, then bestTime and bestScore as Int64.
        /// </summary>
        public struct Planet {
            public string name;
            public byte bestStars;
            public int bestMoves;
            public long bestTime;
            public long bestScore;
        }

        /// <summary>
        /// Written as one byte for atype and an Int64 for date.
        /// </summary>
        public struct SPData_wait {
            public byte atype;
            public long date;
        }

        /// <summary>
        /// One flat record per type, key, value and network; files from 1500 and 1600 stored these
        /// nested, and readData turns them into this form.
        /// </summary>
        public struct SPData {
            public byte sptype;
            public int key;
            public int value_int;
            public string value_string;
            public byte network;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Every "LoadedFileVersion &gt;= 1700" branch in readData reads the layout that writeData
        /// produces, so changing the written layout needs a new version number and matching read
        /// branches.
        /// </summary>
        protected override int saveFileVersion {
            get {
                return 1700;
            }
        }
        #endregion

        #region Public fields
        public bool displayhelp;
        /// <summary>
        /// When readData creates it, it has three slots indexed by the stored slot byte, and each
        /// slot is a list that stays null until an entry lands in it.
        /// </summary>
        public List<ScoreboardEntry>[] scores = null;
        public PlanetHelp[] planethelp_s;
        public Planet[] planet_s;
        public bool help_hdbho;
        /// <summary>
        /// Its length is stored as a single byte, so only arrays of up to 255 entries round-trip.
        /// </summary>
        public byte[] help_hdgho;
        public bool help_hdfho;
        public SPData_wait[] sp_wait;
        public SPData[] sp_data;
        #endregion // Public fields

        #region Protected methods
        /// <summary>
        /// Reads sections in stream order, with most sections in their own try block so that a
        /// short or older stream keeps whatever was read before the failure. The result is always
        /// true because every exception is caught.
        /// </summary>
        protected override bool readData(BinaryReader reader) {
            bool ret;

            ret = true;
            try {
                displayhelp = reader.ReadBoolean();
                int scr_a, scr_i, scr_j;
                // Files up to version 1500 start with a list of Int32 and boolean pairs, which is
                // read only to move past it.
                if (LoadedFileVersion <= 1500) {
                    scr_a = reader.ReadInt32();
                    for (scr_i = 0; scr_i < scr_a; scr_i++) {
                        scr_j = reader.ReadInt32();
                        reader.ReadBoolean();
                    }
                }
                scr_a = reader.ReadInt32();
                // The array is created only for a non-zero count; entries are added to any lists
                // already present rather than replacing them.
                if (scr_a > 0) {
                    if (scores == null) scores = new List<ScoreboardEntry>[3];
                }
                byte scoreSlot;
                ScoreboardEntry se;
                for (scr_i = 0; scr_i < scr_a; scr_i++) {
                    // From 1700 the slot is a byte; older files store an Int32, which the cast
                    // narrows to its low byte.
                    scoreSlot = (LoadedFileVersion >= 1700) ? reader.ReadByte() : (byte)reader.ReadInt32();
                    se = new ScoreboardEntry();
                    // Entries have a userid from version 1700 (written with base version 1050).
                    se.Read(reader, LoadedFileVersion >= 1700);
                    // Entries with a slot of 3 or more have already been read, so the stream stays
                    // aligned, but they are dropped.
                    if (scores.Length > scoreSlot) {
                        if (scores[scoreSlot] == null) scores[scoreSlot] = new List<ScoreboardEntry>();
                        scores[scoreSlot].Add(se);
                    }
                }
                try {
                    // Up to version 1300 this section is a count of groups, each with an Int16
                    // count of booleans, all read and discarded, so planethelp_s keeps its earlier
                    // value.
                    byte help_a = (LoadedFileVersion >= 1700) ? reader.ReadByte() : (byte)reader.ReadInt16();
                    if (LoadedFileVersion <= 1300) {
                        short help_j;
                        int help_i;
                        for (help_i = 0; help_i < help_a; help_i++) {
                            help_j = reader.ReadInt16();
                            for (int help_j1 = 0; help_j1 < help_j; help_j1++) {
                                reader.ReadBoolean();
                            }
                        }
                    } else {
                        // A count of zero gives null, which matches writeData writing 0 for a null
                        // array.
                        this.planethelp_s = (help_a > 0) ?new PlanetHelp[help_a] : null;
                        for (int i = 0; i < help_a; i++) {
                            this.planethelp_s[i].name = reader.ReadString();
                            this.planethelp_s[i].hasdisplayed = reader.ReadBoolean();
                        }
                    }
                } catch { }
                ushort planetCount;
                try {
                    // Older files store an Int32 count that is narrowed to ushort, so for example
                    // 70000 becomes 4464.
                    planetCount = (LoadedFileVersion >= 1700) ? reader.ReadUInt16() : (ushort)reader.ReadInt32();
                    this.planet_s = (planetCount > 0) ? new Planet[planetCount] : null;
                    for (int i = 0; i < planetCount; i++) {
                        this.planet_s[i].name = reader.ReadString();
                        this.planet_s[i].bestStars = (LoadedFileVersion >= 1700) ? reader.ReadByte() : (byte)reader.ReadInt16();
                        this.planet_s[i].bestMoves = reader.ReadInt32();
                        this.planet_s[i].bestTime = reader.ReadInt64();
                        this.planet_s[i].bestScore = reader.ReadInt64();
                    }
                    // Only a non-empty planet list marks the data as present; nothing here sets
                    // hasData back to false.
                    if (planetCount > 0) hasData = true;
                } catch { }
               
                // Awaiting client data to send
                sp_wait = null;

                // Stored user data
                sp_data = null;
                try {
                    // Files older than 1500 have no SP section, so sp_wait and sp_data stay null.
                    if (LoadedFileVersion >= 1500) {
                        byte sp_w1 = (LoadedFileVersion >= 1700) ? reader.ReadByte() : (byte)reader.ReadInt32();
                        sp_wait = (sp_w1 > 0) ? new SPData_wait[sp_w1] : null;
                        for (int i = 0; i < sp_w1; i++) {
                            sp_wait[i].atype = (LoadedFileVersion >= 1700) ? reader.ReadByte() : (byte)reader.ReadInt32();
                            sp_wait[i].date = reader.ReadInt64();
                        }

                        // All three stored layouts are collected into this one flat list.
                        List<SPData> sp_list = new List<SPData>();
                        if (LoadedFileVersion >= 1600) {
                            if (LoadedFileVersion >= 1700) {
                                // In the 1700 layout each record is stored flat, and an empty
                                // string is mapped back to null because writeData stores null as
                                // an empty string.
                                int sp_cnt = reader.ReadInt32();
                                for (int i = 0; i < sp_cnt; i++) {
                                    byte sptype = reader.ReadByte();
                                    int key = reader.ReadInt32();
                                    int value_int = reader.ReadInt32();
                                    string value_string = reader.ReadString();
                                    byte network = reader.ReadByte();
                                    sp_list.Add(new SPData() {
                                        key = key,
                                        sptype = sptype,
                                        value_int = value_int,
                                        value_string = (value_string != null && value_string.Length == 0) ? null : value_string,
                                        network = network
                                    });
                                }                                
                            } else {
                                // Number of SPTypes
                                byte spTypeCount = (LoadedFileVersion >= 1700) ? reader.ReadByte() : (byte)reader.ReadInt32();
                                // In the 1600 layout records are nested by type, then key, then
                                // value pair, then one boolean per network; each true flag at
                                // index n becomes a record with network n, so flags false, true,
                                // true give networks 1 and 2.
                                for (int t = 0; t < spTypeCount; t++) {
                                    // SPType
                                    byte tmpByte = (LoadedFileVersion >= 1700) ? reader.ReadByte() : (byte)reader.ReadInt32();
                                    int keyCount = reader.ReadInt32();
                                    string tmpString;
                                    int tmpInt;
                                    int tmpC;
                                    for (int i = 0; i < keyCount; i++) {
                                        // Key
                                        tmpInt = reader.ReadInt32();
                                        // Number sets
                                        for (int j = reader.ReadInt32(), k = 0; k < j; k++) {
                                            // Int value
                                            tmpC = reader.ReadInt32();
                                            // String value
                                            tmpString = reader.ReadString();
                                            // Number networks
                                            byte sp_w2 = (LoadedFileVersion >= 1700) ? reader.ReadByte() : (byte)reader.ReadInt32();
                                            for (int n = 0; n < sp_w2; n++) {
                                                if (reader.ReadBoolean())
                                                    sp_list.Add(new SPData() {
                                                        key = tmpInt,
                                                        sptype = tmpByte,
                                                        value_int = tmpC,
                                                        value_string = (tmpString != null && tmpString.Length == 0) ? null : tmpString,
                                                        network = (byte)n
                                                    });
                                            }
                                        }
                                    }
                                }
                            }
                        } else {
                            // In the 1500 layout there are two blocks of key, value sets and
                            // per-network flags; this first block becomes records of sptype 2 with
                            // no string value.
                            int tmpCount = reader.ReadInt32();
                            // Actions
                            int tmpActionId;
                            for (int i = 0; i < tmpCount; i++) {
                                // ActionId
                                tmpActionId = reader.ReadInt32();
                                // Number of sets
                                int tmpSetsNum = reader.ReadInt32();
                                int tmpPath;
                                for (int j = 0; j < tmpSetsNum; j++) {
                                    tmpPath = reader.ReadInt32();
                                    int tmpNetworksNum = reader.ReadInt32();
                                    for (int k = 0; k < tmpNetworksNum; k++) {
                                        if (reader.ReadBoolean())
                                            sp_list.Add(new SPData() {
                                                key = tmpActionId,
                                                sptype = 2, // PathToString = 2
                                                value_int = tmpPath,
                                                value_string = null,
                                                network = (byte)k
                                            });
                                    }
                                }
                            }
                            // This second block uses the same nesting and becomes records of
                            // sptype 1.
                            tmpCount = reader.ReadInt32();
                            int tmpFourNums;
                            for (int i = 0; i < tmpCount; i++) {
                                // ActionId
                                tmpFourNums = reader.ReadInt32();
                                // Number of sets
                                int tmpSetsNum = reader.ReadInt32();
                                int tmpPath;
                                for (int j = 0; j < tmpSetsNum; j++) {
                                    tmpPath = reader.ReadInt32();
                                    int tmpNetworksNum = reader.ReadInt32();
                                    for (int k = 0; k < tmpNetworksNum; k++) {
                                        if (reader.ReadBoolean())
                                            sp_list.Add(new SPData() {
                                                key = tmpFourNums,
                                                sptype = 1, // FourUShortsToString = 1
                                                value_int = tmpPath,
                                                value_string = null,
                                                network = (byte)k
                                            });
                                    }
                                }
                            }
                        }
                        // An empty list leaves sp_data null instead of holding an empty array.
                        if (sp_list.Count > 0) {
                            sp_data = sp_list.ToArray();
                            hasData = true;
                        }
                    }
                } catch (Exception) {
                }
                try {
                    help_hdbho = reader.ReadBoolean();
                    // From 1700 the count and each value are bytes; older files store Int16 values
                    // that are narrowed to bytes.
                    byte rdhelp_a = (LoadedFileVersion >= 1700) ? reader.ReadByte() : (byte)reader.ReadInt16();
                    help_hdgho = (rdhelp_a > 0) ? new byte[rdhelp_a] : null;
                    for (int help_i = 0; help_i < rdhelp_a; help_i++) {
                        help_hdgho[help_i] = (LoadedFileVersion >= 1700) ? reader.ReadByte() : (byte)reader.ReadInt16();
                    }
                } catch { }
                // This last field sits in its own try block, so a stream that ends before it still
                // keeps every earlier section.
                try {
                    help_hdfho = reader.ReadBoolean();
                } catch { }
            } catch {
            }
            return ret;
        }

        /// <summary>
        /// Writes the sections in the same order as readData's 1700 branches. Any exception turns
        /// the result into false, though bytes already written stay in the writer.
        /// </summary>
        protected override bool writeData(BinaryWriter writer) {
            bool ret;

            ret = true;
            try {
                if (WriteFromActiveData) {
                    // hasData is passed by reference so that SaveManager can set it.
                    ret = GameSettings.Global.SaveManager.WriteActiveUserData(writer, ref hasData);
                } else {

                    writer.Write(displayhelp);
                    // The count has to come before the entries, so a first pass counts them with
                    // the same filter as the writing loop; if the two filters differ, readData
                    // would read out of step.
                    int scr_a = 0;
                    if (scores != null) {
                        for (int scr_i = 0; scr_i < scores.Length; scr_i++) {
                            if (scores[scr_i] == null) continue;
                            foreach (ScoreboardEntry se in scores[scr_i]) {
                                if (se != null) {
                                    if (se.username != null || se.userid > 0) scr_a++;
                                }
                            }
                        }
                    }
                    writer.Write(scr_a);
                    if (scores != null) {
                        for (int scr_i = 0; scr_i < scores.Length; scr_i++) {
                            if (scores[scr_i] == null) continue;
                            foreach (ScoreboardEntry se in scores[scr_i]) {
                                if (se != null) {
                                    if (se.username != null || se.userid > 0) {
                                        // The slot index goes out as a byte, which matches the
                                        // byte read for version 1700 and up.
                                        writer.Write((byte)scr_i);
                                        se.Write(writer);
                                        if (!hasData) hasData = true;
                                    }
                                }
                            }
                        }
                    }

                    // The length is narrowed to a byte, so only up to 255 entries round-trip.
                    byte tmp8a = (this.planethelp_s == null) ? (byte)0 : (byte)this.planethelp_s.Length;
                    writer.Write(tmp8a);
                    for (int i = 0; i < tmp8a; i++) {
                        // BinaryWriter throws on a null string, so a null name makes this method
                        // return false.
                        writer.Write(this.planethelp_s[i].name);
                        writer.Write(this.planethelp_s[i].hasdisplayed);
                    }

                    // The planet count is narrowed to ushort to match the UInt16 that readData
                    // reads for version 1700.
                    ushort planetCount = (this.planet_s == null) ? (ushort)0 : (ushort)this.planet_s.Length;
                    writer.Write(planetCount);
                    if (this.planet_s != null) {
                        foreach (Planet wa in this.planet_s) {
                            writer.Write(wa.name);
                            writer.Write(wa.bestStars);
                            writer.Write(wa.bestMoves);
                            writer.Write(wa.bestTime);
                            writer.Write(wa.bestScore);
                        }
                    }

                    // The wait count is narrowed to a byte, and a null array is written as zero
                    // entries.
                    byte tmpWait = (sp_wait != null) ? (byte)sp_wait.Length : (byte)0;
                    writer.Write(tmpWait);
                    if (tmpWait > 0) {
                        foreach (SPData_wait sw in sp_wait) {
                            writer.Write(sw.atype);
                            writer.Write(sw.date);
                        }
                    }
                    
                    int tmpCnt = (sp_data != null) ? sp_data.Length : 0;
                    writer.Write(tmpCnt);
                    for (int i = 0; i < tmpCnt; i++) {
                        writer.Write(sp_data[i].sptype);
                        writer.Write(sp_data[i].key);
                        writer.Write(sp_data[i].value_int);
                        // A null string is written as empty, and readData turns it back into null.
                        writer.Write(sp_data[i].value_string ?? string.Empty);
                        writer.Write(sp_data[i].network);
                    }

                    writer.Write(help_hdbho);
                    // A null array and an empty array both go out as count 0 and are both read
                    // back as null.
                    if (this.help_hdgho != null) {
                        writer.Write((byte)this.help_hdgho.Length);
                        foreach (byte b in this.help_hdgho) {
                            writer.Write(b);
                        }
                    } else {
                        writer.Write((byte)0);
                    }
                    writer.Write(help_hdfho);
                }
            } catch {
                // Any failure, such as a null string, ends the write with false.
                ret = false;
            }
            return ret;
        }
        #endregion // Protected methods
    }
}
