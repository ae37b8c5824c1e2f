/*
 * Shows a pivot menu of picture puzzle categories and holds back its own content loading until a
 * loading image has faded fully in. On a first load, Draw raises loadingAlpha to 1 and sets
 * isLoadDrawn, and the next Update calls Load. On later loads, LoadContent calls Load directly.
 * Once loaded, Draw fades the image out and keeps the screen transitioning on until the fade ends.
 * UnloadContent clears the shared tile material and resets firstTimeLoad, so the next load is
 * deferred again.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FloodedRenderEngine;
using FloodedRenderEngine.Helpers;
using System.IO;
using TKara.PivotMenuSystem;
using SharedClasses;
using SharedClasses.PivotMenuSystem;


namespace TKara
{
    class PicturePuzzleScreen : PivotMenuScreen, IDisposable
    {
        ThreadSafeContentManager content;

        /// <summary>
        /// Static, so every instance shares it; Load clears it and UnloadContent sets it again.
        /// </summary>
        static bool firstTimeLoad = true;
        bool isLoading;

        /// <summary>
        /// True while the screen content is loading.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
        }

        bool isLoadDrawn;

        bool myContentLoaded;
        
        /// <summary>
        /// Opacity of the loading image, which Draw keeps between 0 and 1.
        /// </summary>
        float loadingAlpha;

        /// <summary>
        /// Shared by all instances and loaded only while null, so only a Load that finds it null
        /// sets it.
        /// </summary>
        public static Material PuzzleTilesMaterial;

        public PicturePuzzleScreen()
            : base()
        {
            categories.Add(new PivotMenuSystem.PicturePuzzlePivot(StringsBase.Get("menucat_piturepuzzle"), this, InAppPurchaseType.length));

            categories.Add(new PivotMenuSystem.PicturePuzzlePivot(StringsBase.Get("buy_menucat_addon"), this, InAppPurchaseType.puzzlepack1));

            DisplayBackBtn = true;

            myContentLoaded = false;

            isLoading = false;

            isLoadDrawn = false;

            loadingAlpha = 0.0f;

            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            EnabledGestures = GestureType.Tap | GestureType.Hold;
        }

        /// <summary>
        /// Loads graphics content for this screen. On the first load the content
        /// is loaded later, once the loading image has been drawn.
        /// </summary>
        public override void LoadContent()
        {
            if (!firstTimeLoad)
            {
                isLoading = true;
                Load();
            }
            // This is set even when loading is deferred; Update does the actual load once the
            // loading image is fully shown.
            loadComplete = true;
        }

        void Load()
        {
            // Each Load creates a new content manager, which UnloadContent unloads and drops.
            content = new ThreadSafeContentManager(screenManager.Game.Services, "Content");

            if (PuzzleTilesMaterial == null)
            {
                PuzzleTilesMaterial = Material.LoadMaterial(content, Path.Combine("Textures\\Tiles", "MenuPuzzleTiles"));
            }

            firstTimeLoad = false;

            myContentLoaded = true;
            isLoading = false;

            // The base class loads only after this screen's own content and flags are in place.
            base.LoadContent();
        }

        public void Dispose()
        {
            if (content != null)
            {
                content.Unload();
                content.Dispose();
            }
            content = null;
        }

        /// <summary>
        /// Unloads graphics content for this screen and releases the
        /// screen's own content manager.
        /// </summary>
        public override void UnloadContent()
        {
            PuzzleTilesMaterial = null;
            myContentLoaded = false;
            isLoading = false;
            if (content != null)
            {
                content.Unload();
                content = null;
            }
            firstTimeLoad = true;
            for (int i = 0; i < 3; i++)
            {
                GC.Collect();
            }

            base.UnloadContent();
        }

        /// <summary>
        /// Tells this screen that the screen resolution may have changed.
        /// </summary>
        public override void ResolutionChanged()
        {
            if (GameSettings.Global.UseVerticalMenu)
            {
                scrollDirection = ScrollDirection.Vertical;
            }
            else
            {
                scrollDirection = ScrollDirection.Horizontal;
            }

            base.ResolutionChanged();
        }

        /// <summary>
        /// Handle any user input
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Input is ignored until Load has finished.
            if (!myContentLoaded)
                return;

            base.HandleInput(input);
        }

        protected override void OnCancel()
        {
            // The screen exits only when it is fully on screen and not already exiting, and only
            // if neither it nor any pivot is still loading; base.OnCancel runs in every case.
            if (TransitionPosition == 0 && !IsExiting)
            {
                if (isLoading)
                    return;
                foreach (var s in categories)
                {
                    // The cast holds for the categories the constructor adds, which are all
                    // PicturePuzzlePivot.
                    var p = (TKara.PivotMenuSystem.PicturePuzzlePivot)s;
                    if (!p.ContentLoaded || !p.GraphicsContentLoaded)
                        return;
                    if (p.IsLoading)
                        return;
                }
                ExitScreen();
            }

            base.OnCancel();
        }

        /// <summary>
        /// Loads the content once the loading image has been drawn, then updates the menu.
        /// </summary>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Until content is loaded, the menu is not updated. Load runs only after Draw has
            // shown the loading image at full opacity, and isLoading keeps Load from running
            // twice.
            if (!myContentLoaded)
            {
                if (!isLoading)
                {
                    if (isLoadDrawn)
                    {
                        isLoading = true;
                        Load();
                    }
                }
                return;
            }
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            if (!myContentLoaded || !LoadComplete)
            {
                // At 2 per second, the image fades in over half a second. With an elapsedTime of
                // 0.016, alpha rises by 0.032 per frame, and Math.Min clamps it to exactly 1.0
                // after about 32 frames, which the equality check below relies on.
                loadingAlpha = Math.Min(1.0f, loadingAlpha + elapsedTime * 2.0f);

                if (!myContentLoaded)
                {
                    if (!isLoadDrawn)
                    {
                        if (loadingAlpha == 1.0f)
                        {
                            isLoadDrawn = true;
                        }
                    }
                }
            }
            else
            {
                // After loading, the image fades out at the same rate of half a second from full
                // opacity.
                if (loadingAlpha > 0.0f)
                    loadingAlpha = Math.Max(0.0f, loadingAlpha - elapsedTime * 2.0f);
            }

            if (loadingAlpha > 0.0f)
            {
                screenManager.SpriteBatch.Begin();
                screenManager.SpriteBatch.Draw(GameSettings.Global.LoadingTexture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), null, Color.White * loadingAlpha, 0, new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0f);
                screenManager.SpriteBatch.End();

                // While the image is visible, the screen is held just short of fully on, in its
                // transition-on state, and the menu is not drawn until alpha reaches 0.
                TransitionPosition = 0.99f;
                ScreenState = ScreenState.TransitionOn;
                return;
            }

            base.Draw(elapsedTime);
        }
    }
}
