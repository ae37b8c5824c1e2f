/*
 * Shows a popup with one field that takes a username or email address. Pressing Send asks the
 * global services object to start a password reset for the current game id. processingRequest is
 * set when the request goes out and cleared by GlobalServices_ForgotPasswordCompletedEvent, which
 * also detaches itself and shows any error text. While it is set, HandleInput handles only cancel
 * and Draw shows the loading texture instead of the form. input_Rec is only built in
 * SetBtnRectangles, and Update closes the screen when a non-auto-created online user exists.
 */
using System;
using SharedClasses.Helpers;
using Microsoft.Xna.Framework.GamerServices;
using SolneRix;
using Microsoft.Xna.Framework;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework.Graphics;
using SolneRix.MinetixGamesServiceReference;

namespace SharedClasses
{
    class ForgotPasswordScreenBase : UserScreenBase
    {
        protected string backString = "Back";
        protected string sendString = "Send";
        protected string userNameString = "Username/Email";

        /// <summary>
        /// True from the moment ForgotPassword is called until its completion event arrives; it
        /// blocks further input and keeps the loading texture on screen.
        /// </summary>
        bool processingRequest;

        /// <summary>
        /// Holds a single box, index 0, matching inputValues[0]; it is assigned only in
        /// SetBtnRectangles.
        /// </summary>
        Microsoft.Xna.Framework.Rectangle[] input_Rec;

        protected string incorrectString = "Incorrect {0}";
        protected string onlyAZ09SpecialString = "Allowed characters: a-z, A-Z, 0-9 {0}.";

		protected string okString = "Ok";
		protected string cancelString = "Cancel";
        
        /// <summary>
        /// The order must match the order in which LoadContent adds buttons, because HandleInput
        /// casts the button index to this enum.
        /// </summary>
        private enum ButtonIndexes { sendpassword, back};
        private enum inputFields { username };

        public ForgotPasswordScreenBase()
        {
            // A single empty field, so the length check on Send works before anything is typed.
            inputValues = new string[1] { "" };

            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            processingRequest = false;

            selectedInputField = 0;

            this.IsPopup = true;
        }

        public override void LoadContent()
        {
            buttons = new ButtonsHelper();
            buttons.Add(new Button(sendString, InputState.InputActionName_digital.menu_select, 250, 40, btnBorder_width, btnBorderColor, btnColor, btnTouchColor, btnFont_color, btnFontTouch_color, font));
            buttons[0].FontScale = fontScale;
            // Back exists only when DisplayBackBtn is false, and every buttons[1] access is
            // guarded by the same test.
            if (DisplayBackBtn == false)
            {
                buttons.Add(new Button(backString, InputState.InputActionName_digital.menu_cancel, 430, 40, btnBorder_width, btnBorderColor, btnColor, btnTouchColor, btnFont_color, btnFontTouch_color, font));
                buttons[1].FontScale = fontScale;
            }

            base.LoadContent();
        }

        protected override void SetBtnRectangles()
        {
            base.SetBtnRectangles();

            float menuScale = GameSettings.Global.MenuScale;

            // Same inset as the create form: 5% in from the left, 90% wide, 40 scaled units high,
            // 50 scaled units below the top of the box.
            input_Rec = new Microsoft.Xna.Framework.Rectangle[1] {
                new Microsoft.Xna.Framework.Rectangle((int)(box_rectangle.X + (box_rectangle.Width * 0.05f)), (int)(box_rectangle.Y + (50 * menuScale)), (int)(box_rectangle.Width * 0.9f), (int)(40 * menuScale))
            };

            // Send sits 115 scaled units below the top of the box, just under the single input
            // box.
            buttons[0].Position = new Microsoft.Xna.Framework.Vector2(box_rectangle.X + (box_rectangle.Width * 0.05f), box_rectangle.Y + (115 * menuScale));
            buttons[0].Size = new Microsoft.Xna.Framework.Vector2((box_rectangle.Width * 0.9f) / menuScale, 40);
            buttons[0].Scale = menuScale;
            if (DisplayBackBtn == false)
            {
                buttons[1].Position = new Microsoft.Xna.Framework.Vector2(box_rectangle.X + (box_rectangle.Width * 0.05f), box_rectangle.Bottom - (50 * menuScale));
                buttons[1].Size = new Microsoft.Xna.Framework.Vector2((box_rectangle.Width * 0.9f) / menuScale, 40);
                buttons[1].Scale = menuScale;
            }
        }

        public override void HandleInput(InputState input)
        {
            if (IsExiting) return;

            // Cancel is checked before processingRequest, so the screen can still be closed while
            // a reset request is running.
            if (input.MenuCancel(GameSettings.Global.Host, true))
            {                               
                this.ExitScreen();
            }

            if (processingRequest)
            {
                return;
            }

            if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.none)
            {
                int index = buttons.HandleInput(input);
                if (index > -1)
                {
                    ButtonIndexes buttonIndex = (ButtonIndexes)index;
                    switch (buttonIndex)
                    {
                        case ButtonIndexes.sendpassword:

                            // Only the length is checked before sending. For example, with a
                            // minimum of 3, "ab" shows the incorrect-username message and nothing
                            // is sent.
                            if (inputValues[0].Length >= GameSettings.Global.username_MinNrOfCharacters)
                            {
                                processingRequest = true;
                                GlobalServices globalservices = GameSettings.Global.GlobalServicesManager.GlobalServices;
                                // The handler is attached before ForgotPassword is called, so the
                                // completion event finds it. Every send adds one subscription, and
                                // the handler removes it again.
                                globalservices.ForgotPasswordCompletedEvent += new SolneRix.ForgotPasswordEventHandler(GlobalServices_ForgotPasswordCompletedEvent);

                                // The typed value goes out unchanged, whether it is a username or
                                // an email address.
                                globalservices.ForgotPassword(inputValues[0], GameSettings.Global.GameId);
                            }
                            else
                            {
                                //incorrect username or email
                                string message = String.Format(incorrectString, userNameString);
                                GameSettings.Global.DisplayMessage(message);
                            }
                            break;
                        case ButtonIndexes.back:
                            this.ExitScreen();
                            break;
                    }
                }
                else
                {
                    // Field clicks are only tested when no button took the input, so one click
                    // never both presses Send and opens the field.
                    if (index == -1 && input.NewClick)
                    {
                        if (input.NewClick)
                        {
                            Microsoft.Xna.Framework.Vector2 clickPosition = input.ClickPosition;
                            if (InputHelper.ClickedOnObject(clickPosition, input_Rec[0]))
                            {
                                selectedInputField = 0;
                                // The popup is prefilled with the current text, and its result
                                // comes back through InputPopupClosed.
                                Input_MessageBox.Show(
                                userNameString,
                            "",
                            inputValues[selectedInputField],
                            false,
                            okString,
						    cancelString,
						    new Input_MessageBoxEventHandler(this.InputPopupClosed)
						    );
                            }
                        }
                    }
                }
            }

            base.HandleInput(input);
        }

        /// <summary>
        /// The single field is checked against the email character rule, whether the user typed a
        /// username or an email address. An illegal value shows the incorrect message and returns
        /// true.
        /// </summary>
        protected override bool DoesStringContainIlligalCharacters(int fieldIndex, string value)
        {
            if (selectedInputField == 0)
            {
                if (GameSettingsBase.ContainsIlligalEmailCharacter(value))
                {
                    GameSettings.Global.DisplayMessage(String.Format(incorrectString, userNameString));
                    return true;
                }
            }

            return false;
        }

        void GlobalServices_ForgotPasswordCompletedEvent(object sender, ForgotPasswordEventArgs e)
        {
            // Removing with a new delegate instance works because C# delegate equality compares
            // the target and the method. This keeps exactly one subscription per request.
            GameSettings.Global.GlobalServicesManager.GlobalServices.ForgotPasswordCompletedEvent -= new SolneRix.ForgotPasswordEventHandler(GlobalServices_ForgotPasswordCompletedEvent);
            processingRequest = false;

            // When the arguments or the error are null, nothing is shown. A successful reset gives
            // no message here, and the form becomes usable again once processingRequest is false.
            if (e != null)
            {
                if (e.error != null)
                {
                    GameSettings.Global.DisplayMessage(e.error);
                }
            }
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            UserData ud = GameSettings.Global.GetOnlineUser();
            // After the base update, the screen exits once a non-auto-created online user exists;
            // the IsExiting test prevents calling ExitScreen again on later frames.
            if (!IsExiting && ud != null && !ud.IsAutoCreated)
            {
                this.ExitScreen();
            }
        }

        /// <summary>
        /// Draw
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            float menuScale = GameSettings.Global.MenuScale;

            base.Draw(elapsedTime);
            
            screenManager.SpriteBatch.Begin();

            Microsoft.Xna.Framework.Color inputTitleColor = inputTitle_color * TransitionAlpha;

            // The loading texture is shown either while a web-service user action is running or
            // while this screen's own request is pending.
            if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction != GlobalServicesManagerBase.WebServiceUserAction.none || processingRequest)
            {
                screenManager.SpriteBatch.Draw(
                            GameSettings.Global.LoadingTexture,
                            new Microsoft.Xna.Framework.Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f),
                            null,
                            new Microsoft.Xna.Framework.Color(1f, 1f, 1f) * (1f - TransitionPosition),
                            0,
                            new Microsoft.Xna.Framework.Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f),
                            GameSettings.Global.Scale,
                            SpriteEffects.None,
                            0);
            }
            else
            {
                Microsoft.Xna.Framework.Color inputBackColor = inputBack_color * TransitionAlpha;
                Microsoft.Xna.Framework.Color inputBorderColor = inputBorder_color * TransitionAlpha;
                Microsoft.Xna.Framework.Color inputFontColor = inputFont_color * TransitionAlpha;

                // The label sits 35 scaled units above the box.
                screenManager.SpriteBatch.DrawString(font, userNameString + ": ", new Microsoft.Xna.Framework.Vector2(input_Rec[0].X, input_Rec[0].Y - (35 * menuScale)), inputTitleColor, 0,
                    Microsoft.Xna.Framework.Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

                // The border rectangle extends inputBorder_width beyond the box on every side, and
                // the fill drawn next covers its centre.
                DrawingManager.DrawFilledRectangle(1, new Microsoft.Xna.Framework.Rectangle(input_Rec[0].X - inputBorder_width,
                    input_Rec[0].Y - inputBorder_width,
                    input_Rec[0].Width + (inputBorder_width * 2),
                    input_Rec[0].Height + (inputBorder_width * 2)), inputBorderColor, true, screenManager.SpriteBatch);
                DrawingManager.DrawFilledRectangle(1, input_Rec[0], inputBackColor, true, screenManager.SpriteBatch);
                screenManager.SpriteBatch.DrawString(font, inputValues[0], new Microsoft.Xna.Framework.Vector2(input_Rec[0].X, input_Rec[0].Y), inputFontColor, 0,
                    Microsoft.Xna.Framework.Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

                // Buttons are drawn only when no request is running, so Send cannot be seen or
                // pressed during loading.
                buttons.Draw(TransitionAlpha, screenManager.SpriteBatch);
            }

            screenManager.SpriteBatch.End();
        }
    }
}
