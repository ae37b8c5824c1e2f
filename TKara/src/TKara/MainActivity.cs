/*
 * Starts the game on Android: it records whether the launch came from a notification, then builds
 * the game, shows its view and runs it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Microsoft.Xna.Framework;
using Android.Graphics;
using AndroidCommon;
using SharedClasses;

namespace TKara
{
	[Activity
		(
			Label = "@string/app_name"
			, MainLauncher = true
			, ScreenOrientation = ScreenOrientation.Unspecified
			, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize | ConfigChanges.UiMode
		)]
	public class MainActivity : MainActivityBase
	{
		protected override void OnCreate(Bundle bundle)
		{
			Xamarin.Insights.Initialize ("YOUR_INSIGHTS_API_KEY", this, false);
			
			base.OnCreate(bundle);
			
			// A launch from a notification carries the notification's argument as an extra.
			GameBase.FromToast_args				= Intent.GetStringExtra("args");
			// FromToast is true only when the launching intent carried a non-null "args" extra; a
			// normal launcher start leaves it false.
			GameBase.FromToast					= GameBase.FromToast_args != null;
			
			var g								= new TeakGame();
			// The view is fetched from the game's service container and set as content before Run
			// starts the loop.
			SetContentView((View)g.Services.GetService(typeof(View)));
			g.Run();
		}
	}
}
