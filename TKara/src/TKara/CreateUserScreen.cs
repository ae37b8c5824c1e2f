/*
 * Configures the account-creation form by filling the protected fields of CreateUserScreenBase in
 * its constructor. It sets the bold font from the shared screen manager, a 0.35 text scale and a
 * visible back button. Every button label, field label and validation message is looked up by key
 * through StringsBase.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;

namespace TKara
{
    class CreateUserScreen : CreateUserScreenBase
    {
        public CreateUserScreen()
        {
            font = TeakGame.screenManager.FontBold;
            fontScale = 0.35f;
            DisplayBackBtn = true;
            // The create button and the dialog's OK button both read the "com_btn_ok" key, so they
            // show the same text.
            createString = StringsBase.Get("com_btn_ok");
            backString = StringsBase.Get("com_btn_back");
            onlyAZ09SpecialString = StringsBase.Get("userc_allowedcharactes");
            maxCharactersString = StringsBase.Get("userc_cannotbelongerchar");
            minimumCharactersString = StringsBase.Get("userc_cannotbelesschar");
            userNameString = StringsBase.Get("userc_username");
            emailString = StringsBase.Get("userc_email");
            passWordString = StringsBase.Get("userc_password");
            incorrectString = StringsBase.Get("userc_incorrect");
            requiredString = StringsBase.Get("userc_required");
            emailInfoString = StringsBase.Get("userc_wewillnotshareemail");
            okString = StringsBase.Get("com_btn_ok");
            cancelString = StringsBase.Get("com_btn_cancel");
        }
    }
}
