/*
 * Supplies the game-specific values for FullAdScreenBase's in-house ad. No local texture or link
 * is given, since both return null. The title is the localized "remove ads" text, and the title
 * and loading scales come from the global settings. Clicking the ad opens the purchase screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FloodedRenderEngine.Helpers;
using SharedClasses;

namespace TKara
{
    class FullAdScreen : FullAdScreenBase
    {
        protected override Texture2D inhouse_getlocaltexture()
        {
            return null; 
        }
        protected override string inhouse_getlocaltitle()
        {
            return StringsBase.Get("buy_removeads");
        }

        protected override float inhouse_title_scale
        {
            get
            {
                return GameSettings.Global.MenuScale;
            }
        }

        protected override string inhouse_url
        {
            get
            {
                return null;
            }
        }

        protected override float loadingScale
        {
            get
            {
                return GameSettings.Global.Scale;
            }
        }

        protected override void inhouse_clicked()
        {
            // The check stops repeated clicks from stacking more than one BuyScreen.
            if (TeakGame.screenManager.ContainsScreen(typeof(BuyScreen)) == false)
            {
                TeakGame.screenManager.AddScreen(new BuyScreen(InAppPurchaseType.length), true);
            }
        }

    }
}
