// Stand-in for Android.Resource (Android's own resource ids): the alert icon.
namespace Android
{
    public static class Resource
    {
        public static class Drawable
        {
            public const int IcDialogAlert = 17301543;
        }
    }
}
