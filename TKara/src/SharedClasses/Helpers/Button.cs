/*
 * Keeps a rectangular on-screen button whose touch area also serves as its drawn bounds. Position
 * moves that rectangle, while Size and Scale resize it from the stored unscaled size so that
 * scaling never compounds. Title and FontScale set the text and its base size, and Scale
 * multiplies that base. The title origin is the measured half-size of the text, so the text stays
 * centred at any scale. Draw paints the background from the texture region when the region has
 * positive width, otherwise from border and fill rectangles, then draws the title, using the touch
 * colours while TouchDown is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

namespace SharedClasses.Helpers
{
    /// <summary>
    /// Rectangular button drawn either from a texture region or as a filled rectangle with border,
    /// with a centred title; starts off screen at -5000 until Position is set.
    /// </summary>
    class Button
    {
        /// <summary>
        /// Selects the touch colours in Draw, and Draw clears it after drawing.
        /// </summary>
        public bool TouchDown = false;
        /// <summary>
        /// Both the hit rectangle and the drawn bounds; its X and Y follow Position truncated to
        /// whole pixels, and its size is the unscaled touch size times scale.
        /// </summary>
        private Rectangle touchArea;
        /// <summary>
        /// Unscaled touch size in whole pixels; the Size and Scale setters compute the touch width
        /// and height from it.
        /// </summary>
        private Point orgTouchAreaSize;
        public Rectangle TouchArea
        {
            get { return touchArea; }
        }
        private int borderWidth;
        private Color borderColor;
        private Color fillColor;
        private Color touchFillColor;

        private Color titleColor;
        private Color touchTitleColor;
        private string title;
        public string Title
        {
            set
            {
                title = value;
                if (title != null)
                {
                    // The origin is half the unscaled text size and DrawString scales around it,
                    // so the text stays centred whatever fontScale is.
                    titleOrigin = font.MeasureString(title) * 0.5f;
                }
            }
        }
        private Vector2 titleOrigin;
        private SpriteFont font;

        private Vector2 position;
        public Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                // The casts below truncate, so a position of (10.7, 20.2) puts the touch area at
                // (10, 20).
                if (value != position)
                {
                    position = value;
                    touchArea.X = (int)position.X;
                    touchArea.Y = (int)position.Y;
                }
            }
        }
        private Vector2 size;
        public Vector2 Size
        {
            get
            {
                return size;
            }
            set
            {
                // Size is the unscaled size; the current scale is applied on top to the drawn and
                // touch sizes.
                orgSize = value;
                size = orgSize * scale;
                // The touch size is truncated before scaling, so a width of 120.6 at scale 2 gives
                // a touch width of 240 while size.X becomes 241.2.
                orgTouchAreaSize = new Point((int)value.X, (int)value.Y);
                touchArea.Width = (int)(orgTouchAreaSize.X * scale);
                touchArea.Height = (int)(orgTouchAreaSize.Y * scale);
            }
        }
        private Vector2 orgSize;
        private float fontScale;
        public float FontScale
        {
            set
            {
                fontScale = value;
                // Sets both the drawn font size and the base that the Scale setter multiplies.
                orgFontScale = value;
            }
        }
        private float orgFontScale;
        private float scale;
        public float Scale
        {
            get { return scale; }
            set
            {
                // Width and height always come from the unscaled sizes, so repeated scaling does
                // not compound. Scale 1.5 on a 200×80 button gives 300×120.
                if (scale != value)
                {

                    scale = value;
                    // The font grows with the button: a base of 0.8 at scale 1.5 gives 1.2.
                    fontScale = orgFontScale * scale;
                    size = orgSize * scale;
                    touchArea.Width = (int)(orgTouchAreaSize.X * scale);
                    touchArea.Height = (int)(orgTouchAreaSize.Y * scale);
                }
            }
        }

        private Texture2D backTexture;
        private Rectangle backSourceRectangle;

        public Button(string _title, InputState.InputActionName_digital _action, Texture2D _backTexture, Rectangle _backSourceRectangle,
            Color _textColor, Color _touchTextColor, SpriteFont _font)
        {
            title = _title;
            if (title != null)
            {
                // The title is centred with its measured half-size; changing Title later
                // re-measures it.
                titleOrigin = _font.MeasureString(title) * 0.5f;
            }
            scale = 1f;
            // White leaves the texture's own colours unchanged when Draw tints it.
            fillColor = Color.White;
            touchFillColor = Color.White;
            backTexture = _backTexture;
            backSourceRectangle = _backSourceRectangle;
            
            int width = _backSourceRectangle.Width;
            int height = _backSourceRectangle.Height;
            
            // Width and height come from the texture region, so the button starts at the region's
            // pixel size.
            touchArea = new Rectangle(-5000, -5000, width, height);
            orgTouchAreaSize = new Point(width, height);
            position = new Vector2(-5000, -5000);
            size = new Vector2(width, height);
            orgSize = size;

            titleColor = _textColor;
            touchTitleColor = _touchTextColor;

            font = _font;
            // The default text size is 80% of the font's native size.
            this.FontScale = 0.8f;
        }
        public Button(string _title, InputState.InputActionName_digital _action, Texture2D _backTexture, Rectangle _backSourceRectangle, float _scale,
            Color _textColor, Color _touchTextColor, SpriteFont _font)
        {
            title = _title;
            if (title != null)
            {
                titleOrigin = _font.MeasureString(title) * 0.5f;
            }
            // Scale starts at 1 so the Scale setter below sees a change and applies _scale to
            // size, font and touch area.
            scale = 1f;
            fillColor = Color.White;
            touchFillColor = Color.White;
            backTexture = _backTexture;
            backSourceRectangle = _backSourceRectangle;

            int width = _backSourceRectangle.Width;
            int height = _backSourceRectangle.Height;

            touchArea = new Rectangle(-5000, -5000, width, height);
            orgTouchAreaSize = new Point(width, height);
            position = new Vector2(-5000, -5000);
            size = new Vector2(width, height);
            orgSize = size;

            titleColor = _textColor;
            touchTitleColor = _touchTextColor;

            font = _font;
            this.FontScale = 0.8f;
            // Scale is applied after FontScale so the 0.8 base is multiplied too; with _scale 2
            // the font scale becomes 1.6, and a 100×40 region gives a 200×80 button.
            this.Scale = _scale;
        }
        /// <summary>
        /// Passes a null texture and Rectangle.Empty, whose zero width makes Draw use the border
        /// and fill rectangles instead of a texture.
        /// </summary>
        public Button (string _title, InputState.InputActionName_digital _action, int _width, int _height, int _borderWidth, Color _borderColor,
            Color _fillColor, Color _touchFillColor, Color _textColor, Color _touchTextColor, SpriteFont _font) :
            this(_title, _action, null, Rectangle.Empty, _width, _height, _borderWidth, _borderColor, _fillColor, _touchFillColor, _textColor, _touchTextColor, _font)
        { }
        /// <summary>
        /// Chains with border width 0 and a white fill, so the texture region is drawn untinted
        /// when not pressed and tinted by the touch fill colour while pressed.
        /// </summary>
        public Button(string _title, InputState.InputActionName_digital _action, Texture2D _backTexture, Rectangle _backSourceRectangle, int _width, int _height, Color _touchFillColor,
            Color _textColor, Color _touchTextColor, SpriteFont _font) :
            this(_title, _action, _backTexture, _backSourceRectangle, _width, _height, 0, Color.White, Color.White, _touchFillColor, _textColor, _touchTextColor, _font)
        { }
        public Button(string _title, InputState.InputActionName_digital _action, Texture2D _backTexture, Rectangle _backSourceRectangle, int _width, int _height, int _borderWidth, Color _borderColor,
            Color _fillColor, Color _touchFillColor, Color _textColor, Color _touchTextColor, SpriteFont _font)
        {
            scale = 1f;

            title = _title;
            if (title != null)
            {
                titleOrigin = _font.MeasureString(title) * 0.5f;
            }
            // The size comes from the given width and height, not from the source rectangle, which
            // only selects the texture region.
            touchArea = new Rectangle(-5000, -5000, _width, _height);
            orgTouchAreaSize = new Point(_width, _height);
            position = new Vector2(-5000, -5000);
            size = new Vector2(_width, _height);
            orgSize = size;
            borderWidth = _borderWidth;
            borderColor = _borderColor;
            fillColor = _fillColor;
            touchFillColor = _touchFillColor;
            titleColor = _textColor;
            touchTitleColor = _touchTextColor;
            backTexture = _backTexture;
            backSourceRectangle = _backSourceRectangle;

            font = _font;
            this.FontScale = 0.8f;
        }

        public Button(string _title, InputState.InputActionName_digital _action, int _width, int _height, int _borderWidth, Color _borderColor,
            Color _fillColor, Color _touchFillColor, SpriteFont _font)
        {
            scale = 1f;
            // establish label string.
            title = _title;
            if (title != null)
            {
                titleOrigin = _font.MeasureString(title) * 0.5f;
            }

            touchArea = new Rectangle(-5000, -5000, _width, _height);
            orgTouchAreaSize = new Point(_width, _height);
            position = new Vector2(-5000, -5000);
            size = new Vector2(_width, _height);
            orgSize = size;
            borderWidth = _borderWidth;
            borderColor = _borderColor;
            fillColor = _fillColor;
            touchFillColor = _touchFillColor;
            // This overload takes no text colours, so the title is black whether pressed or not.
            titleColor = Color.Black;
            touchTitleColor = Color.Black;

            // establish the type of font and the type size.
            font = _font;
            this.FontScale = 0.8f;
        }

        public void Draw(float alpha, SpriteBatch _spriteBatch)
        {
            // A texture region takes precedence; border and fill colours are used only without
            // one.
            if (backSourceRectangle.Width > 0)
            {
                // The texture region is stretched to the touch area; colours are multiplied by
                // alpha, so an alpha of 0.5 halves every channel, alpha included.
                _spriteBatch.Draw(backTexture, TouchArea, backSourceRectangle, TouchDown ? touchFillColor * alpha : fillColor * alpha);
            }
            else {
                // draw the border.
                if (borderWidth > 0 && borderColor.A != 0)
                {
                    // The border is a filled rectangle larger by borderWidth on each side: a
                    // 200×80 button at (50, 40) with a border width of 3 gives 206×86 at (47, 37).
                    DrawingManager.DrawFilledRectangle(1f, new Rectangle(TouchArea.X - borderWidth, TouchArea.Y - borderWidth, TouchArea.Width + (borderWidth * 2), TouchArea.Height + (borderWidth * 2)), borderColor * alpha, true, _spriteBatch);
                }
                // The fill is skipped when the colour for the current pressed state is fully
                // transparent.
                if ((TouchDown && touchFillColor.A != 0) || (!TouchDown && fillColor.A != 0))
                {
                    DrawingManager.DrawFilledRectangle(1f, TouchArea, TouchDown ? touchFillColor * alpha : fillColor * alpha, true, _spriteBatch);
                }
            }

            if (title != null)
            {
                // Drawn at the centre of the touch area, which with the half-size origin centres
                // the text on the button, scaled by fontScale.
                _spriteBatch.DrawString(font, title, new Vector2(TouchArea.X + TouchArea.Width * 0.5f, TouchArea.Y + TouchArea.Height * 0.5f), TouchDown ? touchTitleColor * alpha : titleColor * alpha, 0f, titleOrigin, fontScale, SpriteEffects.None, 0f);
            }
            // TouchDown only lasts one frame; ButtonsHelper sets it again each frame while the
            // button is held.
            TouchDown = false;
        }
    }
}
