// Stand-in for the Android host: does what Android does when the app icon is tapped. It creates the
// launcher activity and runs its lifecycle; the game's window coming to the front or going to the
// back is the activity's resume and pause, and the mouse stands in for the touch screen
// (stubs/MonoGameAndroid/Game.cs).
static class Program
{
    static void Main(string[] args)
    {
        var activity = new TKara.MainActivity();
        // On the desktop the game's Run returns only when its window closes.
        activity.PerformCreate(null);
        activity.PerformStop();
        activity.PerformDestroy();
    }
}
