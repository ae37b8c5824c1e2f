// Stand-in for the Android host: does what Android does when the app icon is tapped. It creates the
// launcher activity and runs its lifecycle; the game's window coming to the front or going to the
// back is the activity's resume and pause (stubs/MonoGameAndroid/Game.cs). The mouse stands in for
// the touch screen.
using Microsoft.Xna.Framework.Input.Touch;

static class Program
{
    static void Main(string[] args)
    {
        TouchPanel.EnableMouseTouchPoint = true;
        var activity = new TKara.MainActivity();
        // On the desktop the game's Run returns only when its window closes.
        activity.PerformCreate(null);
        activity.PerformStop();
        activity.PerformDestroy();
    }
}
