// Stand-in for Android.Content (Android host API): contexts, intents, shared preferences and dialog events.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Content
{
    /// <summary>
    /// The app's context. Activity derives from it; the host's services (resources, assets, system
    /// services, starting activities) are answered here for the one process this game runs in.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string TelephonyService = "phone";

        Android.Content.Res.Resources resources;

        public Android.Content.Res.Resources Resources
        {
            get { return resources ?? (resources = new Android.Content.Res.Resources()); }
        }

        /// <summary>One process, one context: the application context is this one.</summary>
        public Context ApplicationContext { get { return this; } }

        /// <summary>
        /// A fixed name here; on Android the package name comes from the installed app.
        /// </summary>
        public string PackageName { get { return "com.minetix.tkarapuzzles"; } }

        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case ActivityService: return new Android.App.ActivityManager();
                case TelephonyService: return new Android.Telephony.TelephonyManager();
                default: return null;
            }
        }

        /// <summary>
        /// Starts the app's own activity (Intent(Context, Type)) for real; intents for other apps
        /// (browser, mail, SMS, store) are printed, not opened.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            // The activity is created and resumed within this call, whereas Android queues the
            // start and creates the activity later on the main thread.
            if (intent.ComponentType != null && typeof(Android.App.Activity).IsAssignableFrom(intent.ComponentType))
            {
                var activity = (Android.App.Activity)Activator.CreateInstance(intent.ComponentType);
                activity.PerformCreate(null);
                activity.PerformResume();
                return;
            }
            Console.WriteLine("[Android] StartActivity (not opened here): " + intent);
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// The context is ignored here; Android takes the package name from it to form the
        /// component.
        /// </summary>
        public Intent(Context packageContext, Type type) { ComponentType = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; private set; }
        /// <summary>The activity class named by Intent(Context, Type).</summary>
        public Type ComponentType { get; private set; }

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) { return extras.TryGetValue(name, out var v) ? v as string : null; }
        public Intent PutExtra(string name, string[] value) { extras[name] = value; return this; }
        public Intent SetType(string type) { Type = type; return this; }

        public override string ToString()
        {
            var s = (Action ?? ComponentType?.FullName) + (Data != null ? " " + Data : "") + (Type != null ? " type=" + Type : "");
            foreach (var e in extras)
                s += " " + e.Key + "=" + (e.Value is string[] a ? string.Join(",", a) : e.Value);
            return s;
        }
    }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        bool Commit();
    }

    /// <summary>
    /// Preferences kept in a "key=value" text file under LocalApplicationData/TKara (on Linux
    /// $XDG_DATA_HOME or ~/.local/share).
    /// </summary>
    internal sealed class FileSharedPreferences : ISharedPreferences
    {
        internal static readonly FileSharedPreferences Default = new FileSharedPreferences();
        readonly object sync = new object();
        Dictionary<string, string> values;

        static string FilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "TKara", "shared_prefs.txt");
            }
        }

        Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (var line in File.ReadAllLines(FilePath))
                        {
                            int i = line.IndexOf('=');
                            if (i > 0) values[line.Substring(0, i)] = line.Substring(i + 1);
                        }
                }
                return values;
            }
        }

        public bool GetBoolean(string key, bool defValue)
        {
            // A stored value that does not parse gives defValue here, whereas Android throws
            // ClassCastException when the key holds another type; GetInt below does the same.
            lock (sync) return Values.TryGetValue(key, out var v) && bool.TryParse(v, out var b) ? b : defValue;
        }

        public int GetInt(string key, int defValue)
        {
            lock (sync) return Values.TryGetValue(key, out var v) && int.TryParse(v, out var n) ? n : defValue;
        }

        public ISharedPreferencesEditor Edit() { return new Editor(this); }

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly FileSharedPreferences prefs;
            readonly Dictionary<string, string> pending = new Dictionary<string, string>();

            public Editor(FileSharedPreferences prefs) { this.prefs = prefs; }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) { pending[key] = value.ToString(); return this; }
            public ISharedPreferencesEditor PutInt(string key, int value) { pending[key] = value.ToString(); return this; }

            public bool Commit()
            {
                lock (prefs.sync)
                {
                    foreach (var p in pending) prefs.Values[p.Key] = p.Value;
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                        var lines = new List<string>();
                        foreach (var v in prefs.Values) lines.Add(v.Key + "=" + v.Value);
                        File.WriteAllLines(FilePath, lines);
                        return true;
                    }
                    catch (IOException) { return false; }
                    catch (UnauthorizedAccessException) { return false; }
                }
            }
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }

        /// <summary>The button: -1 positive, -2 negative, -3 neutral.</summary>
        public int Which { get; private set; }
    }
}
