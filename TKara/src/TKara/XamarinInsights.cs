/*
 * Holds the analytics API key as a string constant.
 */
namespace TKara
{
    class XamarinInsights
    {
        public const string ApiKey = "YOUR_INSIGHTS_API_KEY";
    }
}
