/*
 * Keeps all Killer tiles of a board; inactive entries stay in the list and AddKiller reuses them.
 * Moving a row or column shifts the tiles on it with wrap-around, and Update and Draw pass through
 * only to active tiles.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;




using SharedClasses;
using Analytics;




namespace TKara
{
	/// <summary>
	/// Pool of Killer tiles; inactive entries are kept and reused, and nrofKillers counts the active
	/// ones.
	/// </summary>
	public class KillerBlocks
	{
		private List<KillerBlock> values;
		private int nrofKillers;

		
		public KillerBlocks()
		{
			values = new List<KillerBlock>();
			nrofKillers = 0;
		}

		/// <summary>
		/// Takes the given list itself, not a copy, and counts every entry as active.
		/// </summary>
		public void AddRange(List<KillerBlock> items)
		{
			values = items;
			nrofKillers = items.Count;
		}

		/// <summary>
		/// Returns a new list that holds only the active tiles and shares the tile objects.
		/// </summary>
		public List<KillerBlock> GetRange()
		{
			List<KillerBlock> temp = new List<KillerBlock>();
			foreach(KillerBlock killerBlock in values)
			{
				if(killerBlock.active) temp.Add(killerBlock);
			}
			return temp;
		}

		public void Clear()
		{
			values.Clear();
			nrofKillers = 0;
		}
		
		public void AddKiller(int x, int y)
		{			
			//Check if we can reused any killerblocks
			foreach(KillerBlock killerBlock in values)
			{
				if(!killerBlock.active)
				{
					// Reuses the first inactive tile and resets it to the default count of 10.
					killerBlock.Reset(x, y);
					nrofKillers++;
					return;
				}
			}
			
			//Else, create new KillerBlock
			nrofKillers++;
			values.Add(new KillerBlock(x, y));
		}

		public void RemoveKiller(int x, int y)
		{
			foreach(KillerBlock killerBlock in values)
			{
				if(!killerBlock.active)
					continue;

				// Every active tile on the cell is unlocked and counted off, not only the first.
				if(killerBlock.x == x && killerBlock.y == y)
				{
					killerBlock.Unlock();
					nrofKillers--;
				}
			}
		}

		public bool IsBlockKiller(int x, int y)
		{
			foreach(KillerBlock killerBlock in values)
			{
				if(!killerBlock.active)
					continue;

				if(killerBlock.x == x && killerBlock.y == y)
				{
					return true;
				}
			}
			return false;
		}

		public void MoveRow(int y, int nrofTiles)
		{
			foreach(KillerBlock killerBlock in values)
			{
				if(!killerBlock.active)	continue;

				if(killerBlock.y == y)
				{
					killerBlock.x = killerBlock.x + nrofTiles;
					
					// Wraps once: on a board 6 wide, x 5 moved by 2 gives 7 and then 1, and x 0
					// moved by -2 gives 4; this holds for shifts of at most one board width.
					if(killerBlock.x >= GameSettings.nrOfBlocks.X)
					{
						killerBlock.x -= GameSettings.nrOfBlocks.X;
					}
					else if(killerBlock.x < 0)
					{
						killerBlock.x = GameSettings.nrOfBlocks.X + killerBlock.x;
					}
				}
			}
		}
		
		
		public void MoveColumn(int x, int nrofTiles)
		{
			foreach(KillerBlock killerBlock in values)
			{
				if(!killerBlock.active)	continue;

				if(killerBlock.x == x)
				{
					// Same single wrap as MoveRow, applied to the board height.
					killerBlock.y = killerBlock.y + nrofTiles;
					
					if(killerBlock.y >= GameSettings.nrOfBlocks.Y)
					{
						killerBlock.y -= GameSettings.nrOfBlocks.Y;
					}
					else if(killerBlock.y < 0)
					{
						killerBlock.y = GameSettings.nrOfBlocks.Y + killerBlock.y;
					}
				}
			}
		}

		public void Update(float elapsedTime)
		{
			foreach(KillerBlock killerBlock in values)
			{
				if(killerBlock.active) killerBlock.Update(elapsedTime);
			}
		}

		public void Draw(SpriteBatch spriteBatch, Block[][] blocks, float transitionXOffset, float transitionYOffset)
		{
			foreach(KillerBlock killerBlock in values)
			{
				if(killerBlock.active) killerBlock.Draw(spriteBatch, blocks, transitionXOffset, transitionYOffset);
			}
		}

		
	}
}
