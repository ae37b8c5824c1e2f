using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
using SharedClasses;

namespace TKara
{
	/// <summary>
	/// The game's achievements (one per AchievementType, all visible) and the banner that
	/// announces a newly earned one at the top of the screen. When each is earned is decided by
	/// the callers.
	/// </summary>
	public class AchievementManager : AchievementManagerBase
	{
		private const string textureFolder = "Textures/Achievements/";

		private SpriteFont font;
		private string headerText;

		private const float bannerWidth = 480f;
		private const float bannerHeight = 72f;
		private const int borderWidth = 3;

		public AchievementManager(ContentManager content, SpriteFont _font)
			: base(content, _font)
		{
			font = _font;
			fontSize = 0.4f;

			texture_neutral = content.Load<Texture2D>(textureFolder + "achievement_neutral");
			headerText = StringsBase.Get("achievement_unlocked");

			foreach (AchievementType achievementType in Enum.GetValues(typeof(AchievementType)))
			{
				string name = achievementType.ToString();
				string key = "achievement_" + name.ToLowerInvariant();

				// Online ids start at 1; the Google Play id is the type's name.
				AddAchievementInfo(achievementType,
					StringsBase.Get(key),
					StringsBase.Get(key + "_desc"),
					false,
					(int)achievementType + 1,
					content.Load<Texture2D>(textureFolder + name),
					null,
					name);
			}
		}

		/// <summary>
		/// The banner of the base's announcement queue slides down from the top edge: the
		/// achievement's image on the left, the "unlocked" line and the achievement's name beside it.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch)
		{
			if (announcements.Count == 0 || animTime <= 0)
				return;

			AchievementInfo info = AchievementInfo[announcements[0]];

			Color clr = boxColor * animTime;
			Color clrBorder = boxBorderColor * animTime;
			Color textColor = new Color(237, 233, 173) * animTime;

			float dpiScale = GameSettings.Global.DPIScale;
			int width = Math.Min((int)(bannerWidth * dpiScale), Math.Min(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y));
			int height = (int)(bannerHeight * dpiScale);

			Rectangle box = new Rectangle((GameSettings.Global.screenResolution.X - width) / 2, (int)(-height + (height + borderWidth) * animTime), width, height);

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null);

			DrawingManager.DrawFilledRectangle(1.0f, new Rectangle(box.X - borderWidth, box.Y - borderWidth, box.Width + borderWidth * 2, box.Height + borderWidth * 2), clrBorder, true, spriteBatch);
			DrawingManager.DrawFilledRectangle(1.0f, box, clr, true, spriteBatch);

			// The image fits the box height minus 8 px of margin.
			Texture2D image = info.Texture != null ? info.Texture : texture_neutral;
			float imageSize = box.Height - 8f;
			float imageScale = imageSize / Math.Max(image.Width, image.Height);
			spriteBatch.Draw(image, new Vector2(box.X + 4, box.Y + box.Height * 0.5f), null, Color.White * animTime, 0f, new Vector2(0f, image.Height * 0.5f), imageScale, SpriteEffects.None, 0f);

			float textLeft = box.X + 4 + imageSize + 8;
			float textWidth = box.Right - 4 - textLeft;

			DrawFitted(spriteBatch, headerText, new Vector2(textLeft, box.Y + box.Height * 0.3f), textWidth, fontSize * 0.7f * dpiScale, textColor);
			DrawFitted(spriteBatch, info.Name, new Vector2(textLeft, box.Y + box.Height * 0.68f), textWidth, fontSize * dpiScale, textColor);

			spriteBatch.End();
		}

		/// <summary>
		/// Draws one line, left-aligned and vertically centred on position, shrunk to fit width.
		/// </summary>
		private void DrawFitted(SpriteBatch spriteBatch, string text, Vector2 position, float width, float maxScale, Color color)
		{
			if (string.IsNullOrEmpty(text))
				return;

			Vector2 size = font.MeasureString(text);
			float scale = Math.Min(maxScale, width / size.X);
			spriteBatch.DrawString(font, text, position, color, 0f, new Vector2(0f, size.Y * 0.5f), scale, SpriteEffects.None, 0f);
		}
	}
}
