/*
 * Collects a line of text in a popup. The constructor opens the platform text dialog at once, and
 * its callback trims the result to maxChars, moves the caret to the end and passes the choice to
 * ClickedButton as "ok" or as the null id. ClickedButton refuses "ok" while the text fails the
 * character-set check, which keeps the screen open. While the dialog is expected to close the
 * screen, Draw shows only the base screen. Otherwise it draws a grey text box with a caret that is
 * visible during the second half of each second, and a tap on that box on touch screens reopens
 * the dialog.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;

namespace SharedClasses {

    class InputScreen : CommonMsgScreenBase {

        Rectangle blank_srcRec;

        private string inputText;
        private int inputTextPosition = 0;

        private Input_MessageBox.CharacterSet characterSet;
        private uint maxChars;

        /// <summary>
        /// Together with closeafterInputMessage this decides whether Draw hides the box: while both
        /// are true, only the base screen is drawn.
        /// </summary>
        private bool inputMessageActive;
        /// <summary>
        /// Only the constructor sets this to true, so once a dialog result has been refused it
        /// stays false and the box is drawn from then on.
        /// </summary>
        private bool closeafterInputMessage;

        // input box rectangle
        private Rectangle inputBox;

        #region input message

        public InputScreen(string _title, string _defaultText, Input_MessageBox.CharacterSet _characterSet, uint _maxChars, SpriteFont _titleFont)
            : base(_title, _titleFont, 0, null, 0) {
            this.IsPopup = true;

            characterSet = _characterSet;

            // A null default becomes empty so that Length below and the later string operations
            // always have a string.
            if (_defaultText == null) { _defaultText = ""; }
            // load input text
            inputText = _defaultText;
            inputTextPosition = inputText.Length;

            // blank sprite
            blank_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;
            maxChars = _maxChars;

            // close user message
            inputMessageActive = false;
            closeafterInputMessage = true;

            //give a message to enter name or quit
            Input_MessageBox.Show(_title, "", _defaultText, false,
                StringsBase.Get("com_btn_ok"),
                StringsBase.Get("com_btn_cancel"),
                inputmessage_RecievedPopupTextInput
            );

            // close user message
            inputMessageActive = true;
            closeafterInputMessage = true;

            // add menu
            // left
            AddButton(true, null, 175, StringsBase.Get("com_btn_cancel"));
            // right
            AddButton(false, "ok", 175, StringsBase.Get("com_btn_ok"));
        }

        /// <summary>
        /// A null Result is forwarded as the null button id, the same id the cancel button uses;
        /// any other result is forwarded as "ok".
        /// </summary>
        private void inputmessage_RecievedPopupTextInput(object sender, Input_MessageBoxEventArgs e) {
            // set input text
            inputText = e.Result == null ? "" : e.Result;

            // For example, with maxChars 10 and 14 characters typed, only the first 10 are kept.
            if (inputText.Length > maxChars) {
                inputText = inputText.Substring(0, (int)maxChars);
            }
            inputTextPosition = inputText.Length;

            // has been called again, will say if it should be called again or not
            if (!this.ClickedButton(e.Result == null ? null : "ok", -1)) {
                closeafterInputMessage = false;
            }

            inputMessageActive = true;

            // Once closeafterInputMessage is false, later dialog results never exit the screen
            // from here.
            if (closeafterInputMessage) { ExitScreen(); }
        }


        protected override bool ClickedButton(string _id_string, int _id_nr) {
            // The character-set check runs on the already-trimmed text, so a valid but overlong
            // entry is accepted after being cut.
            if (_id_string == "ok" && !Input_MessageBox.ValidateCharSet(inputText, characterSet, true)) { return false; }

            return base.ClickedButton(_id_string, _id_nr);
        }

        #endregion

        /// <summary>
        /// Access input text
        /// </summary>
        public string GetInputText() {
            return inputText;
        }

        /// <summary>
        /// Update
        /// </summary>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {

            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// The tap test uses inputBox as set by the last Draw, so the hit area follows the sliding
        /// transition.
        /// </summary>
        public override void HandleInput(InputState input) {
            base.HandleInput(input);

            // show input box on click
            if (GameSettings.Global.useTouchScreen && input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, inputBox)) {
                //give a message to enter name or quit
                Input_MessageBox.Show(title, "", inputText, false,
                    StringsBase.Get("com_btn_ok"),
                    StringsBase.Get("com_btn_cancel"),
                    inputmessage_RecievedPopupTextInput
                );

                // close user message
                inputMessageActive = true;
            }
        }

        /// <summary>
        /// Clamps the caret to the range 0 to Length before splitting. For example, "abc" with the
        /// caret at 1 gives "a" and "bc", while a caret at the end leaves the whole text in the
        /// first part.
        /// </summary>
        private void splitInputAtMarker(out string _part1, out string _part2) {
            _part1 = inputText;
            _part2 = "";

            inputTextPosition = Math.Max(0, Math.Min(inputTextPosition, inputText.Length));

            if (inputText.Length > 0 && inputTextPosition < inputText.Length) {

                _part1 = inputText.Substring(0, inputTextPosition);
                _part2 = inputText.Substring(inputTextPosition, inputText.Length - inputTextPosition);
            }
        }

        public override void Draw(float elapsedTime) {
            // do draw of base
            base.Draw(elapsedTime);

            // dont draw if input message is active
            if (closeafterInputMessage) {
                // The IsExiting check stops the box from flashing while the screen closes after an
                // accepted result.
                if (inputMessageActive || IsExiting) { return; }
            }

            // compute position based on transition
            float xOffset = GameSettings.Global.screenResolution.X * MathHelper.SmoothStep(0, 1, TransitionPosition);
            float yOffset = (GameSettings.Global.screenResolution.Y - (height * screenScale)) / 2;
            float xPos = ((GameSettings.Global.screenResolution.X - (width * screenScale)) / 2) + xOffset;

            SpriteBatch spriteBatch = screenManager.SpriteBatch;

            // Insets the box 10 units on each side and makes it 50 units tall, centred at half the
            // popup height, all scaled by screenScale.
            inputBox = new Rectangle((int)(xPos + (10 * screenScale)), (int)(yOffset + ((height * 0.5f) - 25) * screenScale), (int)((width - 20) * screenScale), (int)(50 * screenScale));

            // borders
            spriteBatch.Begin();
            // The black rectangle is 2 pixels larger on every side and is drawn first, so the grey
            // box covers all of it except a border.
            spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Rectangle(inputBox.X - 2, inputBox.Y - 2, inputBox.Width + 4, inputBox.Height + 4), blank_srcRec, Color.Black);

            // input box
            spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, inputBox, blank_srcRec, new Color(200, 200, 200), 0, Vector2.Zero, SpriteEffects.None, 0);

            // input position
            Vector2 inputPos = new Vector2(inputBox.X + (5 * screenScale), inputBox.Y + (inputBox.Height / 2.0f));

            // draw input text
            if (inputText != null) {
                // input String size
                Vector2 inputStringPos = new Vector2(0, message_font.MeasureString(inputText).Y / 2f);

                // The origin is half the measured text height, which centres the text vertically
                // on inputPos.
                spriteBatch.DrawString(message_font, inputText, inputPos, new Color(50, 50, 50), 0, inputStringPos, message_scale, SpriteEffects.None, 0);
            }

            // input pos
            Vector2 markerPos = new Vector2(inputPos.X + (inputTextPosition > 0 ? (this.message_font.MeasureString(inputText.Substring(0, inputTextPosition)).X * message_scale) : 0), inputBox.Y + (3 * screenScale));

            // draw marker ( using the current game time to make it blink )
            spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, markerPos, blank_srcRec, new Color(50, 50, 50) * ((float)(Math.Round(GameSettings.Global.TotalElapsedTime % 1f))), 0, Vector2.Zero, new Vector2(2 * this.screenScale, inputBox.Height - (6 * this.screenScale)), SpriteEffects.None, 0);


            spriteBatch.End();
        }
    }
}
