// Stand-in for MonoGame's Android Game class: the real (DesktopGL) Game plus the Android build's static Activity.
extern alias mg;
using System.Threading;
using Android.App;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Shadows the package's Game (CS0436): every Game in the program derives from this one.
    /// </summary>
    public class Game : mg::Microsoft.Xna.Framework.Game
    {
        AndroidGameWindow window;

        public Game()
        {
            Current = this;
        }

        /// <summary>The activity the game runs in; AndroidGameActivity.OnCreate sets it.</summary>
        public static Activity Activity { get; internal set; }

        /// <summary>The game made last (the one running).</summary>
        internal static Game Current { get; private set; }

        /// <summary>The window as the Android build types it.</summary>
        public new AndroidGameWindow Window
        {
            get { return window ?? (window = new AndroidGameWindow(base.Window)); }
        }

        /// <summary>
        /// Work posted to Application.SynchronizationContext runs here, on the game's thread,
        /// which (as Android's UI thread) has that context as its current one.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            var context = (GameThreadContext)Application.SynchronizationContext;
            if (SynchronizationContext.Current != context)
                SynchronizationContext.SetSynchronizationContext(context);
            GameThreadContext.LoopRunning = true;
            context.RunPending();
            base.Update(gameTime);
        }

        /// <summary>The window coming to the front is the activity's resume, as on Android.</summary>
        protected override void OnActivated(object sender, System.EventArgs args)
        {
            base.OnActivated(sender, args);
            Activity?.PerformResume();
        }

        protected override void OnDeactivated(object sender, System.EventArgs args)
        {
            base.OnDeactivated(sender, args);
            Activity?.PerformPause();
        }

        protected override void EndRun()
        {
            GameThreadContext.LoopRunning = false;
            ((GameThreadContext)Application.SynchronizationContext).RunPending();
            base.EndRun();
        }
    }
}
