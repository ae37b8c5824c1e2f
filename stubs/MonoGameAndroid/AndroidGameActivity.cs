// Stand-in for MonoGame's Android AndroidGameActivity: the activity a game runs in.
using Android.OS;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// As MonoGame's, OnCreate makes this the game's Activity. The lifecycle methods the game
    /// overrides (OnActivityResult, OnPause, OnResume, OnStop, OnDestroy) are Activity's.
    /// </summary>
    public class AndroidGameActivity : Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Game.Activity = this;
        }
    }
}
