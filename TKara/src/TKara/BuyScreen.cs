/*
 * Builds a pivot-menu screen of purchase columns. Given the length value, it adds one BuyPivot
 * column for the puzzle pack and one for each purchase type that some campaign planet is sold as;
 * given any other type, it adds just that one column. The scroll direction follows the global
 * vertical-menu setting. When a GameplayScreen is already in the screen manager, Draw dims the
 * back buffer under the pivots.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using SharedClasses;
using SharedClasses.Helpers.Ads;

using Xamarin;

namespace TKara
{
    internal class BuyScreen : PivotMenuScreen
    {
        bool drawBackColor;

        public BuyScreen(InAppPurchaseType _inAppPurchase)
            : base()
        {
            // Ad visibility is refreshed as the screen opens. The call is skipped when no ad
            // helper exists.
            if (AdHelperBase.Current != null)
                AdHelperBase.Current.UpdateVisibleAds();

            // Length stands for "all offers". The puzzle pack and every pack a planet is sold as
            // get their own column.
            if (_inAppPurchase == InAppPurchaseType.length)
            {
                for (int i = 0; i < (int)InAppPurchaseType.length; i++)
                {
                    // Types that are neither Puzzle1 nor any planet's inAppPurchaseType are
                    // skipped, so the columns follow enum order.
                    if (i != (int)InAppPurchaseType.Puzzle1 && !System.Array.Exists(GameSettings.Global.CampaignPlanets, p => p.inAppPurchaseType == i))
                        continue;

                    categories.Add(new PivotMenuSystem.BuyPivot(this, (InAppPurchaseType)i));
                }
            }
            else
            {
                categories.Add(new PivotMenuSystem.BuyPivot(this, _inAppPurchase));
            }

            DisplayBackBtn = true;
            // Called here so scrollDirection is set before content loads.
            ResolutionChanged();
            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            EnabledGestures = GestureType.Tap | GestureType.Hold;
        }

        public override void LoadContent()
        {
            if (screenManager.ContainsScreen(typeof(GameplayScreen)))
            {
                // This flag is fixed at load time and is not re-checked later.
                drawBackColor = true;
            }

            base.LoadContent();
        }

        public override void ResolutionChanged()
        {
            if (GameSettings.Global.UseVerticalMenu)
                scrollDirection = ScrollDirection.Vertical;
            else
                scrollDirection = ScrollDirection.Horizontal;

            base.ResolutionChanged();
        }

        public override void HandleInput(InputState input)
        {

            base.HandleInput(input);
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        protected override void OnCancel()
        {
            // ExitScreen runs before the base cancel handling.
            this.ExitScreen();
            base.OnCancel();
        }

        public override void Draw(float elapsedTime)
        {
            if (drawBackColor)
            {
                // The dim strength grows with the transition. At full TransitionAlpha it is 0.7.
                screenManager.FadeBackBufferToBlack(TransitionAlpha * 0.7f);
            }

            base.Draw(elapsedTime);
        }
    }
}
