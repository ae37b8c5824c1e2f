/*
 * A month-info pivot holds a single dark tile item. Each frame the item reads
 * GameSettings.Global.DC_CurrentMonth and writes four stat lines, or draws centred loading text
 * while that object is null. The item reads the global every draw, so the stats appear as soon as
 * the month data exists, with no refresh call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SolneRix;
using SolneRix.MinetixGamesServiceReference;
using SharedClasses;
using SharedClasses.PivotMenuSystem;

namespace TKara
{
    class DC_MonthInfoPivotItem : PivotMenuItem
    {
        /// <summary>
        /// The item has no name and uses the 310x150 dark menu tile as its background.
        /// </summary>
        public DC_MonthInfoPivotItem(string _name, PivotCategory _motherPivot)
            : base(_name, _motherPivot, null, GameSettings.Global.MenuMaterial.GetTileByName("menutile_310x150_dark").SourceRectangle)
        {
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
 	        base.Draw(_spriteBatch, _position, _alpha, _selected);

            // Stat text is drawn at 80% of the menu scale.
            float scale = GameSettings.Global.MenuScale * 0.8f;
            Vector2 pos = _position;

            if (GameSettings.Global.DC_CurrentMonth != null)
            {
                // The first line starts 15 across and 30 down, and each later line is 25 lower. At
                // MenuScale 1 the rows sit at Y offsets 30, 55, 80 and 105.
                pos.X += 15.0f * GameSettings.Global.MenuScale;
                pos.Y += 30.0f * GameSettings.Global.MenuScale;

                string text = GameSettings.Global.DC_CurrentMonth.MonthString;
                // A null string is skipped, but the position still advances, so each stat keeps
                // its own row.
                if (text != null)
                    _spriteBatch.DrawString(TeakGame.screenManager.Font, text, pos, Color.White * _alpha, 0.0f, new Vector2(0.0f, TeakGame.screenManager.Font.MeasureString(text).Y * 0.5f), scale, SpriteEffects.None, 0.32f);

                pos.Y += 25.0f * GameSettings.Global.MenuScale;
                text = GameSettings.Global.DC_CurrentMonth.DayLeftString;
                if (text != null)
                    _spriteBatch.DrawString(TeakGame.screenManager.Font, text, pos, Color.White * _alpha, 0.0f, new Vector2(0.0f, TeakGame.screenManager.Font.MeasureString(text).Y * 0.5f), scale, SpriteEffects.None, 0.32f);

                pos.Y += 25.0f * GameSettings.Global.MenuScale;
                text = GameSettings.Global.DC_CurrentMonth.ChallangesMadeString;
                if (text != null)
                    _spriteBatch.DrawString(TeakGame.screenManager.Font, text, pos, Color.White * _alpha, 0.0f, new Vector2(0.0f, TeakGame.screenManager.Font.MeasureString(text).Y * 0.5f), scale, SpriteEffects.None, 0.32f);

                pos.Y += 25.0f * GameSettings.Global.MenuScale;
                text = GameSettings.Global.DC_CurrentMonth.StarCoinsEarnedString;
                if (text != null)
                    _spriteBatch.DrawString(TeakGame.screenManager.Font, text, pos, Color.White * _alpha, 0.0f, new Vector2(0.0f, TeakGame.screenManager.Font.MeasureString(text).Y * 0.5f), scale, SpriteEffects.None, 0.32f);
            }
            else
            {
                string loadingTxt = StringsBase.Get("com_loading");
                // The loading text is centred past the item, at the item width plus half the
                // spacing and half the item height. Example: size 310x150, spacing 20 and scale 1
                // give an offset of (320, 75).
                pos.X += (motherPivot.MenuItemSize.X + motherPivot.MenuItemSpacing.X * 0.5f) * GameSettings.Global.MenuScale;
                pos.Y += motherPivot.MenuItemSize.Y * 0.5f * GameSettings.Global.MenuScale;
                _spriteBatch.DrawString(TeakGame.screenManager.Font, loadingTxt, pos, Color.White * _alpha, 0.0f, TeakGame.screenManager.Font.MeasureString(loadingTxt) * 0.5f, GameSettings.Global.MenuScale, SpriteEffects.None, 0.32f);
            }
        }
    }

    class DC_MonthInfoPivot : PivotCategory
    {
        public DC_MonthInfoPivot(string _name, PivotMenuScreen _motherScreen)
            : base(_name, _motherScreen)
        {
            AddMenuItem(new DC_MonthInfoPivotItem(null, this));
            // maxColumns is set to 2 after the item is added.
            maxColumns = 2;
        }
    }
}
