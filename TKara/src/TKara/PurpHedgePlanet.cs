/*
 * Draws a layered, parallax-scrolled backdrop for one planet theme from a single tiled material,
 * plus a front covering drawn over the puzzle grid. LoadContent creates its own
 * ThreadSafeContentManager and hands it to Load, which loads the material (a low-memory variant
 * when the device is flagged), looks up each named tile's source rectangle and starts looping
 * ambience unless custom music is on. Draw paints the layers back to front and stores its scale in
 * screenScale, which Update passes to UpdatePilar along with the cloud drift it advances. Draw,
 * DrawOverGrid and Update do nothing until contentLoaded is true.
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
    class PurpHedgePlanet : BackgroundScreen, IDisposable
    {
        // ** Regular textures **
        Rectangle blankTexture;
        Rectangle frontTexture;     // texture for the covering at the bottom
        /// <summary>
        /// Each Rectangle field is a source rectangle inside backgroundMaterial.Texture, looked up
        /// by tile name in Load; they are empty until Load has run.
        /// </summary>
        Rectangle skyTexture;
        Rectangle sky2Texture;
        Rectangle cityTexture;
        Rectangle moonTexture;

        Rectangle backgroundTexture;

        Rectangle cloudTexture;
        /// <summary>
        /// Horizontal cloud drift in unscaled tile pixels; Update lowers it and wraps it to 0, so
        /// it stays between minus one cloud tile width and 0.
        /// </summary>
        float cloudOffsetX;

        ThreadSafeContentManager content = null;       // content manager to load/unload in a separate thread

        Color whiteColor = Color.White;
        /// <summary>
        /// Scale used by the last Draw; Update forwards it to UpdatePilar, so it is 0 until Draw
        /// first gets past its early returns.
        /// </summary>
        float screenScale = 0.0f;

        public PurpHedgePlanet() :
            base()
        {
            backgroundType = BackgroundEnum.Background_PurpHedge;

            cloudOffsetX = 0;
        }

        public override void LoadContent(ContentManager contentManager)
        {
            // Load receives a manager owned by this screen rather than the one passed in, so
            // UnloadContent and Dispose release only what this background loaded.
            content = new ThreadSafeContentManager(TeakGame.screenManager.Game.Services, "Content");
            Load(content);
        }

        // This method can be called in a thread, so we need to ensure we pass a valid content manager in.
        private void Load(ContentManager _content)
        {
            // An already loaded material is kept, but the tile rectangles below are still looked
            // up again.
            if (backgroundMaterial == null)
            {
                if (GameSettings.Global.IsLowMemoryDevice)
                {
                    backgroundMaterial = FloodedRenderEngine.Material.LoadMaterial(_content, Path.Combine("Textures\\Tiles", "puprhedge_low"));
                }
                else
                {
                    backgroundMaterial = FloodedRenderEngine.Material.LoadMaterial(_content, Path.Combine("Textures\\Tiles", "puprhedge"));
                }
            }

            blankTexture = backgroundMaterial.GetTileByName("blank").SourceRectangle;
            frontTexture = backgroundMaterial.GetTileByName("ph_front").SourceRectangle;
            skyTexture = backgroundMaterial.GetTileByName("ph_sky").SourceRectangle;
            sky2Texture = backgroundMaterial.GetTileByName("ph_sky2").SourceRectangle;
            cloudTexture = backgroundMaterial.GetTileByName("ph_cloud").SourceRectangle;
            cityTexture = backgroundMaterial.GetTileByName("ph_city").SourceRectangle;
            moonTexture = backgroundMaterial.GetTileByName("ph_moon").SourceRectangle;

            backgroundTexture = backgroundMaterial.GetTileByName("ph_main").SourceRectangle;

            // With custom music on, no ambience is loaded or started here.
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
            // Releases the assets and the manager itself; once UnloadContent has run, content is
            // already null and this does nothing.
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

            // Playback is stopped only while the game owns the media player, so music playing
            // outside the game is left alone.
            if (MediaPlayer.GameHasControl)
            {
                MediaPlayer.Stop();
            }
            ambience = null;

            // The manager's assets are unloaded and the reference dropped, so a later Dispose
            // finds null and skips its own unload.
            if (content != null)
            {
                content.Unload();
                content = null;
            }

            // Three forced collections follow dropping the material, song and content references.
            for (int i = 0; i < 3; i++)
            {
                System.GC.Collect();
            }

            base.UnloadContent();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!contentLoaded) return;

            // The comparison is exact: only an offset of exactly 1 skips drawing.
            if (GameplayScreen.transitionOffset == 1.0f)
            {
                return;
            }

            screenScale = GameSettings.Global.Scale;
            // Low-memory devices draw at twice the settings scale here, while DrawOverGrid uses
            // 1.88 times.
            screenScale = GameSettings.Global.IsLowMemoryDevice ? screenScale * 2 : screenScale;

            // Deferred sorting draws in call order, so each later layer covers the earlier ones.
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null);

            // Top layer
            spriteBatch.Draw(backgroundMaterial.Texture, new Rectangle(0, (int)(GameplayScreen.transitionYOffset * BackgroundScreen.backLayerSpeedScale) + 10,
                GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y - 10), blankTexture, new Color(229, 171, 238));

            // While a transition is under way, a dark band inbetweenSpace tall is drawn directly
            // above the tinted fill; its top sits inbetweenSpace above the fill's top, so the two
            // meet with no gap.
            if (GameplayScreen.transitionOffset != 0)
            {
                spriteBatch.Draw(backgroundMaterial.Texture, new Rectangle(0, (int)(-BackgroundScreen.inbetweenSpace + 10.0f + GameplayScreen.transitionYOffset * BackgroundScreen.backLayerSpeedScale),
                    GameSettings.Global.screenResolution.X, (int)BackgroundScreen.inbetweenSpace), blankTexture, new Color(14, 6, 17));
            }

            // sky2 sits just below one scaled sky tile and is stretched by integer division plus
            // one: a 1280 wide screen and a 100 pixel tile give an x scale of 12 + 1 = 13,
            // covering 1300 pixels. Its x scale leaves out screenScale.
            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(0, skyTexture.Height * screenScale + GameplayScreen.transitionYOffset * BackgroundScreen.backLayerSpeedScale), sky2Texture, whiteColor,
                0, new Vector2(0, 0),
                new Vector2((GameSettings.Global.screenResolution.X / sky2Texture.Width) + 1, screenScale),
                SpriteEffects.None, 0);

            int x = 0;
            while (x < GameSettings.Global.screenResolution.X)
            {
                Rectangle tempSkyTexture = skyTexture;
                // The source width is cut to the screen space left, in source pixels. With width
                // 1280, scale 1 and a 512 pixel tile, tiles start at 0, 512 and 1024, and the last
                // uses min(512, 257) = 257 pixels.
                tempSkyTexture.Width = Math.Min(tempSkyTexture.Width, (int)((GameSettings.Global.screenResolution.X + 1 - x) / screenScale));
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(x, GameplayScreen.transitionYOffset * BackgroundScreen.backLayerSpeedScale), tempSkyTexture, whiteColor,
                    0, new Vector2(0, 0), screenScale, SpriteEffects.None, 0);

                x += (int)(skyTexture.Width * screenScale);
            }

            // Moon
            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(GameSettings.Global.screenResolution.X + (GameplayScreen.transitionXOffset * 0.5f), moonTexture.Height * screenScale * 2 * 0.5f + GameplayScreen.transitionYOffset * 0.4f), moonTexture, whiteColor,
                0, new Vector2(moonTexture.Width * 0.5f, moonTexture.Height * 0.5f), screenScale * 2, SpriteEffects.None, 0);

            // Clouds
            float cloudX = cloudOffsetX * screenScale;
            // cloudX starts at the drift times the scale, zero or negative, so the first tile may
            // begin left of the screen; tiles repeat until the right edge is passed.
            while (cloudX < GameSettings.Global.screenResolution.X)
            {
                Rectangle tempCloudTexture = cloudTexture;
                tempCloudTexture.Width = Math.Min(tempCloudTexture.Width, (int)((GameSettings.Global.screenResolution.X + 1 - cloudX) / screenScale));
                float xOffset = cloudX;
                if (cloudX < 0)
                {
                    // A tile starting left of the screen is trimmed on its left: difference is
                    // negative, so the source narrows and starts further right while the draw
                    // position moves right by the same scaled amount. For scale 1 and cloudX =
                    // -30.6, difference is -30, width drops by 30, X rises by 30 and xOffset
                    // becomes -0.6.
                    int difference = (int)(cloudX / screenScale);
                    tempCloudTexture.Width += difference;
                    tempCloudTexture.X -= difference;
                    xOffset -= difference * screenScale;
                }
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(xOffset, 200 * screenScale + GameplayScreen.transitionYOffset * 0.45f), tempCloudTexture, whiteColor,
                    0, new Vector2(0, 0), screenScale, SpriteEffects.None, 0);

                // Stepping by one scaled tile width matches the wrap in Update: when the drift
                // jumps from minus one tile width to 0, every tile moves by one step and the
                // pattern lines up again.
                cloudX += (int)(cloudTexture.Width * screenScale);
            }
            
            // Bottom layer
            // City background
            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(GameplayScreen.transitionXOffset * 0.6f, GameSettings.Global.screenResolution.Y - ((backgroundTexture.Height - (22 + (backgroundTexture.Height * 0.17f))) * screenScale) + GameplayScreen.transitionYOffset * 0.5f), cityTexture, whiteColor,
                0, new Vector2(0, cityTexture.Height), screenScale, SpriteEffects.None, 0);
            
            // The city above has its bottom edge (H - (22 + 0.17 H)) scaled pixels above the
            // screen bottom, where H is the main tile height; for H = 200 that is 144 pixels at
            // scale 1. The main layer tiled next is anchored at the screen bottom and drawn after
            // the city, so it covers the city's lower part.
            x = 0;
            while (x < GameSettings.Global.screenResolution.X)
            {
                Rectangle tempBackgroundTexture = backgroundTexture;
                // The clamp uses x without the transition offset, so tile widths follow the
                // resting layout while positions shift by half of transitionXOffset.
                tempBackgroundTexture.Width = Math.Min(tempBackgroundTexture.Width, (int)((GameSettings.Global.screenResolution.X + 1 - x) / screenScale));
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(x + (GameplayScreen.transitionXOffset * 0.5f), GameSettings.Global.screenResolution.Y + GameplayScreen.transitionYOffset * 0.6f), tempBackgroundTexture, whiteColor,
                    0, new Vector2(0, backgroundTexture.Height), screenScale, SpriteEffects.None, 0);

                x += (int)(backgroundTexture.Width * screenScale);
            }

            // Pillars and the space layer are drawn last, over every background layer, before End
            // flushes the batch.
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

            // In portrait layout the covering is pushed further down: a height-to-width ratio
            // below 1.35 adds 32 scaled pixels, otherwise 22; a 1080 by 1920 screen has ratio 1.78
            // and gets 22.
            if (GameSettings.UsePortraitGrid)
            {
                // Add more space (32) when in tall phone mode, otherwise add a little space (22)
                if (((float)GameSettings.Global.screenResolution.Y / (float)GameSettings.Global.screenResolution.X) < 1.35f)
                {
                    bottomLayerPos.Y += (32) * GameSettings.Global.Scale;
                }
                else
                {
                    bottomLayerPos.Y += (22) * GameSettings.Global.Scale;
                }
            }

            // The covering is drawn only when the grid's bottom edge is above the screen bottom;
            // its bottom-centre origin centres it under the grid, resting on bottomLayerPos.Y.
            if ((GameSettings.PuzzleGridPosition.Y + (gridTextureSize.Y)) * GameSettings.Global.Scale < GameSettings.Global.screenResolution.Y)
            {
                // Opacity is twice transitionAlpha, capped at 1, so it reaches full strength once
                // transitionAlpha is 0.5.
                spriteBatch.Draw(backgroundMaterial.Texture, bottomLayerPos, frontTexture, whiteColor * Math.Min(1.0f, (transitionAlpha * 2)),
                    0, new Vector2(frontTexture.Width * 0.5f, frontTexture.Height), scale, SpriteEffects.None, 0);
            }
        }

        public override void Update(float elapsedTime)
        {
            if (!contentLoaded) return;

            // Clouds
            cloudOffsetX -= elapsedTime * 10;
            // The drift falls by 10 per unit of elapsedTime and resets to 0 on reaching minus one
            // cloud tile width.
            if (cloudOffsetX <= -cloudTexture.Width)
            {
                cloudOffsetX = 0;
            }

            // screenScale comes from the last Draw call.
            UpdatePilar(elapsedTime, screenScale);

            base.Update(elapsedTime);
        }
    }
}
