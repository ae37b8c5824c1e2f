// Stand-in for Android.Preferences (Android host API): the app's shared preferences, kept in a file.
using Android.Content;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return FileSharedPreferences.Default;
        }
    }
}
