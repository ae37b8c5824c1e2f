// Stand-in for Xamarin.Social (sharing to Twitter): no network is reached; the shared text is
// printed and every share finishes as done.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;

namespace Xamarin.Social
{
    public enum ShareResult
    {
        Cancelled,
        Done
    }

    public class Item
    {
        public string Text { get; set; }
        public List<Uri> Links { get; } = new List<Uri>();
        public List<ImageData> Images { get; } = new List<ImageData>();
    }

    public class ImageData
    {
        /// <summary>The image is not uploaded anywhere: only counted in the printed share.</summary>
        public ImageData(Stream data, string mimeType)
        {
        }
    }
}

namespace Xamarin.Social.Services
{
    public class TwitterService
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public Uri CallbackUrl { get; set; }

        /// <summary>
        /// The share is made at once: the text (and links, image count) is printed and
        /// completionHandler gets ShareResult.Done. The returned intent stands for the compose screen.
        /// </summary>
        public Intent GetShareUI(Activity activity, Item item, Action<ShareResult> completionHandler)
        {
            string links = string.Join(" ", item.Links);
            Console.WriteLine("[Twitter] shared: " + item.Text + (links.Length > 0 ? " " + links : "") +
                (item.Images.Count > 0 ? " (+" + item.Images.Count + " image)" : ""));
            completionHandler(ShareResult.Done);
            return new Intent("xamarin.social.TWITTER_SHARE");
        }
    }
}
