/*
 * Holds shared ad state (whether ads show, their height and placement) behind the static Current
 * accessor, and switches ads off once any in-app purchase is owned. UpdateVisibleAds reads the
 * purchase manager's owned flags; Initialize marks the component Active, and InitializeIfNeeded
 * calls it only while Active is still false. The input, resolution and activity lifecycle hooks
 * have empty bodies here.
 */
using System;
using Microsoft.Xna.Framework;

namespace SharedClasses.Helpers.Ads
{
    class AdHelperBase : IGameComponent
    {
        public enum adPos {
            landscapeTopCentered = 0,
            landscapeTopLeft = 1,
            landscapeBottom = 2,
            portrait = 3,
            smallTop = 4,
            smallBottom = 5,
            smallTopLeft = 6,
            none = 7
        }
        /// <summary>
        /// No placement is chosen until something assigns one; none is the last enum value.
        /// </summary>
        public adPos activeAdPos = adPos.none;

        public bool DisplayAds = false;
        public int AdHeight = 0;

        protected static AdHelperBase instance;

        public static AdHelperBase Current
        {
            // Returns the protected static instance field, shared by all subclasses.
            get { return instance; }
        }

        public virtual void UpdateVisibleAds()
        {
            if (!DisplayAds)
            {
                return;
            }
            
            // Stops at the first owned purchase; an empty dictionary leaves ads on.
            bool bought = false;
            foreach (bool iapOwn in GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned.Values)
            {
                if (iapOwn)
                {
                    bought = true;
                    break;
                }
            }
            if (bought)
            {
                // Nothing in this class sets DisplayAds back to true.
                DisplayAds = false;
            }
        }

        public void HandleInput(InputState input)
        {
        }

        public virtual void ResolutionChanged()
        {
        }

        public void MainActivity_OnDestroy()
        {
        }
        public void MainActivity_OnPause()
        {
        }
        public void MainActivity_OnResume()
        {
        }

        #region IGameComponent Members

        public void Initialize()
        {
            Active = true;
        }

        public bool Active;

        public int DrawOrder;

        #endregion

        #region Lazy load helpers
        
        public void InitializeIfNeeded()
        {
            if (!Active)
            {
                Initialize();
            }
        }

        #endregion
    }
}
