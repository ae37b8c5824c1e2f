// Stand-in for Android.Gms.Common(.Apis) (Google Play services client): the player named by the
// environment variable TKARA_PLAYER is signed in; with no setting, connecting fails as "sign-in
// required" and the sign-in screen comes back cancelled.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Util.Concurrent;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int SignInRequired = 4;

        internal ConnectionResult(int errorCode) { ErrorCode = errorCode; }

        public int ErrorCode { get; private set; }
        public bool HasResolution { get { return ErrorCode == SignInRequired; } }

        /// <summary>
        /// Opens the Google sign-in screen, which is printed, not shown: the player backs out, so
        /// the activity gets Result.Canceled for requestCode (on the game's thread).
        /// </summary>
        public void StartResolutionForResult(Activity activity, int requestCode)
        {
            activity.StartActivityForResult(new Intent("com.google.android.gms.SIGN_IN"), requestCode);
        }
    }
}

namespace Android.Gms.Common.Apis
{
    using Android.Gms.Common;
    using Android.Gms.Games;

    public class GoogleApiClient : Java.Lang.Object
    {
        public interface IConnectionCallbacks : IJavaObject
        {
            void OnConnected(Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public interface IOnConnectionFailedListener : IJavaObject
        {
            void OnConnectionFailed(ConnectionResult result);
        }

        public class Builder
        {
            readonly GoogleApiClient client = new GoogleApiClient();

            public Builder(Context context) { }

            public Builder AddApi(Api api) { return this; }
            public Builder AddScope(Scope scope) { return this; }
            public Builder AddConnectionCallbacks(IConnectionCallbacks listener) { client.callbacks.Add(listener); return this; }
            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener) { client.failedListeners.Add(listener); return this; }
            public GoogleApiClient Build() { return client; }
        }

        readonly List<IConnectionCallbacks> callbacks = new List<IConnectionCallbacks>();
        readonly List<IOnConnectionFailedListener> failedListeners = new List<IOnConnectionFailedListener>();

        GoogleApiClient() { }

        public bool IsConnected { get { return Player != null; } }

        /// <summary>The signed-in player, null while not connected.</summary>
        internal Player Player { get; private set; }

        /// <summary>
        /// Answers at once, inside Connect: with TKARA_PLAYER set the player is signed in and
        /// OnConnected(null) is called; otherwise OnConnectionFailed gets SignInRequired.
        /// </summary>
        public void Connect()
        {
            string name = Environment.GetEnvironmentVariable("TKARA_PLAYER");
            if (!string.IsNullOrWhiteSpace(name))
            {
                Player = Player.FromName(name.Trim());
                foreach (var c in callbacks.ToArray()) c.OnConnected(null);
            }
            else
            {
                Player = null;
                foreach (var l in failedListeners.ToArray()) l.OnConnectionFailed(new ConnectionResult(ConnectionResult.SignInRequired));
            }
        }

        public void Disconnect()
        {
            Player = null;
        }

        /// <summary>The signed-in player; throws as Play services do when the client is not connected.</summary>
        internal static Player RequirePlayer(GoogleApiClient client)
        {
            if (client == null || client.Player == null)
                throw new InvalidOperationException("GoogleApiClient is not connected yet.");
            return client.Player;
        }
    }

    public class Api { }

    public class Scope
    {
        public Scope(string scopeUri) { }
    }

    public interface IResult : IJavaObject
    {
        Statuses Status { get; }
    }

    /// <summary>The status of a call; StatusCode 0 is success.</summary>
    public class Statuses : Java.Lang.Object, IResult
    {
        internal Statuses(int statusCode) { StatusCode = statusCode; }

        public int StatusCode { get; private set; }
        public bool IsSuccess { get { return StatusCode == 0; } }
        public Statuses Status { get { return this; } }
    }

    public interface IResultCallback : IJavaObject
    {
        void OnResult(Java.Lang.Object result);
    }

    /// <summary>A call's result, here always ready: Await returns it and a callback gets it at once.</summary>
    public class PendingResult : Java.Lang.Object
    {
        readonly Java.Lang.Object result;

        internal PendingResult(Java.Lang.Object result) { this.result = result; }

        public bool IsCanceled { get { return false; } }

        public Java.Lang.Object Await(long time, TimeUnit unit) { return result; }

        public void SetResultCallback(IResultCallback callback) { callback.OnResult(result); }
    }
}
