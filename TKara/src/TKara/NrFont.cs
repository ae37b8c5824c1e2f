using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TKara
{
	/// <summary>
	/// A bitmap digit font: one texture (Textures/Fonts/asset) holding the glyphs "0123456789:%"
	/// side by side in one row of tiles. Other characters (spaces, signs) leave a blank tile.
	/// Each font loads its texture through a content manager of its own, so UnloadContent frees
	/// only this font's copy.
	/// </summary>
	public class NrFont
	{
		private const string glyphs = "0123456789:%";

		public int tileWidth;
		public int tileHeight;
		/// <summary>
		/// Extra pixels between two glyphs (negative draws them closer).
		/// </summary>
		private int spacing;

		private ContentManager content;
		private Texture2D texture;

		public NrFont(string asset, int tileWidth, int tileHeight) : this(asset, tileWidth, tileHeight, 0) { }

		public NrFont(string asset, int tileWidth, int tileHeight, int spacing)
		{
			this.tileWidth = tileWidth;
			this.tileHeight = tileHeight;
			this.spacing = spacing;

			ContentManager gameContent = TeakGame.screenManager.Content;
			content = new ContentManager(gameContent.ServiceProvider, gameContent.RootDirectory);
			texture = content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Fonts/" + asset);
		}

		/// <summary>
		/// Draws the text centred on position.
		/// </summary>
		public void DrawText(SpriteBatch spriteBatch, string text, Vector2 position, Color color, float scale)
		{
			if (text == null) return;
			Vector2 origin = new Vector2(((tileWidth + spacing) * text.Length - spacing) * 0.5f, tileHeight * 0.5f);
			DrawText(spriteBatch, text, position, origin, color, scale);
		}

		/// <summary>
		/// Draws the text with its top left at position - origin * scale (origin in font pixels, as
		/// SpriteBatch takes it). Does nothing once the font is unloaded.
		/// </summary>
		public void DrawText(SpriteBatch spriteBatch, string text, Vector2 position, Vector2 origin, Color color, float scale)
		{
			if (text == null || texture == null || texture.IsDisposed) return;

			for (int i = 0; i < text.Length; i++)
			{
				int glyph = glyphs.IndexOf(text[i]);
				if (glyph < 0) continue;

				Rectangle source = new Rectangle(glyph * tileWidth, 0, tileWidth, tileHeight);
				// Each glyph moves right by shifting the origin left, so the scale applies to the
				// spacing too.
				spriteBatch.Draw(texture, position, source, color, 0f, origin - new Vector2(i * (tileWidth + spacing), 0), scale, SpriteEffects.None, 0f);
			}
		}

		public void UnloadContent()
		{
			texture = null;
			if (content != null)
			{
				content.Unload();
				content.Dispose();
				content = null;
			}
		}
	}
}
