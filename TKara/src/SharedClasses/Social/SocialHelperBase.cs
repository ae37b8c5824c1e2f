/*
 * Runs the game's Facebook and Twitter sharing through one lazily created singleton. Init prepares
 * a network, Share starts a post, and the outcome comes back through SocialHelperCompleted_Event.
 * Facebook posts open a feed dialog in an in-app web view, whose navigations are fed back through
 * facebook_WebviewNavigated or facebook_WebviewError. Twitter posts go through the Xamarin.Social
 * share UI and its callback. isPostingWithNetwork holds the network of the post in flight and is
 * set back to length when a result is reported. Init must run for Twitter before Share, because
 * the Twitter path uses the TwitterService it creates; otherwise the post is reported as failed.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;
using System.Net;
using Android.Content;
using Xamarin.Social;
using Xamarin.Social.Services;
using com.minetix.tkarapuzzles;

namespace SharedClasses.Social {
	public class SocialHelperBase
	{
		/// <summary>
		/// length is not a network: it sizes network_initialized and marks "no post in progress" in
		/// isPostingWithNetwork.
		/// </summary>
		public enum SocialNetworkType {
			Facebook = 0,
			Twitter,
			length
		}

		private static SocialHelperBase instance = null;
		public static bool HasInstance { get { return instance != null; } }
		/// <summary>
		/// Created on first access and never replaced; HasInstance lets callers check for it
		/// without creating it.
		/// </summary>
		public static SocialHelperBase Instance { get { if (instance == null) { instance = new SocialHelperBase(); } return instance; } }
		

		/// <summary>
		/// One flag per network, indexed by the enum value, so Init does its setup at most once per
		/// network.
		/// </summary>
		private bool[] network_initialized;
		public event SocialHelperCompleted_EventHandler SocialHelperCompleted_Event;
		private SocialNetworkType isPostingWithNetwork = SocialNetworkType.length;
		public SocialNetworkType IsPostingWithNetwork { get { return isPostingWithNetwork; } }
		public const int requestcode_XAMARINSOCIALSHARE        = 42;

		private TwitterService twitter = null;
		private Facebook_WebViewClient webviewclient = null;
		/// <summary>
		/// Path fragment that marks the end of the Facebook dialog; Share sets it before the web
		/// view opens, and facebook_WebviewNavigated checks it.
		/// </summary>
		private string webview_testpath; // "login_success.html"


		private SocialHelperBase() {
			isPostingWithNetwork = SocialNetworkType.length;
			network_initialized = new bool[(int)SocialNetworkType.length];
			for (int i = 0; i < network_initialized.Length; i++) {
				network_initialized[i] = false;
			}
		}

		/// <summary>
		/// Facebook needs no setup here, only the flag; Twitter builds its service from the game
		/// settings. A second call for a network already flagged does nothing.
		/// </summary>
		public void Init(SocialNetworkType _network) {
			if (!network_initialized[(int)_network]) {
				switch (_network) {
					case SocialNetworkType.Facebook:
						network_initialized[(int)_network] = true;
						break;
					case SocialNetworkType.Twitter:
						twitter = new TwitterService()
						{
							ConsumerKey = GameSettings.Global.twitter_Key(),
							ConsumerSecret = GameSettings.Global.twitter_Secret(),
							CallbackUrl = new Uri(GameSettings.Global.twitter_CallbackUrl())
						};
						network_initialized[(int)_network] = true;
						break;
				}
			}
		}

		/// <summary>
		/// Records the network first so IsPostingWithNetwork shows a post in progress. Any
		/// exception while starting the post resets it, raises the event with success false and,
		/// for Facebook, closes the web view.
		/// </summary>
		public void Share(SocialNetworkType _network, string _text, string _linkname, string _link, string _imagepath, string _imageurl) {
			isPostingWithNetwork = _network;

			try {
				switch (_network) {
					case SocialNetworkType.Facebook:
						// Encoding keeps spaces or ampersands in these values from breaking the
						// query string; _imageurl is inserted as given.
						_text = System.Net.WebUtility.UrlEncode(_text);
						_link = System.Net.WebUtility.UrlEncode(_link);
						_linkname = System.Net.WebUtility.UrlEncode(_linkname);

						string caption = "";
						string to = "";
						string redirect_uri = "https://www.facebook.com/connect/login_success.html";
						webview_testpath = "login_success.html";

						// Placeholders follow argument position, so redirect_uri is {7} though it
						// is listed last; to and caption are sent empty.
						string url = string.Format("https://facebook.com/dialog/feed?display=popup&app_id={0}&redirect_uri={7}&to={1}&link={2}&name={3}&caption={4}&description={5}&picture={6}",
							GameSettings.Global.facebook_AppId(),
							to,
							_link,
							_linkname,
							caption,
							_text,
							_imageurl,
							redirect_uri
						);

						webviewclient = new Facebook_WebViewClient();
						// The URL and client are handed over before the activity starts, so it has
						// them when it is shown.
						WebBrowserActivity.Init(url, webviewclient);
						Android.Content.Intent intent = new Android.Content.Intent(Game.Activity, typeof(com.minetix.tkarapuzzles.WebBrowserActivity));
						Game.Activity.StartActivity(intent);
						break;
					case SocialNetworkType.Twitter:
						XamarinSocialShare(_network, _text, _linkname, _link, _imagepath, _imageurl);
						break;
				}
			} catch {
				isPostingWithNetwork = SocialNetworkType.length;
				if (SocialHelperCompleted_Event != null) {
					SocialHelperCompleted_Event(this, new SocialHelperCompleted_EventArgs() { network = _network, success = false});
				}
				if (_network == SocialNetworkType.Facebook) {
					facebook_UnloadWebview();
				}
			}
		}

		/// <summary>
		/// The account the Twitter follow page opens; the code names none, so this is a placeholder
		/// like the other keys.
		/// </summary>
		private const string twitter_FollowAccount = "YOUR_TWITTER_ACCOUNT";

		/// <summary>
		/// Opens the game's page on the network so the player can follow it. Whether they did is
		/// not reported back, so opening the page counts as done; failing to open it, as failed.
		/// </summary>
		public void Follow(SocialNetworkType _network) {
			bool success = false;
			try {
				// Facebook opens the page id from settings; any other value, including length,
				// opens the Twitter follow intent.
				string url = (_network == SocialNetworkType.Facebook)
					? "https://www.facebook.com/" + GameSettings.Global.facebook_MinetixPageId()
					: "https://twitter.com/intent/follow?screen_name=" + twitter_FollowAccount;
				Game.Activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
				success = true;
			} catch { }

			if (SocialHelperCompleted_Event != null) {
				SocialHelperCompleted_Event(this, new SocialHelperCompleted_EventArgs() { network = _network, success = success });
			}
		}

		/// <summary>
		/// Only a navigation whose path contains webview_testpath ends the post; other pages inside
		/// the dialog pass through. That redirect counts as success only if the URL carries
		/// post_id: for example, login_success.html?post_id=1_2 succeeds, and any other redirect
		/// reports failure.
		/// </summary>
		public void facebook_WebviewNavigated(SocialNetworkType _network, string _url) {
			if (_url != null) {
				Uri url = new Uri(_url);
				string surl = _url.ToLower();
				if (url.AbsolutePath.ToLower().Contains(webview_testpath)) {
					bool success = false;
					if (surl.Contains("post_id")) { success = true; }
					isPostingWithNetwork = SocialNetworkType.length;
					if (SocialHelperCompleted_Event != null) {
						SocialHelperCompleted_Event(this, new SocialHelperCompleted_EventArgs() { network = _network, success = success});
					}
					facebook_UnloadWebview();
				}
			}
		}

		/// <summary>
		/// Handles any web view failure by reporting Facebook as failed and closing the view.
		/// </summary>
		public void facebook_WebviewError() {
			bool success = false;
			isPostingWithNetwork = SocialNetworkType.length;
			if (SocialHelperCompleted_Event != null) {
				SocialHelperCompleted_Event(this, new SocialHelperCompleted_EventArgs() { network = SocialNetworkType.Facebook, success = success});
			}
			facebook_UnloadWebview();
		}

		/// <summary>
		/// Errors from unloading are swallowed, and the reference is cleared regardless, so the
		/// next Share creates a fresh client.
		/// </summary>
		protected void facebook_UnloadWebview() {	
			//we cant remove the facebook webview because reasons, but we can 'close it'
				try {
					if (webviewclient != null) {
						webviewclient.Unload();
					}
				}
				catch {}
				webviewclient = null;
		}

		public void Unload() {
			facebook_UnloadWebview();
		}

		/// <summary>
		/// The asset stream is copied into a memory stream rewound to the start, because the asset
		/// stream closes when the using block ends; the image is always labelled PNG.
		/// </summary>
		private void XamarinSocialShare(SocialNetworkType _network, string _text, string _linkname, string _link, string _imagepath, string _imageurl) {
			var item = new Item { Text = _text };
			if (_link != null) { item.Links.Add(new Uri(_link)); }
			if (_imagepath != null) {
				using (Stream st = Game.Activity.Assets.Open("Content/" + _imagepath)) {
					MemoryStream ms = new MemoryStream();
					st.CopyTo(ms);
					ms.Position = 0;
					item.Images.Add(new ImageData(ms, "image/png"));
				}
			}

			if (_network == SocialNetworkType.Twitter) {
				// Runs when the share UI finishes and reports success only for ShareResult.Done.
				Intent intent = twitter.GetShareUI(Game.Activity, item, delegate(ShareResult result) {
					isPostingWithNetwork = SocialNetworkType.length;
					if (SocialHelperCompleted_Event != null) {
						SocialHelperCompleted_Event(this, new SocialHelperCompleted_EventArgs() { network = _network, success = (result == ShareResult.Done) });
					}
				});
				Game.Activity.StartActivityForResult(intent, requestcode_XAMARINSOCIALSHARE);
			}
		}

		public void OnFocus() {
		}

		/// <summary>
		/// Reports success whenever a post id is given; a null id counts as no post.
		/// </summary>
		public void FaceBookShareDialogCompleted(string _postid) {
			isPostingWithNetwork = SocialNetworkType.length;
			if (SocialHelperCompleted_Event != null) {
				SocialHelperCompleted_Event(this, new SocialHelperCompleted_EventArgs() { network = SocialNetworkType.Facebook, success = (_postid != null) });
			}
		}
	}
}
