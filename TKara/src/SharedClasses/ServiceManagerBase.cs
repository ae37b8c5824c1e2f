/*
 * Tracks the Google Play sign-in state and turns changes in it into user switches, sign-outs and
 * user-screen openings on the shared GameSettings.Global managers. TrySignIn starts a sign-in, and
 * the base class reports the result through the success and failure overrides. Those mostly set
 * request flags (wantToSwitchUser, wantToSignOut, wantToOpenUserScreen) instead of acting at once.
 * Update, called every frame, acts on at most one flag per frame once no sign-in is pending. While
 * signed in, it rechecks the play session every five seconds, and a lost session saves data and
 * loads the empty offline user. The class also caches the player's avatar texture, downloaded
 * asynchronously, and forwards leaderboard scores.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Reflection;
using System.Net;
using System.ComponentModel;
using SolneRix.MinetixGamesServiceReference;

namespace SharedClasses
{
    [Obfuscation(Feature = "renaming")]
    public abstract class ServiceManagerBase : GooglePlayHelperBase, IDisposable
    {
        /// <summary>
        /// While isSigningIn is true, Update only counts isSigningInTime down in seconds. A sign-in
        /// that never calls back therefore stops blocking the deferred actions after five seconds.
        /// </summary>
        private bool isSigningIn = false;
        private const float isSigningInTimeMax = 5f;
        private float isSigningInTime = isSigningInTimeMax;

        /// <summary>
        /// Set only by the sign-in success callback and cleared by Refresh_IsSignedIn when the play
        /// session is gone. IsSignedIn reports this value rather than play_isSignedIn.
        /// </summary>
        private bool service_isSignedIn = false;
        private bool service_hasSignedOut = false;
        /// <summary>
        /// Seconds left before Update next calls Refresh_IsSignedIn. Refreshes, sign-outs and user
        /// switches all reset it to the five-second maximum.
        /// </summary>
        private float service_isSignedIn_refreshtime = service_isSignedIn_refreshtime_max;
        private const float service_isSignedIn_refreshtime_max = 5f;

        /// <summary>
        /// Deferred request flags read by Update in this priority order: wantToSwitchUser, then
        /// wantToSignOut, then wantToOpenUserScreen.
        /// </summary>
        private bool wantToSignOut = false;
        /// <summary>
        /// Kept in a field so the merge handler can unsubscribe itself from
        /// LoadUserDataCompleteEvent once it has run.
        /// </summary>
        private EventHandler<EventArgs> loadUsercompleteDelegate;
        /// <summary>
        /// True while the merge dialog or the merged data load is in progress. SignOut and
        /// SwitchUser return early while it is set.
        /// </summary>
        private bool isSwitchingUser = false;
        private bool wantToSwitchUser = false;
        private bool wantToOpenUserScreen = false;
        public string LastServiceID = null; // NOTE: Be careful using this var directly, Use the functions

        /// <summary>
        /// -1 means no online user ID is known. TrySignIn treats -1 as a reason to rerun the
        /// sign-in success path.
        /// </summary>
        public int OnlineUserID = -1;
        public string OnlineUserKey = null;
        public List<OnlineFriend> OnlineFriends = new List<OnlineFriend>();
        public UserData OnlineUser = null;


        public struct OnlineFriend
        {
            public int UserID;
            public string DisplayName;
            public string PlayID;
        }

        public ServiceManagerBase()
        {
            OnlineUserID = -1;
            OnlineUserKey = null;
            LastServiceID = null;
            isDownloadingAvatar = false;
            hasDownloadedAvatar = false;
            hasDownloadedAvatar_serviceid = null;
            isSigningIn = false;
            OnlineUser = null;
            OnlineFriends = new List<OnlineFriend>();
            service_isSignedIn = false;
            service_hasSignedOut = false;

            // Runs after every field has been reset, so the base class starts from a cleared
            // state.
            InitPlay();
        }

        public bool TrySignIn() { return TrySignIn(false, false, false); }
        public bool TrySignIn(bool _fromGetUser) { return TrySignIn(_fromGetUser, false, false); }
        /// <summary>
        /// Only a plain call starts the five-second sign-in timer; calls from the get-user or
        /// success paths do not. Returns the current play_isSignedIn, which stays false for a new
        /// sign-in until the callback arrives. For example, TrySignIn() while signed out sets the
        /// timer to 5, calls play_BeginSignIn and returns false.
        /// </summary>
        public bool TrySignIn(bool _fromGetUser, bool _fromsigninsuccess, bool _clickedsignin)
        {
            if (isSigningIn == false && (_fromGetUser == false) && (_fromsigninsuccess == false))
            {
                isSigningIn = true;
                isSigningInTime = isSigningInTimeMax;
            }

            // After the player has canceled sign-in, only an explicit click retries;
            // TryOpenUserScreen passes _clickedsignin as true.
            if (service_signinCanceled && (_clickedsignin == false))
            {
                isSigningIn = false;
                return play_isSignedIn;
            }

            if (play_isSignedIn == false)
            {
                play_BeginSignIn();
            }
            else
            {
                isSigningIn = false; // Already signed in
                // Already signed in but with no online user ID and no web request running, so the
                // success path is rerun. _fromGetUser is passed on so that SignInSuccess skips
                // fetching the user when the caller is the get-user flow itself.
                if ((OnlineUserID == -1) && (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.none))
                    SignInSuccess(_fromGetUser);
            }

            return play_isSignedIn;
        }

        public bool IsSignedIn()
        {
            return service_isSignedIn;
        }

        /// <summary>
        /// Acts only while signed in. The timer is reset before the isSigningIn check, so a pending
        /// sign-in postpones the recheck by another five seconds. When the play session has gone,
        /// it signs out of play and saves everything. It then sets wantToSignOut so that Update
        /// performs SignOut.
        /// </summary>
        private void Refresh_IsSignedIn()
        {
            if (!service_isSignedIn)
                return;

            service_isSignedIn_refreshtime = service_isSignedIn_refreshtime_max;
            if (isSigningIn)
                return;

            service_isSignedIn = play_isSignedIn;
            if (!service_isSignedIn)
            {
                ClearActiveUser();

                // Save errors are swallowed so the sign-out is still requested.
                try
                {
                    GameSettings.Global.GetScreenManager().applicationWillSave();
                    GameSettings.Global.SaveManager.SaveAllRequest(true);
                }
                catch { }

                wantToSignOut = true;
            }
        }

        private void ClearActiveUser()
        {
            play_SignOut();
        }

        /// <summary>
        /// While settings or user data are not loaded, or a save is running, it returns with
        /// wantToSignOut still set, so Update retries next frame. Past that point the flag is
        /// cleared even when no user is active or a switch is in progress. Signing out loads the
        /// empty service ID as the user.
        /// </summary>
        private void SignOut()
        {
            if (!GameSettings.Global.SaveManager.SettingsLoaded)
                return;

            if (!GameSettings.Global.SaveManager.UserDataLoaded)
                return;

            if (GameSettings.Global.SaveManager.IsSaving)
                return;

            wantToSignOut = false;

            if (string.IsNullOrEmpty(LastServiceID))
                return;

            if (isSwitchingUser)
                return;

            service_hasSignedOut = true;
            service_isSignedIn_refreshtime = service_isSignedIn_refreshtime_max;
            LoadNewUser("", true);
        }

        /// <summary>
        /// Three outcomes for a new ID when LastServiceID is empty. With offline data and no
        /// earlier sign-in, a merge dialog is shown. With no earlier sign-in on a non-fresh
        /// install, the offline files are copied and then loaded. Otherwise the new user is simply
        /// loaded. For the same ID, it only forces a get-user call when the online user is missing
        /// or its ID mismatches.
        /// </summary>
        public void SwitchUser(string new_serviceid)
        {
            if (!GameSettings.Global.SaveManager.SettingsLoaded)
                return;

            if (!GameSettings.Global.SaveManager.UserDataLoaded)
                return;

            // Cleared before the checks below, so an empty ID or a switch already in progress
            // drops the request instead of retrying it.
            wantToSwitchUser = false;

            if (string.IsNullOrEmpty(new_serviceid))
                return;

            if (isSwitchingUser)
                return;

            wantToSignOut = false;

            service_isSignedIn_refreshtime = service_isSignedIn_refreshtime_max;

            if (!EqualsLastServiceID(new_serviceid))
            {
                if (string.IsNullOrEmpty(LastServiceID))
                {
                    if (GameSettings.Global.SaveManager.OfflineUserFile_hasData && (GameSettings.Global.SaveManager.HasEverBeenSignedIn == false))
                    {
                        isSwitchingUser = true;

                        // The "no" button cancels and the "transfer" button confirms copying the
                        // offline progress to the new user.
                        CommonMsgScreenBase msgscreen = new CommonMsgScreenBase(StringsBase.Get("user_merge_title"), 0f, string.Format("{0}\n\n{1}", StringsBase.Get("user_merge_newuser"), StringsBase.Get("user_merge_copyfrom")), 0f, true);
                        msgscreen.AddButton(true, "no", 175, StringsBase.Get("com_btn_cancel"));
                        msgscreen.AddButton(false, "transfer", 175, StringsBase.Get("com_yes"));
                        msgscreen.Selected += delegate(Object sender, CommonMsgBtnEventArgs e)
                        {
                            if (e.ID_string == "transfer")
                            {
                                // Runs when the requested load of new_serviceid finishes, with
                                // lc_sender as the loaded data. It merges the current offline data
                                // into that data, adopts the new ID, loads the merged result, then
                                // saves user data and roaming settings and fetches the online
                                // user. isSwitchingUser is cleared and the handler unsubscribes
                                // even when the sender is null or the merge throws, so it runs
                                // once.
                                loadUsercompleteDelegate = delegate(Object lc_sender, EventArgs lc_e)
                                {
                                    if (lc_sender != null)
                                    {
                                        try
                                        {
                                            SavedUserDataBase savedUserData = (SavedUserDataBase)lc_sender;
                                            SavedUserDataBase activeUserData = GameSettings.Global.SaveManager.ActiveDataToSaveData();
                                            SavedUserDataBase mergedSaveData = GameSettings.Global.SaveManager.MergeUserData(activeUserData, GameSettings.Global.ServiceManager.LastServiceID,
                                                                                        savedUserData, new_serviceid);
                                            GameSettings.Global.ServiceManager.LastServiceID = new_serviceid;
                                            GameSettings.Global.SaveManager.ClearUserData(new_serviceid);
                                            GameSettings.Global.SaveManager.LoadValuesFrom(mergedSaveData);
                                            GameSettings.Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.userdata_save | SaveManagerBase.SaveLoadRequestFlag.roamingsettings_save);

                                            GameSettings.Global.GlobalServicesManager.GlobalServices_GetUser();
                                        }
                                        catch { }
                                    }

                                    isSwitchingUser = false;
                                    GameSettings.Global.SaveManager.LoadUserDataCompleteEvent -= loadUsercompleteDelegate;
                                    loadUsercompleteDelegate = null;
                                };
                                GameSettings.Global.SaveManager.LoadUserDataCompleteEvent += loadUsercompleteDelegate;
                                GameSettings.Global.SaveManager.LoadUserDataRequest(new_serviceid, false);
                            }
                            else
                            {
                                // Declining loads the new user's own data without merging.
                                isSwitchingUser = false;
                                LoadNewUser(new_serviceid, false);
                            }
                        };

                        GameSettings.Global.GetScreenManager().AddScreen(msgscreen);
                        return;
                    }
                    else if ((GameSettings.Global.SaveManager.HasEverBeenSignedIn == false) && (GameSettings.Global.SaveManager.IsFreshInstall == false))
                    {
                        GameSettings.Global.SaveManager.CopyOfflineUserFiles(new_serviceid);
                    }
                }

                LoadNewUser(new_serviceid, false);
            }
            else
            {
                if (GameSettings.Global.IsInitialized && !GameSettings.Global.ServiceManager.IsSigningInOrGettingUser()) // Force a get user
                {
                    if ((GameSettings.Global.ServiceManager.OnlineUser == null) || (GameSettings.Global.ServiceManager.OnlineUserID != GameSettings.Global.ServiceManager.OnlineUser.UserID))
                        GameSettings.Global.GlobalServicesManager.GlobalServices_GetUser();
                }
            }
        }

        /// <summary>
        /// The order matters: leave gameplay screens, clear the online values, then clear and
        /// reload the user data and save roaming settings. An empty ID with _signout shows the
        /// signed-out message.
        /// </summary>
        private void LoadNewUser(string _new_serviceid, bool _signout)
        {
            ReturnToMainMenu_IfNeeded();

            GameSettings.Global.GlobalServicesManager.ClearUserValues(true, _new_serviceid);
            GameSettings.Global.SaveManager.ClearUserData(_new_serviceid);
            GameSettings.Global.SaveManager.LoadUserDataRequest(_new_serviceid, true);
            GameSettings.Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.roamingsettings_save);

            if (_signout)
            {
                if ((_new_serviceid == null) || (_new_serviceid.Length == 0))
                    GameSettings.Global.DisplayMessage(StringsBase.Get("user_signedout"));
            }
        }

        protected abstract String msg_user_onlinefirst_string { get; }
        protected abstract String msg_user_pleasewait_string { get; }
        protected abstract String msg_service_connectfailed_string { get; }

        protected abstract void ReturnToMainMenu_IfNeeded();
        protected abstract void OpenLoginScreen();
        protected abstract void OpenUserScreen();

        /// <summary>
        /// Opens the screen at once when signed in with an online user that isn't auto-created.
        /// Otherwise, if a get-user request is running, the player is asked to wait. In any other
        /// case the request is deferred through wantToOpenUserScreen. Update passes that request to
        /// TrySignInCompleted once no user request is running.
        /// </summary>
        public void TryOpenUserScreen()
        {
            if (GameSettings.Global.GlobalServicesManager.IsOnline() == false) // Sanity check to see if we are online
            {
                GameSettings.Global.DisplayMessage(msg_user_onlinefirst_string);
                return;
            }

            // A user signed in with a user name and password has no Google Play player to sign in.
            bool accountUser = string.IsNullOrEmpty(LastServiceID) && OnlineUser != null;
            // When accountUser is true, the || short-circuits, so TrySignIn is not called at all.
            if ((accountUser || GameSettings.Global.ServiceManager.TrySignIn(false, false, true)) && (GameSettings.Global.ServiceManager.OnlineUser != null) && (GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated == false)) // Already signed in (and online), open
            {
                wantToOpenUserScreen = false;
                OpenUserScreen();
                return;
            }

            if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.getuser)
            {
                GameSettings.Global.DisplayMessage(msg_user_pleasewait_string);
                return;
            }

            wantToOpenUserScreen = true;
        }

        /// <summary>
        /// Clears the flag first so the deferred open runs once. Online and signed-in state are
        /// checked again, because they can change while the request waited.
        /// </summary>
        private void TrySignInCompleted()
        {
            if (wantToOpenUserScreen)
            {
                wantToOpenUserScreen = false;

                if (GameSettings.Global.GlobalServicesManager.IsOnline() == false) // Sanity check to see if we are online
                {
                    GameSettings.Global.DisplayMessage(msg_user_onlinefirst_string);
                    return;
                }

                if ((GameSettings.Global.ServiceManager.IsSignedIn()) && (GameSettings.Global.ServiceManager.OnlineUser != null) && (GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated == false)) // Already signed in (and online), open
                {
                    OpenUserScreen();
                    return;
                }

                // No Google Play player: the player can sign in with a user name and password
                // instead. "Google play" fills the {0} placeholder of the connect-failed text.
                OpenLoginScreen();
                GameSettings.Global.DisplayMessage(string.Format(msg_service_connectfailed_string, "Google play"));
            }
        }

        /// <summary>
        /// Opens a fixed web page through GameSettings.Global.OpenUrl; any exception is swallowed.
        /// </summary>
        public void OpenChat(String _friend_serviceid)
        {
            try
            {
                GameSettings.Global.OpenUrl("https://hangouts.google.com/");
            }
            catch { }
        }

        /// <summary>
        /// The same value is returned on every call, whatever the sign-in state.
        /// </summary>
        public UserServiceEnum GetCurrentUserService()
        {
            return UserServiceEnum.GooglePlus;
        }

        public String GetServiceIDString()
        {
            return play_UserId;
        }

        public String GetDisplayName()
        {
            return play_DisplayName;
        }

        /// <summary>
        /// Maps null to the empty string so callers can compare or format it directly.
        /// </summary>
        public String LastServiceID_nonnull
        {
            get
            {
                if (LastServiceID == null)
                    return "";
                else
                    return LastServiceID;
            }
        }

        /// <summary>
        /// Null and empty count as equal. For example, LastServiceID null with "" gives true, "a"
        /// with "a" gives true, and null with "a" gives false. The value is read through
        /// GameSettings.Global.ServiceManager rather than this instance.
        /// </summary>
        public bool EqualsLastServiceID(String _serviceid)
        {
            return (string.IsNullOrEmpty(_serviceid) && string.IsNullOrEmpty(GameSettings.Global.ServiceManager.LastServiceID)) ||
                    (GameSettings.Global.ServiceManager.LastServiceID == _serviceid);
        }

        /// <summary>
        /// While a sign-in is pending it only counts down; at 60 frames per second the five-second
        /// limit lasts about 300 frames. Otherwise it handles one deferred request per frame in
        /// priority order. The refresh countdown only advances when no request is pending.
        /// </summary>
        public void Update(GameTime _gameTime)
        {

            if (isSigningIn)
            {
                if (isSigningInTime > 0)
                    isSigningInTime -= (float)_gameTime.ElapsedGameTime.TotalSeconds;

                if (isSigningInTime <= 0)
                    isSigningIn = false;
            }
            else
            {
                // Switches to the current play player's ID.
                if (wantToSwitchUser)
                    SwitchUser(GetServiceIDString());
                else if (wantToSignOut)
                    SignOut();
                else if (wantToOpenUserScreen)
                {
                    // The deferred user screen waits until no switch, sign-in, get-user or
                    // create-user request is running.
                    if (isSwitchingUser == false && isSigningIn == false && GameSettings.Global != null &&
                        GameSettings.Global.GlobalServicesManager != null && GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction != GlobalServicesManagerBase.WebServiceUserAction.getuser &&
                        GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction != GlobalServicesManagerBase.WebServiceUserAction.createuser)
                        TrySignInCompleted();
                }
                else if (service_isSignedIn)
                {
                    this.service_isSignedIn_refreshtime -= (float)_gameTime.ElapsedGameTime.TotalSeconds;
                    if (service_isSignedIn_refreshtime < 0)
                        Refresh_IsSignedIn();
                }
            }
        }

        /// <summary>
        /// Standard dispose pattern; finalization is suppressed after the managed cleanup.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the avatar texture before the base class is disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (avatar_texture != null && !avatar_texture.IsDisposed)
                avatar_texture.Dispose();

            avatar_texture = null;
            base.Dispose();
        }

        /// <summary>
        /// hasDownloadedAvatar_serviceid records which player the cached texture belongs to, so a
        /// change of player forces a new download.
        /// </summary>
        private bool isDownloadingAvatar = false;
        private bool hasDownloadedAvatar = false;
        private String hasDownloadedAvatar_serviceid;
        private Texture2D avatar_texture;

        public bool HasDownloadedAvatar { get { return hasDownloadedAvatar && (avatar_texture != null) && !avatar_texture.IsDisposed && hasDownloadedAvatar; } }

        /// <summary>
        /// Returns the cached texture when it belongs to the current player. Otherwise it discards
        /// the old texture and starts an async download. It returns null, since avatar_texture was
        /// just cleared, until the callback stores the image, so callers poll. It also returns null
        /// while signed out, while a download runs, or without a graphics device.
        /// </summary>
        public Texture2D GetProfilePicture(GraphicsDevice _graphicsdevice)
        {
            if (IsSignedIn() == false)
                return null;

            if (isDownloadingAvatar)
                return null;

            if (hasDownloadedAvatar && (avatar_texture != null) && !avatar_texture.IsDisposed && (hasDownloadedAvatar_serviceid == GetServiceIDString()))
                return avatar_texture;

            if (_graphicsdevice == null)
                return null;

            if (avatar_texture != null && !avatar_texture.IsDisposed)
                avatar_texture.Dispose();

            avatar_texture = null;
            hasDownloadedAvatar = false;
            hasDownloadedAvatar_serviceid = null;

            try
            {
                if ((play_user != null) && play_user.HasIconImage)
                {
                    isDownloadingAvatar = true;
                    Uri uri = new Uri(play_user.IconImageUrl);
                    WebClient web = new WebClient();
                    // Stores the texture only for an uncanceled, error-free, non-empty download.
                    // isDownloadingAvatar is cleared in every case, so the next call can retry.
                    web.DownloadDataCompleted += delegate(object s, DownloadDataCompletedEventArgs e)
                    {
                        try
                        {
                            if (!e.Cancelled && e.Error == null && e.Result != null && e.Result.Length > 0)
                            {
                                MemoryStream ms = new MemoryStream(e.Result);
                                avatar_texture = Texture2D.FromStream(_graphicsdevice, ms);
                                hasDownloadedAvatar = true;
                                hasDownloadedAvatar_serviceid = GetServiceIDString();
                            }
                        }
                        catch { }
                        isDownloadingAvatar = false;
                    };
                    web.DownloadDataAsync(uri);
                }
            }
            catch
            {
                // Reached when the URL or the client setup throws, so a later call can try again.
                isDownloadingAvatar = false;
            }

            return avatar_texture;
        }

        /// <summary>
        /// Marks the service as signed in before the shared success path runs.
        /// </summary>
        protected override void servicebase_SignInSucess()
        {
            service_isSignedIn = true;
            SignInSuccess(false);
        }

        /// <summary>
        /// Ends the sign-in wait and flags a user switch when the play player differs from
        /// LastServiceID. It also starts the avatar download. Fetching the online user is skipped
        /// when the caller asks for that or when a switch is pending.
        /// </summary>
        protected virtual void SignInSuccess(bool _skipGetUser)
        {
            isSigningIn = false;

            service_hasSignedOut = false;
            if (!EqualsLastServiceID(GetServiceIDString()))
                wantToSwitchUser = true;

            // Get Profile Picture
            if ((GameSettings.Global != null) && (GameSettings.Global.GetScreenManager() != null))
                GetProfilePicture(GameSettings.Global.GetScreenManager().GraphicsDevice);

            // Get the online user
            if (GameSettings.Global.IsInitialized &&
                !_skipGetUser &&
                !wantToSwitchUser)
            {
                GameSettings.Global.GlobalServicesManager.GlobalServices_GetUser(true);
            }
        }

        /// <summary>
        /// True during a timed sign-in or a get-user or create-user web request. Returns false for
        /// the web part before GameSettings.Global or its services manager exists.
        /// </summary>
        public bool IsSigningInOrGettingUser()
        {
            return (isSigningIn) ||
                    ((GameSettings.Global != null) && (GameSettings.Global.GlobalServicesManager != null) &&
                    ((GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.getuser) || 
                     (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.createuser)));
        }

        /// <summary>
        /// A canceled sign-in requests a sign-out through Update; any failure ends the sign-in
        /// wait.
        /// </summary>
        protected override void servicebase_SignInFailed()
        {
            if (service_signinCanceled)
                wantToSignOut = true;

            isSigningIn = false;
        }

        /// <summary>
        /// Play submission uses the score's Points cast to long. Only _extra[0] is used, passed as
        /// a string tag. Play errors are swallowed.
        /// </summary>
        public virtual void SubmitLeaderboardScore(ref Score _mscore, String _leaderboardname, int _leaderboardid, int[] _extra)
        {
            // The games service's board takes the score of an online user too.
            if (OnlineUser != null)
                GameSettings.Global.GlobalServicesManager.GlobalServices.SaveScore(_leaderboardid, _mscore);
            try
            {
                if (_extra != null && _extra.Length > 0)
                    Android.Gms.Games.GamesClass.Leaderboards.SubmitScore(GameSettings.Global.ServiceManager.mGoogleApiClient, _leaderboardname, (long)_mscore.Points, _extra[0].ToString());
                else
                    Android.Gms.Games.GamesClass.Leaderboards.SubmitScore(GameSettings.Global.ServiceManager.mGoogleApiClient, _leaderboardname, (long)_mscore.Points);
            }
            catch { }
        }

        /// <summary>
        /// Linear search that returns the first friend with a matching ID, or null when none
        /// matches or the list is null.
        /// </summary>
        public OnlineFriend? GetFriend(int _friend_userid)
        {
            if (OnlineFriends != null)
            {
                foreach (OnlineFriend fr in OnlineFriends)
                {
                    if (fr.UserID == _friend_userid)
                        return fr;
                }
            }
            return null;
        }
    }
}
