using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SharedClasses;
using Analytics;




namespace TKara
{
	/// <summary>
	/// Catalog of tile kinds keyed by block ID, with a cached total of spawn weights for weighted
	/// random picks.
	/// </summary>
	public class BlockTypeData : Dictionary<int, BlockType>
	{
		public int MaxKeyValue;

		//Gives us a total amount values that is used when calculating a random block getter
		private bool updateChanceFactor = true;
		private int totalChanceFactor = -1;
		private int lastNrOfUnlockedBlocks = -1;

		public BlockTypeData(Rectangle _tilesSourceRectangle)
		{
			BlockType.SetTilesSourceRectangle(_tilesSourceRectangle);
			MaxKeyValue = 0;
		}

		/// <summary>
		/// Hides the base Add so MaxKeyValue keeps track of the highest ID; adding through a base
		/// Dictionary reference skips this.
		/// </summary>
		new public void Add(int blockID, BlockType blockType)
		{
			base.Add (blockID, blockType);
			UpdateMaxKeyValue(blockID);
		}

		public void AddSpecialBlockType(int blockType, int score, int startTile, int tilesPerRow, bool canBeRemoved, 
			int patternIndex, string headerText, string infoText)
		{
			// Special types get a chance factor of 0, so they are never picked at random while
			// that weight is kept.
			Add(blockType, new BlockType(blockType, score, startTile, 0, tilesPerRow, 0, canBeRemoved, patternIndex, headerText, infoText, true, 0, 0, false, -1, 1));
		}

		public void AddSpecialBlockType(int blockType, int score, int startTile, int tilesPerRow, bool canBeRemoved, 
			int patternIndex, string headerText, string infoText, int explodeWithBID, int multiplier)
		{
			Add(blockType, new BlockType(blockType, score, startTile, 0, tilesPerRow, 0, canBeRemoved, patternIndex, headerText, infoText, true, 0, 0, false, explodeWithBID, multiplier));
		}

        public void AddSpecialBlockType(int blockType, int score, int startTile, int nrofTiles, int tilesPerRow, bool canBeRemoved, 
			int patternIndex, string headerText, string infoText, float aniSpeed, float aniWaitTime, bool aniPingPong)
		{
			Add(blockType, new BlockType(blockType, score, startTile, nrofTiles, tilesPerRow, 0, canBeRemoved, patternIndex, headerText, infoText, true, aniSpeed, aniWaitTime, aniPingPong, -1, 1));
		}

		public void AddBlockType(int blockType, int score, int startTile, int nrofTiles, int tilesPerRow, bool canBeRemoved)
		{
			Add(blockType, new BlockType(blockType, score, startTile, nrofTiles, tilesPerRow, 0, canBeRemoved, -1, null, null, false, 0, 0, false, -1, 1));
		}

		private bool AnyUnlockedBlockCapped()
		{
			for(int i = 0; i < GameSettings.unlockedBlocks.Count; i++)
			{
				if(!this[GameSettings.unlockedBlocks[i]].AllowMoreBlocks) return true;
			}
			return false;
		}

		private void UpdateMaxKeyValue(int blockID)
		{
			if(blockID > MaxKeyValue)	MaxKeyValue = blockID;
		}

		public void SetBlockChanceFactor(int blockID, int chanceFactor)
		{
			if(this.ContainsKey(blockID))
			{
				this[blockID].ChanceFactor = chanceFactor;
				// Marks the cached weight total as stale so the next random pick sums it again.
				updateChanceFactor = true;
			}
		}

		public void SetMaxAmount(int blockID, int maxAmount)
		{
			if(this.ContainsKey(blockID))
			{
				this[blockID].MaxAmount = maxAmount;
				updateChanceFactor = true;
			}
		}

		/// <summary>
		/// Gets a random block based on chance factors.
		/// </summary>
		/// <returns></returns>
		public BlockType GetRandomBlock()
		{
			if(GameSettings.unlockedBlocks == null)	GameSettings.unlockedBlocks = LevelHelper.OriginalUnlockedBlocks();

			int currentChanceFactor = 0;

			// The total is summed again when a weight or cap changes, when the unlocked list
			// grows or shrinks, or when any unlocked type is at its cap.
			if(updateChanceFactor || lastNrOfUnlockedBlocks != GameSettings.unlockedBlocks.Count || AnyUnlockedBlockCapped())
			{
				updateChanceFactor = false;

				//gets the total chance and makes sure max in ussage are not counted.
				for(int i = 0; i < GameSettings.unlockedBlocks.Count; i++)
				{
					// While any type is at its cap, the total stays marked stale so it is summed
					// again on every call, since the caps are counted afresh each frame.
					if(!this[GameSettings.unlockedBlocks[i]].AllowMoreBlocks) updateChanceFactor = true;
					else	currentChanceFactor += this[GameSettings.unlockedBlocks[i]].ChanceFactor;
				}
				totalChanceFactor = currentChanceFactor;
				lastNrOfUnlockedBlocks = GameSettings.unlockedBlocks.Count;
			}

			// The upper bound is exclusive, so rndValue runs from 0 to the total less one and
			// always lands on an unlocked type.
			int rndValue = RandomMath.Random.Next(0, totalChanceFactor);
			currentChanceFactor = 0;

			for(int i = 0; i < GameSettings.unlockedBlocks.Count; i++)
			{
				if(!this[GameSettings.unlockedBlocks[i]].AllowMoreBlocks) continue;
				
				currentChanceFactor = currentChanceFactor + this[GameSettings.unlockedBlocks[i]].ChanceFactor;
				// Weights 3 and 5 give sums 3 and 8; rndValue 0 to 2 picks the first type, 3 to 7
				// the second.
				if(currentChanceFactor > rndValue) return this[GameSettings.unlockedBlocks[i]];
			}
			return this[0];
		}

		/// <summary>
		/// Updates all animated block types and resets their in-use counters.
		/// </summary>
		/// <param name="elapsedTime"></param>
		public void Update(float elapsedTime)
		{
			foreach(BlockType blockType in this.Values)
			{
				if(blockType.isAnimated)
				{
					blockType.Update(elapsedTime);
				}
				// In-use counts start again at zero every frame, so whatever counts the blocks in
				// play has to fill them again before the next random pick.
				blockType.NrOfBlocksInUse = 0;
			}
		}
	}
}
