/*
 * An Android activity that shows one web page in a WebView with JavaScript enabled. The URL and an
 * optional client are held in static fields, so Init must set them before the activity starts.
 * OnDestroy disposes the client and clears both fields, so each later launch needs a fresh Init.
 */
using Android.App;
using Android.Content;
using Android.Webkit;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using com.minetix.tkarapuzzles;

namespace com.minetix.tkarapuzzles
{
    public class WebBrowserActivity : Activity
    {
        static string url;
        static SharedClasses.Social.WebViewClientBase webviewclient;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(2130903041);
            WebView webview = FindViewById<WebView>(2131230723);

            webview.Settings.JavaScriptEnabled = true;
            
            // Without a client, the page loads with the WebView's default handling; with one, the
            // client is first bound to this activity.
            if(webviewclient != null)
            {
                webviewclient.SetActivity(this);
                webview.SetWebViewClient(webviewclient);
            }
            
            webview.LoadUrl(url);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (webviewclient != null)
                webviewclient.Dispose();
            
            // These are reset even when the client was null, so no state carries over to the next
            // launch.
            webviewclient = null;
            url = null;
        }

        public static void Init(string _url, SharedClasses.Social.WebViewClientBase _client)
        {
            webviewclient = _client;
            url = _url;
        }
    }
}
