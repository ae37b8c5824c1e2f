using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TKara
{
	/// <summary>
	/// Shows the combo multiplier ("x3") big in the middle of the board when a combo grows: it pops
	/// in, holds, and fades out; a new multiplier restarts it.
	/// </summary>
	public class ComboMultiplierTexts : DrawableGameComponent
	{
		private const float showTime = 1.2f;
		private const float fadeTime = 0.4f;
		private static readonly Color textColor = new Color(255, 220, 90);

		/// <summary>
		/// The gameplay screen's big digit font; it unloads the font, after which nothing is drawn.
		/// </summary>
		private static NrFont nrFont;

		private string multiplierString;
		private float age = showTime;
		private SpriteBatch spriteBatch;

		public ComboMultiplierTexts(Game game) : base(game)
		{
		}

		public static void LoadContent(NrFont nrFontBig, ContentManager content)
		{
			nrFont = nrFontBig;
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);
		}

		public void SetMultiplier(int multiplier)
		{
			multiplierString = multiplier.ToString();
			age = 0f;
		}

		public override void Update(GameTime gameTime)
		{
			if (age < showTime)
				age += (float)gameTime.ElapsedGameTime.TotalSeconds;
		}

		public override void Draw(GameTime gameTime)
		{
			if (age >= showTime || nrFont == null || multiplierString == null || spriteBatch == null || TeakGame.screenManager == null) return;
			SpriteFont font = TeakGame.screenManager.FontBold;
			if (font == null) return;

			float alpha = Math.Min(1f, (showTime - age) / fadeTime);
			// Pops from 1.5 times size to normal in the first 0.15 seconds.
			float scale = GameSettings.Global.Scale * 0.8f * (1f + 0.5f * Math.Max(0f, 1f - age / 0.15f));
			Vector2 center = (GameSettings.PuzzlePosition + new Vector2(GameSettings.tileSize.X * GameSettings.nrOfBlocks.X, GameSettings.tileSize.Y * GameSettings.nrOfBlocks.Y) * 0.5f) * GameSettings.Global.Scale;

			float digitsWidth = nrFont.tileWidth * multiplierString.Length * scale;
			float signScale = nrFont.tileHeight * scale * 0.8f / font.LineSpacing;
			float signWidth = font.MeasureString("x").X * signScale;
			Vector2 left = new Vector2(center.X - (signWidth + digitsWidth) * 0.5f, center.Y);
			Vector2 shadow = new Vector2(3f, 3f) * GameSettings.Global.Scale;

			spriteBatch.Begin();
			for (int pass = 0; pass < 2; pass++)
			{
				// The first pass is the shadow.
				Vector2 offset = pass == 0 ? shadow : Vector2.Zero;
				Color color = pass == 0 ? Color.Black * (alpha * 0.5f) : textColor * alpha;
				spriteBatch.DrawString(font, "x", left + offset, color, 0f, new Vector2(0f, font.LineSpacing * 0.5f), signScale, SpriteEffects.None, 0f);
				nrFont.DrawText(spriteBatch, multiplierString, left + offset + new Vector2(signWidth, 0f), new Vector2(0f, nrFont.tileHeight * 0.5f), color, scale);
			}
			spriteBatch.End();
		}
	}
}
