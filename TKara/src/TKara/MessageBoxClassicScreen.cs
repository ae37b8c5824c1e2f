/*
 * Shows a centred, top-most popup box with a message and one or two buttons. Whether AcceptedEH
 * has a subscriber decides the mode. With a subscriber, the box shows Cancel and OK and waits.
 * Without one, it shows a single OK label on the cancel slot, and after displayTimeMax seconds it
 * closes itself, raising CancelledEH. The texture is loaded through the base background-load path.
 * SetButtons derives the button rectangles from the texture size, so it runs after that load and
 * again on resolution changes.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using FloodedRenderEngine.Helpers;
#endregion

namespace TKara
{
    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    class MessageBoxClassicScreen : GameScreen, IDisposable
    {
        #region Positions

        /// <summary>
        /// Content manager owned by this box, created in BackgroundLoad.
        /// </summary>
        ContentManager content;
        /// <summary>
        /// Button rectangles in screen pixels, computed in SetButtons.
        /// </summary>
        Rectangle yesButton;
        Rectangle cancelButton;
        Texture2D messageBoxTexture;

        /// <summary>
        /// The box's top-left corner and size in unscaled texture units (screen size divided by
        /// Scale). They are multiplied by Scale again when the buttons are placed.
        /// </summary>
        float backX;
        float backY;
        float backWidth;
        float backHeight;

        string message;
        #endregion

        /// <summary>
        /// Seconds left before auto-dismiss. The countdown runs only while AcceptedEH has no
        /// subscriber.
        /// </summary>
        float displayTime = 15;

        float displayTimeMax = 15;

        #region Events

        /// <summary>
        /// Event raised when the user cancels the message box.
        /// </summary>
        public event EventHandler<EventArgs> CancelledEH;

        /// <summary>
        /// Raised when yesButton is clicked. A subscriber also adds the OK label and disables the
        /// timeout; without one, clicks on yesButton are ignored.
        /// </summary>
        public event EventHandler<EventArgs> AcceptedEH;

        #endregion

        #region Initialization


        public MessageBoxClassicScreen(string _message)
        {
            message = _message;
            
            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.3f;

            IsPopup = true;
            IsTopMost = true;

            displayTime = displayTimeMax;
            EnabledGestures = GestureType.Tap;
        }

        #endregion

        public override void LoadContent()
        {
            // Hands loading to the base Run_BackgroundLoad. base.LoadContent is called from Load
            // once the texture is in.
            this.Run_BackgroundLoad();
        }

        protected override void BackgroundLoad()
        {
            content = new ThreadSafeContentManager(this.ScreenManager.Game.Services, "Content");
            this.Load(content);
            base.BackgroundLoad();
        }

        private void Load(ContentManager _content)
        {
            // SetButtons must follow this load because it reads the texture's width and height.
            messageBoxTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/messageNewBlock");

            SetButtons();
            base.LoadContent();
        }



        /// <summary>
        /// Calling it again does nothing because content is set to null.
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

        /// <summary>
        /// Clears the texture reference, unloads the content manager, then runs three full garbage
        /// collections.
        /// </summary>
        public override void UnloadContent()
        {
            messageBoxTexture = null;

            if (content != null)
            {
                content.Unload();
                content = null;
            }

            for (int i = 0; i < 3; i++)
                GC.Collect();

            base.UnloadContent();
        }

        /// <summary>
        /// Needs messageBoxTexture loaded, since SetButtons reads its size.
        /// </summary>
        public override void ResolutionChanged()
        {
            base.ResolutionChanged();
            SetButtons();
        }

        private void SetButtons()
        {
            // Example: screen width 1280, Scale 1, texture 800 wide gives backX 240. OK's right
            // edge is 240 + 800 - 64 = 976, so its X is 696. Cancel's X is 240 + 66 = 306. Both
            // sit 22 units above the box's bottom edge.
            backX = (GameSettings.Global.screenResolution.X / GameSettings.Global.Scale - messageBoxTexture.Width) * 0.5f;
            backY = (GameSettings.Global.screenResolution.Y / GameSettings.Global.Scale - messageBoxTexture.Height) * 0.5f;
            backWidth = messageBoxTexture.Width;
            backHeight = messageBoxTexture.Height;

            int btnWidth = (int)(280 * GameSettings.Global.Scale);
            int btnHeight = (int)(72 * GameSettings.Global.Scale);

            yesButton = new Rectangle((int)((backX + backWidth - 64) * GameSettings.Global.Scale - btnWidth), (int)((backY + backHeight - 22) * GameSettings.Global.Scale - btnHeight), btnWidth, btnHeight);
            cancelButton = new Rectangle((int)((backX + 66) * GameSettings.Global.Scale), (int)((backY + backHeight - 22) * GameSettings.Global.Scale - btnHeight), btnWidth, btnHeight);
        }
        #region Handle Input

        public override void HandleInput(InputState input)
        {
            // Releasing Back always counts as cancel, whichever mode the box is in.
            if (input.IsNewButtonRelease(Buttons.Back, GameSettings.Global.Host))
            {
                if (CancelledEH != null)
                        CancelledEH(this, EventArgs.Empty);
                ExitScreen();
            }
            else if (input.NewClick)
            {
                // A second cancel area of 170 by 76 (times Zoom). Its top-left is 210 (scaled)
                // left of the box's right edge and 22 (scaled) below its top, measured from the
                // screen centre.
                Vector2 button1Pos = new Vector2(GameSettings.Global.screenResolution.X * 0.5f + messageBoxTexture.Width * 0.5f * GameSettings.Global.Scale - 210f * GameSettings.Global.Scale,
                    GameSettings.Global.screenResolution.Y * 0.5f - messageBoxTexture.Height * 0.5f * GameSettings.Global.Scale + 22 * GameSettings.Global.Scale);
                Point button1Size = new Point((int)(170 * GameSettings.Global.Zoom), (int)(76 * GameSettings.Global.Zoom));

                Vector2 mousePos = input.ClickPosition;

                // A hit on yesButton counts only when AcceptedEH has a subscriber. Otherwise the
                // click falls through to the cancel checks.
                if (AcceptedEH != null && SharedClasses.InputHelper.ClickedOnObject(mousePos, yesButton))
                {
                    if (AcceptedEH != null)
                        AcceptedEH(this, EventArgs.Empty);
                    ExitScreen();
                }
                else if (SharedClasses.InputHelper.ClickedOnObject(mousePos, cancelButton) ||
                    SharedClasses.InputHelper.ClickedOnObject(input.ClickPosition, button1Pos, button1Size.X, button1Size.Y))
                {
                        if (CancelledEH != null)
                            CancelledEH(this, EventArgs.Empty);
                    ExitScreen();
                }
            }
            // Base input handling runs on every call, including after a button has dismissed the
            // box.
            base.HandleInput(input);
        }

        
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Timeout applies only to the single-button mode. Example: 15 s is about 900 frames at
            // 60 fps, after which CancelledEH is raised once, since IsExiting then stops the
            // branch.
            if (!IsExiting && AcceptedEH == null)
            {
                if (displayTime <= 0)
                {
                    if (CancelledEH != null)
                        CancelledEH(this, EventArgs.Empty);
                    ExitScreen();
                }
                else
                {
                    displayTime -= elapsedTime;
                }
            }

            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        #endregion

        #region Draw

        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
            SpriteFont font = this.ScreenManager.Font;

            // Squaring eases the fade. At TransitionPosition 0.5, text and button labels are at
            // 0.75 opacity, while the box itself uses TransitionAlpha.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            float transitionOffset2 = 1 - transitionOffset;
            Color buttonsColor = new Color(1.0f, 1.0f, 1.0f) * transitionOffset2;

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack((1f - TransitionPosition) * 0.5f);

            // The message is centred on the screen by using half its measured size as the origin,
            // and it is drawn at Scale.
            Vector2 textPosition = new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f);

            Vector2 textSize = ScreenManager.Font.MeasureString(message);
            textSize *= 0.5f;

            Color textColor = new Color(1.0f, 1.0f, 1.0f) * transitionOffset2;

            // Draw the background rectangle.
            float textScale = 1f * GameSettings.Global.Scale;
            this.ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, null);
            screenManager.SpriteBatch.Draw(messageBoxTexture,
                new Vector2(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y) * 0.5f +
                new Vector2(0f, 0), null,
                 Microsoft.Xna.Framework.Color.White * TransitionAlpha, 0.0f,
                new Vector2(messageBoxTexture.Width, messageBoxTexture.Height) * 0.5f, GameSettings.Global.Scale, SpriteEffects.None, 0);


            spriteBatch.DrawString(font, message, textPosition,
                                    textColor, 0.0f,
                                    textSize, textScale, SpriteEffects.None, 0);

            // In single-button mode, the cancel slot shows the OK label. With a subscriber, it
            // shows Cancel and the OK label goes on yesButton.
            string tempText = SharedClasses.StringsBase.Get("com_btn_ok");
            if (AcceptedEH != null)
                tempText = SharedClasses.StringsBase.Get("com_btn_cancel");


            this.ScreenManager.SpriteBatch.DrawString(this.ScreenManager.FontBold, tempText, 
                new Vector2(cancelButton.X + cancelButton.Width * 0.5f, cancelButton.Y + cancelButton.Height * 0.5f), buttonsColor, 0.0f,
                this.ScreenManager.FontBold.MeasureString(tempText) * 0.5f, GameSettings.Global.Scale * 0.55f, SpriteEffects.None, 0);

            // The yes label is drawn only in two-button mode, matching the input check on
            // yesButton.
            if (AcceptedEH != null)
            {
                tempText = SharedClasses.StringsBase.Get("com_btn_ok");
                this.ScreenManager.SpriteBatch.DrawString(this.ScreenManager.FontBold, tempText,
                    new Vector2(yesButton.X + yesButton.Width * 0.5f, yesButton.Y + yesButton.Height * 0.5f), buttonsColor, 0.0f,
                    this.ScreenManager.FontBold.MeasureString(tempText) * 0.5f, GameSettings.Global.Scale * 0.55f, SpriteEffects.None, 0);
            }

            spriteBatch.End();
        }
        #endregion
    }
}
