using System;
using Microsoft.Xna.Framework;
using SharedClasses;

namespace TKara
{
    /// <summary>
    /// Tells a trial player that this part is not in the trial, in a message box with cancel and
    /// buy. Buy raises AcceptedEH and opens the store; cancel or back raises CancelledEH. The
    /// screen itself draws nothing and leaves with its box.
    /// </summary>
    class TrialScreen : GameScreen
    {
        public event EventHandler<EventArgs> AcceptedEH;
        public event EventHandler<EventArgs> CancelledEH;

        CommonMsgScreenBase messageBox;

        public TrialScreen()
        {
            IsPopup = true;
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
            if (IsExiting)
                return;

            // The box is added on the first update, once this screen is on the stack, so that it
            // lies above this screen and gets the input.
            if (messageBox == null)
            {
                messageBox = new CommonMsgScreenBase(StringsBase.Get("title_gamename"), ScreenManager.FontBold, 0f, StringsBase.Get("msg_notintrial"));
                messageBox.AddButton(true, "cancel", 175, StringsBase.Get("com_btn_cancel"));
                messageBox.AddButton(false, "buy", 1, 300, StringsBase.Get("buy_buy"), null, 0f, new Color(110, 134, 48), Color.White, Color.White);
                messageBox.Selected += messageBox_Selected;
                ScreenManager.AddScreen(messageBox);
            }
            else if (Array.IndexOf(ScreenManager.GetScreens(), messageBox) < 0)
            {
                // The box was closed without a button (screens cleared): leave with it.
                ExitScreen();
            }
        }

        void messageBox_Selected(object sender, CommonMsgBtnEventArgs e)
        {
            if (e.ID_string == "buy")
            {
                if (AcceptedEH != null)
                    AcceptedEH(this, EventArgs.Empty);
                if (!ScreenManager.ContainsScreen(typeof(BuyScreen)))
                    ScreenManager.AddScreen(new BuyScreen(InAppPurchaseType.length));
            }
            else
            {
                if (CancelledEH != null)
                    CancelledEH(this, EventArgs.Empty);
            }
            ExitScreen();
        }
    }
}
