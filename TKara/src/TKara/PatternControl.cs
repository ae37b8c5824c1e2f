using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TKara
{
	/// <summary>
	/// The playField is indexed as [x][y] in ContainsPattern, and pattern cells are read as [x][y]
	/// as well.
	/// </summary>
	internal struct PatternControl
	{
		/// <summary>
		/// Detects and/or handles patterns
		/// </summary>
		/// <param name="playField">Play field</param>
		/// <param name="detectOnly">True if we only want to detect patterns without activating them</param>
		/// <param name="patterns">All patterns</param>
		public static bool ContainsPatterns(ref Block[][] playField, bool detectOnly, List<Pattern> patterns)
		{
			if (patterns == null) { return false; }
			bool foundPattern = false;
			List<int[]> blocks = new List<int[]>();

			for (int x = 0; x < playField.Length; x++)
			{
				for (int y = 0; y < playField[x].Length; y++)
				{
					foreach (Pattern pattern in patterns)
					{
						List<int[]> currentBlocks = ContainsPattern(ref playField, x, y, pattern, detectOnly);
						if (currentBlocks.Count > 0)
						{
							// add to blocks
							if (blocks.Count > 0)
							{
								foreach (int[] b in currentBlocks)
								{
									bool alreadyContains = false;
									foreach (int[] ex in blocks)
									{
										if (ex[0] == b[0] && ex[1] == b[1])
										{
											alreadyContains = true;
										}
									}
									if (!alreadyContains)
									{
										blocks.Add(b);
									}
								}
							}
							else
							{
								// The first match list is adopted directly, and later matches add
								// only cells not already in it. This avoids one cell being removed
								// twice.
								blocks = currentBlocks;
							}
							if (!detectOnly)
							{
								// Each match is handled at once, per pattern. All cells are then
								// removed together after the whole scan.
								Blocks.RemoveBlocks(currentBlocks, pattern);
								SharedClasses.AudioManagerBase.PlayCue(SoundType.SFX, pattern.sfx);
							}
							foundPattern = true;
						}
					}
				}
			}

			if (foundPattern && !detectOnly)
			{
				Blocks.RemoveBlocks(blocks, true, true);
			}

			return foundPattern;
		}

		/// <summary>
		/// Detects and/or handles a pattern
		/// </summary>
		/// <param name="playField">Play field</param>
		/// <param name="pfX">X play field</param>
		/// <param name="pfY">Y play field</param>
		/// <param name="pattern">Pattern</param>
		/// <param name="detectOnly">True if we only want to detect the pattern without activating it</param>
		/// <returns>Block positions for sparks etc</returns>
		public static List<int[]> ContainsPattern(ref Block[][] playField, int pfX, int pfY, Pattern pattern, bool detectOnly)
		{
			if (playField[pfX][pfY] == null) { return new List<int[]>(); }
			if (playField[pfX][pfY].IsEmpty) { return new List<int[]>(); }
			if (pattern == null || pattern.pattern == null) { return new List<int[]>(); }

			// perform a check from current x,y - to sx,sy
			if (pfX + pattern.pattern.Length > playField.Length) { return new List<int[]>(); }
			if (pfY + pattern.pattern[0].Length > playField[0].Length) { return new List<int[]>(); }

			int firstType = -1;
			List<int[]> sparkPositions = new List<int[]>();
			sparkPositions.Clear();

			for (int x = 0; x < pattern.pattern.Length; x++)
			{
				for (int y = 0; y < pattern.pattern[x].Length; y++)
				{
					// Blocks still moving stop a real match, but are allowed when only detecting.
					if (!playField[pfX + x][pfY + y].IsEmpty && !(playField[pfX + x][pfY + y].InPosition() | detectOnly))
					{
						return new List<int[]>();
					}

					switch (pattern.pattern[x][y])
					{
						case -2: // can be any stone type!
							{
								// The first -2 cell fixes the type, and every later -2 cell must
								// have that same type.
								if (firstType == -1)
								{
									firstType = playField[pfX + x][pfY + y].ExplodeAsBlockType;
								}
								if (!playField[pfX + x][pfY + y].CanBeRemoved)
								{
									return new List<int[]>();
								}
								if (playField[pfX + x][pfY + y].IsEmpty)
								{
									return new List<int[]>();
								}
								if (firstType != playField[pfX + x][pfY + y].ExplodeAsBlockType)
								{
									return new List<int[]>();
								}
								sparkPositions.Add(new int[] { pfX + x, pfY + y });
							}
							break;
						// Cells marked -3 are optional: they are included when filled and never
						// cause the match to fail.
						case -3:
							{
								if (playField[pfX + x][pfY + y].IsEmpty) { }
								else
								{
									sparkPositions.Add(new int[] { pfX + x, pfY + y });
								}
							}
							break;
						case -1:
							// don't care
							break;
						default:
							{
								if (playField[pfX + x][pfY + y].IsEmpty)
								{
									return new List<int[]>();
								}
								if (pattern.pattern[x][y] != playField[pfX + x][pfY + y].ExplodeAsBlockType)
								{
									return new List<int[]>();
								}
								sparkPositions.Add(new int[] { pfX + x, pfY + y });
							}
							break;
					}
					if (pattern.IsCenterBlock(x, y))
					{
						// Reversing each time the center is reached moves the center cell to the
						// front, ahead of the cells added before it.
						sparkPositions.Reverse();
					}
				}
			}
			// only set blocks for explosion if we're not detecting
			if (!detectOnly)
			{
				// We've now compared the entire pattern for a matching field
				if (pattern.pattern.Length > 1 && pattern.pattern[0].Length > 1 && pattern.pattern[1][1] == 10)
				{
					// If we detected a bomb pattern, insert new sparks, but not in the center block
					for (int x = -1; x < pattern.pattern.Length + 1; x++)
					{
						for (int y = -1; y < pattern.pattern[0].Length + 1; y++)
						{
							if (y == -1 || x == -1 || y == pattern.pattern[0].Length || x == pattern.pattern.Length)
							{
								// Bomb sparks form a one-cell ring around the pattern, clipped to
								// the board.
								if (pfX + x >= 0 && pfY + y >= 0 && pfX + x < GameSettings.nrOfBlocks.X && pfY + y < GameSettings.nrOfBlocks.Y)
								{
									sparkPositions.Add(new int[] { pfX + x, pfY + y });
								}
							}
						}
					}
				}
				if (pattern.pattern.Length > 1 && pattern.pattern[0].Length > 1 && pattern.pattern[1][1] == 17)
				{
					// If we detected a line pattern, insert new sparks
					int midPointY = pfY + 1;
					int midPointX = pfX + 1;
					for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
					{
						for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
						{
							// Line sparks cover the rest of the row and column through cell
							// (pfX+1, pfY+1), outside the pattern's own area.
							if (y == midPointY && (x < pfX || x >= pfX + pattern.pattern.Length))
							{
								sparkPositions.Add(new int[] { x, y });
							}
							else if (x == midPointX && (y < pfY || y >= pfY + pattern.pattern[0].Length))
							{
								sparkPositions.Add(new int[] { x, y });
							}
						}
					}
				}
				if (pattern.pattern.Length > 1 && pattern.pattern[0].Length > 1 && pattern.pattern[1][1] == 9)
				{
					// A cross pattern
					// first remove last added center
					for (int i = 0; i < sparkPositions.Count; i++)
					{
						if (sparkPositions[i][0] == pfX + 1 && sparkPositions[i][1] == pfY + 1)
						{
							sparkPositions.RemoveAt(i);
							break;
						}
					}
					// The cross center is left out of the removal and changed to type 11.
					playField[pfX + 1][pfY + 1].ChangeBlockType(11);
				}

				if (pattern.pattern.Length > 1 && pattern.pattern[0].Length > 1 && pattern.pattern[1][1] >= 23 && pattern.pattern[1][1] <= 30)
				{
					// special powerup pattern
					for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
					{
						for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
						{
							// We will detonate all blocks of certain color!
							if (pattern.pattern[0][0] == playField[x][y].BlockType)
							{
								bool alreadyExists = false;
								for (int i = 0; i < sparkPositions.Count; i++)
								{
									if (sparkPositions[i][0] == x && sparkPositions[i][1] == y)
									{
										alreadyExists = true;
										break;
									}
								}
								if (!alreadyExists)
								{
									sparkPositions.Add(new int[] { x, y });
								}
							}
						}
					}
				}

				return sparkPositions;
			}

			return sparkPositions;
		}

		/// <summary>
		/// Detects and/or handles a pattern
		/// </summary>
		/// <param name="playField">Play field</param>
		/// <param name="pfX">X play field</param>
		/// <param name="pfY">Y play field</param>
		/// <param name="pattern">Pattern</param>
		/// <returns>Pattern integrity</returns>
		public static float PatternIntegrity(Block[][] playField, int pfX, int pfY, Pattern pattern)
		{
			return PatternIntegrity(playField, pfX, pfY, pattern, true);
		}

		/// <summary>
		/// Detects and/or handles a pattern
		/// </summary>
		/// <param name="playField">Play field</param>
		/// <param name="pfX">X play field</param>
		/// <param name="pfY">Y play field</param>
		/// <param name="pattern">Pattern</param>
		/// <returns>Pattern integrity</returns>
		public static float PatternIntegrity(Block[][] playField, int pfX, int pfY, Pattern pattern, bool useMatchingEffects)
		{
			// The score starts from the full board size, so only mismatches within the pattern
			// lower it. For example, on a 6×6 board with 2 mismatches the result is 34/36, about
			// 0.94.
			float nrOfBlocks = GameSettings.nrOfBlocks.X * GameSettings.nrOfBlocks.Y;
			float match = nrOfBlocks;
			if (playField[pfX][pfY].IsEmpty)
			{
				match--;
			}
			for (int x = 0; x < pattern.pattern.Length; x++)
			{
				for (int y = 0; y < pattern.pattern[x].Length; y++)
				{
					bool patternMatches = true;
					// A cell marked 0 counts neither for nor against the match: it is removed from
					// both counts.
					if (pattern.pattern[x][y] == 0)
					{
						nrOfBlocks--;
						match--;
						patternMatches = false;
						// don't care
					}
					else
					{
						if (!playField[pfX + x][pfY + y].IsEmpty && !playField[pfX + x][pfY + y].InPosition())
						{
							patternMatches = false;
							match--;
						}

						switch (pattern.pattern[x][y])
						{
							case -2: // can be any stone type
								{
									if (!playField[pfX + x][pfY + y].IsEmpty) { break; }
									patternMatches = false;
									match--;
									// The continue skips the CorrectPosition update below, so
									// empty cells keep their previous flag.
									continue;
								}
							case -1:
								{
									// don't care
									break;
								}
							default:
								{
									if (playField[pfX + x][pfY + y].IsEmpty)
									{
										patternMatches = false;
										match--;
										continue;
									}
									if (pattern.pattern[x][y] != playField[pfX + x][pfY + y].ExplodeAsBlockType)
									{
										patternMatches = false;
										match--;
									}
								}
								break;
						}
					}

					// Draw rectangle around it?
					if (patternMatches && !playField[pfX + x][pfY + y].CorrectPosition & useMatchingEffects)
					{
						Blocks.GetPuzzleMatch(pfX + x, pfY + y);
					}
					// Every cell that is checked is stored, so the next call only flags newly
					// correct cells through GetPuzzleMatch.
					playField[pfX + x][pfY + y].CorrectPosition = patternMatches;
				}
			}

			return (match) / nrOfBlocks;
		}
	}
}
