/*
 * Shows score pop-ups. The ScoreEffects component keeps a list of ScoreEffect. AddParticle appends
 * one per score. Update adds the elapsed seconds to each effect's age and removes it once age
 * reaches life. Draw wraps all effects in one sprite batch, and each effect draws a shadow pass
 * and then a coloured pass. The fonts are static and shared by every effect; LoadContent sets
 * them, UnloadContent clears them, and while either is null effects draw nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TKara
{
	/// <summary>
	/// One score number shown where a match was made: "+" and the score in the block's colour,
	/// rising a tile and a half and fading out.
	/// </summary>
	public class ScoreEffect
	{
		private static SpriteFont font;
		private static NrFont nrFont;

		/// <summary>
		/// Board position (unscaled, without PuzzlePosition), as Block.Position.
		/// </summary>
		public Vector2 position;
		public string scoreString;
		public ScoreEffectType type;
		public int blockType;
		/// <summary>
		/// Seconds since creation; with life it gives the 0–1 progress used for fading and rising.
		/// </summary>
		public float age;
		public float life = 1f;

		/// <summary>
		/// The fonts belong to the gameplay screen, which unloads them.
		/// </summary>
		public static void LoadContent(SpriteFont fontBold, NrFont nrFontSmall, ContentManager content)
		{
			font = fontBold;
			nrFont = nrFontSmall;
		}

		public static void UnloadContent()
		{
			font = null;
			nrFont = null;
		}

		public ScoreEffect(Vector2 position, int score, ScoreEffectType type, int blockType)
		{
			this.position = position;
			this.scoreString = score.ToString();
			this.type = type;
			this.blockType = blockType;
		}

		public void Draw(SpriteBatch spriteBatch)
		{
			if (font == null || nrFont == null) return;

			float scale = GameSettings.Global.Scale;
			// Alpha stays 1 for the first half of the life and then falls linearly, so t = 0.75
			// gives 0.5 and t = 1 gives 0.
			float t = age / life;
			float alpha = Math.Min(1f, 2f - t * 2f);
			Color color = RemovedBlocks.ColorForBlockType(blockType) * alpha;
			Color shadow = Color.Black * (alpha * 0.5f);
			// The Y offset goes from half a tile down at t = 0 to one tile up at t = 1, a 1.5-tile
			// rise; the sum is scaled at the end.
			Vector2 center = (position + GameSettings.PuzzlePosition + new Vector2(GameSettings.tileSize.X * 0.5f, GameSettings.tileSize.Y * (0.5f - 1.5f * t))) * scale;

			float numberScale = scale;
			float digitsWidth = nrFont.tileWidth * scoreString.Length * numberScale;
			// Scales the "+" so its line height equals the digit tile height.
			float signScale = nrFont.tileHeight * numberScale / font.LineSpacing;
			float signWidth = font.MeasureString("+").X * signScale;
			// The left edge is set so the sign and digits together are centred on center.X; the
			// origins centre both vertically on center.Y.
			Vector2 left = new Vector2(center.X - (signWidth + digitsWidth) * 0.5f, center.Y);
			Vector2 signOrigin = new Vector2(0f, font.LineSpacing * 0.5f);
			Vector2 digitsOrigin = new Vector2(0f, nrFont.tileHeight * 0.5f);
			Vector2 digitsPos = left + new Vector2(signWidth, 0f);
			Vector2 shadowOffset = new Vector2(1f, 1f) * scale;

			spriteBatch.DrawString(font, "+", left + shadowOffset, shadow, 0f, signOrigin, signScale, SpriteEffects.None, 0f);
			nrFont.DrawText(spriteBatch, scoreString, digitsPos + shadowOffset, digitsOrigin, shadow, numberScale);
			spriteBatch.DrawString(font, "+", left, color, 0f, signOrigin, signScale, SpriteEffects.None, 0f);
			nrFont.DrawText(spriteBatch, scoreString, digitsPos, digitsOrigin, color, numberScale);
		}
	}

	/// <summary>
	/// Keeps the live ScoreEffects: Update ages them and drops the finished ones, Draw draws them
	/// in screen space over the board.
	/// </summary>
	public class ScoreEffects : DrawableGameComponent
	{
		private readonly List<ScoreEffect> effects = new List<ScoreEffect>();
		private SpriteBatch spriteBatch;

		public ScoreEffects(Game game, ContentManager content) : base(game)
		{
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);
		}

		public void AddParticle(Vector2 position, int score, ScoreEffectType type, int blockType)
		{
			effects.Add(new ScoreEffect(position, score, type, blockType));
		}

		public override void Update(GameTime gameTime)
		{
			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
			// Walks backwards so RemoveAt does not shift an unvisited effect into the current
			// index.
			for (int i = effects.Count - 1; i >= 0; i--)
			{
				effects[i].age += elapsedTime;
				if (effects[i].age >= effects[i].life)
					effects.RemoveAt(i);
			}
		}

		public override void Draw(GameTime gameTime)
		{
			// spriteBatch stays null until LoadContent runs.
			if (effects.Count == 0 || spriteBatch == null) return;

			spriteBatch.Begin();
			foreach (ScoreEffect effect in effects)
				effect.Draw(spriteBatch);
			spriteBatch.End();
		}
	}
}
