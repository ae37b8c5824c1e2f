// Stand-in for Android.Runtime (Xamarin.Android interop): JavaCast is a plain cast.
namespace Android.Runtime
{
    /// <summary>Marks objects that live on the Java side.</summary>
    public interface IJavaObject
    {
    }

    public static class Extensions
    {
        /// <summary>Casts to the given interface; null stays null.</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }

    public static class ResourceIdManager
    {
        /// <summary>Resource ids are fixed here: nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
