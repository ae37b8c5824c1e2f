/*
 * Sets up the board state when a level starts, writes it back on save, and handles teardown and
 * background loading. LoadPuzzle (picture puzzles) and LoadPatterns (block-matching modes) follow
 * the same steps. Each resets the shared counters in GameSettings, picks or creates a
 * SavedPuzzleBinary, registers block types in a BlockTypeData and publishes the puzzle and save as
 * GameSettings.CurrentPuzzle and CurrentSavedPuzzle. It then fills the grid and tries
 * ReadFromSavedPuzzle, building a fresh layout when that returns false. SavePuzzle does the
 * reverse: it flattens the grid row by row into the same PatternData layout ReadFromSavedPuzzle
 * reads, so both must keep the y-outer, x-inner order. All state lives in static GameSettings
 * fields, so a load has to run first or SavePuzzle finds no save object and returns.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Flood_Game;

namespace TKara
{
    /// <summary>
    /// Holds no instance state; every member is static and works on GameSettings, so the struct
    /// only groups the loader routines.
    /// </summary>
    struct PatternLoader
    {
        #region Loading Puzzle Patterns

        /// <summary>
        /// Prepares the picture puzzle puzzleName and returns a one-element list holding its
        /// solution pattern. Blocks is filled from the user's save unless skipLoad is true or the
        /// read fails. Otherwise it starts from a fixed scramble of row and column shifts, and the
        /// score then reflects how much of the picture is already in place. Blocks must already be
        /// allocated, since only the types of existing cells are changed.
        /// </summary>
        public static List<Pattern> LoadPuzzle(ContentManager contentManager, String puzzleName, ref Block[][] blocks, bool skipLoad)
        {
            // Every per-game counter is cleared first so nothing from the previous level survives
            // when no save is read; ReadFromSavedPuzzle overwrites many of these again on success.
            GameSettings.score = 0;
            GameSettings.ResetDrawnScore();
            GameSettings.moves = 0;
            GameSettings.numCombos = 0;
            GameSettings.numCombosLastLevel = 0;
            GameSettings.bestCombo = 0;
            GameSettings.timer = 0f;
            GameSettings.elapsedPlayTime = 0f;
            GameSettings.lockMaxAmount = 0;
            GameSettings.blockTypeMatches = new List<int>();
            GameSettings.unlockedBlocks = new List<int>();
            GameSettings.lockedBlocks.Clear();
            GameSettings.killerBlocks.Clear();
            GameSettings.deathByBlock = false;
            GameSettings.levelPoints = 0;

            GameSettings.newBlocks = new List<int>();
            GameSettings.blockHelpNeeded = false;
            GameSettings.newBlockOnScreen = false;

            GameSettings.addBlockNext = false;
            GameSettings.nextBlock = 0;

            // Picture puzzles start as non-challenge games; a save can restore a ChallengeID
            // later.
            GameSettings.multiplayer_ID = -1;

            // The Puzzle is loaded by name through contentManager; its texture, dimensions and
            // PatternData drive everything below.
            Puzzle puzzle = new Puzzle(contentManager, puzzleName);

            // set pattern types 
            BlockTypeData blockTypeData = new BlockTypeData(new Rectangle(0, 0, puzzle.Texture.Width, puzzle.Texture.Height));
            // Counts the tiles in the puzzle texture. The expression evaluates left to right as
            // ((Width / tileWidth) * Height) / tileHeight, so a 256 by 192 texture with 64 pixel
            // tiles gives (4 * 192) / 64 = 12 types, numbered 0 to 11.
            int tilesTotal = puzzle.Texture.Width / GameSettings.tileSize.X * puzzle.Texture.Height / GameSettings.tileSize.Y;
            for (int i = 0; i < tilesTotal; i++)
            {
                // Tile index i becomes block type i, so a cell's type identifies which piece of
                // the picture it shows.
                blockTypeData.AddBlockType(i, 1, i, 1, puzzle.TilesPerRow, false);
            }
            puzzle.BlockTypeData = blockTypeData;

            // Saves are keyed per user and per puzzle as userID + "_" + puzzleName, so different
            // users keep separate progress for the same puzzle.
            String userID = GameSettings.Global.ServiceManager.LastServiceID_nonnull;
            String saveFileKey = userID + "_" + puzzleName;
            SavedPuzzleBinary savedPuzzle;
            // A save object already held by SaveManager is reused; otherwise a new PicturePuzzle
            // save is created, and its Loaded flag decides below whether anything is restored.
            if (GameSettings.Global.SaveManager.SavedPuzzles.ContainsKey(saveFileKey))
                savedPuzzle = GameSettings.Global.SaveManager.SavedPuzzles[saveFileKey];
            else
                savedPuzzle = new SavedPuzzleBinary(puzzleName, userID, SaveFileType.PicturePuzzle);

            // set the data for the puzzle
            List<Pattern> addPatterns = new List<Pattern>();
            // The solution pattern; its score, time and move values are the same for every picture
            // puzzle.
            Pattern puzzlePattern = new Pattern();
            puzzlePattern.patternType = PatternType.Puzzle;
            puzzlePattern.tileSet = puzzle.TextureName;
            puzzlePattern.score = 20000;
            puzzlePattern.time = 30f;
            puzzlePattern.moves = 10;
            // Pattern cells are indexed [x][y]: PuzzleDimensions.X columns, each holding
            // PuzzleDimensions.Y cells.
            puzzlePattern.pattern = new int[puzzle.PuzzleDimensions.X][];
            for (int i = 0; i < puzzle.PuzzleDimensions.X; i++)
                puzzlePattern.pattern[i] = new int[puzzle.PuzzleDimensions.Y];
            int index = 0;
            // PatternData is row-major, index = y * width + x; with a width of 4, index 5 lands at
            // x = 1, y = 1.
            for (int y = 0; y < puzzle.PuzzleDimensions.Y; y++)
            {
                for (int x = 0; x < puzzle.PuzzleDimensions.X; x++)
                {
                    puzzlePattern.pattern[x][y] = puzzle.PatternData[index];
                    index++;
                }
            }
            addPatterns.Add(puzzlePattern);

            // before loading a flood file check that the blocks 
            // are in template order so that the flood file 
            // will match with it
            GameSettings.CurrentPuzzle = puzzle;
            GameSettings.CurrentSavedPuzzle = savedPuzzle;
            // The grid is generated only after CurrentPuzzle and CurrentSavedPuzzle point at this
            // puzzle. In Puzzle mode every cell is overwritten afterwards, from the save or from
            // the solution; in other modes this generated layout is what gets scrambled when no
            // save is read.
            Blocks.GenerateRandomBlocks(false, false);

            bool initializeBlocks = false;
            // A save is read only when it was actually loaded and the caller did not ask to skip
            // it. A false return (mismatch or error) sends control into the fresh-start branch.
            if (savedPuzzle.Loaded && !skipLoad)
            {
                // load data from the flood file
                // if an error is occurred it is when the level will be set up from scratch
                initializeBlocks = ReadFromSavedPuzzle(savedPuzzle, ref blocks, puzzlePattern, true);
            }
            if (!initializeBlocks)
            {
                // Only Puzzle mode sets the grid to the finished picture before scrambling; other
                // modes scramble the layout from GenerateRandomBlocks.
                if (GameSettings.gameMode == GameMode.Puzzle)
                {
                    for (int x = 0; x < blocks.Length; x++)
                    {
                        for (int y = 0; y < blocks[x].Length; y++)
                        {
                            // The pattern is indexed with the grid's own bounds, so the grid must
                            // be no larger than PuzzleDimensions in either direction.
                            blocks[x][y].ChangeBlockType(puzzlePattern.pattern[x][y]);
                        }
                    }
                }

                // A fixed seed makes the 200 shifts below the same sequence on every call, so a
                // given puzzle and grid size always start from the same scramble.
                RandomMath.Random = new Random(1);
                for (int i = 0; i < 200; i++)
                {
                    // row picks the direction. With 1, the first index of blocks varies while the
                    // second is fixed at nr; with 0, the second index varies and the first is
                    // fixed at nr. The range of nr matches whichever index it fixes.
                    int row = RandomMath.Random.Next(0, 2);
                    int nr = RandomMath.Random.Next(0, row == 1 ? blocks[0].Length : blocks.Length);
                    int x = 0;
                    int y = 0;
                    if (row == 1) 
                        x = nr; 
                    else 
                        y = nr;
                    // The value being carried forward: each step writes it into the next cell and
                    // picks up that cell's old value.
                    int firstBT = blocks[y][x].FullBlockType;

                    // go through blocks until the current row or col is reached
                    int dim = blocks.Length;
                    if (row == 0) dim = blocks[0].Length;
                    // Rotates the chosen line by one toward higher indexes, with the last value
                    // wrapping to index 0. For a line A, B, C: o = 0 writes A into index 1 and
                    // carries B, o = 1 writes B into index 2 and carries C, o = 2 writes C into
                    // index 0, giving C, A, B.
                    for (int o = 0; o < dim; o++)
                    {
                        if (o < dim - 1)
                        {
                            // y = index of blocks || x = index in blocks
                            if (row == 0)
                                x = o + 1;
                            else
                                y = o + 1;
                            int tempBT = blocks[y][x].FullBlockType;
                            blocks[y][x].ChangeBlockType(firstBT);
                            firstBT = tempBT;
                        }
                        else
                        {
                            // Final step: go back to the start of the same line (index 0 along the
                            // rotating direction, nr along the other) and write the carried value
                            // there.
                            x = 0;
                            y = 0;
                            if (row == 1) x = nr; else y = nr;
                            blocks[y][x].ChangeBlockType(firstBT);
                        }
                    }
                }
                // An unseeded generator is put back so randomness during play is not tied to the
                // fixed seed.
                RandomMath.Random = new System.Random();

                // PatternIntegrity's result is scaled by 100 and truncated, so 0.375 gives a score
                // of 37.
                GameSettings.score = (int)(PatternControl.PatternIntegrity(blocks, 0, 0, puzzlePattern, false) * 100);
            }

            // The list holds only the solution pattern, whether or not a save was read.
            return addPatterns;
        }

        #endregion

        #region Loading Normal Patterns

        /// <summary>
        /// Prepares a block-matching game (regular modes, campaign maps or turn-based matches) and
        /// returns the match patterns. It resets counters to level 1 values and picks the save to
        /// resume. It registers the block types allowed in the current mode and fills blocks from
        /// the save or freshly. Last it builds the pattern shapes, whose cell values are the type
        /// numbers registered here.
        /// </summary>
        public static List<Pattern> LoadPatterns(ContentManager contentManager, ref Block[][] blocks, bool skipLoad)
        {
            // set default stuff
            GameSettings.score = 0;
            GameSettings.ResetDrawnScore();

            // set number af moves for TroubleBlock puzzles
            if (GameSettings.looseCondition == LooseConditions.Moves)
                GameSettings.movesLeft = 5;
            else if (GameSettings.looseCondition == LooseConditions.Lives)
                GameSettings.movesLeft = 1;
            // Campaign maps override that default with the map's timeormoves value.
            if (GameSettings.winCondition != WinConditions.None)
                GameSettings.movesLeft = GameSettings.CurrentMap.timeormoves;

            GameSettings.moves = 0;
            // Level points, timer and unlocked blocks start at their level 1 values; a successful
            // save read replaces them.
            GameSettings.levelPoints = LevelHelper.GetPointsForLevel(1);
            GameSettings.numCombos = 0;
            GameSettings.numCombosLastLevel = 0;
            GameSettings.bestCombo = 0;
            GameSettings.timer = LevelHelper.GetTimeForLevel(1);
            GameSettings.elapsedPlayTime = 0f;
            GameSettings.lockMaxAmount = 0;
            GameSettings.blockTypeMatches = new List<int>();
            GameSettings.lockedBlocks.Clear();
            GameSettings.killerBlocks.Clear();
            GameSettings.deathByBlock = false;
            GameSettings.newBlocks = new List<int>();
            GameSettings.blockHelpNeeded = false;
            GameSettings.newBlockOnScreen = false;

            GameSettings.addBlockNext = false;
            GameSettings.nextBlock = 0;

            GameSettings.unlockedBlocks = LevelHelper.OriginalUnlockedBlocks();

            // A blank Puzzle: these modes take tile size and tile layout from the shared material
            // rather than from a picture.
            Puzzle puzzle = new Puzzle();
            SavedPuzzleBinary savedPuzzle;
            String userID = GameSettings.Global.ServiceManager.LastServiceID_nonnull;

            // if this is a turn based match the save file must be created from the turn data
            if (GameSettings.multiplayer_ID >= 0 && GameSettings.Global.GlobalServicesManager.UseTurn)
            {
                savedPuzzle = null;
                if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData != null)
                {
                    GlobalServicesManager.DecodedTurnData dt = GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded;
                    if (dt != null && !dt.isLoading)
                    {
                        savedPuzzle = new SavedPuzzleBinary(dt, GameSettings.Global.GlobalServicesManager.Turn_CurrentData);
                    }
                }
            }
            else
            {
                // if this is a regular game, the save file is set normally
                string gameModeString = GameSettings.gameMode.ToString();
                if (GameSettings.winCondition != WinConditions.None)
                    gameModeString = GameSettings.CurrentMap.name;
                if (GameSettings.multiplayer_ID >= 0)
                    gameModeString = GameSettings.multiplayer_ID.ToString() + "_challenge";
                String saveFileKey = userID + "_" + gameModeString;
               
                // Lookup order: a save already held by SaveManager, then a campaign save loaded by
                // map name, then a new empty save.
                if (GameSettings.Global.SaveManager.SavedPuzzles.ContainsKey(saveFileKey))
                    savedPuzzle = GameSettings.Global.SaveManager.SavedPuzzles[saveFileKey];
                else if (GameSettings.winCondition != WinConditions.None)
                    savedPuzzle = GameSettings.Global.SaveManager.LoadCampaignPuzzle(gameModeString);
                else
                    savedPuzzle = new SavedPuzzleBinary(gameModeString, userID, GameSettings.winCondition == WinConditions.None ? SaveFileType.TroubleBlock : SaveFileType.Campaign);
            }

            // Block textures come from the "basicTiles" region of the material, so tiles per row
            // is that region's width divided by the tile width, e.g. 512 / 64 = 8.
            Rectangle blockSourceRec = GameSettings.ObjectMaterial.GetTileByName("basicTiles").SourceRectangle;

            puzzle.TileSize = GameSettings.tileSize;
            puzzle.TilesPerRow = blockSourceRec.Width / puzzle.TileSize.X;

            BlockTypeData blockTypeData = new BlockTypeData(blockSourceRec);
            // Types 0 to 5 exist in every mode; which others are added depends on campaign mode,
            // DirectHit, or neither.
            for (int i = 0; i < 3; i++)
                blockTypeData.AddBlockType(i, 10, i, 1, puzzle.TilesPerRow, true);
            blockTypeData.AddBlockType(3, 12, 3, 1, puzzle.TilesPerRow, true);
            blockTypeData.AddBlockType(4, 13, 4, 1, puzzle.TilesPerRow, true);
            blockTypeData.AddBlockType(5, 15, 5, 1, puzzle.TilesPerRow, true);
            // Campaign mode adds only types 6 and 7; none of the special blocks below are
            // registered there.
            if (GameSettings.Global.CampaignMode)
            {
                blockTypeData.AddBlockType(6, 20, 6, 1, puzzle.TilesPerRow, true);
                blockTypeData.AddBlockType(7, 25, 7, 1, puzzle.TilesPerRow, true);
            }
            else if (GameSettings.gameMode != GameMode.DirectHit)
            {
                blockTypeData.AddBlockType(6, 20, 6, 1, puzzle.TilesPerRow, true);

                // color blocks
                String helpHead = SharedClasses.StringsBase.Get("levelup_pattern_head");
                String helpColor1 = SharedClasses.StringsBase.Get("levelup_pattern1");
                String helpColor4 = SharedClasses.StringsBase.Get("levelup_pattern3");
                String helpColor5 = SharedClasses.StringsBase.Get("levelup_pattern2");
                String helpLife = SharedClasses.StringsBase.Get("levelup_heart");
                String helpDeath = SharedClasses.StringsBase.Get("levelup_skull");
                String helpLight = SharedClasses.StringsBase.Get("levelup_flash");

                // colored blocks with odds
                blockTypeData.AddSpecialBlockType(7, 0, 8, 8, puzzle.TilesPerRow, false, 0, helpHead, helpColor1, 0.2f, 0.2f, false);
                blockTypeData.AddSpecialBlockType(8, 0, 16, 8, puzzle.TilesPerRow, false, 1, helpHead, helpColor1, 0.2f, 0.2f, false);
                blockTypeData.AddSpecialBlockType(9, 25, 7, puzzle.TilesPerRow, true, 3, helpHead, helpColor4);
                blockTypeData.AddSpecialBlockType(10, 0, 24, 7, puzzle.TilesPerRow, false, 2, helpHead, helpColor5, 1.0f, 0.1f, true);
                blockTypeData.AddSpecialBlockType(11, 0, 31, puzzle.TilesPerRow, false, 4, helpHead, helpColor4);
                blockTypeData.AddSpecialBlockType(12, 0, 32, puzzle.TilesPerRow, false, 6, helpHead, helpLife);
                blockTypeData.AddSpecialBlockType(16, 0, 43, 2, puzzle.TilesPerRow, false, 7, helpHead, helpDeath, 1.0f, 0.1f, false);
                blockTypeData.AddSpecialBlockType(17, 0, 37, puzzle.TilesPerRow, false, 8, helpHead, helpLight);

                // blocks unlocked after unlocked block ends
                String helpHead1 = SharedClasses.StringsBase.Get("levelup_newpiece_head");
                String helpColorMulti = SharedClasses.StringsBase.Get("levelup_multiply");
                blockTypeData.AddSpecialBlockType(13, 0, 33, puzzle.TilesPerRow, true, -1, helpHead1, helpColorMulti, 1, 2);
                blockTypeData.AddSpecialBlockType(14, 0, 38, puzzle.TilesPerRow, true, -1, helpHead1, helpColorMulti, 2, 2);
                blockTypeData.AddSpecialBlockType(15, 0, 39, puzzle.TilesPerRow, true, -1, helpHead1, helpColorMulti, 0, 2);
                blockTypeData.AddSpecialBlockType(18, 0, 34, puzzle.TilesPerRow, true, -1, helpHead1, helpColorMulti, 3, 3);
                blockTypeData.AddSpecialBlockType(19, 0, 40, puzzle.TilesPerRow, true, -1, helpHead1, helpColorMulti, 4, 3);
                blockTypeData.AddSpecialBlockType(20, 0, 35, puzzle.TilesPerRow, true, -1, helpHead1, helpColorMulti, 5, 4);
                blockTypeData.AddSpecialBlockType(21, 0, 41, puzzle.TilesPerRow, true, -1, helpHead1, helpColorMulti, 6, 4);
                blockTypeData.AddSpecialBlockType(22, 0, 42, puzzle.TilesPerRow, true, -1, helpHead1, helpColorMulti, 9, 5);

                // block remover blocks
                String helpHead22 = SharedClasses.StringsBase.Get("levelup_patterncolorremover_head");
                String helpBlockColorRemover = SharedClasses.StringsBase.Get("levelup_patterncolorremover");

                // Types 23 to 30 are the eight centre values 23 + i used by the last patterns
                // built at the end of this method.
                blockTypeData.AddSpecialBlockType(23, 0, 45, puzzle.TilesPerRow, true, 9, helpHead22, helpBlockColorRemover);
                blockTypeData.AddSpecialBlockType(24, 0, 46, puzzle.TilesPerRow, true, 10, helpHead22, helpBlockColorRemover);
                blockTypeData.AddSpecialBlockType(25, 0, 47, puzzle.TilesPerRow, true, 11, helpHead22, helpBlockColorRemover);
                blockTypeData.AddSpecialBlockType(26, 0, 48, puzzle.TilesPerRow, true, 12, helpHead22, helpBlockColorRemover);

                blockTypeData.AddSpecialBlockType(27, 0, 49, puzzle.TilesPerRow, true, 13, helpHead22, helpBlockColorRemover);
                blockTypeData.AddSpecialBlockType(28, 0, 50, puzzle.TilesPerRow, true, 14, helpHead22, helpBlockColorRemover);
                blockTypeData.AddSpecialBlockType(29, 0, 51, puzzle.TilesPerRow, true, 15, helpHead22, helpBlockColorRemover);
                blockTypeData.AddSpecialBlockType(30, 0, 52, puzzle.TilesPerRow, true, 16, helpHead22, helpBlockColorRemover);
            }
            else
            {
                // DirectHit registers a single extra special block, type 31.
                String helpHead1 = SharedClasses.StringsBase.Get("levelup_newpiece_head");
                String helpLife = SharedClasses.StringsBase.Get("levelup_heart_DH");
                blockTypeData.AddSpecialBlockType(31, 0, 32, puzzle.TilesPerRow, true, -1, helpHead1, helpLife, 2, -2);
            }
            puzzle.BlockTypeData = blockTypeData;

            GameSettings.CurrentPuzzle = puzzle;
            GameSettings.CurrentSavedPuzzle = savedPuzzle;

            LevelHelper.SetBlockChanceFactors();
            // The grid is filled once whatever follows; a successful save read overwrites it cell
            // by cell, and otherwise it is generated again below.
            Blocks.GenerateRandomBlocks(false, false);
             bool initializeBlocks = false;
            // A null save (turn data not ready) skips both the read and the fresh-start setup.
            if (savedPuzzle != null && savedPuzzle.Loaded && !skipLoad)
            {
                // a flood game file exists as TroubleBlock game or in Classic mode for level 1
                initializeBlocks = ReadFromSavedPuzzle(savedPuzzle, ref blocks, null, false);
            }
            if (!initializeBlocks && savedPuzzle != null)
            {
                // Campaign maps generate under the map's rndSeed, so the same map always starts
                // with the same random layout, and then switch back to an unseeded generator;
                // other modes generate from the current generator.
                if (GameSettings.winCondition != WinConditions.None)
                    RandomMath.Random = new Random(GameSettings.CurrentMap.rndSeed);
                Blocks.GenerateRandomBlocks(false, false);
                if (GameSettings.winCondition != WinConditions.None)
                    RandomMath.Random = new Random();

                    // Runs on every fresh start whatever the win condition, so a new game never
                    // begins with the objective marked complete.
                    GameSettings.CurrentSavedPuzzle.MapObjectiveComplete = false;

                if (GameSettings.winCondition != WinConditions.None)
                {
                    // A fresh campaign save takes its best-moves and best-time records from the
                    // map entry.
                    savedPuzzle.BestMoves = GameSettings.CurrentMap.bestMoves;
                    savedPuzzle.BestTimePlayed = GameSettings.CurrentMap.bestTime;

                    // Clone gives the save its own copy of the map's marked cells, so SavePuzzle
                    // writing objective flags into MarkedBlocks leaves the map definition
                    // unchanged.
                    savedPuzzle.MarkedBlocks = (GameSettings.CurrentMap.markedBlocks != null) ? (int[,])GameSettings.CurrentMap.markedBlocks.Clone() : null;
                    // A Final map with no marked cells gets a zero-filled array the size of the
                    // board, so later writes into MarkedBlocks have somewhere to go.
                    if (savedPuzzle.MarkedBlocks == null && GameSettings.winCondition == WinConditions.Final)
                            savedPuzzle.MarkedBlocks = new int[GameSettings.nrOfBlocks.X, GameSettings.nrOfBlocks.Y];

                    // initialBlocks, when present, replaces the generated layout cell by cell; it
                    // is indexed [x, y] over the whole board, so it must cover nrOfBlocks in both
                    // directions.
                    if (GameSettings.CurrentMap.initialBlocks != null)
                        for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
                            for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                                blocks[x][y].ChangeBlockType(GameSettings.CurrentMap.initialBlocks[x, y]);

                    // Objective tracking defaults to one slot; CollectColor resizes both arrays
                    // below to one entry per element of mapObjectiveTotalAmount.
                    savedPuzzle.MapObjectiveCurrentAmount = new int[1];
                    GameSettings.mapObjectiveCompletePercent = new float[1];

                    // Any cell with a positive lockedBlocks value starts locked.
                    if (GameSettings.CurrentMap.lockedBlocks != null && GameSettings.CurrentMap.lockedBlocks.Length > 0)
                        for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
                            for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                                if (GameSettings.CurrentMap.lockedBlocks[x, y] > 0)
                                    GameSettings.lockedBlocks.LockBlock(x, y, true, true);

                    // CollectStars flags exactly the cells whose map marking is positive; it reads
                    // the map's markedBlocks directly, so such maps need that array.
                    if (GameSettings.winCondition == WinConditions.CollectStars)
                    {
                        for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
                            for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                                if (GameSettings.CurrentMap.markedBlocks[x, y] > 0)
                                    blocks[x][y].IsObjective = true;
                    }
                    else if (GameSettings.winCondition == WinConditions.CollectColor)
                    {
                        savedPuzzle.MapObjectiveCurrentAmount = new int[GameSettings.CurrentMap.mapObjectiveTotalAmount.Length];
                        GameSettings.mapObjectiveCompletePercent = new float[GameSettings.CurrentMap.mapObjectiveTotalAmount.Length];
                    }
                }
            }

            // Pads blockTypeMatches with zeros until index MaxKeyValue is valid. Starting at Count
            // - 1 adds MaxKeyValue - Count + 1 entries. From an empty list with MaxKeyValue 30 the
            // loop runs i = -1 to 29 and leaves 31 entries, indexes 0 to 30. A list restored from
            // a save whose Count already exceeds MaxKeyValue is left as is.
            for (int i = GameSettings.blockTypeMatches.Count - 1; i < puzzle.BlockTypeData.MaxKeyValue; i++) GameSettings.blockTypeMatches.Add(0);

            #region Patterns

            List<Pattern> addPatterns = new List<Pattern>();
            // Each shape below is a grid indexed [x][y], like the picture puzzle pattern. The
            // centre usually holds a special block type, and the other cells hold ordinary types
            // or the marker values -1 and -2.
            Pattern pattern = new Pattern();

            // small pattern for regular blocks matching

            pattern.score = 200;
            pattern.perLevelScore = 250;
            pattern.time = 4f;
            pattern.moves = 2;
            pattern.sfx = SoundName.pattern_BlockPlus;
            pattern.patternTexture = contentManager.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Effects/patterncross");
            // Cross: centre type 7, the four edge cells -2 and the four corners -1.
            pattern.pattern = new int[3][];
            for (int i = 0; i < pattern.pattern.Length; i++)
            {
                pattern.pattern[i] = new int[3];
                for (int j = 0; j < pattern.pattern[i].Length; j++)
                    pattern.pattern[i][j] = -2;
            }
            pattern.pattern[1][1] = 7;
            pattern.pattern[0][0] = -1;
            pattern.pattern[2][2] = -1;
            pattern.pattern[2][0] = -1;
            pattern.pattern[0][2] = -1;
            pattern.SetCenter();
            addPatterns.Add(pattern);

            // Square Solid

            pattern = new Pattern();
            pattern.score = 500;
            pattern.perLevelScore = 600;
            pattern.moves = 6;
            pattern.time = 15f;
            pattern.sfx = SoundName.pattern_BlockSquare;
            pattern.patternTexture = contentManager.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Effects/patternsquare");
            // Square: centre type 8 with all eight surrounding cells -2.
            pattern.pattern = new int[3][];
            for (int i = 0; i < pattern.pattern.Length; i++)
            {
                pattern.pattern[i] = new int[3];
                for (int j = 0; j < pattern.pattern[i].Length; j++)
                    pattern.pattern[i][j] = -2;
            }
            pattern.pattern[1][1] = 8;
            pattern.SetCenter();
            addPatterns.Add(pattern);

            // Bomb

            pattern = new Pattern();
            pattern.score = 800;
            pattern.perLevelScore = 900;
            pattern.time = 18f;
            pattern.moves = 7;
            pattern.sfx = SoundName.pattern_BlockBomb;
            pattern.useShockWave = true;
            pattern.multiplierEffectType = MultiplierEffectType.PatternImageNoRotation;
            pattern.patternTexture = contentManager.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Effects/patternbomb");
            // Bomb: centre type 10 with all eight surrounding cells of type 2, plus a shock wave
            // effect.
            pattern.pattern = new int[3][];
            for (int i = 0; i < pattern.pattern.Length; i++)
            {
                pattern.pattern[i] = new int[3];
                for (int j = 0; j < pattern.pattern[i].Length; j++)
                    pattern.pattern[i][j] = 2;
            }
            pattern.pattern[1][1] = 10;
            pattern.SetCenter();
            addPatterns.Add(pattern);

            // 4 in a row of Solid

            pattern = new Pattern();
            pattern.score = 500;
            pattern.perLevelScore = 550;
            pattern.time = 15f;
            pattern.moves = 5;
            pattern.sfx = SoundName.pattern_4S;
            // Type 9 everywhere except the left and right middle cells, which are -1, leaving full
            // top and bottom rows and the centre.
            pattern.pattern = new int[3][];
            for (int i = 0; i < pattern.pattern.Length; i++)
            {
                pattern.pattern[i] = new int[3];
                for (int j = 0; j < pattern.pattern[i].Length; j++)
                    pattern.pattern[i][j] = 9;
            }
            pattern.pattern[0][1] = -1;
            pattern.pattern[2][1] = -1;
            pattern.SetCenter();
            addPatterns.Add(pattern);

            // 2 in a row of Solid

            pattern = new Pattern();
            pattern.score = 400;
            pattern.perLevelScore = 500;
            pattern.time = 5f;
            pattern.moves = 3;
            pattern.sfx = SoundName.pattern_2S;
            // Two patterns of type 11. This one is two cells along x and one along y; the next is
            // the same pair turned the other way, so both orientations are covered.
            pattern.pattern = new int[2][];
            for (int i = 0; i < pattern.pattern.Length; i++)
            {
                pattern.pattern[i] = new int[1];
                for (int j = 0; j < pattern.pattern[i].Length; j++)
                    pattern.pattern[i][j] = 11;
            }
            pattern.SetCenter();
            addPatterns.Add(pattern);
            pattern = new Pattern();
            pattern.score = 400;
            pattern.perLevelScore = 500;
            pattern.time = 5f;
            pattern.moves = 3;
            pattern.sfx = SoundName.pattern_2S;
            pattern.pattern = new int[1][];
            for (int i = 0; i < pattern.pattern.Length; i++)
            {
                pattern.pattern[i] = new int[2];
                for (int j = 0; j < pattern.pattern[i].Length; j++)
                    pattern.pattern[i][j] = 11;
            }
            pattern.SetCenter();
            addPatterns.Add(pattern);

            // Heart

            pattern = new Pattern();
            pattern.score = 100;
            pattern.perLevelScore = 120;
            pattern.time = 20f;
            pattern.moves = 7;
            pattern.sfx = SoundName.pattern_BlockPlus;
            pattern.multiplierEffectType = MultiplierEffectType.PatternImagePump;
            pattern.patternTexture = contentManager.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Effects/patternheart");
            // Heart: centre type 12, edges type 2, corners -1.
            pattern.pattern = new int[3][];
            for (int i = 0; i < pattern.pattern.Length; i++)
            {
                pattern.pattern[i] = new int[3];
                for (int j = 0; j < pattern.pattern[i].Length; j++)
                    pattern.pattern[i][j] = 2;
            }
            pattern.pattern[1][1] = 12;
            pattern.pattern[0][0] = -1;
            pattern.pattern[2][2] = -1;
            pattern.pattern[2][0] = -1;
            pattern.pattern[0][2] = -1;
            pattern.SetCenter();
            addPatterns.Add(pattern);

            // Skull
            
            pattern = new Pattern();
            pattern.score = 300;
            pattern.perLevelScore = 350;
            pattern.time = 18f;
            pattern.moves = 6;
            pattern.sfx = SoundName.pattern_BlockPlus;
            pattern.multiplierEffectType = MultiplierEffectType.PatternImageNoRotation;
            pattern.patternTexture = contentManager.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Effects/patternskull");
            // Skull: centre type 16, edges type 4, corners -1.
            pattern.pattern = new int[3][];
            for (int i = 0; i < pattern.pattern.Length; i++)
            {
                pattern.pattern[i] = new int[3];
                for (int j = 0; j < pattern.pattern[i].Length; j++)
                    pattern.pattern[i][j] = 4;
            }
            pattern.pattern[1][1] = 16;
            pattern.pattern[0][0] = -1;
            pattern.pattern[2][2] = -1;
            pattern.pattern[2][0] = -1;
            pattern.pattern[0][2] = -1;
            pattern.SetCenter();
            addPatterns.Add(pattern);

            // Flash

            pattern = new Pattern();
            pattern.score = 500;
            pattern.perLevelScore = 550;
            pattern.time = 5f;
            pattern.moves = 3;
            pattern.sfx = SoundName.pattern_BlockPlus;
            pattern.useLightning = true;
            pattern.patternTexture = contentManager.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Effects/patternflash");
            // Flash: centre type 17, edges type 0, corners -1, plus a lightning effect.
            pattern.pattern = new int[3][];
            for (int i = 0; i < pattern.pattern.Length; i++)
            {
                pattern.pattern[i] = new int[3];
                for (int j = 0; j < pattern.pattern[i].Length; j++)
                    pattern.pattern[i][j] = 0;
            }
            pattern.pattern[1][1] = 17;
            pattern.pattern[0][0] = -1;
            pattern.pattern[2][2] = -1;
            pattern.pattern[2][0] = -1;
            pattern.pattern[0][2] = -1;
            pattern.SetCenter();
            addPatterns.Add(pattern);

            // Color Removing Blocks
            for (int i = 0; i < 8; i++)
            {
                // Eight patterns, one per special type 23 + i. The surrounding type comes from the
                // mapping below, where i = 0 to 7 gives 1, 3, 5, 2, 0, 4, 6, 9. For i = 3 the
                // centre is 26 and the corners are type 2.
                int patInd = 0;
                
                if (i == 0) patInd = 1;
                else if (i == 1) patInd = 3;
                else if (i == 2) patInd = 5;
                else if (i == 3) patInd = 2;
                else if (i == 4) patInd = 0;
                else if (i == 5) patInd = 4;
                else if (i == 6) patInd = 6;
                else if (i == 7) patInd = 9;

                pattern = new Pattern();
                pattern.score = 200;
                pattern.perLevelScore = 250;
                pattern.time = 6f;
                pattern.moves = 2;
                pattern.sfx = SoundName.pattern_4S;
                pattern.pattern = new int[3][];
                for (int j = 0; j < pattern.pattern.Length; j++)
                {
                    pattern.pattern[j] = new int[3];
                    for (int k = 0; k < pattern.pattern[j].Length; k++)
                        pattern.pattern[j][k] = patInd;
                }
                // The four edge cells are -1, so only the corners and centre carry types, the
                // opposite of the cross-shaped patterns above.
                pattern.pattern[1][1] = 23 + i;
                pattern.pattern[0][1] = -1;
                pattern.pattern[1][0] = -1;
                pattern.pattern[2][1] = -1;
                pattern.pattern[1][2] = -1;

                pattern.SetCenter();
                addPatterns.Add(pattern);
            }
            #endregion

            // Seventeen patterns in all: nine built one by one (both type 11 pairs counted), then
            // eight from the loop.
            return addPatterns;
        }

        #endregion

        #region Reading Saved Game

        /// <summary>
        /// Applies a save to blocks and GameSettings. Returns false when PatternData is shorter
        /// than the board or any step throws, and the caller then builds a fresh start. Fields are
        /// assigned as it goes, so a failure part way leaves the ones already written in place.
        /// Pattern is used only on the picture puzzle path.
        /// </summary>
        private static bool ReadFromSavedPuzzle(SavedPuzzleBinary savedPuzzle, ref Block[][] blocks, Pattern pattern, bool _isPicturePuzzle)
        {
            try
            {
                if (_isPicturePuzzle)
                {
                    // picturepuzzle
                    GameSettings.elapsedPlayTime = (float)TimeSpan.FromTicks(savedPuzzle.TimePlayed).TotalSeconds;
                    int dataIndex = 0;
                    // only playable games will overwrite blocks
                    if (GameSettings.gameMode == GameMode.Puzzle)
                    {
                        // Reads PatternData in the row-major order SavePuzzle writes, index = y *
                        // nrOfBlocks.X + x; running past its end means the save was made for a
                        // different board.
                        for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                        {
                            for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
                            {
                                if (dataIndex >= savedPuzzle.PatternData.Length)
                                {
                                    Debug.WriteLine("ERROR: FT file did not match puzzle");
                                    return false;
                                }
                                blocks[x][y].ChangeBlockType(savedPuzzle.PatternData[dataIndex]);
                                dataIndex++;
                            }
                        }
                    }

                    // The score is recomputed from the restored grid against the solution rather
                    // than taken from PercentCompleted.
                    GameSettings.score = (int)(PatternControl.PatternIntegrity(blocks, 0, 0, pattern, false) * 100);
                    GameSettings.ResetDrawnScore();
                    GameSettings.moves = savedPuzzle.Moves;
                    GameSettings.movesLeft = savedPuzzle.MovesLeft;
                    GameSettings.bestCombo = savedPuzzle.BestCombo;
                    GameSettings.currentLevel = savedPuzzle.Level;
                    GameSettings.previousLevel = savedPuzzle.Level;
                    GameSettings.unlockedBlocks = savedPuzzle.UnlockedBlocks;

                    GameSettings.blockTypeMatches = savedPuzzle.BlockTypeMatches;
                    GameSettings.lockMaxAmount = savedPuzzle.LockMaxAmount;
                    // LoadPuzzle cleared these lists beforehand, so they end up holding only the
                    // saved entries; a null saved list adds nothing.
                    if (savedPuzzle.LockedBlocks != null)
                        GameSettings.lockedBlocks.AddRange(savedPuzzle.LockedBlocks);
                    if (savedPuzzle.KillerBlocks != null)
                        GameSettings.killerBlocks.AddRange(savedPuzzle.KillerBlocks);
                    GameSettings.numCombos = savedPuzzle.Combos;
                    GameSettings.numCombosLastLevel = savedPuzzle.CombosLastLevel;
                    GameSettings.multiplayer_ID = savedPuzzle.ChallengeID;
                }
                else
                {
                    // trouble blocks
                    GameSettings.elapsedPlayTime = (float)TimeSpan.FromTicks(savedPuzzle.TimePlayed).TotalSeconds;
                        // TimeLeft is stored in ticks as well and restores the countdown.
                        GameSettings.timer = (float)TimeSpan.FromTicks(savedPuzzle.TimeLeft).TotalSeconds;
                        int dataIndex = 0;
                        // Same row-major read as the picture branch, but here the whole board is
                        // always overwritten.
                        for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                        {
                            for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
                            {
                                if (dataIndex >= savedPuzzle.PatternData.Length)
                                {
                                    Debug.WriteLine("ERROR: FT file did not match puzzle");
                                    return false;
                                }
                                blocks[x][y].ChangeBlockType(savedPuzzle.PatternData[dataIndex]);
                                dataIndex++;
                            }
                        }
                        GameSettings.moves = savedPuzzle.Moves;
                        GameSettings.movesLeft = savedPuzzle.MovesLeft;
                        GameSettings.bestCombo = savedPuzzle.BestCombo;

                        // During a daily challenge the current level is left unchanged instead of
                        // taking the saved one.
                        if (GameSettings.Global.DailyChallangeData == null)
                        {
                            GameSettings.currentLevel = savedPuzzle.Level;
                            GameSettings.previousLevel = savedPuzzle.Level;
                        }
                        GameSettings.numCombos = savedPuzzle.Combos;
                        GameSettings.numCombosLastLevel = savedPuzzle.CombosLastLevel;
                        GameSettings.unlockedBlocks = savedPuzzle.UnlockedBlocks;
                        GameSettings.blockTypeMatches = savedPuzzle.BlockTypeMatches;
                        GameSettings.lockMaxAmount = savedPuzzle.LockMaxAmount;
                        // LoadPatterns cleared these lists beforehand, so they end up holding only
                        // the saved entries.
                        GameSettings.lockedBlocks.AddRange(savedPuzzle.LockedBlocks);
                        GameSettings.killerBlocks.AddRange(savedPuzzle.KillerBlocks);
                        // The stored score is used as is, unlike the picture branch, which
                        // recomputes it.
                        GameSettings.score = savedPuzzle.PercentCompleted;
                        GameSettings.ResetDrawnScore();
                        // LevelPoints is stored as an integer number of ten-thousandths, so 4567
                        // becomes 0.4567.
                        GameSettings.levelPoints = savedPuzzle.LevelPoints * 0.0001f;
                        GameSettings.multiplayer_ID = savedPuzzle.ChallengeID;
                        Blocks.ForcePatternCheck = true;

                        // Called again now that the saved counters are in place; LoadPatterns
                        // called it before they were restored.
                        LevelHelper.SetBlockChanceFactors();

                        #region Campaign
                        // Campaign maps rebuild objective state from the save: star objectives
                        // from MarkedBlocks, and one completion slot per objective amount for
                        // CollectColor.
                        if (GameSettings.winCondition != WinConditions.None)
                        {
                            GameSettings.mapObjectiveCompletePercent = new float[1];
                            if (GameSettings.winCondition == WinConditions.CollectStars)
                            {
                                // A null MarkedBlocks throws here, and the catch turns that into a
                                // false return and a fresh start.
                                for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
                                    for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                                        if (savedPuzzle.MarkedBlocks[x, y] > 0)
                                            blocks[x][y].IsObjective = true;
                            }
                            else if (GameSettings.winCondition == WinConditions.CollectColor)
                            {
                                GameSettings.mapObjectiveCompletePercent = new float[GameSettings.CurrentMap.mapObjectiveTotalAmount.Length];
                            }
                        }
                        #endregion
                }
            }
            catch
            {
                // Any exception, including out-of-range indexes from a save whose arrays do not
                // fit the board, ends in a fresh start instead of propagating.
                Debug.WriteLine("Error: flood file was not fit to the puzzle so it was started from scratch");
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Drops each pattern's texture, shape and tile set references, unloads every asset held by
        /// the content manager and then forces garbage collection. The list keeps its Pattern
        /// entries, now emptied.
        /// </summary>
        public static void Unload(ContentManager content, List<Pattern> _patterns)
        {
            foreach (Pattern p in _patterns)
            {
                p.patternTexture = null;
                p.pattern = null;
                p.tileSet = null;
            }
			if(content!=null){
            	content.Unload();
				content = null;
			}
            for (int i = 0; i < 3; i++)
                GC.Collect();
        }

        #region Background Stuff
        /// <summary>
        /// Makes GameSettings.backgroundScreen show selectedBackground, loading it through
        /// contentManager only when it differs from the background already loaded.
        /// </summary>
        public static void LoadBackground(BackgroundEnum selectedBackground, ContentManager contentManager)
        {
            // always choose a new random background if needed
            if (selectedBackground == BackgroundEnum.Background_Random)
                selectedBackground = (BackgroundEnum)(RandomMath.Random.Next(0, GameSettings.nrOfBackgrounds)); ;

            if (GameSettings.backgroundScreen != null)
            {
                // A different background is unloaded and cleared first; the same one returns early
                // and keeps its loaded content.
                if (GameSettings.backgroundScreen.BackgroundType != selectedBackground)
                {
                    // if the image is different then unload the image
                    GameSettings.backgroundScreen.UnloadContent();
                    GameSettings.backgroundScreen = null;
                }
                else
                    // if its the same image stop the function and do not load the image again
                    return;
            }

            // the different images to cycle from
            switch (selectedBackground)
            {
                case BackgroundEnum.Background_GreenField:
                    GameSettings.backgroundScreen = new GreenField();
                    GameSettings.backgroundScreen.LoadContent(contentManager);
                    break;
                case BackgroundEnum.Background_RedPlanet:
                    GameSettings.backgroundScreen = new RedPlanet();
                    GameSettings.backgroundScreen.LoadContent(contentManager);
                    break;
                case BackgroundEnum.Background_YellowFlowers:
                    GameSettings.backgroundScreen = new YellowFlowersPlanet();
                    GameSettings.backgroundScreen.LoadContent(contentManager);
                    break;
                case BackgroundEnum.Background_RedSand:
                    GameSettings.backgroundScreen = new RedSandPlanet();
                    GameSettings.backgroundScreen.LoadContent(contentManager);
                    break;
                case BackgroundEnum.Background_PurpHedge:
                    GameSettings.backgroundScreen = new PurpHedgePlanet();
                    GameSettings.backgroundScreen.LoadContent(contentManager);
                    break;
                case BackgroundEnum.Background_Turkoz:
                    GameSettings.backgroundScreen = new TurkozPlanet();
                    GameSettings.backgroundScreen.LoadContent(contentManager);
                    break;
                case BackgroundEnum.Background_GreenSwamp:
                    GameSettings.backgroundScreen = new GreenSwampPlanet();
                    GameSettings.backgroundScreen.LoadContent(contentManager);
                    break;
                // Any value without its own case falls back to GreenField; the recursion ends
                // because GreenField has a case.
                default:
                    PatternLoader.LoadBackground(BackgroundEnum.Background_GreenField, contentManager);
                    break;
            }
        }
        #endregion

		#region save

		/// <summary>
		/// Writes the live game into CurrentSavedPuzzle and queues it along with the user data.
		/// Returns without saving when there is no current save, when a global manager is missing,
		/// or during a turn-based match. campaignMap holds the two indexes of the map in
		/// CampaignMapList and is read only when a campaign objective is complete.
		/// </summary>
		public static void SavePuzzle(
            ContentManager contentManager, 
            Block[][] blocks,
            bool now, int[] campaignMap
            ){

            if (GameSettings.CurrentSavedPuzzle == null)
                return;

            if (GameSettings.Global == null || GameSettings.Global.GlobalServicesManager == null || GameSettings.Global.SaveManager == null)
                return;

            // if this is a multiplayer game the data is saved but not processed
            // it will only be processed once a new correct turn is received
            if (GameSettings.multiplayer_ID >= 0 && GameSettings.Global.GlobalServicesManager.UseTurn)
                return;
            
			// Save the puzzle data

            if (GameSettings.CurrentSavedPuzzle.PatternData == null || GameSettings.CurrentSavedPuzzle.PatternData.Length < GameSettings.nrOfBlocks.X*GameSettings.nrOfBlocks.Y)
                GameSettings.CurrentSavedPuzzle.PatternData = new int[GameSettings.nrOfBlocks.X * GameSettings.nrOfBlocks.Y];
            // PatternData is replaced only when missing or shorter than the board; a longer array
            // is kept and only its first X * Y entries are written.
            int index = 0;
            // Row-major, y outer and x inner, matching the read loops in ReadFromSavedPuzzle;
            // changing one order without the other scrambles resumed boards.
            for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
            {
                for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
                {
                    GameSettings.CurrentSavedPuzzle.PatternData[index] = blocks[x][y].FullBlockType;
                    

                    // For CollectStars each cell's objective flag goes into MarkedBlocks, so that
                    // array must already exist and cover the board.
                    if (GameSettings.winCondition == WinConditions.CollectStars)
                        GameSettings.CurrentSavedPuzzle.MarkedBlocks[x, y] = blocks[x][y].IsObjective ? 1 : 0;

                    index++;
                }
            }

            // Locked and killer blocks are stored through GetRange; a null list is stored as null.
            GameSettings.CurrentSavedPuzzle.LockedBlocks = (GameSettings.lockedBlocks == null) ? null : GameSettings.lockedBlocks.GetRange();
            GameSettings.CurrentSavedPuzzle.KillerBlocks = (GameSettings.killerBlocks == null) ? null : GameSettings.killerBlocks.GetRange();
            GameSettings.CurrentSavedPuzzle.Moves = GameSettings.moves;
            GameSettings.CurrentSavedPuzzle.MovesLeft = GameSettings.movesLeft;
            GameSettings.CurrentSavedPuzzle.BestCombo = GameSettings.bestCombo;
            GameSettings.CurrentSavedPuzzle.Level = GameSettings.currentLevel;
            GameSettings.CurrentSavedPuzzle.Combos = GameSettings.numCombos;
            GameSettings.CurrentSavedPuzzle.CombosLastLevel = GameSettings.numCombosLastLevel;
            GameSettings.CurrentSavedPuzzle.LockMaxAmount = GameSettings.lockMaxAmount;
            GameSettings.CurrentSavedPuzzle.UnlockedBlocks = GameSettings.unlockedBlocks;
            GameSettings.CurrentSavedPuzzle.BlockTypeMatches = GameSettings.blockTypeMatches;
            // Times are stored as TimeSpan ticks, so 30 seconds becomes 300,000,000.
            GameSettings.CurrentSavedPuzzle.TimePlayed = TimeSpan.FromSeconds(GameSettings.elapsedPlayTime).Ticks;
            GameSettings.CurrentSavedPuzzle.TimeLeft = TimeSpan.FromSeconds(GameSettings.timer).Ticks;
            GameSettings.CurrentSavedPuzzle.PercentCompleted = GameSettings.score;
            // Scaled by 10000 and truncated: 0.45678 is stored as 4567 and read back as 0.4567.
            GameSettings.CurrentSavedPuzzle.LevelPoints = (int)(GameSettings.levelPoints * 10000);
            GameSettings.CurrentSavedPuzzle.ChallengeID = GameSettings.multiplayer_ID;

            #region UpdatePuzzleScore

            // Campaign records change only outside daily challenges and only once the map
            // objective is complete.
            if (GameSettings.winCondition != WinConditions.None && GameSettings.Global.DailyChallangeData == null)
            {
                if (GameSettings.winCondition != WinConditions.None)
                {
                    if (GameSettings.CurrentSavedPuzzle.MapObjectiveComplete)
                    {
                        if (GameSettings.looseCondition == LooseConditions.Moves)
                        {
                            if (GameSettings.Global.CampaignMapList != null)
                            {
                                int movesLeft = GameSettings.CurrentSavedPuzzle.MovesLeft;
                                // A moves-limited map replaces its record when more moves are left
                                // than the stored best, or when there is no record yet (zero stars
                                // and zero best moves).
                                if (GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestMoves < movesLeft || (GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestStars == 0 && GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestMoves == 0))
                                {
                                    int stars = 0;
                                    // Stars come from moves left against the map's thresholds,
                                    // highest first. With thresholds 8, 5 and 2, six moves left
                                    // earn 2 stars and one move earns none.
                                    if (movesLeft >= GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].timeormovesForStars[0])
                                        stars = 3;
                                    else if (movesLeft >= GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].timeormovesForStars[1])
                                        stars = 2;
                                    else if (movesLeft >= GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].timeormovesForStars[2])
                                        stars = 1;

                                    GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestStars = (byte)stars;
                                    GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestScore = GameSettings.score;
                                    GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestMoves = movesLeft;
                                    GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestTime = TimeSpan.FromSeconds(GameSettings.elapsedPlayTime).Ticks;
                                }
                                else if (GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestMoves == movesLeft && GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestScore < GameSettings.score)
                                {
                                    // Same moves left as the record but a higher score updates
                                    // only score and time; the stars stay.
                                    GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestScore = GameSettings.score;
                                    GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestTime = TimeSpan.FromSeconds(GameSettings.elapsedPlayTime).Ticks;
                                }
                            }
                        }
                        else if (GameSettings.looseCondition == LooseConditions.Time)
                        {
                            if (GameSettings.Global.CampaignMapList != null)
                            {
                                // Time-limited maps compare time left in ticks, both with the
                                // stored bestTime and directly with timeormovesForStars. Here
                                // bestTime records time left, while the moves branch stores
                                // elapsed play time in it.
                                long timeLeft = GameSettings.CurrentSavedPuzzle.TimeLeft;
                                if (GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestTime < timeLeft || (GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestStars == 0 && GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestTime == 0))
                                {
                                    int stars = 0;
                                    if (timeLeft >= GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].timeormovesForStars[0])
                                        stars = 3;
                                    else if (timeLeft >= GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].timeormovesForStars[1])
                                        stars = 2;
                                    else if (timeLeft >= GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].timeormovesForStars[2])
                                        stars = 1;

                                    GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestStars = (byte)stars;
                                    GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestScore = GameSettings.score;
                                    GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestMoves = GameSettings.CurrentSavedPuzzle.Moves;
                                    GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestTime = timeLeft;
                                }
                                else if (GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestTime == timeLeft && GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestScore < GameSettings.score)
                                {
                                    // Equal time left with a higher score updates only score and
                                    // moves.
                                    GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestScore = GameSettings.score;
                                    GameSettings.Global.CampaignMapList[campaignMap[0]][campaignMap[1]].bestMoves = GameSettings.CurrentSavedPuzzle.Moves;
                                }
                            }
                        }
                        // Star totals are refreshed after any completed campaign objective,
                        // whether or not a record changed.
                        GameSettings.Global.SaveManager.RefreshPlanetStars();
                    }
                }
            }

            // Personal bests apply to a fully solved picture puzzle (PercentCompleted 100) or a
            // completed campaign objective.
            if ((GameSettings.gameMode == GameMode.Puzzle && GameSettings.CurrentSavedPuzzle.PercentCompleted == 100) || (GameSettings.winCondition != WinConditions.None && GameSettings.CurrentSavedPuzzle.MapObjectiveComplete))
            {
                // The new run wins with fewer moves, with equal moves and less play time, or when
                // no best exists yet (BestMoves 0).
                if (GameSettings.CurrentSavedPuzzle.BestMoves > GameSettings.CurrentSavedPuzzle.Moves ||
                    (GameSettings.CurrentSavedPuzzle.BestMoves == GameSettings.CurrentSavedPuzzle.Moves && GameSettings.CurrentSavedPuzzle.BestTimePlayed > GameSettings.CurrentSavedPuzzle.TimePlayed) ||
                    GameSettings.CurrentSavedPuzzle.BestMoves == 0)
                {
                    GameSettings.CurrentSavedPuzzle.BestMoves = GameSettings.CurrentSavedPuzzle.Moves;
                    GameSettings.CurrentSavedPuzzle.BestTimePlayed = GameSettings.CurrentSavedPuzzle.TimePlayed;
                }

                // A solved picture puzzle with an empty LastServiceID marks that offline user data
                // exists.
                if (GameSettings.gameMode == GameMode.Puzzle && String.IsNullOrEmpty(GameSettings.Global.ServiceManager.LastServiceID))
                    GameSettings.Global.SaveManager.SetHasOfflineUserData(true);
            }

            #endregion

            // Queues the puzzle save, passing now through, and then requests a save of the user
            // data.
            GameSettings.Global.SaveManager.SavePuzzleRequest(now, GameSettings.CurrentSavedPuzzle, null);

            GameSettings.Global.SaveManager.SaveLoadRequest(SharedClasses.SaveManagerBase.SaveLoadRequestFlag.userdata_save);
        }
     #endregion
    }
}
