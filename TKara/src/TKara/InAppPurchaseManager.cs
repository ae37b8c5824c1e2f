/*
 * Provides the store settings that InAppPurchaseManagerBase asks for: a key that Security.Unify
 * assembles from four string parts and an index array, and the list of product SKU names.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Xamarin.InAppBilling;
using Xamarin.InAppBilling.Utilities;
using FloodedRenderEngine.Helpers;
using SharedClasses;

namespace TKara
{
    class InAppPurchaseManager : InAppPurchaseManagerBase
    {

        protected override string gpskey
        {
            get
            {
                return Security.Unify(new string[] { "LICENSE_KEY_PART_2", "LICENSE_KEY_PART_4", "LICENSE_KEY_PART_3", "LICENSE_KEY_PART_1" }, new int[] { 3, 0, 2, 1 });
            }
        }

        protected override List<string> GetSKUList()
        {
            List < string> list = new List<string>();
            // SKU names are the enum names of InAppPurchaseType values 0 to 4 with value 1
            // skipped, giving four entries: values 0, 2, 3 and 4.
            for (int i = 0; i < 5; i++)
            {
                if (i != 1)
                {
                    list.Add(((InAppPurchaseType)i).ToString());
                }
            }
            return list;
        }
        
        protected override void RefreshIncludedInAppPurchases()
        {
        }
    }
}
