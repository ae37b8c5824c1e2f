// Stand-in for Xamarin.Insights (crash reporting): nothing is reported from here.
namespace Xamarin
{
    public static class Insights
    {
        /// <summary>Does nothing: no reports are sent.</summary>
        public static void Initialize(string apiKey, Android.Content.Context appContext, bool blockOnStartupCrashes)
        {
        }
    }
}
