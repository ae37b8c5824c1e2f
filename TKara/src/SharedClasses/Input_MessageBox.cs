/*
 * Prompts for a line of text in a modal Android alert dialog and reports the outcome through
 * CompletedEvent. A static IsOpen flag allows only one prompt at a time. The OK handler validates
 * the text with ValidateCharSet; if validation fails, it shows a toast and reopens the prompt with
 * the entered text. Cancel reports a null result with Canceled set.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Text;
using Android.Widget;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SharedClasses
{
	public static class Input_MessageBox
	{
		/// <summary>
		/// While this is true, a Show call returns without opening a dialog or raising
		/// CompletedEvent.
		/// </summary>
		public static bool IsOpen;
		public static void Show(string title, string description, string defaultText, bool usePasswordMode, string okbtn_text, string cancelbtn_text, Input_MessageBoxEventHandler CompletedEvent)
		{
			// A limit of 250 means no length filter is applied, since only limits from 1 to 199
			// install one.
			Show (title, description, defaultText, usePasswordMode, okbtn_text, cancelbtn_text, CompletedEvent, Input_MessageBox.CharacterSet.any, 250, null);
		}

		public static void Show(string title, string description, string defaultText, bool usePasswordMode, string okbtn_text, string cancelbtn_text, Input_MessageBoxEventHandler CompletedEvent, Input_MessageBox.CharacterSet _characterSet, uint _maxChars, SpriteFont _titleFont)
		{
			string result = null;
			if (IsOpen == true) {
				return;
			}
			IsOpen = true;

			try {
				Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder (Microsoft.Xna.Framework.Game.Activity);

				alert.SetTitle (title);
				alert.SetMessage (description);

				// Set an EditText view to get user input 
				var input = new Android.Widget.EditText (Microsoft.Xna.Framework.Game.Activity) { Text = defaultText };
				if (defaultText != null) {
					input.SetSelection (defaultText.Length);
				}

				// Password mode takes precedence over the character set when choosing the keyboard
				// type; the any set keeps the EditText default.
				if (usePasswordMode) {
					input.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
				}
				else if (_characterSet == CharacterSet.phone) {
					input.InputType = Android.Text.InputTypes.ClassPhone;
				}
				else if (_characterSet == CharacterSet.email) {
					input.InputType = Android.Text.InputTypes.TextVariationEmailAddress | Android.Text.InputTypes.ClassText;
				}
				else if (_characterSet == CharacterSet.emailorphone) {
					input.InputType = Android.Text.InputTypes.TextVariationEmailAddress | Android.Text.InputTypes.ClassText;
				}
				else if (_characterSet == CharacterSet.passcode) {
					input.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationVisiblePassword;
				}


				if (_maxChars > 0 && _maxChars < 200) {
					input.SetFilters (new IInputFilter[]{new InputFilterLengthFilter ((int)_maxChars)});
				}

				alert.SetView (input);
				alert.SetPositiveButton (okbtn_text, (dialog, whichButton) => {

					// Cleared before validating, so the reopening Show call below is not blocked.
					IsOpen = false;
					string text_input = input.Text;

					if (Input_MessageBox.ValidateCharSet(text_input, _characterSet, true)) {
						result = text_input;

						if (CompletedEvent != null) {
							CompletedEvent (null, new Input_MessageBoxEventArgs () { Result = result, Canceled = false });
						}
					}
					else {

						Input_MessageBox.Show (title, description, text_input, usePasswordMode, okbtn_text, cancelbtn_text, CompletedEvent, _characterSet, _maxChars, _titleFont);

					}

				});
				alert.SetNegativeButton ( cancelbtn_text, (dialog, whichButton) => {
					IsOpen = false;
					result = null;



					if (CompletedEvent != null) {
						CompletedEvent (null, new Input_MessageBoxEventArgs () { Result = result, Canceled = true });
					}
				});

				// Back presses and outside taps cannot dismiss the dialog, so only the two buttons
				// end the prompt.
				alert.SetCancelable (false);
				alert.Show ();
			} catch {
				// If building or showing the dialog fails, the callback still fires, with a null
				// Result and Canceled left false.
				IsOpen = false;

				if (CompletedEvent != null) {
					CompletedEvent(null, new Input_MessageBoxEventArgs() { Result = result});
				}
			}
		}


		public enum CharacterSet	
		{
			passcode = 0,
			email = 1,
			emailorphone = 2,
			phone = 3,
			any = 4
		}


		

		/// <summary>
		/// emailorphone accepts a valid email, or text that parses as a long after removing plus
		/// signs, hyphens and spaces; for example, '+12 34-56' becomes 123456. email requires
		/// IsValidEmail, passcode allows only letters and digits, and phone and any always pass.
		/// </summary>
		public static bool ValidateCharSet(string _inputText, Input_MessageBox.CharacterSet _characterSet, bool _displayError) {


			if (_characterSet == CharacterSet.emailorphone && GameSettings.Global.IsValidEmail(_inputText) == false) {
				long resultNr = 0;
				bool success = long.TryParse (_inputText.Trim().Replace ("+", "").Replace ("-", "").Replace (" ", ""), out resultNr);

				if (success == false) {
					if (_displayError)
						GameSettings.Global.DisplayToast (StringsBase.Get ("user_invalidemail"));
					return false;
				}

			}
			else {
				if (_characterSet == CharacterSet.email && GameSettings.Global.IsValidEmail (_inputText) == false) {
					if (_displayError)
						GameSettings.Global.DisplayToast (StringsBase.Get ("user_invalidemail"));
					return false;
				}

				if (_characterSet == CharacterSet.passcode && GameSettingsBase.ContainsIlligalUsernameCharacter (_inputText)) {
					if (_displayError)
						GameSettings.Global.DisplayToast (StringsBase.Get ("user_invalidchar"));
					return false;
					
				}
			}
			return true;
		}

	}
}
