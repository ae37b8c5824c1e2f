// Stand-in for MonoGame's Android Game class: the real (DesktopGL) Game plus the Android build's static Activity.
extern alias mg;
using System.Reflection;
using System.Threading;
using Android.App;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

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
            // The mouse stands in for the touch screen; the touch panel exists once the window does.
            TouchPanel.EnableMouseTouchPoint = true;
        }

        /// <summary>The activity the game runs in; AndroidGameActivity.OnCreate sets it.</summary>
        public static Activity Activity { get; internal set; }

        /// <summary>The game made last (the one running).</summary>
        public static Game Current { get; private set; }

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
            MouseToTouch();
            base.Update(gameTime);
        }

        // DesktopGL makes no touches from the mouse: the left button is fed to the touch panel
        // through its own (internal) entry for touch events, as the platforms with touch do.
        static readonly MethodInfo addTouchEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public,
            null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);
        bool mouseDown;
        Point lastMouse;

        void MouseToTouch()
        {
            if (!TouchPanel.EnableMouseTouchPoint || !IsActive)
                return;
            MouseState mouse = Mouse.GetState();
            bool down = mouse.LeftButton == ButtonState.Pressed;
            if (down && !mouseDown)
                addTouchEvent.Invoke(null, new object[] { 1, TouchLocationState.Pressed, mouse.Position.ToVector2() });
            else if (down && mouse.Position != lastMouse)
                addTouchEvent.Invoke(null, new object[] { 1, TouchLocationState.Moved, mouse.Position.ToVector2() });
            else if (!down && mouseDown)
                addTouchEvent.Invoke(null, new object[] { 1, TouchLocationState.Released, mouse.Position.ToVector2() });
            mouseDown = down;
            lastMouse = mouse.Position;
        }

        /// <summary>
        /// A phone's full screen is the whole display: here, a window of the display's size (the
        /// game sizes it), since SDL's full screen under Xvfb keeps the window at its first size.
        /// </summary>
        protected override void Initialize()
        {
            if (Services.GetService(typeof(IGraphicsDeviceManager)) is GraphicsDeviceManager graphics)
                graphics.IsFullScreen = false;
            base.Initialize();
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
