/*
 * Draws a scrolling red-sand planet backdrop behind the puzzle grid and a foreground strip in
 * front of it, using tiles cut from one texture atlas. LoadContent creates a private content
 * manager, and Load fills the atlas, the tile rectangles and the ambience track. Draw,
 * DrawOverGrid and Update all read those fields and return early while contentLoaded is false.
 * Draw stores the effective scale in a field that Update passes to the pillar update.
 * UnloadContent clears the atlas and music, so a later Load reads them again.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TKara;
using FloodedRenderEngine;
using FloodedRenderEngine.Helpers;

namespace TKara
{
    class RedSandPlanet : BackgroundScreen, IDisposable
    {
        /// <summary>
        /// Source rectangles inside backgroundMaterial.Texture, filled by Load from named tiles;
        /// every draw call pairs one of them with that single texture.
        /// </summary>
        Rectangle blankTexture;
        Rectangle frontTexture;
        Rectangle moonTexture;

        Rectangle skyTexture;
        Rectangle sky2Texture;
        Rectangle backgroundTexture;

        Rectangle cloudTexture;

        /// <summary>
        /// Horizontal cloud scroll in unscaled tile pixels; Update keeps it above minus the cloud
        /// tile width and at or below zero.
        /// </summary>
        float cloudOffsetX;

        Color whiteColor = Color.White;

        ThreadSafeContentManager content;

        public RedSandPlanet()
            : base()
        {
            backgroundType = BackgroundEnum.Background_RedSand;
            cloudOffsetX = 0;
        }

        /// <summary>
        /// The contentManager argument is not used; all loading goes through the private manager,
        /// which Dispose and UnloadContent later unload.
        /// </summary>
        public override void LoadContent(ContentManager contentManager)
        {
            // Create our own content manager, so that we can unload the
            // background content without having to affect the rest of the game.
            content = new ThreadSafeContentManager(TeakGame.screenManager.Game.Services, "Content");

            Load(content);
            
        }

        void Load(ContentManager _content)
        {
            // The atlas is loaded only when none is held, and UnloadContent sets it back to null,
            // so a reload after unloading reads it from disk again. Low-memory devices get the
            // reduced atlas, and Draw compensates for it by doubling the scale.
            if (backgroundMaterial == null)
            {
                if (GameSettings.Global.IsLowMemoryDevice)
                    backgroundMaterial = Material.LoadMaterial(_content, Path.Combine("Textures\\Tiles", "redsand_low"));
                else
                    backgroundMaterial = Material.LoadMaterial(_content, Path.Combine("Textures\\Tiles", "redsand"));
            }


            // Each lookup keeps only the tile's source rectangle, not a separate texture.
            blankTexture = backgroundMaterial.GetTileByName("blank").SourceRectangle;
            frontTexture = backgroundMaterial.GetTileByName("rs_front").SourceRectangle;
            skyTexture = backgroundMaterial.GetTileByName("rs_sky").SourceRectangle;
            moonTexture = backgroundMaterial.GetTileByName("rs_moon").SourceRectangle;
            sky2Texture = backgroundMaterial.GetTileByName("rs_sky2").SourceRectangle;
            cloudTexture = backgroundMaterial.GetTileByName("rs_cloud").SourceRectangle;
            backgroundTexture = backgroundMaterial.GetTileByName("rs_main").SourceRectangle;

            // Ambience is skipped when the player uses custom music, leaving MediaPlayer
            // untouched; otherwise the track loops until UnloadContent stops it.
            if (!GameSettings.Global.CustomMusic)
            {
                ambience = _content.Load<Song>("Audio/Ambience/ambience_jungle_planet");
                MediaPlayer.Play(ambience);
                MediaPlayer.IsRepeating = true;
            }

            // The base class is loaded only after the tiles and music are set up.
            base.LoadContent(_content);
        }

        public void Dispose()
        {
            // The null check and the reset below make a second call do nothing.
            if (content != null)
            {
                content.Unload();
                content.Dispose();
            }

            content = null;
        }

        public override void UnloadContent()
        {
            // Clearing the atlas makes the next Load read it again.
            backgroundMaterial = null; 

            // Stop is issued only when the game owns the media player, so music the user is
            // playing keeps running.
            if (MediaPlayer.GameHasControl)
            {
                MediaPlayer.Stop();
            }

            ambience = null;

            if (content != null)
            {
                content.Unload();
                content = null;
            }

            // Three full collections run after the references above are cleared, before the base
            // class unloads.
            for (int i = 0; i < 3; i++)
            {
                GC.Collect();
            }

            base.UnloadContent();
        }

        /// <summary>
        /// Draw writes this each frame and Update reads it, so before the first Draw the pillars
        /// update with a scale of 1.
        /// </summary>
        float screenScale = 1;

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!contentLoaded)
                return;

            // At a transition offset of exactly 1, nothing is drawn at all, including the pillars
            // and the space band.
            if (GameplayScreen.transitionOffset == 1) return;

            screenScale = GameSettings.Global.Scale;
            // Low-memory atlas tiles are drawn at twice the scale; for example, a global scale of
            // 0.75 becomes 1.5.
            screenScale = GameSettings.Global.IsLowMemoryDevice ? screenScale * 2f : screenScale;

            // Immediate mode draws in call order, so each layer below paints over the ones before
            // it.
            spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null);

            // The blank tile is stretched over the screen as a flat tint. It starts 10 pixels down
            // and moves with the vertical transition at the back-layer speed.
            spriteBatch.Draw(backgroundMaterial.Texture, new Rectangle(0, (int)(GameplayScreen.transitionYOffset * backLayerSpeedScale) + 10, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y - 10), blankTexture,
                new Color(231, 226, 113));

            // While a transition is under way, a dark band of height inbetweenSpace fills the
            // space directly above the tinted rectangle, with the same 10-pixel shift.
            if (GameplayScreen.transitionOffset != 0)
            {
               spriteBatch.Draw(backgroundMaterial.Texture, new Rectangle(0, (int)(-inbetweenSpace + 10 + GameplayScreen.transitionYOffset * backLayerSpeedScale), GameSettings.Global.screenResolution.X, (int)inbetweenSpace), blankTexture,
                    new Color(30, 1, 1));
            }

            // The second sky strip sits just below the first sky row and is stretched horizontally
            // by a whole-number factor. The +1 covers what the integer division drops: an
            // 800-pixel screen and a 16-pixel tile give 51, which is 816 pixels wide.
            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(0, skyTexture.Height * screenScale + GameplayScreen.transitionYOffset * backLayerSpeedScale), sky2Texture,
                        whiteColor, 0, new Vector2(0, 0),
                        new Vector2(GameSettings.Global.screenResolution.X / sky2Texture.Width + 1, screenScale),
                        SpriteEffects.None, 0);

            int i = 0;

            //ARKA
            while (i < GameSettings.Global.screenResolution.X)
            {
                Rectangle source = skyTexture;
                // The last copy is cut to end at the right edge. With an 800-pixel screen, scale 1
                // and a 512-pixel tile, the first copy keeps 512 columns and the second keeps
                // min(512, 801 - 512) = 289.
                source.Width = Math.Min(source.Width, (int)((GameSettings.Global.screenResolution.X + 1 - i) / screenScale));

                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(i, GameplayScreen.transitionYOffset * backLayerSpeedScale), source,
                        whiteColor, 0, new Vector2(0, 0),
                        screenScale,
                        SpriteEffects.None, 0);



                // Steps by the scaled tile width, truncated to whole pixels.
                i += (int)(skyTexture.Width * screenScale);
            }

            i = 0;

            while (i < GameSettings.Global.screenResolution.X)
            {
                Rectangle source = backgroundTexture;
                source.Width = Math.Min(source.Width, (int)((GameSettings.Global.screenResolution.X + 1 - i) / screenScale));

                // An origin at the tile's bottom edge anchors the main layer to the bottom of the
                // screen. It moves at half the transition offsets in both directions.
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(i + GameplayScreen.transitionXOffset * 0.5f, GameSettings.Global.screenResolution.Y + GameplayScreen.transitionYOffset * 0.5f), source,
                                        whiteColor, 0, new Vector2(0, backgroundTexture.Height),
                                        screenScale,
                                        SpriteEffects.None, 0);

                i += (int)(backgroundTexture.Width * screenScale);
            }

            //Moon

            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(GameSettings.Global.screenResolution.X * 0.13f + GameplayScreen.transitionXOffset * 0.5f, GameSettings.Global.screenResolution.Y * 0.3f + GameplayScreen.transitionYOffset * 0.35f), moonTexture,
                        whiteColor, 0, new Vector2(moonTexture.Width * 0.5f, moonTexture.Height * 0.5f),
                        screenScale * 0.3f,
                        SpriteEffects.None, 0);


            // The same moon tile is drawn three times, centred on its middle, at 0.3, 0.5 and 1
            // times the scale. The larger copies follow the vertical transition more strongly
            // (0.35, 0.4, 0.45).
            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(GameSettings.Global.screenResolution.X * 0.25f + GameplayScreen.transitionXOffset * 0.5f, GameSettings.Global.screenResolution.Y * 0.2f + GameplayScreen.transitionYOffset * 0.4f), moonTexture,
                        whiteColor, 0, new Vector2(moonTexture.Width * 0.5f, moonTexture.Height * 0.5f),
                        screenScale * 0.5f,
                        SpriteEffects.None, 0);

            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(GameSettings.Global.screenResolution.X * 0.82f + GameplayScreen.transitionXOffset * 0.5f, GameSettings.Global.screenResolution.Y * 0.2f + GameplayScreen.transitionYOffset * 0.45f), moonTexture,
                        whiteColor, 0, new Vector2(moonTexture.Width * 0.5f, moonTexture.Height * 0.5f),
                        screenScale * 1f,
                        SpriteEffects.None, 0);

            // Clouds start at the scrolled offset, which is zero or negative, so the first copy
            // can hang off the left edge.
            float x = cloudOffsetX * screenScale;
            while (x < GameSettings.Global.screenResolution.X)
            {
                Rectangle source = cloudTexture;
                source.Width = Math.Min(source.Width, (int)((GameSettings.Global.screenResolution.X + 1 - x) / screenScale));

                float position = x;

                // A copy that starts left of the screen has its off-screen columns cut from the
                // source. At x = -30.5 and scale 1, decrease is -30, so 30 columns come off the
                // tile's left side and the copy is drawn at -0.5.
                if (x < 0)
                {
                    int decrease = (int)(x / screenScale);

                    source.Width += decrease;
                    source.X -= decrease;
                    position -= decrease * screenScale;
                }

                // Clouds sit 200 scaled pixels from the top and follow the vertical transition at
                // 0.4.
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(position, 200 * screenScale + GameplayScreen.transitionYOffset * 0.4f), source,
                       whiteColor, 0, new Vector2(0, 0),
                       screenScale,
                       SpriteEffects.None, 0);


                x += (int)(cloudTexture.Width * screenScale);
            }

            // Pillars and the space band are drawn inside this batch, over the clouds and before
            // End.
            DrawPilar(spriteBatch, screenScale);

            DrawSpace(spriteBatch);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws the front strip bottom-centred under the grid's horizontal middle, shifted by the
        /// transition offsets passed in rather than the GameplayScreen ones.
        /// </summary>
        public override void DrawOverGrid(SpriteBatch spriteBatch, Point gridTextureSize, float transitionXOffset, float transitionYOffset, float transitionAlpha)
        {
            if (!contentLoaded)
                return;

            if (GameplayScreen.transitionOffset == 1) return;

            float screenScale = GameSettings.Global.Scale;

            // Low-memory devices enlarge this strip by 1.88 rather than the factor of 2 used in
            // Draw.
            if (GameSettings.Global.IsLowMemoryDevice) screenScale *= 1.88f;

             Vector2 position =
                    new Vector2(
                        GameSettings.PuzzleGridPosition.X * GameSettings.Global.Scale + gridTextureSize.X * GameSettings.Global.Scale * 0.5f + transitionXOffset,
                        GameSettings.Global.screenResolution.Y + transitionYOffset);

             // In portrait grid mode the strip is pushed 5 scaled pixels further down.
             if (GameSettings.UsePortraitGrid)
            {
                if ((float)GameSettings.Global.screenResolution.Y / (float)GameSettings.Global.screenResolution.X < 1.35f)
                {
                    position.Y += 5f * GameSettings.Global.Scale;
                }
                else
                {
                    position.Y += 5f * GameSettings.Global.Scale;
                }
            
            }

            // The strip is drawn only when the grid's scaled bottom edge lies above the screen
            // bottom. Alpha is twice the transition alpha, capped at 1: 0.3 gives 0.6, and
            // anything from 0.5 up is fully opaque.
            if ((GameSettings.PuzzleGridPosition.Y + gridTextureSize.Y) * GameSettings.Global.Scale < GameSettings.Global.screenResolution.Y)
                spriteBatch.Draw(backgroundMaterial.Texture, position, frontTexture,
                    whiteColor * Math.Min(1, transitionAlpha * 2), 0,
                        new Vector2(frontTexture.Width * 0.5f, frontTexture.Height),
                        screenScale,
                        SpriteEffects.None, 0);
       }

        public override void Update(float elapsedTime)
        {
            if (!contentLoaded)
                return;

            // Clouds drift left at 10 unscaled pixels per unit of elapsedTime.
            cloudOffsetX -= elapsedTime * 10;

            // Because copies are one tile apart, jumping back to zero after a full tile shows the
            // same picture. With a 256-pixel tile, the cycle repeats every 25.6 units of time.
            if (cloudOffsetX <= (-cloudTexture.Width))
                cloudOffsetX = 0;

            // Uses the screenScale stored by the most recent Draw.
            UpdatePilar(elapsedTime, screenScale);

            base.Update(elapsedTime);
        }
    }
}
