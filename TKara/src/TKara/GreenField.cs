/*
 * Draws and animates a layered background: a tinted fill, two sky strips, a repeated main strip on
 * the bottom edge, three blinking stars, a scrolling cloud band, a stone layer, a pillar and two
 * corner leaves. LoadContent makes a private content manager, loads one material (a "_low" variant
 * on low-memory devices), takes named tile rectangles from it and starts the looping ambience song
 * unless custom music is enabled. Update advances the star timers, eases the leaf alphas and
 * scrolls the clouds. Draw and DrawOverGrid read that state and draw nothing until content is
 * loaded or while GameplayScreen.transitionOffset equals 1. DrawLeaves sets the leaf targets that
 * Update later eases toward.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine;

namespace TKara
{
    class GreenField : BackgroundScreen, IDisposable
    {
        /// <summary>
        /// Source rectangles of named tiles in the single background material; every draw call uses
        /// backgroundMaterial.Texture with one of these as its source.
        /// </summary>
        Rectangle blankTexture, leafrightcornTexture, leafleftcornTexture, frontTexture, skyTexture, sky2Texture, backgroundTexture, star1Texture, star2Texture,
            star3Texture, stoneTexture, cloudTexture;

        Color whiteColor = Color.White;

        /// <summary>
        /// Each star has an alpha and a countdown in seconds; Update gives a star a brighter alpha
        /// for one frame when its countdown reaches zero.
        /// </summary>
        float star1Alpha, nextStar1Blink, star2Alpha, nextStar2Blink, star3Alpha, nextStar3Blink;
        Vector2 star1Position, star2Position, star3Position;
        /// <summary>
        /// The current leaf alphas move toward the wanted values at one unit per second in Update;
        /// the wanted values are chosen inside DrawLeaves each frame.
        /// </summary>
        float wantedLeftLeafAlpha, leftLeafAlpha, wantedRightLeafAlpha, rightLeafAlpha;
        /// <summary>
        /// Cloud scroll in unscaled texture pixels; Update keeps it between minus the cloud tile
        /// width and 0.
        /// </summary>
        float cloudOffsetX;

        ThreadSafeContentManager content;

        /// <summary>
        /// Set in Draw and reused by DrawLeaves and by Update for the pillar; it is doubled on
        /// low-memory devices, which load the "_low" material.
        /// </summary>
        float screenScale;


        public GreenField()
        {
            backgroundType = BackgroundEnum.Background_GreenField;
            wantedLeftLeafAlpha = 0;
            wantedRightLeafAlpha = 0;
            cloudOffsetX = 0;
        }

        public override void LoadContent(ContentManager contentManager)
        {
                    // The passed manager is not used; assets go into a private
                    // ThreadSafeContentManager rooted at "Content", which UnloadContent and
                    // Dispose later unload.
                    content = new ThreadSafeContentManager(TeakGame.screenManager.Game.Services, "Content");
                    Load(content);

        }

        private void Load(ContentManager _content) 
        {
            // An already assigned material is reused; UnloadContent sets it to null so the next
            // load reads it again.
            if (backgroundMaterial == null)
            {
                if (GameSettings.Global.IsLowMemoryDevice)
                    backgroundMaterial = FloodedRenderEngine.Material.LoadMaterial(_content, Path.Combine("Textures\\Tiles", "GreenField_low"));
                else
                    backgroundMaterial = FloodedRenderEngine.Material.LoadMaterial(_content, Path.Combine("Textures\\Tiles", "GreenField"));
            }
            blankTexture = backgroundMaterial.GetTileByName("blank").SourceRectangle;
            leafrightcornTexture = backgroundMaterial.GetTileByName("gf_leafrightcorn").SourceRectangle;
            leafleftcornTexture = backgroundMaterial.GetTileByName("gf_leafleftcorn").SourceRectangle;
            frontTexture = backgroundMaterial.GetTileByName("gf_front").SourceRectangle;
            skyTexture = backgroundMaterial.GetTileByName("gf_sky").SourceRectangle;
            sky2Texture = backgroundMaterial.GetTileByName("gf_sky2").SourceRectangle;
            cloudTexture = backgroundMaterial.GetTileByName("gf_cloud").SourceRectangle;
            backgroundTexture = backgroundMaterial.GetTileByName("gf_main").SourceRectangle;
            star1Texture = backgroundMaterial.GetTileByName("star1_gf").SourceRectangle;
            star2Texture = backgroundMaterial.GetTileByName("star2_gf").SourceRectangle;
            star3Texture = backgroundMaterial.GetTileByName("star3_gf").SourceRectangle;
            stoneTexture = backgroundMaterial.GetTileByName("gf_stone").SourceRectangle;

            // With custom music on, no ambience is loaded or started and the media player is left
            // alone.
            if (!GameSettings.Global.CustomMusic)
            {
                ambience = _content.Load<Song>("Audio/Ambience/ambience_jungle_planet");
                MediaPlayer.Play(ambience);
                MediaPlayer.IsRepeating = true;
            }

            // Positions are fractions of the resolution, e.g. on 1280x720 star1 sits at (857.6,
            // 64.8); they are computed only here, at load time.
            star1Position = new Vector2(0.67f * GameSettings.Global.screenResolution.X, 0.09f * GameSettings.Global.screenResolution.Y);
            star2Position = new Vector2(0.28f * GameSettings.Global.screenResolution.X, 0.05f * GameSettings.Global.screenResolution.Y);
            star3Position = new Vector2(0.03f * GameSettings.Global.screenResolution.X, 0.17f * GameSettings.Global.screenResolution.Y);
            // Starting countdowns of 1, 3 and 2 seconds keep the first blinks from happening
            // together.
            star1Alpha = 1.0f;
            nextStar1Blink = 1.0f;
            star2Alpha = 1.0f;
            nextStar2Blink = 3.0f;
            star3Alpha = 1.0f;
            nextStar3Blink = 2.0f;

            base.LoadContent(_content);
        }

        /// <summary>
        /// Unloads and disposes the private manager; after UnloadContent it is already null and
        /// nothing happens.
        /// </summary>
        public void Dispose()
        {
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
            // Stop runs only when the game controls the media player, so music the user is playing
            // keeps going.
            if (MediaPlayer.GameHasControl)
                MediaPlayer.Stop();
            ambience = null;

            if (content != null)
            {
                content.Unload();
                content = null;
            }

            // Force de-allocation of old textures and sounds
            for (int i = 0; i < 3; i++)
                GC.Collect();

            base.UnloadContent();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!contentLoaded )
                return;

            // A transition offset of exactly 1 skips all background drawing.
            if (GameplayScreen.transitionOffset == 1 )
                return;

            screenScale = GameSettings.Global.Scale;
            screenScale = (GameSettings.Global.IsLowMemoryDevice) ? screenScale * 2 : screenScale;

            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null);

            // Full-width fill from the blank tile, starting 10 pixels down and shifted by the
            // vertical transition times backLayerSpeedScale.
            spriteBatch.Draw(backgroundMaterial.Texture, new Rectangle(0, (int)(GameplayScreen.transitionYOffset * backLayerSpeedScale) + 10, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y - 10), blankTexture, new Color(255, 233, 193));
            // With a non-zero transition offset, a dark band inbetweenSpace high is drawn directly
            // above the fill, ending on the same line.
            if (GameplayScreen.transitionOffset != 0)
                spriteBatch.Draw(backgroundMaterial.Texture, new Rectangle(0, (int)(-inbetweenSpace + 10 + GameplayScreen.transitionYOffset * backLayerSpeedScale), GameSettings.Global.screenResolution.X, (int)(inbetweenSpace)), blankTexture, new Color(59, 43, 0));

            // sky2 starts below the scaled sky strip; its horizontal scale is integer width
            // division plus one, e.g. 1280 / 300 = 4, +1 = 5, so 1500 pixels cover the screen.
            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(0, skyTexture.Height * screenScale + GameplayScreen.transitionYOffset * backLayerSpeedScale), sky2Texture, whiteColor, 0.0f, new Vector2(), new Vector2(GameSettings.Global.screenResolution.X / sky2Texture.Width + 1, screenScale), SpriteEffects.None, 0);

            // The last tile is cropped to the remaining width in texture pixels; e.g. width 1280,
            // scale 1, tile 512: tiles at 0 and 512, then 1024 with width min(512, 257) = 257.
            // Max(1) keeps the width positive.
            for (int x = 0; x < GameSettings.Global.screenResolution.X; )
            {
                Rectangle currRect = skyTexture;
                currRect.Width = Math.Max(1, Math.Min(currRect.Width, (int)((GameSettings.Global.screenResolution.X + 1 - x) / screenScale)));
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(x, GameplayScreen.transitionYOffset * backLayerSpeedScale), currRect, whiteColor, 0.0f, new Vector2(), screenScale, SpriteEffects.None, 0);
                x += (int)(currRect.Width * screenScale);
            }

            for (int x = 0; x < GameSettings.Global.screenResolution.X; )
            {
                Rectangle currRect = backgroundTexture;
                currRect.Width = Math.Max(1, Math.Min(currRect.Width, (int)((GameSettings.Global.screenResolution.X + 1 - x) / screenScale)));
                // The origin at the tile's bottom-left puts the strip on the screen's bottom edge;
                // it moves at half the transition offsets in both axes.
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(x + GameplayScreen.transitionXOffset * 0.5f, GameSettings.Global.screenResolution.Y + GameplayScreen.transitionYOffset * 0.5f), currRect, whiteColor, 0.0f, new Vector2(0, (float)backgroundTexture.Height), screenScale, SpriteEffects.None, 0);
                x += (int)(currRect.Width * screenScale);
            }

            // Stars are not drawn on phones.
            if (!GameSettings.Global.IsPhone)
            {
                // Stars are centred on their position, and their alpha scales opaque white.
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(star1Position.X, star1Position.Y + GameplayScreen.transitionYOffset * backLayerSpeedScale), star1Texture, new Color(1f, 1f, 1f) * star1Alpha,
                    0.0f, new Vector2(star1Texture.Width * 0.5f, star1Texture.Height * 0.5f), screenScale, SpriteEffects.None, 0);
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(star2Position.X, star2Position.Y + GameplayScreen.transitionYOffset * backLayerSpeedScale), star2Texture, new Color(1f, 1f, 1f) * star2Alpha,
                    0.0f, new Vector2(star2Texture.Width * 0.5f, star2Texture.Height * 0.5f), screenScale, SpriteEffects.None, 0);
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(star3Position.X, star3Position.Y + GameplayScreen.transitionYOffset * backLayerSpeedScale), star3Texture, new Color(1f, 1f, 1f) * star3Alpha,
                    0.0f, new Vector2(star3Texture.Width * 0.5f, star3Texture.Height * 0.5f), screenScale, SpriteEffects.None, 0);
            }

            // The loop starts at the scaled cloud offset, which is zero or negative, so the first
            // tile can begin left of the screen.
            for (float x = cloudOffsetX * screenScale; x < GameSettings.Global.screenResolution.X; )
            {
                Rectangle currRect = cloudTexture;
                currRect.Width = Math.Min(currRect.Width, (int)((GameSettings.Global.screenResolution.X + 1 - x) / screenScale));
                float currX = x;
                // For a tile starting off-screen, widthChange is negative: source width shrinks,
                // source X moves right and the draw point moves to near 0. E.g. x = -40, scale 2:
                // widthChange = -20, source X += 20, currX = -40 + 40 = 0.
                if (x < 0)
                {
                    int widthChange = (int)(x / screenScale);
                    currRect.Width += widthChange;
                    currRect.X -= widthChange;
                    currX -= widthChange * screenScale;
                }
                spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(currX, 50 * screenScale + GameplayScreen.transitionYOffset * 0.4f), currRect, whiteColor, 0.0f, new Vector2(), screenScale, SpriteEffects.None, 0);
                // The step uses the full cloud width, not the cropped width, so tiles keep their
                // spacing from the offset.
                x += (int)(cloudTexture.Width * screenScale);
            }            

            // The stone's bottom sits 276 scaled pixels above the screen bottom and moves at half
            // the transition offsets.
            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(GameplayScreen.transitionXOffset * 0.5f, GameSettings.Global.screenResolution.Y - 276 * screenScale + GameplayScreen.transitionYOffset * 0.5f), stoneTexture, whiteColor, 0.0f, new Vector2(0, (float)stoneTexture.Height), screenScale, SpriteEffects.None, 0); 
            DrawPilar(spriteBatch, this.screenScale);

            // This condition is the exact opposite of the one in DrawOverGrid, so the leaves are
            // drawn once per frame, either here or over the grid.
            if (GameSettings.UsePortraitGrid || !GameplayScreen.OnScreen)
                DrawLeaves(spriteBatch, false);

            BackgroundScreen.DrawSpace(spriteBatch);

            spriteBatch.End();
        }


        /// <summary>
        /// Draws with no Begin or End of its own, so the caller must have begun the batch. The
        /// front piece is centred on the grid's horizontal middle, with its bottom near the screen
        /// bottom.
        /// </summary>
        public override void DrawOverGrid(SpriteBatch spriteBatch, Point gridTextureSize, float transitionXOffset, float transitionYOffset, float transitionAlpha)
        {
            if (!contentLoaded)
                return;

            if (GameplayScreen.transitionOffset == 1)
                return;

            float scale = GameSettings.Global.Scale;
            if (GameSettings.Global.IsLowMemoryDevice)
                scale *= 1.88f; // make the front bigger, so that the lower part is not visible ...


            // X is the grid's left edge in screen pixels, plus half the scaled grid texture width,
            // plus the transition offset.
            Vector2 pos = new Vector2(GameSettings.PuzzleGridPosition.X * GameSettings.Global.Scale + gridTextureSize.X * GameSettings.Global.Scale * 0.5f + transitionXOffset,
                                            GameSettings.Global.screenResolution.Y + transitionYOffset);
            if (GameSettings.UsePortraitGrid)
            {
                // Height-to-width ratio below 1.35 (e.g. 768 wide by 1024 tall gives 1.33) lowers
                // the front by 32 scaled pixels; taller screens, e.g. 720x1280 at 1.78, lower it
                // by 22.
                if ((float)GameSettings.Global.screenResolution.Y / (float)GameSettings.Global.screenResolution.X < 1.35f)
                    pos.Y += 32 * GameSettings.Global.Scale;
                else
                    pos.Y += 22 * GameSettings.Global.Scale;
            }

            // The front is drawn only when the grid's bottom lies above the screen bottom. Its
            // alpha runs at double rate: transitionAlpha 0.25 gives 0.5, and 0.5 or more gives 1.
            if ((GameSettings.PuzzleGridPosition.Y + gridTextureSize.Y) * GameSettings.Global.Scale < GameSettings.Global.screenResolution.Y)
            {
                spriteBatch.Draw(backgroundMaterial.Texture, pos, frontTexture, whiteColor * Math.Min(1.0f, transitionAlpha * 2), 0.0f, new Vector2(frontTexture.Width * 0.5f, frontTexture.Height), scale, SpriteEffects.None, 0);
            }

            if (!GameSettings.UsePortraitGrid && GameplayScreen.OnScreen)
                DrawLeaves(spriteBatch, true);
        }

        /// <summary>
        /// Sets the leaf targets and draws with the current alphas. A change of target shows
        /// through Update's easing over the following frames, not at once.
        /// </summary>
        private void DrawLeaves(SpriteBatch spriteBatch, bool fromGameplay)
        {
            if( !contentLoaded )
                return;

            if (GameplayScreen.transitionOffset == 1)
                return;

            // In landscape, when called over the grid, the left leaf fades to 0.2 if its scaled
            // size reaches below the grid's top and past the grid's X + 70; otherwise 1.
            if (GameSettings.UsePortraitGrid)
                wantedLeftLeafAlpha = 1.0f;
            else
                wantedLeftLeafAlpha = fromGameplay && (leafleftcornTexture.Height * screenScale > GameSettings.PuzzleGridPosition.Y * GameSettings.Global.Scale) && (leafleftcornTexture.Width * screenScale > (GameSettings.PuzzleGridPosition.X  + 70) * GameSettings.Global.Scale) ? 0.2f : 1.0f;

            
            // Leaves move 0.9 times the transition in portrait and 2.5 times otherwise; the right
            // leaf reuses the same shift.
            Vector2 VectLeft = GameSettings.UsePortraitGrid ? new Vector2(GameplayScreen.transitionXOffset * 0.9f, GameplayScreen.transitionYOffset * 0.9f) : new Vector2(GameplayScreen.transitionXOffset * 2.5f, GameplayScreen.transitionYOffset * 2.5f);
            spriteBatch.Draw(backgroundMaterial.Texture, VectLeft, leafleftcornTexture, whiteColor * leftLeafAlpha, 0.0f, new Vector2(0, 0), screenScale, SpriteEffects.None, 0);

            // The right leaf fades to 0.2 when its left edge lies left of the puzzle's right edge,
            // PuzzlePosition.X plus tile width times block count, scaled.
            if (GameSettings.UsePortraitGrid)
                wantedRightLeafAlpha = 1.0f;
            else
                wantedRightLeafAlpha = fromGameplay && (leafrightcornTexture.Height * screenScale > GameSettings.PuzzleGridPosition.Y * GameSettings.Global.Scale) && (GameSettings.Global.screenResolution.X - leafrightcornTexture.Width * screenScale < (GameSettings.PuzzlePosition.X + GameSettings.tileSize.X  * GameSettings.nrOfBlocks.X) * GameSettings.Global.Scale) ? 0.2f : 1.0f;
            
            // The origin at the tile's top-right corner anchors the right leaf to the screen's
            // right edge.
            spriteBatch.Draw(backgroundMaterial.Texture, new Vector2(GameSettings.Global.screenResolution.X + VectLeft.X, VectLeft.Y), leafrightcornTexture, whiteColor * rightLeafAlpha, 0.0f, new Vector2(leafrightcornTexture.Width, 0), screenScale, SpriteEffects.None, 0);
        }


        public override void Update(float elapsedTime)
        {
            if (!contentLoaded )
                return;

            // At zero, one random r from RandomBetween(0, 1) sets both the next countdown (r * 6
            // seconds) and a one-frame alpha of 0.85 + 0.15r. E.g. r = 0.5 gives alpha 0.925 and
            // the next blink in 3 s. Every other frame alpha is 0.8.
            if (nextStar1Blink == 0)
            {
                float tempRand = RandomMath.RandomBetween(0, 1);
                nextStar1Blink = tempRand * 6.0f;
                star1Alpha = 0.85f + 0.15f * tempRand;
            }
            else
            {
                star1Alpha = 0.8f;
                // Clamping at 0 makes the exact zero test above fire.
                nextStar1Blink = Math.Max(0, nextStar1Blink - elapsedTime);
            }

            if (nextStar2Blink == 0)
            {
                float tempRand = RandomMath.RandomBetween(0, 1);
                nextStar2Blink = tempRand * 6.0f;
                star2Alpha = 0.85f + 0.15f * tempRand;
            }
            else
            {
                star2Alpha = 0.8f;
                nextStar2Blink = Math.Max(0, nextStar2Blink - elapsedTime);
            }

            if (nextStar3Blink == 0)
            {
                float tempRand = RandomMath.RandomBetween(0, 1);
                nextStar3Blink = tempRand * 6.0f;
                star3Alpha = 0.85f + 0.15f * tempRand;
            }
            else
            {
                star3Alpha = 0.8f;
                nextStar3Blink = Math.Max(0, nextStar3Blink - elapsedTime);
            }

            // Moves at most one unit per second toward the target with no overshoot; a fade from 1
            // to 0.2 takes 0.8 s.
            if (wantedLeftLeafAlpha > leftLeafAlpha)
                leftLeafAlpha = Math.Min(wantedLeftLeafAlpha, leftLeafAlpha + elapsedTime);
            else
                leftLeafAlpha = Math.Max(wantedLeftLeafAlpha, leftLeafAlpha - elapsedTime);
            if (wantedRightLeafAlpha > rightLeafAlpha)
                rightLeafAlpha = Math.Min(wantedRightLeafAlpha, rightLeafAlpha + elapsedTime);
            else
                rightLeafAlpha = Math.Max(wantedRightLeafAlpha, rightLeafAlpha - elapsedTime);

            // Clouds scroll left 10 texture pixels per second and jump back by one tile width,
            // which puts a tile in the same place it started from.
            cloudOffsetX -= elapsedTime * 10;
            if (cloudOffsetX <= -cloudTexture.Width)
                cloudOffsetX = 0;

            // Uses the scale cached by the last Draw.
            UpdatePilar( elapsedTime, this.screenScale );

            base.Update(elapsedTime);
        }

    }
}
