/*
 * Represents one cell of the puzzle grid: its block type from CurrentPuzzle.BlockTypeData, its
 * grid cell and pixel offset, its state flags and its own copy of an explosion particle effect.
 * The constructor and Reset(x, y, ...) fill the cell at start, Reset() refills it after a removal
 * and aims the effect at a UI meter, and ChangeBlockType swaps the type in place, including
 * super-charged types. Each frame, Update eases Position toward the cell's target and fades the
 * gray-out, UpdateEffects and DrawParticles drive the effect, and Draw renders the tile with its
 * wrap-around pieces and overlays. Most rules come from the static GameSettings, Blocks and
 * UISystem state. Reset must run before Update or Draw, and Draw expects a SpriteBatch that has
 * already begun.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;

namespace TKara
{
	public class Block
	{
		/// <summary>
		/// Holds the type with any super-charge offset of 1000, 2000 or 3000 still added, while
		/// BlockType reports only the base type. ChangeBlockType sets both from the same argument.
		/// </summary>
		public int FullBlockType;
		/// <summary>
		/// Unscaled pixel offset inside the puzzle. DrawBlock adds PuzzlePosition and multiplies by
		/// Global.Scale to get screen coordinates.
		/// </summary>
		public Vector2 Position;
		/// <summary>
		/// Column in X and row in Y, kept as floats and cast to int whenever it indexes the map,
		/// lock or killer arrays.
		/// </summary>
		public Vector2 gridPosition;
		/// <summary>
		/// Cached copy of gridPosition that lets WantedPosition recompute its target only after the
		/// cell changes.
		/// </summary>
		private Vector2 lastgridPosition;

		/// <summary>
		/// Shared by all blocks and loaded once by Reset in CollectStars mode. A Width of 0 means
		/// it has not been loaded yet.
		/// </summary>
		private static Rectangle star_sourceRectangle;

		/// <summary>
		/// Runs from 0 to 1. At 0 DrawBlock darkens the tile to 70% of its color, at 1 it draws
		/// full color, and Update moves it by elapsedTime, so a full fade takes one second.
		/// </summary>
		public float ColorTransition;
		/// <summary>
		/// Throttles the CollectColor objective scan: it is set to 4 after a scan and counted down,
		/// so the scan runs on every fifth Update. ChangeBlockType zeroes it to force a rescan on
		/// the next frame.
		/// </summary>
		private int updatesUntilNextGrayCheck;

		// used in puzzle mode to make every extrafilling block (unplayable) be put in place with style
		private PersonalParticleEmittor blockInPlace;

		/// <summary>
		/// Countdown that DrawBlock uses to spawn dissolve dust at most once every 0.08 seconds.
		/// Update subtracts the frame time from it.
		/// </summary>
		private float disolveParticleTime;

		/// <summary>
		/// Each block owns its own copy of the template effect. Reset() tints, aims and plays it,
		/// and UpdateEffects and DrawParticles advance and render it.
		/// </summary>
		protected ParticleEffect explodeParticleEffect;
		/// <summary>
		/// Base tint for every draw. Reset sets it to white, and a color super-charge replaces it
		/// with the type's color.
		/// </summary>
		private Color color;
		/// <summary>
		/// Set by code outside this class. UpdatePosition clears it once the block reaches its
		/// target.
		/// </summary>
		private bool isMoving;
		private bool correctPosition;
		private bool isEmpty;
		private bool isObjective;
		private BlockType blockType;
		/// <summary>
		/// Target pixel offset, equal to gridPosition times tileSize.
		/// </summary>
		private Vector2 wantedPosition;

		/// <summary>
		/// Indexed by the enum value minus one, so bomb reads [0], electro [1] and color [2]. It
		/// must be filled before any super-charged block is drawn.
		/// </summary>
		public static int[] SuperChargedBlockTileIndex;

		public enum SuperChargedBlockTypeEnum { none = 0, bomb, electro, color }

		public SuperChargedBlockTypeEnum SuperChargedBlockType;

		/// <summary>
		/// Index into UISystem.level1Position that picks the meter the explosion particles fly to.
		/// It is 0 except in CollectColor with several objectives.
		/// </summary>
		private int blockOrderIndex;

		/// <summary>
		/// Grid cells as [x, y] pairs. During the first half of the super-charge animation a copy
		/// of this tile is drawn sliding from each of them into this cell.
		/// </summary>
		private int[][] superChargedAnimBlocks;
		/// <summary>
		/// Runs from 0 to 1. A value of 0 starts the slide-in animation, and 1 skips straight to
		/// the fully visible overlay.
		/// </summary>
		private float superChargedAnimTime;

		/// <summary>
		/// Index 2 records the wrapped piece of a tile split across a board edge, and index 1
		/// records the main piece. The star and super-charge overlays reuse them within the same
		/// DrawBlock call.
		/// </summary>
		private Rectangle additive_srcRec1;
		private Vector2 additive_pos1;
		private Rectangle additive_srcRec2;
		private Vector2 additive_pos2;
		/// <summary>
		/// Draw scale multiplier, recomputed on every DrawBlock call: 1.2 while held, a small pulse
		/// for the hint, and a row wave during the inactive animation.
		/// </summary>
		private float selectionScale;

		public bool IsObjective
		{
			get { return isObjective; }
			set { isObjective = value; }
		}

		public bool IsMoving
		{
			get { return isMoving; }
			set { isMoving = value; }
		}

		public bool IsEmpty
		{
			get { return isEmpty; }
			set { isEmpty = value; }
		}

		public bool CorrectPosition
		{
			get { return correctPosition; }
			set { correctPosition = value; }
		}

		/// <summary>
		/// In Inplace mode, a locked block on a marked cell (a markedBlocks value of 0 or more)
		/// cannot be removed whatever its type. In every other case the type decides.
		/// </summary>
		public bool CanBeRemoved
		{
			get
			{
				if (GameSettings.winCondition == WinConditions.Inplace)
				{
					if (GameSettings.CurrentMap.markedBlocks[(int)gridPosition.X, (int)gridPosition.Y] >= 0)
					{
						if (GameSettings.lockedBlocks.IsBlockLocked((int)gridPosition.X, (int)gridPosition.Y))
						{
							return false;
						}
					}
				}
				return blockType.CanBeRemoved;
			}
		}

		public int BlockType
		{
			get { return blockType.Type; }
		}

		/// <summary>
		/// Uses the same locked, marked-cell test as CanBeRemoved, and in that case reports the
		/// type's ExplodeAsType minus 200. For example, 205 is reported as 5.
		/// </summary>
		public int ExplodeAsBlockType     // used on the marked-blocks-with-locks
		{
			get
			{
				if (GameSettings.winCondition == WinConditions.Inplace)
				{
					if (GameSettings.CurrentMap.markedBlocks[(int)gridPosition.X, (int)gridPosition.Y] >= 0)
					{
						if (GameSettings.lockedBlocks.IsBlockLocked((int)gridPosition.X, (int)gridPosition.Y))
						{
							return blockType.ExplodeAsType - 200;
						}
					}
				}
				return blockType.ExplodeAsType;
			}
		}

		/// <summary>
		/// Recomputed only during the throttled CollectColor scan in Update, so between scans the
		/// previous result keeps driving the fade.
		/// </summary>
		private bool grayOut = true;

		/// <summary>
		/// Copies the "ExplosionEnergy" template from the active scene, so such a scene must
		/// already be loaded. The copy is stopped and set to a single loop so that Reset() can
		/// replay it once per removal.
		/// </summary>
		public Block(int x, int y)
		{
			gridPosition = Vector2.Zero;
			wantedPosition = Vector2.Zero;

			explodeParticleEffect = new ParticleEffect();
			((ParticleEffect)SceneManager.ActiveScene.GetTemplateItem("ExplosionEnergy")).CopyValuesTo(explodeParticleEffect);
			explodeParticleEffect.Layer = 1;
			explodeParticleEffect.LoopMax = 1;
			explodeParticleEffect.Stop();

			Reset(x, y, false);
		}

		/// <summary>
		/// Initial fill. With multiplayer_ID above 0, a playfield refresh in progress and decoded
		/// turn data present, the type comes from that data at [x, y]; otherwise it is random. When
		/// outofMoves is true, isObjective keeps its value.
		/// </summary>
		public void Reset(int x, int y, bool outofMoves)
		{
			blockOrderIndex = 0;

			if (GameSettings.multiplayer_ID > 0 && GameplayScreen.turn_refreshingplayfield && GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Blocks != null)
			{
				blockType = GameSettings.CurrentPuzzle.BlockTypeData[GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.Blocks[x, y]];
			}
			else
			{
				blockType = GameSettings.CurrentPuzzle.BlockTypeData.GetRandomBlock();
			}
			// Counts this block against its type. ChangeBlockType undoes this count before
			// switching types.
			blockType.NrOfBlocksInUse++;
			FullBlockType = blockType.Type;
			SuperChargedBlockType = SuperChargedBlockTypeEnum.none;

			gridPosition.X = x;
			gridPosition.Y = y;
			lastgridPosition = Vector2.Zero;
			Position = WantedPosition;

			if (!outofMoves)
			{
				isObjective = false;
			}

			if (GameSettings.winCondition == WinConditions.CollectStars && star_sourceRectangle.Width == 0)
			{
				star_sourceRectangle = GameSettings.ObjectMaterial.GetTileByName("mode_star").SourceRectangle;
			}

			isMoving = false;
			isEmpty = false;
			CorrectPosition = false;

			// Sets the cache and the target together so later WantedPosition reads return them
			// unchanged. For example, cell (3, 2) with 64x64 tiles targets (192, 128).
			lastgridPosition.X = gridPosition.X;
			lastgridPosition.Y = gridPosition.Y;
			wantedPosition.X = gridPosition.X * GameSettings.tileSize.X;
			wantedPosition.Y = gridPosition.Y * GameSettings.tileSize.Y;

			color = Color.White;

			// A block of type 16 registers its cell with killerBlocks.
			if (blockType.Type == 16)
			{
				GameSettings.killerBlocks.AddKiller((int)gridPosition.X, (int)gridPosition.Y);
			}

			// Created only once per block and only in Puzzle mode, centered on the cell in scaled
			// screen pixels. Update later moves it to follow the block's Position.
			if (GameSettings.gameMode == GameMode.Puzzle && blockInPlace == null)
			{
				blockInPlace = new PersonalParticleEmittor(6f,
				SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.BlockIPOne),
				new Vector2((GameSettings.PuzzlePosition.X + wantedPosition.X + GameSettings.tileSize.X * 0.5f) * GameSettings.Global.Scale,
				            (GameSettings.PuzzlePosition.Y + wantedPosition.Y + GameSettings.tileSize.Y * 0.5f) * GameSettings.Global.Scale), Vector2.Zero, false);
			}
		}

		/// <summary>
		/// Refill after a removal. The explosion is first tinted with the removed type's color, and
		/// oldBlockType is kept so the win-condition checks below judge the block that just left.
		/// </summary>
		public void Reset()
		{
			blockOrderIndex = 0;

			int oldBlockType = BlockType;

			var explodeParticleTint = RemovedBlocks.ColorForBlockType(BlockType).ToVector3();
			explodeParticleEffect.Emitter.ParticleTypes[0].RedTint.Values[0] = new Vector2(0f, explodeParticleTint.X);
			explodeParticleEffect.Emitter.ParticleTypes[0].GreenTint.Values[0] = new Vector2(0f, explodeParticleTint.Y);
			explodeParticleEffect.Emitter.ParticleTypes[0].BlueTint.Values[0] = new Vector2(0f, explodeParticleTint.Z);

			// Because && binds tighter than ||, a chosen block is used when help is needed and
			// none is on screen yet, or whenever addBlockNext is set.
			if (GameSettings.blockHelpNeeded && !GameSettings.newBlockOnScreen || GameSettings.addBlockNext)
			{
				// With nextBlock at -5, random picks repeat until a non-special type comes up, and
				// the cell is then locked.
				if (GameSettings.nextBlock == -5)
				{
					bool foundPlainBlock = false;
					while(!foundPlainBlock)
					{
						blockType = GameSettings.CurrentPuzzle.BlockTypeData.GetRandomBlock();
						if (!blockType.IsSpecial)
						{
							foundPlainBlock = true;
						}
					}

					GameSettings.lockedBlocks.LockBlock((int)gridPosition.X, (int)gridPosition.Y, true);
				}
				else
				{
					// Any other nextBlock value is used directly as an index into BlockTypeData.
					blockType = GameSettings.CurrentPuzzle.BlockTypeData[GameSettings.nextBlock];
				}

				// While newBlockOnScreen stays true, later Resets fail the help half of the
				// condition above.
				if (GameSettings.blockHelpNeeded)
				{
					GameSettings.newBlockOnScreen = true;
				}

				// addBlockNext forces only one block and is then consumed.
				GameSettings.addBlockNext = false;
			}
			else
			{
				blockType = GameSettings.CurrentPuzzle.BlockTypeData.GetRandomBlock();
			}
			FullBlockType = blockType.Type;
			SuperChargedBlockType = SuperChargedBlockTypeEnum.none;
			blockType.NrOfBlocksInUse++;

			// When this ends up false, the explosion is aimed at a meter and played further down.
			// True suppresses it. Endless leaves it false, so the effect always plays in that
			// mode.
			bool setupParticleEffect = false;
			switch (GameSettings.winCondition)
			{
			case WinConditions.Endless:
				break;

			// In these modes the effect plays only when the removed block was an objective.
			case WinConditions.Cover:
			case WinConditions.Final:
			case WinConditions.MarkedExplosion:
			case WinConditions.RemoveLocks:
				setupParticleEffect = !isObjective;
				break;

			// Inplace never plays the effect.
			case WinConditions.Inplace:
				setupParticleEffect = true;
				break;

			// The first objective matching the old type decides. The effect plays if that
			// objective still needs blocks or the block was an objective. For example, a target of
			// 10 with 10 already collected suppresses it.
			case WinConditions.CollectColor:
				setupParticleEffect = true;
				for (int i = 0; i < GameSettings.CurrentMap.mapObjectiveBlockType.Length; i++)
				{
					if (GameSettings.CurrentMap.mapObjectiveBlockType[i] == oldBlockType)
					{
						if (GameSettings.CurrentSavedPuzzle.MapObjectiveCurrentAmount[i] < GameSettings.CurrentMap.mapObjectiveTotalAmount[i] || isObjective)
						{
							setupParticleEffect = false;
							break;
						}
						else
						{
							break;
						}
					}
				}
				break;

			// Only a star block plays the effect here. It also shows a PickedStar message at the
			// cell's center and updates the progress value.
			case WinConditions.CollectStars:
				setupParticleEffect = true;
				if (isObjective)
				{
					setupParticleEffect = false;
					TeakGame.messageEffects.AddParticle(
						new Vector2((gridPosition.X * GameSettings.tileSize.X + GameSettings.PuzzlePosition.X + GameSettings.tileSize.X * 0.5f) * GameSettings.Global.Scale,
						            (gridPosition.Y * GameSettings.tileSize.Y + GameSettings.PuzzlePosition.Y + GameSettings.tileSize.Y * 0.5f) * GameSettings.Global.Scale),
						MessageEffectType.PickedStar);

					// yes so big if condition so the inner most work is only done when needed (win condition is CollectStars)
					if (GameSettings.mapObjectiveCompletePercent != null)
					{
						if (GameSettings.mapObjectiveCompletePercent[0] < 1f)
						{
							bool complete = false;
							int leftOver = 0;
							// Counts the objectives still on the grid, including this block,
							// because isObjective is cleared only at the end of Reset().
							for (int x = 0; x < GameSettings.nrOfBlocks.X; ++x)
							{
								for (int y = 0; y < GameSettings.nrOfBlocks.Y; ++y)
								{
									Block checkBlock = Blocks.blocks[x][y];
									if (checkBlock.IsObjective)
									{
										leftOver++;
									}
								}
							}

							if (leftOver <= 1)    // 1 because this is executed in the physical explosion that is delayed from the logic explosion
							{
								complete = true;
								GameSettings.CurrentSavedPuzzle.MapObjectiveComplete = complete;
								GameSettings.mapObjectiveCompletePercent[0] = 1f;
							}
							else
							{
								// The +1 discounts this block, which is still counted. For
								// example, a total of 5 with leftOver 3 gives 3 / 5 = 0.6.
								float value = (GameSettings.CurrentMap.mapObjectiveTotalAmount[0] - leftOver + 1);
								float divide = GameSettings.CurrentMap.mapObjectiveTotalAmount[0];
								GameSettings.mapObjectiveCompletePercent[0] = value > 0 ? value / divide : 0;
							}
						}
					}
				}

				// Gold replaces the type tint for every block in CollectStars, whether or not the
				// effect then plays.
				var tint = Color.Gold.ToVector3();
				explodeParticleEffect.Emitter.ParticleTypes[0].RedTint.Values[0] = new Vector2(0f, tint.X);
				explodeParticleEffect.Emitter.ParticleTypes[0].GreenTint.Values[0] = new Vector2(0f, tint.Y);
				explodeParticleEffect.Emitter.ParticleTypes[0].BlueTint.Values[0] = new Vector2(0f, tint.Z);

				break;
			}

			if (!setupParticleEffect)
			{
				// With several CollectColor objectives, the meter index is the first objective
				// whose type matches the removed block. Otherwise blockOrderIndex keeps the 0 set
				// at the top of Reset().
				if (GameSettings.winCondition == WinConditions.CollectColor && GameSettings.CurrentMap.mapObjectiveBlockType.Length > 1)
				{
					// do everything that is post this to detect wich objective this block gives points to, and left this alone
					for (int i = 0; i < GameSettings.CurrentMap.mapObjectiveBlockType.Length; i++)
					{
						if (GameSettings.CurrentMap.mapObjectiveBlockType[i] == oldBlockType)
						{
							blockOrderIndex = i;
							break;
						}
					}
				}

				// The meter position is divided by Scale to match the unscaled puzzle coordinates.
				// Particle life is a tenth of the distance, so a block 300 pixels from its meter
				// gets a life of 30.
				explodeParticleEffect.Life = 20;
				Vector2 thisPos = GameSettings.PuzzlePosition +
					wantedPosition + new Vector2(GameSettings.tileSize.X * 0.5f, GameSettings.tileSize.Y * 0.5f);
				Vector2 levelPos = UISystem.level1Position[blockOrderIndex] / GameSettings.Global.Scale;
				explodeParticleEffect.Emitter.ParticleTypes[0].Life.Values[0] = new Vector2(0f, (int)(Vector2.Distance(thisPos, levelPos) * 0.1f));

				// The meter rise time is set only when none is pending. A particle life of 30
				// gives 30 * 0.015 = 0.45.
				if (UISystem.nextMeterRiseTime <= 0f)
				{
					UISystem.nextMeterRiseTime = explodeParticleEffect.Emitter.ParticleTypes[0].Life.Values[0].Y * 0.015f;
				}

				// The attractor pulls the particles toward a point that Update refreshes every
				// frame, so they follow the meter during screen transitions.
				explodeParticleEffect.Emitter.AttractorForce = 10;
				explodeParticleEffect.Position = thisPos;
				explodeParticleEffect.Play();
			}

			// A new block of type 16 registers its cell with killerBlocks.
			if (blockType.Type == 16)
			{
				GameSettings.killerBlocks.AddKiller((int)gridPosition.X, (int)gridPosition.Y);
			}
			// isObjective is cleared only now because every win-condition branch above reads it.
			isObjective = false;
			isEmpty = false;
		}

		/// <summary>
		/// Same as the two-argument form, without a slide-in animation.
		/// </summary>
		public void ChangeBlockType(int _blockType)
		{
			ChangeBlockType(_blockType, null);
		}

		/// <summary>
		/// Releases the old type's count unless the block is empty, then decodes the argument. For
		/// example, 2005 becomes electro with base type 5, and any value of 3000 or more is a color
		/// super-charge. The base value must be a valid index into BlockTypeData.
		/// </summary>
		public void ChangeBlockType(int _blockType, int[][] _superChargedAnimBlocks)
		{
			if (blockType != null)
			{
				if (!isEmpty)
				{
					blockType.NrOfBlocksInUse--;
				}
			}

			updatesUntilNextGrayCheck = 0;
			// The cell list is deep-copied so the caller can reuse its arrays. A time of 0 starts
			// the slide-in, and 1 skips straight to the full overlay.
			if (_superChargedAnimBlocks != null)
			{
				superChargedAnimBlocks = new int[_superChargedAnimBlocks.Length][];
				for (int i = 0; i < _superChargedAnimBlocks.Length; i++)
				{
					superChargedAnimBlocks[i] = new int[_superChargedAnimBlocks[i].Length];
					for (int j = 0; j < _superChargedAnimBlocks[i].Length; j++)
					{
						superChargedAnimBlocks[i][j] = _superChargedAnimBlocks[i][j];
					}
				}

				superChargedAnimTime = 0f;
			}
			else
			{
				superChargedAnimTime = 1f;
			}

			FullBlockType = _blockType;
			// Any change of type drops objective status.
			isObjective = false;
			if (_blockType >= 3000)
			{
				_blockType -= 3000;
				SuperChargedBlockType = SuperChargedBlockTypeEnum.color;
			}
			else if (_blockType >= 2000)
			{
				_blockType -= 2000;
				SuperChargedBlockType = SuperChargedBlockTypeEnum.electro;
			}
			else if (_blockType >= 1000)
			{
				_blockType -= 1000;
				SuperChargedBlockType = SuperChargedBlockTypeEnum.bomb;
			}
			else
			{
				SuperChargedBlockType = SuperChargedBlockTypeEnum.none;
			}

			blockType = GameSettings.CurrentPuzzle.BlockTypeData[_blockType];
			blockType.NrOfBlocksInUse++;

			isEmpty = false;
		}

		/// <summary>
		/// Recomputes the target only when gridPosition differs from the cached cell. InPosition,
		/// Update and UpdatePosition read the field directly, so they see a new cell only after
		/// this getter has been read.
		/// </summary>
		public Vector2 WantedPosition
		{
			get
			{
				if (lastgridPosition.X != gridPosition.X || lastgridPosition.Y != gridPosition.Y)
				{
					lastgridPosition.X = gridPosition.X;
					lastgridPosition.Y = gridPosition.Y;
					wantedPosition = new Vector2(gridPosition.X * GameSettings.tileSize.X, gridPosition.Y * GameSettings.tileSize.Y);
				}
				return wantedPosition;
			}
		}

		/// <summary>
		/// Exact float equality. It holds after UpdatePosition snaps the block but can fail while
		/// Update's settle branch leaves it within 0.1.
		/// </summary>
		public bool InPosition()
		{
			if (Position.X == wantedPosition.X && Position.Y == wantedPosition.Y)
				return true;

			return false;
		}

		/// <summary>
		/// Returns 0 for an empty block or no travel, 1 while UpdatePosition is still moving the
		/// block, and 2 on the frame it arrives.
		/// </summary>
		public int Update(float elapsedTime)
		{
			if (isEmpty) return 0;

			// The gray-out runs only when there is no daily challenge or its objectiveVar is 5 or
			// less. Otherwise the block is kept at full color.
			if (GameSettings.winCondition == WinConditions.CollectColor)
			{
				if (GameSettings.Global.DailyChallangeData == null || GameSettings.Global.DailyChallangeData.objectiveVar <= 5)
				{
					if (updatesUntilNextGrayCheck <= 0 && GameSettings.CurrentMap.mapObjectiveBlockType != null && GameSettings.CurrentMap.mapObjectiveTotalAmount != null)
					{
						updatesUntilNextGrayCheck = 4;
						if (blockType != null)
						{
							grayOut = true;

							for (int i = 0; i < GameSettings.CurrentMap.mapObjectiveBlockType.Length; i++)
							{
								// A removable block is matched by its ExplodeAsType and an
								// unremovable one by its own type. The first match decides, and
								// the block stays colored if that objective still needs blocks or
								// the block is an objective.
								if (
									(blockType.CanBeRemoved && blockType.ExplodeAsType == GameSettings.CurrentMap.mapObjectiveBlockType[i])
									||
									(!blockType.CanBeRemoved && GameSettings.CurrentMap.mapObjectiveBlockType[i] == this.BlockType)
								)
								{
									if ((GameSettings.CurrentSavedPuzzle.MapObjectiveCurrentAmount[i] < GameSettings.CurrentMap.mapObjectiveTotalAmount[i]) || isObjective)
									{
										grayOut = false;
										break;
									}
									else
									{
										break;
									}
								}
							}
						}
					}
					else
					{
						updatesUntilNextGrayCheck--;
					}

					// At one unit per second, a fully gray block reaches full color in one second
					// and never goes past the 0 to 1 range.
					if (grayOut && ColorTransition > 0)
					{
						ColorTransition = MathHelper.Max(0, ColorTransition - elapsedTime);
					}
					else if (!grayOut && ColorTransition < 1)
					{
						ColorTransition = MathHelper.Min(1, ColorTransition + elapsedTime);
					}
				}
				else
				{
					ColorTransition = 1;
				}
			}
			blockType.NrOfBlocksInUse++;
			Vector2 scorePosition;
			// In CollectScore the particles are drawn to the board's horizontal center, a quarter
			// of the way down. Other modes use the meter position in unscaled coordinates,
			// corrected by the current transition offset.
			if (GameSettings.winCondition == WinConditions.CollectScore)
			{
				scorePosition = new Vector2(GameSettings.PuzzlePosition.X + GameSettings.tileSize.X *
				                            GameSettings.nrOfBlocks.X * 0.5f, GameSettings.PuzzlePosition.Y + GameSettings.tileSize.Y * GameSettings.nrOfBlocks.Y * 0.25f);
				explodeParticleEffect.Emitter.AttractorPosition = scorePosition;
			}
			else
			{
				explodeParticleEffect.Emitter.AttractorPosition = new Vector2(
					UISystem.level1Position[blockOrderIndex].X / GameSettings.Global.Scale - GameplayScreen.transitionXOffset,
					UISystem.level1Position[blockOrderIndex].Y / GameSettings.Global.Scale - GameplayScreen.transitionYOffset);
			}

			// blockInPlace is created only by Reset in Puzzle mode, so this path expects
			// CorrectPosition to be set only in that mode.
			if (CorrectPosition)
				if (!isMoving)
					if (blockType.Type != 0)
					{
						blockInPlace.Position = new Vector2(GameSettings.PuzzlePosition.X + Position.X + GameSettings.tileSize.X * 0.5f,
						                                    GameSettings.PuzzlePosition.Y + Position.Y + GameSettings.tileSize.Y * 0.5f);
						blockInPlace.Update(elapsedTime);
					}

			int res = 0;
			// Easing rate for this frame: 9, or 15 in LimitedMoves.
			float xyInc = 9f;
			bool dontSlideClose = false;
			if (GameSettings.gameMode == GameMode.LimitedMoves) xyInc = 15f;
			bool canSlideRow = false;
			bool canSlideCol = false;
			// Scans every drag slot. Any held drag through this block's row or column stops the
			// free slide. A selected column at this X enables horizontal settling, and a selected
			// row at this Y enables vertical settling.
			for (int i = 0; i < GameSettings.MaxSimDrags; i++)
			{
				if (GameSettings.isMouseDown[i])
				{
					if (GameSettings.selectedColumn[i] == gridPosition.X || GameSettings.selectedRow[i] == gridPosition.Y)
					{
						dontSlideClose = true;
					}
				}

				if (GameSettings.selectedColumn[i] == gridPosition.X)
				{
					canSlideRow = true;
				}

				if (GameSettings.selectedRow[i] == gridPosition.Y)
				{
					canSlideCol = true;
				}
			}

			// A moving block that no held drag touches travels through UpdatePosition. Otherwise
			// it settles on one axis without snapping or clearing isMoving.
			if (isMoving && !dontSlideClose)
			{
				res = UpdatePosition(elapsedTime);
			}
			else
				#region at position?
			{
				// Easing step of elapsedTime times rate times the remaining distance, with a 0.1
				// pixel dead zone. With dt 1/60 and rate 9, a 30 pixel gap moves 4.5 to the left
				// but (30 + 7) * 0.15 = 5.55 to the right.
				if (canSlideRow && !GameSettings.isSlidingRow && (Position.X - 0.1f > wantedPosition.X || Position.X + 0.1f < wantedPosition.X))
				{
					if (Position.X - 0.1f > wantedPosition.X)
					{
						Position.X -= elapsedTime * xyInc * (Position.X - wantedPosition.X);
					}
					else if (Position.X + 0.1f < wantedPosition.X)
					{
						Position.X += elapsedTime * xyInc * (wantedPosition.X - Position.X + 7f);
					}
				}
				else if (canSlideCol && !GameSettings.isSlidingColumn)
				{
					if (Position.Y - 0.1f > wantedPosition.Y || Position.Y + 0.1f < wantedPosition.Y)
					{
						if (Position.Y - 0.1f > wantedPosition.Y)
						{
							Position.Y -= elapsedTime * xyInc * (Position.Y - wantedPosition.Y);
						}
						else if (Position.Y + 0.1f < wantedPosition.Y)
						{
							Position.Y += elapsedTime * xyInc * (wantedPosition.Y - Position.Y + 7f);
						}
					}
				}
			}
			#endregion

			disolveParticleTime -= elapsedTime;

			return res;
		}

		public void UpdateEffects(float elapsedTime)
		{
			explodeParticleEffect.Update(elapsedTime);
		}

		/// <summary>
		/// Caps a frame longer than 0.1 s at 0.09 to limit the step size. It closes X before Y
		/// using the same easing as Update, and once both axes are within 0.1 it snaps exactly,
		/// clears isMoving and returns 2.
		/// </summary>
		private int UpdatePosition(float elapsedTime)
		{
			int res = 1;
			float xyInc = 9f;
			if (GameSettings.gameMode == GameMode.LimitedMoves) xyInc = 15f;

			if (elapsedTime > 0.1f)
			{
				elapsedTime = 0.09f;
			}

			if (Position.X - 0.1f > wantedPosition.X)
			{
				Position.X -= elapsedTime * xyInc * (Position.X - wantedPosition.X);
			}
			else if (Position.X + 0.1f < wantedPosition.X)
			{
				Position.X += elapsedTime * xyInc * (wantedPosition.X - Position.X + 7f);
			}
			else
				if (Position.Y - 0.1f > wantedPosition.Y)
				{
					Position.Y -= elapsedTime * xyInc * (Position.Y - wantedPosition.Y);
				}
				else if (Position.Y + 0.1f < wantedPosition.Y)
				{
					Position.Y += elapsedTime * xyInc * (wantedPosition.Y - Position.Y + 7f);
				}
				else
					if (Position.X != wantedPosition.X || Position.Y != wantedPosition.Y)
					{
						Position = new Vector2(wantedPosition.X, wantedPosition.Y);
						isMoving = false;
						res = 2;
					}
					else
					{
						isMoving = false;
						res = 2;
					}

			return res;
		}

		/// <summary>
		/// Kept apart from Draw so the caller can draw every block's particles in a separate pass.
		/// </summary>
		public void DrawParticles(SpriteBatch spriteBatch, float elapsedTime)
		{
			explodeParticleEffect.Draw(elapsedTime, spriteBatch);
		}

		/// <summary>
		/// An animated type that is fading draws its fade frame first and then the main frame on
		/// top at AnimAlpha, blending the two.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch, float elapsedTime, float transitionXOffset, float transitionYOffset)
		{
			if (blockType.isAnimated && blockType.useAnimFade && blockType.AnimAlpha < 1)
			{
				DrawBlock(spriteBatch, elapsedTime, Position,
				          gridPosition, blockType.SourceRectangle_fade, transitionXOffset, transitionYOffset, color);
				DrawBlock(spriteBatch, elapsedTime, Position,
				          gridPosition, blockType.SourceRectangle, transitionXOffset, transitionYOffset, color * blockType.AnimAlpha);
			}
			else
			{
				DrawBlock(spriteBatch, elapsedTime, Position,
				          gridPosition, blockType.SourceRectangle, transitionXOffset, transitionYOffset, color);
			}
		}

		/// <summary>
		/// pos is an unscaled offset inside the board. A tile that hangs past a board edge is drawn
		/// twice: the overhang wraps to the opposite edge and the rest is drawn in place. Every
		/// draw converts to screen as (pos + PuzzlePosition) * Scale plus the transition offsets.
		/// </summary>
		private void DrawBlock(SpriteBatch spriteBatch, float elapsedTime, Vector2 pos, Vector2 gPos, Rectangle sourceRectangle, float transitionXOffset, float transitionYOffset, Color color)
		{
			if (GameSettings.winCondition == WinConditions.CollectColor)
			{
				if (ColorTransition < 1f)
				{
					// In CollectColor the tile fades from 70% of the block's base color to the
					// full color as ColorTransition rises.
					color = Color.Lerp(new Color((byte)(this.color.R * 0.7f), (byte)(this.color.G * 0.7f), (byte)(this.color.B * 0.7f)), this.color, ColorTransition);
				}
			}

			selectionScale = 1f;

			bool hasDisappeared = false;
			bool hasDisappearedVertically = false;

			// A held block draws at 1.2 scale, shifted back by a tenth of a tile to stay centered.
			// With 64 pixel tiles it grows 12.8 pixels and moves 6.4.
			for (int i = 0; i < GameSettings.MaxSimDrags; i++)
			{
				if (GameSettings.selectedBlock[i].Y == gPos.Y && GameSettings.selectedBlock[i].X == gPos.X && GameSettings.isMouseDown[i])
				{
					selectionScale = 1.2f;
					pos.X += GameSettings.tileSize.X - GameSettings.tileSize.X * 1.1f;
					pos.Y += GameSettings.tileSize.Y - GameSettings.tileSize.Y * 1.1f;
				}
			}

			Rectangle base_selectionRectangle = sourceRectangle;

			additive_srcRec2 = Rectangle.Empty;

			// The DirectHit hint pulses between 0.96 and 1.04 scale, offset by half the growth so
			// it stays centered. It is skipped while the block is held.
			if (GameSettings.gameMode == GameMode.DirectHit && Blocks.ShowNextMoveTime < 0f && Blocks.PossibleNextMove.X == gridPosition.X && Blocks.PossibleNextMove.Y == gridPosition.Y && selectionScale == 1f)
			{
				float sinWaveNormalized = (float)Math.Sin(Blocks.NextMoveAnimTime * 3f);
				selectionScale = 1f + sinWaveNormalized * 0.04f;
				pos.X += GameSettings.tileSize.X - GameSettings.tileSize.X * (1f + (selectionScale - 1f) * 0.5f);
				pos.Y += GameSettings.tileSize.Y - GameSettings.tileSize.Y * (1f + (selectionScale - 1f) * 0.5f);
			}

			// Each row gets a window of 1 / (rows + 1) in which its scale rises and falls. With 8
			// rows the window is about 0.111, so row 2 peaks at a scale of about 1.111 when the
			// time is 0.333.
			if (selectionScale == 1f && Blocks.InactiveAnimTime > 0)
			{
				float perRow = 1f / ((float)GameSettings.nrOfBlocks.Y + 1);
				float rowWaveProgress = MathHelper.Clamp(Blocks.InactiveAnimTime - perRow * gridPosition.Y, 0, perRow * 2f);

				if (rowWaveProgress > perRow)
				{
					rowWaveProgress = perRow - (rowWaveProgress - perRow);
				}

				if (rowWaveProgress > 0)
				{
					selectionScale = 1f + rowWaveProgress * 1f;
					pos.X += GameSettings.tileSize.X - GameSettings.tileSize.X * (1f + (selectionScale - 1f) * 0.5f);
					pos.Y += GameSettings.tileSize.Y - GameSettings.tileSize.Y * (1f + (selectionScale - 1f) * 0.5f);
				}
			}

			// horizontal
			if (pos.X < (GameSettings.tileSize.X - GameSettings.tileSize.X) * 0.5f)
			{
				if (!((int)pos.X == (int)(GameSettings.tileSize.X - GameSettings.tileSize.X * 1.1f) && selectionScale > 1f))       // not completely hidden, when one block is visible greater halfway then in selection in truth it is partially hidden in rendering, and we interpret it as completely hidden
				{
					// The overhang is drawn at the right edge. With 64 pixel tiles, 8 columns and
					// pos.X of -20, the leftmost 20 source pixels land at x 492. The main piece
					// then starts 20 pixels into the source with width 44 at x 0.
					int oldSourceX = sourceRectangle.X - (int)pos.X;
					int oldSourceW = sourceRectangle.Width + (int)pos.X;
					float oldY = pos.Y;

					sourceRectangle.Width = -(int)(pos.X / selectionScale);
					pos.X = pos.X + GameSettings.tileSize.X * GameSettings.nrOfBlocks.X;
					pos.X = (pos.X + GameSettings.PuzzlePosition.X) * GameSettings.Global.Scale;
					pos.Y = (pos.Y + GameSettings.PuzzlePosition.Y) * GameSettings.Global.Scale;

					if (transitionXOffset != 0f || transitionYOffset != 0f)
					{
						pos.X += transitionXOffset;
						pos.Y += transitionYOffset;
					}

					additive_pos2 = pos;
					additive_srcRec2 = sourceRectangle;

					spriteBatch.Draw(
						GameSettings.CurrentPuzzle.Texture,
						pos,
						sourceRectangle,
						color, 0, Vector2.Zero, GameSettings.Global.Scale * selectionScale, SpriteEffects.None, 0);

					// A tile showing less than 95% of its width in place counts as dissolving at
					// the edge.
					if (oldSourceW < GameSettings.tileSize.X * 0.95f)
					{
						hasDisappeared = true;
					}

					sourceRectangle.X = oldSourceX;
					sourceRectangle.Width = oldSourceW;
					pos.X = 0;
					pos.Y = oldY;
				}
			}
			else if (pos.X > GameSettings.tileSize.X * (GameSettings.nrOfBlocks.X - 2) + GameSettings.tileSize.X)
			{
				int oldX = (int)pos.X;
				int oldSourceX = sourceRectangle.X;
				int oldSourceW = sourceRectangle.Width - (int)(pos.X - GameSettings.tileSize.X * (GameSettings.nrOfBlocks.X - 1));
				float oldY = pos.Y;

				sourceRectangle.X = sourceRectangle.X - (int)(pos.X - GameSettings.tileSize.X * GameSettings.nrOfBlocks.X);

				sourceRectangle.Width = (int)(pos.X - GameSettings.tileSize.X * (GameSettings.nrOfBlocks.X - 1));
				pos.X = 0;
				pos.X = (pos.X + GameSettings.PuzzlePosition.X) * GameSettings.Global.Scale;
				pos.Y = (pos.Y + GameSettings.PuzzlePosition.Y) * GameSettings.Global.Scale;

				if (transitionXOffset != 0f || transitionYOffset != 0f)
				{
					pos.X += transitionXOffset;
					pos.Y += transitionYOffset;
				}

				additive_pos2 = pos;
				additive_srcRec2 = sourceRectangle;

				spriteBatch.Draw(
					GameSettings.CurrentPuzzle.Texture,
					pos,
					sourceRectangle,
					color, 0, Vector2.Zero, GameSettings.Global.Scale * selectionScale, SpriteEffects.None, 0);

				if (oldSourceW < GameSettings.tileSize.X * 0.95f * selectionScale)
				{
					hasDisappeared = true;
				}

				sourceRectangle.X = oldSourceX;
				// The remaining width is divided by the scale because the main piece is drawn
				// scaled.
				if (selectionScale > 0f)
				{
					sourceRectangle.Width = (int)(oldSourceW / selectionScale);
				}
				else
				{
					sourceRectangle.Width = oldSourceW;
				}

				pos.X = oldX;
				pos.Y = oldY;
			}

			// vertical
			if (pos.Y < 0)
			{
				if (!((int)pos.Y == (int)(GameSettings.tileSize.Y - GameSettings.tileSize.Y * 1.1f) && selectionScale > 1f)) // not completely hidden, when one block is visible greater halfway then in selection in truth it is partially hidden in rendering, and we interpret it as completely hidden
				{
					int oldSourceY = sourceRectangle.Y - (int)pos.Y;
					int oldSourceH = sourceRectangle.Height + (int)pos.Y;
					float oldX = pos.X;

					sourceRectangle.Height = -(int)(pos.Y / selectionScale);
					pos.Y += GameSettings.tileSize.Y * GameSettings.nrOfBlocks.Y;
					pos.X = (pos.X + GameSettings.PuzzlePosition.X) * GameSettings.Global.Scale;
					pos.Y = (pos.Y + GameSettings.PuzzlePosition.Y) * GameSettings.Global.Scale;

					if (transitionXOffset != 0f || transitionYOffset != 0f)
					{
						pos.X += transitionXOffset;
						pos.Y += transitionYOffset;
					}

					additive_pos2 = pos;
					additive_srcRec2 = sourceRectangle;

					spriteBatch.Draw(
						GameSettings.CurrentPuzzle.Texture,
						pos,
						sourceRectangle,
						color, 0, Vector2.Zero, GameSettings.Global.Scale * selectionScale, SpriteEffects.None, 0);

					if (oldSourceH < GameSettings.tileSize.Y * 0.95f)
					{
						hasDisappearedVertically = true;
					}

					sourceRectangle.Y = oldSourceY;
					sourceRectangle.Height = oldSourceH;
					pos.Y = 0f;
					pos.X = oldX;
				}
			}
			else if (pos.Y > GameSettings.tileSize.Y * (GameSettings.nrOfBlocks.Y - 2) + GameSettings.tileSize.Y)
			{
				int oldY = (int)pos.Y;
				int oldSourceY = sourceRectangle.Y;
				int oldSourceH = sourceRectangle.Height - (int)(pos.Y - GameSettings.tileSize.Y * (GameSettings.nrOfBlocks.Y - 1));
				float oldX = pos.X;

				sourceRectangle.Y = sourceRectangle.Y - (int)(pos.Y - GameSettings.tileSize.Y * GameSettings.nrOfBlocks.Y);

				sourceRectangle.Height = (int)(pos.Y - GameSettings.tileSize.Y * (GameSettings.nrOfBlocks.Y - 1));
				pos.Y = 0;
				pos.X = (pos.X + GameSettings.PuzzlePosition.X) * GameSettings.Global.Scale;
				pos.Y = (pos.Y + GameSettings.PuzzlePosition.Y) * GameSettings.Global.Scale;

				if (transitionXOffset != 0f || transitionYOffset != 0f)
				{
					pos.X += transitionXOffset;
					pos.Y += transitionYOffset;
				}

				additive_pos2 = pos;
				additive_srcRec2 = sourceRectangle;

				spriteBatch.Draw(
					GameSettings.CurrentPuzzle.Texture,
					pos,
					sourceRectangle,
					color, 0, Vector2.Zero, GameSettings.Global.Scale * selectionScale, SpriteEffects.None, 0);

				if (oldSourceH < GameSettings.tileSize.Y * 0.95f * selectionScale)
				{
					hasDisappearedVertically = true;
				}

				sourceRectangle.Y = oldSourceY;
				if (selectionScale > 0f)
				{
					sourceRectangle.Height = (int)(oldSourceH / selectionScale);
				}
				else
				{
					sourceRectangle.Height = oldSourceH;
				}

				pos.X = oldX;
				pos.Y = oldY;
			}

			// main
			pos.X = (pos.X + GameSettings.PuzzlePosition.X) * GameSettings.Global.Scale;
			pos.Y = (pos.Y + GameSettings.PuzzlePosition.Y) * GameSettings.Global.Scale;

			if (transitionXOffset != 0f || transitionYOffset != 0f)
			{
				pos.X += transitionXOffset;
				pos.Y += transitionYOffset;
			}

			// While the tile dissolves sideways, dust is spawned at both side edges at this row,
			// two per burst while held and at most once every 0.08 s. One spark per edge is added
			// every frame, aimed inward at +90 and -90.
			if (hasDisappeared)
			{
				int dustsToAdd = selectionScale > 1f ? 2 : 1;
				if (disolveParticleTime <= 0f)
				{
					for (int i = 0; i < dustsToAdd; ++i)
					{
						float shiftVertically = selectionScale > 1f ? RandomMath.RandomBetween(-(GameSettings.tileSize.Y * selectionScale - GameSettings.tileSize.Y) * 0.5f, (GameSettings.tileSize.Y * selectionScale - GameSettings.tileSize.Y) * 0.5f) : 0f;
						SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.DissolveLeft).AddParticle(
							new Vector3(GameSettings.PuzzlePosition.X, pos.Y / GameSettings.Global.Scale + GameSettings.tileSize.Y * 0.5f * selectionScale + shiftVertically, 0f), Vector3.Zero);
						SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.DissolveRight).AddParticle(
							new Vector3(GameSettings.PuzzlePosition.X + GameSettings.tileSize.X * GameSettings.nrOfBlocks.X, pos.Y / GameSettings.Global.Scale + GameSettings.tileSize.Y * 0.5f * selectionScale + shiftVertically, 0f), Vector3.Zero);
					}
					disolveParticleTime = 0.08f;
				}

				var sparks = SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.DissolveParticles);
				for (int i = 0; i < 1; ++i)
				{
					sparks.AddParticle(
						new Vector3(GameSettings.PuzzlePosition.X, pos.Y / GameSettings.Global.Scale + RandomMath.RandomBetween(GameSettings.tileSize.Y * selectionScale * 0.1f, GameSettings.tileSize.Y * selectionScale * 0.8f), 0f), new Vector3(90f, 0, 0));
				}

				for (int i = 0; i < 1; ++i)
				{
					sparks.AddParticle(
						new Vector3(GameSettings.PuzzlePosition.X + GameSettings.tileSize.X * GameSettings.nrOfBlocks.X, pos.Y / GameSettings.Global.Scale + RandomMath.RandomBetween(GameSettings.tileSize.Y * selectionScale * 0.1f, GameSettings.tileSize.Y * selectionScale * 0.8f), 0f), new Vector3(-90f, 0, 0));
				}
			}
			else
				if (hasDisappearedVertically)
				{
					int dustsToAdd = selectionScale > 1f ? 2 : 1;
					if (disolveParticleTime <= 0f)
					{
						for (int i = 0; i < dustsToAdd; ++i)
						{
							float shiftHorizontally = selectionScale > 1f ? RandomMath.RandomBetween(-(GameSettings.tileSize.X * selectionScale - GameSettings.tileSize.X) * 0.5f, (GameSettings.tileSize.X * selectionScale - GameSettings.tileSize.X) * 0.5f) : 0f;
							SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.DissolveTop).AddParticle(
								new Vector3(pos.X / GameSettings.Global.Scale + GameSettings.tileSize.X * 0.5f * selectionScale + shiftHorizontally, GameSettings.PuzzlePosition.Y, 0f), Vector3.Zero);
							SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.DissolveBottom).AddParticle(
								new Vector3(pos.X / GameSettings.Global.Scale + GameSettings.tileSize.X * 0.5f * selectionScale + shiftHorizontally, GameSettings.PuzzlePosition.Y + GameSettings.tileSize.Y * GameSettings.nrOfBlocks.Y, 0f), Vector3.Zero);
						}
						disolveParticleTime = 0.08f;
					}

					var sparks = SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.DissolveParticles);
					for (int i = 0; i < 1; ++i)
					{
						sparks.AddParticle(
							new Vector3(pos.X / GameSettings.Global.Scale + RandomMath.RandomBetween(GameSettings.tileSize.X * selectionScale * 0.1f, GameSettings.tileSize.X * selectionScale * 0.8f), GameSettings.PuzzlePosition.Y, 0f), new Vector3(0, 90f, 0f));
					}

					for (int i = 0; i < 1; ++i)
					{
						sparks.AddParticle(
							new Vector3(pos.X / GameSettings.Global.Scale + RandomMath.RandomBetween(GameSettings.tileSize.X * selectionScale * 0.1f, GameSettings.tileSize.X * selectionScale * 0.8f), GameSettings.PuzzlePosition.Y + GameSettings.tileSize.Y * GameSettings.nrOfBlocks.Y, 0f), new Vector3(0f, -90f, 0f));
					}
				}

			spriteBatch.Draw(
				GameSettings.CurrentPuzzle.Texture,
				pos,
				sourceRectangle,
				color, 0, Vector2.Zero, GameSettings.Global.Scale * selectionScale, SpriteEffects.None, 0);

			// Draws the star from the object texture over each piece. Source offsets are scaled by
			// widthRatio and the draw by its inverse, so a 128 pixel star on a 64 pixel tile uses
			// ratios 2 and 0.5 and covers the tile exactly.
			if (GameSettings.winCondition == WinConditions.CollectStars && isObjective)
			{
				float widthRatio, inverseWidthRatio;
				widthRatio = (float)star_sourceRectangle.Width / (float)base_selectionRectangle.Width;
				inverseWidthRatio = (float)base_selectionRectangle.Width / (float)star_sourceRectangle.Width;
				Vector2 currentDraw = additive_pos2;
				Rectangle currentSourceRectangle = sourceRectangle;
				// The star is drawn on the recorded wrapped piece only when its rectangle differs
				// from the full tile rectangle.
				if (additive_srcRec2.Width != base_selectionRectangle.Width || additive_srcRec2.Height != base_selectionRectangle.Height)
				{
					currentSourceRectangle.Width = (int)(additive_srcRec2.Width * widthRatio);
					currentSourceRectangle.Height = (int)(additive_srcRec2.Height * widthRatio);
					currentSourceRectangle.X = (int)(star_sourceRectangle.X + (additive_srcRec2.X - base_selectionRectangle.X) * widthRatio);
					currentSourceRectangle.Y = (int)(star_sourceRectangle.Y + (additive_srcRec2.Y - base_selectionRectangle.Y) * widthRatio);

					spriteBatch.Draw(
						GameSettings.ObjectMaterial.Texture,
						currentDraw,
						currentSourceRectangle,
						color, 0, Vector2.Zero, GameSettings.Global.Scale * selectionScale * inverseWidthRatio, SpriteEffects.None, 0);
				}
				currentDraw = pos;
				currentSourceRectangle.Width = (int)(sourceRectangle.Width * widthRatio);
				currentSourceRectangle.Height = (int)(sourceRectangle.Height * widthRatio);
				currentSourceRectangle.X = (int)(star_sourceRectangle.X + (sourceRectangle.X - base_selectionRectangle.X) * widthRatio);
				currentSourceRectangle.Y = (int)(star_sourceRectangle.Y + (sourceRectangle.Y - base_selectionRectangle.Y) * widthRatio);

				spriteBatch.Draw(
					GameSettings.ObjectMaterial.Texture,
					currentDraw,
					currentSourceRectangle,
					color, 0, Vector2.Zero, GameSettings.Global.Scale * selectionScale * inverseWidthRatio, SpriteEffects.None, 0);
			}

			// During the first half of the animation, copies of this tile slide from each listed
			// cell to this one at lerp factor time * 2, so they are halfway there at 0.25.
			if (SuperChargedBlockType != SuperChargedBlockTypeEnum.none)
			{
				superChargedAnimTime = Math.Min(1f, superChargedAnimTime + elapsedTime);

				if (superChargedAnimTime <= 0.5f)
				{
					if (superChargedAnimBlocks != null)
					{
						foreach (int[] blockPos in superChargedAnimBlocks)
						{
							Vector2 to = new Vector2(gridPosition.X * GameSettings.tileSize.X, gridPosition.Y * GameSettings.tileSize.Y);
							to.X = (to.X + GameSettings.PuzzlePosition.X) * GameSettings.Global.Scale;
							to.Y = (to.Y + GameSettings.PuzzlePosition.Y) * GameSettings.Global.Scale;
							Vector2 from = new Vector2(blockPos[0] * GameSettings.tileSize.X, blockPos[1] * GameSettings.tileSize.Y);
							from.X = (from.X + GameSettings.PuzzlePosition.X) * GameSettings.Global.Scale;
							from.Y = (from.Y + GameSettings.PuzzlePosition.Y) * GameSettings.Global.Scale;
							Vector2 lerpPos = Vector2.Lerp(from, to, superChargedAnimTime * 2f);

							spriteBatch.Draw(
								GameSettings.CurrentPuzzle.Texture,
								lerpPos,
								base_selectionRectangle,
								color, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
						}
					}
				}
				else
				{
					// During the second half, the super-charge icon fades in with alpha diff,
					// which rises from 0 at time 0.5 to 1 at time 1. The slide list is dropped at
					// this point.
					if (superChargedAnimBlocks != null)
					{
						superChargedAnimBlocks = null;
					}

					float diff = (superChargedAnimTime - 0.5f) * 2f;

					// A color super-charge overwrites the stored tint, so it persists after this
					// draw.
					if (SuperChargedBlockType == SuperChargedBlockTypeEnum.color)
					{
						color = RemovedBlocks.ColorForBlockType(this.BlockType);
					}

					Rectangle rec = GameSettings.ObjectMaterial.Tiles[SuperChargedBlockTileIndex[(int)SuperChargedBlockType - 1]].SourceRectangle;

					additive_pos1 = pos;
					additive_srcRec1 = rec;

					// The batch is switched to immediate additive blending for the icon and then
					// restarted as Deferred with AlphaBlend. Whatever batch settings the caller
					// began with are replaced from here on.
					spriteBatch.End();
					spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, null, null, null, null);

					// For a split tile, the wrapped piece's offset is mapped into the icon
					// rectangle, its size is scaled by the icon-to-tile ratio, and the icon is
					// centered in the tile. The 3 pixel trims at the seam side keep the two halves
					// from overlapping.
					if (additive_srcRec2.Width > 0 || additive_srcRec2.Height > 0)
					{
						bool hasDisappearedX = additive_srcRec2.X - base_selectionRectangle.X > 0;
						bool hasDisappearedY = additive_srcRec2.Y - base_selectionRectangle.Y > 0;

						additive_srcRec2.X = rec.X + (additive_srcRec2.X - base_selectionRectangle.X);
						additive_srcRec2.Y = rec.Y + (additive_srcRec2.Y - base_selectionRectangle.Y);
						additive_srcRec2.Width = (int)((float)additive_srcRec2.Width / (float)GameSettings.tileSize.X * rec.Width);
						additive_srcRec2.Height = (int)((float)additive_srcRec2.Height / (float)GameSettings.tileSize.Y * rec.Height);
						additive_pos2.X += (GameSettings.tileSize.X - (float)rec.Width) * GameSettings.Global.Scale * selectionScale * 0.5f;
						additive_pos2.Y += (GameSettings.tileSize.Y - (float)rec.Height) * GameSettings.Global.Scale * selectionScale * 0.5f;

						additive_srcRec1 = additive_srcRec2;

						if (additive_srcRec2.Width < rec.Width && hasDisappearedX)
						{
							additive_srcRec2.Width -= 3;
							additive_srcRec2.X += 3;
							additive_pos2.X += 3;
						}

						if (additive_srcRec2.Height < rec.Height && hasDisappearedY)
						{
							additive_srcRec2.Height -= 3;
							additive_srcRec2.Y += 3;
							additive_pos2.Y += 3;
						}

						spriteBatch.Draw(GameSettings.ObjectMaterial.Texture,
						                 additive_pos2, additive_srcRec2,
						                 color * diff, 0, Vector2.Zero, GameSettings.Global.Scale * selectionScale, SpriteEffects.None, 0);

						// The main icon piece takes the part of the icon width and height that the
						// wrapped piece did not use, with a matching 3 pixel seam trim. When held,
						// it is narrowed further by the extra scale.
						additive_srcRec2 = additive_srcRec1;
						additive_srcRec1 = rec;
						additive_srcRec1.X = rec.X + (sourceRectangle.X - base_selectionRectangle.X);
						additive_srcRec1.Y = rec.Y + (sourceRectangle.Y - base_selectionRectangle.Y);

						if (additive_srcRec2.Width < rec.Width)
						{
							additive_srcRec1.Width = rec.Width - additive_srcRec2.Width;

							if (!hasDisappearedX)
							{
								additive_srcRec1.Width -= 3;
								additive_srcRec1.X += 3;
								additive_pos1.X += 3;
							}
							else
							{
								if (selectionScale > 1f)
								{
									additive_srcRec1.Width -= (int)((float)rec.Width * (selectionScale - 1f));
								}
							}
						}

						if (additive_srcRec2.Height < rec.Height)
						{
							additive_srcRec1.Height = rec.Height - additive_srcRec2.Height;

							if (!hasDisappearedY)
							{
								additive_srcRec1.Height -= 3;
								additive_srcRec1.Y += 3;
								additive_pos1.Y += 3;
							}
							else
							{
								if (selectionScale > 1f)
								{
									additive_srcRec1.Height -= (int)((float)rec.Height * (selectionScale - 1f));
								}
							}
						}
					}

					// Centers the icon's main piece within the tile before drawing it.
					additive_pos1.X += (GameSettings.tileSize.X - (float)rec.Width) * GameSettings.Global.Scale * selectionScale * 0.5f;
					additive_pos1.Y += (GameSettings.tileSize.Y - (float)rec.Height) * GameSettings.Global.Scale * selectionScale * 0.5f;

					spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, additive_pos1, additive_srcRec1, color * diff, 0, Vector2.Zero, GameSettings.Global.Scale * selectionScale, SpriteEffects.None, 0);

					spriteBatch.End();
					spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null);
				}
			}

			// The hint arrow shows for the first 7 units of every 30, fading in over the first
			// unit and out over the last. For example, a remainder of 0.5 or 6.5 gives alpha 0.5,
			// and 3 gives alpha 1.
			if (GameSettings.gameMode == GameMode.DirectHit)
			{
				float remainder = Math.Abs(Blocks.ShowNextMoveTime % 30f);
				float arrowShowTime = 7f;
				if (Blocks.ShowNextMoveTime < 0f && Blocks.PossibleNextMove.X == gridPosition.X && Blocks.PossibleNextMove.Y == gridPosition.Y && remainder < arrowShowTime)
				{
					// The arrow bobs by up to 10 scaled pixels and is drawn rotated 90 degrees
					// around the right-middle of its source, at 0.6 scale.
					float mult = (float)Math.Sin(Blocks.NextMoveAnimTime * 3f) * 10f * GameSettings.Global.Scale;
					pos.X += GameSettings.tileSize.X * 0.5f * GameSettings.Global.Scale;
					pos.Y += GameSettings.tileSize.Y * 0.5f * GameSettings.Global.Scale - 10f * GameSettings.Global.Scale + mult;
					float lerper = remainder < arrowShowTime - 1 ? Math.Min(1f, remainder) : arrowShowTime - remainder;
					spriteBatch.Draw(
						GameSettings.Global.MenuMaterial.Texture,
						pos,
						Blocks.PossibleNextMoveArrowSourceRectangle,
						Color.White * lerper, (float)Math.PI * 0.5f, new Vector2(Blocks.PossibleNextMoveArrowSourceRectangle.Width * 1f, Blocks.PossibleNextMoveArrowSourceRectangle.Height * 0.5f), GameSettings.Global.Scale * 0.6f, SpriteEffects.None, 0);
				}
			}
		}
	}
}
