// Stand-in for Android.Util (Android host API): display metrics of the game's screen.
namespace Android.Util
{
    /// <summary>The screen's size in pixels (see Display.CurrentSize), density 1, a phone's dpi.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetrics()
        {
            var size = Android.Views.Display.CurrentSize();
            WidthPixels = size.X;
            HeightPixels = size.Y;
        }

        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; } = 1f;
        public float Xdpi { get; set; } = 240f;
        public float Ydpi { get; set; } = 240f;
    }
}
