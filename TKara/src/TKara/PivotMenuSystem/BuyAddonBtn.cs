/*
 * Shows a menu button for buying an in-app add-on. It shows a pay icon until the global purchase
 * manager reports the matching purchase as owned. Then it swaps to a create icon and drops its
 * label. A purchase counts as owned only when the owned table holds its key with a true value.
 * While any purchase is in progress, the label is drawn as "..." for that frame and then put back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses.PivotMenuSystem;

namespace TKara.PivotMenuSystem
{
    class BuyAddonBtn : PivotMenuItem
    {
    // Members

        private bool hasDoneTexture;
        private InAppPurchaseType purchaseType;
        /// <summary>
        /// Set only in the constructor, and only for planet packs 2 to 4, where owning planet pack
        /// 1 counts as owning this one. It stays false for every other type.
        /// </summary>
        private bool isPlanetAndOwnsCampaignPack1;
        
    // Methods

        public BuyAddonBtn(string _name, PivotCategory _motherPivot, Rectangle _backSourceRectangle, InAppPurchaseType _purchaseType)
            : base(_name, _motherPivot, GameSettings.Global.MenuMaterial.GetTileByName("menuico_pay").SourceRectangle, _backSourceRectangle)
        {
            purchaseType = _purchaseType;

            hasDoneTexture = false;

            if (purchaseType>=InAppPurchaseType.Planets_Pack2 && purchaseType <= InAppPurchaseType.Planets_Pack4)
            {
                isPlanetAndOwnsCampaignPack1 = GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey((int)InAppPurchaseType.Planets_Pack1) && GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned[(int)InAppPurchaseType.Planets_Pack1];
            }
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            if (!hasDoneTexture)
            {
                // Ownership is read again on each draw, so a purchase finished after the button
                // was built still switches the icon.
                if ((isPlanetAndOwnsCampaignPack1) || (GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey((int)purchaseType) && GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned[(int)purchaseType]))
                {
                    sourceRectangle = GameSettings.Global.MenuMaterial.GetTileByName("menuico_create").SourceRectangle;
                    hasDoneTexture = false;
                    name = null;
                    // Re-runs the layout so the base picks up the new icon and the null name.
                    ResolutionChanged();
                }
            }

            if (GameSettings.Global.InAppPurchaseManager.IsPurchasing)
            {
                // The real name is restored right after drawing, so "..." never outlives the
                // purchase.
                string _oldName = name;
                name = "...";
                base.Draw(_spriteBatch, _position, _alpha, _selected);
                name = _oldName;
            }
            else
            {
                base.Draw(_spriteBatch, _position, _alpha, _selected);
            }
        }
    }
}
