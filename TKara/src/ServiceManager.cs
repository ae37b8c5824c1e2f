/*
 * Adapts the shared service manager base to this game: the overridden properties supply localized
 * messages, a Google Play tag, the app id and the notification icon from Android resources, and
 * the overridden methods put the user home screen, the login screen or the main menu on screen.
 */
using System;
using Android.Content;
using SharedClasses;
using Xamarin.InAppBilling;
using TKara;

[System.Reflection.Obfuscation(Feature="renaming")]
public class ServiceManager : ServiceManagerBase
{
    #region Properties
	protected override string msg_user_onlinefirst_string { get { return StringsBase.Get("user_onlinefirst"); } }
	protected override string msg_user_pleasewait_string { get { return StringsBase.Get("user_pleasewait"); } }
    protected override string msg_service_connectfailed_string { get { return StringsBase.Get("service_connectfailed"); } }
    protected override string googleplay_TAG { get { return "TKaraPuzzles"; } }
    public override string googleplay_appid { get { return Microsoft.Xna.Framework.Game.Activity.Resources.GetString(Resource.String.app_id); } }
    public override int googleplay_pushicoid { get { return Resource.Drawable.icon; } }
    public string LeaderboardBaseNameString = "leaderboard_";
    #endregion

    #region Methods
	protected override void OpenUserScreen()
	{
        // The guard keeps repeated calls from stacking duplicate user home screens.
        if (!TeakGame.screenManager.ContainsScreen(typeof(TKara.UserHomeScreen)))
        {
            TeakGame.screenManager.AddScreen(new UserHomeScreen(), false);
        }
	}

	protected override void OpenLoginScreen()
	{
        if (!TeakGame.screenManager.ContainsScreen(typeof(TKara.LoginScreen)))
            TeakGame.screenManager.AddScreen(new LoginScreen(), false);
	}

    protected override void ReturnToMainMenu_IfNeeded()
    {
        ScreenManagerBase ScreenManager = GameSettings.Global.GetScreenManager();
        // Navigation is left alone when no screens exist or while the logo or intro screen is
        // showing.
        if (ScreenManager.NrOfScreens() > 0 && !ScreenManager.ContainsScreen(typeof(LogoScreen)) && !ScreenManager.ContainsScreen(typeof(IntroScreen)))
        {
            // Work is skipped only when the main menu is the sole screen; for example, a main menu
            // plus one game screen (count 2) gets cleared.
            if (!ScreenManager.ContainsScreen(typeof(MainMenuScreen)) || ScreenManager.NrOfScreens() != 1)
            {
                try
                {
                    ScreenManager.ExitScreens(true);
                }
                catch {
                    // If the overload taking true throws, the parameterless overload is used
                    // instead.
                    ScreenManager.ExitScreens();
                }

                // The main menu is added only when the exit step left none.
                if (!ScreenManager.ContainsScreen(typeof(MainMenuScreen)))
                {
                    ScreenManager.AddScreen(new MainMenuScreen());
                }
            }
        }
    }

    protected override void SignInSuccess(bool _skipGetUser)
    {
        base.SignInSuccess(_skipGetUser);
    }
    #endregion
}
