using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;

namespace TKara
{
	/// <summary>
	/// One message shown during play, at a position in screen pixels (scaled): NoMoreMoves, a
	/// caption in the middle of the screen while the board resets; PickedStar, the objective star
	/// growing and rising from its block; ScoreToMeter, the collected score (value) flying into the
	/// level meter; HurryUpArrowDown, an arrow bobbing above the time counter; Careful, a red
	/// warning beside the moves counter. Texts use the screen manager's bold font; pictures are
	/// tiles of the game's materials.
	/// </summary>
	public class MessageEffect
	{
		private static Rectangle starSource;
		private static Rectangle arrowSource;
		private static bool loaded;

		public Vector2 position;
		public MessageEffectType type;
		public int value;
		public string text;
		public float age;
		public float life;

		/// <summary>
		/// Reads the star (game tiles) and arrow (menu tiles) cells; the gameplay screen has loaded
		/// both materials by then.
		/// </summary>
		public static void LoadContent(ContentManager content)
		{
			if (GameSettings.ObjectMaterial != null)
				starSource = GameSettings.ObjectMaterial.GetTileByName("mode_star").SourceRectangle;
			if (GameSettings.Global.MenuMaterial != null)
				arrowSource = GameSettings.Global.MenuMaterial.GetTileByName("messageArrowNext").SourceRectangle;
			loaded = true;
		}

		public static void UnloadContent()
		{
			loaded = false;
		}

		public MessageEffect(Vector2 position, MessageEffectType type, int value)
		{
			this.position = position;
			this.type = type;
			this.value = value;

			switch (type)
			{
				case MessageEffectType.NoMoreMoves: life = 3f; text = StringsBase.Get("effect_nomoremoves"); break;
				case MessageEffectType.PickedStar: life = 0.8f; break;
				case MessageEffectType.ScoreToMeter: life = 0.6f; text = value.ToString(); break;
				case MessageEffectType.HurryUpArrowDown: life = 2f; break;
				case MessageEffectType.Careful: life = 2f; text = StringsBase.Get("effect_careful"); break;
			}
		}

		public void Draw(SpriteBatch spriteBatch, SpriteFont font)
		{
			float scale = GameSettings.Global.Scale;
			float t = age / life;
			// In over the first tenth, out over the last quarter.
			float alpha = Math.Min(1f, Math.Min(t * 10f, (1f - t) * 4f));

			switch (type)
			{
				case MessageEffectType.NoMoreMoves:
				{
					if (font == null || text == null) return;
					Vector2 size = font.MeasureString(text);
					float textScale = Math.Min(1.2f * scale, GameSettings.Global.screenResolution.X * 0.8f / size.X);
					textScale *= 1f + 0.3f * Math.Max(0f, 1f - t * 10f);
					DrawText(spriteBatch, font, text, position, size * 0.5f, Color.White * alpha, textScale);
					break;
				}
				case MessageEffectType.PickedStar:
				{
					if (!loaded || GameSettings.ObjectMaterial == null || starSource.Width == 0) return;
					float tiles = 1f + t;
					Vector2 pos = position - new Vector2(0f, GameSettings.tileSize.Y * t * scale);
					spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, pos, starSource, Color.White * (1f - t), t * MathHelper.Pi,
						new Vector2(starSource.Width * 0.5f, starSource.Height * 0.5f), tiles * GameSettings.tileSize.X * scale / starSource.Width, SpriteEffects.None, 0f);
					break;
				}
				case MessageEffectType.ScoreToMeter:
				{
					if (font == null || UISystem.level1Position == null || UISystem.level1Position.Length == 0) return;
					// Speeds up towards the meter and shrinks to half size.
					float ease = t * t;
					Vector2 pos = Vector2.Lerp(position, UISystem.level1Position[0], ease);
					float textScale = 0.6f * scale * (1f - 0.5f * ease);
					DrawText(spriteBatch, font, text, pos, font.MeasureString(text) * 0.5f, new Color(234, 161, 2) * (1f - ease * 0.5f), textScale);
					break;
				}
				case MessageEffectType.HurryUpArrowDown:
				{
					if (!loaded || GameSettings.Global.MenuMaterial == null || arrowSource.Width == 0) return;
					float bob = (float)Math.Sin(age * 8f) * 6f * scale;
					// The arrow points right; turned a quarter it points down, its tip at position.
					spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, position + new Vector2(0f, bob), arrowSource, Color.White * alpha, MathHelper.PiOver2,
						new Vector2(arrowSource.Width, arrowSource.Height * 0.5f), 0.6f * GameSettings.tileSize.X * scale / arrowSource.Width, SpriteEffects.None, 0f);
					break;
				}
				case MessageEffectType.Careful:
				{
					if (font == null || text == null) return;
					Vector2 size = font.MeasureString(text);
					float textScale = 0.5f * scale * (1f + 0.3f * Math.Max(0f, 1f - t * 10f));
					DrawText(spriteBatch, font, text, position, new Vector2(0f, size.Y), new Color(204, 0, 0) * alpha, textScale);
					break;
				}
			}
		}

		/// <summary>
		/// Text over a black shadow.
		/// </summary>
		private static void DrawText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Vector2 origin, Color color, float scale)
		{
			spriteBatch.DrawString(font, text, position + new Vector2(2f, 2f), Color.Black * (color.A / 255f * 0.6f), 0f, origin, scale, SpriteEffects.None, 0f);
			spriteBatch.DrawString(font, text, position, color, 0f, origin, scale, SpriteEffects.None, 0f);
		}
	}

	/// <summary>
	/// Keeps the live MessageEffects: Update ages them and drops the finished ones, Draw draws them
	/// in screen space.
	/// </summary>
	public class MessageEffects : DrawableGameComponent
	{
		private readonly List<MessageEffect> effects = new List<MessageEffect>();
		private SpriteBatch spriteBatch;

		public MessageEffects(Game game, ContentManager content) : base(game)
		{
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);
		}

		public void AddParticle(Vector2 position, MessageEffectType type)
		{
			AddParticle(position, type, 0);
		}

		public void AddParticle(Vector2 position, MessageEffectType type, int value)
		{
			effects.Add(new MessageEffect(position, type, value));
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
			if (effects.Count == 0 || spriteBatch == null || TeakGame.screenManager == null) return;

			SpriteFont font = TeakGame.screenManager.FontBold;
			spriteBatch.Begin();
			foreach (MessageEffect effect in effects)
				effect.Draw(spriteBatch, font);
			spriteBatch.End();
		}
	}
}
