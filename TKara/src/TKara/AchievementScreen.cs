/*
 * Shows a vertically scrolling list of achievement boxes, one per entry not marked Hidden, with
 * flick momentum. HandleInput turns flicks, scroll input and presses into a velocity or a direct
 * position change. Update moves the list by that velocity, slows it down and keeps the position
 * within limits set by the number of visible achievements. Draw lays out the boxes from
 * -scrollPosition.Y downward, using ItemSize.Y as the step between entries. ResolutionChanged
 * rescales ItemSize.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;
using FloodedRenderEngine.Drawing;
using SharedClasses.PivotMenuSystem;

namespace TKara
{
	class AchievementScreen : PivotMenuScreen
	{

		private Vector2 scrollPosition;
		private Vector2 scrollSpeed;
		/// <summary>
		/// Set when scroll input has already moved the list this frame, so Update does not add
		/// scrollSpeed a second time. HandleInput clears it again on its next call.
		/// </summary>
		private bool skipAutoScroll;


		/// <summary>
		/// Only Y is read here. It is the vertical step between entries and the unit for both
		/// scroll limits. It holds unscaled values until ResolutionChanged runs.
		/// </summary>
		private Vector2 ItemSize = new Vector2(700, 103);



		public AchievementScreen()
			: base()
		{
			this.scrollSpeed = Vector2.Zero;
			this.scrollPosition = Vector2.Zero;
			this.DisplayBackBtn = true;
			this.TransitionOnTime = 0.5f;
			this.TransitionOffTime = 0.5f;
			this.EnabledGestures = GestureType.Tap | GestureType.Flick;
		}

		protected override void OnCancel()
		{
			this.ExitScreen();
			base.OnCancel();
		}

		public override void ResolutionChanged()
		{
			base.ResolutionChanged();
			float scale = GameSettings.Global.Scale;
			// With a scale of 0.5 this gives 350 x 51.5, so the step and the limits shrink along
			// with the drawn boxes.
			this.ItemSize = new Vector2(700 * scale, 103 * scale);
		}

		const int boxWidth = 700;
		const int boxHeight = 78;
		public override void LoadContent()
		{
			// Starting at -ItemSize.Y places the first box one step below the top (y = 103 at
			// scale 1). This is the same value as the lower limit in Update.
			this.scrollPosition = new Vector2(0, -ItemSize.Y);
			base.LoadContent();
		}
		public override void HandleInput(InputState input)
		{
			base.HandleInput(input);
			// With one or no visible achievements, input never changes the scroll.
			if (TKara.ScreenManager.AchievementManager.NrOfVisibleAchievements > 1)
			{
				skipAutoScroll = false;
				if (input.NewFlick)
				{
					this.scrollSpeed = input.FlickAmount;
				}
				else if (input.NewScroll)
				{
					this.scrollSpeed = input.ScrollAmount;
					// The scroll amount moves the list at once and is also kept as speed. On the
					// next frame skipAutoScroll is false again, so the kept speed carries on as
					// momentum.
					this.scrollPosition += input.ScrollAmount;
					skipAutoScroll = true;

				}
				else if (input.IsMouseDown())
				{
					// A press with no flick or scroll stops any momentum.
					this.scrollSpeed = Vector2.Zero;
				}
			}
		}

		public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{

			base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

			//Update Scroll
			float speedY = scrollSpeed.Y;
			// Clamping sits inside this check, so the position is limited only while the list is
			// moving.
			if (Math.Abs(speedY) > 0)
			{
				if (!skipAutoScroll)
				{
					// Speed is added once per update, not scaled by elapsedTime.
					scrollPosition += scrollSpeed;

					float limit = 1;

					if ((speedY > limit || speedY < -limit))
					{
						// Each frame keeps (1 - 2*elapsedTime) of the speed. At 1/60 s a speed of
						// 30 drops to 29.
						scrollSpeed -= scrollSpeed * elapsedTime * 2f;
					}
					else
					{
						scrollSpeed = Vector2.Zero;
						// Below 1 pixel per frame the list stops, and the position is truncated to
						// whole pixels.
						scrollPosition = new Vector2((int)scrollPosition.X, (int)scrollPosition.Y);
					}
				}

				if (TKara.ScreenManager.AchievementManager.NrOfVisibleAchievements > 1)
				{
					// Upper limit: step times count, minus half the screen height. For 10 entries,
					// a step of 103 and a height of 480, this is 1030 - 240 = 790. The lower limit
					// is -103.
					if ((scrollPosition.Y > ItemSize.Y * TKara.ScreenManager.AchievementManager.NrOfVisibleAchievements - GameSettings.Global.screenResolution.Y * 0.5f))
					{
						scrollPosition.Y = ItemSize.Y * TKara.ScreenManager.AchievementManager.NrOfVisibleAchievements - GameSettings.Global.screenResolution.Y * 0.5f;
					}
					else if ((this.scrollPosition.Y < -ItemSize.Y))
					{
						scrollPosition.Y = -ItemSize.Y;
					}
				}
			}
		}
		public override void Draw(float elapsedTime)
		{
			// While online progress is being collected, no boxes are drawn, but base.Draw still
			// runs.
			if (!TKara.ScreenManager.AchievementManager.IsCollectingOnlineProgress)
			{
				// The first four colours are for earned achievements and the four ending in 2 are
				// for unearned ones. All are faded by TransitionAlpha.
				Color achieveDarkBack = new Color(69, 52, 32) * this.TransitionAlpha;
				Color achieveHighlightBack = new Color(148, 130, 102) * this.TransitionAlpha;
				Color achieveHighlightText = new Color(237, 233, 173) * this.TransitionAlpha;
				Color achieveHighlightShadowText = new Color(0, 0, 0) * this.TransitionAlpha;
				Color achieveDarkBack2 = new Color(69, 52, 32) * this.TransitionAlpha;
				Color achieveHighlightBack2 = new Color(105, 92, 71) * this.TransitionAlpha;
				Color achieveHighlightText2 = new Color(229, 221, 209) * this.TransitionAlpha;
				Color achieveHighlightShadowText2 = new Color(0, 0, 0) * this.TransitionAlpha;

				float scale = GameSettings.Global.Scale;
				this.screenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, null);
				// X centres a box of boxWidth*scale on screen: 800/2 - 700/2 = 50 at scale 1.
				Vector2 position = new Vector2(GameSettings.Global.screenResolution.X * 0.5f - (boxWidth * scale) / 2, -scrollPosition.Y);
				foreach (AchievementInfo info in TKara.ScreenManager.AchievementManager.AchievementInfo.Values)
				{
					if (!info.Hidden)
					{
						Color imageBack = Color.White * this.TransitionAlpha;
						Color rectangleBack = achieveDarkBack;
						Color rectangleHighlight = achieveHighlightBack;
						Color textHighlight = achieveHighlightText;
						Color textHighlightShadow = achieveHighlightShadowText;
						// The neutral texture is the default. Earned entries switch to their own
						// texture if they have one. Unearned entries with no texture show the
						// neutral one dimmed to 70% black.
						Texture2D image = TKara.ScreenManager.AchievementManager.Texture_neutral;
						if (!TKara.ScreenManager.AchievementManager.HasAchievement(info.AchievementType))
						{
							if (info.Texture == null)
							{
								imageBack = Color.Black * this.TransitionAlpha * 0.7f;
							}
							rectangleBack = achieveDarkBack2;
							rectangleHighlight = achieveHighlightBack2;
							textHighlight = achieveHighlightText2;
							textHighlightShadow = achieveHighlightShadowText2;

						}
						else
						{
							if (info.Texture != null)
							{
								image = info.Texture;
							}
						}

						// The outer rectangle is 3 pixels larger on each side than the 700x78 box
						// (706 = 700+6, 84 = 78+6), which leaves a border in rectangleBack.
						DrawingManager.DrawFilledRectangle(0.5f, new Rectangle((int)(position.X - 3 * scale), (int)(position.Y + -3 * scale), (int)(706 * scale), (int)(84 * scale)), rectangleBack * this.TransitionAlpha, true, this.screenManager.SpriteBatch);
						DrawingManager.DrawFilledRectangle(0.45f, new Rectangle((int)position.X, (int)position.Y, (int)(boxWidth * scale), (int)(boxHeight * scale)), rectangleHighlight * this.TransitionAlpha, true, this.screenManager.SpriteBatch);
						// The title bar starts 84 pixels in, past the image, and is 616 pixels
						// wide, reaching the box's right edge (84+616 = 700).
						DrawingManager.DrawFilledRectangle(0.4f, new Rectangle((int)(position.X + 84 * scale), (int)position.Y, (int)(616 * scale), (int)(29 * scale)), rectangleBack * this.TransitionAlpha, true, this.screenManager.SpriteBatch);
						// The origin at half the image height centres the image vertically on y =
						// 39, the middle of the 78-pixel box.
						screenManager.SpriteBatch.Draw(image, position + new Vector2(10, 39) * scale, null, imageBack, 0, new Vector2(0, image.Height * 0.5f), scale, SpriteEffects.None, 0.3f);
						// The origin (0, half height) keeps text left-aligned and vertically
						// centred on y = 12, inside the 29-pixel title bar. The description uses y
						// = 50 in the same way.
						screenManager.SpriteBatch.DrawString(TeakGame.screenManager.FontBold, info.Name, position + new Vector2(90f, 12f) * scale, textHighlight, 0, TeakGame.screenManager.FontBold.MeasureString(info.Name) * new Vector2(0, 0.5f), 0.45f * scale, SpriteEffects.None, 0.1f);
						screenManager.SpriteBatch.DrawString(TeakGame.screenManager.FontBold, info.Description, position + new Vector2(90f, 50f) * scale, textHighlightShadow, 0, TeakGame.screenManager.FontBold.MeasureString(info.Description) * new Vector2(0, 0.5f), 0.45f * scale, SpriteEffects.None, 0.1f);
						// The step is ItemSize.Y (103) rather than the 84-pixel frame, so the
						// entries are spaced apart.
						position.Y += ItemSize.Y;
					}
				}
				this.screenManager.SpriteBatch.End();
			}

			base.Draw(elapsedTime);
		}

	}


}
