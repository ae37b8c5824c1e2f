/*
 * Runs an Android MonoGame game through a staged startup: it fixes a 30 fps step, chooses the
 * supported orientations and the phone or tablet flags, sizes the back buffer, clears one frame,
 * loads and fades in a loading image, and only then runs Load, which builds the screen manager,
 * ads and screens through abstract hooks. Update works as a state machine that takes one branch
 * per frame: a pending resolution, pending toast screens, or orientation checks and loading steps.
 * Draw sets the flags Update waits for, so each loading step lands on a later frame. Lifecycle
 * overrides pass activation, deactivation and exit to the screen manager and request saves.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Android.OS;
using FloodedHelperEngine;
using FloodedRenderEngine.Drawing;
using Android.App;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses.Helpers.Ads;
using SharedClasses.Screens.MainMenuHelper;
using Android.Content;
namespace SharedClasses
{
    public abstract class GameBase : Game
    {
        protected GraphicsDeviceManager graphics;
        protected static ScreenManagerBase screenManager_base;

        public static bool FromTombStone = false;
        /// <summary>
        /// Load reads FromToast and FromToast_args to open toast screens instead of the initial
        /// ones.
        /// </summary>
        public static bool FromToast = false;
        public static String FromToast_args = null;

        /// <summary>
        /// The started flag stops a second load request, and the loaded flag lets Update go on to
        /// Load.
        /// </summary>
        private bool loadingTextureLoaded = false;
        private bool loadingTextureLoadStarted = false;

        /// <summary>
        /// drawLoading stays true from the moment the loading image loads until it has faded back
        /// to zero alpha after content loads, and drawLoadingAlpha runs from 0 to 1 and back.
        /// </summary>
        private bool drawLoading = false;
        private float drawLoadingAlpha = 0f;

        private bool hasTryAskForRating = false;

        /// <summary>
        /// Update clears this flag again when setResolutionIn counts down to zero, which reruns
        /// SetInitialResolution; setResolutionIn holds the seconds left before that retry, and 0 or
        /// less means no retry is pending.
        /// </summary>
        private bool hasSetInitialResolution = false;
        float setResolutionIn = 0f;

        /// <summary>
        /// This is a pending toast request, set by NewToast and consumed by Update once settings
        /// and user data are loaded; it is static so it can be set without an instance.
        /// </summary>
        private static bool addToastScreens = false;
        private static string addToastScreens_args = null;

        /// <summary>
        /// Update compares this to the current rotation every frame to catch orientation changes
        /// that arrive without an event.
        /// </summary>
        private global::Android.Views.SurfaceOrientation lastDisplayOrientation;

        /// <summary>
        /// This only queues the request; AddToastScreens runs later from Update.
        /// </summary>
        public static void NewToast(string args)
        {
            addToastScreens_args = args;
            addToastScreens = true;
        }


        protected abstract string title_gamename_string
        {
            get;
        }
        protected abstract bool supportPortrait
        {
            get;
        }
        protected abstract bool supportLandscape
        {
            get;
        }
        protected abstract Color load_clearcolor
        {
            get;
        }

        protected abstract void TryAskForRating();
        protected abstract void UpdateCamera();
        protected abstract void AddToastScreens(string _args);

        protected abstract void Create_ScreenManager();
        protected abstract void Create_InAppPurchaseManager();
        protected abstract void Init_AudioManager();
        protected abstract void Init_AdHelper();

        protected abstract void AddInitialScreens();

        protected abstract void Show_Ads();

        public GameBase(){
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            graphics.IsFullScreen = true;
            graphics.PreferredDepthStencilFormat = DepthFormat.None;
            graphics.PreferMultiSampling = false;

            hasSetInitialResolution = false;
            contentLoaded = false;

            loadingTextureLoaded = false;
            loadingTextureLoadStarted = false;

            hasDrawn = false;
            hasDrawnLoading = false;
            loadStarted = false;
            clearAnimTime = 0f;

            // 333333 ticks of 100 ns make about 33.3 ms, a fixed step of roughly 30 updates per
            // second, and while inactive the loop sleeps one second between ticks.
            TargetElapsedTime = TimeSpan.FromTicks(333333);
            InactiveSleepTime = TimeSpan.FromSeconds(1);

            GameSettings gameSettings = new GameSettings(this);

            // Custom music is assumed when the game lacks control of the media player, and also
            // when that check throws, as it does when no sound device opens.
            try
            {
                Microsoft.Xna.Framework.Audio.SoundEffect.Initialize();
                if (!MediaPlayer.GameHasControl)
                {
                    GameSettings.Global.CustomMusic = true;
                }
            }
            catch
            {
                GameSettings.Global.CustomMusic = true;
            }

            Create_InAppPurchaseManager();
            
            // A tablet whose longer screen side is under 900 after dividing by DPIScale counts as
            // tiny; for example, 1280 with DPIScale 2 gives 640, so TinyTablet is set.
            GameSettings.Global.IsPhone = !GameSettingsBase.IsTabletDevice(Game.Activity);

            if (!GameSettings.Global.IsPhone)
            {
                if (Math.Max(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y) / GameSettings.Global.DPIScale < 900)
                {
                    GameSettings.Global.TinyTablet = true;
                }
            }

            // The rotation is taken now so the first Update does not treat the starting rotation
            // as a change.
            lastDisplayOrientation = Activity.WindowManager.DefaultDisplay.Rotation;

            // Supporting both allows all four orientations and supporting only landscape allows
            // the two landscape ones; anything else, including neither flag set, falls back to
            // portrait only.
            if (supportLandscape && supportPortrait){
                graphics.SupportedOrientations = DisplayOrientation.Portrait | DisplayOrientation.PortraitDown | DisplayOrientation.LandscapeRight | DisplayOrientation.LandscapeLeft;
            }
            else if (supportLandscape){
                graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
            }
            else{
                graphics.SupportedOrientations = DisplayOrientation.Portrait | DisplayOrientation.PortraitDown;
            }

            // The settings component is added to Components and then initialized at once, rather
            // than waiting for Initialize.
            Components.Add(gameSettings);
            gameSettings.InitializeIfNeeded();
        }

        private void SetInitialResolution()
        {
            // The flag is set before measuring, so Update stops calling this method unless a retry
            // is scheduled.
            hasSetInitialResolution = true;

            int width = Activity.Resources.DisplayMetrics.WidthPixels;
            int height = Activity.Resources.DisplayMetrics.HeightPixels;

            // If the activity is still in an orientation the game does not support, such as taller
            // than wide in a landscape-only game, the size read now is not final, so a retry is
            // scheduled 1 second later through setResolutionIn.
            if ((height > width && !graphics.SupportedOrientations.HasFlag(DisplayOrientation.Portrait) && !graphics.SupportedOrientations.HasFlag(DisplayOrientation.PortraitDown)) ||
                (width > height && !graphics.SupportedOrientations.HasFlag(DisplayOrientation.LandscapeLeft) && !graphics.SupportedOrientations.HasFlag(DisplayOrientation.LandscapeRight)))
            {
                setResolutionIn = 1f;
            }

            Android.Graphics.Point displaySize = new Android.Graphics.Point();
            // Display.GetSize is used on versions after Honeycomb, and older ones fall back to the
            // Display Width and Height properties.
            if ((int)global::Android.OS.Build.VERSION.SdkInt > (int)global::Android.OS.BuildVersionCodes.Honeycomb)
            {
                Activity.WindowManager.DefaultDisplay.GetSize(displaySize);
            }
            else
            {
                displaySize.X = Activity.WindowManager.DefaultDisplay.Width;
                displaySize.Y = Activity.WindowManager.DefaultDisplay.Height;
            }

            GameSettings.Global.SetResolution(displaySize.X, displaySize.Y);

			// This applies the size to the back buffer; that handler stores the adapter's current
			// display mode size through SetDisplayMode, replacing the value set just above.
			_window_SizeChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Resizes from the graphics adapter's current display mode and then lets the subclass
        /// update its camera; it is skipped before settings exist or while the window has no area.
        /// </summary>
        private void _window_SizeChanged(object sender, EventArgs e)
        {
            if (GameSettings.Global == null)
            {
                return;
            }

            if (Window.ClientBounds.Width <= 0 || Window.ClientBounds.Height <= 0)
            {
                return;
            }

            int displayModeWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            int displayModeHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;

            SetDisplayMode(displayModeWidth, displayModeHeight);

            UpdateCamera();
        }

        private void Window_OrientationChanged(object sender, EventArgs e)
        {
            // Storing the new rotation first keeps Update from calling this method again on the
            // next frame; unlike SetInitialResolution, no retry is scheduled for an unsupported
            // orientation.
            lastDisplayOrientation = Activity.WindowManager.DefaultDisplay.Rotation;
            
            Android.Graphics.Point displaySize = new Android.Graphics.Point();
            if ((int)Build.VERSION.SdkInt > (int)BuildVersionCodes.Honeycomb)
            {
                Activity.WindowManager.DefaultDisplay.GetSize(displaySize);
            }
            else
            {
                displaySize.X = Activity.WindowManager.DefaultDisplay.Width;
                displaySize.Y = Activity.WindowManager.DefaultDisplay.Height;
            }
            
            int width = displaySize.X;
            int height = displaySize.Y;

            SetDisplayMode(width, height);
            UpdateCamera();
        }

        /// <summary>
        /// Stores the size in settings and sizes the back buffer from screenResolution as
        /// SetResolution left it, not from the raw arguments.
        /// </summary>
        protected void SetDisplayMode(int width, int height)
        {
            GameSettings.Global.SetResolution(width, height);
            
            graphics.PreferredBackBufferWidth = GameSettings.Global.screenResolution.X;
            graphics.PreferredBackBufferHeight = GameSettings.Global.screenResolution.Y;

            // Ads are told about the new size before ApplyChanges, and only when an ad helper
            // exists.
            if (AdHelperBase.Current != null)
            {
                AdHelperBase.Current.UpdateVisibleAds();
                AdHelperBase.Current.ResolutionChanged();
            }

            graphics.ApplyChanges();

            // If the device did not take the requested width and no retry is already pending,
            // Update sets the resolution again half a second later.
            if (setResolutionIn <= 0f && GraphicsDevice.PresentationParameters.BackBufferWidth != GameSettings.Global.screenResolution.X) { setResolutionIn = 0.5f; }

            if (DrawingManager.RenderTargetManager != null)
            {
                DrawingManager.RenderTargetManager.BackbufferResized(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y);
            }
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            if (screenManager_base != null)
            {
                screenManager_base.applicationActivated();
            }

            base.OnActivated(sender, args);
        }

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            if (screenManager_base != null)
            {
                screenManager_base.applicationDeactivated();
            }

            // When the game is not exiting, the screen manager is told the app may terminate and
            // should save, and then all data is saved, because a deactivated Android app can be
            // killed without further calls.
            if (!GameSettings.Global.GameIsExiting)
            {

                if (screenManager_base != null)
                {
                    screenManager_base.applicationWillTerminate();
                }

                if (screenManager_base != null)
                {
                    screenManager_base.applicationWillSave();
                }

                if (GameSettings.Global != null)
                {
                    GameSettings.Global.SaveManager.SaveAllRequest(true);
                }
            }

            base.OnDeactivated(sender, args);
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            // Here saving comes before terminating, the reverse of OnDeactivated; GameIsExiting is
            // set so that a deactivation that follows skips its own save.
            if (GameSettings.Global != null)
            {
                if (screenManager_base != null)
                {
                    screenManager_base.applicationWillSave();
                    screenManager_base.applicationWillTerminate();
                }

                GameSettings.Global.GameIsExiting = true;
                GameSettings.Global.SaveManager.SaveAllRequest(true);
            }

            base.OnExiting(sender, args);
        }

        protected override void Initialize()
        {
            SpriteBatch spriteBatch = new SpriteBatch(GraphicsDevice);
            ((AndroidGameWindow)this.Window).SetResumer(new ResumeManager(Services, spriteBatch, "Textures/Menu/loading", GameSettings.Global.DPIScale, 0f));

            base.Initialize();
            
        }

        /// <summary>
        /// Called once from Update; turning drawLoading on starts the fade-in that Draw advances.
        /// </summary>
        private void LoadLoadingTexture()
        {
            GameSettings.Global.LoadingTexture = Content.Load<Texture2D>("Textures/Menu/loading");

            drawLoading = true;
            drawLoadingAlpha = 0f;

            loadingTextureLoaded = true;
        }

        /// <summary>
        /// Runs once from Update after the loading image has been drawn fully opaque. The screen
        /// manager must be created before it is added to Components, and contentLoaded is set last
        /// so Draw keeps the loading screen up until everything here has finished.
        /// </summary>
        protected void Load()
        {
            GameSettings.Global.useTouchScreen = true;
            GameSettings.Global.useMouseTouchScreen = false;

            Init_AudioManager();
            Create_ScreenManager();

            Components.Add(screenManager_base);
            screenManager_base.InitializeIfNeeded();

            Init_AdHelper();
            AdHelperBase.Current.DrawOrder = 190;
            Components.Add(AdHelperBase.Current);
            AdHelperBase.Current.InitializeIfNeeded();

            LoadCustomContent();
            
            // When started from a toast, screens are cleared and the toast is queued through
            // NewToast, so Update adds its screens once settings and user data have loaded.
            if (FromToast)
            {
                GameSettings.Global.InitializeComponent(Content);

                GameSettings.Global.useTouchScreen = true;
                GameSettings.Global.useMouseTouchScreen = false;

                Show_Ads();
                
                screenManager_base.ExitScreens(true, null, false);
                NewToast(FromToast_args);
            }
            else
            {
                AddInitialScreens();
            }

            LaunchRateMessage();

            GameSettings.Global.InAppPurchaseManager.Initialize();

            contentLoaded = true;
        }

        protected abstract void LoadCustomContent();

        /// <summary>
        /// Exactly one branch runs per frame, so a pending resolution or toast holds back
        /// orientation checks and loading steps.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // This is the retry countdown: 0.5 s at 30 fps runs out after about 15 frames, then
            // hasSetInitialResolution is cleared and SetInitialResolution runs in this same frame.
            if (setResolutionIn > 0f) {
                setResolutionIn -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (setResolutionIn <= 0f) {
                    hasSetInitialResolution = false;
                }
            }

            if (!hasSetInitialResolution)
            {
                SetInitialResolution();
            }
            else if (addToastScreens)
            {
                if (GameSettings.Global.SaveManager.SettingsLoaded && GameSettings.Global.SaveManager.UserDataLoaded)
                {
                    addToastScreens = false;
                    AddToastScreens(addToastScreens_args);
                    addToastScreens_args = null;
                }
            }
            else
            {
                if (lastDisplayOrientation != Activity.WindowManager.DefaultDisplay.Rotation)
                {
                    Window_OrientationChanged(null, EventArgs.Empty);
                }

                // Loading steps wait on Draw: first a cleared frame sets hasDrawn, then the
                // loading image loads, and once it has been drawn at full alpha (hasDrawnLoading)
                // Load runs, each step on a later frame.
                if (!contentLoaded && hasDrawn)
                {
                    if (loadingTextureLoaded)
                    {
                        if (!loadStarted && hasDrawnLoading)
                        {
                            loadStarted = true;
                            Load();
                        }
                    }
                    else
                    {
                        if (!loadingTextureLoaded && !loadingTextureLoadStarted)
                        {
                            loadingTextureLoadStarted = true;
                            LoadLoadingTexture();
                        }
                    }
                }
            }

            base.Update(gameTime);
        }

        protected abstract void LaunchRateMessage();

        /// <summary>
        /// Draw sets hasDrawn and hasDrawnLoading and Update reads them; loadStarted keeps Load to
        /// a single call, and contentLoaded ends the loading phase.
        /// </summary>
        bool hasDrawn = false;
        bool hasDrawnLoading = false;
        bool loadStarted = false;
        float clearAnimTime = 0f;
        bool contentLoaded = false;
        /// <summary>
        /// Created on demand for the loading image and dropped once the fade-out ends.
        /// </summary>
        SpriteBatch startup_spriteBatch;

        protected override void Draw(GameTime gameTime)
        {
            // Until content has loaded and the loading image has faded out, the screen is cleared
            // to load_clearcolor before the components draw.
            if (!contentLoaded || drawLoading)
            {
                clearAnimTime = Math.Min(1f, clearAnimTime + (float)gameTime.ElapsedGameTime.TotalSeconds);

                Color clearColor = this.load_clearcolor;

                if (!contentLoaded)
                {
                    hasDrawn = true;
                }

                GraphicsDevice.Clear(clearColor);
            }
            else
            {
                // The first frame after loading and fading have finished asks for a rating once,
                // and any exception is swallowed so drawing goes on.
                if (!hasTryAskForRating)
                {
                    hasTryAskForRating = true;

                    try
                    {
                        TryAskForRating();
                    }
                    catch
                    {
                    }
                }
            }

            base.Draw(gameTime);

            // The loading image is drawn after base.Draw so it sits over the components.
            if (drawLoading)
            {
                // This is checked before alpha is stepped, so hasDrawnLoading is set only on a
                // frame that starts at full alpha, which means an earlier frame already drew the
                // image fully opaque.
                if (drawLoadingAlpha == 1f)
                {
                    hasDrawnLoading = true;
                }

                if (!contentLoaded)
                {
                    // Alpha moves 4 per second, a 0.25 s fade; at 30 fps each frame adds about
                    // 0.133, so it reaches 1 on the eighth frame.
                    drawLoadingAlpha = Math.Min(1f, drawLoadingAlpha + (float)gameTime.ElapsedGameTime.TotalSeconds * 4f);
                }
                else
                {
                    drawLoadingAlpha = Math.Max(0f, drawLoadingAlpha - (float)gameTime.ElapsedGameTime.TotalSeconds * 4f);
                    if (drawLoadingAlpha == 0f)
                    {
                        drawLoading = false;
                    }
                }

                if (loadingTextureLoaded && GameSettings.Global.LoadingTexture != null)
                {
                    // Scaling white by alpha gives a tint that fades the whole image.
                    Color tColor = Color.White * drawLoadingAlpha;

                    if (startup_spriteBatch == null)
                    {
                        startup_spriteBatch = new SpriteBatch(this.GraphicsDevice);
                    }

                    startup_spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);

                    // The image is centered on screen with its origin at the texture center and
                    // scaled by GameSettings.Global.Scale.
                    startup_spriteBatch.Draw(
                        GameSettings.Global.LoadingTexture,
                        new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f),
                        null,
                        tColor,
                        0f,
                        new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f),
                        GameSettings.Global.Scale,
                        SpriteEffects.None,
                        0f);

                    startup_spriteBatch.End();

                    // After the fade-out frame the batch is released, and a new one is made if
                    // loading is shown again.
                    if (!drawLoading && startup_spriteBatch != null)
                    {
                        startup_spriteBatch = null;
                    }
                }
            }
        }
    }
}
