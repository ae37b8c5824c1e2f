/*
 * Runs a popup sign-in screen with username and password fields and two button sets that
 * cross-fade. The login set offers sign in, create account, forgot password and an optional back
 * button. The retry set offers retry, change user and an optional back button, and it shows while
 * a stored service ID is set and no sign-in or user fetch is running. Update moves loginMode_alpha
 * and retryMode_alpha from the service manager's state, HandleInput acts only on a set whose alpha
 * is exactly 1, and Draw fades the sets and fields by those alphas. Field edits go through an
 * input popup whose callback in UserScreenBase trims the text and validates it through
 * DoesStringContainIlligalCharacters. Once a signed-in user that is not auto-created appears, the
 * user screen is opened and this screen exits.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SharedClasses.Helpers;
using SolneRix.MinetixGamesServiceReference;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
#endregion

namespace SharedClasses
{
    /// <summary>
    /// Derived screens supply the create-account and forgot-password screens; buttons are looked up
    /// by position, so the index enums below must match the order in which LoadContent adds them.
    /// </summary>
    abstract class LoginScreenBase : UserScreenBase
    {
        /// <summary>
        /// Indexes into inputValues and input_Rec.
        /// </summary>
        enum inputFields
        {
            username =0,
            password =1
        }

        /// <summary>
        /// Positions in buttons, in the order LoadContent adds them; back exists only when
        /// DisplayBackBtn is false, otherwise index 3 is absent.
        /// </summary>
        enum ButtonIndexes_login
        {
            signin =0,
            createuser = 1,
            forgotpassword =2,
            back = 3
        }

        /// <summary>
        /// Positions in buttons_retry; back at index 2 exists only when DisplayBackBtn is false.
        /// </summary>
        enum ButtonIndexes_retry
        {
            retry = 0,
            changeuser = 1,
            back = 2
        }

        /// <summary>
        /// Screen rectangles of the two fields, rebuilt by SetBtnRectangles; they are drawn as the
        /// input boxes and also serve as the click targets that open the edit popups.
        /// </summary>
        Rectangle[] input_Rec;

        protected string signInString = "Sign In";
        protected string createAccountString = "Create Account";
        protected string forgotPasswordString = "Forgot Password";
        protected string backString = "Back"; 

        protected string userNameString = "Username/Email";
        protected string passWordString = "Password";
        /// <summary>
        /// {0} receives a field label, e.g. "Incorrect Password".
        /// </summary>
        protected string incorrectString = "Incorrect {0}";
        /// <summary>
        /// {0} receives a comma followed by the allowed special characters, as built in
        /// DoesStringContainIlligalCharacters.
        /// </summary>
        protected string onlyAZ09SpecialString = "Allowed characters: a-z, A-Z, 0-9 {0}.";

        /// <summary>
        /// Opacity of the retry and login button sets; Update keeps each in 0..1, and a set accepts
        /// input only when its value is exactly 1f.
        /// </summary>
        float retryMode_alpha;
        float loginMode_alpha;
        ButtonsHelper buttons_retry;

        protected string retryString = "Retry";
        protected string changeuserString = "Change user";
        protected string signinfailedString = "Sign in failed!";

        protected string okString = "Ok";
        protected string cancelString = "Cancel";

        /// <summary>
        /// inputValues starts as two empty strings, so the length checks in HandleInput and Draw
        /// never meet null; both modes start invisible and Update fades one in.
        /// </summary>
        public LoginScreenBase()
            : base()
        {
            inputValues = new string[2] {"","" };
            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            retryMode_alpha = 0f;
            loginMode_alpha = 0f;

            selectedInputField = 0;
            IsPopup = true;
        }

        /// <summary>
        /// The buttons must exist before base.LoadContent runs, because it calls SetBtnRectangles,
        /// which positions them by index.
        /// </summary>
        public override void LoadContent()
        {
            buttons = new ButtonsHelper();
            // Only the first button of each set is bound to menu_select; the others pass
            // InputActionName_digital.length instead of a menu action.
            buttons.Add(new SharedClasses.Helpers.Button(signInString, InputState.InputActionName_digital.menu_select, 405, 40, btnBorder_width, btnBorderColor, btnColor, btnTouchColor, btnFont_color, btnFontTouch_color, font));
            buttons[(int)ButtonIndexes_login.signin].FontScale = fontScale;
            buttons.Add(new SharedClasses.Helpers.Button(createAccountString, InputState.InputActionName_digital.length, 405, 40, btnBorder_width, btnBorderColor, btnColor, btnTouchColor, btnFont_color, btnFontTouch_color, font));
            buttons[(int)ButtonIndexes_login.createuser].FontScale = fontScale;
            buttons.Add(new SharedClasses.Helpers.Button(forgotPasswordString, InputState.InputActionName_digital.length, 405, 40, btnBorder_width, btnBorderColor, btnColor, btnTouchColor, btnFont_color, btnFontTouch_color, font));
            buttons[(int)ButtonIndexes_login.forgotpassword].FontScale = fontScale;

            buttons_retry = new ButtonsHelper();
            buttons_retry.Add(new SharedClasses.Helpers.Button(retryString, InputState.InputActionName_digital.menu_select, 405, 40, btnBorder_width, btnBorderColor, btnColor, btnTouchColor, btnFont_color, btnFontTouch_color, font));
            buttons_retry[(int)ButtonIndexes_retry.retry].FontScale = fontScale;
            buttons_retry.Add(new SharedClasses.Helpers.Button(changeuserString, InputState.InputActionName_digital.length, 405, 40, btnBorder_width, btnBorderColor, btnColor, btnTouchColor, btnFont_color, btnFontTouch_color, font));
            buttons_retry[(int)ButtonIndexes_retry.changeuser].FontScale = fontScale;

            // Without the corner back sprite, each set gets a text Back button bound to
            // menu_cancel, added last so it lands on index 3 and index 2.
            if (!DisplayBackBtn)
            {
                buttons.Add(new SharedClasses.Helpers.Button(backString, InputState.InputActionName_digital.menu_cancel, 405, 40, btnBorder_width, btnBorderColor, btnColor, btnTouchColor, btnFont_color, btnFontTouch_color, font));
                buttons[(int)ButtonIndexes_login.back].FontScale = fontScale;

                buttons_retry.Add(new SharedClasses.Helpers.Button(backString, InputState.InputActionName_digital.menu_cancel, 405, 40, btnBorder_width, btnBorderColor, btnColor, btnTouchColor, btnFont_color, btnFontTouch_color, font));
                buttons_retry[(int)ButtonIndexes_retry.back].FontScale = fontScale;
            }

            // With a stored service ID, no loaded user and no request running, the user is fetched
            // now; Update fades both sets out while that fetch runs.
            UserData user = GameSettings.Global.GetOnlineUser();
            if (!GameSettings.Global.ServiceManager.IsSigningInOrGettingUser() && user == null && GameSettings.Global.ServiceManager.LastServiceID != null && GameSettings.Global.ServiceManager.LastServiceID.Length > 0)
            {
                GameSettings.Global.GlobalServicesManager.GlobalServices_GetUser();
            }

            base.LoadContent();
        }

        /// <summary>
        /// Lays out fields and buttons inside box_rectangle, which base.SetBtnRectangles computes
        /// first; everything is inset 5% with 90% of the box width, field tops sit 50 and 140
        /// scaled units below the box top, and sign in sits at 205.
        /// </summary>
        protected override void SetBtnRectangles()
        {
            base.SetBtnRectangles();
            float scale = GameSettings.Global.MenuScale;

            input_Rec = new Rectangle[2];
            input_Rec[0] = new Rectangle((int)(box_rectangle.X + box_rectangle.Width * 0.05f), (int)(box_rectangle.Y + 50 * scale), (int)(box_rectangle.Width * 0.9f), (int)(40 * scale));
            input_Rec[1] = new Rectangle((int)(box_rectangle.X + box_rectangle.Width * 0.05f), (int)(box_rectangle.Y + 140 * scale), (int)(box_rectangle.Width * 0.9f), (int)(40 * scale));

            buttons[(int)ButtonIndexes_login.signin].Position = new Vector2(box_rectangle.X + box_rectangle.Width * 0.05f, box_rectangle.Y + 205 * scale);
            // Size is given in unscaled units (width divided by scale), with Scale set to scale
            // alongside it.
            buttons[(int)ButtonIndexes_login.signin].Size = new Vector2(box_rectangle.Width * 0.9f / scale, 40f);
            buttons[(int)ButtonIndexes_login.signin].Scale = scale;
            // Each retry button takes its login counterpart's position, so switching modes
            // cross-fades the buttons in place.
            buttons_retry[(int)ButtonIndexes_retry.retry].Position = buttons[(int)ButtonIndexes_login.signin].Position;
            buttons_retry[(int)ButtonIndexes_retry.retry].Size = new Vector2(box_rectangle.Width * 0.9f / scale, 40f);
            buttons_retry[(int)ButtonIndexes_retry.retry].Scale = scale;

            // yPos stacks buttons upward from the box bottom; at scale 1 with Back, Back is at
            // Bottom-50, Create Account at Bottom-120 and Forgot Password at Bottom-180, and
            // without Back they are at Bottom-50 and Bottom-110.
            float yPos = (40f + 10f) * scale;
            if (!DisplayBackBtn)
            {
                buttons[(int)ButtonIndexes_login.back].Position = new Vector2(box_rectangle.X + box_rectangle.Width * 0.05f, box_rectangle.Bottom - yPos);
                buttons[(int)ButtonIndexes_login.back].Size = new Vector2(box_rectangle.Width * 0.9f / scale, 40f);
                buttons[(int)ButtonIndexes_login.back].Scale = scale;
                buttons_retry[(int)ButtonIndexes_retry.back].Position = buttons[(int)ButtonIndexes_login.back].Position;
                buttons_retry[(int)ButtonIndexes_retry.back].Size = new Vector2(box_rectangle.Width * 0.9f / scale, 40f);
                buttons_retry[(int)ButtonIndexes_retry.back].Scale = scale;

                yPos += (40f + 30f) * scale;
            }

            buttons[(int)ButtonIndexes_login.createuser].Position = new Vector2(box_rectangle.X + box_rectangle.Width * 0.05f, box_rectangle.Bottom - yPos);
            buttons[(int)ButtonIndexes_login.createuser].Size = new Vector2(box_rectangle.Width * 0.9f / scale, 40f);
            buttons[(int)ButtonIndexes_login.createuser].Scale = scale;
            buttons_retry[(int)ButtonIndexes_retry.changeuser].Position = buttons[(int)ButtonIndexes_login.createuser].Position;
            buttons_retry[(int)ButtonIndexes_retry.changeuser].Size = new Vector2(box_rectangle.Width * 0.9f / scale, 40f);
            buttons_retry[(int)ButtonIndexes_retry.changeuser].Scale = scale;

            yPos += (40 + 20f) * scale;

            // The retry set has no third button above change user, so Forgot Password has no retry
            // counterpart.
            buttons[(int)ButtonIndexes_login.forgotpassword].Position = new Vector2(box_rectangle.X + box_rectangle.Width * 0.05f, box_rectangle.Bottom - yPos);
            buttons[(int)ButtonIndexes_login.forgotpassword].Size = new Vector2(box_rectangle.Width * 0.9f / scale, 40f);
            buttons[(int)ButtonIndexes_login.forgotpassword].Scale = scale;
        }

        abstract protected void OpenForgotPassowordScreen();

        abstract protected void OpenCreateUserScreen();

        public override void HandleInput(InputState input)
        {
            if (IsExiting)
                return;

            // Cancel exits in either mode, and the rest of the method, including base.HandleInput,
            // still runs this frame.
            if (input.MenuCancel(GameSettings.Global.Host, true))
                ExitScreen();

            // Buttons and fields are ignored while a web-service user action runs; Draw shows only
            // the loading image then.
            if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.none)
            {

                // Retry mode polls its own buttons; login mode (and a fade) polls the login ones.
                int index = (retryMode_alpha == 1f ? buttons_retry : buttons).HandleInput(input);

                // Login actions fire only once the login set is fully visible, so a button
                // mid-fade cannot be triggered.
                if (loginMode_alpha == 1f)
                {
                    if (index > -1)
                    {
                        ButtonIndexes_login index_login = (ButtonIndexes_login)index;
                        switch (index_login)
                        {
                            case ButtonIndexes_login.signin:
                                // Sign-in needs a username of at least username_MinNrOfCharacters
                                // characters and a non-empty password; otherwise the message names
                                // the first failing field, e.g. with a minimum of 3, "ab" gives
                                // "Incorrect Username/Email" whatever the password is.
                                if (inputValues[(int)inputFields.username].Length >= GameSettings.Global.username_MinNrOfCharacters && inputValues[(int)inputFields.password].Length > 0)
                                { 
                                    //sign in
                                    GameSettings.Global.GlobalServicesManager.GlobalServices_SignIn(inputValues[(int)inputFields.username], inputValues[(int)inputFields.password]);
                                }
                                else
                                {
                                    string message;

                                    if (inputValues[(int)inputFields.username].Length < GameSettings.Global.username_MinNrOfCharacters)
                                        message = string.Format(incorrectString, userNameString);
                                    else
                                        message = string.Format(incorrectString, passWordString);

                                    GameSettings.Global.DisplayMessage(message);
                                }
                                break;
                            case ButtonIndexes_login.createuser:
                                {
                                    OpenCreateUserScreen();
                                }
                                break;
                            case ButtonIndexes_login.forgotpassword:
                                {
                                    OpenForgotPassowordScreen();
                                }
                                break;
                            case ButtonIndexes_login.back:
                                ExitScreen();
                                break;
                        }
                    }
                    else if (index == -1 && input.NewClick)
                    {
                        Vector2 pos = input.ClickPosition;

                        if (InputHelper.ClickedOnObject(pos, input_Rec[(int)inputFields.username]))
                        {
                            selectedInputField = (int)inputFields.username;
                            Input_MessageBox.Show(userNameString, "", inputValues[selectedInputField], false, okString, cancelString, InputPopupClosed);
                        }
                        else if (InputHelper.ClickedOnObject(pos, input_Rec[(int)inputFields.password]))
                        {
                            selectedInputField = (int)inputFields.password;
                            // Same popup as for the username, except that the flag argument is
                            // true.
                            Input_MessageBox.Show(passWordString, "", inputValues[selectedInputField], true, okString, cancelString, InputPopupClosed);
                        }
                    }
                }
                else if (retryMode_alpha == 1f && index > -1)
                {
                    ButtonIndexes_retry index_retry = (ButtonIndexes_retry)index;
                    switch (index_retry)
                    {
                        case ButtonIndexes_retry.retry:
                            // Repeats the user fetch for the stored service ID; Update fades both
                            // sets out while it runs.
                            GameSettings.Global.GlobalServicesManager.GlobalServices_GetUser();
                            break;
                        case ButtonIndexes_retry.changeuser:
                            GameSettings.Global.GlobalServicesManager.GlobalServices_SignOut(false, true);
                            // Pulling the alpha just below 1 stops the next HandleInput from
                            // treating retry mode as active; Update then moves it according to the
                            // service state.
                            retryMode_alpha-=0.01f;
                            break;
                        case ButtonIndexes_retry.back:
                            ExitScreen();
                            break;
                    }
                }
            }

            base.HandleInput(input);
        }

        /// <summary>
        /// Checks against selectedInputField, which equals the fieldIndex that InputPopupClosed
        /// passes; showing a message and returning true makes the base class keep the previous
        /// value.
        /// </summary>
        protected override bool DoesStringContainIlligalCharacters(int fieldIndex, string value)
        {
            if (selectedInputField == (int)inputFields.username && GameSettingsBase.ContainsIlligalEmailCharacter(value))
            {
                GameSettings.Global.DisplayMessage(string.Format(incorrectString, userNameString));
                return true;
            }
            else if (selectedInputField == (int)inputFields.password && GameSettingsBase.ContainsIlligalPasswordCharacter(value))
            {
                // E.g. if the allowed specials were "!?", the message would read "Allowed
                // characters: a-z, A-Z, 0-9 ,!?.".
                GameSettings.Global.DisplayMessage(string.Format(onlyAZ09SpecialString, "," + GameSettings.Global.password_AllowedSpecialCharacters));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cross-fades the modes at one alpha unit per unit of elapsedTime: a running sign-in or
        /// user fetch fades both sets out, a non-empty LastServiceID shows retry mode, and
        /// otherwise login mode shows; each branch raises at most one alpha and lowers the other.
        /// </summary>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            UserData user = GameSettings.Global.GetOnlineUser();

            if (GameSettings.Global.ServiceManager.IsSigningInOrGettingUser())
            {
                // Math.Max and Math.Min clamp the alphas to 0..1, which lets the exact 1f tests in
                // HandleInput be met.
                loginMode_alpha = Math.Max(0f, loginMode_alpha - elapsedTime);
                retryMode_alpha = Math.Max(0f, retryMode_alpha - elapsedTime);
            }
            else if (GameSettings.Global.ServiceManager.LastServiceID != null && GameSettings.Global.ServiceManager.LastServiceID.Length > 0)
            {
                if (retryMode_alpha < 1f)
                    retryMode_alpha = Math.Min(1f, retryMode_alpha + elapsedTime);
                if (loginMode_alpha > 0f)
                    loginMode_alpha = Math.Max(0f, loginMode_alpha - elapsedTime);
            }
            else
            {
                if (retryMode_alpha > 0f)
                    retryMode_alpha = Math.Max(0f, retryMode_alpha - elapsedTime);
                if (loginMode_alpha < 1f)
                    loginMode_alpha = Math.Min(1f, loginMode_alpha + elapsedTime);
            }

            // IsExiting keeps the user screen from being opened again on later frames while this
            // screen transitions off.
            if (!IsExiting && user != null && !user.IsAutoCreated)
            {
                GameSettings.Global.ServiceManager.TryOpenUserScreen();
                ExitScreen();
            }
        }

        /// <summary>
        /// base.Draw ends its own sprite batch before this one begins.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);

            float scale = GameSettings.Global.MenuScale;

            screenManager.SpriteBatch.Begin();

            Color titleColor = inputTitle_color * TransitionAlpha;

            // While a web-service user action runs, only a loading image is drawn, centred on
            // screen and fading with TransitionPosition, in place of the fields and buttons.
            if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction != GlobalServicesManagerBase.WebServiceUserAction.none)
            {
                screenManager.SpriteBatch.Draw(GameSettings.Global.LoadingTexture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), null, new Color(1f, 1f, 1f) * (1f - TransitionPosition), 0f,
                 new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0f);
            }
            else
            {

                Color input_color = inputBack_color * TransitionAlpha;
                Color inputborder_color = inputBorder_color * TransitionAlpha;
                Color inputfont_color = inputFont_color * TransitionAlpha;

                // The failure title fades in with retry mode, 75 scaled units above the username
                // field, at 1.2 times the font scale.
                if (retryMode_alpha > 0f)
                    screenManager.SpriteBatch.DrawString(font, signinfailedString, new Vector2(input_Rec[0].X, input_Rec[(int)inputFields.username].Y - 75 * scale), titleColor * retryMode_alpha, 0, Vector2.Zero, GameSettings.Global.MenuScale * fontScale * 1.2f, SpriteEffects.None, 0);

                #region Username
                screenManager.SpriteBatch.DrawString(font, userNameString + ": ", new Vector2(input_Rec[(int)inputFields.username].X, input_Rec[(int)inputFields.username].Y - 35 * scale), titleColor, 0, Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

                DrawingManager.DrawFilledRectangle(1f, new Rectangle(input_Rec[(int)inputFields.username].X - inputBorder_width, input_Rec[(int)inputFields.username].Y - inputBorder_width, input_Rec[(int)inputFields.username].Width + inputBorder_width * 2, input_Rec[(int)inputFields.username].Height + inputBorder_width * 2),
                    inputborder_color, true, screenManager.SpriteBatch);

                // As retryMode_alpha rises, the field background blends toward light grey and the
                // text toward dark grey; clicks on fields are handled only in login mode.
                DrawingManager.DrawFilledRectangle(1f, input_Rec[(int)inputFields.username], retryMode_alpha > 0f ? Color.Lerp(inputBackSelect_color, Color.LightGray * TransitionAlpha, retryMode_alpha) : input_color, true, screenManager.SpriteBatch);

                screenManager.SpriteBatch.DrawString(font, inputValues[(int)inputFields.username],
                      new Vector2(input_Rec[(int)inputFields.username].X, input_Rec[(int)inputFields.username].Y),
                      (retryMode_alpha > 0f ? Color.Lerp(inputfont_color, Color.DarkGray * TransitionAlpha, retryMode_alpha) : inputfont_color), 0,
                      Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);
                #endregion

                #region Password
                screenManager.SpriteBatch.DrawString(font, passWordString + ": ", new Vector2(input_Rec[(int)inputFields.password].X, input_Rec[(int)inputFields.password].Y - 35 * scale), titleColor, 0, Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);

                DrawingManager.DrawFilledRectangle(1f, new Rectangle(input_Rec[(int)inputFields.password].X - inputBorder_width, input_Rec[(int)inputFields.password].Y - inputBorder_width, input_Rec[(int)inputFields.password].Width + inputBorder_width * 2, input_Rec[(int)inputFields.password].Height + inputBorder_width * 2),
                    inputborder_color, true, screenManager.SpriteBatch);

                // Outside retry mode the password box uses plain white rather than
                // inputBack_color.
                DrawingManager.DrawFilledRectangle(1f, input_Rec[(int)inputFields.password], retryMode_alpha > 0f ? Color.Lerp(inputBackSelect_color, Color.LightGray * TransitionAlpha, retryMode_alpha) : Color.White * TransitionAlpha, true, screenManager.SpriteBatch);

                // The password text itself is never drawn: "***" appears when a password is set or
                // in retry mode, so its length is not shown.
                screenManager.SpriteBatch.DrawString(font, retryMode_alpha > 0f || inputValues[(int)inputFields.password].Length > 0 ? "***" : "", new Vector2(input_Rec[(int)inputFields.password].X, input_Rec[(int)inputFields.password].Y),
                    (retryMode_alpha > 0f ? Color.Lerp(inputfont_color, Color.DarkGray * TransitionAlpha, retryMode_alpha) : inputfont_color), 0,
                    Vector2.Zero, GameSettings.Global.MenuScale * fontScale, SpriteEffects.None, 0);
#endregion

                // Each set is drawn at the screen's transition alpha times its mode alpha, so both
                // sets show partly faded during a cross-fade.
                if (loginMode_alpha > 0f)
                    buttons.Draw(TransitionAlpha * loginMode_alpha, screenManager.SpriteBatch);

                if (retryMode_alpha > 0f)
                    buttons_retry.Draw(TransitionAlpha * retryMode_alpha, screenManager.SpriteBatch);
            }
            

            screenManager.SpriteBatch.End();
        }
    }
}
