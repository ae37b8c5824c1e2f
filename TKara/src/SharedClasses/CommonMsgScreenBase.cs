/*
 * Shows a popup box with a title, an optional word-wrapped message, an optional background image
 * and a row of buttons, and reports the chosen button through the Selected event. A caller builds
 * the screen with a constructor overload and adds buttons. LoadContent then fills in the fonts and
 * material, rewraps the message and calls ResolutionChanged, which works out screenScale and
 * places the buttons. HandleInput hit-tests the buttons and sends a confirmed click or cancel
 * through ClickedButton, which subclasses can override. Defaults set by SetDefault live in static
 * fields shared by all instances, and Draw slides and fades the box with the screen transition.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using FloodedRenderEngine;

namespace SharedClasses
{
    /// <summary>
    /// Carries the identifier string and number of the chosen button, as passed to ClickedButton.
    /// </summary>
    class CommonMsgBtnEventArgs : EventArgs
    {
        public CommonMsgBtnEventArgs(string _ID_string, int _ID_nr)
        {
            ID_string = _ID_string;
            ID_nr = _ID_nr;
        }

        public string ID_string
        { get; set; }

        public int ID_nr
        { get; set; }
    }

    /// <summary>
    /// Sizes are design units (530 by 380 by default) that become pixels through screenScale, so
    /// width, height and borderheight must hold their final values before LoadContent runs the
    /// layout.
    /// </summary>
    class CommonMsgScreenBase : GameScreenBase
    {
        protected string title = null;
        float title_scale = 1f;
        /// <summary>
        /// The static defaults stay 0 until SetDefault is called, so a screen built before that
        /// with a scale of 0 or less ends up with a scale of 0.
        /// </summary>
        static float title_scale_default = 0f;
        Vector2 title_pivot;

        protected string message = null;
        protected float message_scale = 1f;
        static float message_scale_default = 0f;
        /// <summary>
        /// While this is left at 0, the button title scale is 65 percent of the screen's title
        /// scale instead.
        /// </summary>
        static float btn_title_scale_default = 0f;
        protected float btn_title_scale;

        static SpriteFont title_font_default;
        static SpriteFont message_font_default;

        /// <summary>
        /// When false, a button click still calls ClickedButton, but only a cancel input closes the
        /// screen.
        /// </summary>
        protected bool exitOnClick = true;

        Rectangle blank_srcRec;
        Rectangle backgroundimage_srcRec;

        protected Material material;
        SpriteFont title_font;
        protected SpriteFont message_font;
        bool message_wordwrap;

        /// <summary>
        /// Buttons keep the order in which they were added, and ResolutionChanged lays them out
        /// left to right in that order.
        /// </summary>
        List<CommonMsgBtn> buttons = new List<CommonMsgBtn>();

        public event EventHandler<CommonMsgBtnEventArgs> Selected;

        protected int width = 530;
        protected int height = 380;

        protected float screenScale;
        /// <summary>
        /// Height of the top and bottom bands of the box. The title sits in the middle of the top
        /// band and the buttons in the middle of the bottom band.
        /// </summary>
        protected int borderheight = 60;
        /// <summary>
        /// Every button gets this height, whatever width is passed to AddButton.
        /// </summary>
        int btnheight = 42;

        protected Color box_back_color;
        /// <summary>
        /// The border, top and bottom colors are fixed translucent tints that Draw lays over
        /// box_back_color.
        /// </summary>
        Color box_border_color = new Color(255, 255, 255) * 0.5f;
        Color box_top_color = new Color(255, 255, 255) * 0.1f;
        Color box_bot_color = new Color(0, 0, 0) * 0.3f;
        protected Color text_color;
        Color backgroundimage_color;
        float backgroundimage_scale;
        Boolean has_backgroundimage;
        /// <summary>
        /// Dims the whole screen behind the box to 70 percent black.
        /// </summary>
        Color back_color = new Color(0, 0, 0) * 0.7f;

        /// <summary>
        /// Uses the fallback fonts, no background image, a dark gray box and white text.
        /// </summary>
        public CommonMsgScreenBase(string _title, float _title_scale,
            string _message, float _message_scale)
            : this(_title, null, _title_scale,
                   _message, null, _message_scale,
                   false, null, null,
                   Color.Black, 0.0f,
                   new Color(32, 32, 32), Color.White)
        { }

        public CommonMsgScreenBase(string _title, float _title_scale,
            string _message, float _message_scale, bool _message_wordwrap)
            : this(_title, null, _title_scale,
                   _message, null, _message_scale,
                   _message_wordwrap, null, null,
                   Color.Black, 0.0f,
                   new Color(32, 32, 32), Color.White)
        { }

        /// <summary>
        /// Passes a message scale of 0, so the static default message scale applies, and turns word
        /// wrapping on.
        /// </summary>
        public CommonMsgScreenBase(string _title, SpriteFont _title_font, float _title_scale, string _message)
            : this(_title, _title_font, _title_scale, _message, 0f, true)
        { }

        public CommonMsgScreenBase(string _title, SpriteFont _title_font, float _title_scale,
            string _message, float _message_scale)
            : this(_title, _title_font, _title_scale,
                   _message, null, _message_scale,
                   false, null, null,
                   Color.Black, 0.0f,
                   new Color(32, 32, 32), Color.White)
        { }

        public CommonMsgScreenBase(string _title, SpriteFont _title_font, float _title_scale,
            string _message, float _message_scale, bool _message_wordwrap)
            : this(_title, _title_font, _title_scale,
                   _message, null, _message_scale,
                   _message_wordwrap, null, null,
                   Color.Black, 0.0f,
                   new Color(32, 32, 32), Color.White)
        { }

        public CommonMsgScreenBase(string _title, SpriteFont _title_font, float _title_scale,
            string _message, SpriteFont _message_font, float _message_scale,
            Material _material, Rectangle? _backgroundimage_srcRec, Color _backgroundimage_color, float _backgroundimage_scale)
            : this(_title, _title_font, _title_scale,
                   _message, _message_font, _message_scale,
                   false, _material, _backgroundimage_srcRec,
                   _backgroundimage_color, _backgroundimage_scale,
                   new Color(32, 32, 32), Color.White)
        { }

        public CommonMsgScreenBase(string _title, SpriteFont _title_font, float _title_scale,
            string _message, SpriteFont _message_font, float _message_scale,
            Material _material, Rectangle? _backgroundimage_srcRec, Color _backgroundimage_color, float _backgroundimage_scale,
            Color _back_color, Color _text_color)
            : this(_title, _title_font, _title_scale,
                   _message, _message_font, _message_scale,
                   false, _material, _backgroundimage_srcRec,
                   _backgroundimage_color, _backgroundimage_scale,
                   _back_color, _text_color)
        { }

        /// <summary>
        /// Every other overload chains to this constructor. Fonts and material may be null here,
        /// because LoadContent fills them in.
        /// </summary>
        public CommonMsgScreenBase(string _title, SpriteFont _title_font, float _title_scale,
            string _message, SpriteFont _message_font, float _message_scale, bool _message_wordwrap,
            Material _material, Rectangle? _backgroundimage_srcRec, Color _backgroundimage_color, float _backgroundimage_scale,
            Color _back_color, Color _text_color)
        {
            title_font = _title_font;
            message_font = _message_font;

            title = _title;
            message = _message;

            // Loads the pivot category settings when its font has not been loaded yet.
            if (SharedClasses.PivotMenuSystem.PivotCategory.font == null)
                GameSettings.LoadPivotCategory();
            // A scale of 0 or less picks the static default. For example, passing 0 after
            // SetDefault(0.8f, 1.2f, 0f) gives a title_scale of 1.2 and a message_scale of 0.8.
            title_scale = (_title_scale <= 0.0f ? title_scale_default : _title_scale);
            message_scale = (_message_scale <= 0.0f ? message_scale_default : _message_scale);
            // With no button default set, a title scale of 1.2 gives buttons a scale of 0.78. The
            // value is read only once here, so a later SetDefault does not change this screen.
            btn_title_scale = (btn_title_scale_default == 0f ? this.title_scale * 0.65f : btn_title_scale_default);

            message_wordwrap = _message_wordwrap;

            material = _material;

            // A null source rectangle is what turns the background image off, and the color and
            // scale are then ignored.
            has_backgroundimage = _backgroundimage_srcRec.HasValue;
            if (has_backgroundimage)
            {
                backgroundimage_srcRec = _backgroundimage_srcRec.Value;
                backgroundimage_color = _backgroundimage_color;
                backgroundimage_scale = _backgroundimage_scale;
            }

            this.box_back_color = _back_color;
            this.text_color = _text_color;

            IsPopup = true;

            // Gives equal on and off transition times. Draw and the buttons derive their slide and
            // fade from the transition values.
            this.TransitionOnTime = 0.5f;
            this.TransitionOffTime = 0.5f;
        }

        /// <summary>
        /// Resets both default fonts to null, so LoadContent falls back to the screen manager's
        /// font.
        /// </summary>
        public static void SetDefault(float _message_scale, float _title_scale, float _btn_title_scale)
        {
            SetDefault(_message_scale, _title_scale, _btn_title_scale, null, null);
        }

        /// <summary>
        /// Scales are read in the constructor and fonts in LoadContent. To take effect, this must
        /// run before a screen is built or loaded.
        /// </summary>
        public static void SetDefault(float _message_scale, float _title_scale, float _btn_title_scale,
            SpriteFont _title_font_default, SpriteFont _message_font_default)
        {
            CommonMsgScreenBase.message_scale_default = _message_scale;
            CommonMsgScreenBase.title_scale_default = _title_scale;
            CommonMsgScreenBase.btn_title_scale_default = _btn_title_scale;
            CommonMsgScreenBase.title_font_default = _title_font_default;
            CommonMsgScreenBase.message_font_default = _message_font_default;
        }

        /// <summary>
        /// Shortest form: button number -1, no image, a fully transparent fill, a white border and
        /// text, and the screen's button title scale.
        /// </summary>
        public void AddButton(bool _defaultCancelEvent, string _id_string, int _width, string _title)
        {
            AddButton(_defaultCancelEvent, _id_string, -1, _width, _title,
                null, 0f, Color.Black * 0.0f, Color.White, Color.White);
        }

        /// <summary>
        /// Uses the button title scale worked out in the constructor.
        /// </summary>
        public void AddButton(bool _defaultCancelEvent, string _id_string, int _id_nr, int _width, string _title,
            Rectangle? _image_srcRec, float _image_scale, Color _back_color, Color _border_color, Color _text_color)
        {
            AddButton(_defaultCancelEvent, _id_string, _id_nr, _width, _title, btn_title_scale, _image_srcRec, _image_scale, _back_color,
                _border_color, _text_color);
        }

        /// <summary>
        /// Buttons are placed only in ResolutionChanged, which LoadContent calls. A button added
        /// after loading stays at the origin until the next resolution change.
        /// </summary>
        public void AddButton(bool _defaultCancelEvent, string _id_string,
            int _id_nr, int _width, string _title, float _title_scale,
            Rectangle? _image_srcRec, float _image_scale, Color _back_color, Color _border_color, Color _text_color)
        {
            buttons.Add(new CommonMsgBtn(_defaultCancelEvent, _id_string, _id_nr, _width, btnheight, _title, _title_scale,
                _image_srcRec, _image_scale, _back_color, _border_color, _text_color));
        }

        /// <summary>
        /// Acts on a new click, a held mouse button or the menu cancel input. A held button only
        /// marks a hit button as pressed for the next Draw. A new click or cancel confirms the
        /// first matching button.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (!IsExiting)
            {
                // Read once per call, so every button in the loop sees the same cancel state.
                bool _cancel = input.MenuCancel(GameSettings.Global.Host, true);
                if (input.NewClick || input.IsMouseDown() || _cancel)
                {
                    float _btnscale = GameSettings.Global.MenuScale;
                    // A new click is tested where it happened. Otherwise the current mouse
                    // position is used, so a held button can show as pressed.
                    Vector2 _mousePos = input.NewClick ? input.ClickPosition : input.GetMousePosition();
                    int mc = buttons.Count;
                    for (int bi = 0; bi < mc; bi++)
                    {
                        // Stops once the list is shorter than mc, which keeps the index in range.
                        if (buttons.Count <= bi)
                            break;

                        CommonMsgBtn _btn = buttons[bi];
                        if (_btn != null)
                        {
                            int selection = -1;
                            // While cancel is pressed, a button flagged as the cancel button
                            // matches without a hit test. Because of short-circuiting, Clicked,
                            // and with it the pressed look, runs only when that first test fails.
                            if ((_cancel && _btn.IsCancelEvent) || _btn.Clicked(_mousePos, _btnscale) || selection > 0)
                            {
                                if (input.NewClick || _cancel || selection == 1)
                                {
                                    // The screen exits only when ClickedButton returns true and
                                    // either exitOnClick is set or the input was a cancel.
                                    if (ClickedButton(_btn.ID_string, _btn.ID_nr) && (exitOnClick || _cancel))
                                        ExitScreen();
                                    // At most one confirmed button is handled per call.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // The base handling runs even while the screen is exiting.
            base.HandleInput(input);
        }

        /// <summary>
        /// Raises Selected with the button's identifiers and returns true. An override can return
        /// false to keep the screen open even when exitOnClick is set.
        /// </summary>
        protected virtual bool ClickedButton(string _id_string, int _id_nr) // returning true means screen is closing
        {
            if (Selected != null)
                Selected(this, new CommonMsgBtnEventArgs(_id_string, _id_nr));
            return true;
        }

        public override void LoadContent()
        {
            // Falls back to the global menu material when none was passed in.
            if (material == null)
                material = GameSettings.Global.MenuMaterial; // use default material from settings
            // Draw stretches the "blank" tile for every filled rectangle and border line, so the
            // material must contain a tile with that name.
            blank_srcRec = material.GetTileByName("blank").SourceRectangle;

            // Fonts are chosen in this order: the font given to the constructor, then the static
            // default from SetDefault, then the screen manager's font.
            if (title_font == null)
                title_font = title_font_default != null ? title_font_default : screenManager.Font;

            if (message_font == null)
                message_font = message_font_default != null ? message_font_default : screenManager.Font;

            // The pivot is x 0 and half the title's height, so Draw places the title left-aligned
            // and vertically centered on its position.
            if (title != null)
                title_pivot = title_font.MeasureString(title) * new Vector2(0f, 0.5f);

            // Rewraps the message once at load. Widths are compared in design units, because Draw
            // scales both the box and the text by screenScale.
            if (message_wordwrap)
            {
                if (message != null && message.Length > 0)
                {
                    message = message.Trim();
                    message = message.Replace("\r", "");
                    // Each line break becomes a standalone "]" word, so the split below keeps
                    // paragraph breaks. A "]" standing alone in the original text also counts as a
                    // break.
                    message = message.Replace("\n", " ] ");

                    if (message.Length > 0)
                    {
                        // Splitting on single spaces yields empty strings where spaces repeat, and
                        // the loop skips them.
                        string[] m_words = message.Split(' ');
                        message = "";

                        // The width of one space at the message scale, added to the row width for
                        // each space placed between words.
                        float space = message_font.MeasureString(" ").X * message_scale;

                        // Holds the scaled width of the current row so far. It resets on each line
                        // break.
                        float messageparacursor = 0;
                        foreach (string word in m_words)
                        {
                            if (word == null || word.Length == 0)
                                continue;

                            if (word == "]")
                            {
                                // new paragraph
                                messageparacursor = 0f;
                                message += "\n";
                            }
                            else
                            {
                                // check width
                                float wordwidth = message_font.MeasureString(word).X * message_scale;
                                // The test leaves out the space before the word. For example, with
                                // a width of 530 and a row at 500, a 40-wide word gives 540, so it
                                // starts a new row and the cursor becomes 40.
                                if (messageparacursor + wordwidth > width)
                                {
                                    // first word in the row
                                    message += "\n" + word;
                                    messageparacursor = wordwidth;
                                }
                                else if (messageparacursor > 0 && message.Length > 0)
                                {
                                    message += " " + word;
                                    messageparacursor += wordwidth + space;
                                }
                                else
                                {
                                    message += word;
                                    messageparacursor += wordwidth;
                                }
                            }
                        }
                    }
                }
            }

            // Works out screenScale and places the buttons before the first Draw, which relies on
            // both.
            ResolutionChanged();

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            // Removes all Selected subscribers and then empties the button list.
            Selected = null;
            int mc = buttons.Count;
            for (int bi = 0; bi < mc; bi++)
            {
                if (buttons.Count <= bi)
                    break;
                if (buttons[bi] != null)
                {
                    buttons[bi] = null;
                }
            }
            buttons.Clear();
            material = null;

            message_font = null;
            title_font = null;

            base.UnloadContent();
        }

        /// <summary>
        /// Takes the smallest of MenuScale and the two fit ratios, with 5 percent horizontal
        /// margin. For example, at 1280x720 with MenuScale 1 the ratios are about 2.3 and 1.89, so
        /// the scale is 1. At 800x300 it drops to 300/380, about 0.79.
        /// </summary>
        public override void ResolutionChanged()
        {
            screenScale = Math.Min(GameSettings.Global.MenuScale,
                Math.Min(GameSettings.Global.screenResolution.X / (width * 1.05f),
                 (float)GameSettings.Global.screenResolution.Y / (float)height));

            // With the default 380 and 60, this is 160 units below the screen center. That is the
            // middle of the bottom band: the box bottom is at 190, minus half of 60.
            float _button_yPos = (GameSettings.Global.screenResolution.Y + (height - borderheight) * screenScale) * 0.5f;
            int _buttoncount = buttons.Count;

            if (_buttoncount > 1)
            {
                float sumbuttonwidth = 0f;
                for (int _bi = 0; _bi < _buttoncount; _bi++)
                {
                    if (buttons.Count <= _bi)
                        break;
                    if (buttons[_bi] != null)
                    {
                        sumbuttonwidth += buttons[_bi].Width;
                    }
                }

                // The leftover width is shared among the gaps between the buttons, so the outer
                // edges of the buttons line up with the box edges.
                float space = ((width - sumbuttonwidth) / (_buttoncount - 1)) * screenScale;
                // Starts at the box's left edge and places each button by its center, then moves
                // past the button's width and one gap. For two 200-wide buttons in the 530 box,
                // the gap is 130, the centers are at 100 and 430, and the right edge lands at 530,
                // all times screenScale.
                float btn_xpos = (GameSettings.Global.screenResolution.X - width * screenScale) * 0.5f;
                for (int _bi = 0; _bi < _buttoncount; _bi++)
                {
                    if (buttons.Count <= _bi)
                        break;
                    if (buttons[_bi] != null)
                    {
                        float _buttonwidth = buttons[_bi].Width * screenScale;
                        buttons[_bi].SetPosition(new Vector2(btn_xpos + _buttonwidth / 2, _button_yPos));
                        btn_xpos += _buttonwidth;
                    }

                    btn_xpos += space;
                }
            }
            else if (_buttoncount > 0)
            {
                // A lone button is centered horizontally on the screen.
                if (buttons[0] != null)
                {
                    buttons[0].SetPosition(new Vector2(GameSettings.Global.screenResolution.X * 0.5f, _button_yPos));
                }
            }

            base.ResolutionChanged();
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws everything in one deferred batch, in this order: dimming overlay, box band,
        /// optional image, title, message, then buttons. Each is faded by TransitionAlpha.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);

            SpriteBatch _spriteBatch = screenManager.SpriteBatch;
            _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);

            Texture2D _texture = material.Texture;
            _spriteBatch.Draw(_texture, new Rectangle(0, 0, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y),
                blank_srcRec, back_color * TransitionAlpha);

            // The smoothed position drives the title slide. At 0 the title sits in place, and at 1
            // it is shifted a full screen width to the right.
            float transitionpos = MathHelper.SmoothStep(0f, 1f, this.TransitionPosition);
            
            float pXpos = GameSettings.Global.screenResolution.X * transitionpos;
            // The box is centered vertically. Its band spans the full screen width, and only its
            // height comes from the box size.
            float backgroundtop = (GameSettings.Global.screenResolution.Y - height * screenScale) * 0.5f;
            float backgroundbot = (GameSettings.Global.screenResolution.Y + height * screenScale) * 0.5f;
            float titleleft = ((GameSettings.Global.screenResolution.X - width * screenScale) * 0.5f) + pXpos;
            // pBorder thins the top and bottom bands from borderheight at 0 down to nothing at 1.
            // The fills below are drawn in order, so the border fill, one pixel taller at each
            // end, shows only as lines above and below the back fill.
            float pBorder = borderheight * (1f - transitionpos);

            //back border
            _spriteBatch.Draw(_texture, new Vector2(0, backgroundtop - 1), blank_srcRec, box_border_color * TransitionAlpha,
                0.0f, Vector2.Zero, new Vector2(GameSettings.Global.screenResolution.X, backgroundbot - backgroundtop + 2),
                SpriteEffects.None, 0.0f);

            //back
            _spriteBatch.Draw(_texture, new Vector2(0, backgroundtop), blank_srcRec, box_back_color * TransitionAlpha,
                0.0f, Vector2.Zero, new Vector2(GameSettings.Global.screenResolution.X, backgroundbot - backgroundtop),
                SpriteEffects.None, 0.0f);

            //top
            _spriteBatch.Draw(_texture, new Vector2(0, backgroundtop), blank_srcRec, box_top_color * TransitionAlpha,
                0.0f, Vector2.Zero, new Vector2(GameSettings.Global.screenResolution.X, pBorder * screenScale),
                SpriteEffects.None, 0.0f);

            //bottom
            _spriteBatch.Draw(_texture, new Vector2(0, backgroundbot - pBorder * screenScale), blank_srcRec,
                box_bot_color * TransitionAlpha, 0.0f, Vector2.Zero,
                new Vector2(GameSettings.Global.screenResolution.X, pBorder * screenScale),
                SpriteEffects.None, 0.0f);

            if (has_backgroundimage)
            {
                // The image is centered on the screen through its center origin. It scales with
                // screenScale but does not slide with the title.
                _spriteBatch.Draw(_texture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), backgroundimage_srcRec,
                backgroundimage_color * TransitionAlpha, 0.0f, new Vector2(backgroundimage_srcRec.Width * 0.5f, backgroundimage_srcRec.Height * 0.5f),
                backgroundimage_scale * screenScale, SpriteEffects.None, 0.0f);
            }

            if (title != null)
            {
                // The y position is the middle of the top band, where the title pivot centers it.
                _spriteBatch.DrawString(title_font, title, new Vector2(titleleft, backgroundtop + borderheight * 0.5f * screenScale),
                    text_color * TransitionAlpha, 0.0f, title_pivot,
                    title_scale * screenScale, SpriteEffects.None, 0.0f);
            }

            if (message != null)
            {
                // The message starts 5 units in from the title's left edge and 35 below the top
                // band, so it slides along with the title. Line breaks from the wrap step carry
                // through DrawString.
                _spriteBatch.DrawString(message_font, message, new Vector2(titleleft + 5 * screenScale, backgroundtop + (borderheight + 35) * screenScale),
                    text_color * TransitionAlpha, 0.0f, Vector2.Zero, message_scale * screenScale, SpriteEffects.None, 0.0f);
            }

            int mc = buttons.Count;
            for (int bi = 0; bi < mc; bi++)
            {
                if (buttons.Count <= bi)
                    break;

                CommonMsgBtn _btn = buttons[bi];
                if (_btn != null)
                {
                    byte selection = 0;

                    // Buttons draw with the title font and the screen's TransitionAlpha, which
                    // they also use for their own slide.
                    _btn.Draw(_spriteBatch, elapsedTime, _texture, blank_srcRec, title_font, screenScale, TransitionAlpha, selection);
                }
            }

            _spriteBatch.End();
        }

        #region Buttonclass

        /// <summary>
        /// Holds a button's identity and look, the center position the screen sets, and a pressed
        /// flag. Clicked sets the flag, and the end of each Draw clears it.
        /// </summary>
        class CommonMsgBtn
        {
            int width, height;
            string title_string;
            float title_scale;
            Vector2 title_pivot;

            public string ID_string;
            public int ID_nr;

            Rectangle image_srcRec;
            bool has_image;

            float image_scale;
            Color back_color;
            Color border_color;
            Color text_color;

            bool isPressed = false;

            Vector2 btnPos;

            bool defaultCancelEvent;

            public int Width { get { return width; } }

            /// <summary>
            /// Marks the button that the menu cancel input selects in HandleInput.
            /// </summary>
            public bool IsCancelEvent { get { return defaultCancelEvent; } }

            public CommonMsgBtn(bool _defaultCancelEvent, string _id_string,
                int _id_nr, int _width, int _height, string _title, float _title_scale,
                Rectangle? _image_srcRec, float _image_scale,
                Color _back_color, Color _border_color, Color _text_color)
            {
                defaultCancelEvent = _defaultCancelEvent;
                ID_string = _id_string;
                ID_nr = _id_nr;
                width = _width;
                height = _height;
                title_string = _title;
                title_scale = _title_scale;

                has_image = _image_srcRec.HasValue;
                if (has_image)
                {
                    image_srcRec = _image_srcRec.Value;
                }
                image_scale = _image_scale;

                back_color = _back_color;
                border_color = _border_color;
                text_color = _text_color;
            }

            /// <summary>
            /// Hit-tests a box of width by height, scaled by _btnScale, centered on btnPos. A hit
            /// also marks the button as pressed, so the next Draw uses the darker fill.
            /// </summary>
            public bool Clicked(Vector2 _mousePos, float _btnScale)
            {
                if (InputHelper.ClickedOnObject(_mousePos,
                    new Vector2(btnPos.X - width * 0.5f * _btnScale, btnPos.Y - height * 0.5f * _btnScale),
                    (int)(width * _btnScale), (int)(height * _btnScale)))
                {
                    this.isPressed = true;
                    return true;
                }
                return false;
            }

            public void SetPosition(Vector2 _btnPos)
            {
                btnPos = _btnPos;
            }

            public void Draw(SpriteBatch _spriteBatch, float _elapsedTime, Texture2D _texture, Rectangle _blank,
                SpriteFont _font, float _screenScale, float _alpha, byte _selected)
            {
                // At alpha 1 the button sits in place. As alpha falls toward 0, it moves left by
                // up to a full screen width.
                float pDisplace = MathHelper.SmoothStep(0f, 1f, 1 - _alpha);

                float pXpos = btnPos.X - (GameSettings.Global.screenResolution.X * pDisplace);
                Vector2 ActualBtnPos = new Vector2(btnPos.X - (GameSettings.Global.screenResolution.X * pDisplace), btnPos.Y);

                //back
                Color _active_back_color = this.isPressed ? new Color(50, 50, 50) * _alpha : back_color * _alpha;
                // A pressed button uses a fixed dark gray instead of back_color. The blank tile's
                // center is the origin, so the scaled fill is centered on the button.
                _spriteBatch.Draw(_texture, ActualBtnPos, _blank, _active_back_color,
                    0.0f, new Vector2(_blank.Width * 0.5f, _blank.Height * 0.5f), new Vector2(width * _screenScale, height * _screenScale),
                    SpriteEffects.None, 0.0f);

                //border
                Color pWireColor = border_color * _alpha;
                // Draws four one-pixel edges: top and bottom lines one pixel wider than the
                // button, then the left and right lines.
                _spriteBatch.Draw(_texture, new Vector2(ActualBtnPos.X, btnPos.Y - height * 0.5f * _screenScale), _blank, pWireColor,
                    0.0f, new Vector2(_blank.Width * 0.5f, _blank.Height * 0.5f), new Vector2(width * _screenScale + 1, 1f), SpriteEffects.None, 0.0f);

                _spriteBatch.Draw(_texture, new Vector2(ActualBtnPos.X, btnPos.Y + height * 0.5f * _screenScale), _blank, pWireColor,
                    0.0f, new Vector2(_blank.Width * 0.5f, _blank.Height * 0.5f), new Vector2(width * _screenScale + 1, 1f), SpriteEffects.None, 0.0f);

                _spriteBatch.Draw(_texture, new Vector2(ActualBtnPos.X - width * 0.5f * _screenScale, btnPos.Y), _blank, pWireColor,
                    0.0f, new Vector2(_blank.Width * 0.5f, _blank.Height * 0.5f), new Vector2(1f, height * _screenScale), SpriteEffects.None, 0.0f);

                _spriteBatch.Draw(_texture, new Vector2(ActualBtnPos.X + width * 0.5f * _screenScale, btnPos.Y), _blank, pWireColor,
                    0.0f, new Vector2(_blank.Width * 0.5f, _blank.Height * 0.5f), new Vector2(1f, height * _screenScale), SpriteEffects.None, 0.0f);

                if (has_image)
                {
                    // The image is left-aligned 10 units in from the button's left edge,
                    // vertically centered, and tinted with the border color.
                    _spriteBatch.Draw(_texture, new Vector2(pXpos - (width * 0.5f - 10) * _screenScale, btnPos.Y), image_srcRec,
                        pWireColor, 0.0f, new Vector2(0, image_srcRec.Height * 0.5f), image_scale * _screenScale,
                        SpriteEffects.None, 0.0f);
                }

                if (title_string != null)
                {
                    // The pivot is measured at the first draw and then cached, which centers the
                    // text on the button. An empty title measures 0 wide, so it is measured again
                    // each time.
                    if (title_pivot.X == 0.0f)
                        title_pivot = _font.MeasureString(title_string) * 0.5f;
                    _spriteBatch.DrawString(_font, title_string, ActualBtnPos, text_color * _alpha, 0.0f, title_pivot,
                        title_scale * _screenScale, SpriteEffects.None, 0.0f);
                }
                // Cleared every frame, so the pressed look lasts only while Clicked keeps
                // reporting hits.
                this.isPressed = false;
            }
        }

        #endregion
    }


    /// <summary>
    /// Carries a text result and whether the input was canceled.
    /// </summary>
    public class Input_MessageBoxEventArgs : EventArgs
    {
        public string Result
        { get; set; }

        public bool Canceled
        { get; set; }
    }
}
