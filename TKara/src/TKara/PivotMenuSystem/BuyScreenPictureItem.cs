/*
 * Draws a menu tile with no label: a background tile from the menu sheet turned a quarter turn,
 * with a picture texture drawn on top. Because of that turn, ResolutionChanged reads the back
 * rectangle's height as its width and its width as its height. Draw blends toward grey as
 * selectionAlpha rises and clears any pending press without acting on it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using SharedClasses.PivotMenuSystem;

namespace TKara.PivotMenuSystem
{
    class BuyScreenPictureItem : PivotMenuItem
    {
    // Methods

        public BuyScreenPictureItem(PivotCategory _motherPivot, Texture2D _texture, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle)
            : base(null, _motherPivot, _texture, _sourceRectangle, _backSourceRectangle)
        {
        }

        public override void ResolutionChanged()
        {
            base.ResolutionChanged();

            if (sourceRectangle.HasValue)
            {
                // Centres the picture in the turned back tile. For example, a back 200 wide and
                // 100 high gives an offset of (50, 100) before scaling.
                textureOffset = new Vector2(backSourceRectangle.Height * 0.5f, backSourceRectangle.Width * 0.5f) * GameSettings.Global.MenuScale;
            }
            // Grid size in cells, with width and height swapped for the turn. The integer cast
            // truncates, so a back 300 high with an item size of 100 gives a width of 3.
            Width = (int)((float)backSourceRectangle.Height / motherPivot.MenuItemSize.X);
            Height = (int)((float)backSourceRectangle.Width / motherPivot.MenuItemSize.Y);
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            lastDrawPosition = _position;

            Color _color = Color.White * _alpha;

            if (selectionAlpha > 0f)
            {
                _color = Color.Lerp(Color.White, new Color(100, 100, 100), selectionAlpha) * _alpha;
            }

            if (isPressed)
            {
                isPressed = false;
            }

            // An origin at the source's bottom-left, turned by PiOver2, puts the turned tile's
            // top-left corner at _position.
            _spriteBatch.Draw(
                GameSettings.Global.MenuMaterial.Texture,
                _position,
                backSourceRectangle,
                _color,
                MathHelper.PiOver2,
                new Vector2(0, backSourceRectangle.Height),
                GameSettings.Global.MenuScale,
                SpriteEffects.None,
                0.4f);

            // The picture uses a smaller layer depth (0.3) than the back (0.4).
            _spriteBatch.Draw(
                texture,
                _position + textureOffset,
                sourceRectangle,
                _color,
                0f,
                texturePivot,
                GameSettings.Global.MenuScale,
                SpriteEffects.None,
                0.3f);
        }
    }
}
