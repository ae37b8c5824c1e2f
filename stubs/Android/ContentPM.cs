// Stand-in for Android.Content.PM (Android host API): activity attribute values and screen layout bits.
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        UiMode = 0x200,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Unspecified = -1
    }

    /// <summary>Configuration.ScreenLayout bits (Android.Content.Res in Xamarin; callers import only PM).</summary>
    [Flags]
    public enum ScreenLayout
    {
        SizeNormal = 0x02,
        SizeLarge = 0x03,
        SizeMask = 0x0f
    }
}
