/*
 * A full-screen pivot menu holding a single sound settings category; its scroll axis follows the
 * vertical-menu setting at each resolution change, and cancel closes it.
 */
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;

namespace TKara
{
    /// <summary>
    /// Settings opened by the main menu's settings button: one category with the music and sound
    /// switches.
    /// </summary>
    class SettingsScreen : PivotMenuScreen
    {
        public SettingsScreen()
        {
            categories.Add(new SettingsPivot(StringsBase.Get("settings_title"), this, SettingsPivot.SettingCategory.Sound));

            IsPopup = false;
            DisplayBackBtn = true;
            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            EnabledGestures = GestureType.Tap;
        }

        public override void ResolutionChanged()
        {
            // The axis is chosen again on every resolution change, so a changed UseVerticalMenu
            // takes effect at the next one.
            if (GameSettings.Global.UseVerticalMenu)
                scrollDirection = ScrollDirection.Vertical;
            else
                scrollDirection = ScrollDirection.Horizontal;

            base.ResolutionChanged();
        }

        protected override void OnCancel()
        {
            ExitScreen();
            base.OnCancel();
        }
    }
}
