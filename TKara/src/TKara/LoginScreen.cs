/*
 * Configures the sign-in form through LoginScreenBase's protected fields: bold font, 0.35 scale, a
 * back button and localized labels. It also supplies the two navigation hooks the base calls,
 * which push a new CreateUserScreen or ForgotPasswordScreen onto the screen manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;

namespace TKara
{
    class LoginScreen : LoginScreenBase
    {
        public LoginScreen()
        {
            font = TeakGame.screenManager.FontBold;
            fontScale = 0.35f;
            DisplayBackBtn = true;
            backString = StringsBase.Get("com_btn_back");
            signInString = StringsBase.Get("user_signin");
            okString = StringsBase.Get("com_btn_ok");
            cancelString = StringsBase.Get("com_btn_cancel");
            createAccountString = StringsBase.Get("userc_createaccount");
            forgotPasswordString = StringsBase.Get("userc_forgotpassword");
            // As on the forgot-password form, the name field accepts a username or an email, so
            // its label joins both texts with a slash.
            userNameString = string.Format("{0}/{1}", StringsBase.Get("userc_username"), StringsBase.Get("userc_email"));
            passWordString = StringsBase.Get("userc_password");
            incorrectString = StringsBase.Get("userc_incorrect");
            onlyAZ09SpecialString = StringsBase.Get("userc_allowedcharactes");
        }

        protected override void OpenCreateUserScreen()
        {
            // The login screen is not exited; the new screen is simply added on top of it.
            screenManager.AddScreen(new CreateUserScreen());
        }

        protected override void OpenForgotPassowordScreen()
        {
            screenManager.AddScreen(new ForgotPasswordScreen());

        }
    }
}
