using System;
using Android.Gms.Common.Apis;

namespace SharedClasses
{
    /// <summary>
    /// Hands the result of a Google Play call (PendingResult.SetResultCallback) to a method.
    /// </summary>
    public class ResultCallBackHelper : Java.Lang.Object, IResultCallback
    {
        private readonly Action<Java.Lang.Object> onResult;

        public ResultCallBackHelper(Action<Java.Lang.Object> onResult)
        {
            this.onResult = onResult;
        }

        public void OnResult(Java.Lang.Object result)
        {
            if (onResult != null)
                onResult(result);
        }
    }
}
