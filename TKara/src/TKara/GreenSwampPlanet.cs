/*
 * Draws an animated, layered swamp-planet backdrop behind the puzzle grid and releases its assets
 * afterwards. LoadContent builds a private content manager, loads one tile material (a
 * low-resolution one on low-memory devices), caches the source rectangles of its named tiles and,
 * unless custom music is on, starts the looping jungle ambience. Draw composes every layer inside
 * a single SpriteBatch Begin/End, shifting each layer by the gameplay transition offsets times its
 * own factor to give parallax. Update scrolls the clouds and reuses the screenScale computed by
 * the latest Draw. DrawOverGrid adds a front strip into the caller's already begun batch.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using FloodedRenderEngine.Helpers;

namespace TKara
{
	class GreenSwampPlanet : BackgroundScreen, IDisposable
	{
		//white color
		Color whiteColor = Color.White;

		/// <summary>
		/// Source rectangles inside backgroundMaterial.Texture, filled by Load; every draw call
		/// samples the same texture through one of them.
		/// </summary>
		Rectangle blankTexture;
		Rectangle frontTexture;
		Rectangle skyTexture;
		Rectangle sky2Texture;
		Rectangle backgroundTexture;
		Rectangle cloudTexture;
		Rectangle planet1Texture;
		Rectangle planet2Texture;

		/// <summary>
		/// Cloud scroll position in unscaled texture pixels, running from 0 down to
		/// -cloudTexture.Width before Update wraps it back to 0.
		/// </summary>
		float cloudOffsetX;

		ThreadSafeContentManager content;

		/// <summary>
		/// Written by Draw and read by Update, so Update passes the value from the previous frame,
		/// which is 0 before the first Draw.
		/// </summary>
		float screenScale;

		public GreenSwampPlanet()
			: base()
		{
			backgroundType = BackgroundEnum.Background_GreenSwamp;

			cloudOffsetX = 0;
		}

		/// <summary>
		/// Override content loading
		/// </summary>
		/// <param name="contentManager"></param>
		public override void LoadContent(ContentManager contentManager)
		{
			// A content manager owned by this screen, so that Unload here releases the assets this
			// screen loaded.
			content = new ThreadSafeContentManager(
				TKara.TeakGame.screenManager.Game.Services,
				"Content");
			Load(content);
		}

		// loads this background from given content manager
		void Load(ContentManager _content)
		{
			//load normal or low textures
			if (backgroundMaterial == null)
			{
				// The same IsLowMemoryDevice flag makes Draw double its scale, so the low material
				// covers the same screen area.
				if (GameSettings.Global.IsLowMemoryDevice)
					backgroundMaterial = FloodedRenderEngine.Material.LoadMaterial(_content, System.IO.Path.Combine("Textures\\Tiles", "greenswamp_low"));
				else
					backgroundMaterial = FloodedRenderEngine.Material.LoadMaterial(_content, System.IO.Path.Combine("Textures\\Tiles", "greenswamp"));
			}

			//texture regions
			blankTexture = backgroundMaterial.GetTileByName("blank").SourceRectangle;
			frontTexture = backgroundMaterial.GetTileByName("gs_front").SourceRectangle;
			skyTexture = backgroundMaterial.GetTileByName("gs_sky").SourceRectangle;
			sky2Texture = backgroundMaterial.GetTileByName("gs_sky2").SourceRectangle;
			cloudTexture = backgroundMaterial.GetTileByName("gs_cloud").SourceRectangle;
			backgroundTexture = backgroundMaterial.GetTileByName("gs_main").SourceRectangle;
			planet1Texture = backgroundMaterial.GetTileByName("gs_planet1").SourceRectangle;
			planet2Texture = backgroundMaterial.GetTileByName("gs_planet2").SourceRectangle;

			//load music
			if (!GameSettings.Global.CustomMusic)
			{
				ambience = _content.Load<Song>("Audio/Ambience/ambience_jungle_planet");
				MediaPlayer.Play(ambience);
				MediaPlayer.IsRepeating = true;
			}

			// Runs after the material and tile rectangles are set.
			base.LoadContent(_content);
		}

		/// <summary>
		/// Dispose this instance
		/// </summary>
		public void Dispose()
		{
			// After the first call content is null, so a second Dispose only reassigns null.
			if (content != null)
			{
				content.Unload();
				content.Dispose();
			}

			content = null;
		}

		/// <summary>
		/// Override content
		/// </summary>
		public override void UnloadContent()
		{
			backgroundMaterial = null;

            // Stop is skipped when the player's own music has control of the media player.
            if (MediaPlayer.GameHasControl)
            {
			    MediaPlayer.Stop();
            }

			ambience = null;

            // The manager is unloaded and dropped here without Dispose.
            if (content != null)
            {
                content.Unload();
                content = null;
            }

            for (int i = 0; i < 3; i++)
            {
                GC.Collect();
            }

			base.UnloadContent();
		}

		// draw planet
		public override void Draw(SpriteBatch spriteBatch)
		{
			if (!contentLoaded)
				return;

			if (GameplayScreen.transitionOffset == 1) return;

			screenScale = GameSettings.Global.Scale;
			screenScale = (GameSettings.Global.IsLowMemoryDevice ? screenScale * 2 : screenScale);

			
			// All layers below go into this one batch, so they are painted in call order, back to
			// front.
			spriteBatch.Begin();

			//sky
			spriteBatch.Draw(backgroundMaterial.Texture,
				new Rectangle(0, (int)(GameplayScreen.transitionYOffset * backLayerSpeedScale) + 10, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y - 10), 
				blankTexture, new Color(148, 201, 157)
				);

			// While a transition is running, a dark band inbetweenSpace high is drawn just above
			// the sky fill and moves with it.
			if (GameplayScreen.transitionOffset != 0)
				spriteBatch.Draw(backgroundMaterial.Texture,
				new Rectangle(0, (int)(-inbetweenSpace + 10 + GameplayScreen.transitionYOffset * backLayerSpeedScale), GameSettings.Global.screenResolution.X, (int)inbetweenSpace), 
				blankTexture, new Color(1, 15, 24)
				);

			// The horizontal scale is resolution.X / width + 1 using integer division, so the
			// strip always covers the screen; with 800 and 300 that gives 2 + 1 = 3, or 900 px.
			spriteBatch.Draw(backgroundMaterial.Texture,
				new Vector2(0, skyTexture.Height * screenScale + GameplayScreen.transitionYOffset * backLayerSpeedScale), sky2Texture, whiteColor, 0.0f, new Vector2(0, 0),
				new Vector2(GameSettings.Global.screenResolution.X / sky2Texture.Width + 1, screenScale), SpriteEffects.None, 0.0f
			);

			//sky
			for (int x = 0; x < GameSettings.Global.screenResolution.X; x += (int)(skyTexture.Width * screenScale))
			{
				Rectangle current = skyTexture;
				// Crops the last tile so it ends at the screen edge; at 800 px wide, scale 1 and
				// tile width 300, x runs 0, 300, 600 and the last width is min(300, 201) = 201.
				current.Width = Math.Min(current.Width, (int)((GameSettings.Global.screenResolution.X + 1 - x) / screenScale));
				spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(x, GameplayScreen.transitionYOffset * backLayerSpeedScale), current, whiteColor, 0.0f, new Vector2(0, 0),
					screenScale, SpriteEffects.None, 0.0f);
			}

			//front of background
			for (int x = 0; x < GameSettings.Global.screenResolution.X; x += (int)(backgroundTexture.Width * screenScale))
			{
				Rectangle current = backgroundTexture;
				current.Width = Math.Min(current.Width, (int)((GameSettings.Global.screenResolution.X + 1 - x) / screenScale));
				// The origin is the tile's bottom-left, so this layer hangs from the bottom of the
				// screen and moves at half the transition offset.
				spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(x + GameplayScreen.transitionXOffset * 0.5f, GameSettings.Global.screenResolution.Y + GameplayScreen.transitionYOffset * 0.5f), current, whiteColor, 0.0f,
					new Vector2(0, backgroundTexture.Height), screenScale, SpriteEffects.None, 0.0f);
			}

			//planets
			spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(
				GameSettings.Global.screenResolution.X * 0.87f + GameplayScreen.transitionXOffset * 0.5f,
				GameSettings.Global.screenResolution.Y * 0.21f + GameplayScreen.transitionYOffset * 0.45f),
				planet1Texture, whiteColor, 0, new Vector2(planet1Texture.Width * 0.5f, planet1Texture.Height * 0.5f),
				screenScale * 1,
				SpriteEffects.None, 0);
			// Both planets are centred on fixed fractions of the screen and move slightly less
			// than the main layer vertically, 0.44 and 0.45 against 0.5.
			spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(
				GameSettings.Global.screenResolution.X * 0.12f + GameplayScreen.transitionXOffset * 0.5f,
				GameSettings.Global.screenResolution.Y * 0.27f + GameplayScreen.transitionYOffset * 0.44f),
				planet2Texture, whiteColor, 0, new Vector2(planet2Texture.Width * 0.5f, planet2Texture.Height * 0.5f),
				screenScale * 1,
				SpriteEffects.None, 0);

			//clouds
			for (float x = cloudOffsetX * screenScale; x < GameSettings.Global.screenResolution.X; x += (int)(cloudTexture.Width * screenScale))
			{
				Rectangle current = cloudTexture;
				current.Width = Math.Min(current.Width, (int)((GameSettings.Global.screenResolution.X + 1 - x) / screenScale));

				//since x is changing because of cloudOffsetX, current.Width stays the same
				//not a good idea so, fix it.
				float fixedx = x;

				//this shows if it's the beggining of cloud or not (actually if it is dirty, as far as i checked if it is dirty then it is the first part)
				if (x < 0)
				{
					//dirty and clumsy way of fixing it
					int dif = (int)(x / screenScale);
					// For the first, partly off-screen cloud tile, x is negative and dif is its
					// unscaled overhang (x = -30 at scale 1 gives dif = -30). The width shrinks by
					// 30, the source start moves 30 px right and fixedx becomes 0, so the tile is
					// drawn from the left edge.
					current.Width += dif;
					current.X -= dif;
					fixedx -= dif * screenScale;
				}

				// Clouds sit at a fixed 165 scaled pixels from the top and follow the vertical
				// transition at 0.4.
				spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(fixedx, 165 * screenScale + GameplayScreen.transitionYOffset*0.4f), current, whiteColor, 0.0f, new Vector2(0, 0),
					screenScale, SpriteEffects.None, 0.0f);
			}

			//pilar
			DrawPilar(spriteBatch, screenScale);

			DrawSpace(spriteBatch);

			spriteBatch.End();
		}

		/// <summary>
		/// Override draw content of this background draw over grid
		/// </summary>
		/// <param name="spriteBatch"></param>
		/// <param name="gridTextureSize"></param>
		public override void DrawOverGrid(SpriteBatch spriteBatch, Point gridTextureSize, float transitionXOffset, float transitionYOffset, float transitionAlpha)
		{
			if (!contentLoaded)
				return;

			if (GameplayScreen.transitionOffset == 1) return;

			// The low-memory multiplier here is 1.88, not the 2 used in Draw, and it affects only
			// the vertical scale of the front strip.
			float currentScale = GameSettings.Global.Scale;
			if (GameSettings.Global.IsLowMemoryDevice)
				currentScale *= 1.88f;

			// The strip is centred horizontally on the grid's middle and anchored at the bottom of
			// the screen, with its bottom-centre origin set below.
			Vector2 pos = new Vector2(GameSettings.PuzzleGridPosition.X * GameSettings.Global.Scale 
				+ gridTextureSize.X * GameSettings.Global.Scale * 0.5f + transitionXOffset, GameSettings.Global.screenResolution.Y + transitionYOffset);

			// Drawn only when the grid's bottom edge lies above the bottom of the screen.
			if ((GameSettings.PuzzleGridPosition.Y + gridTextureSize.Y) * GameSettings.Global.Scale < GameSettings.Global.screenResolution.Y)
			{
				// Alpha reaches full once transitionAlpha is 0.5, and the strip is stretched to
				// exactly the screen width. No Begin/End is called here, so the caller must
				// already have begun the batch.
				spriteBatch.Draw(backgroundMaterial.Texture, pos, frontTexture, whiteColor * Math.Min(1, transitionAlpha * 2), 0.0f,
					new Vector2(frontTexture.Width*0.5f, frontTexture.Height),
					new Vector2(GameSettings.Global.screenResolution.X / (float)frontTexture.Width, currentScale), SpriteEffects.None, 0.0f
					);
			}
		}

		/// <summary>
		/// Update this background screen
		/// </summary>
		/// <param name="elapsedTime"></param>
		public override void Update(float elapsedTime)
		{
			if (!contentLoaded)
				return;

			//cloud
			cloudOffsetX -= elapsedTime * 10;

			// Wrapping at one texture width works because the tiles repeat seamlessly, so the
			// reset is not visible.
			if (cloudOffsetX <= -cloudTexture.Width) cloudOffsetX = 0;

			UpdatePilar(elapsedTime, screenScale);

			base.Update(elapsedTime);
		}
	}
}
