using System;
using System.Collections.Generic;
using System.Linq;
using SharedClasses;
using SolneRix;
using SolneRix.MinetixGamesServiceReference;
using SharedClasses.Network;

#if WINDOWS_PHONE || WINDOWS_STOREAPP
using  Windows.System;
#else
#endif
#if IOS
using  Foundation;
using  UIKit;
#endif
#if __ANDROID__
using Android.Runtime;
#endif


namespace SharedClasses
{
    public abstract class GlobalServicesManagerBase
    {
        public enum WebServiceUserAction
        { getuser=0, signin=1, createuser=2,
        getfriends=3, findfriend=4,
        getchallenges=5, challengeplayed=6, sendchallenge=7, challenges_removegame=8, challenge_joinpasscodegame=9,
        turn_getgames=10, turn_getgame=11, turn_played=12, turn_removegame=13, turn_newgame=14, turn_joinrandomgame=15, turn_joinpasscodegame=16,
        dc_getmonth=17, dc_getday=18, dc_getprevious=19, dc_getmonthdays=20, dc_challengecomplete=21,
        none=22}


        public GlobalServices GlobalServices;


        protected bool useCloudSaves;
        protected Dictionary<string, SavedData> cloud_saves;


        private WebServiceUserAction lastWebServiceUserAction = WebServiceUserAction.none;
        public WebServiceUserAction CurrentWebServiceUserAction = WebServiceUserAction.none;
        const float WebServiceUserAction_resettimeMax = 20.0f;
        float WebServiceUserAction_resettime = 0;

        public bool NeedRefreshServiceData;

        
        protected abstract string gameurl_string { get; }


        protected abstract string msg_getdatafailedmexond_string { get; }
        
        public bool IgnoreSignInErrors = false;
        public bool IgnoreCreateUserErrors = false;


        


        private bool isGettingCloudSaves;


        protected bool useChallenges = true;
        public ChallengeData[] Challenges_MyTurn;
        public ChallengeData[] Challenges_Waiting;
        public ChallengeData[] Challenges_Completed;
        public int Challenges_HasNews;
        abstract protected string msg_battlejoinowngame_string { get; }
        abstract protected string msg_battlesendfailed_string { get; }
        abstract protected string msg_battlecodenotfound_string { get; }
        abstract protected string msg_battlealreadyjoined_string { get; }
        abstract protected string msg_battlejoinfailed_string { get; }
        

        
        private bool isGettingChallenges;
        private bool challenges_updateNews;

        public DateTime Challenge_ListsCatched;




        public TurnInfo[] Turn_MyTurn;
        public TurnInfo[] Turn_Waiting;
        public TurnInfo[] Turn_Completed;
        public int Turn_HasNews;


        private bool turn_updateNews;


        protected bool useTurn;
        private bool turn_isGettingGames;
        public DateTime Turn_ListsCatched;

        public TurnData Turn_CurrentData;
        public DateTime Turn_CurrentDataCatched;

        protected bool invite_openChatOnNoMuser;
        protected bool invite_code_send_EmailSms;
        string invite_code_sendTo_EmailSms;


        internal GlobalServicesManagerBase()
        {
            CurrentWebServiceUserAction = WebServiceUserAction.none;

            isGettingChallenges = false;
            turn_isGettingGames = false;
            isGettingCloudSaves = false;
            
            GlobalServices = new GlobalServices();
            GlobalServices.SaveScoreCompletedEvent += new SavedScoreEventHandler(GlobalServices_SaveScoreCompletedEvent);
        }

        public virtual void Update(float _elapsedTime)
        {
            Communicator.DispatchCallbacks();
            if (CurrentWebServiceUserAction != WebServiceUserAction.none)
            {
                if (CurrentWebServiceUserAction != lastWebServiceUserAction)
                {
                    WebServiceUserAction_resettime = WebServiceUserAction_resettimeMax;
                    lastWebServiceUserAction = CurrentWebServiceUserAction;
                }
                else if (WebServiceUserAction_resettime > 0)
                {
                    WebServiceUserAction_resettime -= _elapsedTime;
                    if (WebServiceUserAction_resettime <= 0)
                    {
                        CurrentWebServiceUserAction = WebServiceUserAction.none;
                        lastWebServiceUserAction = CurrentWebServiceUserAction;
                    }
                }
            }
        }
        
        public bool IsOnline()
        {
            return Reachability.IsOnline();
        }


        public void Dispose()
        {
            GlobalServices = null;
        }


        protected virtual void GlobalServices_SaveScoreCompletedEvent(object sender, SavedScoreEventArgs e)
        {
        }

        public void GlobalServices_GetUser()
        {
            GlobalServices_GetUser(false);
        }
        public void GlobalServices_GetUser(bool _fromsigninsucess)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) { return; }
                    
            if (!GameSettings.Global.ServiceManager.TrySignIn(true, _fromsigninsucess, false)) { return; }
                    
            CurrentWebServiceUserAction = WebServiceUserAction.getuser;
            GlobalServices.GetUserCompletedEvent += GlobalServices_GetUserCompletedEvent;
            GlobalServices.GetUser(GameSettings.Global.ServiceManager.play_DisplayName, GameSettings.Global.ServiceManager.play_UserId, UserServiceEnum.Android, GameSettings.Global.GameId);
        }


        void GlobalServices_GetUserCompletedEvent(object sender, SolneRix.UserDataEventArgs e)
        {
            CurrentWebServiceUserAction = WebServiceUserAction.none;
            GlobalServices.GetUserCompletedEvent -= GlobalServices_GetUserCompletedEvent;

            if (e == null || e.userData == null || e.userData.DisplayName == null || e.userData.Error != null)
            {
                if (e == null || e.userData == null) 
                {
                    // network probably down

                    this.GlobalServices_SignOut(true, false);
                }
            }
            else
            { // login successfull
                bool newUser = false;

                GameSettings.Global.ServiceManager.OnlineUserID = e.userData.UserID;
                GameSettings.Global.ServiceManager.OnlineUserKey = e.userData.UserKey;
                GameSettings.Global.ServiceManager.OnlineUser = e.userData;

                this.RefreshServiceData(true, false);

                GetUserSuccessful(newUser);

            }
        }
        public void RefreshServiceData(bool _openPushChannel, bool _skipGet)
        {
            NeedRefreshServiceData = false;

            refreshServiceData(_openPushChannel, _skipGet);

            if (!_skipGet)
            {
                GlobalServices_GetSavedData();
                GlobalServices_GetChallenges(true, false);
                GlobalServices_Turn_GetGames(true, false);
            }

            if (_openPushChannel == true && !GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated)
            {
                GameSettings.Global.PushManager.OpenChannelAndUploadAsync();
            }
        }
        protected abstract void refreshServiceData(bool _openPushChannel, bool _skipGet);

        protected virtual void GetUserSuccessful(bool _isNewUser)
        {
            // child response
        }

        public void GlobalServices_SignOut(bool from_getuserfailed, bool ignorewebaction)
        {
            if (!ignorewebaction &&
                CurrentWebServiceUserAction != WebServiceUserAction.none)
            {
                return;
            }

            bool cleardata = from_getuserfailed && GameSettings.Global.ServiceManager.OnlineUserID < 0;

            GameSettings.Global.ServiceManager.LastServiceID = null;
            ClearUserValues(true);
            
            // force refresh of plistdata
            if (!cleardata)
            {
                GameSettings.Global.SaveManager.ClearUserData(GameSettings.Global.ServiceManager.LastServiceID_nonnull);
                GameSettings.Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.userdata_load);
            }

            SignOutSuccessful();
        }
        public void ClearUserValues(bool closePushChannel)
        {
            ClearUserValues(closePushChannel, null);
        }
        public void ClearUserValues(bool closePushChannel, string _loading_serviceid)
        {
            if (closePushChannel && GameSettings.Global.ServiceManager.OnlineUserID != -1)
            {
                GameSettings.Global.PushManager.CloseChannelAndUploadAsync();
            }
            
            GameSettings.Global.ServiceManager.OnlineUserID = -1;
            GameSettings.Global.ServiceManager.OnlineUserKey = null;
            GameSettings.Global.ServiceManager.OnlineUser = null;
            GameSettings.Global.ServiceManager.OnlineFriends.Clear();

            if (cloud_saves != null) { cloud_saves.Clear(); }
            cloud_saves = null;

            Challenges_HasNews = 0;
            Challenges_Completed = null;
            Challenges_MyTurn = null;
            Challenges_Waiting = null;

            Turn_HasNews = 0;
            Turn_Completed = null;
            Turn_MyTurn = null;
            Turn_Waiting = null;
        }
        protected virtual void SignOutSuccessful()
        {
            // child response
        }

        public void GlobalServices_SignIn(string userName, string passWord)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) { return; }
            CurrentWebServiceUserAction = WebServiceUserAction.signin;

            GlobalServices.SignInCompletedEvent += new UserDataEventHandler(GlobalServices_SignInCompletedEvent);

            int autocreateduser_userid = -1;
            string autocreateduser_userkey = null;

            if (GameSettings.Global.ServiceManager.OnlineUser != null && GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated &&
                !GameSettings.Global.SaveManager.OfflineUserFile_hasData)
            {
                autocreateduser_userid = GameSettings.Global.ServiceManager.OnlineUser.UserID;
                autocreateduser_userkey = GameSettings.Global.ServiceManager.OnlineUser.UserKey;
            }

            GlobalServices.SignIn(userName, passWord, autocreateduser_userid, autocreateduser_userkey, GameSettings.Global.GameId);
        }

        void GlobalServices_SignInCompletedEvent(object sender, UserDataEventArgs e)
        {
            CurrentWebServiceUserAction = WebServiceUserAction.none;

            GlobalServices.SignInCompletedEvent -= GlobalServices_SignInCompletedEvent;

            if (e == null || e.userData == null || e.userData.UserName == null || e.userData.Error != null)
            {
                string loginFailed;
                if (e != null && e.userData != null && e.userData.Error != null)
                {
                    loginFailed = e.userData.Error;
                }
                else
                {
                    loginFailed = "Sign In Failed!";
                }
                if (!IgnoreSignInErrors)
                {
                    GameSettings.Global.DisplayMessage(loginFailed);
                }
            }
            else
            { // login successfull

                if (GameSettings.Global.ServiceManager.OnlineUserID != -1)
                {
                    GameSettings.Global.PushManager.CloseChannelAndUploadAsync();
                }

                GameSettings.Global.ServiceManager.OnlineUserID = e.userData.UserID;
                GameSettings.Global.ServiceManager.OnlineUserKey = e.userData.UserKey;
                GameSettings.Global.ServiceManager.OnlineUser = e.userData;

                SignInSuccessful();

                this.RefreshServiceData(true, false);

            }
        }

        protected virtual void SignInSuccessful()
        {
            // child response
        }
        
        public void GlobalServices_CreateUser(string userName, string email, string passWord)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) { return; }
            CurrentWebServiceUserAction = WebServiceUserAction.createuser;

            GlobalServices.CreateUserCompletedEvent += new UserDataEventHandler(GlobalServices_CreateUserCompletedEvent);

            int autocreateduser_userid = -1;
            string autocreateduser_userkey = null;

            if (GameSettings.Global.ServiceManager.OnlineUser != null && GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated &&
                !GameSettings.Global.SaveManager.OfflineUserFile_hasData)
            {
                autocreateduser_userid = GameSettings.Global.ServiceManager.OnlineUser.UserID;
                autocreateduser_userkey = GameSettings.Global.ServiceManager.OnlineUser.UserKey;
            }

            GlobalServices.CreateUser(userName, email, passWord, autocreateduser_userid, autocreateduser_userkey, GameSettings.Global.GameId);
        }

        void GlobalServices_CreateUserCompletedEvent(object sender, UserDataEventArgs e)
        {
            CurrentWebServiceUserAction = WebServiceUserAction.none;

            GlobalServices.CreateUserCompletedEvent -= GlobalServices_CreateUserCompletedEvent;

            if (e == null || e.userData == null || e.userData.UserName == null || e.userData.Error != null)
            {
                string createUserFailed;
                if (e != null && e.userData != null && e.userData.Error != null)
                {
                    createUserFailed = e.userData.Error;
                }
                else
                {
                    createUserFailed = "Create User Failed!";
                }
                if (!IgnoreCreateUserErrors)
                {
                    GameSettings.Global.DisplayMessage(createUserFailed);
                }
            }
            else
            { // createUser successfull

                if (GameSettings.Global.ServiceManager.OnlineUserID != -1)
                {
                    GameSettings.Global.PushManager.CloseChannelAndUploadAsync();
                }
                GameSettings.Global.ServiceManager.OnlineUserID = e.userData.UserID;
                GameSettings.Global.ServiceManager.OnlineUserKey = e.userData.UserKey;
                GameSettings.Global.ServiceManager.OnlineUser = e.userData;

                RefreshServiceData(true, true);


                CreateUserSuccessful();
            }
        }

        protected virtual void CreateUserSuccessful()
        {
            // child response
        }


        public void GlobalServices_GetFriends()
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) { return; }
            CurrentWebServiceUserAction = WebServiceUserAction.getfriends;

            GlobalServices.GetFriendsCompletedEvent += new FriendsDataEventHandler(GlobalServices_GetFriendsCompletedEvent);
            GlobalServices.GetFriends(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, GameSettings.Global.GameId, UserServiceEnum.Android);

        }
        void GlobalServices_GetFriendsCompletedEvent(object sender, FriendsDataEventArgs e)
        {
            GlobalServices.GetFriendsCompletedEvent -= GlobalServices_GetFriendsCompletedEvent;

            try
            {
                if ((e != null) && (e.friendsData != null))
                {
                    if (e.friendsData.ServiceIDs != null && e.friendsData.ServiceIDs.Length > 0)
                    {
                        for (int i = 0; i < e.friendsData.ServiceIDs.Length; i++)
                        {
                            if (e.friendsData.ServiceIDs[i] != null && e.friendsData.ServiceIDs[i].Length > 0)
                            {
                                if (e.friendsData.FriendNames.Length > i)
                                {
#if __ANDROID__
									try {
	                                    var pendingResult = Android.Gms.Games.GamesClass.Players.LoadPlayer(GameSettings.Global.ServiceManager.mGoogleApiClient, e.friendsData.ServiceIDs[i]);

	                                    var res = pendingResult.Await(3000, Java.Util.Concurrent.TimeUnit.Milliseconds);

	                                    var playersResult = pendingResult != null ? res.JavaCast<Android.Gms.Games.IPlayersLoadPlayersResult>() : null;

	                                    if (
	                                        !pendingResult.IsCanceled &&
	                                        playersResult != null
	                                        && playersResult.Players != null && playersResult.Players.Count > 0)
	                                    {
	                                        e.friendsData.FriendNames[i] = ((Android.Gms.Games.IPlayer)playersResult.Players.Get(0)).DisplayName;
	                                    }
									}
									catch {
									}
#endif
                                }
                            }
                        }
                    }
                    GameSettings.Global.ServiceManager.OnlineFriends.Clear();

                    for (int i = 0; i < e.friendsData.FriendIDs.Length; i++)
                    {
                        string serviceId = e.friendsData.ServiceIDs[i];
                        if (serviceId != null && serviceId.Length == 0)
                        {
                            serviceId = null;
                        }
                        GameSettings.Global.ServiceManager.OnlineFriends.Add(new ServiceManagerBase.OnlineFriend() { UserID = e.friendsData.FriendIDs[i], DisplayName = GameSettings.Global.ToDrawableString(e.friendsData.FriendNames[i]), PlayID = serviceId });
                    }
                }
            }
            catch { 
            }
            CurrentWebServiceUserAction = WebServiceUserAction.none;
        }

        public event FriendDataEventHandler GlobalServices_AddFriendCompletedEH;

        public void GlobalServices_AddFriend(string friend_serviceId, string friend_displayname, UserServiceEnum userService)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) {
                if(GlobalServices_AddFriendCompletedEH != null)
                    GlobalServices_AddFriendCompletedEH(this, null);
                return;
            }
            CurrentWebServiceUserAction = WebServiceUserAction.findfriend;

            GlobalServices.AddFriendCompletedEvent += GlobalServices_AddFriendCompletedEvent;
            GlobalServices.AddFriend(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, friend_displayname, friend_serviceId, userService, GameSettings.Global.GameId);

        }
        void GlobalServices_AddFriendCompletedEvent(object sender, FriendDataEventArgs e)
        {
            CurrentWebServiceUserAction = WebServiceUserAction.none;
            GlobalServices.AddFriendCompletedEvent -= GlobalServices_AddFriendCompletedEvent;
            if (e == null || e.friendData == null || e.friendData.DisplayName == null || e.friendData.Error != null)
            {
                string findFriendFailed;
                if (e != null && e.friendData != null && e.friendData.Error != null)
                {
                    findFriendFailed = e.friendData.Error;
                }
                else
                {
                    findFriendFailed = "Find Friend Failed!";
                }
                if (GlobalServices_AddFriendCompletedEH == null)
                {
                    GameSettings.Global.DisplayMessage(findFriendFailed);
                }
            }
            else
            {
                GameSettings.Global.ServiceManager.OnlineFriends.Add(new ServiceManagerBase.OnlineFriend() { UserID = e.friendData.UserID, DisplayName = GameSettings.Global.ToDrawableString(e.friendData.DisplayName), PlayID = e.friendData.ServiceID });
            }

            try
            {
                if (GlobalServices_AddFriendCompletedEH != null)
                    GlobalServices_AddFriendCompletedEH(null, e);
            }
            catch { }
        }

        public void GlobalServices_GetSavedData()
        {
            if (!useCloudSaves) { return; }
            
            if (GameSettings.Global.ServiceManager.OnlineUser == null ||
                GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated)
            {
                return;
            }
            

            if (isGettingCloudSaves) { return; }

            isGettingCloudSaves = true;

            GlobalServices.GetSavedDataCompletedEvent += new SavedDataEventHandler(GlobalServices_GetSavedDataCompletedEvent);
            GlobalServices.GetSavedData(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.GameId);
        }
        public void GlobalServices_GetSavedDataCompletedEvent(object sender, SavedDataEventArgs e)
        {
            isGettingCloudSaves = false;

            GlobalServices.GetSavedDataCompletedEvent -= GlobalServices_GetSavedDataCompletedEvent;
            if (e != null && e.savesData != null)
            {
                if (cloud_saves == null)
                {
                    cloud_saves = new Dictionary<string, SavedData>();
                }
                else
                {
                    cloud_saves.Clear();
                }

                foreach (SavedData sd in e.savesData.SavesData)
                {
                    if (cloud_saves.ContainsKey(sd.SaveName))
                    {
                        cloud_saves[sd.SaveName] = sd;
                    }
                    else
                    {
                        cloud_saves.Add(sd.SaveName, sd);
                    }
                }

                GetCloudSavesCompleted();
            }
        }

        public virtual void GetCloudSavesCompleted()
        {
        }

        public void GlobalServices_SaveData(string saveName, string saveData)
        {
            if (!useCloudSaves) { return; }

            if (GameSettings.Global.ServiceManager.OnlineUser == null ||
                GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated)
            {
                return;
            }

            DateTime theTime = new DateTime(2000, 1, 1);

            if (cloud_saves != null && cloud_saves.ContainsKey(saveName))
            {
                theTime = cloud_saves[saveName].Dated;
            }

            GlobalServices.SaveDataCompletedEvent += new SaveDataEventHandler(GlobalServices_SaveDataCompletedEvent);
            GlobalServices.SaveData(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, GameSettings.Global.GameId, saveName, saveData, theTime);
        }
        public void GlobalServices_SaveDataCompletedEvent(object sender, SaveDataEventArgs e)
        {
            GlobalServices.SaveDataCompletedEvent -= GlobalServices_SaveDataCompletedEvent;
            if (e != null && e.savedData != null)
            {
                if (cloud_saves == null)
                {
                    cloud_saves = new Dictionary<string, SavedData>();
                }

                if (cloud_saves.ContainsKey(e.savedData.SaveName))
                {
                    cloud_saves[e.savedData.SaveName] = e.savedData;
                }
                else
                {
                    cloud_saves.Add(e.savedData.SaveName, e.savedData);
                }

                SaveCloudDataCompleted(e.savedData);
            }
        }

        public virtual void SaveCloudDataCompleted(SavedData saveData)
        {
        }

        


        public void GlobalServices_GetChallenges(bool ignoreWebServiceAction, bool updateNews)
        {
            if (!useChallenges) { return; }
                        
            if (GameSettings.Global.ServiceManager.OnlineUser == null ||
                GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated)
            {
                return;
            }

            if (ignoreWebServiceAction)
            {
                if (isGettingChallenges) { return; }
            }
            else
            {
                if (CurrentWebServiceUserAction != WebServiceUserAction.none) { return; }
            }

            if (CurrentWebServiceUserAction == WebServiceUserAction.none)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.getchallenges;
            }
            isGettingChallenges = true;
            challenges_updateNews = updateNews;

            GlobalServices.GetChallengesCompletedEvent += new GetChallengesCompletedEventArgs(GlobalServices_GetChallengeCompletedEvent);
            GlobalServices.GetChallenges(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, GameSettings.Global.GameId, updateNews);

        }

        void GlobalServices_GetChallengeCompletedEvent(object sender, GetChallengesData challengesData)
        {
            if (CurrentWebServiceUserAction == WebServiceUserAction.getchallenges)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.none;
            }
            isGettingChallenges = false;
            
            GlobalServices.GetChallengesCompletedEvent -= GlobalServices_GetChallengeCompletedEvent;

            if (challengesData != null)
            {
                Challenge_ListsCatched = DateTime.Now;

                Challenges_MyTurn = challengesData.challenges_myturn;
                Challenges_Waiting = challengesData.challenges_waiting;
                Challenges_Completed = challengesData.challenges_completed;

                Challenges_HasNews = 0;

                if(!challenges_updateNews)
                {
                    if (Challenges_MyTurn != null) { foreach (ChallengeData m in Challenges_MyTurn) { if (m != null && m.isNews) { Challenges_HasNews++; } } }
                    if (Challenges_Waiting != null) { foreach (ChallengeData w in Challenges_Waiting) { if (w != null && w.isNews) { Challenges_HasNews++; } } }
                    if (Challenges_Completed != null) { foreach (ChallengeData c in Challenges_Completed) { if (c != null && c.isNews) { Challenges_HasNews++; } } }
                }

                GetChallengesSuccessful();
            }

        }
        protected virtual void GetChallengesSuccessful()
        {
            // child response
        }


        public void GlobalServices_ChallengePlayed(int challengeID, int score)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) { return; }
            CurrentWebServiceUserAction = WebServiceUserAction.challengeplayed;

            GlobalServices.ChallengePlayedCompletedEvent += new ChallengePlayedCompletedEventArgs(GlobalServices_ChallengePlayedCompletedEvent);
            GlobalServices.ChallengePlayed(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, challengeID, score, GameSettings.Global.GameId);
        }
        void GlobalServices_ChallengePlayedCompletedEvent(object sender, bool isCompleted, bool isWinner, int challengerScore)
        {
            CurrentWebServiceUserAction = WebServiceUserAction.none;
            
            GlobalServices.ChallengePlayedCompletedEvent -= GlobalServices_ChallengePlayedCompletedEvent;

            if (challengerScore == -1)
            {
                string SendingFailed = "Send Challenge Failed!";

                GameSettings.Global.DisplayMessage(SendingFailed);
            }
            else
            { // sending successful

                GlobalServices_GetChallenges(true, true);

            }
        }
        public void GlobalServices_SendChallenge(string hostauthticket, int friendUserID, string friendServiceID, string friendDisplayName, UserServiceEnum friendUserService, string mapName)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) { return; }
            CurrentWebServiceUserAction = WebServiceUserAction.sendchallenge;

            GlobalServices.SendChallengeCompletedEvent += new SendChallengeCompletedEventHandler(GlobalServices_SendChallengeCompletedEvent);

            UserServiceEnum userService = GameSettings.Global.ServiceManager.GetCurrentUserService();

            if (friendUserService == UserServiceEnum.Local)
            {
                if (friendUserID > 0)
                {
                    GlobalServices.SendChallenge(hostauthticket, userService, GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, GameSettings.Global.ServiceManager.OnlineUser.DisplayName, friendUserID, null, friendDisplayName, friendUserService, mapName, GameSettings.Global.GameId);
                }
                else
                {
                    if (invite_code_send_EmailSms)
                    {
                        invite_code_sendTo_EmailSms = friendDisplayName;
                    }
                    GlobalServices.SendChallenge(hostauthticket, userService, GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, GameSettings.Global.ServiceManager.OnlineUser.DisplayName,0, null, friendDisplayName, friendUserService, mapName, GameSettings.Global.GameId);
                }
            }
            else
            {
                GlobalServices.SendChallenge(hostauthticket, userService, GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, GameSettings.Global.ServiceManager.OnlineUser.DisplayName, Math.Max(0, friendUserID), friendServiceID, friendDisplayName, friendUserService, mapName, GameSettings.Global.GameId);
            }
        }

        void GlobalServices_SendChallengeCompletedEvent(object sender, SendChallengeCompletedEventArgs e)
        {
            CurrentWebServiceUserAction = WebServiceUserAction.none;

            GlobalServices.SendChallengeCompletedEvent -= GlobalServices_SendChallengeCompletedEvent;

            if (e == null || e.challengeInvite == null || e.challengeInvite.turnid <= 0)
            {
                string SendingFailed = "Send Challenge Failed!";

                GameSettings.Global.DisplayMessage(SendingFailed);
            }
            else
            { // sending successful

                SendChallengeSuccessful(e.challengeInvite);

                GlobalServices_GetChallenges(true, true);
            }
        }

        protected virtual void SendChallengeSuccessful(TurnInvite challengeInvite)
        {
            // child response
            if (invite_openChatOnNoMuser)
            {
                if (!AskForChatOnNoMuser(challengeInvite))
                {
                    if (invite_code_send_EmailSms)
                    {
                        SendBattleCode(challengeInvite);
                    }
                }
            }
            else
            {
                if (invite_code_send_EmailSms)
                {
                    SendBattleCode(challengeInvite);
                }
            }
        }


        public event ChallengeDataEventHandler GlobalServices_Challenge_JoinPasscodeGameCompletedEH;

        public void GlobalServices_Challenge_JoinPasscodeGame(string passcode)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) {
                if (GlobalServices_Challenge_JoinPasscodeGameCompletedEH != null)
                    GlobalServices_Challenge_JoinPasscodeGameCompletedEH(this, null);
                return; 
            }
            if (this.Challenges_Waiting != null)
            {
                foreach (ChallengeData i in Challenges_Waiting)
                {
                    if (i.passcode == passcode) { GameSettings.Global.DisplayMessage(msg_battlejoinowngame_string); return; }
                }
            }
            CurrentWebServiceUserAction = WebServiceUserAction.challenge_joinpasscodegame;

            UserServiceEnum userService = GameSettings.Global.ServiceManager.GetCurrentUserService();

            GlobalServices.Challenge_JoinPasscodeGameCompletedEvent += GlobalServices_Challenge_JoinPasscodeGameCompletedEvent;
            GlobalServices.Challenge_JoinPasscodeGame(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, userService, passcode.Trim(), GameSettings.Global.GameId);

        }

        void GlobalServices_Challenge_JoinPasscodeGameCompletedEvent(object sender, ChallengeDataEventArgs e)
        {
            CurrentWebServiceUserAction = WebServiceUserAction.none;

            GlobalServices.Challenge_JoinPasscodeGameCompletedEvent -= GlobalServices_Challenge_JoinPasscodeGameCompletedEvent;

            string errmsg = null;
            if (e == null || e.challengeData == null || e.challengeData.challengeID <= 0)
            {
                if (e == null || e.challengeData == null)
                {
                    errmsg = msg_battlejoinfailed_string;
                }
                else if (e.challengeData.challengeID == 0)
                {
                    errmsg = msg_battlecodenotfound_string;
                }
                else if (e.challengeData.challengeID == -2)
                {
                    errmsg = msg_battlealreadyjoined_string;
                }

                if (errmsg != null)
                {
                    if (GlobalServices_Challenge_JoinPasscodeGameCompletedEH == null)
                        GameSettings.Global.DisplayMessage(errmsg);
                }

            }

            try
            {
                if (GlobalServices_Challenge_JoinPasscodeGameCompletedEH != null)
                    GlobalServices_Challenge_JoinPasscodeGameCompletedEH(errmsg, e);
            }
            catch
            { }
        }


        public void GlobalServices_Challenges_RemoveGame(int challengeId)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) { return; }
            CurrentWebServiceUserAction = WebServiceUserAction.challenges_removegame;

            GlobalServices.Challenges_RemoveGameCompletedEvent += GlobalServices_Challenges_RemoveCompletedEvent;
            GlobalServices.Challenges_RemoveGame(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, GameSettings.Global.GameId, challengeId);

        }
        void GlobalServices_Challenges_RemoveCompletedEvent(object sender, BoolEventArgs e)
        {
            CurrentWebServiceUserAction = WebServiceUserAction.none;

            GlobalServices.Challenges_RemoveGameCompletedEvent -= GlobalServices_Challenges_RemoveCompletedEvent;
        }


        public void GlobalServices_Turn_GetGames(bool ignoreWebServiceAction, bool updateNews)
        {
            if (!useTurn) { return; }

            if (GameSettings.Global.ServiceManager.OnlineUser == null ||
                GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated)
            {
                return;
            }

            if (ignoreWebServiceAction)
            {
                if (turn_isGettingGames) { return; }
            }
            else
            {
                if (CurrentWebServiceUserAction != WebServiceUserAction.none) { return; }
            }

            if (CurrentWebServiceUserAction == WebServiceUserAction.none)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.turn_getgames;
            }
            turn_isGettingGames = true;
            turn_updateNews = updateNews;

            UserServiceEnum userService = GameSettings.Global.ServiceManager.GetCurrentUserService();

            GlobalServices.Turn_GetGamesCompletedEvent += new Turn_GetGamesCompletedEventHandler(GlobalServices_Turn_GetGamesCompletedEvent);
            GlobalServices.Turn_GetGames(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, GameSettings.Global.GameId, updateNews, userService);

        }

        void GlobalServices_Turn_GetGamesCompletedEvent(object sender, Turn_GetGamesCompletedEventArgs e)
        {
            if (CurrentWebServiceUserAction == WebServiceUserAction.turn_getgames)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.none;
            }
            turn_isGettingGames = false;

            GlobalServices.Turn_GetGamesCompletedEvent -= GlobalServices_Turn_GetGamesCompletedEvent;

            if (e != null && e.turnsData != null)
            {
                Turn_ListsCatched = DateTime.Now;

                Turn_MyTurn = e.turnsData.turn_myturn;
                Turn_Waiting = e.turnsData.turn_waiting;
                Turn_Completed = e.turnsData.turn_completed;

                Turn_HasNews = 0;

                if(!turn_updateNews)
                {
                    if (Turn_MyTurn != null) { foreach (TurnInfo turn in Turn_MyTurn) { if (turn != null && turn.isNews) { Turn_HasNews++; } } }
                    if (Turn_Waiting != null) { foreach (TurnInfo turn in Turn_Waiting) { if (turn != null && turn.isNews) { Turn_HasNews++; } } }
                    if (Turn_Completed != null) { foreach (TurnInfo turn in Turn_Completed) { if (turn != null && turn.isNews) { Turn_HasNews++; } } }
                }

                Turn_GetGamesSuccessful();
            }

        }
        protected virtual void Turn_GetGamesSuccessful()
        {
            // child response
        }


        public void GlobalServices_Turn_GetGame(int turnID, bool getprivate, bool getisfriend)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) { return; }
            CurrentWebServiceUserAction = WebServiceUserAction.turn_getgame;

            UserServiceEnum userService = GameSettings.Global.ServiceManager.GetCurrentUserService();

            GlobalServices.Turn_GetGameCompletedEvent += new Turn_GetGameCompletedEventHandler(GlobalServices_Turn_GetGameCompletedEvent);
            GlobalServices.Turn_GetGame(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, GameSettings.Global.GameId, turnID, getprivate, getisfriend, userService);

        }

        void GlobalServices_Turn_GetGameCompletedEvent(object sender, Turn_GetGameCompletedEventArgs e)
        {
            GlobalServices.Turn_GetGameCompletedEvent -= GlobalServices_Turn_GetGameCompletedEvent;

            try
            {
                if (e == null || e.turnData == null)
                {
                    CurrentWebServiceUserAction = WebServiceUserAction.none;
                    Turn_GetGameFailed(sender);
                }
                else
                {
                    TurnData td = e.turnData;

                    if (td.turnInfo.serviceIDs != null) 
                    {
                        try
                        {
                            for (int i = 0; i < td.turnInfo.serviceIDs.Length; i++)
                            {
                                if (td.turnInfo.serviceIDs[i] != null && td.turnInfo.serviceIDs[i].Length > 0)
                                {
                                        
                                    string name = td.turnInfo.playerNames[i];
                                    string id = td.turnInfo.serviceIDs[i];

#if __ANDROID__
									try {
	                                    var pendingResult = Android.Gms.Games.GamesClass.Players.LoadPlayer(GameSettings.Global.ServiceManager.mGoogleApiClient, id);

	                                    var res = pendingResult.Await(3000, Java.Util.Concurrent.TimeUnit.Milliseconds);
	                                    var playersResult = pendingResult != null ? res.JavaCast<Android.Gms.Games.IPlayersLoadPlayersResult>() : null;

	                                    if (!pendingResult.IsCanceled && playersResult != null && playersResult.Players != null && playersResult.Players.Count > 0)
	                                    {
	                                        name = ((Android.Gms.Games.IPlayer)playersResult.Players.Get(0)).DisplayName;
	                                    }
									}
									catch {}
#endif

                                    if (name != null && td.turnInfo != null && td.turnInfo.playerNames != null && td.turnInfo.playerNames.Length > i)
                                    {
                                        td.turnInfo.playerNames[i] = GameSettings.Global.ToDrawableString(name);
                                    }
                                }
                            }
                        }
                        catch {}
                    }


                    Turn_CurrentDataCatched = DateTime.Now;
                    Turn_CurrentData = td;

                    if (Turn_CurrentData.player_isFriend != null) 
                    {
                        for (int i = 0; i < Turn_CurrentData.player_isFriend.Length; i++)
                        {
                            if (Turn_CurrentData.player_isFriend[i])
                            {
                                if (!GameSettings.Global.ServiceManager.GetFriend(Turn_CurrentData.turnInfo.playerIDs[i]).HasValue)
                                {
                                        
                                    string name = Turn_CurrentData.turnInfo.playerNames[i];
                                    if (Turn_CurrentData.turnInfo.serviceIDs != null &&
                                        Turn_CurrentData.turnInfo.serviceIDs.Length > i &&
                                        Turn_CurrentData.turnInfo.serviceIDs[i] != null &&
                                        Turn_CurrentData.turnInfo.serviceIDs[i].Length > 0)
                                    {
                                        string id = Turn_CurrentData.turnInfo.serviceIDs[i];
                                        GameSettings.Global.ServiceManager.OnlineFriends.Add(new ServiceManagerBase.OnlineFriend() { UserID = Turn_CurrentData.turnInfo.playerIDs[i], DisplayName = GameSettings.Global.ToDrawableString(name), PlayID = id });
                                    }
                                    else
                                    {
                                        GameSettings.Global.ServiceManager.OnlineFriends.Add(new ServiceManagerBase.OnlineFriend() { UserID = Turn_CurrentData.turnInfo.playerIDs[i], DisplayName =GameSettings.Global.ToDrawableString(name) });
                                    }
                                }
                            }
                        }
                    }
                        
                    CurrentWebServiceUserAction = WebServiceUserAction.none;
                    Turn_GetGameSuccessful();
                }
            }
            catch
            {
                CurrentWebServiceUserAction = WebServiceUserAction.none;
            }

        }
        protected virtual void Turn_GetGameSuccessful()
        {
            // child response
        }
        protected virtual void Turn_GetGameFailed(object sender)
        {
            GameSettings.Global.DisplayMessage(msg_getdatafailedmexond_string);
        }
        

        public void GlobalServices_Turn_Played(string hostauthticket, int turnID, int score_accum, int currentround, bool finish, int nextup_userid, string data)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) { return; }
            CurrentWebServiceUserAction = WebServiceUserAction.turn_played;

            UserServiceEnum userService = GameSettings.Global.ServiceManager.GetCurrentUserService();

            GlobalServices.Turn_PlayedCompletedEvent += new Turn_PlayedCompletedEventHandler(GlobalServices_Turn_PlayedCompletedEvent);
            GlobalServices.Turn_Played(hostauthticket, userService, GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, GameSettings.Global.GameId, turnID, score_accum, currentround, finish, nextup_userid, data);
        }
        public void GlobalServices_Turn_Played(string hostauthticket, int turnID, int[] score_total, int[] score_userid, int currentround, bool finish, int nextup_userid, string data)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) { return; }
            CurrentWebServiceUserAction = WebServiceUserAction.turn_played;

            UserServiceEnum userService = GameSettings.Global.ServiceManager.GetCurrentUserService();

            GlobalServices.Turn_PlayedCompletedEvent += new Turn_PlayedCompletedEventHandler(GlobalServices_Turn_PlayedCompletedEvent);
            GlobalServices.Turn_Played(hostauthticket, userService, GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, GameSettings.Global.GameId, turnID, score_total, score_userid, currentround, finish, nextup_userid, data);
        }

        void GlobalServices_Turn_PlayedCompletedEvent(object sender, Turn_PlayedCompletedEventArgs e)
        {
            CurrentWebServiceUserAction = WebServiceUserAction.none;
            
            GlobalServices.Turn_PlayedCompletedEvent -= GlobalServices_Turn_PlayedCompletedEvent;

            if (e == null || e.challengerScore == -1)
            {
                string SendingFailed = "Something went wrong while sending your turn to the server!";
                GameSettings.Global.DisplayMessage(SendingFailed);
            }
            else
            { // Sending successful

                this.Turn_PlayedSuccessful(e);
            }
        }

        protected virtual void Turn_PlayedSuccessful(Turn_PlayedCompletedEventArgs e)
        {
            // child response
        }


        public void GlobalServices_Turn_NewGame(string hostauthticket, string friendServiceID, string friendDisplayName, UserServiceEnum friendUserService, int nrofFreeSlots, string mapName)
        {
            if (CurrentWebServiceUserAction == WebServiceUserAction.none) {
                CurrentWebServiceUserAction = WebServiceUserAction.turn_newgame;
            }

            GlobalServices.Turn_NewGameCompletedEvent += new Turn_NewGameCompletedEventHandler(GlobalServices_Turn_NewGameCompletedEvent);

            UserServiceEnum userService = GameSettings.Global.ServiceManager.GetCurrentUserService();

            string[] serviceIds = null;
            string[] playerNames = null;

            if (friendUserService == UserServiceEnum.Local)
            {
                if (userService != UserServiceEnum.Local)
                {
                    serviceIds = new string[] { GameSettings.Global.ServiceManager.GetServiceIDString() };
                    playerNames = new string[] { GameSettings.Global.ServiceManager.GetDisplayName() };
                }
                if (friendServiceID != null)
                {
                    GlobalServices.Turn_NewGame(hostauthticket, userService, new int[] { GameSettings.Global.ServiceManager.OnlineUserID, Convert.ToInt32(friendServiceID) }, GameSettings.Global.ServiceManager.OnlineUserKey, serviceIds, playerNames, friendUserService, nrofFreeSlots, mapName, GameSettings.Global.GameId); 
                }
                else
                {
                    if (invite_code_send_EmailSms)
                    {
                        invite_code_sendTo_EmailSms = friendDisplayName;
                    }
                    GlobalServices.Turn_NewGame(hostauthticket, userService, new int[] { GameSettings.Global.ServiceManager.OnlineUserID }, GameSettings.Global.ServiceManager.OnlineUserKey, serviceIds, playerNames, friendUserService, nrofFreeSlots, mapName, GameSettings.Global.GameId); 
                }
            }
            else
            {
                if (userService != UserServiceEnum.Local)
                {
                    serviceIds = new string[] { GameSettings.Global.ServiceManager.GetServiceIDString(), friendServiceID };
                    playerNames = new string[] { GameSettings.Global.ServiceManager.GetDisplayName(), friendDisplayName };
                }
                else
                {
                    serviceIds = new string[] { friendServiceID };
                    playerNames = new string[] { friendDisplayName };
                }
                GlobalServices.Turn_NewGame(hostauthticket, userService, new int[] { GameSettings.Global.ServiceManager.OnlineUserID }, GameSettings.Global.ServiceManager.OnlineUserKey, serviceIds, playerNames, friendUserService, nrofFreeSlots, mapName, GameSettings.Global.GameId); 
            }
        }
        void GlobalServices_Turn_NewGameCompletedEvent(object sender, Turn_NewGameCompletedEventArgs e)
        {
            if (CurrentWebServiceUserAction == WebServiceUserAction.turn_newgame)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.none;
            }

            GlobalServices.Turn_NewGameCompletedEvent -= GlobalServices_Turn_NewGameCompletedEvent;

            if (e == null || e.turnInvite == null || e.turnInvite.turnid <= 0)
            {
                GameSettings.Global.DisplayMessage("Error", msg_battlesendfailed_string);
            }
            else
            { // sending successful

                this.Turn_NewGameSuccessful(e.turnInvite);

                GlobalServices_Turn_GetGames(true, true);
            }
        }

        protected virtual void Turn_NewGameSuccessful(TurnInvite turnInvite)
        {
            if (invite_openChatOnNoMuser)
            {
                if (!AskForChatOnNoMuser(turnInvite))
                {
                    if (invite_code_send_EmailSms)
                    {
                        SendBattleCode(turnInvite);
                    }
                }
            }
            else
            {
                if (invite_code_send_EmailSms)
                {
                    SendBattleCode(turnInvite);
                }
            }
        }
        private void SendBattleCode(TurnInvite _invite)
        {
            if (invite_code_sendTo_EmailSms != null && invite_code_sendTo_EmailSms.Length > 0)
            {
                long phone = 0;
                if (GameSettings.Global.IsValidEmail(invite_code_sendTo_EmailSms))
                {
                    if (_invite.passcode != null && _invite.passcode.Length > 0)
                    {
                        GameSettings.Global.OpenComposeEmail(String.Format(StringsBase.Get("battle_code_email_body"),StringsBase.Get("title_gamename"), _invite.passcode, gameurl_string), StringsBase.Get("battle_code_email_title"), invite_code_sendTo_EmailSms);
                    }
                }
                else if (long.TryParse(invite_code_sendTo_EmailSms.Replace("+", "").Replace("-", "").Replace(" ", ""), out phone))
                {
                    string theMsg = string.Format(StringsBase.Get("battle_code_sms_body"), StringsBase.Get("title_gamename"), _invite.passcode);
                    GameSettings.Global.OpenComposeSMS(theMsg, invite_code_sendTo_EmailSms);
                }
            }
            invite_code_sendTo_EmailSms = null;
        }
        private bool AskForChatOnNoMuser(TurnInvite _invite) 
        {
            if (_invite.error != null && _invite.error.Length > 0 &&
                _invite.error.Contains("nomuser"))
            {
                try
                {
                    CommonMsgScreenBase scr = new CommonMsgScreenBase(StringsBase.Get("battle_battlecreated"), 0, string.Format(StringsBase.Get("battle_battleusernotnotified"), StringsBase.Get("title_gamename")), 0, true);
                    scr.AddButton(true, null, 175, StringsBase.Get("com_btn_cancel"));
                    scr.AddButton(false, "openchat", 175, StringsBase.Get("service_openchat"));
                    scr.Selected += (o, args) => { 
                        if(args.ID_string == "openchat")
                        {
                            string theUserId = _invite.error.Remove(0, "nomuser".Length);
                    
                            GameSettings.Global.ServiceManager.OpenChat(theUserId);
                        }
                    };

                    GameSettings.Global.GetScreenManager().AddScreen(scr, false);
                }
                catch { }
            }
            else
            {
                return false;
            }

            return true;

        }


        public event TurnInfoEventHandler GlobalServices_JoinRandomGameCompletedEH;

        public void GlobalServices_Turn_JoinRandomGame(string mapName)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) {
                if (GlobalServices_JoinRandomGameCompletedEH != null)
                    GlobalServices_JoinRandomGameCompletedEH(this, null);
                return;
            }
            CurrentWebServiceUserAction = WebServiceUserAction.turn_joinrandomgame;

            UserServiceEnum userService = GameSettings.Global.ServiceManager.GetCurrentUserService();

            GlobalServices.Turn_JoinRandomGameCompletedEvent += GlobalServices_Turn_JoinRandomGameCompletedEvent;
            GlobalServices.Turn_JoinRandomGame(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, mapName, GameSettings.Global.GameId, userService);

        }

        void GlobalServices_Turn_JoinRandomGameCompletedEvent(object sender, TurnInfoEventArgs e)
        {
            CurrentWebServiceUserAction = WebServiceUserAction.none;

            GlobalServices.Turn_JoinRandomGameCompletedEvent -= GlobalServices_Turn_JoinRandomGameCompletedEvent;

            if (e == null || e.turnInfo == null)
            {
                string errmsg = "Join Random Game Failed!";

                if (GlobalServices_JoinRandomGameCompletedEH == null)
                    GameSettings.Global.DisplayMessage(errmsg);
            }
            
            try
            {
                if (GlobalServices_JoinRandomGameCompletedEH != null)
                    GlobalServices_JoinRandomGameCompletedEH(this, e);
            }
            catch { }
        }


        public event TurnInfoEventHandler GlobalServices_Turn_JoinPasscodeGameCompletedEH;

        public void GlobalServices_Turn_JoinPasscodeGame(string passcode)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) {
                if (GlobalServices_Turn_JoinPasscodeGameCompletedEH != null)
                    GlobalServices_Turn_JoinPasscodeGameCompletedEH(this, null);
                return;
            }
            if (this.Turn_Waiting != null)
            {
                foreach (TurnInfo i in Turn_Waiting)
                {
                    // The handler hears of it too, as of any other end of a join, so it does not stay subscribed.
                    if (i.passcode == passcode) {
                        if (GlobalServices_Turn_JoinPasscodeGameCompletedEH != null)
                            GlobalServices_Turn_JoinPasscodeGameCompletedEH(msg_battlejoinowngame_string, null);
                        else
                            GameSettings.Global.DisplayMessage(msg_battlejoinowngame_string);
                        return;
                    }
                }
            }
            CurrentWebServiceUserAction = WebServiceUserAction.turn_joinpasscodegame;

            GlobalServices.Turn_JoinPasscodeGameCompletedEvent += GlobalServices_Turn_JoinPasscodeGameCompletedEvent;
            GlobalServices.Turn_JoinPasscodeGame(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, passcode.Trim(), GameSettings.Global.GameId);
        }

        void GlobalServices_Turn_JoinPasscodeGameCompletedEvent(object sender, TurnInfoEventArgs e)
        {
            CurrentWebServiceUserAction = WebServiceUserAction.none;

            GlobalServices.Turn_JoinPasscodeGameCompletedEvent -= GlobalServices_Turn_JoinPasscodeGameCompletedEvent;

            string errmsg = null;
            if (e == null || e.turnInfo == null || e.turnInfo.turnID <= 0)
            {
                if (e == null || e.turnInfo == null)
                {
                    errmsg = msg_battlejoinfailed_string;
                }
                else if (e.turnInfo.turnID == 0)
                {
                    errmsg = msg_battlecodenotfound_string;
                }
                else if (e.turnInfo.turnID == -2)
                {
                    errmsg = msg_battlealreadyjoined_string;
                }

                if (errmsg != null)
                {
                    if (GlobalServices_Turn_JoinPasscodeGameCompletedEH == null)
                        GameSettings.Global.DisplayMessage(errmsg);
                }
            }

            try
            {
                if (GlobalServices_Turn_JoinPasscodeGameCompletedEH != null)
                    GlobalServices_Turn_JoinPasscodeGameCompletedEH(errmsg, e);
            }
            catch
            { }
        }


        public void GlobalServices_Turn_RemoveGame(int turnId)
        {
            if (CurrentWebServiceUserAction != WebServiceUserAction.none) { return; }
            CurrentWebServiceUserAction = WebServiceUserAction.turn_removegame;

            GlobalServices.Turn_RemoveGameCompletedEvent += GlobalServices_Turn_RemoveCompletedEvent;
            GlobalServices.Turn_RemoveGame(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, GameSettings.Global.GameId, turnId);

        }
        void GlobalServices_Turn_RemoveCompletedEvent(object sender, BoolEventArgs e)
        {
            CurrentWebServiceUserAction = WebServiceUserAction.none;

            GlobalServices.Turn_RemoveGameCompletedEvent -= GlobalServices_Turn_RemoveCompletedEvent;
        }
        

        public bool GlobalServices_DC_GetMonth(bool ignoreWebServiceAction, int year, int month)
        {
            if (GameSettings.Global.ServiceManager.OnlineUser == null)
                return false;

            if (ignoreWebServiceAction)
            {
                if (CurrentWebServiceUserAction == WebServiceUserAction.dc_getmonth)
                    return false;
            }
            else
            {
                if (CurrentWebServiceUserAction != WebServiceUserAction.none)
                    return false;
            }

            if (CurrentWebServiceUserAction == WebServiceUserAction.none)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.dc_getmonth;
            }

            GlobalServices.DC_GetMonthCompletedEvent += GlobalServices_DC_GetMonthCompletedEvent;
            GlobalServices.DC_GetMonth(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, year, month, GameSettings.Global.GameId);

            return true;
        }

        void GlobalServices_DC_GetMonthCompletedEvent(object sender, SolneRix.MinetixGamesServiceReference.DC_MonthData monthData)
        {
            if (CurrentWebServiceUserAction == WebServiceUserAction.dc_getmonth)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.none;
            }

            GlobalServices.DC_GetMonthCompletedEvent -= GlobalServices_DC_GetMonthCompletedEvent;

            if (monthData != null)
            {
                DC_GetMonthSuccessful(monthData);
            }
        }

        protected virtual void DC_GetMonthSuccessful(SolneRix.MinetixGamesServiceReference.DC_MonthData monthData)
        { }

        public bool GlobalServices_DC_GetDay(bool ignoreWebServiceAction, int year, int month, int day)
        {
            if (GameSettings.Global.ServiceManager.OnlineUser == null)
                return false;

            if (ignoreWebServiceAction)
            {
                if (CurrentWebServiceUserAction == WebServiceUserAction.dc_getday)
                    return false;
            }
            else
            {
                if (CurrentWebServiceUserAction != WebServiceUserAction.none)
                    return false;
            }

            if (CurrentWebServiceUserAction == WebServiceUserAction.none)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.dc_getday;
            }

            GlobalServices.DC_GetDayCompletedEvent += GlobalServices_DC_GetDayCompletedEvent;
            GlobalServices.DC_GetDay(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, year, month, day, GameSettings.Global.GameId);

            return true;
        }

        void GlobalServices_DC_GetDayCompletedEvent(object sender, SolneRix.MinetixGamesServiceReference.DC_DayData dayData)
        {
            if (CurrentWebServiceUserAction == WebServiceUserAction.dc_getday)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.none;
            }

            GlobalServices.DC_GetDayCompletedEvent -= GlobalServices_DC_GetDayCompletedEvent;
        }

        public bool GlobalServices_DC_GetPrevious(bool ignoreWebServiceAction)
        {
            if (GameSettings.Global.ServiceManager.OnlineUser == null)
                return false;

            if (ignoreWebServiceAction)
            {
                if (CurrentWebServiceUserAction == WebServiceUserAction.dc_getprevious)
                    return false;
            }
            else
            {
                if (CurrentWebServiceUserAction != WebServiceUserAction.none)
                    return false;
            }

            if (CurrentWebServiceUserAction == WebServiceUserAction.none)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.dc_getprevious;
            }

            GlobalServices.DC_GetPreviousCompletedEvent += GlobalServices_DC_GetPreviousCompletedEvent;
            GlobalServices.DC_GetPrevious(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, GameSettings.Global.GameId);

            return true;
        }

        void GlobalServices_DC_GetPreviousCompletedEvent(object sender, SolneRix.MinetixGamesServiceReference.DC_MonthData[] monthData)
        {
            if (CurrentWebServiceUserAction == WebServiceUserAction.dc_getprevious)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.none;
            }

            GlobalServices.DC_GetPreviousCompletedEvent -= GlobalServices_DC_GetPreviousCompletedEvent;
        }

        public bool GlobalServices_DC_GetMonthDays(bool ignoreWebServiceAction, int year, int month)
        {
            if (GameSettings.Global.ServiceManager.OnlineUser == null)
                return false;

            if (ignoreWebServiceAction)
            {
                if (CurrentWebServiceUserAction == WebServiceUserAction.dc_getmonthdays)
                    return false;
            }
            else
            {
                if (CurrentWebServiceUserAction != WebServiceUserAction.none)
                    return false;
            }

            if (CurrentWebServiceUserAction == WebServiceUserAction.none)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.dc_getmonthdays;
            }

            GlobalServices.DC_GetMonthDaysCompletedEvent += GlobalServices_DC_GetMonthDaysCompletedEvent;
            GlobalServices.DC_GetMonthDays(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, year, month, GameSettings.Global.GameId);

            return true;
        }

        void GlobalServices_DC_GetMonthDaysCompletedEvent(object sender, SolneRix.MinetixGamesServiceReference.DC_MonthDayData[] daysData)
        {
            if (CurrentWebServiceUserAction == WebServiceUserAction.dc_getmonthdays)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.none;
            }

            GlobalServices.DC_GetMonthDaysCompletedEvent -= GlobalServices_DC_GetMonthDaysCompletedEvent;
        }

        public virtual bool GlobalServices_DC_ChallengeComplete(bool ignoreWebServiceAction, int challengeid)
        {
            if (GameSettings.Global.ServiceManager.OnlineUser == null)
                return false;

            if (ignoreWebServiceAction)
            {
                if (CurrentWebServiceUserAction == WebServiceUserAction.dc_challengecomplete)
                    return false;
            }
            else
            {
                if (CurrentWebServiceUserAction != WebServiceUserAction.none)
                    return false;
            }

            if (CurrentWebServiceUserAction == WebServiceUserAction.none)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.dc_challengecomplete;
            }

            GlobalServices.DC_ChallengeCompleteCompletedEvent += GlobalServices_DC_ChallengeCompleteCompletedEvent;
            GlobalServices.DC_ChallengeComplete(GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey, challengeid, GameSettings.Global.GameId);

            return true;
        }

        void GlobalServices_DC_ChallengeCompleteCompletedEvent(object sender, int completedresult)
        {
            if (CurrentWebServiceUserAction == WebServiceUserAction.dc_challengecomplete)
            {
                CurrentWebServiceUserAction = WebServiceUserAction.none;
            }

            GlobalServices.DC_ChallengeCompleteCompletedEvent -= GlobalServices_DC_ChallengeCompleteCompletedEvent;

            if (completedresult >= 0)
            {
                DC_ChallengeCompleteSuccessful();
            }
        }

        protected virtual void DC_ChallengeCompleteSuccessful()
        {

            this.GlobalServices_DC_GetMonth(true, DateTime.Now.Year, DateTime.Now.Month);
        }

    }
}
