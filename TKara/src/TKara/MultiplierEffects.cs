using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TKara
{
	/// <summary>
	/// One effect shown on a block when a match pays out. What value means depends on the type:
	/// Pattern: the pattern's score (a number that rises); PatternImage, PatternImageNoRotation,
	/// PatternImagePump: the index in Blocks.patterns of the pattern whose picture is shown (spun
	/// and grown, grown, or pumped); BlockMultiplier: the multiplier ("x3"); ExtraBlock: the rank
	/// of a block past the fourth ("+1").
	/// </summary>
	public class MultiplierEffect
	{
		private static SpriteFont font;
		private static NrFont nrFont;

		/// <summary>
		/// Board position (unscaled, without PuzzlePosition), as Block.Position.
		/// </summary>
		public Vector2 position;
		public int value;
		public MultiplierEffectType type;
		public int blockType;
		public float age;
		public float life;

		/// <summary>
		/// The fonts belong to the gameplay screen, which unloads them.
		/// </summary>
		public static void LoadContent(SpriteFont fontBold, NrFont nrFontBig, ContentManager content)
		{
			font = fontBold;
			nrFont = nrFontBig;
		}

		public static void UnloadContent()
		{
			font = null;
			nrFont = null;
		}

		public MultiplierEffect(Vector2 position, int value, MultiplierEffectType type, int blockType)
		{
			this.position = position;
			this.value = value;
			this.type = type;
			this.blockType = blockType;
			life = (type == MultiplierEffectType.PatternImage || type == MultiplierEffectType.PatternImageNoRotation) ? 0.8f : 1.2f;
		}

		public void Draw(SpriteBatch spriteBatch)
		{
			float scale = GameSettings.Global.Scale;
			float t = age / life;
			// Fully seen for the first half, then fading.
			float alpha = Math.Min(1f, 2f - t * 2f);
			Vector2 center = (position + GameSettings.PuzzlePosition + new Vector2(GameSettings.tileSize.X * 0.5f, GameSettings.tileSize.Y * 0.5f)) * scale;
			Color color = RemovedBlocks.ColorForBlockType(blockType);

			switch (type)
			{
				case MultiplierEffectType.Pattern:
					if (nrFont == null) return;
					center.Y -= GameSettings.tileSize.Y * t * scale;
					DrawNumber(spriteBatch, value.ToString(), center, color * alpha, 0.5f * scale);
					break;

				case MultiplierEffectType.PatternImage:
				case MultiplierEffectType.PatternImageNoRotation:
				case MultiplierEffectType.PatternImagePump:
					if (value < 0 || value >= Blocks.patterns.Count) return;
					Texture2D texture = Blocks.patterns[value].patternTexture;
					if (texture == null || texture.IsDisposed) return;

					float size = 1f + t * 2f;
					float rotation = 0f;
					if (type == MultiplierEffectType.PatternImage)
						rotation = t * MathHelper.Pi;
					else if (type == MultiplierEffectType.PatternImagePump)
						size = 1.3f + 0.3f * (float)Math.Sin(t * MathHelper.TwoPi * 3);
					// size is in tiles.
					float imageScale = size * GameSettings.tileSize.X * scale / texture.Width;
					spriteBatch.Draw(texture, center, null, Color.White * alpha, rotation, new Vector2(texture.Width * 0.5f, texture.Height * 0.5f), imageScale, SpriteEffects.None, 0f);
					break;

				case MultiplierEffectType.BlockMultiplier:
				case MultiplierEffectType.ExtraBlock:
					if (font == null || nrFont == null) return;
					// Pops from 1.6 times size to normal in the first fifth of its life.
					float pop = 1f + 0.6f * Math.Max(0f, 1f - t * 5f);
					float numberScale = (type == MultiplierEffectType.BlockMultiplier ? 0.6f : 0.35f) * pop * scale;
					string sign = type == MultiplierEffectType.BlockMultiplier ? "x" : "+";
					string digits = value.ToString();
					center.Y -= GameSettings.tileSize.Y * 0.5f * t * scale;

					float digitsWidth = nrFont.tileWidth * digits.Length * numberScale;
					float signScale = nrFont.tileHeight * numberScale / font.LineSpacing;
					float signWidth = font.MeasureString(sign).X * signScale;
					Vector2 left = new Vector2(center.X - (digitsWidth + signWidth) * 0.5f, center.Y);

					spriteBatch.DrawString(font, sign, left, color * alpha, 0f, new Vector2(0f, font.LineSpacing * 0.5f), signScale, SpriteEffects.None, 0f);
					DrawNumber(spriteBatch, digits, left + new Vector2(signWidth + digitsWidth * 0.5f, 0f), color * alpha, numberScale);
					break;
			}
		}

		/// <summary>
		/// The number centred on position, over a black shadow.
		/// </summary>
		private static void DrawNumber(SpriteBatch spriteBatch, string text, Vector2 position, Color color, float scale)
		{
			Vector2 origin = new Vector2(nrFont.tileWidth * text.Length * 0.5f, nrFont.tileHeight * 0.5f);
			nrFont.DrawText(spriteBatch, text, position + new Vector2(2f, 2f), origin, Color.Black * (color.A / 255f * 0.5f), scale);
			nrFont.DrawText(spriteBatch, text, position, origin, color, scale);
		}
	}

	/// <summary>
	/// Keeps the live MultiplierEffects: Update ages them and drops the finished ones, Draw draws
	/// them in screen space over the board.
	/// </summary>
	public class MultiplierEffects : DrawableGameComponent
	{
		private readonly List<MultiplierEffect> effects = new List<MultiplierEffect>();
		private SpriteBatch spriteBatch;

		public MultiplierEffects(Game game, ContentManager content) : base(game)
		{
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);
		}

		public void AddParticle(Vector2 position, int value, MultiplierEffectType type, int blockType)
		{
			effects.Add(new MultiplierEffect(position, value, type, blockType));
		}

		public override void Update(GameTime gameTime)
		{
			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
			for (int i = effects.Count - 1; i >= 0; i--)
			{
				effects[i].age += elapsedTime;
				if (effects[i].age >= effects[i].life)
					effects.RemoveAt(i);
			}
		}

		public override void Draw(GameTime gameTime)
		{
			if (effects.Count == 0 || spriteBatch == null) return;

			spriteBatch.Begin();
			foreach (MultiplierEffect effect in effects)
				effect.Draw(spriteBatch);
			spriteBatch.End();
		}
	}
}
