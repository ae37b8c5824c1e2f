/*
 * Draws a layered, scrolling planet backdrop behind the puzzle grid and a full-width foreground
 * strip in front of it, all from tiles of one texture atlas. LoadContent creates a private content
 * manager, and Load fills the atlas, the tile rectangles and the looping ambience. Draw,
 * DrawOverGrid and Update read those fields and return early while contentLoaded is false. Draw
 * stores the effective scale in a field that Update hands to the pillar update. UnloadContent
 * clears the atlas so the next Load reloads it.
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
    class TurkozPlanet : BackgroundScreen, IDisposable
    {
        /// <summary>
        /// Source rectangles inside backgroundMaterial.Texture, looked up by tile name in Load.
        /// </summary>
        Rectangle blankTexture;
        Rectangle frontTexture;
        Rectangle skyTexture;
        Rectangle sky2Texture;
        Rectangle backgroundTexture;

        Rectangle cloudTexture;

        /// <summary>
        /// Cloud scroll in unscaled pixels, kept by Update above minus the cloud tile width and at
        /// or below zero.
        /// </summary>
        float cloudOffsetX;
        
        Color whiteColor = Color.White;

        ThreadSafeContentManager content;

        public TurkozPlanet()
            : base()
        {
            backgroundType = BackgroundEnum.Background_Turkoz;
            cloudOffsetX = 0;
        }

        /// <summary>
        /// The passed contentManager is ignored; the private one is what Dispose and UnloadContent
        /// unload.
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
            // The atlas is read only when none is held; the low-memory variant is drawn at double
            // scale in Draw.
            if (backgroundMaterial == null)
            {
                if (GameSettings.Global.IsLowMemoryDevice)
                    backgroundMaterial = Material.LoadMaterial(_content, Path.Combine("Textures\\Tiles", "turkoz_low"));
                else
                    backgroundMaterial = Material.LoadMaterial(_content, Path.Combine("Textures\\Tiles", "turkoz"));
            }

            blankTexture = backgroundMaterial.GetTileByName("blank").SourceRectangle;
            frontTexture = backgroundMaterial.GetTileByName("to_front").SourceRectangle;

            skyTexture = backgroundMaterial.GetTileByName("to_sky").SourceRectangle;
            sky2Texture = backgroundMaterial.GetTileByName("to_sky2").SourceRectangle;
            cloudTexture = backgroundMaterial.GetTileByName("to_cloud").SourceRectangle;
            backgroundTexture = backgroundMaterial.GetTileByName("to_main").SourceRectangle;

            // With custom music on, MediaPlayer is left alone; otherwise the ambience loops until
            // UnloadContent stops it.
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
            // The null check and the reset below make a repeated call do nothing.
            if (content != null)
            {
                content.Unload();
                content.Dispose();
            }

            content = null;
        }

        public override void UnloadContent()
        {
            // Nulling the atlas forces Load to read it again next time.
            backgroundMaterial = null;

            // Stop is issued only when the game owns the media player.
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

            // Three full collections run once the references above are dropped.
            for (int i = 0; i < 3; i++)
            {
                GC.Collect();
            }

            base.UnloadContent();
        }

        /// <summary>
        /// Set by Draw and read by Update; it stays 1 until the first Draw.
        /// </summary>
        float screenScale = 1;

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!contentLoaded)
                return;

            // A transition offset of exactly 1 skips every layer, pillars and space band included.
            if (GameplayScreen.transitionOffset == 1) return;

            screenScale = GameSettings.Global.Scale;
            screenScale = GameSettings.Global.IsLowMemoryDevice ? screenScale * 2f : screenScale;

            // Immediate mode keeps call order, so later layers cover earlier ones.
            spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null);

            // The blank tile stretched over the screen gives a flat tint, 10 pixels down and
            // moving at the back-layer speed.
            spriteBatch.Draw(backgroundMaterial.Texture, new Rectangle(0, (int)(GameplayScreen.transitionYOffset * backLayerSpeedScale) + 10, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y - 10), blankTexture,
                new Color(201, 255, 254));

            // During a transition, a dark band of height inbetweenSpace is filled just above the
            // tint.
            if (GameplayScreen.transitionOffset != 0)
            {
                spriteBatch.Draw(backgroundMaterial.Texture, new Rectangle(0, (int)(-inbetweenSpace + 10 + GameplayScreen.transitionYOffset * backLayerSpeedScale), GameSettings.Global.screenResolution.X, (int)inbetweenSpace), blankTexture,
                    new Color(0, 0, 9));
            }

            // The second sky strip sits under the first sky row. Its horizontal factor is screen
            // width over tile width, plus 1 to cover what the integer division drops.
            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(0, skyTexture.Height * screenScale + GameplayScreen.transitionYOffset * backLayerSpeedScale), sky2Texture,
                        whiteColor, 0, new Vector2(0, 0),
                        new Vector2(GameSettings.Global.screenResolution.X / sky2Texture.Width + 1, screenScale),
                        SpriteEffects.None, 0);

            int i = 0;

            while (i < GameSettings.Global.screenResolution.X)
            {
                Rectangle source = skyTexture;
                // The last copy is trimmed to end at the right edge: with an 800-pixel screen,
                // scale 1 and a 512-pixel tile, the second copy keeps 289 columns.
                source.Width = Math.Min(source.Width, (int)((GameSettings.Global.screenResolution.X + 1 - i) / screenScale));

                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(i, GameplayScreen.transitionYOffset * backLayerSpeedScale), source,
                        whiteColor, 0, new Vector2(0, 0),
                        screenScale,
                        SpriteEffects.None, 0);



                i += (int)(skyTexture.Width * screenScale);
            }
            
            i = 0;

            while (i < GameSettings.Global.screenResolution.X)
            {
                Rectangle source = backgroundTexture;
                source.Width = Math.Min(source.Width, (int)((GameSettings.Global.screenResolution.X + 1 - i) / screenScale));

                // The bottom-edge origin anchors this layer to the screen bottom, moving at half
                // the transition offsets.
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(i + GameplayScreen.transitionXOffset * 0.5f, GameSettings.Global.screenResolution.Y + GameplayScreen.transitionYOffset * 0.5f), source,
                                        whiteColor, 0, new Vector2(0, (float)backgroundTexture.Height),
                                        screenScale,
                                        SpriteEffects.None, 0);

                i += (int)(backgroundTexture.Width * screenScale);
            }

            // The first cloud copy starts at the zero-or-negative scroll offset.
            float x = cloudOffsetX * screenScale;
            while (x < GameSettings.Global.screenResolution.X)
            {
                Rectangle source = cloudTexture;
                source.Width = Math.Min(source.Width, (int)((GameSettings.Global.screenResolution.X + 1 - x) / screenScale));

                float position = x;

                // Off-screen columns are cut from the left: x = -30.5 at scale 1 gives decrease
                // -30, so the source starts 30 columns in and is drawn at -0.5.
                if (x < 0)
                {
                    int decrease = (int)(x / screenScale);

                    source.Width += decrease;
                    source.X -= decrease;
                    position -= decrease * screenScale;
                }

                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(position, 200 * screenScale + GameplayScreen.transitionYOffset * 0.4f), source,
                       whiteColor, 0, new Vector2(0, 0),
                       screenScale,
                       SpriteEffects.None, 0);


                x += (int)(cloudTexture.Width * screenScale);
            }

            // Pillars and the space band are drawn last, inside the same batch.
            DrawPilar(spriteBatch, screenScale);

            DrawSpace(spriteBatch);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws the front strip bottom-centred under the grid's horizontal middle, offset by the
        /// transition values passed in.
        /// </summary>
        public override void DrawOverGrid(SpriteBatch spriteBatch, Point gridTextureSize, float transitionXOffset, float transitionYOffset, float transitionAlpha)
        {
            if (!contentLoaded)
                return;

            if (GameplayScreen.transitionOffset == 1) return;

            float screenScale = GameSettings.Global.Scale;

            // Low-memory devices raise the vertical scale by 1.88 instead of the 2 used in Draw.
            if (GameSettings.Global.IsLowMemoryDevice) screenScale *= 1.88f;

             Vector2 position =
                new Vector2(
                    GameSettings.PuzzleGridPosition.X * GameSettings.Global.Scale + gridTextureSize.X * GameSettings.Global.Scale * 0.5f + transitionXOffset,
                    GameSettings.Global.screenResolution.Y + transitionYOffset);

            // Drawn only when the grid's scaled bottom is above the screen bottom. The horizontal
            // scale stretches the tile to the full screen width, for example 800 over a 400-pixel
            // tile gives 2. Alpha doubles the transition alpha and caps at 1.
            if ((GameSettings.PuzzleGridPosition.Y + gridTextureSize.Y) * GameSettings.Global.Scale < GameSettings.Global.screenResolution.Y)
                spriteBatch.Draw(backgroundMaterial.Texture, position, frontTexture,
                    whiteColor * Math.Min(1, transitionAlpha * 2), 0,
                        new Vector2(frontTexture.Width * 0.5f, (float)frontTexture.Height),
                        new Vector2((float)GameSettings.Global.screenResolution.X / (float)frontTexture.Width, screenScale),
                        SpriteEffects.None, 0);
        }

        public override void Update(float elapsedTime)
        {
            if (!contentLoaded)
                return;

            // Clouds drift left at 10 unscaled pixels per unit of elapsedTime.
            cloudOffsetX -= elapsedTime * 10;

            // Copies are a tile apart, so resetting after one tile width shows the same picture.
            if (cloudOffsetX <= (-cloudTexture.Width))
                cloudOffsetX = 0;
            // Uses the scale stored by the last Draw.
            UpdatePilar(elapsedTime, screenScale);
            base.Update(elapsedTime);
        }
    }
}
