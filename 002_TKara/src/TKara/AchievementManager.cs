using System;
using System.Collections.Generic;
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

		/// <summary>
		/// Announcements waiting for the banner, oldest first. The base keeps its own queue
		/// private, so the banner keeps this one with the same timing.
		/// </summary>
		private List<int> banners;
		private float bannerAnimTime;
		private float bannerWaitTime;
		private bool bannerTransitioningOn;

		/// <summary>
		/// Same timings as the base queue: slide in 0.5 s, stay 3.5 s, slide out 0.5 s.
		/// </summary>
		private const float bannerWaitTimeMax = 3.5f;
		private const float bannerWidth = 480f;
		private const float bannerHeight = 72f;
		private const int borderWidth = 3;

		public AchievementManager(ContentManager content, SpriteFont _font)
			: base(content, _font)
		{
			font = _font;
			banners = new List<int>();
			bannerAnimTime = 0f;
			bannerWaitTime = bannerWaitTimeMax;
			bannerTransitioningOn = true;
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
		/// Queues the banner for an achievement earned for the first time, as the base queues its
		/// announcement.
		/// </summary>
		public override void Add(int achivementType, bool isOnline, bool skipAnnouncement)
		{
			bool announce = !skipAnnouncement && !HasAchievement(achivementType) && !AchievementInfo[achivementType].Hidden;

			base.Add(achivementType, isOnline, skipAnnouncement);

			if (announce)
			{
				banners.Add(achivementType);
			}
		}

		/// <summary>
		/// Runs the base queue and the banner's own.
		/// </summary>
		public new void Update(float elapsedTime)
		{
			base.Update(elapsedTime);

			if (banners.Count > 0)
			{
				if (bannerTransitioningOn)
				{
					bannerAnimTime = Math.Min(1f, bannerAnimTime + elapsedTime * 2);
					if (bannerAnimTime == 1)
					{
						bannerWaitTime -= elapsedTime;
						if (bannerWaitTime <= 0)
						{
							bannerTransitioningOn = false;
							bannerWaitTime = bannerWaitTimeMax;
						}
					}
				}
				else
				{
					bannerAnimTime = Math.Max(0f, bannerAnimTime - elapsedTime * 2);
					if (bannerAnimTime == 0)
					{
						banners.RemoveAt(0);
						bannerTransitioningOn = true;
					}
				}
			}
		}

		/// <summary>
		/// The banner slides down from the top edge: the achievement's image on the left, the
		/// "unlocked" line and the achievement's name beside it.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch)
		{
			if (banners.Count == 0 || bannerAnimTime <= 0)
				return;

			AchievementInfo info = AchievementInfo[banners[0]];

			Color clr = boxColor * bannerAnimTime;
			Color clrBorder = boxBorderColor * bannerAnimTime;
			Color textColor = new Color(237, 233, 173) * bannerAnimTime;

			float dpiScale = GameSettings.Global.DPIScale;
			int width = Math.Min((int)(bannerWidth * dpiScale), Math.Min(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y));
			int height = (int)(bannerHeight * dpiScale);

			Rectangle box = new Rectangle((GameSettings.Global.screenResolution.X - width) / 2, (int)(-height + (height + borderWidth) * bannerAnimTime), width, height);

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null);

			DrawingManager.DrawFilledRectangle(1.0f, new Rectangle(box.X - borderWidth, box.Y - borderWidth, box.Width + borderWidth * 2, box.Height + borderWidth * 2), clrBorder, true, spriteBatch);
			DrawingManager.DrawFilledRectangle(1.0f, box, clr, true, spriteBatch);

			// The image fits the box height minus 8 px of margin.
			Texture2D image = info.Texture != null ? info.Texture : texture_neutral;
			float imageSize = box.Height - 8f;
			float imageScale = imageSize / Math.Max(image.Width, image.Height);
			spriteBatch.Draw(image, new Vector2(box.X + 4, box.Y + box.Height * 0.5f), null, Color.White * bannerAnimTime, 0f, new Vector2(0f, image.Height * 0.5f), imageScale, SpriteEffects.None, 0f);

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
