using SharedClasses;

namespace TKara
{
    /// <summary>
    /// Base of the game's own screens: the shared screen base, with its manager typed as the
    /// game's ScreenManager (bold font, main camera, particles, profile button).
    /// </summary>
    public abstract class GameScreen : GameScreenBase
    {
        public new TKara.ScreenManager ScreenManager
        {
            get { return (TKara.ScreenManager)base.ScreenManager; }
            set { base.ScreenManager = value; }
        }
    }
}
