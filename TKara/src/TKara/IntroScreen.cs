/*
 * Shows a splash popup in which a logo fades in with a continue button below it. Textures load
 * through the background-load path into a private ThreadSafeContentManager. A click on the button
 * in HandleInput clears transOn and zeroes waitTime. On the next Update, LoadMainMenuScreen queues
 * the main menu and starts loading the space content. The screen only calls ExitScreen once
 * BackgroundScreen reports that content is loaded. Draw derives all fading from transitionTime and
 * TransitionPosition.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using SharedClasses;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine.Progression;

namespace TKara
{
    class IntroScreen : GameScreen, IDisposable
    {
        Texture2D logoTexture = null;
        private Texture2D continueBtnWinTexture = null;

        /// <summary>
        /// Seconds left before the main menu is loaded once the fade-in phase ends; a button click
        /// forces it to zero.
        /// </summary>
        float waitTime;
        /// <summary>
        /// Fade-in progress from 0 to 1; it scales the alpha of the logo and the button.
        /// </summary>
        private float transitionTime;
        /// <summary>
        /// True while the screen is fading in and accepting input; false once the continue button
        /// has been clicked.
        /// </summary>
        bool transOn;
        Vector2 logoPosition;
        bool loading = false;
        /// <summary>
        /// Set when the main menu has been queued; the screen stays up until the space content has
        /// loaded.
        /// </summary>
        bool exitScreen = false;
        ThreadSafeContentManager content;
        private Rectangle pressRectangle;
        private bool btnPressed;

        #region Load&Init
        /// <summary>
        /// The wait starts at two seconds, but the click handler resets it to zero, so the menu
        /// loads right after the click.
        /// </summary>
        public IntroScreen()
        {
            this.TransitionOnTime = 1f;
            this.TransitionOffTime = 1f;
            waitTime = 2.0f;
            transitionTime = 0f;
            transOn = true;
            this.exitScreen = false;
            this.IsPopup = true;

            EnabledGestures = GestureType.Tap;
        }

        /// <summary>
        /// Load graphics content for the game
        /// </summary>
        public override void LoadContent()
        {
            Run_BackgroundLoad();
        }

        /// <summary>
        /// Runs on the background-load path started from LoadContent; content must exist before
        /// Load uses it.
        /// </summary>
        protected override void BackgroundLoad()
        {
            content = new ThreadSafeContentManager(this.ScreenManager.Game.Services, "Content");
            Load(content);
            base.BackgroundLoad();
        }

        private void Load(ContentManager _content)
        {
            // Settings are initialised with the screen manager's shared content, while the
            // textures come from this screen's own manager.
            GameSettings.Global.InitializeComponent(this.ScreenManager.Content);
            this.logoTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/logo");
            this.continueBtnWinTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/menuMode_NormBtn");


            // Positions depend on the button texture size, so this must run after the textures
            // load.
            SetPositions();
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

        public override void UnloadContent()
        {
            logoTexture = null;
            continueBtnWinTexture = null;

            // The manager is unloaded but not disposed here, unlike in Dispose; after this,
            // Dispose sees null and does nothing.
            if (content != null)
            {
                content.Unload();
                content = null;
            }
            // Forces three full garbage collections so the released textures are reclaimed before
            // the next screen.
            for (int i = 0; i < 3; i++)
            {
                System.GC.Collect();
            }
            base.UnloadContent();
        }
        #endregion

        #region position
        private void SetPositions()
        {
            // Screen centre; Draw uses the texture centre as the origin, so the logo is centred
            // there.
            logoPosition = new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f);

            if (continueBtnWinTexture != null)
            {
                // Centred horizontally, with the bottom edge at 95% of the height. Example: a
                // 1280x720 screen, a 200x60 texture and scale 1 give x = (1280-200)/2 = 540, y =
                // 684-60 = 624, size 200x60.
                pressRectangle = new Rectangle(
                (int)((GameSettings.Global.screenResolution.X - (continueBtnWinTexture.Width * GameSettings.Global.Scale)) * 0.5f),
                (int)(GameSettings.Global.screenResolution.Y * 0.95f - (continueBtnWinTexture.Height * GameSettings.Global.Scale)),
                (int)(continueBtnWinTexture.Width * GameSettings.Global.Scale), (int)(continueBtnWinTexture.Height * GameSettings.Global.Scale));
            }

        }


        /// <summary>
        /// Recomputes the layout so hit-testing and drawing follow the new resolution.
        /// </summary>
        public override void ResolutionChanged()
        {
            SetPositions();
            base.ResolutionChanged();
        }
        #endregion


        #region update
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (transOn == true)
            {
                // Grows at half the elapsed time, so it reaches the cap of 1 after two seconds. At
                // 1/60 s per frame it gains about 0.0083 each frame.
                transitionTime = Math.Min(transitionTime + elapsedTime * 0.5f, 1f);
            }
            else
            {
                waitTime -= elapsedTime;
                // The exiting checks make sure the main menu is queued only once, since exitScreen
                // is set inside LoadMainMenuScreen.
                if (waitTime < 0)
                    if (IsExiting == false && !this.exitScreen)
                    {
                        LoadMainMenuScreen();
                    }
            }

            // The exit waits for the space content so the next screen has its assets; clearing the
            // flag afterwards avoids repeated ExitScreen calls.
            if (this.exitScreen)
                if (BackgroundScreen.spaceContentLoaded)
                {
                    this.ExitScreen();
                    this.exitScreen = false;
                }


            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        #endregion

        #region handle input


        public override void HandleInput(InputState input)
        {

            // Reset every frame so the pressed highlight lasts only while the mouse is held over
            // the button.
            this.btnPressed = false;

            // Input is ignored after a click or during exit; base input handling is also skipped
            // then.
            if (this.IsExiting == false && !this.exitScreen && transOn)
            {

                //touch control
                if (input.NewClick)
                {
                    // A click inside the button switches to touch mode and skips the rest of the
                    // wait, so the next Update loads the menu.
                    if (InputHelper.ClickedOnObject(input.ClickPosition, pressRectangle))
                    {
                        GameSettings.Global.useTouchScreen = true;
                        GameSettings.Global.useMouseTouchScreen = false;
                        transOn = false;
                        transitionTime = 1f;
                        waitTime = 0f;
                        AudioManagerBase.PlayCue(SoundType.SFX, SoundName.scroll);

                    }
                }
                else if (input.IsMouseDown())
                {
                    // Holding the mouse over the button only sets the highlight; the action fires
                    // on a new click.
                    if (InputHelper.ClickedOnObject(input.GetMousePosition(), pressRectangle))
                    {
                        btnPressed = true;
                    }
                }
                else //standard input
                {
                    input.IsNewButtonPress(Buttons.Back);
                }



                base.HandleInput(input);
            }
        }

        #endregion

        #region draw
        public override void Draw(float elapsedTime)
        {
            float t;
            // During fade-in the back buffer stays fully black and the alpha follows
            // transitionTime. Afterwards both fade out as TransitionPosition rises toward 1.
            if (transOn == true)
            {
                this.ScreenManager.FadeBackBufferToBlack(1.0f);
                t = transitionTime;
            }
            else
            {
                this.ScreenManager.FadeBackBufferToBlack(1f - TransitionPosition);
                // Example: with transitionTime 1 and TransitionPosition 0.25, t = 0.75.
                t = MathHelper.Clamp(transitionTime * (1f - TransitionPosition), 0f, 1f);
            }
            Color c = new Color(1f, 1f, 1f) * t;
            this.ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null);


            this.ScreenManager.SpriteBatch.Draw(logoTexture, logoPosition, null, c, 0f, new Vector2(logoTexture.Width * 0.5f, logoTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0f);



            if (!loading && !this.exitScreen && !this.IsExiting)
            {

                //draw press/touch screen

                Color btnC = new Color(255, 100, 100);
                Color textC = Color.White;
                // The pressed state inverts the look: a white button with dark text.
                if (btnPressed)
                {
                    btnC = Color.White;
                    textC = new Color(50, 50, 50);
                }
                this.ScreenManager.SpriteBatch.Draw(continueBtnWinTexture, pressRectangle, btnC * t);
                string textLabel = StringsBase.Get("com_continue");
                // Text is centred in the button by using half its measured size as the origin, and
                // drawn at 70% of the global scale.
                this.ScreenManager.SpriteBatch.DrawString(this.ScreenManager.FontBold, textLabel, new Vector2(pressRectangle.X + (int)(pressRectangle.Width * 0.5f), pressRectangle.Y + (int)(pressRectangle.Height * 0.5f)), textC * (1.0f - TransitionPosition), 0f, this.ScreenManager.FontBold.MeasureString(textLabel) * 0.5f, GameSettings.Global.Scale * 0.7f, SpriteEffects.None, 0f);

            }

            // The loading icon replaces the button while the screen waits for the space content.
            if (loading || this.exitScreen)
            {
                this.ScreenManager.SpriteBatch.Draw(GameSettings.Global.LoadingTexture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), null, new Color(1f, 1f, 1f) * (1.0f - TransitionPosition), 0f, new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0f);
            }


            this.ScreenManager.SpriteBatch.End();
        }
        #endregion

        void LoadMainMenuScreen()
        {

            // The menu is added ahead of this screen, and the space content loading starts at once
            // so Update can exit when it is ready.
            this.ScreenManager.AddScreenFirst(new MainMenuScreen());
            BackgroundScreen.LoadSpaceContent(this.ScreenManager.Content);
            // Statistics are created only if none exist yet, so earlier values are kept.
            if (GameSettings.stats == null)
                GameSettings.stats = new Statistics();
            this.exitScreen = true;
        }


    }
}
