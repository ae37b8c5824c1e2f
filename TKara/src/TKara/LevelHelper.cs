/*
 * Works out level-based tuning from the shared static state in GameSettings: block spawn weights,
 * which block types are unlocked, lock counts, time and move budgets, point rates and a progress
 * fraction. Most methods branch on GameSettings.gameMode, winCondition, currentLevel and
 * Global.CampaignMode. Several write back into GameSettings (timer, movesLeft, lockMaxAmount,
 * newBlocks, nextBlock) or into the current puzzle's BlockTypeData. UnlockedBlocksForLevel returns
 * the level-up block, pattern and texts through ref parameters and builds previews with
 * GetBlockPattern and GetLockPattern. Grouping levels into major levels depends on the mutable
 * MajorLevelUp field, which both level conversions read.
 */
using System;
using System.Collections.Generic;

namespace TKara
{
	/// <summary>
	/// Has only static members, so no instance of this struct carries any state.
	/// </summary>
	internal struct LevelHelper
	{
		/// <summary>
		/// Writes spawn weights into GameSettings.CurrentPuzzle.BlockTypeData for the current level
		/// and mode. Campaign mode sets types 0 to 7 to 200 and stops there. Other modes zero a
		/// fixed set of types, apply a per-mode base, then walk ascending level thresholds, each
		/// overwriting entries set earlier. The highest threshold that touches a type decides its
		/// final weight. Example, Survival at level 6: types 0 to 3 become 150, then 0 to 4 become
		/// 118, type 0 becomes 128 and type 7 becomes 25, while types 5 and 6 keep the base 200.
		/// </summary>
		public static void SetBlockChanceFactors()
		{
			// The level is read once, so every threshold below tests the same value.
			int level = GameSettings.currentLevel;
			if (GameSettings.Global.CampaignMode)
			{
				for (int i = 0; i < 8; i++)
				{
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 200);
				}
				return;
			}

			// No later step in this method sets any of these types again, so outside campaign mode
			// they stay at weight 0.
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(13, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(14, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(15, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(18, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(19, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(20, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(21, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(22, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(31, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(13, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(14, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(15, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(18, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(19, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(20, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(21, 0);
			GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(22, 0);

			// Non-DirectHit modes start types 0 to 6 at 200. DirectHit gives types 0 to 2 three
			// times the weight of types 3 to 5 and leaves type 6 alone here and in its later
			// ladder.
			if (GameSettings.gameMode != GameMode.DirectHit)
			{
				for (int i = 0; i < 7; i++)
				{
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 200);
				}
			}
			else
			{
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 300);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(1, 300);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(2, 300);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(3, 100);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(4, 100);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(5, 100);
			}

			// Survival base weights for types beyond the first seven. The level ladder below
			// raises some of them later.
			if (GameSettings.gameMode == GameMode.Survival)
			{
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(7, 15);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(17, 10);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(8, 7);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(12, 5);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(9, 90);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(10, 6);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(16, 5);
				GameSettings.CurrentPuzzle.BlockTypeData.SetMaxAmount(16, 2);
			}
			// Same types as the Survival base, with lower weights for types 7, 17, 8 and 10.
			if (GameSettings.gameMode == GameMode.LimitedMoves)
			{
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(7, 12);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(17, 9);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(8, 5);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(12, 5);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(9, 90);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(10, 5);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(16, 5);
				GameSettings.CurrentPuzzle.BlockTypeData.SetMaxAmount(16, 2);
			}

			if (GameSettings.gameMode == GameMode.Survival)
			{
				// Each threshold widens the set of types that share one weight and lowers that
				// weight. Type 0 usually ends a little above the rest.
				if (level >= 2)
				{
					for (int i = 0; i < 4; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 150);
					}
				}
				if (level >= 5)
				{
					for (int i = 0; i < 5; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 118);
					}
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 128);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(7, 25);
				}
				if (level >= 7)
				{
					for (int i = 0; i < 6; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 96);
					}
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 115);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(17, 12);
				}
				if (level >= 9)
				{
					for (int i = 0; i < 7; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 84);
					}
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 96);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(8, 9);
				}
				if (level >= 10)
				{
					for (int i = 0; i < 7; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 82);
					}
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(2, 100);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 90);
				}
				if (level >= 11)
				{
					for (int i = 0; i < 7; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 68);
					}
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(2, 90);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 90);
				}
				if (level >= 12)
				{
					for (int i = 0; i < 7; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 66);
					}
					// From level 12, type 9 drops from the base 90 to 80 and type 12 rises from 5
					// to 8.
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(9, 80);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(2, 110);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 80);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(12, 8);
				}
				if (level >= 13)
				{
					for (int i = 0; i < 7; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 65);
					}
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(9, 70);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(2, 100);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 70);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(4, 100);
				}
				if (level >= 15)
				{
					// Every threshold block above applies cumulatively, so a higher level
					// overwrites what a lower one set and the blocks must stay in ascending order.
					// Here k = (int)((level - 12) * 0.5) rises by one every two levels: level 15 gives
					// k 1 and factor 50, level 20 gives k 4 and 65, and the cap of 80 is reached at
					// level 26.
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(7, Math.Min(45 + 5 * (int)((float)(level - 12) * 0.5f), 80));
					// Same step k: level 15 gives 25, and the cap of 60 is reached at k 8, level 28.
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(8, Math.Min(20 + 5 * (int)((float)(level - 12) * 0.5f), 60));
					// Same step k: level 15 gives 12, and the cap of 40 is reached only at k 15, level
					// 42.
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(16, Math.Min(10 + 2 * (int)((float)(level - 12) * 0.5f), 40));
					return;
				}
			}
			else if (GameSettings.gameMode == GameMode.LimitedMoves)
			{
				// Mirrors the Survival ladder with three differences: type 7 gets 20 at level 5,
				// type 8 gets 10 at level 9, and type 12 gets 10 at level 12.
				if (level >= 2)
				{
					for (int i = 0; i < 4; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 150);
					}
				}
				if (level >= 5)
				{
					for (int i = 0; i < 5; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 118);
					}
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 128);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(7, 20);
				}
				if (level >= 7)
				{
					for (int i = 0; i < 6; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 96);
					}
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 115);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(17, 12);
				}
				if (level >= 9)
				{
					for (int i = 0; i < 7; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 84);
					}
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 96);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(8, 10);
				}
				if (level >= 10)
				{
					for (int i = 0; i < 7; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 82);
					}
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(2, 100);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 90);
				}
				if (level >= 11)
				{
					for (int i = 0; i < 7; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 68);
					}
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(2, 90);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 90);
				}
				if (level >= 12)
				{
					for (int i = 0; i < 7; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 66);
					}
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(9, 80);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(2, 110);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 80);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(12, 10);
				}
				if (level >= 13)
				{
					for (int i = 0; i < 7; i++)
					{
						GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(i, 65);
					}
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(9, 70);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(2, 100);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 70);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(4, 100);
				}
				if (level >= 15)
				{
					// Same step k as in Survival. Level 16 gives k 2, so the weights are 55, 30
					// and 14.
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(7, Math.Min(45 + 5 * (int)((float)(level - 12) * 0.5f), 80));
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(8, Math.Min(20 + 5 * (int)((float)(level - 12) * 0.5f), 60));
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(16, Math.Min(10 + 2 * (int)((float)(level - 12) * 0.5f), 40));
					return;
				}
			}
			else if (GameSettings.gameMode == GameMode.DirectHit)
			{
				// DirectHit only adjusts types 0 to 5. Type 4 stays at its base 100 until level 9,
				// and type 5 first moves off 100, to 200, at level 17.
				if (level >= 5)
				{
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 275);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(1, 275);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(2, 275);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(3, 275);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(4, 100);
				}
				if (level >= 9)
				{
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 240);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(1, 240);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(2, 240);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(3, 240);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(4, 240);
				}
				if (level >= 13)
				{
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 220);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(1, 220);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(2, 220);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(3, 220);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(4, 220);
				}
				if (level >= 17)
				{
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(0, 200);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(1, 200);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(2, 200);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(3, 200);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(4, 200);
					GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(5, 200);
				}
			}
		}

		/// <summary>
		/// True at levels 15, 17, 19 and every later odd level. False below 15 and on even levels.
		/// </summary>
		public static bool IsBlockChanceLevelUp()
		{
			return GameSettings.currentLevel >= 15 && (GameSettings.currentLevel - 15) % 2 == 0;
		}

		/// <summary>
		/// Five moves on the levels GameSettings.IsMajorLevelUp accepts, one on all others.
		/// </summary>
		public static int GetMovesForLevel(int level)
		{
			return (!GameSettings.IsMajorLevelUp(level)) ? 1 : 5;
		}

		/// <summary>
		/// Does nothing unless the win condition is LevelMoves. DirectHit and Survival clamp the
		/// timer at 60, so 55 plus 10 gives 60. Other modes add the full amount without a cap.
		/// </summary>
		public static void AddTime(float time)
		{
			if (GameSettings.winCondition != WinCondition.LevelMoves)
			{
				return;
			}
			if (GameSettings.gameMode == GameMode.DirectHit)
			{
				GameSettings.timer = Math.Min(60f, GameSettings.timer + time);
			}
			else if (GameSettings.gameMode == GameMode.Survival)
			{
				GameSettings.timer = Math.Min(60f, GameSettings.timer + time);
			}
			else
			{
				GameSettings.timer += time;
			}
		}

		/// <summary>
		/// Works only under LevelMoves. LimitedMoves caps the count at 25, so 23 plus 5 gives 25.
		/// Other modes add without a limit.
		/// </summary>
		public static void AddMoves(int moves)
		{
			if (GameSettings.winCondition != WinCondition.LevelMoves)
			{
				return;
			}
			if (GameSettings.gameMode == GameMode.LimitedMoves)
			{
				GameSettings.movesLeft = Math.Min(25, GameSettings.movesLeft + moves);
			}
			else
			{
				GameSettings.movesLeft += moves;
			}
		}

		/// <summary>
		/// Outside LevelMoves the map's timeormoves value is returned as a float. Under LevelMoves
		/// the budget is fixed by mode.
		/// </summary>
		public static float GetTimeForLevel(int level)
		{
			if (GameSettings.winCondition != WinCondition.LevelMoves)
			{
				return GameSettings.CurrentMap.timeormoves;
			}
			if (GameSettings.gameMode == GameMode.DirectHit)
			{
				return 60f;
			}
			return 40f;
		}

		/// <summary>
		/// The target counts up from numCombosLastLevel, adding 10 plus 10 per level. Level 3 with
		/// 40 earlier combos needs 40 + 40 = 80. Level 0 needs 0.
		/// </summary>
		public static int RequiredCombos(int level)
		{
			if (level == 0)
			{
				return 0;
			}
			return GameSettings.numCombosLastLevel + (10 + 10 * level);
		}

		public static float GetPointsForLevel(int level)
		{
			return 0f;
		}

		/// <summary>
		/// Survival ties the countdown speed to the counting-down point rate scaled by 80. Level 10
		/// gives 0.5 / 35 × 80, about 1.14, and from level 50 on the speed stays at 0.5 / 15 × 80,
		/// about 2.67. Other modes count down at 1.
		/// </summary>
		public static float CountdownTimePerSecond(int level)
		{
			if (GameSettings.gameMode == GameMode.Survival)
			{
				return LevelHelper.PointsPerSecond(level, true) * 80f;
			}
			return 1f;
		}

		/// <summary>
		/// Multiplayer games (multiplayer_ID above 0) always get 0. Counting down, DirectHit gets 0
		/// and other modes a rate that grows with the level. Counting up, only LevelMoves earns
		/// points, at a rate fixed per mode or falling with the level.
		/// </summary>
		public static float PointsPerSecond(int level, bool countingDown)
		{
			if (GameSettings.multiplayer_ID > 0)
			{
				return 0f;
			}
			if (countingDown)
			{
				if (GameSettings.gameMode == GameMode.DirectHit)
				{
					return 0f;
				}
				// The divisor drops by 0.5 per level, from 40 at level 0 to its floor of 15 at
				// level 50. The rate therefore rises from 0.0125 to about 0.0333.
				return 0.5f / Math.Max(15f, 40f - 0.5f * (float)level);
			}
			else
			{
				if (GameSettings.winCondition != WinCondition.LevelMoves)
				{
					return 0f;
				}
				if (GameSettings.gameMode == GameMode.DirectHit)
				{
					return 0.01f;
				}
				if (GameSettings.gameMode == GameMode.LimitedMoves)
				{
					return 1f / 190f;
				}
				// The divisor grows by 0.2 per level. Level 4 gives 1 / 120 / 2 = 1/240, and level
				// 9 gives 1 / 120 / 3 = 1/360.
				return 1f / 120f / ((float)level * 0.2f + 1.2f);
			}
		}



		/// <summary>
		/// Combos made since the last level boundary, assuming numCombosLastLevel was set when that
		/// level began.
		/// </summary>
		public static int CombosThisLevel()
		{
			return GameSettings.numCombos - GameSettings.numCombosLastLevel;
		}

		/// <summary>
		/// RequiredCombos already includes numCombosLastLevel, so the running total numCombos is
		/// subtracted. Level 2 with 30 earlier combos and 45 now: (30 + 30) − 45 = 15. At level 0
		/// the result is minus numCombos.
		/// </summary>
		public static int CombosToNextLevel()
		{
			return LevelHelper.RequiredCombos(GameSettings.currentLevel) - GameSettings.numCombos;
		}

		/// <summary>
		/// Queues block types into GameSettings.newBlocks once the current level reaches each
		/// type's threshold. Outside DirectHit the thresholds are 7 at 4, 17 at 6, 8 at 8, 12 at
		/// 10, 9 at 11, 10 at 12 and 16 at 13. A type is skipped if it is already in unlockedBlocks
		/// or newBlocks, so repeated calls add it at most once.
		/// </summary>
		public static void UnlockedBlocksForNumCombos(int numCombos)
		{
			int blockType;
			if (GameSettings.gameMode != GameMode.DirectHit)
			{
				blockType = 7;
				if (GameSettings.currentLevel >= 4 && !GameSettings.unlockedBlocks.Contains(blockType) && !GameSettings.newBlocks.Contains(blockType))
				{
					// While this type is the pending nextBlock and blockHelpNeeded is set, it is
					// held back. A later call adds it once either of those changes.
					if (GameSettings.nextBlock != blockType || !GameSettings.blockHelpNeeded)
					{
						GameSettings.newBlocks.Add(blockType);
					}
				}
				blockType = 17;
				if (GameSettings.currentLevel >= 6 && !GameSettings.unlockedBlocks.Contains(blockType) && !GameSettings.newBlocks.Contains(blockType))
				{
					if (GameSettings.nextBlock != blockType || !GameSettings.blockHelpNeeded)
					{
						GameSettings.newBlocks.Add(blockType);
					}
				}
				blockType = 8;
				if (GameSettings.currentLevel >= 8 && !GameSettings.unlockedBlocks.Contains(blockType) && !GameSettings.newBlocks.Contains(blockType))
				{
					if (GameSettings.nextBlock != blockType || !GameSettings.blockHelpNeeded)
					{
						GameSettings.newBlocks.Add(blockType);
					}
				}
				blockType = 12;
				if (GameSettings.currentLevel >= 10 && !GameSettings.unlockedBlocks.Contains(blockType) && !GameSettings.newBlocks.Contains(blockType))
				{
					if (GameSettings.nextBlock != blockType || !GameSettings.blockHelpNeeded)
					{
						GameSettings.newBlocks.Add(blockType);
					}
				}
				blockType = 9;
				if (GameSettings.currentLevel >= 11 && !GameSettings.unlockedBlocks.Contains(blockType) && !GameSettings.newBlocks.Contains(blockType))
				{
					if (GameSettings.nextBlock != blockType || !GameSettings.blockHelpNeeded)
					{
						GameSettings.newBlocks.Add(blockType);
					}
				}
				blockType = 10;
				if (GameSettings.currentLevel >= 12 && !GameSettings.unlockedBlocks.Contains(blockType) && !GameSettings.newBlocks.Contains(blockType))
				{
					if (GameSettings.nextBlock != blockType || !GameSettings.blockHelpNeeded)
					{
						GameSettings.newBlocks.Add(blockType);
					}
				}
				blockType = 16;
				if (GameSettings.currentLevel >= 13 && !GameSettings.unlockedBlocks.Contains(blockType) && !GameSettings.newBlocks.Contains(blockType))
				{
					if (GameSettings.nextBlock != blockType || !GameSettings.blockHelpNeeded)
					{
						GameSettings.newBlocks.Add(blockType);
					}
				}
			}
			// Outside campaign mode, -5 is queued from level 3 while lockMaxAmount is 0. Unlike
			// the block types above, it is checked only against newBlocks, not unlockedBlocks.
			// This check also runs in DirectHit.
			if (!GameSettings.Global.CampaignMode)
			{
				blockType = -5;
				if (GameSettings.currentLevel >= 3 && GameSettings.lockMaxAmount == 0 && !GameSettings.newBlocks.Contains(blockType))
				{
					if (GameSettings.nextBlock != blockType || !GameSettings.blockHelpNeeded)
					{
						GameSettings.newBlocks.Add(blockType);
					}
				}
			}
		}

		/// <summary>
		/// Builds a new list on every call. Campaign mode lists types 0 up to the map's blockTypes
		/// minus 1, which is empty when that count is 0 or less. DirectHit lists 0 to 4, and other
		/// modes list 0, 1, 2, 13 and 23.
		/// </summary>
		public static List<int> OriginalUnlockedBlocks()
		{
			List<int> list = new List<int>();
			if (GameSettings.Global.CampaignMode)
			{
				for (int i = 0; i < GameSettings.CurrentMap.blockTypes; i++)
				{
					list.Add(i);
				}
			}
			else if (GameSettings.gameMode == GameMode.DirectHit)
			{
				for (int i = 0; i < 5; i++)
				{
					list.Add(i);
				}
			}
			else
			{
				for (int i = 0; i < 3; i++)
				{
					list.Add(i);
				}
				list.Add(13);
				list.Add(23);
			}
			return list;
		}

		/// <summary>
		/// Maps a round to the first minor level of a major level. With MajorLevelUp 4, round 2
		/// gives level 9, and MajorLevelFromMinor(9) gives major level 3, so round r lands on major
		/// level r + 1.
		/// </summary>
		public static int turn_MinorLevelFromRound(int _round)
		{
			return 1 + _round * LevelHelper.MajorLevelUp;
		}

		/// <summary>
		/// Starts from OriginalUnlockedBlocks and appends types by threshold, from the highest
		/// threshold down. The list is not sorted. Non-DirectHit level 6 gives 0, 1, 2, 13, 23, 17,
		/// 4, 7, 3.
		/// </summary>
		public static List<int> BlockTypesForLevel(int _level)
		{
			List<int> list = LevelHelper.OriginalUnlockedBlocks();
			
			if (GameSettings.gameMode == GameMode.DirectHit)
			{
				int levelMajor = LevelHelper.MajorLevelFromMinor(_level);
				// Type 31 is added only when multiplayer_ID is below 0 and the level maps to major
				// level 3, which is levels 9 to 12 when MajorLevelUp is 4.
				if (GameSettings.multiplayer_ID < 0 && levelMajor >= 3 && levelMajor == 3)
				{
					list.Add(31);
				}
				// This test reads the global GameSettings.majorLevel, not the major level derived
				// from _level.
				if (GameSettings.majorLevel >= 4)
				{
					list.Add(5);
				}
			}
			else
			{
				if (_level >= 13)
				{
					list.Add(16);
				}
				if (_level >= 12)
				{
					list.Add(10);
				}
				if (_level >= 11)
				{
					list.Add(9);
				}
				if (_level >= 10)
				{
					list.Add(12);
				}
				if (_level >= 9)
				{
					list.Add(6);
				}
				if (_level >= 8)
				{
					list.Add(8);
				}
				if (_level >= 7)
				{
					list.Add(5);
				}
				if (_level >= 7)
				{
					list.Add(5);
				}
				if (_level >= 6)
				{
					list.Add(17);
				}
				if (_level >= 5)
				{
					list.Add(4);
				}
				if (_level >= 4)
				{
					list.Add(7);
				}
				if (_level >= 2)
				{
					list.Add(3);
				}
			}
			return list;
		}

		/// <summary>
		/// Returns the lock limit for a level. DirectHit gives 0 for levels 0 and below, otherwise
		/// the major level plus 1 (level 5 gives 3). Other modes step up: levels 3–4 give 1, 5–6
		/// give 2, 7–8 give 3, 9–13 give 4, then 4 plus half of (level − 12), so 14 and 15 give 5
		/// and 16 gives 6.
		/// </summary>
		public static int MaxLocksForLevel(int _level)
		{
			int maxLocks = 0;
			if (GameSettings.gameMode == GameMode.DirectHit)
			{
				if (_level > 0)
				{
					maxLocks = LevelHelper.MajorLevelFromMinor(_level) + 1;
				}
			}
			else if (_level >= 14)
			{
				maxLocks = Math.Max(0, (int)(((float)_level - 12f) * 0.5f)) + 4;
			}
			else if (_level >= 9)
			{
				maxLocks = 4;
			}
			else if (_level >= 7)
			{
				maxLocks = 3;
			}
			else if (_level >= 5)
			{
				maxLocks = 2;
			}
			else if (_level >= 3)
			{
				maxLocks = 1;
			}
			return maxLocks;
		}

		/// <summary>
		/// Number of minor levels per major level. It is a mutable static, and changing it shifts
		/// both MajorLevelFromMinor and turn_MinorLevelFromRound.
		/// </summary>
		public static int MajorLevelUp = 4;

		/// <summary>
		/// Levels 1–4 map to 1 and 5–8 to 2. Integer division truncates toward zero, so level 0
		/// also maps to 1.
		/// </summary>
		public static int MajorLevelFromMinor(int _minorlevel)
		{
			return 1 + (_minorlevel - 1) / LevelHelper.MajorLevelUp;
		}

		/// <summary>
		/// Applies the level-up effects for currentLevel. It appends newly unlocked types to
		/// unlockedBlocks and writes the preview pattern, header text, info text and lock count
		/// through the ref parameters. Each matching step overwrites newPattern and the texts, so
		/// the last match wins. When nothing matches, the caller's values stay as they were. Some
		/// steps also set GameSettings.lockMaxAmount, nextBlock, addBlockNext or newBlocks.
		/// </summary>
		public static void UnlockedBlocksForLevel(int currentLevel, ref List<int> unlockedBlocks, ref string headerMessage, ref string infoMessage, ref Pattern newPattern, ref int nrofLocks)
		{
			if (GameSettings.gameMode == GameMode.DirectHit)
			{
				// The lock limit follows GameSettings.majorLevel as it stands when this is called.
				if (GameSettings.IsMajorLevelUp(currentLevel))
				{
					GameSettings.lockMaxAmount = GameSettings.majorLevel + 1;
				}
				// At major level 3, type 31 is unlocked with its own pattern and texts. At major
				// levels 5, 7, 9 and so on, it is only queued again as nextBlock.
				if (GameSettings.majorLevel >= 3 && GameSettings.IsMajorLevelUp(currentLevel))
				{
					if (GameSettings.majorLevel == 3)
					{
						int blockType = 31;
						unlockedBlocks.Add(blockType);
						GameSettings.newBlocks.Add(blockType);
						GameSettings.nextBlock = blockType;
						GameSettings.addBlockNext = true;
						newPattern = LevelHelper.GetBlockPattern(blockType);
						headerMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].HeaderText;
						infoMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].InfoText;
					}
					else if ((GameSettings.majorLevel - 3) % 2 == 0)
					{
						GameSettings.nextBlock = 31;
						GameSettings.addBlockNext = true;
					}
				}
				if (GameSettings.majorLevel == 4 && GameSettings.IsMajorLevelUp(currentLevel))
				{
					int blockType = 5;
					unlockedBlocks.Add(blockType);
					newPattern = LevelHelper.GetBlockPattern(blockType);
					headerMessage = SharedClasses.StringsBase.Get("levelup_newpiece_head");
					infoMessage = SharedClasses.StringsBase.Get("levelup_newpiece");
				}
				// Being last in the DirectHit branch, the level 3 lock preview replaces any
				// pattern or texts set above.
				if (currentLevel == 3)
				{
					nrofLocks = 1;
					newPattern = LevelHelper.GetLockPattern(nrofLocks);
					headerMessage = SharedClasses.StringsBase.Get("levelup_lock_head");
					infoMessage = SharedClasses.StringsBase.Get("levelup_lock1");
				}
			}
			else
			{
				// Fires on even levels from 14 and reads GameSettings.currentLevel rather than the
				// argument. The count 4 plus half of (level − 12) matches MaxLocksForLevel: 14
				// gives 5, 16 gives 6, 18 gives 7.
				if (GameSettings.currentLevel >= 14 && (GameSettings.currentLevel - 14) % 2 == 0)
				{
					nrofLocks = Math.Max(0, (int)((float)(GameSettings.currentLevel - 12) * 0.5f)) + 4;
					newPattern = LevelHelper.GetLockPattern(nrofLocks);
					headerMessage = SharedClasses.StringsBase.Get("levelup_lock_head");
					infoMessage = string.Format(SharedClasses.StringsBase.Get("levelup_lockmore"), nrofLocks);
					GameSettings.lockMaxAmount = nrofLocks;
				}
				// This fires on odd levels from 15, so it never coincides with the even-level lock
				// step above.
				if (LevelHelper.IsBlockChanceLevelUp() && GameSettings.gameMode != GameMode.DirectHit)
				{
					headerMessage = SharedClasses.StringsBase.Get("levelup_morepatterns_head");
					infoMessage = SharedClasses.StringsBase.Get("levelup_morepatterns");
				}
				// Levels 2 to 13 each have one case. None of them meets the level 14 or 15
				// conditions above, so the texts set here are not replaced.
				switch (currentLevel)
				{
				case 2:
				{
					int blockType = 3;
					unlockedBlocks.Add(blockType);
					newPattern = LevelHelper.GetBlockPattern(blockType);
					headerMessage = SharedClasses.StringsBase.Get("levelup_newpiece_head");
					infoMessage = SharedClasses.StringsBase.Get("levelup_newpiece");
					break;
				}
				case 3:
					nrofLocks = 1;
					newPattern = LevelHelper.GetLockPattern(nrofLocks);
					headerMessage = SharedClasses.StringsBase.Get("levelup_lock_head");
					infoMessage = SharedClasses.StringsBase.Get("levelup_lock1");
					break;
				case 4:
				{
					int blockType = 7;
					// Cases 4, 6, 8 and 10 to 13 show the type's own pattern from Blocks.patterns,
					// found through its PatternIndex, with its own texts. They do not append the
					// type to unlockedBlocks.
					newPattern = Blocks.patterns[GameSettings.CurrentPuzzle.BlockTypeData[blockType].PatternIndex];
					headerMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].HeaderText;
					infoMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].InfoText;
					break;
				}
				case 5:
				{
					// Levels 5, 7 and 9 raise lockMaxAmount to 2, 3 and 4, matching
					// MaxLocksForLevel for those levels.
					GameSettings.lockMaxAmount = 2;
					int blockType = 4;
					unlockedBlocks.Add(blockType);
					newPattern = LevelHelper.GetBlockPattern(blockType);
					headerMessage = SharedClasses.StringsBase.Get("levelup_newpiece_head");
					infoMessage = SharedClasses.StringsBase.Get("levelup_newpiece");
					break;
				}
				case 6:
				{
					int blockType = 17;
					newPattern = Blocks.patterns[GameSettings.CurrentPuzzle.BlockTypeData[blockType].PatternIndex];
					headerMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].HeaderText;
					infoMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].InfoText;
					break;
				}
				case 7:
				{
					GameSettings.lockMaxAmount = 3;
					int blockType = 5;
					unlockedBlocks.Add(blockType);
					newPattern = LevelHelper.GetBlockPattern(blockType);
					headerMessage = SharedClasses.StringsBase.Get("levelup_newpiece_head");
					infoMessage = SharedClasses.StringsBase.Get("levelup_newpiece");
					break;
				}
				case 8:
				{
					int blockType = 8;
					newPattern = Blocks.patterns[GameSettings.CurrentPuzzle.BlockTypeData[blockType].PatternIndex];
					headerMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].HeaderText;
					infoMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].InfoText;
					break;
				}
				case 9:
				{
					GameSettings.lockMaxAmount = 4;
					int blockType = 6;
					unlockedBlocks.Add(blockType);
					newPattern = LevelHelper.GetBlockPattern(blockType);
					headerMessage = SharedClasses.StringsBase.Get("levelup_newpiece_head");
					infoMessage = SharedClasses.StringsBase.Get("levelup_newpiece");
					break;
				}
				case 10:
				{
					int blockType = 12;
					newPattern = Blocks.patterns[GameSettings.CurrentPuzzle.BlockTypeData[blockType].PatternIndex];
					headerMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].HeaderText;
					infoMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].InfoText;
					break;
				}
				case 11:
				{
					int blockType = 9;
					newPattern = Blocks.patterns[GameSettings.CurrentPuzzle.BlockTypeData[blockType].PatternIndex];
					headerMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].HeaderText;
					infoMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].InfoText;
					break;
				}
				case 12:
				{
					int blockType = 10;
					newPattern = Blocks.patterns[GameSettings.CurrentPuzzle.BlockTypeData[blockType].PatternIndex];
					headerMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].HeaderText;
					infoMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].InfoText;
					break;
				}
				case 13:
				{
					int blockType = 16;
					newPattern = Blocks.patterns[GameSettings.CurrentPuzzle.BlockTypeData[blockType].PatternIndex];
					headerMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].HeaderText;
					infoMessage = GameSettings.CurrentPuzzle.BlockTypeData[blockType].InfoText;
					break;
				}
				}
			}
		}

		/// <summary>
		/// Returns a 3×3 grid filled with -1 and the given type in the centre cell.
		/// </summary>
		public static Pattern GetBlockPattern(int blockType)
		{
			Pattern pattern = new Pattern();
			pattern.pattern = new int[3][];
			for (int i = 0; i < pattern.pattern.Length; i++)
			{
				pattern.pattern[i] = new int[3];
				for (int j = 0; j < pattern.pattern[i].Length; j++)
				{
					pattern.pattern[i][j] = -1;
				}
			}
			pattern.pattern[1][1] = blockType;
			return pattern;
		}

		/// <summary>
		/// Fills a 3×3 grid row by row, placing a random value from 0 to 2 (the upper bound of Next
		/// is exclusive) in each allowed cell until nrofLocks are placed. Column 0 is skipped below
		/// 4 locks, and row 0 is skipped for a single lock. One lock lands in the centre. Two locks
		/// fill row 0 at columns 1 and 2. Four locks fill all of row 0 plus row 1, column 0. At
		/// most 9 cells exist, so larger counts place 9.
		/// </summary>
		public static Pattern GetLockPattern(int nrofLocks)
		{
			int locksPlaced = 0;
			Pattern pattern = new Pattern();
			pattern.pattern = new int[3][];
			for (int i = 0; i < pattern.pattern.Length; i++)
			{
				pattern.pattern[i] = new int[3];
				for (int j = 0; j < pattern.pattern[i].Length; j++)
				{
					if (locksPlaced < nrofLocks && (j != 0 || nrofLocks >= 4) && (i != 0 || nrofLocks != 1))
					{
						pattern.pattern[i][j] = RandomMath.Random.Next(0, 3);
						locksPlaced++;
					}
					else
					{
						pattern.pattern[i][j] = -1;
					}
				}
			}
			return pattern;
		}

		/// <summary>
		/// Counts entries of GameSettings.unlockedBlocks whose BlockTypeData is marked IsSpecial.
		/// An entry that appears twice is counted twice.
		/// </summary>
		public static int NrOfSpecialBlocks()
		{
			int specialBlocks = 0;
			for (int i = 0; i < GameSettings.unlockedBlocks.Count; i++)
			{
				if (GameSettings.CurrentPuzzle.BlockTypeData[GameSettings.unlockedBlocks[i]].IsSpecial)
				{
					specialBlocks++;
				}
			}
			return specialBlocks;
		}

		/// <summary>
		/// Returns progress as a fraction from 0 to 1. Multiplayer games use moves over the decoded
		/// turn's MovesMax and return 0 when no decoded turn data exists. Puzzle mode counts a
		/// score of 100 as complete. LevelMoves clamps levelPoints into range. Other modes clamp
		/// the first entry of mapObjectiveCompletePercent and return 0 when that array is null.
		/// </summary>
		public static float LevelPercentage()
		{
			if (GameSettings.multiplayer_ID > 0)
			{
				if (GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded == null)
				{
					return 0f;
				}
				return Math.Min(1f, (float)GameSettings.moves / (float)GameSettings.Global.GlobalServicesManager.Turn_CurrentData_decoded.MovesMax);
			}
			else
			{
				if (GameSettings.gameMode == GameMode.Puzzle)
				{
					return Math.Min(1f, (float)GameSettings.score * 0.01f);
				}
				if (GameSettings.winCondition == WinCondition.LevelMoves)
				{
					return Math.Min(1f, Math.Max(0f, GameSettings.levelPoints));
				}
				if (GameSettings.mapObjectiveCompletePercent == null)
				{
					return 0f;
				}
				return Math.Min(1f, Math.Max(0f, GameSettings.mapObjectiveCompletePercent[0]));
			}
		}
	}
}
