/*
 * Draws a layered, parallax-scrolled backdrop for a planet theme from one tiled material, plus a
 * front covering over the puzzle grid, with sky, a main ground layer and drifting clouds.
 * LoadContent builds a private ThreadSafeContentManager and passes it to Load, which loads the
 * material (a low-memory variant when flagged), looks up tile source rectangles and starts looping
 * ambience unless custom music is set. Draw stores its scale in screenScale, which Update hands to
 * UpdatePilar while advancing the cloud drift. Nothing is drawn or updated until contentLoaded is
 * true.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using GameStateManagement;
using Microsoft.Xna.Framework.Input.Touch;
using FloodedHelperEngine;
using FloodedRenderEngine.Helpers;
using System.Collections.Concurrent;

namespace TKara
{
    class RedPlanet : BackgroundScreen, IDisposable
    {
        // ** Regular textures **
        Rectangle blankTexture;
        Rectangle frontTexture;     // texture for the covering at the bottom
        /// <summary>
        /// Each Rectangle field is a source rectangle inside backgroundMaterial.Texture, filled by
        /// tile name in Load.
        /// </summary>
        Rectangle skyTexture;
        Rectangle sky2Texture;

        Rectangle backgroundTexture;

        Rectangle cloudTexture;
        /// <summary>
        /// Cloud drift in unscaled tile pixels, kept between minus one cloud tile width and 0 by
        /// Update.
        /// </summary>
        float cloudOffsetX;

        ThreadSafeContentManager content = null;       // content manager to load/unload in a separate thread

        Color whiteColor = Color.White;
        /// <summary>
        /// Scale from the last Draw, read by Update; 0 until Draw first gets past its early
        /// returns.
        /// </summary>
        float screenScale = 0.0f;

        public RedPlanet() :
            base()
        {
            backgroundType = BackgroundEnum.Background_RedPlanet;

            cloudOffsetX = 0;
        }

        public override void LoadContent(ContentManager contentManager)
        {
            // A manager owned by this screen lets UnloadContent and Dispose release only this
            // background's assets.
            content = new ThreadSafeContentManager(TeakGame.screenManager.Game.Services, "Content");
            Load(content);
        }

        // This method can be called in a thread, so we need to ensure we pass a valid content manager in.
        private void Load(ContentManager _content)
        {
            // An existing material is reused, but the tile rectangles are looked up again.
            if (backgroundMaterial == null)
            {
                if (GameSettings.Global.IsLowMemoryDevice)
                {
                    backgroundMaterial = FloodedRenderEngine.Material.LoadMaterial(_content, Path.Combine("Textures\\Tiles", "redplanet_low"));
                }
                else
                {
                    backgroundMaterial = FloodedRenderEngine.Material.LoadMaterial(_content, Path.Combine("Textures\\Tiles", "redplanet"));
                }
            }

            blankTexture = backgroundMaterial.GetTileByName("blank").SourceRectangle;
            frontTexture = backgroundMaterial.GetTileByName("rp_front").SourceRectangle;
            skyTexture = backgroundMaterial.GetTileByName("rp_sky").SourceRectangle;
            sky2Texture = backgroundMaterial.GetTileByName("rp_sky2").SourceRectangle;
            cloudTexture = backgroundMaterial.GetTileByName("rp_cloud").SourceRectangle;

            backgroundTexture = backgroundMaterial.GetTileByName("rp_main").SourceRectangle;

            if (!GameSettings.Global.CustomMusic)
            {
                ambience = _content.Load<Song>("Audio/Ambience/ambience_jungle_planet");
                MediaPlayer.Play(ambience);
                MediaPlayer.IsRepeating = true;
            }
            base.LoadContent(_content);
        }

        public void Dispose()
        {
            // Unloads and disposes the manager; after UnloadContent, content is null and nothing
            // happens.
            if (content != null)
            {
                content.Unload();
                content.Dispose();
            }
            content = null;
        }

        public override void UnloadContent()
        {
            backgroundMaterial = null;

            // Playback is stopped only while the game controls the media player.
            if (MediaPlayer.GameHasControl)
            {
                MediaPlayer.Stop();
            }
            ambience = null;

            // The manager is unloaded and dropped, so a later Dispose skips it.
            if (content != null)
            {
                content.Unload();
                content = null;
            }

            // Three forced collections follow releasing the material, song and content.
            for (int i = 0; i < 3; i++)
            {
                System.GC.Collect();
            }

            base.UnloadContent();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!contentLoaded) return;

            // Only an offset of exactly 1 skips drawing.
            if (GameplayScreen.transitionOffset == 1.0f)
            {
                return;
            }

            screenScale = GameSettings.Global.Scale;
            // Low-memory devices use twice the settings scale here but 1.88 times in DrawOverGrid.
            screenScale = GameSettings.Global.IsLowMemoryDevice ? screenScale * 2 : screenScale;

            // Deferred sorting keeps call order, so later layers cover earlier ones.
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null);


            // Top layer
            spriteBatch.Draw(backgroundMaterial.Texture, new Rectangle(0, (int)(GameplayScreen.transitionYOffset * BackgroundScreen.backLayerSpeedScale) + 10, 
                GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y - 10), blankTexture, new Color(255, 215, 193));

            // During a transition a dark band inbetweenSpace tall is drawn right above the tinted
            // fill, meeting its top edge.
            if (GameplayScreen.transitionOffset != 0)
            {
                spriteBatch.Draw(backgroundMaterial.Texture, new Rectangle(0, (int)(-BackgroundScreen.inbetweenSpace + 10.0f + GameplayScreen.transitionYOffset * BackgroundScreen.backLayerSpeedScale), 
                    GameSettings.Global.screenResolution.X, (int)BackgroundScreen.inbetweenSpace), blankTexture, new Color(59, 25, 0));
            }

            // sky2 is placed below one scaled sky tile and stretched by integer division plus one;
            // 1280 over a 100 pixel tile gives 13, covering 1300 pixels. screenScale is not part
            // of its x scale.
            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(0, skyTexture.Height * screenScale + GameplayScreen.transitionYOffset * BackgroundScreen.backLayerSpeedScale), sky2Texture, whiteColor, 
                0, new Vector2(0, 0), 
                new Vector2((GameSettings.Global.screenResolution.X / sky2Texture.Width) + 1, screenScale), 
                SpriteEffects.None, 0);

            // Sky and main layer share one loop stepped by the main tile's width, so sky tiles are
            // spaced by that width rather than their own.
            int x = 0;
            while (x < GameSettings.Global.screenResolution.X)
            {
                Rectangle tempSkyTexture = skyTexture;
                // Source width is cut to the remaining screen width in source pixels; at 1280
                // wide, scale 1 and 512 pixel steps the third tile uses min(512, 257) = 257.
                tempSkyTexture.Width = Math.Min(tempSkyTexture.Width, (int)((GameSettings.Global.screenResolution.X + 1 - x) / screenScale));
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(x, GameplayScreen.transitionYOffset * BackgroundScreen.backLayerSpeedScale), tempSkyTexture, whiteColor,
                    0, new Vector2(0, 0), screenScale, SpriteEffects.None, 0);

                Rectangle tempBackgroundTexture = backgroundTexture;
                // The main layer is anchored at the screen bottom through its bottom-left origin;
                // its clamp ignores the half transitionXOffset added to its position.
                tempBackgroundTexture.Width = Math.Min(tempBackgroundTexture.Width, (int)((GameSettings.Global.screenResolution.X + 1 - x) / screenScale));
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(x + (GameplayScreen.transitionXOffset * 0.5f), GameSettings.Global.screenResolution.Y + GameplayScreen.transitionYOffset * 0.5f), tempBackgroundTexture, whiteColor,
                    0, new Vector2(0, backgroundTexture.Height), screenScale, SpriteEffects.None, 0);

                x += (int)(backgroundTexture.Width * screenScale);
            }

            // Clouds
            float cloudX = cloudOffsetX * screenScale;
            // Starting from the zero-or-negative drift lets the first cloud tile begin left of the
            // screen.
            while (cloudX < GameSettings.Global.screenResolution.X)
            {
                Rectangle tempCloudTexture = cloudTexture;
                tempCloudTexture.Width = Math.Min(tempCloudTexture.Width, (int)((GameSettings.Global.screenResolution.X + 1 - cloudX) / screenScale));
                float xOffset = cloudX;
                if (cloudX < 0)
                {
                    // difference is negative here, so the source narrows and shifts right while
                    // the draw point moves right by the same scaled amount; for scale 1 and cloudX
                    // = -30.6, width drops by 30, X rises by 30 and xOffset becomes -0.6.
                    int difference = (int)(cloudX / screenScale);
                    tempCloudTexture.Width += difference;
                    tempCloudTexture.X -= difference;
                    xOffset -= difference * screenScale;
                }
                // Clouds are drawn after the main layer, so they cover it where they overlap.
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(xOffset, 150 * screenScale + GameplayScreen.transitionYOffset * 0.4f), tempCloudTexture, whiteColor, 
                    0, new Vector2(0, 0), screenScale, SpriteEffects.None, 0);
                
                // One scaled tile width per step matches the wrap in Update, so resetting the
                // drift to 0 moves every tile by exactly one step.
                cloudX += (int)(cloudTexture.Width * screenScale);
            }

            // Pillars and space are drawn over all layers before End flushes the batch.
            DrawPilar(spriteBatch, screenScale);

            BackgroundScreen.DrawSpace(spriteBatch);
            spriteBatch.End();
        }

        public override void DrawOverGrid(SpriteBatch spriteBatch, Point gridTextureSize, float transitionXOffset, float transitionYOffset, float transitionAlpha)
        {
            if (!contentLoaded) return;

            if (GameplayScreen.transitionOffset == 1.0f)
            {
                return;
            }

            float scale = GameSettings.Global.Scale;

            scale = GameSettings.Global.IsLowMemoryDevice ? scale * 1.88f : scale;

            // Bottom layer
            Vector2 bottomLayerPos = new Vector2(GameSettings.PuzzleGridPosition.X * GameSettings.Global.Scale + (gridTextureSize.X * GameSettings.Global.Scale) * 0.5f + transitionXOffset, GameSettings.Global.screenResolution.Y + transitionYOffset);
            
            // Drawn only when the grid's bottom edge lies above the screen bottom; the
            // bottom-centre origin centres the covering under the grid at the screen bottom.
            if ((GameSettings.PuzzleGridPosition.Y + (gridTextureSize.Y)) * GameSettings.Global.Scale < GameSettings.Global.screenResolution.Y)
            {
                // Opacity is twice transitionAlpha capped at 1, full from 0.5 upward.
                spriteBatch.Draw(backgroundMaterial.Texture, bottomLayerPos, frontTexture, whiteColor * Math.Min(1.0f, (transitionAlpha * 2)),
                    0, new Vector2(frontTexture.Width * 0.5f, frontTexture.Height), scale, SpriteEffects.None, 0);
            }
        }

        public override void Update(float elapsedTime)
        {
            if (!contentLoaded) return;

            // Clouds
            cloudOffsetX -= elapsedTime * 10;
            // Drift falls 10 per unit of elapsedTime and resets to 0 at minus one cloud tile
            // width.
            if (cloudOffsetX <= -cloudTexture.Width)
            {
                cloudOffsetX = 0;
            }

            // Passes the scale stored by the last Draw.
            UpdatePilar(elapsedTime, screenScale);

            base.Update(elapsedTime);
        }
    }
}
