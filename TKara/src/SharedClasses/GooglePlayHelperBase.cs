using System;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Games;
using Android.OS;

namespace SharedClasses
{
    /// <summary>
    /// The Google Play games sign-in under ServiceManagerBase. InitPlay only builds the client;
    /// play_BeginSignIn connects it. A failure that Play can resolve opens Google's sign-in screen
    /// (its answer comes back through MainActivityActivityResult); backing out of it sets
    /// service_signinCanceled. The outcome reaches servicebase_SignInSucess / _SignInFailed on the
    /// game's thread after the call that caused it has returned, as Play's own callbacks do.
    /// </summary>
    public abstract class GooglePlayHelperBase : GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener
    {
        /// <summary>
        /// Request code of Google's sign-in screen.
        /// </summary>
        private const int requestcode_SIGNIN = 9001;

        protected abstract string googleplay_TAG { get; }
        public abstract string googleplay_appid { get; }
        public abstract int googleplay_pushicoid { get; }

        public GoogleApiClient mGoogleApiClient;

        /// <summary>
        /// Set when the player backs out of the sign-in screen or signs out; then only a sign-in
        /// the player asks for starts another one. A sign-in that works clears it.
        /// </summary>
        protected bool service_signinCanceled = false;

        public IPlayer play_user = null;
        public string play_UserId = null;
        public string play_DisplayName = null;

        private bool play_isConnecting = false;
        private bool play_isResolving = false;

        public bool play_isSignedIn
        {
            get { return mGoogleApiClient != null && mGoogleApiClient.IsConnected && play_user != null; }
        }

        protected void InitPlay()
        {
            mGoogleApiClient = new GoogleApiClient.Builder(Microsoft.Xna.Framework.Game.Activity)
                .AddConnectionCallbacks(this)
                .AddOnConnectionFailedListener(this)
                .AddApi(GamesClass.API)
                .AddScope(GamesClass.ScopeGames)
                .Build();
        }

        /// <summary>
        /// Connects unless already signed in, connecting, or waiting on the sign-in screen.
        /// </summary>
        public void play_BeginSignIn()
        {
            if (mGoogleApiClient == null || play_isSignedIn || play_isConnecting || play_isResolving)
                return;

            play_isConnecting = true;
            mGoogleApiClient.Connect();
        }

        public void play_SignOut()
        {
            // A player who signs out stays out until asking to sign in again.
            service_signinCanceled = true;

            if (mGoogleApiClient != null && mGoogleApiClient.IsConnected)
            {
                try
                {
                    GamesClass.SignOut(mGoogleApiClient);
                }
                catch { }
                mGoogleApiClient.Disconnect();
            }
            ClearPlayer();
        }

        public void OnConnected(Bundle connectionHint)
        {
            play_isConnecting = false;
            try
            {
                play_user = GamesClass.Players.GetCurrentPlayer(mGoogleApiClient);
            }
            catch
            {
                play_user = null;
            }

            if (play_user == null)
            {
                RaiseLater(false);
                return;
            }

            play_UserId = play_user.PlayerId;
            play_DisplayName = play_user.DisplayName;
            service_signinCanceled = false;
            Console.WriteLine("[" + googleplay_TAG + "] signed in as " + play_DisplayName);
            RaiseLater(true);
        }

        public void OnConnectionSuspended(int cause)
        {
            // Play reconnects by itself; the periodic check in ServiceManagerBase notices if not.
            play_isConnecting = false;
        }

        public void OnConnectionFailed(ConnectionResult result)
        {
            play_isConnecting = false;
            ClearPlayer();

            Activity activity = Microsoft.Xna.Framework.Game.Activity;
            if (result.HasResolution && activity != null)
            {
                try
                {
                    play_isResolving = true;
                    result.StartResolutionForResult(activity, requestcode_SIGNIN);
                    return;
                }
                catch
                {
                    play_isResolving = false;
                }
            }

            Console.WriteLine("[" + googleplay_TAG + "] sign-in failed (" + result.ErrorCode + ")");
            RaiseLater(false);
        }

        /// <summary>
        /// The sign-in screen's answer: OK connects again, anything else counts as the player
        /// backing out.
        /// </summary>
        public void MainActivityActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != requestcode_SIGNIN)
                return;

            play_isResolving = false;
            if (resultCode == Result.Ok)
            {
                play_BeginSignIn();
            }
            else
            {
                service_signinCanceled = true;
                Console.WriteLine("[" + googleplay_TAG + "] sign-in cancelled");
                RaiseLater(false);
            }
        }

        protected virtual void servicebase_SignInSucess()
        {
        }

        protected virtual void servicebase_SignInFailed()
        {
        }

        private void RaiseLater(bool success)
        {
            Application.SynchronizationContext.Post(delegate
            {
                if (success)
                    servicebase_SignInSucess();
                else
                    servicebase_SignInFailed();
            }, null);
        }

        private void ClearPlayer()
        {
            play_user = null;
            play_UserId = null;
            play_DisplayName = null;
        }

        public void Dispose()
        {
            if (mGoogleApiClient != null)
            {
                mGoogleApiClient.Disconnect();
                mGoogleApiClient.Dispose();
                mGoogleApiClient = null;
            }
            ClearPlayer();
        }
    }
}
