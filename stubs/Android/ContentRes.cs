// Stand-in for Android.Content.Res (Android host API): resources of the app and its asset files.
using System;
using System.IO;
using System.Resources;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get { return new Android.Util.DisplayMetrics(); } }

        public Configuration Configuration { get; } = new Configuration();

        /// <summary>
        /// The string of a Resource.String id: its name (from TKara.Resource.String) looked up in
        /// the game's string table; null when that has no such entry.
        /// </summary>
        public string GetString(int id)
        {
            var ids = typeof(Resources).Assembly.GetType("TKara.Resource+String");
            if (ids == null) return null;
            foreach (var f in ids.GetFields())
                if (f.FieldType == typeof(int) && (int)f.GetValue(null) == id)
                    return new ResourceManager("TKara.Localization.Strings", typeof(Resources).Assembly).GetString(f.Name);
            return null;
        }
    }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>A phone's normal-size screen.</summary>
        public Android.Content.PM.ScreenLayout ScreenLayout { get { return Android.Content.PM.ScreenLayout.SizeNormal; } }
    }

    public class AssetManager : Java.Lang.Object
    {
        /// <summary>Opens an asset ("Content/...") from the program's folder.</summary>
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, fileName));
        }
    }
}
