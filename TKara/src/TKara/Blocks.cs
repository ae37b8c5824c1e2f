/*
 * Runs the sliding match board: a static jagged grid of Block objects whose rows and columns slide
 * with wraparound, where runs of four or more equal types are cleared, scored and refilled. Each
 * frame, Update wraps dragged blocks across the board edges, combines the blocks' motion states
 * and counts finished moves. When the board settles it runs FindPattern, which gathers runs
 * through FindPatternInternal, scores them through the RemoveBlocks overloads and refills gaps
 * through RearangeBlocks. The grid, pattern list, hint fields and effect objects are static and
 * work together with GameSettings, so the static generation, move search and removal methods act
 * on the same board the instance updates and draws. Load has to run before Update and Draw,
 * because it builds the content manager, pattern list and goal tiles they use. The int[,]
 * overloads repeat the move and match searches on plain type grids for seeded board generation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing.FloodedEffects;
using FloodedRenderEngine.Helpers;
using Microsoft.Xna.Framework.Content;
using SharedClasses;
using static FloodedRenderEngine.SceneManager;
using FloodedRenderEngine.Drawing;

namespace TKara
{
    /// <summary>
    /// Holds per-board state: the content manager, change flag, reset timers and goal tiles. The
    /// grid, patterns and hint timers are static. Constructing a new instance reassigns the shared
    /// removal effects and shock wave but leaves any existing grid in place.
    /// </summary>
    class Blocks : IDisposable
    {
        /// <summary>
        /// Set in Update when the board reports a settled change with no finger down, or when a
        /// forced recheck is granted. The check block in Update then runs the match, goal and
        /// stuck-board tests once and clears it.
        /// </summary>
        private bool IsChanged;
        /// <summary>
        /// Deferred recheck request. DetectAvailiableMoves sets it when it meets an empty or
        /// unsettled cell. The Inplace goal pass sets it when a marked cell is not ready or a block
        /// was just locked. Update turns it into IsChanged once motion and touches allow.
        /// </summary>
        public static bool ForcePatternCheck = false;
        /// <summary>
        /// Written only when the live-board search finishes a scan. It holds the hint cell on
        /// success or (-1, -1) on failure. The early return for unsettled boards leaves it
        /// unchanged, and the int[,] search never writes it.
        /// </summary>
        public static Point PossibleNextMove = new Point();
        /// <summary>
        /// Load fills it once in DirectHit mode. A width of zero is taken to mean the tile has not
        /// been looked up yet.
        /// </summary>
        public static Rectangle PossibleNextMoveArrowSourceRectangle = new Rectangle();
        /// <summary>
        /// Every search on the live board restores ShowNextMoveTime to this value, so the idle
        /// delay restarts after each check.
        /// </summary>
        private const float ShowNextMoveTimeMax = 10f;
        /// <summary>
        /// Counts down in DirectHit while nothing moves, and below zero it lets NextMoveAnimTime
        /// grow. Motion or a drag raises it back to at least 3.
        /// </summary>
        public static float ShowNextMoveTime = ShowNextMoveTimeMax;
        /// <summary>
        /// Hint animation clock. It grows by elapsed time while ShowNextMoveTime is negative and is
        /// zeroed on any motion, drag or move search.
        /// </summary>
        public static float NextMoveAnimTime = 0f;
        /// <summary>
        /// Countdown to the next idle animation. Below zero it is refilled to the max and
        /// InactiveAnimTime is started. Motion sets it to 4.
        /// </summary>
        private float NextInactiveAnimTime = NextInactiveAnimTimeMax;
        private const float NextInactiveAnimTimeMax = 20f;
        /// <summary>
        /// Idle animation phase, where zero means idle. Once started it rises by half the frame
        /// time in DirectHit and returns to 0 after passing 1.
        /// </summary>
        public static float InactiveAnimTime;

        /// <summary>
        /// Shape patterns for the current board, loaded by Load. Puzzle mode scores against
        /// patterns[0], and the pattern scoring overload uses the list position as the pattern's
        /// effect index. UnloadContent sets it to null.
        /// </summary>
        public static List<Pattern> patterns = new List<Pattern>();
        /// <summary>
        /// The live grid, indexed [x][y]: the outer array has nrOfBlocks.X columns of nrOfBlocks.Y
        /// blocks. GenerateRandomBlocks creates it lazily, or PatternLoader fills it through ref
        /// during Load. Update, Draw and removal index every slot without a null check; only
        /// UpdateEffects has one.
        /// </summary>
        public static Block[][] blocks = null;

        /// <summary>
        /// Shared shock-wave effect. The constructor takes it from the embedded effect list,
        /// power-up and pattern removals add waves to it, and UpdateEffects and Draw advance and
        /// render it.
        /// </summary>
        private static ShockWaveEffect shockWave;
        /// <summary>
        /// Queue of removal effects. Every path that empties a block adds the block's position and
        /// type here first, so the effect starts where the block was drawn.
        /// </summary>
        private static RemovedBlocks removedBlocks;

        /// <summary>
        /// Cover goal fill tiles in the order tint, first hit, second hit. Load sets them only for
        /// the Cover win condition, and the background pass of Draw indexes them by fill type 0 to
        /// 2.
        /// </summary>
        private Rectangle[] fillBackSourcRectangles = null;
        /// <summary>
        /// Target marker tile shared by the MarkedExplosion and Inplace goals. Load picks the tile
        /// for whichever of the two is active.
        /// </summary>
        private Rectangle markedExplSourcRectangle = new Rectangle();

        /// <summary>
        /// Smoke timer for the Final goal. It starts at 0, so the first Draw only subtracts and the
        /// first burst comes on a later frame. After that it emits one burst every 0.1 seconds.
        /// </summary>
        float nextFinalSmokeParticleTime = 0;

        /// <summary>
        /// Starts the animated board reset in Update. It is set when a DirectHit board is out of
        /// moves and cleared when the regeneration runs.
        /// </summary>
        public bool DoResetPlayfield = false;
        /// <summary>
        /// Reset progress from 0 to 1. It rises by half the frame time once the wait is over.
        /// </summary>
        float ResetPlayFieldTime = 0f;
        /// <summary>
        /// Delay before the reset starts clearing rows. It counts down to 0 and holds there.
        /// </summary>
        float ResetPlayFieldWaitTime = 0f;

        /// <summary>
        /// Manager that loads this board's patterns. Each Load replaces it, and Dispose or
        /// UnloadContent releases it.
        /// </summary>
        ThreadSafeContentManager contentManager = null;

        /// <summary>
        /// Lines wrapped during the current gesture: [0] is the last column wrapped vertically, [1]
        /// the last row wrapped horizontally, and -1 means none. Both are cleared when a gesture
        /// ends.
        /// </summary>
        int[] whatMoved = new int[] { -1, -1 };
        /// <summary>
        /// Net wrap count of the current gesture: +1 for each wrap right or down, -1 for each wrap
        /// left or up. Update compares it with the line length to decide whether the gesture cost a
        /// move.
        /// </summary>
        int howMuch = 0;

        /// <summary>
        /// Resets the global motion, lock and combo flags in GameSettings and the hint timers, so a
        /// new board starts with input unlocked and no combo running. It does not touch the grid or
        /// the patterns.
        /// </summary>
        public Blocks()
        {
            // The explicit cast throws InvalidCastException if this slot of the embedded list
            // holds a different effect type.
            shockWave = (ShockWaveEffect)DrawingManager.EmbeddedFloodedEffects[4];

            // Because the field is static, this drops any removal effects still queued from an
            // earlier board.
            removedBlocks = new RemovedBlocks();

            // The hint timers are static, so without this a new board would inherit the previous
            // board's idle countdown.
            ShowNextMoveTime = ShowNextMoveTimeMax;
            NextMoveAnimTime = 0f;

            // Update also clears MovementLocked and BlocksInMotion once every block is still, but
            // a fresh board must not wait a frame for that.
            GameSettings.MovementLocked = false;
            GameSettings.BlocksInMotion = false;
            GameSettings.InCombo = false;
            GameSettings.ComboMultiplier = 1;
            GameSettings.comboTime = 0f;
            GameSettings.currentComboScore = 0;
            ForcePatternCheck = false;

            DoResetPlayfield = false;
            ResetPlayFieldTime = 0f;
            ResetPlayFieldWaitTime = 0f;
            howMuch = 0;
            whatMoved[0] = -1;
            whatMoved[1] = -1;
        }

        /// <summary>
        /// Returns the shared static grid array itself, so writes through the result change the
        /// live board.
        /// </summary>
        public Block[][] GetBlocks()
        {
            return blocks;
        }

        /// <summary>The plain block types by colour, as the campaign's goals name them.</summary>
        public enum BlockType { CakeColor, ChocolateColor, CreamColor, MarzipanColor, NougatColor }

        /// <summary>
        /// Direction for RearangeBlocks. Blocks collapse toward this side, and new blocks enter
        /// from the opposite edge. None compacts nothing and spawns refills at the board origin.
        /// </summary>
        private enum MoveDirection
        {
            Left,
            Right,
            Up,
            Down,
            None
        }

        /// <summary>
        /// Rerolls the entire grid until it has no ready-made match and at least one possible move.
        /// The same seed and type list always give the same board.
        /// </summary>
        public static void GenerateRandomBlocks(ref int[,] _blocks, int _rndseed, List<int> _blocktypes)
        {
            // Rerolls until a fill passes both tests. There is no attempt limit, so the loop ends
            // only through such a fill.
            bool cont = true;
            // GetLength(0) is the x size and GetLength(1) the y size, matching the [x, y] indexing
            // used throughout.
            Point blocksSize = new Point(_blocks.GetLength(0), _blocks.GetLength(1));

            // Created once before the loop, so each retry continues the seeded sequence instead of
            // repeating the same fill.
            Random rnd = new Random(_rndseed);

            // rnd.Next(n) returns 0 to n-1, an index into _blocktypes. With an empty list, Next(0)
            // returns 0 and the indexing below throws ArgumentOutOfRangeException.
            int numBlockTypes = _blocktypes.Count;

            while (cont)
            {
                for (int i = 0; i < blocksSize.X; i++)
                {
                    for (int j = 0; j < blocksSize.Y; j++)
                    {
                        // Repeated entries weight the draw: with the list 0, 0, 1 each cell gets
                        // type 0 two times in three.
                        _blocks[i, j] = _blocktypes[rnd.Next(numBlockTypes)];
                    }
                }

                // Any negative value drawn from _blocktypes acts as a hole to both tests.
                // HasPattern stops scanning that line, and the move search skips windows
                // containing it.
                bool hasPattern = Blocks.HasPattern(_blocks);
                bool hasMoves = Blocks.DetectAvailiableMoves(_blocks);

                // A fill is accepted only when some slide can make a match and no run of four
                // already exists.
                if (hasMoves && !hasPattern)
                {
                    cont = false;
                }
            }
        }

        /// <summary>
        /// Fills or resets every cell. It repeats until the board has a move and no instant match.
        /// Puzzle mode accepts the first fill. In Inplace mode locked blocks keep their type.
        /// </summary>
        public static void GenerateRandomBlocks(bool animateIn, bool outofMoves)
        {
            // Only the outer column array is created here. Each column array is created on first
            // use below, so an existing grid, for example one filled during Load, is reused and
            // its blocks reset.
            if (blocks == null)
            {
                blocks = new Block[GameSettings.nrOfBlocks.X][];
            }

            bool cont = true;

            // In Puzzle mode the test below passes at once, so one fill is made and kept even if
            // it holds a match.
            while (cont)
            {
                for (int i = 0; i < GameSettings.nrOfBlocks.X; i++)
                {
                    // A column array missing from a partly built grid is created here, and all its
                    // slots then take the new-block branch.
                    if (Blocks.blocks[i] == null)
                    {
                        Blocks.blocks[i] = new Block[GameSettings.nrOfBlocks.Y];
                    }

                    for (int j = 0; j < GameSettings.nrOfBlocks.Y; j++)
                    {
                        // Existing blocks are reset in place, so each slot keeps its Block object.
                        if (Blocks.blocks[i][j] != null)
                        {
                            if (GameSettings.winCondition == WinConditions.Inplace)
                            {
                                if (GameSettings.lockedBlocks.IsBlockLocked(i, j))
                                {
                                    // This also skips the animateIn step, so a locked Inplace
                                    // block keeps both its type and its screen position.
                                    continue;
                                }
                            }

                            // outofMoves is handed to Reset. The board-reset path in Update passes
                            // true.
                            Blocks.blocks[i][j].Reset(i, j, outofMoves);
                        }
                        else
                        {
                            // First fill of this slot: a new Block is created at its grid
                            // coordinates.
                            Blocks.blocks[i][j] = new Block(i, j);
                        }

                        // Start new blocks at the board origin and mark them moving, so they
                        // animate into their slots.
                        if (animateIn)
                        {
                            Blocks.blocks[i][j].Position = Vector2.Zero;
                            Blocks.blocks[i][j].IsMoving = true;
                        }
                    }
                }

                // animateIn doubles as ignoreInPosition, because blocks just placed at the origin
                // are not in position. With it false, any unsettled block makes the move search
                // return true at once and set ForcePatternCheck. The match test runs in detect
                // mode, which ignores positions, and its groups in rem are discarded.
                if (GameSettings.gameMode == GameMode.Puzzle || (Blocks.DetectAvailiableMoves(animateIn) && !FindPatternInternal(true, out List<List<int[]>> rem)))
                {
                    cont = false;
                }
            }

            // In a multiplayer turn refresh, the locks stored in the turn data are reapplied after
            // the new fill.
            if (GameSettings.multiplayer_ID > 0 && GameplayScreen.turn_refreshingplayfield)
            {
                // Turn data may carry no lock list. Each stored point is locked again with
                // LockBlock(x, y, true), after the fill so Reset cannot affect it.
                if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Locks != null)
                {
                    for (int i = 0; i < GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Locks.Length; i++)
                    {
                        Point p1 = GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Locks[i];
                        GameSettings.lockedBlocks.LockBlock(p1.X, p1.Y, true);
                    }
                }
            }
        }

        /// <summary>
        /// Patterns are unloaded through the old content manager before it is replaced, because
        /// they were loaded through it.
        /// </summary>
        public void Load(ContentManager _content, GameMode gameMode, string puzzleName, bool skipLoad)
        {
            // Patterns are released through the manager that loaded them. The reference is then
            // dropped so the unload below is skipped.
            if (patterns != null && contentManager != null)
            {
                PatternLoader.Unload(contentManager, patterns);
                contentManager = null;
            }

            // Reached with a live manager only when patterns is null, since otherwise the branch
            // above already dropped the reference.
            if (contentManager != null)
            {
                contentManager.Unload();
            }

            // Each Load gets a fresh manager rooted at the Content folder, using the game's
            // service provider.
            contentManager = new ThreadSafeContentManager(TeakGame.screenManager.Game.Services, "Content");

            if (gameMode == GameMode.Puzzle)
            {
                // The puzzle loader returns the patterns and can also fill the grid through ref.
                // skipLoad is passed on unchanged.
                patterns = PatternLoader.LoadPuzzle(contentManager, puzzleName, ref blocks, skipLoad);
            }
            else
            {
                // Same for the pattern set of the other modes; the grid may be filled through ref
                // here too.
                patterns = PatternLoader.LoadPatterns(contentManager, ref blocks, skipLoad);
                // The three animated power-up tile indices are looked up once and then shared by
                // all blocks.
                if (Block.SuperChargedBlockTileIndex == null)
                {
                    Block.SuperChargedBlockTileIndex = new int[3];
                    Block.SuperChargedBlockTileIndex[0] = GameSettings.ObjectMaterial.GetTileByName("anim_fire1").TileIndex;
                    Block.SuperChargedBlockTileIndex[1] = GameSettings.ObjectMaterial.GetTileByName("anim_electro1").TileIndex;
                    Block.SuperChargedBlockTileIndex[2] = GameSettings.ObjectMaterial.GetTileByName("anim_color1").TileIndex;
                }
            }

            GameSettings.majorLevelString = GameSettings.majorLevel.ToString();

            // Fuel is derived from the current level with a factor of 1.
            GameSettings.FuelAmount = GameSettings.GetFuelAmount(GameSettings.currentLevel, 1f);

            // Clears any reset in progress, so a board loaded during one starts normally.
            DoResetPlayfield = false;
            ResetPlayFieldTime = 0f;
            ResetPlayFieldWaitTime = 0f;

            // The hint arrow tile is looked up only once, when its rectangle is still unset.
            if (GameSettings.gameMode == GameMode.DirectHit && PossibleNextMoveArrowSourceRectangle.Width == 0)
            {
                Blocks.PossibleNextMoveArrowSourceRectangle = GameSettings.Global.MenuMaterial.GetTileByName("menuico_play").SourceRectangle;
            }

            // Only the tiles of the active win condition are looked up. The other rectangle fields
            // keep whatever they held before.
            if (GameSettings.winCondition == WinConditions.Cover)
            {
                fillBackSourcRectangles = new Rectangle[3];
                fillBackSourcRectangles[0] = GameSettings.ObjectMaterial.GetTileByName("mode_fill_tint").SourceRectangle;
                fillBackSourcRectangles[1] = GameSettings.ObjectMaterial.GetTileByName("mode_fill_hit1").SourceRectangle;
                fillBackSourcRectangles[2] = GameSettings.ObjectMaterial.GetTileByName("mode_fill_hit2").SourceRectangle;
            }
            else if (GameSettings.winCondition == WinConditions.MarkedExplosion)
            {
                markedExplSourcRectangle = GameSettings.ObjectMaterial.GetTileByName("mode_expinplace").SourceRectangle;
            }
            else if (GameSettings.winCondition == WinConditions.Inplace)
            {
                markedExplSourcRectangle = GameSettings.ObjectMaterial.GetTileByName("mode_inplace").SourceRectangle;
            }
        }

        /// <summary>
        /// Unloads and disposes the content manager, then drops the reference, so a second call
        /// finds null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (contentManager != null)
            {
                contentManager.Unload();
                contentManager.Dispose();
            }
            contentManager = null;
        }

        /// <summary>
        /// Releases the patterns through the current manager and drops both references. A later
        /// Dispose then finds no manager, and the next Load creates a fresh one.
        /// </summary>
        public void UnloadContent()
        {
            if (patterns != null)
            {
                PatternLoader.Unload(contentManager, patterns);
                patterns = null;
                contentManager = null;
            }
        }

        /// <summary>
        /// Removes one block with its removal effect and clears its killer. Locks stay in campaign
        /// mode.
        /// </summary>
        public void RemoveBlock(int x, int y)
        {
            // The removal effect is queued from the block's current position and type before the
            // slot is emptied.
            removedBlocks.RemoveBlock(blocks[x][y].Position, blocks[x][y].BlockType);
            // Outside campaign mode the lock on this cell is cleared as well.
            if (!GameSettings.Global.CampaignMode)
            {
                GameSettings.lockedBlocks.UnlockBlock(x, y);
            }
            GameSettings.killerBlocks.RemoveKiller(x, y);
            // The slot is only marked empty here. In the reset path of Update,
            // GenerateRandomBlocks refills it once the reset completes.
            blocks[x][y].IsEmpty = true;
        }

        /// <summary>
        /// Advances one frame. It runs the board reset if pending, wraps dragged blocks, updates
        /// each block, and turns the combined motion state into flags, move counts and pattern
        /// checks. It then evaluates the level goal, ends timed combos and drives the DirectHit
        /// hint timers.
        /// </summary>
        public void Update(float elapsedTime)
        {
            // Board reset. After the wait, time rises by 0.5 per second. Rows clear twice as fast
            // as the time rises: with 8 rows, at t=0.25 the first 4 rows are cleared. All rows are
            // gone at t=0.5, and the board regenerates at t=1, two seconds after the wait. The
            // rest of Update is skipped until then.
            if (DoResetPlayfield)
            {
                // Clamped at 0 so the equality test below holds exactly once the wait is over.
                ResetPlayFieldWaitTime = Math.Max(0, ResetPlayFieldWaitTime - elapsedTime);

                if (ResetPlayFieldWaitTime == 0)
                {
                    // Clamped at 1 so the completion test further down is met exactly.
                    ResetPlayFieldTime = Math.Min(1, ResetPlayFieldTime + elapsedTime * 0.5f);

                    // Math.Min holds the factor at 1 after the halfway point, so numRows never
                    // exceeds the row count.
                    int numRows = (int)(Math.Min(1f, ResetPlayFieldTime * 2) * GameSettings.nrOfBlocks.Y);

                    // Rows cleared on earlier frames are visited again, but their blocks are
                    // already empty and skipped.
                    for (int j = 0; j < numRows; j++)
                    {
                        for (int i = 0; i < GameSettings.nrOfBlocks.X; i++)
                        {
                            if (!blocks[i][j].IsEmpty)
                            {
                                // In Inplace mode locked blocks are already in their goal slots,
                                // so they survive the reset.
                                if (GameSettings.winCondition == WinConditions.Inplace)
                                {
                                    if (GameSettings.lockedBlocks.IsBlockLocked(i, j))
                                    {
                                        continue;
                                    }
                                }

                                RemoveBlock(i, j);
                            }
                        }
                    }
                }

                // Reached only once the clamp has made the time exactly 1.
                if (ResetPlayFieldTime == 1)
                {
                    DoResetPlayfield = false;
                    // Regenerates with animateIn so the new blocks fly in from the origin, and
                    // with outofMoves set for Reset.
                    GenerateRandomBlocks(true, true);
                }
                else
                {
                    // Until the reset finishes, no block updates, wraps or checks run in this
                    // method.
                    return;
                }
            }

            // Combined result of every block's Update this frame. The code below treats 0 as every
            // block still, 1 as motion in progress that holds off checks, and 2 as a settled
            // change to check.
            int motionState = 0;

            // Block type data is advanced once per frame, before any block updates.
            GameSettings.CurrentPuzzle.BlockTypeData.Update(elapsedTime);

            bool isDragging = false;

            // True when any of the MaxSimDrags touch slots is held. Wrapping happens only during a
            // drag.
            for (int i = 0; i < GameSettings.MaxSimDrags; i++)
            {
                if (GameSettings.isMouseDown[i])
                {
                    isDragging = true;
                    break;
                }
            }

            // Wrap handling and block updates share this loop, so a wrap rewrites slots before
            // later cells of the same pass are visited.
            for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
            {
                for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                {
                    if (!blocks[x][y].IsEmpty)
                    {
                        // A drag can carry a block more than half a tile outside the board. The
                        // four branches below move such a block to the opposite end of its line.
                        if (isDragging)
                        {
                            // A block dragged more than half a tile past the left edge wraps to
                            // the right end of its row. The row's lock and killer overlays shift
                            // first so they stay with their blocks.
                            if (blocks[x][y].Position.X < -GameSettings.CurrentPuzzle.TileSize.X * 0.5)
                            {
                                // Only wrap when the block in slot 0 is not further out. Otherwise
                                // the wrap waits for a later frame.
                                if (blocks[0][y].Position.X < blocks[x][y].Position.X)
                                {
                                    // break leaves the y loop, so the rest of this column, block
                                    // updates included, waits until the next frame.
                                    break;
                                }

                                // Lock and killer overlays shift with the row before the blocks
                                // do, so each overlay stays on the same block.
                                GameSettings.lockedBlocks.MoveRow(y, -1);
                                GameSettings.killerBlocks.MoveRow(y, -1);

                                // Everything needed to rebuild the block at the far end is saved
                                // first, because emptying the slot and compacting the row
                                // overwrite it.
                                int bt = blocks[x][y].FullBlockType;
                                bool bo = blocks[x][y].IsObjective;
                                float ct = blocks[x][y].ColorTransition;
                                float px = blocks[x][y].Position.X;
                                // Marking the slot empty makes it the gap that RearangeBlocks
                                // closes.
                                blocks[x][y].IsEmpty = true;

                                // This closes the gap left by the removed block by moving the row
                                // one slot left. No refill happens, because the last slot receives
                                // the wrapped block.
                                RearangeBlocks(MoveDirection.Left, false);

                                // Slot 0 is used if no held touch has this row selected.
                                int touchIndex = 0;
                                for (int i = 0; i < GameSettings.MaxSimDrags; i++)
                                {
                                    // Only a held touch whose selected row is this row can own the
                                    // wrap.
                                    if (GameSettings.isMouseDown[i] && GameSettings.selectedRow[i] == y)
                                    {
                                        touchIndex = i;
                                        break;
                                    }
                                }

                                // Keep the touch's selected cell on the same block after the row
                                // index shift, wrapping from 0 to the last column.
                                if (GameSettings.selectedBlock[touchIndex].X == 0)
                                {
                                    // Example: with 8 columns, a selection at column 0 moves to
                                    // column 7, and one at column 3 moves to column 2.
                                    GameSettings.selectedBlock[touchIndex].X = GameSettings.nrOfBlocks.X - 1;
                                }
                                else
                                {
                                    GameSettings.selectedBlock[touchIndex].X -= 1;
                                }

                                // The full block type, power-up band included, is restored in the
                                // last slot.
                                blocks[GameSettings.nrOfBlocks.X - 1][y].ChangeBlockType(bt);
                                blocks[GameSettings.nrOfBlocks.X - 1][y].IsObjective = bo;
                                blocks[GameSettings.nrOfBlocks.X - 1][y].ColorTransition = ct;
                                // gridPosition is set explicitly to the slot the block now
                                // occupies.
                                blocks[GameSettings.nrOfBlocks.X - 1][y].gridPosition.X = GameSettings.nrOfBlocks.X - 1;
                                // Place the wrapped block one board width to the right of where it
                                // left, so it keeps moving smoothly. With 8 columns of 64 units, a
                                // block at -33 reappears at 479, past the last slot at 448.
                                blocks[GameSettings.nrOfBlocks.X - 1][y].Position.X = GameSettings.nrOfBlocks.X * GameSettings.CurrentPuzzle.TileSize.X + px;
                                // IsMoving lets the block's own Update carry it on toward its
                                // slot.
                                blocks[GameSettings.nrOfBlocks.X - 1][y].IsMoving = true;

                                // howMuch tracks the net slide in slots for the current gesture.
                                // It is used below to decide whether the gesture counts as a move.
                                whatMoved[1] = y;
                                howMuch -= 1;
                            }
                            else if (blocks[x][y].Position.X > GameSettings.nrOfBlocks.X * GameSettings.CurrentPuzzle.TileSize.X - GameSettings.CurrentPuzzle.TileSize.X * 0.5)
                            {
                                // Mirror of the left wrap: the block in the last slot must not be
                                // further out than this one.
                                if (blocks[GameSettings.nrOfBlocks.X - 1][y].Position.X > blocks[x][y].Position.X)
                                {
                                    // As with the left wrap, break skips the rest of this column
                                    // for the frame.
                                    break;
                                }

                                // Overlays shift right with the row, again before the blocks.
                                GameSettings.lockedBlocks.MoveRow(y, 1);
                                GameSettings.killerBlocks.MoveRow(y, 1);

                                int bt = blocks[x][y].FullBlockType;
                                bool bo = blocks[x][y].IsObjective;
                                float ct = blocks[x][y].ColorTransition;
                                float px = blocks[x][y].Position.X;
                                blocks[x][y].IsEmpty = true;

                                // Compacts the row rightward, leaving slot 0 free for the wrapped
                                // block without any refill.
                                RearangeBlocks(MoveDirection.Right, false);

                                int touchIndex = 0;
                                for (int i = 0; i < GameSettings.MaxSimDrags; i++)
                                {
                                    if (GameSettings.isMouseDown[i] && GameSettings.selectedRow[i] == y)
                                    {
                                        touchIndex = i;
                                        break;
                                    }
                                }

                                // Selection moves one column right. With 8 columns, 7 wraps to 0.
                                if (GameSettings.selectedBlock[touchIndex].X == GameSettings.nrOfBlocks.X - 1)
                                {
                                    GameSettings.selectedBlock[touchIndex].X = 0;
                                }
                                else
                                {
                                    GameSettings.selectedBlock[touchIndex].X += 1;
                                }

                                // The saved block is rebuilt in slot 0 with its full type,
                                // objective flag and color transition.
                                blocks[0][y].ChangeBlockType(bt);
                                blocks[0][y].IsObjective = bo;
                                blocks[0][y].ColorTransition = ct;
                                blocks[0][y].gridPosition.X = 0;
                                // Place the block one board width to the left of its old position.
                                // With 8×64, a block at 481 appears at -31.
                                blocks[0][y].Position.X = px - GameSettings.nrOfBlocks.X * GameSettings.CurrentPuzzle.TileSize.X;
                                blocks[0][y].IsMoving = true;

                                whatMoved[1] = y;
                                // A wrap to the right counts +1 toward the net shift.
                                howMuch += 1;
                            }
                            else if (blocks[x][y].Position.Y < -GameSettings.CurrentPuzzle.TileSize.Y * 0.5)
                            {
                                // Upward wrap: the same steps as the horizontal ones, using the
                                // column's first block, the column overlays and selectedColumn.
                                if (blocks[x][0].Position.Y < blocks[x][y].Position.Y)
                                {
                                    break;
                                }

                                GameSettings.lockedBlocks.MoveColumn(x, -1);
                                GameSettings.killerBlocks.MoveColumn(x, -1);

                                int bt = blocks[x][y].FullBlockType;
                                bool bo = blocks[x][y].IsObjective;
                                float ct = blocks[x][y].ColorTransition;
                                float py = blocks[x][y].Position.Y;
                                blocks[x][y].IsEmpty = true;

                                // Compacts the column upward, so its last slot is free for the
                                // wrapped block.
                                RearangeBlocks(MoveDirection.Up, false);

                                int touchIndex = 0;
                                for (int i = 0; i < GameSettings.MaxSimDrags; i++)
                                {
                                    // Only a held touch whose selected column is this column can
                                    // own the wrap.
                                    if (GameSettings.isMouseDown[i] && GameSettings.selectedColumn[i] == x)
                                    {
                                        touchIndex = i;
                                        break;
                                    }
                                }

                                // Example: with 8 rows, a selection at row 0 becomes row 7.
                                if (GameSettings.selectedBlock[touchIndex].Y == 0)
                                {
                                    GameSettings.selectedBlock[touchIndex].Y = GameSettings.nrOfBlocks.Y - 1;
                                }
                                else
                                {
                                    GameSettings.selectedBlock[touchIndex].Y -= 1;
                                }

                                blocks[x][GameSettings.nrOfBlocks.Y - 1].ChangeBlockType(bt);
                                blocks[x][GameSettings.nrOfBlocks.Y - 1].IsObjective = bo;
                                blocks[x][GameSettings.nrOfBlocks.Y - 1].ColorTransition = ct;
                                blocks[x][GameSettings.nrOfBlocks.Y - 1].gridPosition.Y = GameSettings.nrOfBlocks.Y - 1;
                                // Place the block one board height below its old position so the
                                // motion stays continuous.
                                blocks[x][GameSettings.nrOfBlocks.Y - 1].Position.Y = GameSettings.nrOfBlocks.Y * GameSettings.CurrentPuzzle.TileSize.Y + py;
                                blocks[x][GameSettings.nrOfBlocks.Y - 1].IsMoving = true;

                                // Records the column for the move test. The wrap count is shared
                                // with row wraps.
                                whatMoved[0] = x;
                                howMuch -= 1;
                            }
                            else if (blocks[x][y].Position.Y > GameSettings.nrOfBlocks.Y * GameSettings.CurrentPuzzle.TileSize.Y - GameSettings.CurrentPuzzle.TileSize.Y * 0.5)
                            {
                                // Downward wrap, mirroring the upward one.
                                if (blocks[x][GameSettings.nrOfBlocks.Y - 1].Position.Y > blocks[x][y].Position.Y)
                                {
                                    // Unlike the other three directions, this skips only the
                                    // current cell, so later cells of the column are still visited
                                    // this frame.
                                    continue;
                                }

                                GameSettings.lockedBlocks.MoveColumn(x, 1);
                                GameSettings.killerBlocks.MoveColumn(x, 1);

                                int bt = blocks[x][y].FullBlockType;
                                bool bo = blocks[x][y].IsObjective;
                                float ct = blocks[x][y].ColorTransition;
                                float py = blocks[x][y].Position.Y;
                                blocks[x][y].IsEmpty = true;

                                // Compacts the column downward, freeing row 0 for the wrapped
                                // block.
                                RearangeBlocks(MoveDirection.Down, false);

                                int touchIndex = 0;
                                for (int i = 0; i < GameSettings.MaxSimDrags; i++)
                                {
                                    if (GameSettings.isMouseDown[i] && GameSettings.selectedColumn[i] == x)
                                    {
                                        touchIndex = i;
                                        break;
                                    }
                                }

                                // With 8 rows, a selection at row 7 becomes row 0.
                                if (GameSettings.selectedBlock[touchIndex].Y == GameSettings.nrOfBlocks.Y - 1)
                                {
                                    GameSettings.selectedBlock[touchIndex].Y = 0;
                                }
                                else
                                {
                                    GameSettings.selectedBlock[touchIndex].Y += 1;
                                }

                                // The saved block is rebuilt in row 0 of this column.
                                blocks[x][0].ChangeBlockType(bt);
                                blocks[x][0].IsObjective = bo;
                                blocks[x][0].ColorTransition = ct;
                                blocks[x][0].gridPosition.Y = 0;
                                // Place the block one board height above its old position.
                                blocks[x][0].Position.Y = py - GameSettings.nrOfBlocks.Y * GameSettings.CurrentPuzzle.TileSize.Y;
                                blocks[x][0].IsMoving = true;

                                whatMoved[0] = x;
                                howMuch += 1;
                            }
                        }

                        // Checked again because a wrap above may have rewritten this slot.
                        // Whatever block now sits here is the one updated.
                        if (!blocks[x][y].IsEmpty)
                        {
                            int state = blocks[x][y].Update(elapsedTime);

                            // State 1 from any block wins. State 2 is kept only while no block has
                            // reported 1.
                            if ((motionState == 0 && state == 2) || state == 1)
                            {
                                motionState = state;
                            }
                        }
                    }
                }
            }

            // State 2 reported with no finger down marks the board for the pattern check below.
            if (motionState == 2 && !isDragging)
            {
                // A settled change triggers checks only when no finger is down. During a drag the
                // check waits.
                IsChanged = true;
            }
            else if (motionState == 1 && (GameSettings.gameMode == GameMode.LimitedMoves || (GameSettings.gameMode == GameMode.DirectHit && !isDragging)))
            {
                // In LimitedMoves any motion marks the blocks busy. In DirectHit only motion
                // without a drag does.
                GameSettings.BlocksInMotion = true;
            }
            else if (!GameSettings.TimeBasedCombo && motionState == 0 && GameSettings.InCombo)
            {
                // A combo that is not timed ends as soon as every block is still. Its score is
                // compared with the best before the next combo resets it.
                GameSettings.MovementLocked = false;
                GameSettings.BlocksInMotion = false;
                GameSettings.InCombo = false;
                GameSettings.ComboMultiplier = 1;

                if (GameSettings.currentComboScore > GameSettings.bestCombo)
                {
                    GameSettings.bestCombo = GameSettings.currentComboScore;
                }
            }

            // Once nothing moves, movement is unlocked whatever the combo state.
            if (motionState == 0 && GameSettings.MovementLocked)
            {
                GameSettings.MovementLocked = false;
            }

            // The busy flag is cleared in the same way once every block is still.
            if (motionState == 0 && GameSettings.BlocksInMotion)
            {
                GameSettings.BlocksInMotion = false;
            }

            // The end of a gesture is judged from touch slot 0 alone, and only while some block
            // still reports motion.
            if (motionState != 0 && !GameSettings.isMouseDown[0])
            {
                // A gesture counts as a move only when its net shift is not a whole multiple of
                // the line length. Sliding an 8-wide row 8 slots returns it to where it started
                // and costs nothing.
                if ((whatMoved[0] != -1 && howMuch % GameSettings.nrOfBlocks.Y != 0) || (whatMoved[1] != -1 && howMuch % GameSettings.nrOfBlocks.X != 0))
                {
                    GameSettings.moves += 1;

                    // Only under the Moves lose condition does a counted move use up a remaining
                    // move.
                    if (GameSettings.looseCondition == LooseConditions.Moves)
                    {
                        GameSettings.movesLeft -= 1;
                    }
                }

                // Gesture state is cleared whether or not the gesture counted.
                howMuch = 0;
                whatMoved[0] = -1;
                whatMoved[1] = -1;
            }

            // A pending recheck waits until nothing is in state 1 and no finger is down. Other
            // modes also wait until levelPoints reaches 1.
            if (ForcePatternCheck)
            {
                // DirectHit rechecks as soon as nothing reports state 1 and no finger is down.
                if (GameSettings.gameMode == GameMode.DirectHit && motionState != 1 && !isDragging)
                {
                    IsChanged = true;
                    ForcePatternCheck = false;
                }
                else if (GameSettings.gameMode != GameMode.Puzzle && motionState != 1 && !isDragging && GameSettings.levelPoints >= 1)
                {
                    IsChanged = true;
                    ForcePatternCheck = false;
                }
            }

            // Runs at most once per frame and clears IsChanged at the end.
            if (IsChanged)
            {
                if (GameSettings.gameMode == GameMode.Puzzle)
                {
                    // Puzzle score is the pattern match quality as a percentage. For example, 0.85
                    // becomes 85.
                    GameSettings.score = (int)(PatternControl.PatternIntegrity(blocks, 0, 0, patterns[0]) * 100f);
                }
                else if (!FindPattern(false))
                {
                    // No new matches formed. Either the level goal was reached, or in DirectHit
                    // the board may be out of moves.
                    if (GameSettings.levelPoints >= 1)
                    {
                        // Outside campaign mode the level number advances. In campaign mode the
                        // points are reset to 0 instead.
                        if (!GameSettings.Global.CampaignMode)
                        {
                            GameSettings.currentLevel += 1;
                        }
                        else
                        {
                            GameSettings.levelPoints = 0;
                        }
                    }
                    else if (GameSettings.gameMode == GameMode.DirectHit)
                    {
                        // This search may also return true only because blocks are still settling.
                        // In that case it requests a recheck instead of a reset.
                        if (!DetectAvailiableMoves(false))
                        {
                            // With lives as the lose condition, a stuck board costs one life. The
                            // reset only runs while lives remain.
                            if (GameSettings.looseCondition == LooseConditions.Lives)
                            {
                                // Under the Lives condition, movesLeft holds the remaining lives.
                                GameSettings.movesLeft -= 1;
                            }

                            // Example: with 1 life left, it drops to 0 and the reset still runs. A
                            // later stuck board drops it to -1, and no reset starts.
                            if (GameSettings.movesLeft >= 0 || GameSettings.looseCondition != LooseConditions.Lives)
                            {
                                DoResetPlayfield = true;
                                ResetPlayFieldTime = 0f;
                                // The 3.5 s wait shows the no-moves message before the board
                                // starts clearing.
                                ResetPlayFieldWaitTime = 3.5f;

                                // The no-moves message is placed at the centre of the screen.
                                TeakGame.messageEffects.AddParticle(new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), MessageEffectType.NoMoreMoves);
                            }
                        }
                        else if (!GameSettings.Global.CampaignMode)
                        {
                            LevelHelper.UnlockedBlocksForNumCombos(GameSettings.numCombos);
                        }
                    }
                    else if (!GameSettings.Global.CampaignMode)
                    {
                        LevelHelper.UnlockedBlocksForNumCombos(GameSettings.numCombos);
                    }
                }

                // Inplace goal. Any marked cell that is still empty or moving stops the count and
                // forces a later recheck. Correct blocks get locked so they can't be slid out
                // again.
                if (GameSettings.winCondition == WinConditions.Inplace && IsChanged)
                {
                    // notInPosition stops the scan at the first unready marked cell. isComplete
                    // turns false at the first marked cell holding the wrong type.
                    bool notInPosition = false;
                    bool isComplete = true;
                    int inPlaceCnt = 0;
                    int totalCnt = 0;

                    for (int i = 0; i < GameSettings.nrOfBlocks.X; i++)
                    {
                        for (int j = 0; j < GameSettings.nrOfBlocks.Y; j++)
                        {
                            // Cells with a negative mark have no target and are ignored.
                            if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, j] >= 0)
                            {
                                if (blocks[i][j].IsEmpty || !blocks[i][j].InPosition())
                                {
                                    notInPosition = true;
                                    ForcePatternCheck = true;
                                    // break leaves only the j loop. The check after that loop
                                    // leaves the i loop too.
                                    break;
                                }

                                if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, j] == blocks[i][j].BlockType)
                                {
                                    inPlaceCnt += 1;

                                    // A newly correct block is locked and a recheck requested, so
                                    // the next pass sees the lock.
                                    if (!GameSettings.lockedBlocks.IsBlockLocked(i, j))
                                    {
                                        GameSettings.lockedBlocks.LockBlock(i, j, true, true);
                                        ForcePatternCheck = true;
                                    }
                                }
                                else
                                {
                                    // totalCnt first counts the wrong cells. The correct ones are
                                    // added after the scan.
                                    isComplete = false;
                                    totalCnt += 1;
                                }
                            }
                        }

                        if (notInPosition)
                        {
                            break;
                        }
                    }

                    // The percentage and the completion flag are updated only from a full scan
                    // with every marked cell ready.
                    if (!notInPosition)
                    {
                        totalCnt += inPlaceCnt;

                        // The share of marked cells that hold their target type. For example, 3 of
                        // 5 correct gives 0.6.
                        GameSettings.mapObjectiveCompletePercent[0] = inPlaceCnt > 0 ? (float)inPlaceCnt / (float)totalCnt : 0;

                        if (isComplete)
                        {
                            // Only ever set to true here, so a later scan does not clear a
                            // finished goal.
                            GameSettings.CurrentSavedPuzzle.MapObjectiveComplete = isComplete;
                        }
                    }
                }

                IsChanged = false;
            }

            // A timed combo ends when its timer runs out, not when the motion stops.
            if (GameSettings.TimeBasedCombo)
            {
                // comboTime counts down to 0 and stops there. The combo ends on the first frame
                // after it reaches 0.
                if (GameSettings.comboTime > 0)
                {
                    GameSettings.comboTime = Math.Max(0, GameSettings.comboTime - elapsedTime);
                }
                else if (GameSettings.InCombo)
                {
                    GameSettings.MovementLocked = false;
                    GameSettings.BlocksInMotion = false;
                    GameSettings.InCombo = false;
                    GameSettings.ComboMultiplier = 1;

                    if (GameSettings.currentComboScore > GameSettings.bestCombo)
                    {
                        GameSettings.bestCombo = GameSettings.currentComboScore;
                    }
                }
            }

            // Lock and killer overlays update after the board each frame.
            GameSettings.lockedBlocks.Update(elapsedTime, false);
            GameSettings.killerBlocks.Update(elapsedTime);

            if (GameSettings.gameMode == GameMode.DirectHit)
            {
                // A running idle animation advances by half the frame time and returns to 0 after
                // passing 1. Zero means idle, so nothing advances then.
                if (InactiveAnimTime > 0)
                {
                    InactiveAnimTime += elapsedTime * 0.5f;

                    if (InactiveAnimTime > 1)
                    {
                        InactiveAnimTime = 0;
                    }
                }

                // Any motion or drag pushes the hint timer back to at least 3 s and stops the hint
                // animation.
                if (motionState != 0 || isDragging)
                {
                    ShowNextMoveTime = Math.Max(ShowNextMoveTime, 3f);
                    // After the step above, InactiveAnimTime is at most 1, so this always sets the
                    // countdown to 4.
                    NextInactiveAnimTime = Math.Max(InactiveAnimTime, 4f);
                    NextMoveAnimTime = 0f;
                    // Returning here skips both countdowns for this frame.
                    return;
                }

                NextInactiveAnimTime -= elapsedTime;

                if (NextInactiveAnimTime < 0)
                {
                    // Refills the countdown and starts the idle animation. The small positive step
                    // makes InactiveAnimTime non-zero, so the block above advances it on later
                    // frames.
                    NextInactiveAnimTime = NextInactiveAnimTimeMax;
                    InactiveAnimTime += elapsedTime * 0.5f;
                }

                // After 10 idle seconds without a drag, NextMoveAnimTime starts counting to
                // animate the hint.
                ShowNextMoveTime -= elapsedTime;

                if (ShowNextMoveTime < 0)
                {
                    // NextMoveAnimTime grows only once the idle delay is spent, and is held at 0
                    // otherwise.
                    NextMoveAnimTime += elapsedTime;
                }
                else
                {
                    NextMoveAnimTime = 0f;
                }
            }
        }

        /// <summary>
        /// Advances per-block effects, the removal effects and the shock wave. This is kept apart
        /// from Update, which returns early during a board reset; this method has no such exit.
        /// </summary>
        public void UpdateEffects(float elapsedTime)
        {
            for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
            {
                for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                {
                    // The null check also covers a grid whose columns exist but whose slots are
                    // not yet filled.
                    if (blocks[x][y] != null && !blocks[x][y].IsEmpty)
                    {
                        blocks[x][y].UpdateEffects(elapsedTime);
                    }
                }
            }

            removedBlocks.Update(elapsedTime);

            if (shockWave != null)
            {
                shockWave.Update(elapsedTime);
                if (shockWave.ShockWaves.Count > 0)
                {
                    // Asks the screen manager to render to a target while any wave is alive. Draw
                    // renders the wave only while that is active.
                    TeakGame.screenManager.DrawOnRenderTarget = true;
                }
            }
        }

        /// <summary>
        /// Draws in this order: goal backgrounds under the blocks, the blocks, goal markers over
        /// them, then lock and killer overlays, additive block particles with the camera matrix,
        /// removal effects and the shock wave. The first batch has no transform, so board positions
        /// are scaled to screen pixels by hand.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, float elapsedTime, float transitionXOffset, float transitionYOffset)
        {
            #region draw background under movable blocks

            // Deferred sorting draws in call order, so the three passes in this batch layer in
            // sequence.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // The goal background is drawn under the blocks. Cover marks every unfinished or
            // finished cell. Final marks the perimeter cells that are already cleared, and emits
            // smoke every 0.1 s from the board edges.
            if (GameSettings.winCondition == WinConditions.Cover || GameSettings.winCondition == WinConditions.Final)
            {
                ParticleSystem fsys = null;

                if (GameSettings.winCondition == WinConditions.Final)
                {
                    // A burst is taken at most every 0.1 seconds. On frames without one, fsys
                    // stays null and no smoke is added.
                    if (nextFinalSmokeParticleTime < 0)
                    {
                        fsys = SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.FinalSmoke);
                        nextFinalSmokeParticleTime = 0.1f;
                    }
                    else
                    {
                        nextFinalSmokeParticleTime -= elapsedTime;
                    }
                }

                for (int i = 0; i < GameSettings.nrOfBlocks.X; i++)
                {
                    for (int j = 0; j < GameSettings.nrOfBlocks.Y; j++)
                    {
                        // Cover draws cells with a mark other than 0 and -100, which includes
                        // finished cells at -1. Final draws only cells already cleared, at -100 or
                        // below.
                        if ((GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, j] != 0 && GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, j] != -100
                                && GameSettings.winCondition == WinConditions.Cover)
                         || ((GameSettings.winCondition == WinConditions.Final) && GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, j] <= -100))
                        {
                            // Nothing is drawn under an empty slot, such as one waiting for a
                            // refill.
                            if (!blocks[i][j].IsEmpty)
                            {
                                // Grid position in board units, before any puzzle offset or
                                // scaling.
                                Vector2 pos = new Vector2(i * GameSettings.tileSize.X, j * GameSettings.tileSize.Y);

                                if (GameSettings.winCondition == WinConditions.Final)
                                {
                                    // Final draws no tile here. These board-unit positions only
                                    // place the smoke.
                                    pos.X += GameSettings.PuzzlePosition.X;
                                    pos.Y += GameSettings.PuzzlePosition.Y;

                                    if (transitionXOffset != 0 || transitionYOffset != 0)
                                    {
                                        // Final positions are in board units, so the screen
                                        // transition offset is divided by Scale here.
                                        pos.X += transitionXOffset / GameSettings.Global.Scale;
                                        pos.Y += transitionYOffset / GameSettings.Global.Scale;
                                    }

                                    if (fsys != null)
                                    {
                                        if (i == (GameSettings.nrOfBlocks.X - 1))
                                        {
                                            // Each edge cell emits from the middle of its outer
                                            // side with velocity 40 pointing into the board, one
                                            // burst per edge, so corner cells emit two.
                                            fsys.AddParticle(new Vector3(pos.X + GameSettings.tileSize.X * 1, pos.Y + GameSettings.tileSize.Y * 0.5f, 0), new Vector3(-40, 0, 0));
                                        }

                                        if (j == (GameSettings.nrOfBlocks.Y - 1))
                                        {
                                            fsys.AddParticle(new Vector3(pos.X + GameSettings.tileSize.X * 0.5f, pos.Y + GameSettings.tileSize.Y * 1, 0), new Vector3(0, -40, 0));
                                        }

                                        if (i == 0)
                                        {
                                            fsys.AddParticle(new Vector3(pos.X + GameSettings.tileSize.X * 0, pos.Y + GameSettings.tileSize.Y * 0.5f, 0), new Vector3(40, 0, 0));
                                        }

                                        if (j == 0)
                                        {
                                            fsys.AddParticle(new Vector3(pos.X + GameSettings.tileSize.X * 0.5f, pos.Y + GameSettings.tileSize.Y * 0f, 0), new Vector3(0, 40, 0));
                                        }
                                    }
                                }

                                if (GameSettings.winCondition == WinConditions.Cover)
                                {
                                    // Cover positions are converted to screen pixels: offset by
                                    // the puzzle position and multiplied by Scale, before the
                                    // pixel-space transition offset is added.
                                    pos.X = (pos.X + GameSettings.PuzzlePosition.X) * GameSettings.Global.Scale;
                                    pos.Y = (pos.Y + GameSettings.PuzzlePosition.Y) * GameSettings.Global.Scale;

                                    if (transitionXOffset != 0 || transitionYOffset != 0)
                                    {
                                        pos.X += transitionXOffset;
                                        pos.Y += transitionYOffset;
                                    }

                                    // Fill tiles: finished cells (-1, or -101 for a cleared Final
                                    // mark) use the tint tile, a mark of 1 uses the first hit
                                    // tile, and any other mark uses the second.
                                    int fillType = GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, j] == -1 || GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, j] == -101 ? 0
                                                    : GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, j] == 1 ? 1 : 2;
                                    Color ctint = Color.White;

                                    // Only finished cells take the map's per-cell tint, and only
                                    // when the map has a tint table.
                                    if (fillType == 0 && GameSettings.CurrentMap.tintBlocks != null)
                                    {
                                        ctint = GameSettings.CurrentMap.tintBlocks[i, j];
                                    }

                                    // Drawn at Scale so the tile matches the block size on screen.
                                    spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, pos, fillBackSourcRectangles[fillType], ctint, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
                                }
                            }
                        }
                    }
                }
            }

            #endregion

            #region draw movable blocks

            // Blocks are drawn after the backgrounds in the same batch, so they cover them.
            for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
            {
                for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                {
                    if (!blocks[x][y].IsEmpty)
                    {
                        blocks[x][y].Draw(spriteBatch, elapsedTime, transitionXOffset, transitionYOffset);
                    }
                }
            }

            #endregion

            #region draw background above to draw background animations

            //draw background above to draw background animations
            if (GameSettings.winCondition == WinConditions.MarkedExplosion || GameSettings.winCondition == WinConditions.Inplace)
            {
                for (int i = 0; i < GameSettings.nrOfBlocks.X; i++)
                {
                    for (int j = 0; j < GameSettings.nrOfBlocks.Y; j++)
                    {
                        // Only cells with a mark of 0 or more still have a target. MarkedExplosion
                        // turns finished cells to -2, so their markers disappear.
                        if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, j] >= 0)
                        {
                            if (GameSettings.winCondition == WinConditions.MarkedExplosion || GameSettings.winCondition == WinConditions.Inplace)
                            {
                                // Markers are hidden under empty slots, for example during
                                // refills.
                                if (!blocks[i][j].IsEmpty)
                                {
                                    Vector2 pos = new Vector2(i * GameSettings.tileSize.X, j * GameSettings.tileSize.Y);
                                    pos.X = (pos.X + GameSettings.PuzzlePosition.X) * GameSettings.Global.Scale;
                                    pos.Y = (pos.Y + GameSettings.PuzzlePosition.Y) * GameSettings.Global.Scale;

                                    if (transitionXOffset != 0 || transitionYOffset != 0)
                                    {
                                        pos.X += transitionXOffset;
                                        pos.Y += transitionYOffset;
                                    }

                                    if (GameSettings.winCondition == WinConditions.MarkedExplosion || GameSettings.winCondition == WinConditions.Inplace)
                                    {
                                        // The sprite origin is its centre, so the position moves
                                        // to the tile centre for rotation and scaling.
                                        pos.X += GameSettings.tileSize.X * 0.5f * GameSettings.Global.Scale;
                                        pos.Y += GameSettings.tileSize.Y * 0.5f * GameSettings.Global.Scale;

                                        float rotation = 0;
                                        float scale = GameSettings.Global.Scale;

                                        if (GameSettings.winCondition == WinConditions.Inplace)
                                        {
                                            if (!GameSettings.lockedBlocks.IsBlockLocked(i, j))
                                            {
                                                float s = (float)Math.Sin(GameSettings.elapsedPlayTime * 3);
                                                // Unlocked Inplace targets pulse between 0.86 and
                                                // 1.0 of normal scale. Marked-explosion targets
                                                // rotate instead.
                                                scale = (0.93f + s * 0.07f) * GameSettings.Global.Scale;
                                            }
                                        }
                                        else
                                        {
                                            // Marked-explosion markers use the play time directly
                                            // as their rotation angle, so they keep turning.
                                            rotation = GameSettings.elapsedPlayTime;
                                        }

                                        // The marker color comes from the target type recorded in
                                        // the mark.
                                        spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, pos, markedExplSourcRectangle, RemovedBlocks.ColorForBlockType(GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, j]), rotation, new Vector2(markedExplSourcRectangle.Width * 0.5f, markedExplSourcRectangle.Height * 0.5f), scale, SpriteEffects.None, 0);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Ends the board batch before the overlays, which draw on their own.
            spriteBatch.End();
            #endregion


            // Locks and killers are drawn in their own batch after the board batch ends.
            GameSettings.lockedBlocks.Draw(spriteBatch, Blocks.blocks, transitionXOffset, transitionYOffset, DoResetPlayfield);
            GameSettings.killerBlocks.Draw(spriteBatch, Blocks.blocks, transitionXOffset, transitionYOffset);

            // Camera matrix with unit scale, used as the transform of the particle batch.
            Matrix cameraMatrix = TeakGame.screenManager.CameraMain.GetMatrix(Vector3.One);

            #region draw particles above blocks

            // Additive blending makes overlapping particles brighten.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, cameraMatrix);
            for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
            {
                for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                {
                    if (!blocks[x][y].IsEmpty)
                    {
                        blocks[x][y].DrawParticles(spriteBatch, elapsedTime);
                    }
                }
            }
            spriteBatch.End();

            #endregion

            #region draw block remove stars and moves + -

            // Removal effects draw after the particles, on top of the board.
            removedBlocks.Draw(spriteBatch, elapsedTime);
            // The shock wave needs the scene on a render target. UpdateEffects requests one while
            // any wave is active.
            if (TeakGame.screenManager.IsDrawingOnRenderTarget)
            {
                shockWave.Draw(spriteBatch);
            }
            #endregion
        }

        /// <summary>
        /// Moves every block of the touch's selected row by a screen-pixel delta. Update then wraps
        /// blocks that cross an edge and counts the move when the drag ends.
        /// </summary>
        public void SlideRow(float slideAmount, int touchIndex)
        {
            // Row indices outside the board come from touches that didn't start on a row.
            if (GameSettings.selectedRow[touchIndex] >= GameSettings.nrOfBlocks.Y)
            {
                return;
            }

            // A locked row may still move only while its blocks are settling back into place. Once
            // they sit in the correct position, or stop moving, drag input is ignored.
            if (GameSettings.lockedBlocks.IsRowLocked(GameSettings.selectedRow[touchIndex]))
            {
                // The block in column 0 stands for the whole locked row.
                var b = blocks[0][GameSettings.selectedRow[touchIndex]];
                if (b.IsEmpty || !b.IsMoving || b.CorrectPosition)
                {
                    return;
                }
            }

            // A negative index means the touch has no row selected.
            if (GameSettings.selectedRow[touchIndex] < 0)
            {
                return;
            }

            for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
            {
                if (!blocks[x][GameSettings.selectedRow[touchIndex]].IsEmpty)
                {
                    // slideAmount is in screen pixels. Dividing by Scale converts it to board
                    // units.
                    blocks[x][GameSettings.selectedRow[touchIndex]].Position.X += slideAmount / GameSettings.Global.Scale;
                    // IsMoving lets the block's own Update settle it into a slot once the drag
                    // ends.
                    blocks[x][GameSettings.selectedRow[touchIndex]].IsMoving = true;
                }
            }
        }

        /// <summary>
        /// Column counterpart of SlideRow, moving every block of the selected column along Y.
        /// </summary>
        public void SlideColumn(float slideAmount, int touchIndex)
        {
            if (GameSettings.selectedColumn[touchIndex] >= GameSettings.nrOfBlocks.X)
            {
                return;
            }

            // This follows the same lock rule as SlideRow, checked against the column's first
            // block.
            if (GameSettings.lockedBlocks.IsColumnLocked(GameSettings.selectedColumn[touchIndex]))
            {
                // The block in row 0 stands for the whole locked column.
                var b = blocks[GameSettings.selectedColumn[touchIndex]][0];
                if (b.IsEmpty || !b.IsMoving || b.CorrectPosition)
                {
                    return;
                }
            }

            // A negative index means the touch has no column selected.
            if (GameSettings.selectedColumn[touchIndex] < 0)
            {
                return;
            }

            for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
            {
                if (!blocks[GameSettings.selectedColumn[touchIndex]][y].IsEmpty)
                {
                    // Same pixel-to-board conversion as in SlideRow, applied to Y.
                    blocks[GameSettings.selectedColumn[touchIndex]][y].Position.Y += slideAmount / GameSettings.Global.Scale;
                    blocks[GameSettings.selectedColumn[touchIndex]][y].IsMoving = true;
                }
            }
        }

        /// <summary>
        /// Walks the 4-cell window to the first cell whose type differs and searches that cell's
        /// crossing line for blockType. A locked crossing line can't slide, so it gives no move.
        /// </summary>
        private static bool ContainsCorrectMovableBlock(bool isRow, int blockType, int x, int y, out int mbX, out int mbY)
        {
            // The window starts at (x, y) and spans 4 cells to the right or down, so callers must
            // keep x + 3 or y + 3 inside the board. Example: for a row window at x = 2 whose cell
            // 3 differs, column 3 is searched from the top, and the first cell holding blockType
            // is returned.
            for (int i = 0; i < 4; i++)
            {
                if (isRow)
                {
                    if (blocks[x + i][y].ExplodeAsBlockType != blockType)
                    {
                        // A locked crossing line ends the search, so the result is false with both
                        // outputs at -1.
                        if (GameSettings.lockedBlocks.IsColumnLocked(x + i))
                        {
                            break;
                        }

                        for (int j = 0; j < GameSettings.nrOfBlocks.Y; j++)
                        {
                            if (blocks[x + i][j].ExplodeAsBlockType == blockType)
                            {
                                mbX = x + i;
                                mbY = j;
                                return true;
                            }
                        }

                        // Only the first differing cell is tried; a second one in the window is
                        // never searched.
                        break;
                    }
                }
                else
                {
                    if (blocks[x][y + i].ExplodeAsBlockType != blockType)
                    {
                        if (GameSettings.lockedBlocks.IsRowLocked(y + i))
                        {
                            break;
                        }

                        for (int j = 0; j < GameSettings.nrOfBlocks.X; j++)
                        {
                            if (blocks[j][y + i].ExplodeAsBlockType == blockType)
                            {
                                mbX = j;
                                mbY = y + i;
                                return true;
                            }
                        }

                        break;
                    }
                }
            }
            // Out values are -1 when no movable block was found.
            mbX = -1;
            mbY = -1;

            return false;
        }

        /// <summary>
        /// Same search on a plain type grid, used by the seeded move test. It has no lock check, so
        /// every crossing line counts as movable.
        /// </summary>
        private static bool ContainsCorrectMovableBlock(int[,] _blocks, bool isRow, int blockType, int x, int y, out int mbX, out int mbY)
        {
            Point blocksSize = new Point(_blocks.GetLength(0), _blocks.GetLength(1));

            for (int i = 0; i < 4; i++)
            {
                if (isRow)
                {
                    if (_blocks[x + i, y] != blockType)
                    {
                        for (int j = 0; j < blocksSize.Y; j++)
                        {
                            if (_blocks[x + i, j] == blockType)
                            {
                                mbX = x + i;
                                mbY = j;
                                return true;
                            }
                        }

                        break;
                    }
                }
                else
                {
                    if (_blocks[x, y + i] != blockType)
                    {
                        for (int j = 0; j < blocksSize.X; j++)
                        {
                            if (_blocks[j, y + i] == blockType)
                            {
                                mbX = j;
                                mbY = y + i;
                                return true;
                            }
                        }

                        break;
                    }
                }
            }
            mbX = -1;
            mbY = -1;

            return false;
        }

        /// <summary>
        /// A move exists when a window of 4 cells in a line holds 3 blocks of one type and the odd
        /// cell's crossing line has that type somewhere. Sliding that line brings the block in. For
        /// example, a column window of 2,5,2,2 sorts to 2,2,2,5; the row through the 5 is then
        /// searched for a 2. PossibleNextMove records where to slide for the hint.
        /// </summary>
        private static bool DetectAvailiableMoves(bool ignoreInPosition)
        {
            // Any call restarts the idle hint delay, so the hint waits a full delay after each
            // board check.
            ShowNextMoveTime = ShowNextMoveTimeMax;
            NextMoveAnimTime = 0;

            // While anything is empty or still moving, report that moves are available and ask for
            // a later recheck. This keeps the board from being declared stuck mid-animation.
            if (!ignoreInPosition)
            {
                // This early exit leaves PossibleNextMove as it was.
                for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
                {
                    for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                    {
                        if (blocks[x][y].IsEmpty || !blocks[x][y].InPosition())
                        {
                            ForcePatternCheck = true;
                            return true;
                        }
                    }
                }
            }

            // Column windows cover every start y from 0 to Y - 4 in each column, followed by the
            // seam check for that column.
            for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
            {
                for (int y = 0; y < GameSettings.nrOfBlocks.Y - 3; y++)
                {
                    List<int> windowTypes = new List<int>();

                    for (int i = 0; i < 4; i++)
                    {
                        if (!Blocks.blocks[x][y + i].IsEmpty)
                        {
                            if (ignoreInPosition || Blocks.blocks[x][y + i].InPosition())
                            {
                                windowTypes.Add(Blocks.blocks[x][y + i].ExplodeAsBlockType);
                            }
                        }
                    }

                    // A window with an empty or unsettled cell is skipped.
                    if (windowTypes.Count == 4)
                    {
                        windowTypes.Sort();

                        int cnt = 0;
                        // val starts at -1, so the first element starts a run without a check.
                        int val = -1;

                        int mbX = 0;
                        int mbY = 0;

                        // Example: sorted 1, 1, 3, 3 gives two runs of 2, neither over 2, so this
                        // window yields nothing. Sorted 3, 3, 3, 3 reaches the test after the loop
                        // with a count of 4 and reports a move without any search.
                        for (int l = 0; l < windowTypes.Count; l++)
                        {
                            if (val != windowTypes[l])
                            {
                                // The list is sorted, so equal types are adjacent. cnt is the
                                // length of the run that just ended. Four equal types means a
                                // match already exists. Three means one slide might complete it.
                                if (cnt >= 4 || (cnt > 2 && ContainsCorrectMovableBlock(false, val, x, y, out mbX, out mbY)))
                                {
                                    PossibleNextMove = new Point(mbX, mbY);
                                    return true;
                                }

                                cnt = 0;
                                val = windowTypes[l];
                            }
                            cnt += 1;
                        }

                        // The last run in the sorted list has no following type change to trigger
                        // the check, so it is tested here.
                        if (cnt >= 4 || (cnt > 2 && ContainsCorrectMovableBlock(false, val, x, y, out mbX, out mbY)))
                        {
                            PossibleNextMove = new Point(mbX, mbY);
                            return true;
                        }
                    }
                }

                #region extra column match pattern

                // Rows and columns wrap, so a run can cross the seam between the last and first
                // cell. This section checks the two end cells plus combinations of the two cells
                // nearest each end.
                if (!GameSettings.lockedBlocks.IsColumnLocked(x))
                {
                    // Seam example with 8 rows: one type at rows 6, 7, 0 and 1, or at 5, 6, 7, 0,
                    // or at 7, 0, 1, 2 forms a run split by the wrap, and sliding the column joins
                    // it. The hint points at row 6 in all three cases.
                    if (ignoreInPosition || Blocks.blocks[x][0].InPosition())
                    {
                        if (!Blocks.blocks[x][0].IsEmpty)
                        {
                            int bt = Blocks.blocks[x][0].ExplodeAsBlockType;

                            // bf is the last cell of the column, the neighbour of row 0 across the
                            // seam.
                            var bf = Blocks.blocks[x][GameSettings.nrOfBlocks.Y - 1];

                            if (ignoreInPosition || bf.InPosition())
                            {
                                if (!bf.IsEmpty && bf.ExplodeAsBlockType == bt)
                                {
                                    var b2 = Blocks.blocks[x][GameSettings.nrOfBlocks.Y - 2];
                                    var b2f = Blocks.blocks[x][1];

                                    if (ignoreInPosition || b2.InPosition())
                                    {
                                        if (!b2.IsEmpty && b2.ExplodeAsBlockType == bt)
                                        {
                                            if (ignoreInPosition || b2f.InPosition())
                                            {
                                                if (!b2f.IsEmpty && b2f.ExplodeAsBlockType == bt)
                                                {
                                                    PossibleNextMove = new Point(x, GameSettings.nrOfBlocks.Y - 2);
                                                    return true;
                                                }
                                            }
                                        }
                                    }

                                    // Rows 5 and 2 extend the seam pair by one more cell on either
                                    // side.
                                    var b3 = Blocks.blocks[x][GameSettings.nrOfBlocks.Y - 3];
                                    var b3f = Blocks.blocks[x][2];

                                    if (ignoreInPosition || b2.InPosition())
                                    {
                                        if (!b2.IsEmpty && b2.ExplodeAsBlockType == bt)
                                        {
                                            if (ignoreInPosition || b3.InPosition())
                                            {
                                                if (!b3.IsEmpty && b3.ExplodeAsBlockType == bt)
                                                {
                                                    PossibleNextMove = new Point(x, GameSettings.nrOfBlocks.Y - 2);
                                                    return true;
                                                }
                                            }
                                        }
                                    }

                                    if (ignoreInPosition || b2f.InPosition())
                                    {
                                        if (!b2f.IsEmpty && b2f.ExplodeAsBlockType == bt)
                                        {
                                            if (ignoreInPosition || b3f.InPosition())
                                            {
                                                if (!b3f.IsEmpty && b3f.ExplodeAsBlockType == bt)
                                                {
                                                    PossibleNextMove = new Point(x, GameSettings.nrOfBlocks.Y - 2);
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion
            }
            // Row windows mirror the column pass with x and y swapped and
            // ContainsCorrectMovableBlock in row mode.
            for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
            {
                for (int x = 0; x < GameSettings.nrOfBlocks.X - 3; x++)
                {
                    List<int> windowTypes = new List<int>();

                    for (int i = 0; i < 4; i++)
                    {
                        if (!Blocks.blocks[x + i][y].IsEmpty)
                        {
                            if (ignoreInPosition || Blocks.blocks[x + i][y].InPosition())
                            {
                                windowTypes.Add(Blocks.blocks[x + i][y].ExplodeAsBlockType);
                            }
                        }
                    }

                    if (windowTypes.Count == 4)
                    {
                        windowTypes.Sort();

                        int cnt = 0;
                        int val = -1;

                        int mbX = 0;
                        int mbY = 0;

                        for (int l = 0; l < windowTypes.Count; l++)
                        {
                            if (val != windowTypes[l])
                            {
                                if (cnt >= 4 || (cnt > 2 && ContainsCorrectMovableBlock(true, val, x, y, out mbX, out mbY)))
                                {
                                    PossibleNextMove = new Point(mbX, mbY);
                                    return true;
                                }

                                cnt = 0;
                                val = windowTypes[l];
                            }

                            cnt += 1;
                        }

                        if (cnt >= 4 || (cnt > 2 && ContainsCorrectMovableBlock(true, val, x, y, out mbX, out mbY)))
                        {
                            PossibleNextMove = new Point(mbX, mbY);
                            return true;
                        }
                    }
                }

                #region extra row match pattern

                // This is the row version of the seam check: the first and last cells match, and
                // two more of their neighbors complete a run of 4 across the wrap.
                if (!GameSettings.lockedBlocks.IsRowLocked(y))
                {
                    // Seam example with 8 columns: one type at columns 6, 7, 0, 1, or at 5, 6, 7,
                    // 0, or at 7, 0, 1, 2. The hint points at column 7.
                    if (ignoreInPosition || Blocks.blocks[0][y].InPosition())
                    {
                        if (!Blocks.blocks[0][y].IsEmpty)
                        {
                            int bt = Blocks.blocks[0][y].ExplodeAsBlockType;

                            var bf = Blocks.blocks[GameSettings.nrOfBlocks.X - 1][y];

                            if (ignoreInPosition || bf.InPosition())
                            {
                                if (!bf.IsEmpty && bf.ExplodeAsBlockType == bt)
                                {
                                    var b2 = Blocks.blocks[GameSettings.nrOfBlocks.X - 2][y];
                                    var b2f = Blocks.blocks[1][y];

                                    if (ignoreInPosition || b2.InPosition())
                                    {
                                        if (!b2.IsEmpty && b2.ExplodeAsBlockType == bt)
                                        {
                                            if (ignoreInPosition || b2f.InPosition())
                                            {
                                                if (!b2f.IsEmpty && b2f.ExplodeAsBlockType == bt)
                                                {
                                                    PossibleNextMove = new Point(GameSettings.nrOfBlocks.X - 1, y);
                                                    return true;
                                                }
                                            }
                                        }
                                    }

                                    var b3 = Blocks.blocks[GameSettings.nrOfBlocks.X - 3][y];
                                    var b3f = Blocks.blocks[2][y];

                                    if (ignoreInPosition || b2.InPosition())
                                    {
                                        if (!b2.IsEmpty && b2.ExplodeAsBlockType == bt)
                                        {
                                            if (ignoreInPosition || b3.InPosition())
                                            {
                                                if (!b3.IsEmpty && b3.ExplodeAsBlockType == bt)
                                                {
                                                    PossibleNextMove = new Point(GameSettings.nrOfBlocks.X - 1, y);
                                                    return true;
                                                }
                                            }
                                        }
                                    }

                                    if (ignoreInPosition || b2f.InPosition())
                                    {
                                        if (!b2f.IsEmpty && b2f.ExplodeAsBlockType == bt)
                                        {
                                            if (ignoreInPosition || b3f.InPosition())
                                            {
                                                if (!b3f.IsEmpty && b3f.ExplodeAsBlockType == bt)
                                                {
                                                    PossibleNextMove = new Point(GameSettings.nrOfBlocks.X - 1, y);
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            // No window and no seam gave a move.
            PossibleNextMove = new Point(-1, -1);
            return false;
        }

        /// <summary>
        /// This is the same move search on a plain type grid used during seeded generation.
        /// Negative values mark cells with no block.
        /// </summary>
        private static bool DetectAvailiableMoves(int[,] _blocks)
        {
            // Only negative values are treated as holes. Locks and positions play no part, and no
            // hint is recorded.
            Point _blocksSize = new Point(_blocks.GetLength(0), _blocks.GetLength(1));

            for (int x = 0; x < _blocksSize.X; x++)
            {
                for (int y = 0; y < _blocksSize.Y - 3; y++)
                {
                    List<int> windowTypes = new List<int>();

                    for (int i = 0; i < 4; i++)
                    {
                        if (_blocks[x, y + i] >= 0)
                        {
                            windowTypes.Add(_blocks[x, y + i]);
                        }
                    }

                    if (windowTypes.Count == 4)
                    {
                        windowTypes.Sort();

                        int cnt = 0;
                        int val = -1;

                        int mbX = 0;
                        int mbY = 0;

                        for (int l = 0; l < windowTypes.Count; l++)
                        {
                            if (val != windowTypes[l])
                            {
                                if (cnt >= 4 || (cnt > 2 && ContainsCorrectMovableBlock(_blocks, false, val, x, y, out mbX, out mbY)))
                                {
                                    return true;
                                }

                                cnt = 0;
                                val = windowTypes[l];
                            }
                            cnt += 1;
                        }

                        if (cnt >= 4 || (cnt > 2 && ContainsCorrectMovableBlock(_blocks, false, val, x, y, out mbX, out mbY)))
                        {
                            return true;
                        }
                    }
                }

                #region extra column match pattern

                // Seam check on the type grid: each of the three cases needs all four values
                // non-negative and equal.
                if (_blocks[x, 0] >= 0)
                {
                    int bt = _blocks[x, 0];

                    int bf = _blocks[x, _blocksSize.Y - 1];

                    if (bf >= 0 && bf == bt)
                    {
                        int b2 = _blocks[x, _blocksSize.Y - 2];
                        int b2f = _blocks[x, 1];

                        if (b2 >= 0 && b2 == bt && b2f >= 0 && b2f == bt)
                        {
                            return true;
                        }

                        int b3 = _blocks[x, _blocksSize.Y - 3];
                        int b3f = _blocks[x, 2];

                        if (b2 >= 0 && b2 == bt && b3 >= 0 && b3 == bt)
                        {
                            return true;
                        }

                        if (b2f >= 0 && b2f == bt && b3f >= 0 && b3f == bt)
                        {
                            return true;
                        }
                    }
                }

                #endregion
            }
            // Row pass of the type-grid search.
            for (int y = 0; y < _blocksSize.Y; y++)
            {
                for (int x = 0; x < _blocksSize.X - 3; x++)
                {
                    List<int> windowTypes = new List<int>();

                    for (int i = 0; i < 4; i++)
                    {
                        if (_blocks[x + i, y] >= 0)
                        {
                            windowTypes.Add(_blocks[x + i, y]);
                        }
                    }

                    if (windowTypes.Count == 4)
                    {
                        windowTypes.Sort();

                        int cnt = 0;
                        int val = -1;

                        int mbX = 0;
                        int mbY = 0;

                        for (int l = 0; l < windowTypes.Count; l++)
                        {
                            if (val != windowTypes[l])
                            {
                                if (cnt >= 4 || (cnt > 2 && ContainsCorrectMovableBlock(_blocks, true, val, x, y, out mbX, out mbY)))
                                {
                                    return true;
                                }

                                cnt = 0;
                                val = windowTypes[l];
                            }

                            cnt += 1;
                        }

                        if (cnt >= 4 || (cnt > 2 && ContainsCorrectMovableBlock(_blocks, true, val, x, y, out mbX, out mbY)))
                        {
                            return true;
                        }
                    }
                }

                #region extra row match pattern

                if (_blocks[0, y] >= 0)
                {
                    int bt = _blocks[0, y];

                    int bf = _blocks[_blocksSize.X - 1, y];

                    if (bf >= 0 && bf == bt)
                    {
                        int b2 = _blocks[_blocksSize.X - 2, y];
                        int b2f = _blocks[1, y];

                        if (b2 >= 0 && b2 == bt && b2f >= 0 && b2f == bt)
                        {
                            return true;
                        }

                        int b3 = _blocks[_blocksSize.X - 3, y];
                        int b3f = _blocks[2, y];

                        if (b2 >= 0 && b2 == bt && b3 >= 0 && b3 == bt)
                        {
                            return true;
                        }

                        if (b2f >= 0 && b2f == bt && b3f >= 0 && b3f == bt)
                        {
                            return true;
                        }
                    }
                }
                #endregion
            }

            return false;
        }

        /// <summary>
        /// Runs the match search and, unless detectOnly is set, merges overlapping groups, scores
        /// and removes each one, then refills the board. Returns whether any shape pattern or
        /// straight run was found.
        /// </summary>
        public bool FindPattern(bool detectOnly)
        {
            bool hasPattern = FindPatternInternal(detectOnly, out List<List<int[]>> removeBlocks);
            if (hasPattern && !detectOnly)
            {
                // cnt0 is the live group count. Merging removes later groups and lowers it.
                int cnt0 = removeBlocks.Count;

                // Merge any two removal groups that share a cell, for example a row run crossing a
                // column run. The L or T shape is then scored as one larger group, and the shared
                // cell is added only once. Each outer group merges with at most one later group
                // per pass.
                for (int i = 0; i < cnt0 - 1; i++)
                {
                    bool wasintersected = false;

                    List<int[]> b = removeBlocks[i];

                    // For each cell of group i, this looks for a later group that also holds it.
                    for (int j = 0; j < b.Count; j++)
                    {
                        for (int k = i + 1; k < cnt0; k++)
                        {
                            List<int[]> b2 = removeBlocks[k];

                            bool wasequal = false;

                            foreach (int[] a in b2)
                            {
                                if (a[0] == b[j][0] && a[1] == b[j][1])
                                {
                                    wasequal = true;
                                    break;
                                }
                            }

                            if (wasequal)
                            {
                                foreach (int[] a in b2)
                                {
                                    if (a[0] != b[j][0] || a[1] != b[j][1])
                                    {
                                        // A row run and a column run share at most one cell, so
                                        // skipping that one cell keeps the merged group free of
                                        // duplicates.
                                        removeBlocks[i].Add(a);
                                    }
                                }

                                // cnt0 shrinks together with the list so the loop bounds stay
                                // valid after the removal.
                                removeBlocks.Remove(b2);
                                cnt0 -= 1;

                                wasintersected = true;
                                break;
                            }
                        }

                        if (wasintersected)
                        {
                            break;
                        }
                    }
                }

                // Each group is scored separately, so every group after the first raises the combo
                // multiplier.
                for (int i = 0; i < removeBlocks.Count; i++)
                {
                    Blocks.RemoveBlocks(removeBlocks[i], false, 0);
                }

                // MoveDirection.None only refills: no block shifts, and new blocks start at the
                // board origin and animate into their slots.
                RearangeBlocks(MoveDirection.None, true);

            }
            return hasPattern;
        }

        /// <summary>
        /// A column or row is scanned from its first cell. Any empty block, or any block not yet in
        /// position (unless detectOnly), drops the whole line, so matches are never taken from a
        /// board that is still sliding. A run counts once it has 4 or more blocks of the same
        /// ExplodeAsBlockType.
        /// </summary>
        private static bool FindPatternInternal(bool detectOnly, out List<List<int[]>> blocksToRemove)
        {
            // Set by shape patterns or by any straight run.
            bool containsPattern = false;

            // DirectHit plays only straight runs. Other modes also test the loaded shape patterns
            // first, and those may remove blocks themselves when detectOnly is false.
            if (GameSettings.gameMode != GameMode.DirectHit)
            {
                // The grid is passed by ref, so the pattern check may act on it directly.
                if (PatternControl.ContainsPatterns(ref blocks, detectOnly, patterns))
                {
                    containsPattern = true;
                }
            }

            // One list is reused across lines. A finished run is handed over and replaced by a new
            // list, so the handed-over group is not cleared.
            List<int[]> removeList = new List<int[]>();

            blocksToRemove = new List<List<int[]>>();

            for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
            {
                // i holds the type of the current run, or -1 before the first cell.
                int i = -1;

                for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                {
                    // This drops the run in progress and the rest of the column. Runs already
                    // saved earlier in the column stay in blocksToRemove.
                    if (blocks[x][y].IsEmpty || !(blocks[x][y].InPosition() || detectOnly))
                    {
                        removeList.Clear();
                        i = -1;
                        break;
                    }

                    // A block that matches but can't be removed neither extends the run nor
                    // restarts it.
                    if (i == blocks[x][y].ExplodeAsBlockType && blocks[x][y].CanBeRemoved)
                    {
                        removeList.Add(new int[] { x, y });
                    }
                    else if (i != blocks[x][y].ExplodeAsBlockType && removeList.Count > 3)
                    {
                        containsPattern = true;
                        blocksToRemove.Add(removeList);
                        removeList = new List<int[]>();
                    }

                    // Starts a new run at this cell. Example: for a column A A A A B, four A cells
                    // collect, B ends the run and saves them, then B starts a run of one that is
                    // too short at the end.
                    if (i < 0 || (i != blocks[x][y].ExplodeAsBlockType))
                    {
                        i = blocks[x][y].ExplodeAsBlockType;
                        removeList.Clear();
                        removeList.Add(new int[] { x, y });
                    }
                }

                // A run that reaches the end of the line is saved here.
                if (removeList.Count > 3)
                {
                    containsPattern = true;
                    blocksToRemove.Add(removeList);
                    removeList = new List<int[]>();
                }

                removeList.Clear();
            }

            // Row pass. A cell can land in both a row group and a column group, which FindPattern
            // merges.
            for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
            {
                int i = -1;

                for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
                {
                    if (blocks[x][y].IsEmpty || !(blocks[x][y].InPosition() || detectOnly))
                    {
                        removeList.Clear();
                        i = -1;
                        break;
                    }

                    if (i == blocks[x][y].ExplodeAsBlockType && blocks[x][y].CanBeRemoved)
                    {
                        removeList.Add(new int[] { x, y });
                    }
                    else if (i != blocks[x][y].ExplodeAsBlockType && removeList.Count > 3)
                    {
                        containsPattern = true;
                        blocksToRemove.Add(removeList);
                        removeList = new List<int[]>();
                    }

                    if (i < 0 || (i != blocks[x][y].ExplodeAsBlockType))
                    {
                        i = blocks[x][y].ExplodeAsBlockType;
                        removeList.Clear();
                        removeList.Add(new int[] { x, y });
                    }
                }

                if (removeList.Count > 3)
                {
                    containsPattern = true;
                    blocksToRemove.Add(removeList);
                    removeList = new List<int[]>();
                }

                removeList.Clear();
            }

            return containsPattern;
        }

        /// <summary>
        /// Reports any straight run of 4 or more equal non-negative values. A negative cell stops
        /// the scan of that line.
        /// </summary>
        private static bool HasPattern(int[,] _blocks)
        {
            // Same scan as FindPatternInternal on a plain type grid, returning at the first run
            // found. Positions and removability play no part.
            Point _blocksSize = new Point(_blocks.GetLength(0), _blocks.GetLength(1));

            List<int[]> removeList = new List<int[]>();

            for (int x = 0; x < _blocksSize.X; x++)
            {
                int i = -1;

                for (int y = 0; y < _blocksSize.Y; y++)
                {
                    if (_blocks[x, y] < 0)
                    {
                        removeList.Clear();
                        i = -1;
                        break;
                    }

                    // Equal values fall through to the else branch below, which extends the run.
                    if (i == _blocks[x, y])
                    {
                    }
                    else if (i != _blocks[x, y] && removeList.Count > 3)
                    {
                        // A type change after more than 3 equal values means a run of at least 4
                        // exists.
                        return true;
                    }

                    if (i < 0 || i != _blocks[x, y])
                    {
                        i = _blocks[x, y];
                        removeList.Clear();
                        removeList.Add(new int[] { x, y });
                    }
                    else
                    {
                        removeList.Add(new int[] { x, y });
                    }
                }

                // A run that reaches the end of the column.
                if (removeList.Count > 3)
                {
                    return true;
                }

                removeList.Clear();
            }

            for (int y = 0; y < _blocksSize.Y; y++)
            {
                int i = -1;

                for (int x = 0; x < _blocksSize.X; x++)
                {
                    if (_blocks[x, y] < 0)
                    {
                        removeList.Clear();
                        i = -1;
                        break;
                    }

                    if (i == _blocks[x, y])
                    {
                    }
                    else if (i != _blocks[x, y] && removeList.Count > 3)
                    {
                        return true;
                    }

                    if (i < 0 || i != _blocks[x, y])
                    {
                        i = _blocks[x, y];
                        removeList.Clear();
                        removeList.Add(new int[] { x, y });
                    }
                    else
                    {
                        removeList.Add(new int[] { x, y });
                    }
                }

                if (removeList.Count > 3)
                {
                    return true;
                }

                removeList.Clear();
            }

            return false;
        }

        /// <summary>
        /// Plays the match sound and queues a removal effect at the block without emptying its
        /// slot.
        /// </summary>
        public static void GetPuzzleMatch(int x, int y)
        {
            AudioManagerBase.PlayCue(SoundType.SFX, SoundName.get_match);
            removedBlocks.RemoveBlock(blocks[x][y].Position, blocks[x][y].BlockType);
        }

        /// <summary>
        /// Scores a matched shape pattern. The first listed block sets the type and position used
        /// for effects. The score is base plus per-level bonus, multiplied by the combo. Blocks are
        /// counted but not removed here, because skipRemoveBlocks is true.
        /// </summary>
        public static void RemoveBlocks(List<int[]> blocksToRemove, Pattern pattern)
        {
            // The list must hold at least one cell. Its first entry sets the effect type and
            // position.
            int[] firstBlockRemove = blocksToRemove[0];

            int patternBlockType = blocks[firstBlockRemove[0]][firstBlockRemove[1]].BlockType;
            Vector2 patternBlockPosition = blocks[firstBlockRemove[0]][firstBlockRemove[1]].Position;

            if (pattern.useShockWave)
            {
                // The wave is centred on the first block's tile, in puzzle coordinates.
                shockWave.ShockWaves.Add(new AShockWave(0f, new Vector2(GameSettings.tileSize.X * 0.5f, GameSettings.tileSize.Y * 0.5f) + blocks[firstBlockRemove[0]][firstBlockRemove[1]].Position + GameSettings.PuzzlePosition));
            }

            if (pattern.useLightning)
            {
                // Two bolts cross at the first block: one across its row and one down its column.
                TeakGame.lightningBolts.AddLightningBolt(new Vector2(GameSettings.PuzzlePosition.X, GameSettings.tileSize.Y * 0.5f + blocks[firstBlockRemove[0]][firstBlockRemove[1]].Position.Y + GameSettings.PuzzlePosition.Y), new Vector2(GameSettings.PuzzlePosition.X + GameSettings.tileSize.X * GameSettings.nrOfBlocks.X, GameSettings.tileSize.Y * 0.5f + blocks[firstBlockRemove[0]][firstBlockRemove[1]].Position.Y + GameSettings.PuzzlePosition.Y), 0);
                TeakGame.lightningBolts.AddLightningBolt(new Vector2(GameSettings.tileSize.X * 0.5f + blocks[firstBlockRemove[0]][firstBlockRemove[1]].Position.X + GameSettings.PuzzlePosition.X, GameSettings.PuzzlePosition.Y), new Vector2(GameSettings.tileSize.X * 0.5f + blocks[firstBlockRemove[0]][firstBlockRemove[1]].Position.X + GameSettings.PuzzlePosition.X, GameSettings.PuzzlePosition.Y + GameSettings.tileSize.Y * GameSettings.nrOfBlocks.Y), 0);
            }

            // A pattern grants moves in LimitedMoves or time in TimeMode.
            if (GameSettings.gameMode == GameMode.LimitedMoves)
            {
                LevelHelper.AddMoves(pattern.moves);
            }
            else if (GameSettings.gameMode == GameMode.TimeMode)
            {
                LevelHelper.AddTime(pattern.time);
            }

            // Level progress grows with the number of blocks in the pattern.
            GameSettings.levelPoints += LevelHelper.PointsPerSecond(GameSettings.currentLevel, false) * blocksToRemove.Count;

            // For example, base 100 plus per-level 20 at major level 3 gives 160, and at combo ×2
            // gives 320.
            float score = pattern.score + pattern.perLevelScore * GameSettings.majorLevel;
            score *= GameSettings.ComboMultiplier;

            // The pattern's own effect is identified by its index in the loaded list.
            if (pattern.patternTexture != null)
            {
                TeakGame.multiplierEffects.AddParticle(patternBlockPosition, Blocks.patterns.IndexOf(pattern), pattern.multiplierEffectType, patternBlockType);
            }

            TeakGame.multiplierEffects.AddParticle(patternBlockPosition, (int)score, MultiplierEffectType.Pattern, patternBlockType);

            foreach (int[] a in blocksToRemove)
            {
                int bt = blocks[a[0]][a[1]].BlockType;
                // Matches are counted per plain block type.
                GameSettings.blockTypeMatches[bt] += 1;
            }

            // Passed as a pattern, so the straight-run scoring is skipped; with skipRemoveBlocks
            // set, block removal is skipped too.
            RemoveBlocks(blocksToRemove, true, score, true, false);
        }
        /// <summary>
        /// Default path for straight runs: blocks are removed, and power-ups may be created.
        /// </summary>
        public static void RemoveBlocks(List<int[]> blocksToRemove, bool isPattern, float patternScore)
        {
            RemoveBlocks(blocksToRemove, isPattern, patternScore, false, false);
        }

        /// <summary>
        /// Applies combo, score, time and move rewards for one group of removed blocks. It then
        /// removes the blocks unless skipRemoveBlocks is set.
        /// </summary>
        public static void RemoveBlocks(List<int[]> blocksToRemove, bool isPattern, float patternScore, bool skipRemoveBlocks, bool dontSuperCharge)
        {
            // DirectHit power-up pass. The first power-up block found in the snapshot grows the
            // list, and the method recurses. Matches without a power-up fall through to scoring.
            if (GameSettings.gameMode == GameMode.DirectHit)
            {
                // Iterate over a snapshot, because the power-up branches below append to
                // blocksToRemove. Changing a List while a foreach runs over it throws an
                // exception.
                int[][] rmBlocks = blocksToRemove.ToArray();
                foreach (int[] a in rmBlocks)
                {
                    bool wasScmatch = false;

                    // FullBlockType includes the power-up band added on top of the plain type.
                    int bt = blocks[a[0]][a[1]].FullBlockType;

                    // FullBlockType bands set the power-up kind. 3000 and above clears every block
                    // of the same BlockType. 2000 and above clears the whole row and column. 1000
                    // and above clears the 3×3 square around the block. The checks go from highest
                    // to lowest so each block matches only one band.
                    if (bt >= 3000)
                    {
                        // t is the plain type, so every block of that color, power-up or not, is
                        // added.
                        int t = blocks[a[0]][a[1]].BlockType;

                        for (int i = 0; i < GameSettings.nrOfBlocks.X; i++)
                        {
                            for (int j = 0; j < GameSettings.nrOfBlocks.Y; j++)
                            {
                                if (t == blocks[i][j].BlockType)
                                {
                                    bool b = false;
                                    // Linear duplicate check, so each cell is added at most once.
                                    for (int k = 0; k < blocksToRemove.Count; k++)
                                    {
                                        if (blocksToRemove[k][0] == i && blocksToRemove[k][1] == j)
                                        {
                                            b = true;
                                            break;
                                        }
                                    }

                                    if (!b)
                                    {
                                        blocksToRemove.Add(new int[] { i, j });
                                    }
                                }
                            }
                        }

                        wasScmatch = true;
                    }
                    else if (bt >= 2000)
                    {
                        int y = a[1];
                        int x = a[0];

                        for (int i = 0; i < GameSettings.nrOfBlocks.X; i++)
                        {
                            for (int j = 0; j < GameSettings.nrOfBlocks.Y; j++)
                            {
                                // Selects every cell in the block's row and column.
                                if (j == y || i == x)
                                {
                                    bool b = false;
                                    for (int k = 0; k < blocksToRemove.Count; k++)
                                    {
                                        if (blocksToRemove[k][0] == i && blocksToRemove[k][1] == j)
                                        {
                                            b = true;
                                            break;
                                        }
                                    }

                                    if (!b)
                                    {
                                        blocksToRemove.Add(new int[] { i, j });
                                    }
                                }
                            }
                        }

                        TeakGame.lightningBolts.AddLightningBolt(new Vector2(GameSettings.PuzzlePosition.X, GameSettings.tileSize.Y * 0.5f + blocks[a[0]][a[1]].Position.Y + GameSettings.PuzzlePosition.Y), new Vector2(GameSettings.PuzzlePosition.X + GameSettings.tileSize.X * GameSettings.nrOfBlocks.X, GameSettings.tileSize.Y * 0.5f + blocks[a[0]][a[1]].Position.Y + GameSettings.PuzzlePosition.Y), 0);
                        TeakGame.lightningBolts.AddLightningBolt(new Vector2(GameSettings.tileSize.X * 0.5f + blocks[a[0]][a[1]].Position.X + GameSettings.PuzzlePosition.X, GameSettings.PuzzlePosition.Y), new Vector2(GameSettings.tileSize.X * 0.5f + blocks[a[0]][a[1]].Position.X + GameSettings.PuzzlePosition.X, GameSettings.PuzzlePosition.Y + GameSettings.tileSize.Y * GameSettings.nrOfBlocks.Y), 0);

                        wasScmatch = true;
                    }
                    else if (bt >= 1000)
                    {
                        // The 3×3 square is clipped to the board: a corner block adds 4 cells and
                        // an edge block 6.
                        for (int x = a[0] - 1; x <= a[0] + 1; x++)
                        {
                            for (int y = a[1] - 1; y <= a[1] + 1; y++)
                            {
                                if ((y >= 0) && (x >= 0) && (x < GameSettings.nrOfBlocks.X) && (y < GameSettings.nrOfBlocks.Y))
                                {
                                    bool b = false;
                                    for (int k = 0; k < blocksToRemove.Count; k++)
                                    {
                                        if (blocksToRemove[k][0] == x && blocksToRemove[k][1] == y)
                                        {
                                            b = true;
                                            break;
                                        }
                                    }

                                    if (!b)
                                    {
                                        blocksToRemove.Add(new int[] { x, y });
                                    }
                                }
                            }
                        }

                        shockWave.ShockWaves.Add(new AShockWave(0f, new Vector2(GameSettings.tileSize.X * 0.5f, GameSettings.tileSize.Y * 0.5f) + blocks[a[0]][a[1]].Position + GameSettings.PuzzlePosition));

                        wasScmatch = true;
                    }

                    if (wasScmatch)
                    {
                        // Upgrades use the snapshot of the original match, not the cells added by
                        // the blast. They are skipped on recursive passes and for patterns.
                        if (!dontSuperCharge && !isPattern)
                        {
                            for (int i = 0; i < rmBlocks.Length; i++)
                            {
                                int[] b = rmBlocks[i];
                                if (!GameSettings.Global.CampaignMode)
                                {
                                    // Power-up creation depends on the size of the original match.
                                    // With exactly 5 blocks the 5th gets +1000, with exactly 6 the
                                    // 6th gets +3000, and with 7 or more the 7th gets +2000. In
                                    // campaign mode only the 6th block can change, and only when
                                    // the map sets a special block.
                                    if (i == 4 && rmBlocks.Length < 6)
                                    {
                                        blocks[b[0]][b[1]].ChangeBlockType(blocks[b[0]][b[1]].BlockType + 1000, rmBlocks);
                                    }
                                    else if (i == 5 && rmBlocks.Length < 7)
                                    {
                                        blocks[b[0]][b[1]].ChangeBlockType(blocks[b[0]][b[1]].BlockType + 3000, rmBlocks);
                                    }
                                    else if (i == 6)
                                    {
                                        blocks[b[0]][b[1]].ChangeBlockType(blocks[b[0]][b[1]].BlockType + 2000, rmBlocks);
                                    }
                                }
                                else
                                {
                                    // In campaign mode a negative specialBlock turns the upgrade
                                    // off.
                                    if (i == 5 && GameSettings.CurrentMap.specialBlock >= 0)
                                    {
                                        blocks[b[0]][b[1]].ChangeBlockType(blocks[b[0]][b[1]].BlockType + GameSettings.CurrentMap.specialBlock * 1000, rmBlocks);
                                    }
                                }
                            }
                        }

                        // Setting the block back to its plain BlockType strips the power-up. The
                        // recursive call below then does not trigger this block again, which is
                        // what ends the chain of expansions.
                        blocks[a[0]][a[1]].ChangeBlockType(blocks[a[0]][a[1]].BlockType);

                        // Recurse with dontSuperCharge set, so the grown list can't create new
                        // power-ups. Other power-up blocks caught in the blast still expand in the
                        // recursive pass.
                        RemoveBlocks(blocksToRemove, isPattern, patternScore, skipRemoveBlocks, true);
                        return;
                    }
                }
            }

            // Reached once per group, because a power-up pass returns after its recursion, which
            // gets here instead.
            GameSettings.numCombos += 1;

            // The first entry sets the type that scores the group.
            var firstBlockRemove = blocksToRemove[0];
            bool wasBlockMultiplier = false;

            // Each further group during a combo raises the multiplier by one. The first group
            // starts the combo at ×1 with its score reset.
            if (GameSettings.InCombo)
            {
                // The first group of a combo scores at ×1, the second at ×2 and the third at ×3,
                // for as long as InCombo stays set.
                GameSettings.ComboMultiplier += 1;

                if (GameSettings.ComboMultiplier > 1)
                {
                    TeakGame.comboMultiplierTexts.SetMultiplier(GameSettings.ComboMultiplier);
                }

                if (GameSettings.TimeBasedCombo)
                {
                    // Each group refills the timed combo window.
                    GameSettings.comboTime = GameSettings.ComboTime;
                }

                AudioManagerBase.PlayCue(SoundType.SFX, SoundName.combo_multiplier);

                wasBlockMultiplier = true;
            }
            else
            {
                GameSettings.InCombo = true;
                GameSettings.ComboMultiplier = 1;
                GameSettings.currentComboScore = 0;

                if (GameSettings.TimeBasedCombo)
                {
                    GameSettings.comboTime = GameSettings.ComboTime;
                }
            }

            // Pattern groups arrive with patternScore already computed, so this part is skipped
            // for them.
            if (!isPattern)
            {
                int bt = blocks[firstBlockRemove[0]][firstBlockRemove[1]].ExplodeAsBlockType;

                foreach (int[] a in blocksToRemove)
                {
                    int blockType = blocks[a[0]][a[1]].BlockType;
                    GameSettings.blockTypeMatches[blockType] += 1;
                }
                // Each block beyond 4 adds half the base score times its rank. With base 10 and 6
                // blocks the total is 10 + 5 + 10 = 25, before the level and combo multipliers.
                patternScore = GameSettings.CurrentPuzzle.BlockTypeData[bt].Score;

                for (int i = 1; i <= blocksToRemove.Count - 4; i++)
                {
                    patternScore += GameSettings.CurrentPuzzle.BlockTypeData[bt].Score * 0.5f * i;
                }

                // Continuing the example above: 25 at major level 2 with combo ×3 gives 150.
                patternScore *= GameSettings.majorLevel;
                patternScore *= GameSettings.ComboMultiplier;

                // Effects appear at the middle block of the list. Index 2 is used for 5 blocks.
                int[] pos = blocksToRemove[(int)(blocksToRemove.Count * 0.5f)];
                {
                    var position = blocks[pos[0]][pos[1]].Position;

                    TeakGame.scoreEffects.AddParticle(position, (int)patternScore, ScoreEffectType.ComboScore, bt);

                    GameSettings.Global.StartEventEffect(Color.GreenYellow, GameSettings.EventEffectType.score);

                    if (GameSettings.gameMode == GameMode.LimitedMoves)
                    {
                        // Limited-moves mode gains 1 move plus one per two extra blocks: 6 blocks
                        // give 2 moves.
                        LevelHelper.AddMoves(1 + (int)((blocksToRemove.Count - 4) * 0.5f));
                    }

                    if (GameSettings.gameMode == GameMode.DirectHit)
                    {
                        // DirectHit scores level progress with a weight of 3, plus 1.5 for each
                        // block past 4.
                        float nr = 3 + (blocksToRemove.Count - 4) * 1.5f;
                        GameSettings.levelPoints += LevelHelper.PointsPerSecond(GameSettings.currentLevel, false) * nr;
                    }
                    else
                    {
                        if (GameSettings.gameMode == GameMode.TimeMode)
                        {
                            // Time mode gains 2 seconds plus 1 second for each block past 4.
                            LevelHelper.AddTime(2 + (blocksToRemove.Count - 4));
                        }

                        GameSettings.levelPoints += LevelHelper.PointsPerSecond(GameSettings.currentLevel, false) * blocksToRemove.Count;
                    }

                    // The plain match sound plays only for the first group of a combo. Later
                    // groups have already played the combo cue.
                    if (!wasBlockMultiplier)
                    {
                        AudioManagerBase.PlayCue(SoundType.SFX, SoundName.get_match);
                    }
                }
            }

            int bm = 1;

            Vector2 pbpos = Vector2.Zero;

            int pbt = -1;

            // Block multipliers add up as (M - 1) each: two ×3 blocks give ×5. A multiplier of -2
            // in DirectHit gives an extra move instead.
            foreach (int[] a in blocksToRemove)
            {
                int bt = blocks[a[0]][a[1]].BlockType;
                if (GameSettings.CurrentPuzzle.BlockTypeData[bt].Multiplier > 1)
                {
                    pbt = bt;

                    bm += GameSettings.CurrentPuzzle.BlockTypeData[bt].Multiplier - 1;
                    // When several multiplier blocks are present, the last one sets the effect's
                    // position and type.
                    pbpos = blocks[a[0]][a[1]].Position;
                }
                else if (GameSettings.CurrentPuzzle.BlockTypeData[bt].Multiplier == -2 && GameSettings.gameMode == GameMode.DirectHit)
                {
                    TeakGame.multiplierEffects.AddParticle(blocks[a[0]][a[1]].Position, 6, MultiplierEffectType.PatternImagePump, bt);
                    GameSettings.movesLeft += 1;
                }
            }

            if (bm > 1)
            {
                TeakGame.multiplierEffects.AddParticle(pbpos, bm, MultiplierEffectType.BlockMultiplier, pbt);
            }

            // The cast truncates toward zero: 37.5 × 2 gives 75, and 37.5 × 1 gives 37.
            int totalScore = (int)(patternScore * bm);

            GameSettings.currentComboScore += totalScore;
            GameSettings.score += totalScore;

            if (GameSettings.winCondition == WinConditions.CollectScore)
            {
                // The meter timer restarts only once it has run out.
                if (UISystem.nextMeterRiseTime <= 0)
                {
                    UISystem.nextMeterRiseTime = 1.5f;
                }
                TeakGame.scoreRecievedTexts.SetScore(totalScore);
            }

            if (!skipRemoveBlocks)
            {
                // dontSuperCharge is passed on, so recursive passes create no special blocks while
                // clearing.
                RemoveBlocks(blocksToRemove, isPattern, dontSuperCharge);
            }

            // A short vibration for every scored group.
            VibrateHelper.VibrateSeconds(0.05f);
        }

        /// <summary>
        /// Clears the listed blocks, turning qualifying ones into special blocks, and updates the
        /// level goal for each removed cell.
        /// </summary>
        public static void RemoveBlocks(List<int[]> blocksToRemove, bool isPattern, bool dontSuperCharge)
        {
            // x is the index in the list, so "the nth block of the match" depends on list order.
            // For straight runs that is scan order, and merged or blast cells follow.
            for (int x = 0; x < blocksToRemove.Count; x++)
            {
                int[] a = blocksToRemove[x];
                bool clearBlock = true;

                // Every block past the fourth shows an extra-block bonus numbered from 1. A
                // 6-block match shows 1 and then 2.
                if (x > 3 && !isPattern)
                {
                    TeakGame.multiplierEffects.AddParticle(blocks[a[0]][a[1]].Position, x - 3, MultiplierEffectType.ExtraBlock, blocks[a[0]][a[1]].BlockType);
                    if (GameSettings.gameMode != GameMode.DirectHit)
                    {
                        // Only runs of 8 or more are checked. Such a run becomes a special block
                        // when the removed set covers this block's entire row or entire column.
                        if (x >= 7)
                        {
                            // True when every cell of this block's row is in the removed set.
                            bool isRowRemoved = true;

                            for (int i = 0; i < GameSettings.nrOfBlocks.X; i++)
                            {
                                int sy = a[1];
                                bool f = false;

                                foreach (int[] ai in blocksToRemove)
                                {
                                    if (ai[0] == i && ai[1] == sy)
                                    {
                                        f = true;
                                        break;
                                    }
                                }

                                if (!f)
                                {
                                    isRowRemoved = false;
                                    break;
                                }
                            }

                            // The same test for every cell of this block's column.
                            bool isColumnRemoved = true;

                            for (int i = 0; i < GameSettings.nrOfBlocks.Y; i++)
                            {
                                int sx = a[0];
                                bool f = false;

                                foreach (int[] ai in blocksToRemove)
                                {
                                    if (ai[0] == sx && ai[1] == i)
                                    {
                                        f = true;
                                        break;
                                    }
                                }

                                if (!f)
                                {
                                    isColumnRemoved = false;
                                    break;
                                }
                            }

                            if (isRowRemoved || isColumnRemoved)
                            {
                                switch (blocks[a[0]][a[1]].ExplodeAsBlockType)
                                {
                                    case 0:
                                        blocks[a[0]][a[1]].ChangeBlockType(27);
                                        break;
                                    case 1:
                                        blocks[a[0]][a[1]].ChangeBlockType(23);
                                        break;
                                    case 2:
                                        blocks[a[0]][a[1]].ChangeBlockType(26);
                                        break;
                                    case 3:
                                        blocks[a[0]][a[1]].ChangeBlockType(24);
                                        break;
                                    case 4:
                                        blocks[a[0]][a[1]].ChangeBlockType(28);
                                        break;
                                    case 5:
                                        blocks[a[0]][a[1]].ChangeBlockType(25);
                                        break;
                                    case 6:
                                        blocks[a[0]][a[1]].ChangeBlockType(29);
                                        break;
                                    case 9:
                                    case 11:
                                        blocks[a[0]][a[1]].ChangeBlockType(30);
                                        break;
                                    default:
                                        clearBlock = true;
                                        break;
                                }

                                clearBlock = false;
                            }
                        }
                    }

                    if (GameSettings.gameMode != GameMode.DirectHit)
                    {
                        // In other modes the 6th and 8th blocks of a run stay on the board as a
                        // special type chosen from their color. Colors not listed in the switch
                        // are cleared as usual.
                        if ((x == 5 || x == 7) && clearBlock)
                        {
                            clearBlock = false;

                            switch (blocks[a[0]][a[1]].ExplodeAsBlockType)
                            {
                                case 0:
                                    blocks[a[0]][a[1]].ChangeBlockType(15);
                                    break;
                                case 1:
                                    blocks[a[0]][a[1]].ChangeBlockType(13);
                                    break;
                                case 2:
                                    blocks[a[0]][a[1]].ChangeBlockType(14);
                                    break;
                                case 3:
                                    blocks[a[0]][a[1]].ChangeBlockType(18);
                                    break;
                                case 4:
                                    blocks[a[0]][a[1]].ChangeBlockType(19);
                                    break;
                                case 5:
                                    blocks[a[0]][a[1]].ChangeBlockType(20);
                                    break;
                                case 6:
                                    blocks[a[0]][a[1]].ChangeBlockType(21);
                                    break;
                                case 9:
                                case 11:
                                    blocks[a[0]][a[1]].ChangeBlockType(22);
                                    break;
                                default:
                                    clearBlock = true;
                                    break;
                            }
                        }
                    }

                    // dontSuperCharge is set on recursive passes from the power-up code, so blocks
                    // there are cleared normally.
                    if (GameSettings.gameMode == GameMode.DirectHit && !isPattern && !dontSuperCharge)
                    {
                        clearBlock = false;

                        if (!GameSettings.Global.CampaignMode)
                        {
                            // This follows the same size rule as the DirectHit power-up pass: a
                            // match of 5 upgrades its 5th block, a match of 6 upgrades its 6th,
                            // and a longer match upgrades its 7th. Any block that is upgraded
                            // stays on the board instead of being cleared.
                            if (x == 4 && blocksToRemove.Count < 6)
                            {
                                blocks[a[0]][a[1]].ChangeBlockType(blocks[a[0]][a[1]].BlockType + 1000, blocksToRemove.ToArray());
                            }
                            else if (x == 5 && blocksToRemove.Count < 7)
                            {
                                blocks[a[0]][a[1]].ChangeBlockType(blocks[a[0]][a[1]].BlockType + 3000, blocksToRemove.ToArray());
                            }
                            else if (x == 6)
                            {
                                blocks[a[0]][a[1]].ChangeBlockType(blocks[a[0]][a[1]].BlockType + 2000, blocksToRemove.ToArray());
                            }
                            else
                            {
                                clearBlock = true;
                            }
                        }
                        else
                        {
                            // In campaign mode only the 6th block can be upgraded, and only when
                            // the map gives a special block index.
                            if (x == 5 && GameSettings.CurrentMap.specialBlock >= 0)
                            {
                                blocks[a[0]][a[1]].ChangeBlockType(blocks[a[0]][a[1]].BlockType + GameSettings.CurrentMap.specialBlock * 1000, blocksToRemove.ToArray());
                            }
                            else
                            {
                                clearBlock = true;
                            }
                        }
                    }
                }

                switch (GameSettings.winCondition)
                {
                    // Final goal: the perimeter cells must each be cleared once. A cleared cell is
                    // marked by subtracting 100, so -100 or below means done.
                    case WinConditions.Final:
                        {
                            Point p = new Point(a[0], a[1]);

                            // Cells off the perimeter, and cells already done at -100 or below,
                            // are left alone, so each perimeter cell counts once.
                            if ((p.X == 0 || p.Y == 0 || p.X == GameSettings.nrOfBlocks.X - 1 || p.Y == GameSettings.nrOfBlocks.Y - 1) && GameSettings.CurrentSavedPuzzle.MarkedBlocks[p.X, p.Y] > -100)
                            {
                                // The original mark survives as an offset: 0 becomes -100 and -1
                                // becomes -101.
                                GameSettings.CurrentSavedPuzzle.MarkedBlocks[p.X, p.Y] = GameSettings.CurrentSavedPuzzle.MarkedBlocks[p.X, p.Y] - 100;
                                blocks[p.X][p.Y].IsObjective = true;

                                // The number of perimeter cells. Corners are counted only once: an
                                // 8×8 board has 8·2 + 8·2 - 4 = 28.
                                int totalCnt = GameSettings.nrOfBlocks.X * 2 + GameSettings.nrOfBlocks.Y * 2 - 4;
                                int completeCnt = 0;

                                // Top and bottom rows, corners included.
                                for (int i = 0; i < GameSettings.nrOfBlocks.X; i++)
                                {
                                    if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, 0] <= -100)
                                        completeCnt += 1;
                                    if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, GameSettings.nrOfBlocks.Y - 1] <= -100)
                                        completeCnt += 1;
                                }

                                // The first and last rows are counted above, so this loop skips
                                // the corners.
                                for (int j = 1; j < GameSettings.nrOfBlocks.Y - 1; j++)
                                {
                                    if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[0, j] <= -100)
                                        completeCnt += 1;
                                    if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[GameSettings.nrOfBlocks.X - 1, j] <= -100)
                                        completeCnt += 1;
                                }

                                // The goal is complete once every perimeter cell is at -100 or
                                // below.
                                bool isComplete = completeCnt >= totalCnt;

                                GameSettings.mapObjectiveCompletePercent[0] = completeCnt > 0 ? (float)completeCnt / (float)totalCnt : 0;

                                if (isComplete)
                                {
                                    GameSettings.CurrentSavedPuzzle.MapObjectiveComplete = true;
                                }
                            }
                        }
                        break;
                    case WinConditions.MarkedExplosion:
                        {
                            // Marked-explosion goal: a marked cell counts only when removed with
                            // its target type. It is then set to -2, which means done.
                            if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[a[0], a[1]] >= 0 && GameSettings.CurrentSavedPuzzle.MarkedBlocks[a[0], a[1]] == blocks[a[0]][a[1]].BlockType)
                            {
                                GameSettings.CurrentSavedPuzzle.MarkedBlocks[a[0], a[1]] = -2;
                                blocks[a[0]][a[1]].IsObjective = true;
                                int ptotalCnt = 0;
                                int pcompleteCnt = 0;

                                bool allCompleted = true;

                                for (int x2 = 0; x2 < GameSettings.nrOfBlocks.X; x2++)
                                {
                                    for (int y2 = 0; y2 < GameSettings.nrOfBlocks.Y; y2++)
                                    {
                                        // Counts pending marks, 0 or more, and done marks at -2.
                                        // Other negative values are not targets and are left out.
                                        if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[x2, y2] >= 0)
                                        {
                                            allCompleted = false;
                                            ptotalCnt += 1;
                                        }
                                        else if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[x2, y2] == -2)
                                        {
                                            pcompleteCnt += 1;
                                            ptotalCnt += 1;
                                        }
                                    }
                                }

                                // Example: 2 done and 3 pending give 0.4.
                                GameSettings.mapObjectiveCompletePercent[0] = pcompleteCnt > 0 ? (float)pcompleteCnt / (float)ptotalCnt : 0;

                                if (allCompleted)
                                {
                                    GameSettings.CurrentSavedPuzzle.MapObjectiveComplete = allCompleted;
                                }
                            }
                        }
                        break;
                    case WinConditions.Cover:
                        // Cover goal: each positive mark is a hit count. It goes to -1 when the
                        // last hit lands, so a zero mark is never left.
                        if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[a[0], a[1]] > 0)
                        {
                            // A cell needing 2 hits goes to 1 and then to 0, which is turned into
                            // -1 below.
                            GameSettings.CurrentSavedPuzzle.MarkedBlocks[a[0], a[1]] -= 1;

                            if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[a[0], a[1]] == 0)
                            {
                                GameSettings.CurrentSavedPuzzle.MarkedBlocks[a[0], a[1]] = -1;
                                blocks[a[0]][a[1]].IsObjective = true;
                            }

                            bool isComplete = true;

                            int totalCnt = 0;
                            int compleateCnt = 0;

                            for (int i = 0; i < GameSettings.nrOfBlocks.X; i++)
                            {
                                for (int j = 0; j < GameSettings.nrOfBlocks.Y; j++)
                                {
                                    // Positive marks are pending, any negative mark counts as
                                    // done, and zero marks are not targets. Example: 3 pending and
                                    // 1 done give 0.25.
                                    if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, j] > 0)
                                    {
                                        isComplete = false;
                                        totalCnt += 1;
                                    }
                                    else if (GameSettings.CurrentSavedPuzzle.MarkedBlocks[i, j] < 0)
                                    {
                                        compleateCnt += 1;
                                    }
                                }
                            }

                            totalCnt += compleateCnt;

                            GameSettings.mapObjectiveCompletePercent[0] = compleateCnt > 0 ? (float)compleateCnt / (float)totalCnt : 0;

                            if (isComplete)
                            {
                                GameSettings.CurrentSavedPuzzle.MapObjectiveComplete = isComplete;
                            }
                        }
                        break;
                    // This goal is not advanced by block removal.
                    case WinConditions.CollectStars:
                        
                        break;
                    // Each color goal is clamped at its total, and the goal is complete only when
                    // every color has reached its total.
                    case WinConditions.CollectColor:
                        bool allColComplete = true;

                        // Each listed color goal is checked for this block. A block counts toward
                        // every goal whose type it matches.
                        for (int i = 0; i < GameSettings.CurrentMap.mapObjectiveBlockType.Length; i++)
                        {
                            // Only goals not yet full accept the block, so a full goal's amount
                            // stays at its total.
                            if (blocks[a[0]][a[1]].BlockType == GameSettings.CurrentMap.mapObjectiveBlockType[i] && GameSettings.CurrentSavedPuzzle.MapObjectiveCurrentAmount[i] < GameSettings.CurrentMap.mapObjectiveTotalAmount[i])
                            {
                                GameSettings.CurrentSavedPuzzle.MapObjectiveCurrentAmount[i] = Math.Min(GameSettings.CurrentMap.mapObjectiveTotalAmount[i], GameSettings.CurrentSavedPuzzle.MapObjectiveCurrentAmount[i] + 1);

                                if (GameSettings.CurrentSavedPuzzle.MapObjectiveCurrentAmount[i] >= GameSettings.CurrentMap.mapObjectiveTotalAmount[i])
                                {
                                    GameSettings.mapObjectiveCompletePercent[i] = 1;
                                    blocks[a[0]][a[1]].IsObjective = true;
                                }
                                else
                                {
                                    allColComplete = false;

                                    float value = GameSettings.CurrentSavedPuzzle.MapObjectiveCurrentAmount[i];
                                    float total = GameSettings.CurrentMap.mapObjectiveTotalAmount[i];

                                    GameSettings.mapObjectiveCompletePercent[i] = value > 0 ? value / total : 0;
                                }
                            }
                            else if (GameSettings.CurrentSavedPuzzle.MapObjectiveCurrentAmount[i] < GameSettings.CurrentMap.mapObjectiveTotalAmount[i])
                            {
                                allColComplete = false;
                            }
                        }

                        // Written for every removed block, so it always reflects the current
                        // amounts.
                        GameSettings.CurrentSavedPuzzle.MapObjectiveComplete = allColComplete;
                        break;
                    case WinConditions.CollectScore:
                        // Compared against the first total in the map's goal list.
                        if (GameSettings.score >= GameSettings.CurrentMap.mapObjectiveTotalAmount[0])
                        {
                            GameSettings.CurrentSavedPuzzle.MapObjectiveComplete = true;
                            GameSettings.mapObjectiveCompletePercent[0] = 1;
                        }
                        else
                        {
                            // Example: a score of 3000 toward 12000 gives 0.25.
                            GameSettings.mapObjectiveCompletePercent[0] = GameSettings.score > 0 ? (float)GameSettings.score / (float)GameSettings.CurrentMap.mapObjectiveTotalAmount[0] : 0;
                        }
                        break;
                    default:
                        break;
                }

                // Every listed cell gets the effect, unlock and killer removal, including blocks
                // kept as special types.
                removedBlocks.RemoveBlock(blocks[a[0]][a[1]].Position, blocks[a[0]][a[1]].BlockType);
                GameSettings.lockedBlocks.UnlockBlock(a[0], a[1]);
                GameSettings.killerBlocks.RemoveKiller(a[0], a[1]);

                // Lock-removal goal: complete once the last lock is gone.
                if (GameSettings.winCondition == WinConditions.RemoveLocks && GameSettings.lockedBlocks.NrOfLocks <= 0)
                {
                    GameSettings.CurrentSavedPuzzle.MapObjectiveComplete = true;
                }

                // Special blocks created above keep their slot; every other block is emptied.
                if (clearBlock)
                {
                    blocks[a[0]][a[1]].IsEmpty = true;
                }
            }

            // Collect-combos goal: every removal group larger than one block counts once.
            if (GameSettings.winCondition == WinConditions.CollectCombos)
            {
                if (blocksToRemove != null && blocksToRemove.Count > 1)
                {
                    // Counted once per call, not once per block.
                    GameSettings.CurrentSavedPuzzle.MapObjectiveCurrentAmount[0] += 1;

                    float value = GameSettings.CurrentSavedPuzzle.MapObjectiveCurrentAmount[0];
                    float total = GameSettings.CurrentMap.mapObjectiveTotalAmount[0];

                    GameSettings.mapObjectiveCompletePercent[0] = value > 0 ? value / total : 0;

                    GameSettings.CurrentSavedPuzzle.MapObjectiveComplete = GameSettings.CurrentSavedPuzzle.MapObjectiveCurrentAmount[0] >= GameSettings.CurrentMap.mapObjectiveTotalAmount[0];
                }
            }
        }

        /// <summary>
        /// Clears every block with its removal effect. In Inplace mode locked blocks stay.
        /// </summary>
        public static void RemoveAllBlocks()
        {
            for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
            {
                for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                {
                    if (GameSettings.winCondition == WinConditions.Inplace)
                    {
                        if (GameSettings.lockedBlocks.IsBlockLocked(x, y))
                        {
                            continue;
                        }
                    }

                    removedBlocks.RemoveBlock(blocks[x][y].Position, blocks[x][y].BlockType);
                    // Outside campaign mode the lock is removed as well, as in RemoveBlock.
                    if (!GameSettings.Global.CampaignMode)
                    {
                        GameSettings.lockedBlocks.UnlockBlock(x, y);
                    }
                    GameSettings.killerBlocks.RemoveKiller(x, y);
                    blocks[x][y].IsEmpty = true;
                }
            }
        }

        /// <summary>
        /// Shifts blocks toward fallDirection into the lowest-index empty slot on that side. Each
        /// moved block keeps its old screen position so it animates into its new slot. The loop
        /// runs from the side the blocks move toward, so each slot is settled before the blocks
        /// behind it. fillSlots then refills the gaps from offscreen on the opposite side.
        /// </summary>
        private void RearangeBlocks(MoveDirection fallDirection, bool fillSlots)
        {
            // Left and Up scan indices in ascending order, so lower slots are settled before the
            // blocks after them.
            if (fallDirection == MoveDirection.Left || fallDirection == MoveDirection.Up)
            {
                for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
                {
                    for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                    {
                        if (fallDirection == MoveDirection.Left)
                        {
                            if (!blocks[x][y].IsEmpty)
                            {
                                if (x > 0)
                                {
                                    if (blocks[x - 1][y].IsEmpty)
                                    {
                                        int bt = blocks[x][y].FullBlockType;
                                        var bo = blocks[x][y].IsObjective;
                                        // The source is marked empty first, but its position and
                                        // color transition are still read from it below.
                                        blocks[x][y].IsEmpty = true;

                                        int m = x - 1;

                                        // m ends at the lowest empty slot before x. Example: in
                                        // row A _ _ B, B at slot 3 scans down to slot 1 and moves
                                        // there, giving A B _ _.
                                        for (int l = x - 1; l > -1; l--)
                                        {
                                            if (blocks[l][y].IsEmpty)
                                            {
                                                m = l;
                                            }
                                        }

                                        // Copy the position before the source is reused, so the
                                        // block animates from where it was.
                                        blocks[m][y].Position = blocks[x][y].Position;
                                        blocks[m][y].gridPosition.X = m;
                                        blocks[m][y].ChangeBlockType(bt);
                                        blocks[m][y].IsObjective = bo;
                                        blocks[m][y].ColorTransition = blocks[x][y].ColorTransition;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (!blocks[x][y].IsEmpty)
                            {
                                if (y > 0)
                                {
                                    if (blocks[x][y - 1].IsEmpty)
                                    {
                                        int bt = blocks[x][y].FullBlockType;
                                        var bo = blocks[x][y].IsObjective;
                                        blocks[x][y].IsEmpty = true;

                                        int m = y - 1;

                                        // The same search along the column, ending at the topmost
                                        // empty slot above y.
                                        for (int l = y - 1; l > -1; l--)
                                        {
                                            if (blocks[x][l].IsEmpty)
                                            {
                                                m = l;
                                            }
                                        }

                                        blocks[x][m].Position = blocks[x][y].Position;
                                        blocks[x][m].gridPosition.Y = m;
                                        blocks[x][m].ChangeBlockType(bt);
                                        blocks[x][m].IsObjective = bo;
                                        blocks[x][m].ColorTransition = blocks[x][y].ColorTransition;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Right and Down scan indices in descending order for the same reason.
            if (fallDirection == MoveDirection.Right || fallDirection == MoveDirection.Down)
            {
                for (int x = GameSettings.nrOfBlocks.X - 1; x > -1; x--)
                {
                    for (int y = GameSettings.nrOfBlocks.Y - 1; y > -1; y--)
                    {
                        if (fallDirection == MoveDirection.Right)
                        {
                            if (!blocks[x][y].IsEmpty)
                            {
                                if (x < GameSettings.nrOfBlocks.X - 1)
                                {
                                    if (blocks[x + 1][y].IsEmpty)
                                    {
                                        int bt = blocks[x][y].FullBlockType;
                                        var bo = blocks[x][y].IsObjective;
                                        blocks[x][y].IsEmpty = true;

                                        int m = x + 1;

                                        // m ends at the highest empty slot after x. Example: in
                                        // row A _ _ B, A moves to slot 2, giving _ _ A B.
                                        for (int l = x + 1; l < GameSettings.nrOfBlocks.X; l++)
                                        {
                                            if (blocks[l][y].IsEmpty)
                                            {
                                                m = l;
                                            }
                                        }

                                        blocks[m][y].Position = blocks[x][y].Position;
                                        blocks[m][y].gridPosition.X = m;
                                        blocks[m][y].ChangeBlockType(bt);
                                        blocks[m][y].IsObjective = bo;
                                        blocks[m][y].ColorTransition = blocks[x][y].ColorTransition;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (!blocks[x][y].IsEmpty)
                            {
                                if (y < GameSettings.nrOfBlocks.Y - 1)
                                {
                                    if (blocks[x][y + 1].IsEmpty)
                                    {
                                        int bt = blocks[x][y].FullBlockType;
                                        var bo = blocks[x][y].IsObjective;
                                        blocks[x][y].IsEmpty = true;

                                        int m = y + 1;

                                        for (int l = y + 1; l < GameSettings.nrOfBlocks.Y; l++)
                                        {
                                            if (blocks[x][l].IsEmpty)
                                            {
                                                m = l;
                                            }
                                        }

                                        blocks[x][m].Position = blocks[x][y].Position;
                                        blocks[x][m].gridPosition.Y = m;
                                        blocks[x][m].ChangeBlockType(bt);
                                        blocks[x][m].IsObjective = bo;
                                        blocks[x][m].ColorTransition = blocks[x][y].ColorTransition;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Every slot still empty after the compaction gets a fresh block.
            if (fillSlots)
            {
                for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
                {
                    for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
                    {
                        if (blocks[x][y].IsEmpty)
                        {
                            // Reset gives the slot its new block, and its BlockType is read right
                            // after to decide locking.
                            blocks[x][y].Reset();
                            // Fresh normal blocks may spawn locked. Special types never do.
                            if (!GameSettings.CurrentPuzzle.BlockTypeData[blocks[x][y].BlockType].IsSpecial)
                            {
                                GameSettings.lockedBlocks.TryLockBlock(x, y, blocks);
                            }

                            // New blocks enter from beyond the edge they move away from.
                            // MoveDirection.None starts them at the board origin.
                            switch (fallDirection)
                            {
                                case MoveDirection.Left:
                                    blocks[x][y].Position.X = GameSettings.nrOfBlocks.X * GameSettings.CurrentPuzzle.TileSize.X;
                                    break;
                                case MoveDirection.Right:
                                    blocks[x][y].Position.X = -GameSettings.CurrentPuzzle.TileSize.X;
                                    break;
                                case MoveDirection.Up:
                                    blocks[x][y].Position.Y = GameSettings.nrOfBlocks.Y * GameSettings.CurrentPuzzle.TileSize.Y;
                                    break;
                                case MoveDirection.Down:
                                    blocks[x][y].Position.Y = -GameSettings.CurrentPuzzle.TileSize.Y;
                                    break;
                                case MoveDirection.None:
                                    blocks[x][y].Position = Vector2.Zero;
                                    break;
                                default:
                                    break;
                            }

                            // IsMoving makes each new block animate from its start position into
                            // its slot.
                            blocks[x][y].IsMoving = true;
                        }
                    }
                }
            }
        }
    }
}
