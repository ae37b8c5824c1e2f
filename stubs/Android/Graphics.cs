// Stand-in for Android.Graphics (Android host API): Point only; Drawables is imported but unused.
namespace Android.Graphics
{
    public class Point : Java.Lang.Object
    {
        public int X;
        public int Y;
    }
}

namespace Android.Graphics.Drawables
{
}
