// Stand-in for Android.Views (Android host API): views and the default display (the game's screen).
extern alias mg;
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) { }
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>The screen, never rotated; its size is the SDL display mode's.</summary>
    public class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation { get { return SurfaceOrientation.Rotation0; } }
        public int Width { get { return CurrentSize().X; } }
        public int Height { get { return CurrentSize().Y; } }

        public void GetSize(Android.Graphics.Point outSize)
        {
            var size = CurrentSize();
            outSize.X = size.X;
            outSize.Y = size.Y;
        }

        /// <summary>
        /// The current display mode (the X screen under Xvfb); before SDL is up, the game's
        /// window, else a 480x800 phone.
        /// </summary>
        internal static mg::Microsoft.Xna.Framework.Point CurrentSize()
        {
            try
            {
                var mode = mg::Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                if (mode.Width > 0 && mode.Height > 0)
                    return new mg::Microsoft.Xna.Framework.Point(mode.Width, mode.Height);
            }
            catch (System.Exception)
            {
            }
            var game = Microsoft.Xna.Framework.Game.Current;
            if (game != null && game.Window.ClientBounds.Width > 0)
                return game.Window.ClientBounds.Size;
            return new mg::Microsoft.Xna.Framework.Point(480, 800);
        }
    }
}
