// Stand-in for Android.App (Android host API): activities, the activity manager, the app's main thread context.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    /// <summary>
    /// An activity. The host (the start program, tests, StartActivity for the app's own
    /// activities) drives its lifecycle through the Perform* methods, as Android's framework does.
    /// </summary>
    public class Activity : Context
    {
        readonly Dictionary<int, View> views = new Dictionary<int, View>();
        bool finished;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); }
        public void PerformResume() { OnResume(); }
        public void PerformPause() { OnPause(); }
        public void PerformStop() { OnStop(); }
        public void PerformDestroy() { OnDestroy(); }

        /// <summary>The intent that started the activity; the host sets it before OnCreate.</summary>
        public Intent Intent { get; set; } = new Intent(Intent.ActionMain);

        public IWindowManager WindowManager { get; } = new WindowManagerImpl();

        /// <summary>Nothing is drawn by Android views here; the game's window is the only one.</summary>
        public void SetContentView(View view) { }
        public void SetContentView(int layoutResId) { }

        /// <summary>Gives the view with that id, made on first use (layouts are not inflated here).</summary>
        public T FindViewById<T>(int id) where T : View
        {
            lock (views)
            {
                if (!views.TryGetValue(id, out var view))
                    views[id] = view = (View)Activator.CreateInstance(typeof(T), (Context)this);
                return (T)view;
            }
        }

        /// <summary>
        /// Other apps' screens (Google Play, sharing) are printed, not opened; the player comes
        /// straight back, so OnActivityResult gets Canceled on the game's thread.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Console.WriteLine("[Android] StartActivityForResult " + requestCode + " (not opened here): " + intent);
            Application.SynchronizationContext.Post(_ => OnActivityResult(requestCode, Result.Canceled, null), null);
        }

        /// <summary>There is no home screen here: sending the app to the back closes the game's window.</summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            Console.WriteLine("[Android] MoveTaskToBack: the game's window closes");
            Microsoft.Xna.Framework.Game.Current?.Exit();
            return true;
        }

        /// <summary>Closes an activity the app started: pause, stop, destroy.</summary>
        public void Finish()
        {
            if (finished) return;
            finished = true;
            OnPause();
            OnStop();
            OnDestroy();
        }

        sealed class WindowManagerImpl : IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class MemoryInfo : Java.Lang.Object
        {
            public long AvailMem { get; set; }
        }

        /// <summary>Available memory as the .NET runtime sees it (machine or container limit).</summary>
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            outInfo.AvailMem = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes - GC.GetTotalMemory(false);
        }
    }

    public class Application : Context
    {
        /// <summary>Runs posted work on the game's thread (see GameThreadContext).</summary>
        public static SynchronizationContext SynchronizationContext { get; } = new GameThreadContext();
    }

    /// <summary>
    /// Posts run on the game's thread at the start of its next Update while the game loop runs;
    /// with no game loop running they run on the thread pool.
    /// </summary>
    internal sealed class GameThreadContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        internal static volatile bool LoopRunning;

        public override void Post(SendOrPostCallback d, object state)
        {
            if (LoopRunning) queue.Enqueue((d, state));
            else ThreadPool.QueueUserWorkItem(_ => d(state));
        }

        /// <summary>Called by the game's Update: runs what was posted before it began; what those post waits for the next Update.</summary>
        internal void RunPending()
        {
            for (int count = queue.Count; count > 0 && queue.TryDequeue(out var item); count--)
                item.Item1(item.Item2);
        }
    }
}
