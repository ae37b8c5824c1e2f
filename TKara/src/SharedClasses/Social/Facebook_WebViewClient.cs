using Android.Webkit;

namespace SharedClasses.Social
{
    /// <summary>
    /// Watches the Facebook dialog in WebBrowserActivity: every page that finishes loading goes to
    /// SocialHelperBase.facebook_WebviewNavigated (which knows the dialog's end page), a load error
    /// to facebook_WebviewError. Unload closes the activity; the client then reports nothing more.
    /// </summary>
    public class Facebook_WebViewClient : WebViewClientBase
    {
        private bool unloaded = false;

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            if (!unloaded)
                SocialHelperBase.Instance.facebook_WebviewNavigated(SocialHelperBase.SocialNetworkType.Facebook, url);
        }

        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
            base.OnReceivedError(view, errorCode, description, failingUrl);
            if (!unloaded)
                SocialHelperBase.Instance.facebook_WebviewError();
        }

        public void Unload()
        {
            unloaded = true;
            if (activity != null)
            {
                activity.Finish();
                activity = null;
            }
        }
    }
}
