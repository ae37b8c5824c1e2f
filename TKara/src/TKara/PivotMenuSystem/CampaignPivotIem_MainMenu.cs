/*
 * Shows a bottom-line menu item for the campaign and picture puzzle tiles. It gives the base no
 * separate texture, and its Draw only calls the base.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SharedClasses.PivotMenuSystem;

namespace TKara.PivotMenuSystem
{
    class CampaignPivotIem_MainMenu : PivotMenuItem_BotLine
    {
    // Methods

        public CampaignPivotIem_MainMenu(GameMode _gamemode, string _name, PivotCategory _motherPivot, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle)
            : base(_name, _motherPivot, null, _sourceRectangle, _backSourceRectangle)
        {
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _alpha, _selected);
        }
    }
}
