/*
 * Holds one static JSON text of analytics settings, with build strings, log switches, lists for
 * the game and secret keys, and empty resource and custom dimension lists.
 */
using GameAnalyticsSDK.Net.Setup;

namespace GameAnalyticsSDK
{
    public static class GA_Config
    {
        public static string Json =
            "{\"ResourceItemTypes\":[], \"GameKey\":[\"\", \"YOUR_GAME_KEY\"], \"VerboseLog\":\"False\", " + 
            "\"Build\":[\"1.0\", \"1.6.9\"], \"ResourceCurrencies\":[], \"CustomDimensions02\":[], \"InfoLog\":\"True\", " + 
            "\"CustomDimensions01\":[], \"SecretKey\":[\"\", \"YOUR_SECRET_KEY\"], \"CustomDimensions03\":[]}";
    }
}
