// Stand-in for Android.Webkit (Android host API): a web view that prints what it loads and reports it to its client.
using System;
using Android.Content;

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) { return false; }
        public virtual void OnPageFinished(WebView view, string url) { }
        /// <summary>Never raised here: the stand-in view loads nothing that can fail.</summary>
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
    }

    public enum ClientError
    {
        Unknown = -1
    }

    /// <summary>
    /// Shows no page: LoadUrl prints the URL and, on the game's thread, tells the client the page
    /// finished. A page whose query names a redirect_uri (a web service's dialog, such as a
    /// share) is taken as done by the player: the view then goes to that address with the
    /// post_id the service adds, asking the client first (ShouldOverrideUrlLoading).
    /// </summary>
    public class WebView : Android.Views.View
    {
        WebViewClient client;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();

        public void SetWebViewClient(WebViewClient client) { this.client = client; }

        public void LoadUrl(string url)
        {
            Console.WriteLine("[WebView] " + url);
            Android.App.Application.SynchronizationContext.Post(_ =>
            {
                client?.OnPageFinished(this, url);
                string redirect = RedirectOf(url);
                if (redirect == null) return;
                redirect += (redirect.Contains("?") ? "&" : "?") + "post_id=1";
                Console.WriteLine("[WebView] -> " + redirect);
                if (client == null || !client.ShouldOverrideUrlLoading(this, redirect))
                    client?.OnPageFinished(this, redirect);
            }, null);
        }

        static string RedirectOf(string url)
        {
            int q = url == null ? -1 : url.IndexOf('?');
            if (q < 0) return null;
            foreach (var part in url.Substring(q + 1).Split('&'))
                if (part.StartsWith("redirect_uri=", StringComparison.Ordinal))
                    return Uri.UnescapeDataString(part.Substring("redirect_uri=".Length));
            return null;
        }
    }
}
