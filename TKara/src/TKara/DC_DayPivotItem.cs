/*
 * Draws one challenge as a pivot menu tile. The constructor copies the challenge data, turns its
 * color into a translucent overlay and its points into text, and looks up the four icon source
 * rectangles once. Draw renders the base tile first, then adds the play or done icon at the
 * centre, a small challenge icon with the points text beside it, and a tinted difficulty marker
 * near the top-left corner. Apart from the shared texture, Draw does no tile lookups.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses.PivotMenuSystem;

namespace TKara
{
    /// <summary>
    /// List tile for one challenge: tinted with the challenge color, showing play/done, points and
    /// difficulty.
    /// </summary>
    class DC_DayPivotItem : PivotMenuItem_BotLine
    {
        /// <summary>
        /// Draw reads isCompleted from this field on every frame, so a change to it shows on the
        /// next draw. Points, color and difficulty are read only in the constructor.
        /// </summary>
        public SolneRix.MinetixGamesServiceReference.DC_ChallengeData ChallangeData;

        private Rectangle ico_done_srcRec;
        private Rectangle dc_ico_srcRec;
        private Rectangle ico_play_srcRec;
        private Rectangle ico_difficulty_srcRec;
        private Color ico_difficulty_tint;

        private string pointsString;

        public DC_DayPivotItem(string _name, PivotCategory _motherPivot, SolneRix.MinetixGamesServiceReference.DC_ChallengeData _challangeData)
            : base(_name, _motherPivot, null, PivotCategory.menuTile_310x150SourceRectangle)
        {
            ChallangeData = _challangeData;
            // The color array is read as RGB from indices 0 to 2, so when present it needs at
            // least three entries.
            if (_challangeData.color != null)
            {
                use_overlayColor = true;
                // Multiplying an XNA Color by 0.4 scales all four channels, alpha included, so
                // (200,100,0) becomes (80,40,0,102).
                overlayColor = new Color((int)_challangeData.color[0], (int)_challangeData.color[1], (int)_challangeData.color[2]) * 0.4f;
            }

            // Built once, so 12 points shows as "x12" and later changes to points are not shown.
            pointsString = string.Format("x{0}", ChallangeData.points);
            ico_difficulty_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("ico_difficulty").SourceRectangle;
            ico_done_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("ico_done").SourceRectangle;
            ico_play_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("ico_play").SourceRectangle;
            dc_ico_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("dc_ico").SourceRectangle;
            // Difficulty 0 is green and 1 is yellow; any other value, including out-of-range ones,
            // is orange.
            ico_difficulty_tint = (_challangeData.difficulty == 0) ? new Color(125, 214, 38) : (_challangeData.difficulty == 1) ? new Color(206, 213, 37) : new Color(215, 118, 37);
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            float scale = GameSettings.Global.MenuScale;
            base.Draw(_spriteBatch, _position, _alpha, _selected);

            // Draw play/done ico
            Rectangle iconRec = (ChallangeData.isCompleted) ? ico_done_srcRec : ico_play_srcRec;
            // The done icon sits slightly higher (0.4 of the tile height) than the play icon
            // (0.45).
            float iconY = _position.Y + motherPivot.MenuItemSize.Y * ((ChallangeData.isCompleted) ? 0.4f : 0.45f) * scale;
            // The origin at half the source size centres the icon on the tile's horizontal middle.
            _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(_position.X + motherPivot.MenuItemSize.X * 0.5f * scale, iconY), new Rectangle?(iconRec), Color.White * _alpha, 0.0f, new Vector2(iconRec.Width * 0.5f, iconRec.Height * 0.5f), scale, SpriteEffects.None, 0.37f);

            // The challenge icon is drawn at 1/1.6 = 0.625 of the menu scale.
            float view_icoScale = scale * (1.0f / 1.600f);

            _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(_position.X + motherPivot.MenuItemSize.X * 1.3f * scale, _position.Y + motherPivot.MenuItemSize.Y * 0.45f * scale), new Rectangle?(dc_ico_srcRec), Color.White * _alpha, 0.0f, new Vector2(dc_ico_srcRec.Width * 0.5f, dc_ico_srcRec.Height * 0.5f), view_icoScale, SpriteEffects.None, 0.37f);
            // The text starts 0.25 item widths right of the icon centre. The origin at half its
            // measured height centres it vertically, and it is drawn at 0.55 of the menu scale.
            _spriteBatch.DrawString(TeakGame.screenManager.FontBold, pointsString, new Vector2(_position.X + motherPivot.MenuItemSize.X * 1.55f * scale, _position.Y + motherPivot.MenuItemSize.Y * 0.45f * scale), Color.Black * _alpha, 0.0f, new Vector2(0.0f, TeakGame.screenManager.FontBold.MeasureString(pointsString).Y * 0.5f), scale * 0.55f, SpriteEffects.None, 0.36f);

            // Draw difficulty
            _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(_position.X + 17.0f * scale, _position.Y + 17.0f * scale), new Rectangle?(ico_difficulty_srcRec), ico_difficulty_tint * _alpha, 0.0f, new Vector2(ico_difficulty_srcRec.Width * 0.5f, ico_difficulty_srcRec.Height * 0.5f), scale, SpriteEffects.None, 0.36f);
        }
    }
}
