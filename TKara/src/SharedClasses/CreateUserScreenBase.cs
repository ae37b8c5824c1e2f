/*
 * Shows a popup form that collects a username, an email address and a password, checks them
 * locally and then asks the global services manager to create the account. LoadContent builds the
 * Create button and, when DisplayBackBtn is false, a Back button. SetBtnRectangles lays out the
 * three input boxes and the buttons from box_rectangle, and input_Rec is only assigned there, so
 * HandleInput and Draw depend on that layout having run. A click on an input box opens a
 * text-entry popup that reports back through InputPopupClosed. Update closes the screen once a
 * non-auto-created online user exists, which is how a finished create request ends the popup.
 */
using Microsoft.Xna.Framework;
using System;
using SharedClasses.Helpers;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using FloodedRenderEngine.Drawing;
using SolneRix;

namespace SharedClasses
{
    class CreateUserScreenBase : UserScreenBase
    {
        /// <summary>
        /// Display texts are held in fields, and several are format strings filled by
        /// String.Format, where {0} is a field name and {1} a limit.
        /// </summary>
        protected string createString = "Create";
        protected string backString = "Back";

        /// <summary>
        /// The {0} slot follows "0-9": callers pass an empty string for usernames, or a comma plus
        /// the allowed password special characters for passwords.
        /// </summary>
        protected string onlyAZ09SpecialString = "Allowed characters: a-z, A-Z, 0-9 {0}.";
        protected string maxCharactersString = "{0} cannot be longer than {1} characters.";
        protected string minimumCharactersString = "{0} can not be less than {1} characters.";
        protected string userNameString = "Username";
        protected string emailString = "Email";
        protected string passWordString = "Password";
        protected string incorrectString = "Incorrect {0}";
        protected string requiredString = "required";

        protected string emailInfoString = "We will not share your e-mail with any third party.";
		protected string okString = "Ok";
		protected string cancelString = "Cancel";

        /// <summary>
        /// Hit and draw boxes for username, email and password, in the same order as the
        /// inputValues indexes 0, 1 and 2.
        /// </summary>
        private Microsoft.Xna.Framework.Rectangle[] input_Rec;
        /// <summary>
        /// The values must match the order in which LoadContent adds buttons, because HandleInput
        /// casts the returned button index straight to this enum.
        /// </summary>
        private enum ButtonIndexes { createuser, back };
        private enum inputFields { username, email, password };

        public CreateUserScreenBase()
        {  
            // Each field starts as an empty string, so the Length checks in HandleInput work
            // before the user has typed anything.
            inputValues = new string[3] { "", "", "" };

            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            // Index of the field whose text-entry popup was opened last; HandleInput sets it
            // before each popup and DoesStringContainIlligalCharacters reads it.
            selectedInputField = 0;

            this.IsPopup = true;
        }

        public override void LoadContent()
        {
            buttons = new ButtonsHelper();
            // The Create button is always index 0.
            buttons.Add(new Button(createString, InputState.InputActionName_digital.menu_select, 250, 40, btnBorder_width, btnBorderColor, btnColor, btnTouchColor, btnFont_color, btnFontTouch_color, font));
            buttons[0].FontScale = fontScale;
            // Back is only added when DisplayBackBtn is false, so buttons then holds one entry and
            // every buttons[1] access has to stay behind the same test.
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

            // Each box is inset 5% of the box width on the left and spans 90% of it. For example,
            // with box_rectangle at 100,200, width 400 and menuScale 1, the boxes sit at x 120,
            // width 360, height 40, and at y 250, 340 and 430.
            input_Rec = new Microsoft.Xna.Framework.Rectangle[3] {
                new Microsoft.Xna.Framework.Rectangle((int)(box_rectangle.X + (box_rectangle.Width * 0.05f)), (int)(box_rectangle.Y + (50 * menuScale)), (int)(box_rectangle.Width * 0.9f), (int)(40 * menuScale)),
                new Microsoft.Xna.Framework.Rectangle((int)(box_rectangle.X + (box_rectangle.Width * 0.05f)), (int)(box_rectangle.Y + (140 * menuScale)), (int)(box_rectangle.Width * 0.9f), (int)(40 * menuScale)),
                new Microsoft.Xna.Framework.Rectangle((int)(box_rectangle.X + (box_rectangle.Width * 0.05f)), (int)(box_rectangle.Y + (230 * menuScale)), (int)(box_rectangle.Width * 0.9f), (int)(40 * menuScale))
            };

            // Create sits below the password box; with the example above it lands at y 495.
            buttons[0].Position = new Microsoft.Xna.Framework.Vector2(box_rectangle.X + (box_rectangle.Width * 0.05f), box_rectangle.Y + (295 * menuScale));
            // The width is divided by menuScale while the height stays at 40 and menuScale is
            // passed separately as Scale. For example, a box width of 400 at menuScale 2 stores
            // 180.
            buttons[0].Size = new Microsoft.Xna.Framework.Vector2((box_rectangle.Width * 0.9f) / menuScale, 40);
            buttons[0].Scale = menuScale;
            if (DisplayBackBtn == false)
            {
                // Back is anchored 50 scaled units above the bottom edge of the box, not below
                // Create.
                buttons[1].Position = new Microsoft.Xna.Framework.Vector2(box_rectangle.X + (box_rectangle.Width * 0.05f), box_rectangle.Bottom - (50 * menuScale));
                buttons[1].Size = new Microsoft.Xna.Framework.Vector2((box_rectangle.Width * 0.9f) / menuScale, 40);
                buttons[1].Scale = menuScale;
            }
        }

        public override void HandleInput(InputState input)
        {
            // Input is ignored during the exit transition.
            if (IsExiting) return;

            // No return follows the exit, so the rest of the method still runs in this frame.
            if (input.MenuCancel(GameSettings.Global.Host, true))
            {
                this.ExitScreen();
            }

            // Buttons and fields react only while no web-service user action is running. This also
            // keeps a second create request from starting while one is in progress.
            if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.none)
            {
                // A value above -1 is a pressed button. A value of exactly -1 lets a click be
                // tested against the input boxes, and any other value does nothing.
                int index = buttons.HandleInput(input);
                if (index > -1)
                {
                    switch ((ButtonIndexes)index)
                    {
                        case ButtonIndexes.createuser:
                            // The password length is compared with the username minimum. When both
                            // lengths pass, the checks run in order: username maximum, username
                            // characters, password characters, then email. The first failure shows
                            // one message, and break leaves the switch without sending.
                            if (inputValues[0].Length >= GameSettings.Global.username_MinNrOfCharacters && inputValues[2].Length >= GameSettings.Global.username_MinNrOfCharacters)
                            {
                                if (inputValues[0].Length > GameSettings.Global.username_MaxNrOfCharacters)
                                {
                                    GameSettings.Global.DisplayMessage(String.Format(maxCharactersString, userNameString, GameSettings.Global.username_MaxNrOfCharacters));
                                    break;
                                }

                                if (GameSettingsBase.ContainsIlligalUsernameCharacter(inputValues[0]))
                                {
                                    GameSettings.Global.DisplayMessage(String.Format("{0}: {1}", userNameString, String.Format(onlyAZ09SpecialString, "")));
                                    break;
                                }

                                if (GameSettingsBase.ContainsIlligalPasswordCharacter(inputValues[2]))
                                {
                                    GameSettings.Global.DisplayMessage(String.Format("{0}: {1}", passWordString, String.Format(onlyAZ09SpecialString, "," + GameSettings.Global.password_AllowedSpecialCharacters)));
                                    break;
                                }

                                // emailIncorrect is true when the address is shorter than 4
                                // characters or lacks "." or "@", or when it contains an illegal
                                // character.
                                bool emailIncorrect = false;
                                if (inputValues[1].Length >= 4 && inputValues[1].Contains(".") && inputValues[1].Contains("@"))
                                {
                                    if (GameSettingsBase.ContainsIlligalEmailCharacter(inputValues[1]))
                                    {
                                        emailIncorrect = true;
                                    }
                                }
                                else
                                {
                                    emailIncorrect = true;
                                }

                                if (emailIncorrect)
                                {
                                    GameSettings.Global.DisplayMessage(String.Format(incorrectString, emailString));
                                    break;
                                }

                                // Reached only when every check passes. The result is not handled
                                // here; Update closes the screen once GetOnlineUser returns a user
                                // that is not auto-created.
                                GameSettings.Global.GlobalServicesManager.GlobalServices_CreateUser(inputValues[0], inputValues[1], inputValues[2]);
                            }
                            else
                            {
                                // Only one message is shown, with the username taking priority.
                                // For example, with a minimum of 3, a 2-character username and a
                                // 1-character password produce only the username message.
                                if (inputValues[0].Length < GameSettings.Global.username_MinNrOfCharacters)
                                {
                                    GameSettings.Global.DisplayMessage(String.Format(minimumCharactersString, userNameString, GameSettings.Global.username_MinNrOfCharacters));
                                }
                                else
                                {
                                    if (inputValues[2].Length < GameSettings.Global.username_MinNrOfCharacters)
                                    {
                                        GameSettings.Global.DisplayMessage(String.Format(minimumCharactersString, passWordString, GameSettings.Global.username_MinNrOfCharacters));
                                    }
                                }
                            }

                            break;
                        case ButtonIndexes.back:
                            this.ExitScreen();
                            break;
                    }
                }
                else
                {
                    // A click is tested against the boxes only when no button took the input, so
                    // one click never both presses a button and opens a field.
                    if (index == -1)
                    {
                        if (input.NewClick)
                        {
                            Microsoft.Xna.Framework.Vector2 clickPosition = input.ClickPosition;
                            if (InputHelper.ClickedOnObject(clickPosition, input_Rec[0]))
                            {
                                selectedInputField = 0;
                                // The popup is prefilled with the field's current text, and the
                                // typed result comes back through InputPopupClosed.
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
                            else
                            {
                                if (InputHelper.ClickedOnObject(clickPosition, input_Rec[1]))
                                {
                                    selectedInputField = 1;
                                    Input_MessageBox.Show(
                                    emailString,
                                    "",
							    inputValues[selectedInputField],
							    false,
							    okString,
							    cancelString,
							    new Input_MessageBoxEventHandler(this.InputPopupClosed)
							    );
                                }
                                else
                                {
                                    if (InputHelper.ClickedOnObject(clickPosition, input_Rec[2]))
                                    {
                                        selectedInputField = 2;
                                        // Only the password popup passes true as the fourth
                                        // argument; the username and email popups pass false.
                                        Input_MessageBox.Show(
                                        passWordString,
                                        "",
								    inputValues[selectedInputField],
								    true,
								    okString,
								    cancelString,
								    new Input_MessageBoxEventHandler(this.InputPopupClosed)
								    );
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached on every call except during exiting, including frames where cancel was
            // pressed or a request is running.
            base.HandleInput(input);
        }

        /// <summary>
        /// Branches on selectedInputField, which HandleInput sets just before opening the popup,
        /// rather than on fieldIndex. It shows a message and returns true when the value breaks
        /// that field's character rule, and otherwise returns false, including for any index
        /// outside 0 to 2.
        /// </summary>
        protected override bool DoesStringContainIlligalCharacters(int fieldIndex, string value)
        {
            if (selectedInputField == 1)
            {
                if (GameSettingsBase.ContainsIlligalEmailCharacter(value))
                {
                    GameSettings.Global.DisplayMessage(string.Format(incorrectString, emailString));
                    return true;
                }
            }
            else
            {
                if (selectedInputField == 2)
                {
                    if (GameSettingsBase.ContainsIlligalPasswordCharacter(value))
                    {
                        // Unlike the matching message in HandleInput, this one has no field-name
                        // prefix.
                        GameSettings.Global.DisplayMessage(string.Format(onlyAZ09SpecialString, ("," + GameSettings.Global.password_AllowedSpecialCharacters)));
                        return true;
                    }
                }
                else
                {
                    if (selectedInputField == 0)
                    {
                        if (GameSettingsBase.ContainsIlligalUsernameCharacter(value))
                        {
                            GameSettings.Global.DisplayMessage(string.Format(onlyAZ09SpecialString, ""));
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base update runs first, so the exit check sees the state for this frame.
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            var ud = GameSettings.Global.GetOnlineUser();
            // The IsExiting test stops ExitScreen from being called again on every frame of the
            // off transition. A user that is auto-created does not close the form.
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
            base.Draw(elapsedTime);

            float menuScale = GameSettings.Global.MenuScale;

            // Everything below is drawn inside a single Begin/End pair on the shared sprite batch.
            screenManager.SpriteBatch.Begin();

            Color inputTitleColor = inputTitle_color * TransitionAlpha;

            // While a request is running, the form and buttons are replaced by the loading
            // texture. It is centred on the screen by using half its size as the origin, and it
            // fades as TransitionPosition rises.
            if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction != GlobalServicesManagerBase.WebServiceUserAction.none)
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
                // Multiplying by TransitionAlpha fades the whole form in and out with the screen
                // transition.
                Color inputBackColor = inputBack_color * TransitionAlpha;
                Color inputBorderColor = inputBorder_color * TransitionAlpha;
                Color inputFontColor = inputFont_color * TransitionAlpha;

                // Each label is drawn 35 scaled units above its box.
                screenManager.SpriteBatch.DrawString(font, userNameString + ": ", new Microsoft.Xna.Framework.Vector2(input_Rec[0].X, input_Rec[0].Y - (35 * menuScale)), inputTitleColor, 0,
                    Microsoft.Xna.Framework.Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

                // The border is a rectangle grown by inputBorder_width on every side, and the box
                // fill is drawn over it. For example, box 120,250,360,40 with a border of 2 gives
                // 118,248,364,44.
                DrawingManager.DrawFilledRectangle(1, new Microsoft.Xna.Framework.Rectangle(input_Rec[0].X - inputBorder_width,
                    input_Rec[0].Y - inputBorder_width,
                    input_Rec[0].Width + (inputBorder_width * 2),
                    input_Rec[0].Height + (inputBorder_width * 2)), inputBorderColor, true, screenManager.SpriteBatch);
                DrawingManager.DrawFilledRectangle(1, input_Rec[0], inputBackColor, true, screenManager.SpriteBatch);
                screenManager.SpriteBatch.DrawString(font, inputValues[0], new Microsoft.Xna.Framework.Vector2(input_Rec[0].X, input_Rec[0].Y), inputFontColor, 0,
                    Microsoft.Xna.Framework.Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

                screenManager.SpriteBatch.DrawString(font, inputValues[1], new Microsoft.Xna.Framework.Vector2(input_Rec[1].X, input_Rec[1].Y), inputFontColor, 0,
                    Microsoft.Xna.Framework.Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

                screenManager.SpriteBatch.DrawString(font, emailString + ": ", new Microsoft.Xna.Framework.Vector2(input_Rec[1].X, input_Rec[1].Y - (35 * menuScale)), inputTitleColor, 0,
                    Microsoft.Xna.Framework.Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

                DrawingManager.DrawFilledRectangle(1, new Microsoft.Xna.Framework.Rectangle(input_Rec[1].X - inputBorder_width,
                    input_Rec[1].Y - inputBorder_width,
                    input_Rec[1].Width + (inputBorder_width * 2),
                    input_Rec[0].Height + (inputBorder_width * 2)), inputBorderColor, true, screenManager.SpriteBatch);
                DrawingManager.DrawFilledRectangle(1, input_Rec[1], Microsoft.Xna.Framework.Color.White * TransitionAlpha, true, screenManager.SpriteBatch);
                screenManager.SpriteBatch.DrawString(font, inputValues[1], new Microsoft.Xna.Framework.Vector2(input_Rec[1].X, input_Rec[1].Y), inputFontColor, 0,
                    Microsoft.Xna.Framework.Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

                screenManager.SpriteBatch.DrawString(font, passWordString + ": ", new Microsoft.Xna.Framework.Vector2(input_Rec[2].X, input_Rec[2].Y - (35 * menuScale)), inputTitleColor, 0,
                    Microsoft.Xna.Framework.Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

                DrawingManager.DrawFilledRectangle(1, new Microsoft.Xna.Framework.Rectangle(input_Rec[2].X - inputBorder_width,
                    input_Rec[2].Y - inputBorder_width,
                    input_Rec[2].Width + (inputBorder_width * 2),
                    input_Rec[2].Height + (inputBorder_width * 2)), inputBorderColor, true, screenManager.SpriteBatch);
                DrawingManager.DrawFilledRectangle(1, input_Rec[2], Microsoft.Xna.Framework.Color.White * TransitionAlpha, true, screenManager.SpriteBatch);
                // The password shows "***" whenever it is non-empty, whatever its length, and
                // shows nothing when empty.
                screenManager.SpriteBatch.DrawString(font, inputValues[2].Length > 0 ? "***" : "", new Microsoft.Xna.Framework.Vector2(input_Rec[2].X, input_Rec[2].Y), inputFontColor, 0,
                    Microsoft.Xna.Framework.Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

                // Buttons are drawn only in this branch, so they are hidden while the loading
                // texture shows.
                buttons.Draw(TransitionAlpha, screenManager.SpriteBatch);
            }
            screenManager.SpriteBatch.End();
        }
    }
}
