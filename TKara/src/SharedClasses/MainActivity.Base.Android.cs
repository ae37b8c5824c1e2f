/*
 * Forwards Android activity lifecycle callbacks to the game's purchase, service and ad helpers,
 * checking each for null so a missing helper is skipped.
 */
using SharedClasses;
using Android.App;
using Android.OS;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using FloodedHelperEngine;
using SharedClasses.Helpers.Ads;

using Android.Graphics;

using Microsoft.Xna.Framework.Graphics;

namespace SharedClasses
{
    public abstract class MainActivityBase : AndroidGameActivity
    {
        /// <summary>
        /// Each activity result is offered to the purchase manager and then the service manager
        /// before the base activity handles it.
        /// </summary>
        protected override void OnActivityResult(int requestCode, global::Android.App.Result resultCode, global::Android.Content.Intent data)
        {
            if (GameSettings.Global != null && GameSettings.Global.InAppPurchaseManager != null)
            {
                GameSettings.Global.InAppPurchaseManager.MainActivityActivityResult(requestCode, resultCode, data);
            }

            if (GameSettings.Global != null && GameSettings.Global.ServiceManager != null)
            {
                GameSettings.Global.ServiceManager.MainActivityActivityResult(requestCode, resultCode, data);
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnDestroy()
        {
            // The helpers are released before the base activity tears down.
            if (GameSettings.Global != null && GameSettings.Global.InAppPurchaseManager != null)
            {
                GameSettings.Global.InAppPurchaseManager.MainActivityOnDestroy();
            }

            if (AdHelperBase.Current != null)
            {
                AdHelperBase.Current.MainActivity_OnDestroy();
            }

            base.OnDestroy();
        }

        protected override void OnPause()
        {
            // On pause and resume the base activity runs first, and then the ad helper follows the
            // activity's state.
            base.OnPause();

            if (AdHelperBase.Current != null)
            {
                AdHelperBase.Current.MainActivity_OnPause();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (AdHelperBase.Current != null)
            {
                AdHelperBase.Current.MainActivity_OnResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
        }
    }
}
