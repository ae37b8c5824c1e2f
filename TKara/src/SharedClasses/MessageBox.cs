/*
 * Shows an Android alert dialog as a message box, mapping a MessageBoxButton layout onto the
 * dialog's negative, positive and neutral buttons and reporting the clicked choice through an
 * EventHandler as a MessageBoxResult. The main Show overload decides which buttons exist,
 * ConvertClickIndexToButton turns each button's position into the result it reports, and the
 * shorter overloads supply default titles, no handler or the OK layout. If building or showing the
 * dialog throws, the handler receives Cancel with a null sender.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace SharedClasses
{
    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxResult Result { get; set; }
    }

    public static class MessageBox
    {
        public static void Show(string messageBoxText, string caption, EventHandler<MessageBoxEventArgs> handler, MessageBoxButton buttonType)
        {
            Show(messageBoxText, caption, handler, buttonType, "OK", "Cancel");
        }

        /// <summary>
        /// OK gives one positive button and OKCancel adds a negative Cancel, both labelled from
        /// _okTitle; YesNo gives a positive Yes and a neutral No, and YesNoCancel adds a negative
        /// Cancel; the Yes and No labels are fixed.
        /// </summary>
        public static void Show(string messageBoxText, string caption, EventHandler<MessageBoxEventArgs> handler, MessageBoxButton buttonType, string _okTitle, string _cancelTitle)
        {
            Android.App.AlertDialog.Builder alert;

            string cancelTitle = _cancelTitle;
            string[] buttonTexts = null;
            switch (buttonType)
            {
                case MessageBoxButton.OK:
                    // OK and YesNo have no negative button; only OKCancel and YesNoCancel add one,
                    // which answers Cancel.
                    cancelTitle = "";
                    buttonTexts = new string[] { _okTitle };
                    break;
                case MessageBoxButton.OKCancel:
                    buttonTexts = new string[] { _okTitle }; 
                    break;
                case MessageBoxButton.YesNo:
                    cancelTitle = "";
                    buttonTexts = new string[] { "Yes", "No" };
                    break;
                case MessageBoxButton.YesNoCancel:
                    buttonTexts = new string[] { "Yes", "No" }; 
                    break;
            }

            try
            {
                // The dialog is built on the game's activity inside the try, so any failure from
                // here to Show reaches the catch.
                alert = new Android.App.AlertDialog.Builder(Microsoft.Xna.Framework.Game.Activity);

                if (caption != null && caption.Length > 0)
                    alert.SetTitle(caption);

                alert.SetMessage(messageBoxText);
                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);

                // buttonIndex numbers the buttons in the order added and starts at 1 when Cancel
                // took 0, which is the numbering ConvertClickIndexToButton expects: YesNoCancel
                // gives Cancel 0, Yes 1, No 2, and YesNo gives Yes 0, No 1.
                int buttonIndex = 0;

                if (cancelTitle.Length > 0)
                {
                    alert.SetNegativeButton(cancelTitle, delegate(object sender, DialogClickEventArgs e)
                    {
                        if (handler != null)
                            handler(sender, new MessageBoxEventArgs() { Result = MessageBoxResult.Cancel });
                        // Each callback reports once and then clears the captured handler and
                        // builder, which all of this dialog's callbacks share, so any later
                        // callback finds handler null and reports nothing.
                        alert = null;
                        handler = null;
                    }
                    );
                    buttonIndex++;
                }
                if (buttonTexts != null && buttonTexts.Length > 0)
                {
                    foreach (string _text in buttonTexts)
                    {
                        // A result other than OK, Yes or No adds no button for that text.
                        MessageBoxResult mbR = ConvertClickIndexToButton(buttonType, buttonIndex);
                        switch (mbR)
                        {
                            case MessageBoxResult.OK:
                                alert.SetPositiveButton(_text, delegate(object sender, DialogClickEventArgs e)
                                {
                                    if (handler != null)
                                        handler(sender, new MessageBoxEventArgs() { Result = MessageBoxResult.OK });
                                    alert = null;
                                    handler = null;
                                }
                                );
                                break;
                            case MessageBoxResult.Yes:
                                alert.SetPositiveButton(_text, delegate(object sender, DialogClickEventArgs e)
                                {
                                    if (handler != null)
                                        handler(sender, new MessageBoxEventArgs() { Result = MessageBoxResult.Yes });
                                    alert = null;
                                    handler = null;
                                }
                                );
                                break;
                            case MessageBoxResult.No:
                                alert.SetNeutralButton(_text, delegate(object sender, DialogClickEventArgs e)
                                {
                                    if (handler != null)
                                        handler(sender, new MessageBoxEventArgs() { Result = MessageBoxResult.No });
                                    alert = null;
                                    handler = null;
                                }
                                );
                                break;
                        }
                        buttonIndex++;
                    }
                }

                alert.Show();
            }
            catch
            {
                if (handler != null)
                {
                    handler(null, new MessageBoxEventArgs() { Result = MessageBoxResult.Cancel });
                    handler = null;
                }
            }
        }

        /// <summary>
        /// Returns Cancel unless the layout and index match a non-cancel slot; OKCancel and
        /// YesNoCancel at index 0 therefore give Cancel.
        /// </summary>
        private static MessageBoxResult ConvertClickIndexToButton(MessageBoxButton button, int buttonClicked)
        {
            MessageBoxResult result = MessageBoxResult.Cancel;
            switch (button)
            {
                case MessageBoxButton.OK:
                    result = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    if (buttonClicked == 1) result = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.YesNo:
                    if (buttonClicked == 0) result = MessageBoxResult.Yes;
                    else result = MessageBoxResult.No;
                    break;
                case MessageBoxButton.YesNoCancel:
                    if (buttonClicked == 1) result = MessageBoxResult.Yes;
                    else if (buttonClicked == 2) result = MessageBoxResult.No;
                    break;
            }
            return result;
        }

        /// <summary>
        /// The empty caption skips SetTitle, and with no handler the click reports nothing.
        /// </summary>
        public static void Show(string messageBoxText)
        {
            Show(messageBoxText, "", null, MessageBoxButton.OK);
        }

        public static void Show(string messageBoxText, string caption)
        {
            Show(messageBoxText, caption, null, MessageBoxButton.OK);
        }
    }
}
