/*
 * Android WebViewClient subclass that holds an Activity set through SetActivity for subclasses.
 */
using Android.Graphics;
using Android.Webkit;
using Android.App;

namespace SharedClasses.Social
{
    public class WebViewClientBase : WebViewClient
    {
        protected Activity activity;

        public void SetActivity(Activity _activity)
        {
            activity = _activity;
        }
    }
}
