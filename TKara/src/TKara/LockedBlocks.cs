using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;

namespace TKara
{
	/// <summary>
	/// Pool of Locker tiles; inactive entries are kept and reused, and nrofLocks counts the active
	/// ones. A tile counts as locked (its row and column can't slide) only once its countdown has
	/// run out.
	/// </summary>
	public class LockedBlocks
	{
		private List<LockedBlock> values;
		private int nrofLocks;

		/// <summary>
		/// Chance of a refilled block being locked is lockChanceFactor in this many.
		/// </summary>
		private const int lockChanceRange = 1000;


		public LockedBlocks()
		{
			values = new List<LockedBlock>();
			nrofLocks = 0;
		}

		/// <summary>
		/// Number of active tiles, counting down or locked.
		/// </summary>
		public int NrOfLocks
		{
			get { return nrofLocks; }
		}

		/// <summary>
		/// Appends the given tiles to the pool (the objects themselves, not copies); only the
		/// active ones are counted.
		/// </summary>
		public void AddRange(List<LockedBlock> items)
		{
			foreach(LockedBlock lockedBlock in items)
			{
				values.Add(lockedBlock);
				if(lockedBlock.active) nrofLocks++;
			}
		}

		/// <summary>
		/// Returns a new list of only the active tiles; the pool itself is left unchanged.
		/// </summary>
		public List<LockedBlock> GetRange()
		{
			List<LockedBlock> temp = new List<LockedBlock>();
			foreach(LockedBlock lockedBlock in values)
			{
				if(lockedBlock.active) temp.Add(lockedBlock);
			}
			return temp;
		}

		public void Clear()
		{
			values.Clear();
			nrofLocks = 0;
		}

		/// <summary>
		/// Called once the board is loaded: drops the inactive entries a previous game left in the
		/// pool and counts the active ones again.
		/// </summary>
		public void LoadContent()
		{
			values.RemoveAll(lockedBlock => !lockedBlock.active);
			nrofLocks = values.Count;
		}

		public void LockBlock(int x, int y, bool lockNow)
		{
			LockBlock(x, y, lockNow, false);
		}

		/// <summary>
		/// Puts a Locker on the cell. With lockNow the countdown is skipped and the tile locks on
		/// the next Update (with its sound); with lockInstantly it is locked at once and silently,
		/// as for locks that come with a map or a saved board. A cell already holding a tile gets
		/// that tile reset instead of a second one.
		/// </summary>
		public void LockBlock(int x, int y, bool lockNow, bool lockInstantly)
		{
			LockedBlock target = null;

			foreach(LockedBlock lockedBlock in values)
			{
				if(lockedBlock.active && lockedBlock.x == x && lockedBlock.y == y)
				{
					target = lockedBlock;
					break;
				}
			}

			if(target != null)
			{
				target.Reset(x, y, lockNow);
			}
			else
			{
				//Check if we can reuse any lockedblocks
				foreach(LockedBlock lockedBlock in values)
				{
					if(!lockedBlock.active)
					{
						target = lockedBlock;
						target.Reset(x, y, lockNow);
						break;
					}
				}

				//Else, create new LockedBlock
				if(target == null)
				{
					target = new LockedBlock(x, y, lockNow);
					values.Add(target);
				}
				nrofLocks++;
			}

			if(lockInstantly) target.locked = true;
		}

		/// <summary>
		/// Randomly locks a freshly refilled block: lockChanceFactor in 1000, while fewer than
		/// lockMaxAmount tiles are active. The new tile counts down before it locks.
		/// </summary>
		public void TryLockBlock(int x, int y, Block[][] blocks)
		{
			if(nrofLocks >= GameSettings.lockMaxAmount)	return;

			if(blocks[x][y] == null || blocks[x][y].IsEmpty)	return;

			if(IsBlockActive(x, y))	return;

			if(RandomMath.Random.Next(lockChanceRange) >= GameSettings.lockChanceFactor)	return;

			LockBlock(x, y, false);
		}

		/// <summary>
		/// Removes every active tile on the cell, counting down or locked.
		/// </summary>
		public void UnlockBlock(int x, int y)
		{
			foreach(LockedBlock lockedBlock in values)
			{
				if(!lockedBlock.active)
					continue;

				if(lockedBlock.x == x && lockedBlock.y == y)
				{
					lockedBlock.Unlock();
					nrofLocks--;
				}
			}
		}

		private bool IsBlockActive(int x, int y)
		{
			foreach(LockedBlock lockedBlock in values)
			{
				if(lockedBlock.active && lockedBlock.x == x && lockedBlock.y == y)
				{
					return true;
				}
			}
			return false;
		}

		public bool IsBlockLocked(int x, int y)
		{
			foreach(LockedBlock lockedBlock in values)
			{
				if(!lockedBlock.active || !lockedBlock.locked)
					continue;

				if(lockedBlock.x == x && lockedBlock.y == y)
				{
					return true;
				}
			}
			return false;
		}

		public bool IsRowLocked(int y)
		{
			foreach(LockedBlock lockedBlock in values)
			{
				if(lockedBlock.active && lockedBlock.locked && lockedBlock.y == y)
				{
					return true;
				}
			}
			return false;
		}

		public bool IsColumnLocked(int x)
		{
			foreach(LockedBlock lockedBlock in values)
			{
				if(lockedBlock.active && lockedBlock.locked && lockedBlock.x == x)
				{
					return true;
				}
			}
			return false;
		}

		public void MoveRow(int y, int nrofTiles)
		{
			foreach(LockedBlock lockedBlock in values)
			{
				if(!lockedBlock.active)	continue;

				if(lockedBlock.y == y)
				{
					// Shifts wrap around the board, as in KillerBlocks.MoveRow.
					lockedBlock.x = lockedBlock.x + nrofTiles;

					if(lockedBlock.x >= GameSettings.nrOfBlocks.X)
					{
						lockedBlock.x -= GameSettings.nrOfBlocks.X;
					}
					else if(lockedBlock.x < 0)
					{
						lockedBlock.x = GameSettings.nrOfBlocks.X + lockedBlock.x;
					}
				}
			}
		}


		public void MoveColumn(int x, int nrofTiles)
		{
			foreach(LockedBlock lockedBlock in values)
			{
				if(!lockedBlock.active)	continue;

				if(lockedBlock.x == x)
				{
					lockedBlock.y = lockedBlock.y + nrofTiles;

					if(lockedBlock.y >= GameSettings.nrOfBlocks.Y)
					{
						lockedBlock.y -= GameSettings.nrOfBlocks.Y;
					}
					else if(lockedBlock.y < 0)
					{
						lockedBlock.y = GameSettings.nrOfBlocks.Y + lockedBlock.y;
					}
				}
			}
		}

		/// <summary>
		/// While paused (the game screen is covered or not playing) countdowns wait; only tiles
		/// already locked go on fading out their timer.
		/// </summary>
		public void Update(float elapsedTime, bool paused)
		{
			foreach(LockedBlock lockedBlock in values)
			{
				if(!lockedBlock.active)	continue;

				if(!paused || lockedBlock.locked) lockedBlock.Update(elapsedTime);
			}
		}

		/// <summary>
		/// While the board is being reset the countdowns are frozen, so tiles still counting down
		/// are not drawn; locked tiles stay visible.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch, Block[][] blocks, float transitionXOffset, float transitionYOffset, bool resettingPlayfield)
		{
			foreach(LockedBlock lockedBlock in values)
			{
				if(!lockedBlock.active)	continue;

				if(resettingPlayfield && !lockedBlock.locked)	continue;

				lockedBlock.Draw(spriteBatch, blocks, transitionXOffset, transitionYOffset);
			}
		}


	}
}
