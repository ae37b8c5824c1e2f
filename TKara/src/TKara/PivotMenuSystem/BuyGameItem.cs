/*
 * Shows a menu item for buying the game that adds nothing to PivotMenuItem and passes every
 * constructor argument through.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SharedClasses.PivotMenuSystem;

namespace TKara.PivotMenuSystem
{ 
    class BuyGameItem : PivotMenuItem
    {
    // Methods

        public BuyGameItem(string _name, PivotCategory _motherPivot, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle)
            : base(_name, _motherPivot, _sourceRectangle, _backSourceRectangle)
        {
        }
    }
}
