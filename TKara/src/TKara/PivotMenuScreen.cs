using SharedClasses.PivotMenuSystem;

namespace TKara
{
    /// <summary>
    /// Base of the game's pivot menu screens: the shared pivot menu screen, with its manager typed
    /// as the game's ScreenManager.
    /// </summary>
    class PivotMenuScreen : PivotMenuScreenBase
    {
        public new TKara.ScreenManager ScreenManager
        {
            get { return (TKara.ScreenManager)base.ScreenManager; }
            set { base.ScreenManager = value; }
        }
    }
}
