using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;

namespace TKara
{
	/// <summary>
	/// The short pop shown where a block was removed: a copy of the tile that grows and fades out
	/// over a few tenths of a second, with a ring of the block's colour. Entries are pooled and
	/// reused like the Locker and Killer tiles.
	/// </summary>
	public class RemovedBlocks
	{
		private class RemovedBlock
		{
			public Vector2 boardPosition;
			public int blockType;
			public float time;
			public bool active;
		}

		/// <summary>
		/// Seconds a removed block stays visible.
		/// </summary>
		private const float removeTime = 0.35f;

		private List<RemovedBlock> values;
		private int nrofActive;

		public RemovedBlocks()
		{
			values = new List<RemovedBlock>();
			nrofActive = 0;
		}

		/// <summary>
		/// Starts the pop for a block at its board position (unscaled, without PuzzlePosition).
		/// </summary>
		public void RemoveBlock(Vector2 boardPos, int type)
		{
			RemovedBlock removedBlock = null;

			foreach(RemovedBlock rb in values)
			{
				if(!rb.active)
				{
					removedBlock = rb;
					break;
				}
			}

			if(removedBlock == null)
			{
				removedBlock = new RemovedBlock();
				values.Add(removedBlock);
			}

			removedBlock.boardPosition = boardPos;
			removedBlock.blockType = type;
			removedBlock.time = 0f;
			removedBlock.active = true;
			nrofActive++;
		}

		public void Update(float elapsedTime)
		{
			if(nrofActive == 0)	return;

			foreach(RemovedBlock rb in values)
			{
				if(!rb.active)	continue;

				rb.time += elapsedTime;
				if(rb.time >= removeTime)
				{
					rb.active = false;
					nrofActive--;
				}
			}
		}

		/// <summary>
		/// Draws in its own batch, in screen space like the board.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch, float elapsedTime)
		{
			if(nrofActive == 0 || GameSettings.CurrentPuzzle == null)	return;

			BlockTypeData blockTypeData = GameSettings.CurrentPuzzle.BlockTypeData;
			Texture2D texture = GameSettings.CurrentPuzzle.Texture;
			float scale = GameSettings.Global.Scale;
			Vector2 halfTile = new Vector2(GameSettings.tileSize.X * 0.5f, GameSettings.tileSize.Y * 0.5f);

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

			foreach(RemovedBlock rb in values)
			{
				if(!rb.active)	continue;

				// 0 when removed, 1 when gone.
				float t = Math.Min(1f, rb.time / removeTime);
				float alpha = 1f - t;

				Vector2 center = (rb.boardPosition + GameSettings.PuzzlePosition + halfTile) * scale;

				// The ring: a blank cell in the block's colour, growing faster than the tile.
				DrawRing(spriteBatch, center, halfTile * scale * (1f + t * 0.8f), ColorForBlockType(rb.blockType) * (alpha * 0.6f), Math.Max(1, (int)(3 * scale)));

				if(texture != null && blockTypeData != null && blockTypeData.ContainsKey(rb.blockType))
				{
					Rectangle sourceRectangle = blockTypeData[rb.blockType].SourceRectangle;
					spriteBatch.Draw(texture, center, sourceRectangle, Color.White * alpha, 0f,
						new Vector2(sourceRectangle.Width * 0.5f, sourceRectangle.Height * 0.5f), scale * (1f + t * 0.5f), SpriteEffects.None, 0);
				}
			}

			spriteBatch.End();
		}

		private static void DrawRing(SpriteBatch spriteBatch, Vector2 center, Vector2 halfSize, Color color, int width)
		{
			Rectangle outer = new Rectangle((int)(center.X - halfSize.X), (int)(center.Y - halfSize.Y), (int)(halfSize.X * 2), (int)(halfSize.Y * 2));
			FloodedRenderEngine.Drawing.DrawingManager.DrawFilledRectangle(0f, new Rectangle(outer.X, outer.Y, outer.Width, width), color, true, spriteBatch);
			FloodedRenderEngine.Drawing.DrawingManager.DrawFilledRectangle(0f, new Rectangle(outer.X, outer.Bottom - width, outer.Width, width), color, true, spriteBatch);
			FloodedRenderEngine.Drawing.DrawingManager.DrawFilledRectangle(0f, new Rectangle(outer.X, outer.Y + width, width, outer.Height - width * 2), color, true, spriteBatch);
			FloodedRenderEngine.Drawing.DrawingManager.DrawFilledRectangle(0f, new Rectangle(outer.Right - width, outer.Y + width, width, outer.Height - width * 2), color, true, spriteBatch);
		}

		/// <summary>
		/// The colour of a block type: the base colours 0-7 and 9; the multiplier (13-22) and
		/// colour-remover (23-30) specials take the colour of the base type they explode as (see
		/// PatternLoader's type table); anything else is white.
		/// </summary>
		public static Color ColorForBlockType(int blockType)
		{
			switch(blockType)
			{
				case 15: case 27: blockType = 0; break;
				case 13: case 23: blockType = 1; break;
				case 14: case 26: blockType = 2; break;
				case 18: case 24: blockType = 3; break;
				case 19: case 28: blockType = 4; break;
				case 20: case 25: blockType = 5; break;
				case 21: case 29: blockType = 6; break;
				case 22: case 30: blockType = 9; break;
			}

			switch(blockType)
			{
				case 0: return new Color(224, 52, 44);		// red
				case 1: return new Color(44, 112, 232);		// blue
				case 2: return new Color(64, 190, 60);		// green
				case 3: return new Color(242, 208, 40);		// yellow
				case 4: return new Color(156, 72, 204);		// purple
				case 5: return new Color(246, 138, 32);		// orange
				case 6: return new Color(40, 200, 212);		// cyan
				case 7: return new Color(240, 112, 182);	// pink
				case 9: return new Color(236, 236, 236);	// white
				default: return Color.White;
			}
		}
	}
}
