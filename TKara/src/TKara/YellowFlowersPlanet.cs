/*
 * Draws the yellow-flowers background behind and in front of the puzzle grid from one texture
 * atlas. Loading picks a low- or full-resolution material, looks up the atlas rectangles by tile
 * name and, unless custom music is on, loops the ambience song. Draw layers a tinted fill, a lower
 * sky strip, tiled sky and landscape, the moon and scrolling clouds, then the base's pillar and
 * space layers, each shifted by the gameplay transition offsets at its own parallax rate.
 * DrawOverGrid adds the front layer below the grid. Update scrolls the clouds and passes the
 * screenScale from the last Draw to the pillar update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FloodedRenderEngine;
using Microsoft.Xna.Framework.Media;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine.Items;
using System.IO;
namespace TKara
{
    class YellowFlowersPlanet : BackgroundScreen, IDisposable
    {

        Color whiteColor = Color.White;
        private Rectangle blankTexture;
        private Rectangle frontTexture;
        private Rectangle skyTexture;
        private Rectangle sky2Texture;
        private Rectangle moonTexture;
        private Rectangle backgroundTexture;
        private Rectangle cloudTexture;
        /// <summary>
        /// Cloud scroll offset in unscaled atlas pixels, running from 0 down to minus one cloud
        /// width.
        /// </summary>
        private float cloudOffsetX;

        public YellowFlowersPlanet()
            : base()
        {
            backgroundType = BackgroundEnum.Background_YellowFlowers;
            cloudOffsetX = 0;
        }


        private ThreadSafeContentManager content;
        /// <summary>
        /// Set in Draw and read by Update, so Update gets the latest frame's value, and 0 before
        /// the first draw.
        /// </summary>
        float screenScale;
        public override void LoadContent(ContentManager contentManager)
        {
            // Assets load through this new manager rooted at "Content"; the manager passed in is
            // not used.
            content = new ThreadSafeContentManager(TeakGame.screenManager.Game.Services, "Content");
            Load(content);
        }


        private void Load(ContentManager _content)
        {
            // An existing material is reused; only when none is set does the low-memory setting
            // choose between the "_low" and the full atlas.
            if (backgroundMaterial == null)
            {
                if (GameSettings.Global.IsLowMemoryDevice == true)
                {
                    backgroundMaterial = Material.LoadMaterial(_content, Path.Combine("Textures\\Tiles", "YellowFlowers_low"));
                }
                else
                {
                    backgroundMaterial = Material.LoadMaterial(_content, Path.Combine("Textures\\Tiles", "YellowFlowers"));
                }
            }

            // Each rectangle is the source area of a named tile in the one atlas texture that
            // every Draw call samples.
            blankTexture = backgroundMaterial.GetTileByName("blank").SourceRectangle;
            frontTexture = backgroundMaterial.GetTileByName("yf_front").SourceRectangle;
            skyTexture = backgroundMaterial.GetTileByName("yf_sky").SourceRectangle;
            sky2Texture = backgroundMaterial.GetTileByName("yf_sky2").SourceRectangle;
            moonTexture = backgroundMaterial.GetTileByName("yf_moon").SourceRectangle;
            cloudTexture = backgroundMaterial.GetTileByName("yf_cloud").SourceRectangle;
            backgroundTexture = backgroundMaterial.GetTileByName("yf_main").SourceRectangle;
            
            // Ambience starts only when the player has not chosen custom music, and it loops until
            // UnloadContent stops it.
            if (GameSettings.Global.CustomMusic == false)
            {
                ambience = _content.Load<Song>("Audio/Ambience/ambience_jungle_planet");
                MediaPlayer.Play(ambience);
                MediaPlayer.IsRepeating = true;
            }

            // The base is loaded only after the rectangles and song are set.
            base.LoadContent(_content);

        }



        public void Dispose()
        {
            // Dispose and UnloadContent both null the manager, so whichever runs second skips it.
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
            // The media player is stopped only while the game controls it, so music the player
            // started elsewhere keeps playing.
            if (MediaPlayer.GameHasControl == true)
            {
                MediaPlayer.Stop();
            }
            ambience = null;

            // Here the manager is unloaded but not disposed.
            if (content != null)
            {
                content.Unload();
                content = null;
            }

            for (int f = 0; f < 3; f++)
            {
                GC.Collect();
            }
            base.UnloadContent();
        }






        /// <summary>
        /// Draws the background screen parts that has to be rendered before the grid/puzzle
        /// Please make sure that ALL pictures have the same pixel height
        /// If they don´t line up correctly you can draw them on a 3D space with a perspetive camera instead of this 2D orthogonal camera
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Nothing is drawn before loading, or once the gameplay transition offset reaches 1.
            if (contentLoaded == false) { return; }
            if (GameplayScreen.transitionOffset == 1) { return; }

            screenScale = GameSettings.Global.Scale;
            // Low-memory atlas tiles are drawn at twice the global scale.
            screenScale = GameSettings.Global.IsLowMemoryDevice ? screenScale * 2 : screenScale;

            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null);
            


            #region Background
            // The blank tile is stretched over the screen in a sky-blue tint, starting 10 pixels
            // down and moving at the back-layer rate of the vertical transition.
            spriteBatch.Draw(backgroundMaterial.Texture, new Rectangle(0, (int)(GameplayScreen.transitionYOffset * BackgroundScreen.backLayerSpeedScale) + 10, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y - 10), blankTexture, new Color(145, 191, 245));

            if (GameplayScreen.transitionOffset != 0)
            {
                // While a transition is in progress, a dark band of the base's inbetweenSpace
                // height sits right above the fill, covering the gap between scenes.
                spriteBatch.Draw(backgroundMaterial.Texture, new Rectangle(0, (int)(-BackgroundScreen.inbetweenSpace + 10 + GameplayScreen.transitionYOffset * BackgroundScreen.backLayerSpeedScale), GameSettings.Global.screenResolution.X, (int)BackgroundScreen.inbetweenSpace), blankTexture, new Color(5, 7, 47));
            }

            // The lower sky strip starts just below the upper sky. Its horizontal scale is the
            // integer count of whole strip widths in the screen plus one: for an 800-pixel screen
            // and a 256-pixel strip, 800 / 256 = 3, plus 1 = 4, giving 1024 pixels.
            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(0, skyTexture.Height * screenScale + GameplayScreen.transitionYOffset * BackgroundScreen.backLayerSpeedScale), sky2Texture, whiteColor, 0f, new Vector2(0, 0), new Vector2((GameSettings.Global.screenResolution.X / sky2Texture.Width + 1), screenScale), SpriteEffects.None, 0f);
            // The sky is tiled left to right and the last tile's source width is cut to what fits,
            // e.g. an 800-wide screen at scale 1 with 300-pixel tiles draws 300, 300 and 201
            // pixels.
            for (int w = 0; w < GameSettings.Global.screenResolution.X;)
            {
                Rectangle texturePart = skyTexture;
                texturePart.Width = System.Math.Min(texturePart.Width, (int)((GameSettings.Global.screenResolution.X + 1 - w) / screenScale));
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(w, GameplayScreen.transitionYOffset * BackgroundScreen.backLayerSpeedScale), texturePart, whiteColor, 0f, new Vector2(0, 0), screenScale, SpriteEffects.None, 0f);
                w += (int)(skyTexture.Width * screenScale);
            }
            // The landscape tiles the same way, but it hangs from the screen bottom by its origin
            // and moves at half the transition offsets.
            for (int w = 0; w < GameSettings.Global.screenResolution.X;)
            {
                Rectangle texturePart = backgroundTexture;
                texturePart.Width = System.Math.Min(texturePart.Width, (int)((GameSettings.Global.screenResolution.X + 1 - w) / screenScale));
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(w + GameplayScreen.transitionXOffset * 0.5f, GameSettings.Global.screenResolution.Y + GameplayScreen.transitionYOffset * 0.5f), texturePart, whiteColor, 0f, new Vector2(0, backgroundTexture.Height), screenScale, SpriteEffects.None, 0f);
                w += (int)(backgroundTexture.Width * screenScale);
            }

            // The moon is centered at 82% of the width and 20% of the height, moving at half the
            // horizontal and 0.45 of the vertical transition offset.
            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(GameSettings.Global.screenResolution.X * 0.82f + GameplayScreen.transitionXOffset * 0.5f, GameSettings.Global.screenResolution.Y * 0.2f + GameplayScreen.transitionYOffset * 0.45f), moonTexture, whiteColor, 0f, new Vector2(moonTexture.Width * 0.5f, moonTexture.Height * 0.5f), screenScale * 1f, SpriteEffects.None, 0f);
            // The cloud row starts at the scroll offset, which is zero or negative, and repeats
            // rightward.
            float xPos = cloudOffsetX * screenScale;
            while (xPos < GameSettings.Global.screenResolution.X)
            {
                Rectangle texturePart = cloudTexture;
                texturePart.Width = System.Math.Min(texturePart.Width, (int)((GameSettings.Global.screenResolution.X + 1 - xPos) / screenScale));
                float xPosition = xPos;
                // A tile that starts left of the screen is cropped. Cover is negative, so the
                // source start moves right, the width shrinks and the tile is drawn from x = 0. At
                // scale 1 and xPos -30, the first 30 pixels are skipped.
                if (xPos < 0)
                {
                    int Cover = (int)(xPos / screenScale);
                    texturePart.Width += Cover;
                    texturePart.X -= Cover;
                    xPosition -= Cover * screenScale;
                }
                
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(xPosition, 200 * screenScale + GameplayScreen.transitionYOffset * 0.4f), texturePart, whiteColor, 0f, new Vector2(0, 0f), screenScale, SpriteEffects.None, 0f);
                xPos += (int)(cloudTexture.Width * screenScale);
            }

            // Deferred sorting keeps call order, so the base's pillar and space layers are drawn
            // over the clouds.
            DrawPilar(spriteBatch, screenScale);
            DrawSpace(spriteBatch);

            #endregion
            
            spriteBatch.End();
        }

        /// <summary>
        /// Draws the background screen parts that has to be rendered after the grid/puzzle (for items in front of the puzzle, like additional menu hud)
        /// </summary>
        public override void DrawOverGrid(SpriteBatch spriteBatch, Point gridTextureSize, float transitionXOffset, float transitionYOffset, float transitionAlpha)
        {
            // This method has no Begin or End, so the caller's batch must already be open.
            if (contentLoaded == false) { return; }
            if (GameplayScreen.transitionOffset == 1) { return; }
            
            float frontScale = GameSettings.Global.Scale;
            if (GameSettings.Global.IsLowMemoryDevice == true)
            {
                // Low-memory front art uses a 1.88 factor here, not the 2 used in Draw.
                frontScale *= 1.880f;
            }

            // The front layer is centered horizontally under the grid and hangs from the screen
            // bottom.
            Vector2 position = new Vector2((GameSettings.PuzzleGridPosition.X) * GameSettings.Global.Scale + gridTextureSize.X * GameSettings.Global.Scale * 0.5f + transitionXOffset,
               GameSettings.Global.screenResolution.Y + transitionYOffset);
            // It is drawn only when the grid's scaled bottom edge lies above the screen bottom,
            // and its alpha is full from half the transition alpha on.
            if ((GameSettings.PuzzleGridPosition.Y + gridTextureSize.Y) * (GameSettings.Global.Scale) < GameSettings.Global.screenResolution.Y)
            {
                spriteBatch.Draw(backgroundMaterial.Texture, position, frontTexture, whiteColor * System.Math.Min(1, transitionAlpha * 2), 0f, new Vector2(frontTexture.Width * 0.5f, frontTexture.Height), frontScale, SpriteEffects.None, 0f);
            }
        }
        

        /// <summary>
        /// Update can be used for Updating animation stuff or sounds that has to be played
        /// </summary>
        public override void Update(float elapsedTime)
        {
            if (contentLoaded == false) { return; }

            // Clouds drift left 10 atlas pixels per second. Wrapping to 0 after one cloud width is
            // seamless because the row repeats at that width, e.g. a 512-pixel cloud wraps every
            // 51.2 seconds.
            cloudOffsetX -= elapsedTime * 10f;
            if (cloudOffsetX <= -cloudTexture.Width)
            {
                cloudOffsetX = 0;
            }

            UpdatePilar(elapsedTime, screenScale);
            base.Update(elapsedTime);
        }
    }
}
