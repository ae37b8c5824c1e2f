/*
 * Describes one kind of board block: its score, multiplier, spawn weight, removal rule and the
 * sprite-sheet rectangle it is drawn from. The constructor maps a start tile index to a rectangle
 * inside the shared static tiles area, which BlockTypeData sets through SetTilesSourceRectangle
 * before any type is added. Types built with more than one tile step through consecutive tiles in
 * Update, keeping the previous rectangle and an alpha so a drawer can cross-fade between frames.
 * NrOfBlocksInUse and MaxAmount together cap how many blocks of the type may appear.
 */
using System;
using Microsoft.Xna.Framework;
using SharedClasses;
using Analytics;




namespace TKara
{
	public class BlockType
	{
		private int blockType;
		/// <summary>
		/// Type used when this block explodes; the constructor falls back to the block's own type
		/// when it is given a negative id.
		/// </summary>
		private int explodeAsType;
		public bool isAnimated = false;
		public bool useAnimFade = false;
		private int nrofTiles;
		private int tilesPerRow;
		private int startTile;
		private int patternIndex;	//This parameter allow to use special pattern for special blocks
		public string HeaderText;
		public string InfoText;
		public bool IsSpecial;
		private int score;
		private int multiplier;
		private int chanceFactor;
		private bool canBeRemoved;

		private Rectangle sourceRectangle;
		private Rectangle sourceRectangle_fade;
		public float AnimAlpha;	//Used by blocks that has more then one tile
		private int lastTile;
		public int NrOfBlocksInUse;	//How many are in use in the game.
		public int MaxAmount;	//How many blocks we can have in the game.
		
		private static Rectangle tilesSourceRectangle;
		
		#region Properties
		public int Type
		{
			get { return blockType; }
		}
		public int ExplodeAsType
		{
			get { return explodeAsType; }
		}
		public int PatternIndex
		{
			get { return patternIndex; }
		}
		public int Score
		{
			get { return score; }
		}
		public int Multiplier
		{
			get { return multiplier; }
		}
		public int ChanceFactor
		{
			get { return chanceFactor; }
			set { chanceFactor = value; }
		}
		public bool CanBeRemoved
		{
			get { return canBeRemoved; }
		}
		public Rectangle SourceRectangle
		{
			get { return sourceRectangle; }
		}
		public Rectangle SourceRectangle_fade
		{
			get { return sourceRectangle_fade; }
		}
		public bool AllowMoreBlocks
		{
			// A MaxAmount of zero or less means no cap; with MaxAmount 3, the third block in use
			// makes this false.
			get { return MaxAmount <= 0 || NrOfBlocksInUse < MaxAmount; }
		}
		#endregion

		public BlockType(int blockType, int score, int startTile, int nrofTiles, int tilesPerRow, int chanceFactor, 
			bool canBeRemoved, int patternIndex, string headerText, string infoText, bool special,
            float aniSpeed, float aniWaitTime, bool aniPingPong, int exlpodeWithBID, int multiplier)
		{
            maxAniWaitTime = aniWaitTime;
            this.aniSpeed = aniSpeed;
            this.aniPingPong = aniPingPong;
            if (exlpodeWithBID >= 0)
                this.explodeAsType = exlpodeWithBID;
            else
                this.explodeAsType = blockType;
			this.blockType = blockType;

			// Only types with two or more tiles animate and cross-fade; a count of 0 or 1 gives a
			// static tile.
			if(nrofTiles > 1)
			{
				this.isAnimated = true;
				useAnimFade = true;
			}
			else
			{
				this.isAnimated = false;
			}
			NrOfBlocksInUse = 0;
			MaxAmount = -1;
			
			AnimAlpha = 1;
			this.patternIndex = patternIndex;
			HeaderText = headerText;
			InfoText = infoText;
			IsSpecial = special;
			this.chanceFactor = chanceFactor;
			this.canBeRemoved = canBeRemoved;
			this.score = score;
			this.multiplier = multiplier;
			lastTile = -1;

			sourceRectangle = new Rectangle();
			// Tiles are numbered row by row: with 8 tiles per row, start tile 10 sits in column 2,
			// row 1 of the tiles area.
			sourceRectangle.X = tilesSourceRectangle.X + (startTile % tilesPerRow) * GameSettings.tileSize.X;
			sourceRectangle.Y = tilesSourceRectangle.Y + (startTile / tilesPerRow) * GameSettings.tileSize.Y;
			sourceRectangle.Width = GameSettings.tileSize.X;
			sourceRectangle.Height = GameSettings.tileSize.Y;
			sourceRectangle_fade = Rectangle.Empty;

			// The frame fields stay at zero for static types, and BlockTypeData.Update does not
			// call Update on those.
			if(isAnimated)
			{
				this.nrofTiles = nrofTiles;
				this.tilesPerRow = tilesPerRow;
				this.startTile = startTile;
			}
		}

        public static void SetTilesSourceRectangle(Rectangle _tilesSourceRectangle)
        {
            TKara.BlockType.tilesSourceRectangle = _tilesSourceRectangle;
        }

        float aniSpeed;
        float animTime;
        float aniWaitTime;
        float maxAniWaitTime;
        bool animBackward;
        bool aniPingPong;

		public void Update(float elapsedTime)
		{
            // The animation holds while the wait counts down; after that, animTime climbs toward
            // 0.99 at aniSpeed per second.
            if (aniWaitTime > 0)
            {
                aniWaitTime -= elapsedTime;
            }
            else
            {
                // Once forward play reaches its cap, animTime returns to the first frame and the
                // wait starts over.
                if (animTime == 0.99f && !animBackward)
                {
                    if (aniPingPong)
                        animBackward = true;
                    animTime = 0;
                    aniWaitTime = maxAniWaitTime;
                }
                else if (animTime == 0 && animBackward)
                {
                    animBackward = false;
                }
                if (animBackward)
                {
                    // Backward steps run 1.5 times faster than forward ones.
                    animTime = Math.Max(0, animTime - elapsedTime * aniSpeed * 1.5f);
                }
                else
                {
                    animTime = Math.Min(0.99f, animTime + elapsedTime * aniSpeed);
                }
            }
            AnimAlpha = Math.Min(1, AnimAlpha + elapsedTime * aniSpeed * nrofTiles);
            // The 0.99 cap keeps the index below startTile + nrofTiles: with 4 tiles and animTime
            // 0.6, the offset is (int)2.4 = 2.
            int newTileIndex = startTile + ((int)(nrofTiles * animTime));
			if(newTileIndex != lastTile)
			{
				lastTile = newTileIndex;
				AnimAlpha = 0;
				sourceRectangle_fade = sourceRectangle;

				sourceRectangle.X = tilesSourceRectangle.X + (newTileIndex % tilesPerRow) * GameSettings.tileSize.X;
				sourceRectangle.Y = tilesSourceRectangle.Y + (newTileIndex / tilesPerRow) * GameSettings.tileSize.Y;
			}
		}
	}
}
