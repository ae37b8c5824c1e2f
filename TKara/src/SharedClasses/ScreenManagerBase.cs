/*
 * Manages a stack of game screens as a drawable game component: list order is stacking order with
 * the last entry on top, and a screen whose ToString contains "BackgroundScreen" is kept apart as
 * a backdrop. Each Update first applies exits and additions deferred by earlier calls, runs at
 * most one queued action, then walks the screens from top to bottom so the first active one gets
 * input and lower ones learn whether they are covered. Draw renders bottom to top, with a screen
 * flagged IsTopMost drawn after all others. Static methods keep a name-keyed value store for
 * tombstoning, and StorageContainerUniversal wraps the application's isolated storage.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;


namespace SharedClasses

{
    /// <summary>
    /// Owns the screen list, the backdrop screen and the per-frame input state. Update and Draw do
    /// nothing until the static LoadComplete flag is set by LoadContent.
    /// </summary>
    public abstract class ScreenManagerBase : DrawableGameComponent

    {

        /// <summary>
        /// Held outside the screens list. It is updated and drawn before every stacked screen and
        /// never receives input.
        /// </summary>
        private GameScreenBase backGround = null;

        /// <summary>
        /// Released by UnloadContent, which unloads it, disposes it and nulls it.
        /// GetLocalizedAssetName reads its RootDirectory through the Content property.
        /// </summary>
        protected ContentManager content = null;
        public ContentManager Content { get { return content; } }
        protected SpriteBatch spriteBatch = null;
        public SpriteBatch SpriteBatch { get { return spriteBatch; } }

        protected SpriteFont font = null;
        public SpriteFont Font { get { return font; } }

        public GameScreenBase BackGround { get { return backGround; } }


        /// <summary>
        /// Together with inSyncActions this forms a first-in, first-out queue drained one action
        /// per Update. The list is created lazily and set back to null once it empties.
        /// </summary>
        private bool hasInSyncAction = false;
        private List<System.Action> inSyncActions = null;
        /// <summary>
        /// Index 0 is the bottom of the stack and the last entry is the top. Draw walks it upward
        /// and UpdateContent walks it downward.
        /// </summary>
        protected List<GameScreenBase> screens = new List<GameScreenBase>();
        /// <summary>
        /// A per-frame copy of screens, so screens can be added or removed while they update.
        /// RemoveScreen also takes a screen out of this copy, so the current pass skips it.
        /// </summary>
        List<GameScreenBase> screensToUpdate = new List<GameScreenBase>();
        /// <summary>
        /// Caches the index of the screen with IsTopMost set, or -1 when none is known. DrawContent
        /// fills it in when it is -1, and UpdateContent resets it to -1 when the index is out of
        /// range or that screen is no longer topmost.
        /// </summary>
        private int topMostScreenIndex = 0;
        protected InputState input = null;
        /// <summary>
        /// Static, so it is shared by every instance. It is set in LoadContent and never cleared in
        /// this class.
        /// </summary>
        public static bool LoadComplete = false;

        public ScreenManagerBase(Game game)
            : base(game)

        {

            hasInSyncAction = false;
            // A single InputState is updated once per frame and passed to whichever screen handles
            // input that frame.
            input = GameSettings.Global.GetInputState();
        }


        protected override void LoadContent()

        {
            // The flag is set first so Update and Draw start running. Screens added earlier
            // through AddScreen have already loaded, so only those with LoadComplete still false
            // load here.
            LoadComplete = true;
            foreach (GameScreenBase screen in screens)

            {
                if (!screen.LoadComplete)

                {
                    screen.LoadContent();
                }
            }
            GraphicsDevice.DeviceReset += new EventHandler<EventArgs>(GraphicsDevice_DeviceReset);
        }


        protected override void UnloadContent()

        {
            // Screens are unloaded first, then the backdrop, then the content manager. The
            // backdrop and content are nulled after release, so a repeated call skips them.
            font = null;
            foreach (GameScreenBase screen in screens)
            {
                screen.UnloadContent();
            }
            if (backGround != null)
            {
                backGround.UnloadContent();
                backGround = null;
            }
            if (content != null) { content.Unload(); content.Dispose(); content = null; }
        }

        protected override void Dispose(bool disposing)
        {
            // UnloadContent runs before base disposal, so screen content is released while the
            // component is still intact.
            UnloadContent();
            base.Dispose(disposing);
        }


        // suteikia galimybę pranešti apie tai, kad resetintas COntent - kad force`tu visus objektus užsikrauti contentą iš naujo
        protected void GraphicsDevice_DeviceReset(object sender, EventArgs e)
        {
            // The drawing layer is reset before any screen is told. The backdrop is notified only
            // if it had loaded, but every stacked screen is notified regardless of its
            // LoadComplete.
            DrawingManager.ResetGraphics();
            if (backGround != null && backGround.LoadComplete)
                backGround.GraphicsDevice_DeviceReset();

            foreach (GameScreenBase screen in screens)
            {
                screen.GraphicsDevice_DeviceReset();
            }
        }


        /// <summary>
        /// The action does not run here. Update runs the head of the queue once per frame, so three
        /// actions queued together finish over three frames, in the order they were added.
        /// </summary>
        public void AddInSyncAction(System.Action _action)
        {
            if (inSyncActions == null) inSyncActions = new List<System.Action>();
            inSyncActions.Add(_action);
            hasInSyncAction = true;
        }


        public override void Update(GameTime gameTime)

        {
            // Before LoadContent, even deferred exits, deferred additions and queued actions wait.
            if (!LoadComplete) { return; }
            // If there is pending nextUpdate Call - call that.
            if (exitscreens_nextUpdate)
            {
                // The flag is cleared before the call, and _nextUpdate is passed as false so the
                // call really exits screens instead of deferring again.
                exitscreens_nextUpdate = false;
                ExitScreens(exitscreens_immidiate, exitscreens_exception, false);
            }
            if (addscreen_nextupdate)
            {
                // The lock matches the one in AddScreen's deferred path. Each queued screen goes
                // through the immediate path, so it is initialized and loaded in this frame.
                lock (addscreen_screenstoadd)
                {
                    foreach (GameScreenBase screen in addscreen_screenstoadd)
                    {
                        AddScreen(screen, true);
                    }
                    addscreen_screenstoadd.Clear();
                    this.addscreen_nextupdate = false;
                }
            }
            // bandome paimti vieną pagal eiliškumą elementą
            if (hasInSyncAction && inSyncActions != null && inSyncActions.Count > 0)
            {
                // Only the head entry is run. A null entry is dropped without running, and the
                // list is discarded when it is empty so AddInSyncAction starts a new one.
                System.Action a = inSyncActions[0];
                if (a != null)
                {
                    a();
                    a = null;
                }
                if(inSyncActions.Count > 0) inSyncActions.RemoveAt(0);
                if (inSyncActions.Count == 0)
                {
                    hasInSyncAction = false;
                    inSyncActions = null;
                }
            }
            // The slow-frame flag is published globally before any screen updates, so screens can
            // read it during this frame.
            GameSettings.Global.GameIsRunningSlow = gameTime.IsRunningSlowly;
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Splits the work into elapsed seconds as a float; for example, a 16 ms frame passes
            // 0.016. The component base update follows.
            Update(elapsedTime);
            base.Update(gameTime);
        }

        public virtual void Update(float elapsedTime)
        {
            // While the game window is inactive, UpdateContent starts with otherScreenHasFocus set
            // to true, so every screen still updates but none handles input.
            GameSettings.Global.HasFocus = Game.IsActive;
            input.Update(elapsedTime);
            UpdateContent(elapsedTime);
        }

        protected virtual void UpdateContent(float elapsedTime)
        {
            // The backdrop is always told that another screen has focus and that it is covered.
            if (backGround != null && backGround.LoadComplete)
                backGround.Update(elapsedTime, true, true);

            // The copy is rebuilt every frame and then consumed from its end.
            screensToUpdate.Clear();
            foreach (var screen in screens)
            {
                screensToUpdate.Add(screen);
            }


            bool otherScreenHasFocus = !GameSettings.Global.HasFocus;
            bool coveredByOtherScreen = false;

            // A cached topmost screen is served before the normal top-to-bottom scan, even if
            // other screens lie above it in the list. When the game lacks focus this block is
            // skipped and the topmost screen is updated in the loop below like any other.
            if (topMostScreenIndex != -1 && !otherScreenHasFocus)
            {

                // A stale cache is dropped here, and DrawContent looks it up again on the next
                // draw.
                if (topMostScreenIndex >= screensToUpdate.Count || !screensToUpdate[topMostScreenIndex].IsTopMost)
                {
                    topMostScreenIndex = -1;
                }
                else
                {
                    GameScreenBase screen = screensToUpdate[topMostScreenIndex];
                    if (screen.LoadComplete)
                        screen.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

                    // If this is the active screen, let it handle input
                    if ((screen.TransitionPosition == 0) && (!screen.IsExiting))
                    {
                        // Input is given only once the screen has fully transitioned on
                        // (TransitionPosition 0) and is not exiting.
                        screen.HandleInput(input);
                    }
                    // Removing it from the copy keeps the loop below from updating it a second
                    // time. Every remaining screen then sees focus taken, and is covered unless
                    // the topmost screen is a popup.
                    screensToUpdate.Remove(screen);
                    otherScreenHasFocus = true;

                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }


            // Loop as long as there are screens waiting to be updated.
            while (screensToUpdate.Count > 0)
            {
                // Pop the topmost screen off the waiting list
                GameScreenBase screen = screensToUpdate[screensToUpdate.Count - 1];
                // Screens are taken from the end of the list, top first. With [Game, Pause] where
                // Pause is a popup, Pause gets input, and Game is then updated with
                // otherScreenHasFocus true but coveredByOtherScreen false.
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                // Update the screen.
                if (screen.LoadComplete)
                    screen.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

                // Only screens transitioning on or active affect the flags. A screen transitioning
                // off or hidden is updated but leaves focus and covering unchanged for the screens
                // below it.
                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)

                {

                    // If this is the first active screen we came across,
                    // give it a chance to handle input.

                    if (!otherScreenHasFocus &&
                        !coveredByOtherScreen &&
                        screen.TransitionPosition == 0)
                    {
                        // Focus is claimed further down even when this screen is not loaded or is
                        // exiting, so screens beneath it still get no input this frame.
                        if (screen.LoadComplete &&
                            !screen.IsExiting)
                        {
                            screen.HandleInput(input);
                            screen.UpdatePostInput(elapsedTime);
                        }

                        otherScreenHasFocus = true;
                    }


                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }

            // The engine core updates after every screen has updated.
            FloodedCore.Update(elapsedTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!LoadComplete) { return; }
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Draw(elapsedTime);
            base.Draw(gameTime);
        }

        public virtual void Draw(float elapsedTime)
        {
            // Pre-rendering happens for every visible, loaded screen in list order, before the
            // back buffer is cleared and before any screen draws.
            for (int i = 0, l = screens.Count; i < l; i++)
            {
                GameScreenBase screen = screens[i];
                if (screen.ScreenState != ScreenState.Hidden && screen.LoadComplete)
                    screen.PreRender(elapsedTime);
            }
            GraphicsDevice.Clear(Color.Black);

            DrawContent(elapsedTime);

            // An empty hook by default, called after all drawing for the frame.
            DrawEnd();
        }

        protected virtual void DrawContent(float elapsedTime)
       {
            if (backGround != null && backGround.LoadComplete)
                backGround.Draw(elapsedTime);

            for (int i = 0, l = screens.Count; i < l; i++)
            {
                if (screens == null || i >= screens.Count) break; // kiekvienas draw screen gali pakeisti servisiniame ekrane situacija - uzdaryti ir / ar papildyti ekranu skaiciu.
                GameScreenBase screen = screens[i];
                if (screen == null) continue;
                // When no index is cached, the first IsTopMost screen in list order becomes the
                // topmost. Topmost screens are skipped in this loop and drawn after it.
                if (topMostScreenIndex == -1 && screen.IsTopMost)
                    topMostScreenIndex = i;

                if (screen.ScreenState != ScreenState.Hidden)
                {
                    if (screen.LoadComplete)
                    {
                        if (!screen.IsTopMost)
                            screen.Draw(elapsedTime);
                    }
                    else
                    {
                        // A visible screen that has not finished loading draws its loading view
                        // instead, including a topmost screen.
                        screen.DrawLoading(elapsedTime);
                    }
                }
            }
            // The cached topmost screen is drawn over all others, but only once loaded and only
            // while the index is still in range.
            if (topMostScreenIndex != -1 && topMostScreenIndex < screens.Count&& screens[topMostScreenIndex].LoadComplete)
                screens[topMostScreenIndex].Draw(elapsedTime);


            // The engine scene is drawn after all screens, using the shared sprite batch.
            FloodedCore.DrawScene(DrawingManager.GraphicsDevice, elapsedTime, SceneManager.ActiveScene, spriteBatch);
        }

        protected virtual void DrawEnd()
        {
        }

        /// <summary>
        /// Unlike FadeBackBufferToColor, this does not call Begin or End on the sprite batch
        /// itself.
        /// </summary>
        public void DrawRectangle(Rectangle rectangle, Color color)
        {
            DrawingManager.DrawFilledRectangle(1, rectangle, color, true, spriteBatch);
        }


        /// <summary>
        /// Tries the Culture suffix, then the Language suffix, and returns the first that exists on
        /// disk without the extension. For example, "menu" with "en-US" checks for "menu.en-US.xnb"
        /// under RootDirectory joined directly to texturesFolder, and returns "menu.en-US" if it is
        /// found. Otherwise it falls back to "menu".
        /// </summary>
        public string GetLocalizedAssetName(string assetName, string fileExtension, string Culture, string Language)
        {

            string[] locData = new string[] { Culture, Language };
            foreach (string locVariant in locData)
            {
                string filename = assetName + "." + locVariant;
                string testpath = System.IO.Path.Combine(Content.RootDirectory + GameSettings.Global.texturesFolder, filename + ".xnb");

                if (System.IO.File.Exists(testpath))
                {
                    return filename;
                }
            }
            return assetName;
        }

        /// <summary>
        /// The layer argument is ignored.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha, int layer_NOTUSED)
        {
            FadeBackBufferToBlack(alpha);
        }
        public void FadeBackBufferToBlack(float alpha)
        {
            FadeBackBufferToColor(alpha, Color.Black);
        }
        public void FadeBackBufferToColor(float alpha, Color color)
        {
            // An alpha of zero or below draws nothing. The color is scaled by alpha, so 0.5 with
            // black gives a half-transparent dark overlay.
            if (alpha <= 0) return;

            // The rectangle spans the whole current viewport, and the method opens and closes its
            // own sprite batch around it.
            Viewport viewport = SpriteBatch.GraphicsDevice.Viewport;
            spriteBatch.Begin();
            // nustata screena black with transparency
            DrawingManager.DrawFilledRectangle(1, new Rectangle(0, 0, viewport.Width, viewport.Height), color * alpha, true, spriteBatch);
            spriteBatch.End();
        }



        public virtual void AddScreen(GameScreenBase screen)
        {
            AddScreen(screen, true);
        }
        /// <summary>
        /// When the flag is false, the screen is only queued under the lock and added at the start
        /// of the next Update. Otherwise it is wired to this manager, initialized and loaded at
        /// once, and the game's elapsed time is reset so the loading time does not count as a long
        /// frame. The touch gestures are switched to the new screen's.
        /// </summary>
        public virtual void AddScreen(GameScreenBase screen, bool now_otherwisenextupdate)
        {
            if (!now_otherwisenextupdate)
            {
                lock(addscreen_screenstoadd)
                {
                    addscreen_screenstoadd.Add(screen);
                }
                addscreen_nextupdate = true;
                return;
            }

            screen.ScreenManager = this;
            screen.IsExiting = false;
            screen.Initialize();

            screen.LoadContent();

            base.Game.ResetElapsedTime();


            // The backdrop is chosen by the screen's ToString, which by default is the full type
            // name. A new backdrop replaces the field instead of being stacked.
            if (screen.ToString().Contains("BackgroundScreen"))
            {
                backGround = screen;
            }
            else
            {
                screens.Add(screen);
            }
            TouchPanel.EnabledGestures = screen.EnabledGestures;
        }

        /// <summary>
        /// Inserts at the bottom of the stack and never becomes the backdrop. Touch gestures still
        /// switch to this screen's, even though it is not on top.
        /// </summary>
        public void AddScreenFirst(GameScreenBase screen)
        {

            screen.ScreenManager = this;
            screen.IsExiting = false;
            screen.Initialize();

            screen.LoadContent();

            base.Game.ResetElapsedTime();

            screens.Insert(0, screen);
            TouchPanel.EnabledGestures = screen.EnabledGestures;
        }

        public virtual void AddScreenBelowTop(GameScreenBase screen)
        {
            screen.ScreenManager = this;
            screen.IsExiting = false;
            screen.Initialize();

            screen.LoadContent();

            base.Game.ResetElapsedTime();

            // Inserts just under the current top screen. For example, [A, B, C] becomes [A, B, X,
            // C], and with zero or one screen it inserts at index 0, so [A] becomes [X, A].
            screens.Insert(screens.Count > 1 ? screens.Count - 1 : 0, screen);
            TouchPanel.EnabledGestures = screen.EnabledGestures;
        }



        /// <summary>
        /// Unloads the screen, then removes it from the backdrop slot or from both lists, so a pass
        /// already under way in UpdateContent skips it. Gestures fall back to the new top screen's;
        /// if the stack is now empty they are left as they were.
        /// </summary>
        public virtual void RemoveScreen(GameScreenBase screen)

        {

            screen.UnloadContent();

            if (screen.ToString().Contains("BackgroundScreen"))

            {

                backGround = null;

            }

            else

            {
                screens.Remove(screen);
                screensToUpdate.Remove(screen);
            }
            if (screens.Count > 0)
            {
                TouchPanel.EnabledGestures = screens[screens.Count - 1].EnabledGestures;
            }
        }



        /// <summary>
        /// Matches the exact type only, not subclasses, and iterates over a copy so ExitScreen may
        /// change the list. Queued, not-yet-added screens of that type are dropped, scanning
        /// backward so each removal does not shift entries still to be checked.
        /// </summary>
        public void ExitScreens_OfType(Type exitScreenType)
        {

            foreach (GameScreenBase screen in GetScreens())
            {
                if (screen != null && screen.GetType() == exitScreenType)
                {
                    screen.ExitScreen();
                }
            }
            if (this.addscreen_nextupdate)
            {
                int n = addscreen_screenstoadd == null ? 0 : addscreen_screenstoadd.Count;
                for (int i = n - 1; i >= 0; i--)
                {
                    if (i < addscreen_screenstoadd.Count)
                    {
                        if (addscreen_screenstoadd[i] != null &&
                            addscreen_screenstoadd[i].GetType() == exitScreenType)
                        {
                            addscreen_screenstoadd.Remove(addscreen_screenstoadd[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the exit of every stacked screen without removing any of them immediately.
        /// </summary>
        public void ExitScreens()
        {
            ExitScreens(false, null, false);
        }

        public void ExitScreens(bool immediately)
        {
            ExitScreens(immediately, null, false);
        }
        public void ExitScreens(Type doNotExitScreenType)
        {
            ExitScreens(false, doNotExitScreenType, false);
        }

        /// <summary>
        /// A single pending-exit slot, so a later deferred request overwrites the settings of an
        /// earlier one.
        /// </summary>
        private bool exitscreens_nextUpdate = false;
        private bool exitscreens_immidiate = false;
        private Type exitscreens_exception = null;
        private bool addscreen_nextupdate = false;
        private List<GameScreenBase> addscreen_screenstoadd = new List<GameScreenBase>();
        /// <summary>
        /// With _nextUpdate set, it only records the request for Update. Otherwise it clears any
        /// pending request, asks each stacked screen except the spared type to exit, and removes at
        /// once those that are now exiting when immediately is true. The backdrop is not in the
        /// list, so it is never affected. Queued screens are then dropped, except those of the
        /// spared type.
        /// </summary>
        public void ExitScreens(bool immediately, Type doNotExitScreenType, bool _nextUpdate)
        {
            if (_nextUpdate)
            {
                exitscreens_nextUpdate = true;
                exitscreens_immidiate = immediately;
                exitscreens_exception = doNotExitScreenType;
                return;
            }
            if (exitscreens_nextUpdate)
            {
                exitscreens_nextUpdate = false;
                exitscreens_exception = null;
            }
            foreach (GameScreenBase screen in GetScreens())
            {
                if (doNotExitScreenType != null && screen.GetType() == doNotExitScreenType) continue;
                screen.ExitScreen();
                // Only screens whose ExitScreen left IsExiting set are removed. Any others stay
                // until they finish exiting on their own.
                if (immediately && screen.IsExiting)
                {
                    RemoveScreen(screen);
                }
            }
            if (this.addscreen_nextupdate)
            {
                int n = addscreen_screenstoadd == null ? 0 : addscreen_screenstoadd.Count;
                for (int i = n - 1; i >= 0; i--)
                {
                    if (i < addscreen_screenstoadd.Count)
                    {
                        if (addscreen_screenstoadd[i] != null &&
                            (doNotExitScreenType == null ||
                                addscreen_screenstoadd[i].GetType() != doNotExitScreenType))
                        {
                            addscreen_screenstoadd.Remove(addscreen_screenstoadd[i]);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns a copy, so callers can exit or remove screens while they loop over it.
        /// </summary>
        public GameScreenBase[] GetScreens()
        {
            return screens.ToArray();
        }

        public int NrOfScreens()
        {
            return screens.Count;
        }

        public bool ContainsScreen(Type screenType)
        {
            return ContainsScreen(screenType, false);
        }
        /// <summary>
        /// Matches the exact type. With the flag set, exiting screens do not count, but screens
        /// still waiting in the add queue always count. The backdrop is never checked.
        /// </summary>
        public bool ContainsScreen(Type screenType, bool ignoreScreensThatIsExiting)
        {
            foreach (GameScreenBase screen in screens)
            {
                if (screen.GetType() == screenType)
                {
                    if (ignoreScreensThatIsExiting && screen.IsExiting) { } else { return true; }
                }
            }

            if (this.addscreen_nextupdate)
            {
                int n = addscreen_screenstoadd == null ? 0 : addscreen_screenstoadd.Count;
                for (int i = 0; i < n; i++)
                {
                    if (i < addscreen_screenstoadd.Count)
                    {
                        if (addscreen_screenstoadd[i] != null &&
                            addscreen_screenstoadd[i].GetType() == screenType)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Returns the lowest matching stacked screen. It does not look at queued screens or the
        /// backdrop.
        /// </summary>
        public GameScreenBase GetScreen(Type screenType)
        {
            foreach (GameScreenBase screen in screens)
            {
                if (screen.GetType() == screenType)
                {
                    return screen ; 
                }
            }
            return null;
        }



        public void applicationActivated()

        {
            if (screens == null) return;
            // Walks from the top down, and the index is checked again each step because a callback
            // may shrink the list.
            for (int i = screens.Count - 1; i >= 0; i--)
            {
                GameScreenBase screen = screens.Count > i ? screens[i] : null;
                if (screen != null)
                {
                    screen.applicationActivated();
                }
            }
        }

        public void applicationDeactivated()

        {
            if (screens == null) return;
            for (int i = screens.Count - 1; i >= 0; i--)
            {
                GameScreenBase screen = screens.Count > i ? screens[i] : null;
                if (screen != null)
                {
                    screen.applicationDeactivated();
                }
            }
        }


        /// <summary>
        /// Screens are told from top to bottom, then the save manager is updated with zero elapsed
        /// time.
        /// </summary>
        public void applicationWillTerminate()
        {
            for (int i = screens.Count - 1; i >= 0; i--)
            {
                screens[i].applicationWillTerminate();
            }
            GameSettings.Global.SaveManager.Update(0);
        }

        public void applicationWillSave()
        {
            for (int i = screens.Count - 1; i >= 0; i--)
            {
                screens[i].applicationWillSave();
            }
            GameSettings.Global.SaveManager.Update(0);
        }


        /// <summary>
        /// Values live in one static dictionary. When TombstoneGroupName is non-empty it is
        /// prefixed to the key, so group "Level1" with name "Score" is stored as "Level1Score".
        /// Adding under an existing key overwrites it, and the intmpstate flag does not change the
        /// key.
        /// </summary>
        public static void AddTombstoneVariable(string variableName, Object value)
        {
            AddTombstoneVariable(variableName, value, tombstone_SaveInTmpState);
        }
        /// <summary>
        /// Stores the value under the name prefixed with the group name.
        /// </summary>
        private static void AddTombstoneVariable(string variableName, Object value, bool intmpstate)
        {
            if (TombstoneGroupName != null && TombstoneGroupName.Length > 0)
            {
                variableName = TombstoneGroupName + variableName;
            }
            tombstoneValues[variableName] = value;
        }
        public static void RemoveTombstoneVariable(string variableName)
        {
            RemoveTombstoneVariable(variableName, true);
        }
        public static void RemoveTombstoneVariable(string variableName, bool intmpstate)
        {
        }
        private static Dictionary<string, object> tombstoneValues = new Dictionary<string, object>();
        public static string TombstoneGroupName = null;
        protected static bool tombstone_SaveInTmpState = true;
        public static bool HasTombstoneVariable(string variableName)
        {
            return HasTombstoneVariable(variableName, true);
        }
        public static bool HasTombstoneVariable(string variableName, bool intmpstate)
        {
            if (TombstoneGroupName != null && TombstoneGroupName.Length > 0)
            {
                variableName = TombstoneGroupName + variableName;
            }
            return (tombstoneValues.ContainsKey(variableName));
        }
        public static object GrabTombstoneVariable(string variableName)
        {
            return GrabTombstoneVariable(variableName, true);
        }
        /// <summary>
        /// Reads the value and then deletes it, so a second grab of the same name finds nothing. If
        /// the key is absent, the dictionary indexer throws KeyNotFoundException, so callers check
        /// HasTombstoneVariable first under the same group name.
        /// </summary>
        public static object GrabTombstoneVariable(string variableName, bool intmpstate)
        {
            if (TombstoneGroupName != null && TombstoneGroupName.Length > 0)
            {
                variableName = TombstoneGroupName + variableName;
            }
            object o = tombstoneValues[variableName];
            tombstoneValues.Remove(variableName);
            return o;
        }

        /// <summary>
        /// Notifies screens from the top of the stack down. The backdrop is not included.
        /// </summary>
        public virtual void ApplicationIsTombstoning()
        {
            for (int i = screens.Count - 1; i >= 0; i--)
            {
                screens[i].applicationIsTombstoning();
            }
        }

        public virtual void ApplicationResumeTombstoning()
        {
            for (int i = screens.Count - 1; i >= 0; i--)
            {
                screens[i].applicationResumeTombstoning();
            }
        }

        /// <summary>
        /// The render target manager is resized to the global screen resolution first, then the
        /// backdrop, then the screens from the top down.
        /// </summary>
        public virtual void ResolutionChanged()
        {
            if (DrawingManager.RenderTargetManager != null)
                DrawingManager.RenderTargetManager.BackbufferResized(
                    GameSettings.Global.screenResolution.X,
                    GameSettings.Global.screenResolution.Y);

            if (backGround != null)
                backGround.ResolutionChanged();

            for (int i = screens.Count - 1; i >= 0; i--)
            {
                screens[i].ResolutionChanged();
            }
        }
    }



    /// <summary>
    /// Wraps the user's isolated storage for this application, with paths relative to that store.
    /// Each call with roaming set to true throws NotImplementedException.
    /// </summary>
    public class StorageContainerUniversal

    {

        private System.IO.IsolatedStorage.IsolatedStorageFile sc;



        public string ContentPath = "";


        public StorageContainerUniversal(string savePath)
        {
            // The store is opened once here and kept until Dispose.
            sc = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
            if (savePath == null) savePath = "";
            this.ContentPath = savePath;
        }



        public bool FileExists(string filePath, bool roaming) // roaming - for WP7
        {
            if (roaming)
            {
                throw new NotImplementedException();
            }
            return sc.FileExists(filePath);

        }


        /// <summary>
        /// Has no roaming option and passes the mode straight to the store.
        /// </summary>
        public System.IO.Stream OpenFile(string filePath, System.IO.FileMode fileMode)
        {
            return sc.OpenFile(filePath, fileMode);
        }


        public System.IO.Stream CreateFile(string filePath, bool roaming)
        {
            if (roaming)
            {
                throw new NotImplementedException();
            }
            return sc.CreateFile(filePath);
        }


        public void DeleteFile(string filePath, bool roaming)
        {
            if (roaming)
            {
                throw new NotImplementedException();
            }
            sc.DeleteFile(filePath);
        }


        public void CopyFile(string filePath, string fileCopyPath, bool overwrite, bool roaming)
        {
            if (roaming)
            {
                throw new NotImplementedException("CopyFile - roaming copy not implemented");
            }
            sc.CopyFile(filePath, fileCopyPath, overwrite);
        }

        /// <summary>
        /// Releases the store, after which the file methods on this object can no longer be used.
        /// </summary>
        public void Dispose()
        {
            sc.Dispose();
        }

    }



}
