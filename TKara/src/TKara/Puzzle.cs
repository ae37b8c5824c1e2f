/*
 * Puzzle data that can be serialized. ContentObject adds an asset name kept out of XML. Puzzle
 * keeps the XML fields (name, medal move limits, texture name, background, music and ambience cue
 * names, pattern data) apart from runtime-only fields marked XmlIgnore (dimensions, tile size,
 * tiles per row, texture, block type data). The loading constructor deserializes an XML asset into
 * a temporary Puzzle and copies its values, taking grid and tile size from GameSettings and
 * loading the tile texture itself.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;
using System.IO;
using FloodedRenderEngine;
using SharedClasses;

namespace TKara
{
    [ObfuscationAttribute(Feature = "renaming", ApplyToMembers = true)]
    [ObfuscationAttribute(Feature = "properties renaming")]
    public abstract class ContentObject
    {
        /// <summary>
        /// Ignored by XML, so a deserialized Puzzle has no asset name beyond what its constructor
        /// sets.
        /// </summary>
        [XmlIgnoreAttribute]
        public string AssetName
        {
            get { return assetName; }
            set { assetName = value; }
        }
        private string assetName;
    };

    [ObfuscationAttribute(Feature = "renaming", ApplyToMembers = true)]
    [ObfuscationAttribute(Feature = "properties renaming")]
    public class Puzzle : ContentObject, ICloneable
    {
        public string Name { get { return name; } set { name = value; } }
        private string name;
        public int[] MedalMaxMoves { get { return medalMaxMoves; } set { medalMaxMoves = value; } }
        private int [] medalMaxMoves;
        [XmlIgnoreAttribute]
        public Point PuzzleDimensions { get { return puzzleDimensions; } set { puzzleDimensions = value; } }
        private Point puzzleDimensions;
        [XmlIgnoreAttribute]
        public Point TileSize { get { return tileSize; } set { tileSize = value; } }
        /// <summary>
        /// Defaults to 32x32; the loading constructor replaces it with GameSettings.tileSize.
        /// </summary>
        private Point tileSize = new Point(32, 32);
        [XmlIgnoreAttribute]
        public int TilesPerRow { get { return tilesPerRow; } set { tilesPerRow = value; } }
        private int tilesPerRow;
        public String TextureName { get { return textureName; } set { textureName = value; } }
        private String textureName;
        [XmlIgnoreAttribute]
        public Texture2D Texture
        {
            // Outside Puzzle game mode the getter returns the shared object material's texture and
            // ignores the stored one.
            get {
                if (GameSettings.gameMode != GameMode.Puzzle)
                    return GameSettings.ObjectMaterial.Texture;
                else
                    return texture;
            }
            set { texture = value; }
        }
        private Texture2D texture;
        [XmlIgnoreAttribute]
        public BlockTypeData BlockTypeData { get { return blockTypeData; } set { blockTypeData = value; } }
        private BlockTypeData blockTypeData;
        public String Background { get { return background; } set { background = value; } }
        private String background;
        public String MusicCueName { get { return musicCueName; } set { musicCueName = value; } }
        private String musicCueName;
        public String AmbienceCueName { get { return ambienceCueName; } set { ambienceCueName = value; } }
        private String ambienceCueName;
        public int[] PatternData { get { return patternData; } set { patternData = value; } }
        private int[] patternData;

        /// <summary>
        /// PatternData is copied to a new array, while MedalMaxMoves and the texture are shared
        /// references. BlockTypeData is not copied. The texture is read through the getter, so
        /// outside Puzzle mode the clone stores the object material's texture.
        /// </summary>
        public Object Clone()
        {
            return new Puzzle() { AssetName = this.AssetName, PatternData = this.PatternData.Clone() as int [], PuzzleDimensions = this.PuzzleDimensions, MusicCueName = this.MusicCueName,
                                    AmbienceCueName = this.AmbienceCueName, Name = this.Name, MedalMaxMoves = this.MedalMaxMoves, TileSize = this.TileSize,
                                    texture = this.Texture, TextureName = this.TextureName, Background = this.Background, TilesPerRow = this.TilesPerRow };
        }

        /// <summary>
        /// XmlSerializer also uses this constructor; the zeroed pattern is nrOfBlocks.X *
        /// nrOfBlocks.Y long, e.g. 8x8 gives 64, until deserialized data replaces it.
        /// </summary>
        public Puzzle(){
            Name = "";
            musicCueName = "";
            ambienceCueName = "";
            background = "";
            textureName = "";
            patternData = new int[GameSettings.nrOfBlocks.X * GameSettings.nrOfBlocks.Y];
        }


        /// <summary>
        /// Reads "Content/Puzzles/&lt;puzzleName&gt;.xml" from the app assets through
        /// Game.Activity.Assets.
        /// </summary>
        public Puzzle(ContentManager content, string puzzleName)
        {
            string extension = ".xml";

            Puzzle tempPuzzle = null;
            string puzzleFileName = "Content/Puzzles/" + puzzleName + extension;

            using (System.IO.Stream puzzleFileStream = Game.Activity.Assets.Open(puzzleFileName))
            {
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(puzzleFileStream))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Puzzle));
                    tempPuzzle = (Puzzle)serializer.Deserialize(reader);
                    if (tempPuzzle == null)
                        tempPuzzle = new Puzzle();
                    reader.Close();
                }
                puzzleFileStream.Close();
            }

            this.AssetName = tempPuzzle.AssetName;
            this.Name = tempPuzzle.Name;
            this.MedalMaxMoves = tempPuzzle.MedalMaxMoves;
            // Dimensions and tile size come from global settings, not from the file.
            this.PuzzleDimensions = GameSettings.nrOfBlocks;
            this.textureName = tempPuzzle.TextureName;
            this.tileSize = GameSettings.tileSize;
            this.texture = content.Load<Texture2D>(Path.Combine(GameSettings.Global.texturesFolder + "\\Tiles", tempPuzzle.TextureName));
            // Integer division: a 256-pixel-wide texture with 32-pixel tiles gives 8 tiles per
            // row.
            this.tilesPerRow = this.texture.Width / this.tileSize.X;
            this.background = tempPuzzle.Background;
            this.musicCueName = tempPuzzle.MusicCueName;
            this.ambienceCueName = tempPuzzle.AmbienceCueName;
            // The deserialized pattern array is taken as is, not copied.
            this.patternData = tempPuzzle.PatternData;
        }        
    }
}
