/*
 * Keeps one shared ad helper: Initialize fills the inherited instance with a new AdHelper on its
 * first call only.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using FlexibleGameAds.Enums;

using SharedClasses.Helpers.Ads;

namespace TKara.Helpers.Ads
{
    class AdHelper : AdHelperBase
    {
        public static void Initialize(Game _game)
        {
            // Later calls find the instance set and change nothing, so calling Initialize more
            // than once is harmless.
            if (instance==null)
            {
                instance = new AdHelper();
            }
        }
    }
}
