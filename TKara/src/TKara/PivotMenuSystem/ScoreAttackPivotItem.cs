/*
 * Draws a score-attack menu tile. The constructor splits the name, keeps the required icon
 * rectangle and the social points threshold, looks up the social points icon, then lays out text
 * through ResolutionChanged. Draw puts the title, the small social points icon and the second text
 * on one baseline near the tile's bottom-left, and DrawOnBackground draws the large icon centered
 * on the tile, tinted by the player's points. Every offset and scale is multiplied by MenuScale,
 * so ResolutionChanged must run again after the scale changes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using SharedClasses;
using SharedClasses.PivotMenuSystem;


namespace TKara.PivotMenuSystem
{
    /// <summary>
    /// Score-attack tile. Its name is "title|moves text" split on '|', with a social points icon
    /// between the two parts.
    /// </summary>
    class ScoreAttackPivotItem : PivotMenuItem_BotLine
    {
        /// <summary>
        /// Points the player needs, compared with GameSettings.Global.SocialPoints in
        /// DrawOnBackground.
        /// </summary>
        private int limitedMoves_socialPoints = 0;

        private Rectangle sp_ico_srcRec;

        private Rectangle icon_Rectangle;

        private string[] strings;
        private Vector2 textSize;
        public ScoreAttackPivotItem(string _name, PivotCategory _motherPivot, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle, int _limitedMoves_socialPoints)
            : base(null, _motherPivot, null, _backSourceRectangle)
        {
            // A name without '|' gives a one-element array, so only the title and the icon are
            // drawn.
            strings = _name.Split('|');
            limitedMoves_socialPoints = _limitedMoves_socialPoints;

            // The icon rectangle is required, and a null value throws here.
            icon_Rectangle = _sourceRectangle.Value;

            sp_ico_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("sp_ico").SourceRectangle;

            draw_botLine_PlayIco = false;

            // Runs after strings is set, because ResolutionChanged skips the text layout while
            // strings is null.
            ResolutionChanged();
        }

        public override void ResolutionChanged()
        {
            // The tile's center, used as the icon position with the icon's own center as origin.
            textureOffset = new Vector2(backSourceRectangle.Width * 0.5f, backSourceRectangle.Height * 0.5f) * GameSettings.Global.MenuScale;


            if (strings != null)
            {
                // Kept unscaled; Draw multiplies it by nameScale to find where the title ends.
                textSize = PivotCategory.font.MeasureString(strings[0]);
                // Only the height is kept, so the title's bottom-left corner sits at textOffset.
                textPivot = textSize * new Vector2(0, 1);

                // For example, with a width of 200, a margin of 10 and a 450-wide title, the fit
                // is 180 / 450 = 0.4, which is used if tileFontScale is larger.
                textOffset = new Vector2(PivotCategory.tileTextOffset.X, backSourceRectangle.Height - PivotCategory.tileTextOffset.Y) * GameSettings.Global.MenuScale;
                // The title shrinks to fit the tile width inside the side margins, but is never
                // scaled above tileFontScale.
                nameScale = Math.Min(PivotCategory.tileFontScale, (backSourceRectangle.Width - (PivotCategory.tileTextOffset.X * 2)) / textSize.X) * GameSettings.Global.MenuScale;
            }

            base.ResolutionChanged();
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _alpha, _selected);

            Color col = PivotCategory.tileFontColor * _alpha;

            if (strings != null && strings.Length > 0)
            {
                if (strings[0] != null)
                {
                    _spriteBatch.DrawString(PivotCategory.font, strings[0], _position + textOffset, col, 0, textPivot, nameScale, SpriteEffects.None, 0.1f);
                }

                // The icon and the second text follow directly after the scaled title.
                Vector2 startMovesPosition = new Vector2(_position.X + textOffset.X + textSize.X * nameScale, _position.Y + textOffset.Y);

                // The icon is drawn 1.6 times as large as the title text.
                float sp_ico_scale = nameScale * 1.6f;
                // Moved up by half the scaled title height and drawn with a vertical-center
                // origin, so the icon centers on the middle of the text line.
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, startMovesPosition - new Vector2(0, textSize.Y * 0.5f * nameScale), sp_ico_srcRec, Color.White * _alpha, 0, new Vector2(0, sp_ico_srcRec.Height * 0.5f), sp_ico_scale, SpriteEffects.None, 0.2f);

                if (strings.Length > 1 && strings[1] != null)
                {
                    // This starts after the icon's scaled width and reuses the title's pivot, so
                    // both texts share one baseline.
                    _spriteBatch.DrawString(PivotCategory.font, strings[1], startMovesPosition + new Vector2(sp_ico_srcRec.Width * sp_ico_scale, 0), col, 0, textPivot, nameScale, SpriteEffects.None, 0.1f);
                }
            }
        }
        protected override void DrawOnBackground(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            base.DrawOnBackground(_spriteBatch, _position, _alpha, _selected);

            // The icon keeps the plain menu scale and is not fitted to the tile.
            float lastScale = GameSettings.Global.MenuScale;

            Vector2 originOnTexture = new Vector2((float)icon_Rectangle.Width * 0.5f, (float)icon_Rectangle.Height * 0.5f);

            // The icon is greyed and faded while the player has fewer social points than the score
            // attack needs.
            Color sp_usedCol = GameSettings.Global.SocialPoints < limitedMoves_socialPoints ? (new Color(150, 150, 150) * _alpha * 0.7f) : Color.White * _alpha;

            _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, _position + textureOffset, icon_Rectangle, sp_usedCol, 0, originOnTexture, lastScale, SpriteEffects.None, 0.3f);
        }
    }
}
