// Stand-in for Java.Lang (Java interop base class of Xamarin.Android): a plain disposable object.
using System;

namespace Java.Lang
{
    /// <summary>Base of every Java-backed object; Dispose(bool) is the override point.</summary>
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
