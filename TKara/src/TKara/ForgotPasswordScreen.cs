/*
 * Configures the password-recovery form through the protected fields of ForgotPasswordScreenBase:
 * bold font, 0.35 text scale, a back button, and labels read by key from StringsBase.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;

namespace TKara
{
    class ForgotPasswordScreen : ForgotPasswordScreenBase
    {
        public ForgotPasswordScreen()
        {
            font = TeakGame.screenManager.FontBold;
            fontScale = 0.35f;
            DisplayBackBtn = true;
            backString = StringsBase.Get("com_btn_back");
            sendString = StringsBase.Get("com_btn_ok");
            okString = StringsBase.Get("com_btn_ok");
            cancelString = StringsBase.Get("com_btn_cancel");
            // One field accepts either identifier, so its label joins the username and email texts
            // with a slash between them.
            userNameString = string.Format("{0}/{1}", StringsBase.Get("userc_username"), StringsBase.Get("userc_email"));
            incorrectString = StringsBase.Get("userc_incorrect");
            onlyAZ09SpecialString = StringsBase.Get("userc_allowedcharactes");
        }
    }
}
