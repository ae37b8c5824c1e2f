// Stand-in for the Android host: does what Android does when the app icon is tapped. It creates the
// launcher activity and runs its lifecycle; the game's window coming to the front or going to the
// back is the activity's resume and pause, and the mouse stands in for the touch screen
// (stubs/MonoGameAndroid/Game.cs).
static class Program
{
    static void Main(string[] args)
    {
        var activity = new TKara.MainActivity();
        // A start argument (e.g. -score-) comes in as a notification's launch intent hands its extra.
        if (args.Length > 0) activity.Intent.PutExtra("args", args[0]);
        // On the desktop the game's Run returns only when its window closes.
        activity.PerformCreate(null);
        activity.PerformStop();
        activity.PerformDestroy();
    }
}
