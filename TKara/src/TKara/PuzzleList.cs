/*
 * Loads a list of puzzle entries from an XML asset and fills in each entry's progress display. The
 * list constructor deserializes a List<PuzzleListItem> and calls Load on every item. Load takes
 * the item's saved record from the save manager's cache, or reads it from storage and caches it
 * when the read succeeds. It then fills the completion text, play time, moves, thumbnail rectangle
 * and best medal. Fields under the medal region are runtime-only and kept out of both XML and
 * content serialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using FloodedRenderEngine;
using SharedClasses;


namespace TKara
{
    [ObfuscationAttribute(Feature = "renaming", ApplyToMembers = true)]
    [ObfuscationAttribute(Feature = "properties renaming")]
    public class PuzzleList : ICloneable
    {
        public List<PuzzleListItem> PuzzleItems { get { return puzzleItems; } set { puzzleItems = value; } }
        List<PuzzleListItem> puzzleItems;

        /// <summary>
        /// The clone shares the same list instance, so changes to its items or membership show in
        /// both.
        /// </summary>
        public Object Clone()
        {
            return new PuzzleList() { PuzzleItems = this.PuzzleItems };
        }

        public PuzzleList()
        {
            puzzleItems = new List<PuzzleListItem>();
        }

        /// <summary>
        /// serviceid is passed to each item to build its save cache key; sc is the storage read
        /// when a record is not cached.
        /// </summary>
        public PuzzleList(ContentManager contentManager, StorageContainerUniversal sc, string serviceid, string listName)
        {
            string folder = contentManager.RootDirectory;
            string filename = "Content/Puzzles/" + listName + ".xml";

            using (System.IO.Stream saveFileStream = Game.Activity.Assets.Open(filename))
            {
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(saveFileStream))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<PuzzleListItem>));
                    puzzleItems = (List<PuzzleListItem>)serializer.Deserialize(reader);
                    // Every entry loads its saved state during construction, so building a list
                    // touches save data for each puzzle in it.
                    foreach (PuzzleListItem item in puzzleItems)
                        item.Load(contentManager, sc, serviceid);
                    reader.Close();
                }
                saveFileStream.Close();
            }

        }
    }

    [ObfuscationAttribute(Feature = "renaming", ApplyToMembers = true)]
    [ObfuscationAttribute(Feature = "properties renaming")]
    public class PuzzleListItem : ICloneable
    {
        public string Name { get { return name; } set { name = value; } }
        private string name;
        public string PrintName { get { return printName; } set { printName = value; } }
        private string printName;

        public int[] MedalMaxMoves { get { return medalMaxMoves; } set { medalMaxMoves = value; } }
        private int[] medalMaxMoves;

        #region Puzzle completed / Medal
        [ContentSerializerIgnore]
        [XmlIgnoreAttribute]
        public Rectangle ThumbTexture { get { return thumbTexture; } set { thumbTexture = value; } }
        private Rectangle thumbTexture;
        [ContentSerializerIgnore]
        [XmlIgnoreAttribute]
        public string Completed { get { return completed; } set { completed = value; } }
        private string completed;
        [ContentSerializerIgnore]
        [XmlIgnoreAttribute]
        public int BestMedal { get { return bestMedal; } set { bestMedal = value; } }
        private int bestMedal;
        [ContentSerializerIgnore]
        [XmlIgnoreAttribute]
        public string ElapsedTime { get { return elapsedTime; } set { elapsedTime = value; } }
        private string elapsedTime;
        [ContentSerializerIgnore]
        [XmlIgnoreAttribute]
        public string Moves { get { return moves; } set { moves = value; } }
        private string moves;
        #endregion

        /// <summary>
        /// Fields are copied one by one, but MedalMaxMoves stays a shared array.
        /// </summary>
        public object Clone()
        {
            return new PuzzleListItem()
            {
                name = this.Name,
                printName = this.PrintName,
                bestMedal = this.BestMedal,
                medalMaxMoves = this.MedalMaxMoves,
                completed = this.Completed,
                elapsedTime = this.ElapsedTime,
                moves = this.Moves,
                thumbTexture = this.ThumbTexture
            };
        }

        public PuzzleListItem()
        {
        }

        public void Load(ContentManager contentManager, StorageContainerUniversal sc, string serviceid)
        {
            SavedPuzzleBinary savedPuzzle = null;

            // Cache key is the service id, an underscore, then the puzzle name.
            string totalName = serviceid + "_" + name;
            if (GameSettings.Global.SaveManager.SavedPuzzles.ContainsKey(totalName))
                savedPuzzle = GameSettings.Global.SaveManager.SavedPuzzles[totalName];
            else
            {
                // Records that fail to load are not cached, so a later Load tries storage again.
                savedPuzzle = new SavedPuzzleBinary(sc, name, serviceid, SaveFileType.PicturePuzzle);
                if( savedPuzzle.Loaded)
                    GameSettings.Global.SaveManager.SavedPuzzles.Add(totalName, savedPuzzle);
            }
            if (savedPuzzle.Loaded)
            {
                // Below 1 percent the text is empty; e.g. 0 gives "", 45 gives "45%".
                Completed = savedPuzzle.PercentCompleted + "%";
                if( savedPuzzle.PercentCompleted < 1 )
                    Completed = "";
                // For durations under a day, TimeSpan text begins with hh:mm:ss, so the first 8
                // characters give e.g. "01:02:03".
                ElapsedTime = TimeSpan.FromTicks(savedPuzzle.TimePlayed).ToString().Substring(0, 8);
                Moves = savedPuzzle.Moves.ToString();
                // The thumbnail is looked up by this item's Name in the picture puzzle material,
                // or is empty when that material is not loaded.
                ThumbTexture = (PicturePuzzleScreen.PuzzleTilesMaterial == null) ? Rectangle.Empty :  PicturePuzzleScreen.PuzzleTilesMaterial.GetTileByName(this.Name).SourceRectangle;

                // A medal is set only after a recorded best time, with 1 as the best. With limits
                // {20, 30, 40}, 25 best moves gives 2. A count over 40 leaves bestMedal unchanged,
                // which is 0 for a new item. At least three limits are needed here.
                if (savedPuzzle.BestTimePlayed > 0)
                {
                    if (savedPuzzle.BestMoves <= medalMaxMoves[0])
                        bestMedal = 1;
                    else if (savedPuzzle.BestMoves <= medalMaxMoves[1])
                        bestMedal = 2;
                    else if (savedPuzzle.BestMoves <= medalMaxMoves[2])
                        bestMedal = 3;
                }
            }
            else
            {
                // With no saved record, the defaults read as unplayed: no completion, zero time
                // and zero moves.
                Completed = "";
                ElapsedTime = "00:00:00";
                Moves = "0";
                ThumbTexture = (PicturePuzzleScreen.PuzzleTilesMaterial == null) ? Rectangle.Empty : PicturePuzzleScreen.PuzzleTilesMaterial.GetTileByName(this.Name).SourceRectangle;
            }
           
        }
        
    }
}
