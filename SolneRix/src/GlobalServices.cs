using System;

using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Text;
using System.Collections.Generic;

using SolneRix.MinetixGamesServiceReference;

namespace SolneRix
{
	/// <summary>
	/// Instances keep no per-request state, so one instance can run many requests. Because results
	/// come back only through the events below, attach handlers before calling a method: a handler
	/// added after a callback has run misses that result.
	/// </summary>
	public class GlobalServices
	{
		/// <summary>
		/// Base address given to every Communicator. It is assigned only in the constructor and is
		/// never changed after that.
		/// </summary>
		private string endPoint;

		/// <summary>
		/// Sent as its integer value in the platform parameter of several requests. SaveScore
		/// instead puts its enum name text into the hash.
		/// </summary>
		private const PlatformEnum currentplatform = PlatformEnum.Android;


		public GlobalServices()
		{
			// The TKARA_SERVICE_URL environment variable overrides the built-in address. The
			// fallback after ?? applies only when the variable lookup returns null.
			endPoint = Environment.GetEnvironmentVariable("TKARA_SERVICE_URL") ?? "https://gamesservice.example/GS/service.ashx";
		}

		#region events

		/// <summary>
		/// Every event in this region is raised with a null sender, either from the matching
		/// method's callback or from its catch block. Several of them use delegate types that take
		/// the result values directly rather than an args object.
		/// </summary>
		public event SavedScoreEventHandler SaveScoreCompletedEvent;
		/// <summary>
		/// Both GetLeaderboard overloads raise this event, so a handler cannot tell from the event
		/// alone whether a paged or a rivals query produced it.
		/// </summary>
		public event LeaderboardScoresEventHandler GetLeaderboardCompletedEvent;
		public event EarnedAchievementsEventHandler GetEarnedAchievementsCompletedEvent;
		public event AchievementEventHandler AchievementEarnedCompletedEvent;
		public event SavedDataEventHandler GetSavedDataCompletedEvent;
		public event SaveDataEventHandler SaveDataCompletedEvent;
		public event UserDataEventHandler SignInCompletedEvent;
		public event UserDataEventHandler CreateUserCompletedEvent;
		/// <summary>
		/// Both GetUser overloads raise this event, with the same fallback UserData, so the lookup
		/// kind is not visible to the handler.
		/// </summary>
		public event UserDataEventHandler GetUserCompletedEvent;
		public event ForgotPasswordEventHandler ForgotPasswordCompletedEvent;
		public event BoolEventHandler CopyAutoUserDataCompletedEvent;
		public event FriendsDataEventHandler GetFriendsCompletedEvent;
		public event FriendDataEventHandler AddFriendCompletedEvent;
		public event UserDataEventHandler FindFriendCompletedEvent;
		public event BoolEventHandler RemoveFriendCompletedEvent;
		public event SendChallengeCompletedEventHandler SendChallengeCompletedEvent;
		public event ChallengeDataEventHandler Challenge_JoinPasscodeGameCompletedEvent;
		/// <summary>
		/// This delegate takes three plain values: the completed flag, the winner flag and the
		/// challenger score. The score is -1 whenever no data came back.
		/// </summary>
		public event ChallengePlayedCompletedEventArgs ChallengePlayedCompletedEvent;
		public event GetChallengesCompletedEventArgs GetChallengesCompletedEvent;
		public event BoolEventHandler Challenges_RemoveGameCompletedEvent;
		public event Turn_NewGameCompletedEventHandler Turn_NewGameCompletedEvent;
		public event TurnInfoEventHandler Turn_JoinRandomGameCompletedEvent;
		public event TurnInfoEventHandler Turn_JoinPasscodeGameCompletedEvent;
		/// <summary>
		/// Raised by both Turn_Played overloads. Every path through either overload supplies a
		/// non-null args object.
		/// </summary>
		public event Turn_PlayedCompletedEventHandler Turn_PlayedCompletedEvent;
		public event BoolEventHandler Turn_RemoveGameCompletedEvent;
		public event Turn_GetGameCompletedEventHandler Turn_GetGameCompletedEvent;
		public event BoolEventHandler Turn_SetPlayerIsGameOverCompletedEvent;
		public event BoolEventHandler Turn_RemovePrivateCompletedEvent;
		public event Turn_AddPrivateCompletedEventHandler Turn_AddPrivateCompletedEvent;
		public event Turn_GetGamesCompletedEventHandler Turn_GetGamesCompletedEvent;
		/// <summary>
		/// The DC_ events and GetChallengesCompletedEvent hand the deserialized object, array or
		/// integer straight to the handler. They pass null, or -1 for DC_ChallengeComplete, when
		/// nothing was obtained.
		/// </summary>
		public event DC_GetDayCompletedEventArgs DC_GetDayCompletedEvent;
		public event DC_GetMonthCompletedEventArgs DC_GetMonthCompletedEvent;
		public event DC_GetPreviousCompletedEventArgs DC_GetPreviousCompletedEvent;
		public event DC_MonthDayDataCompletedEventArgs DC_GetMonthDaysCompletedEvent;
		public event DC_ChallengeCompleteCompletedEventArgs DC_ChallengeCompleteCompletedEvent;
		public event BoolEventHandler AddPushNotificationChannelCompletedEvent;

		#endregion

		#region members

		/// <summary>
		/// Appended last to every hash2 input before hashing, so it enters a request only through
		/// that SHA-1 digest.
		/// </summary>
		string hardcodedKey1 = "HARDCODED_KEY_1_PLACEHOLDER";
		/// <summary>
		/// Prefix of every hash1 value. hash1 is this text followed by the millisecond string,
		/// UTF-8 encoded and then Base64-encoded.
		/// </summary>
		string hardcodedKey2 = "HARDCODED_KEY_2_PLACEHOLDER";
		#endregion

		#region flow
		/// <summary>
		/// Signs with hash2 over userName, the timestamp and the first key, and forwards oldUserID
		/// and oldUserKey unchanged. For user "ann" at 42 ms, hash2 is GetSha1 of "ann42" followed
		/// by the first key, and hash1 is the Base64 of the second key followed by "42".
		/// </summary>
		public void SignIn(string userName, string passWord, int oldUserID, string oldUserKey, int gameId)
		{
			try
			{
				// Only the millisecond part of the clock is used, an unpadded number from 0 to
				// 999: 7 ms gives "7" and 42 ms gives "42". It is captured once so that hash1 and
				// hash2 are built from the same value.
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				// hash1 depends only on the key and the timestamp, never on a request field. hash2
				// is what ties the signature to the data being sent.
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userName + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "username", userName },
					{ "password", passWord },
					{ "olduserid", oldUserID },
					{ "olduserkey", oldUserKey },
					{ "gameid", gameId },
					{ "platform", (int)currentplatform }
				};


				var com = new Communicator(this.endPoint);
				// On success r.Data is replaced by the parsed JSON. On failure it keeps whatever
				// SendPayload supplied, and that value is what handlers receive. An exception
				// thrown inside a callback reaches the surrounding catch only if SendPayload runs
				// the callback before returning.
				com.SendPayload<UserData>("POST", "SignInSecurePlatform", parms, (r) =>
				{
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<UserData>(r.Raw);
					}

					if (this.SignInCompletedEvent != null)
						SignInCompletedEvent(null, new UserDataEventArgs { userData = r.Data });
				});;
			}
			catch
			{
				// Reached when building the parameters, hashing or starting the request throws.
				// Handlers then get a UserData whose Error holds a fixed message.
				if (this.SignInCompletedEvent != null)
					SignInCompletedEvent(null, new UserDataEventArgs { userData = new UserData { Error = "Sign in failed" } });
			}
		}

		/// <summary>
		/// Uses the same signing as SignIn, with hash2 over userName, timestamp and first key, and
		/// also sends the email. Unlike SignIn, its callback always gives handlers a UserData
		/// object rather than possibly null data.
		/// </summary>
		public void CreateUser(string userName, string userEmail, string passWord, int oldUserID, string oldUserKey, int gameId)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userName + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "username", userName },
					{ "useremail", userEmail },
					{ "password", passWord },
					{ "olduserid", oldUserID },
					{ "olduserkey", oldUserKey },
					{ "gameid", gameId },
					{ "platform", (int)currentplatform }
				};


				var com = new Communicator(this.endPoint);
				com.SendPayload<UserData>("POST", "CreateUserSecurePlatform", parms, (r) =>
				{
					UserData ud = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<UserData>(r.Raw);
						ud = r.Data;
					}

					// Covers both a failed request and a response that deserializes to null. In
					// either case handlers see an Error string taken from r.Error.Message instead
					// of a null userData.
					if (ud == null)
					{
						ud = new UserData();
						ud.Error = r.Error.Message;
					}

					if (this.CreateUserCompletedEvent != null)
						CreateUserCompletedEvent(null, new UserDataEventArgs { userData = ud });
				});
			}
			catch
			{
				if (this.CreateUserCompletedEvent != null)
					CreateUserCompletedEvent(null, new UserDataEventArgs { userData = new UserData { Error = "Create user failed" } });
			}
		}

		/// <summary>
		/// This request is unsigned and sends only userName and gameId. The event's error field
		/// carries the raw response body on success and the failure message otherwise, so the
		/// handler has to interpret the text itself.
		/// </summary>
		public void ForgotPassword(string userName, int gameId)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "username", userName },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<string>("POST", "ForgotPasswordGameId", parms, (r) =>
				{
					string error = null;

					if (r.Success)
					{
						// The body is not parsed as JSON here; it is passed on unchanged.
						r.Data = r.Raw;
						error = r.Data;
					}
					else
					{
						error = r.Error.Message;
					}

					if (this.ForgotPasswordCompletedEvent != null)
						ForgotPasswordCompletedEvent(null, new ForgotPasswordEventArgs { error = error });
				});
			}
			catch
			{
				if (this.ForgotPasswordCompletedEvent != null)
					ForgotPasswordCompletedEvent(null, new ForgotPasswordEventArgs { error = "Password recovery failed" });
			}
		}

		/// <summary>
		/// hash2 covers userid, then from_autouserid, then the timestamp and the first key. For
		/// example, userid 12 and from_autouserid 5 at 42 ms hash "12542" followed by the key. The
		/// event reports a bool that is false on any failure.
		/// </summary>
		public void CopyAutoUserData(int userid, string userkey, string username, int from_autouserid, string from_autouserkey, int gameid)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userid.ToString() + from_autouserid.ToString() + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "userid", userid },
					{ "userkey", userkey },
					{ "username", username },
					{ "from_autouserid", from_autouserid },
					{ "from_autouserkey", from_autouserkey },
					{ "gameid", gameid },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<bool>("POST", "CopyAutoUserData", parms, (r) =>
				{
					bool success = false;
					if (r.Success && r.Success)
					{
						// Convert.ToBoolean on a string accepts "True" or "False" in any letter
						// case and throws FormatException for any other text. A throw here happens
						// inside the callback.
						success = Convert.ToBoolean(r.Raw);
					}
					if (this.CopyAutoUserDataCompletedEvent != null)
						CopyAutoUserDataCompletedEvent(null, new BoolEventArgs { success = success });
				});
			}
			catch
			{
				if (this.CopyAutoUserDataCompletedEvent != null)
					CopyAutoUserDataCompletedEvent(null, new BoolEventArgs { success = false });
			}
		}

		/// <summary>
		/// Looks a user up by external service id and service kind. A null or empty userServiceID
		/// is rejected before any request is built.
		/// </summary>
		public void GetUser(string displayName, string userServiceID, UserServiceEnum userService, int gameId)
		{
			try
			{
				if (userServiceID == null || userServiceID.Length == 0)
				{
					// Thrown deliberately so that the catch below reports it through
					// GetUserCompletedEvent. The report uses e.ToString(), which includes the
					// exception type and stack trace.
					throw new Exception("Incorrect userServiceID");
				}
				var parms = new Dictionary<string, object> {
					{ "displayname", displayName },
					{ "userserviceid", userServiceID.ToString() },
					{ "userservice", (int)userService },
					{ "gameid", gameId },
					{ "platform", (int)currentplatform }
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<UserData>("POST", "GetUserServiceId", parms, (r) =>
				{
					UserData ud = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<UserData>(r.Raw);
						ud = r.Data;
					}

					if (ud == null)
					{
						ud = new UserData();
						ud.Error = r.Error.Message;
					}


					if (this.GetUserCompletedEvent != null)
						GetUserCompletedEvent(null, new UserDataEventArgs { userData = ud });
				});
			}
			catch (Exception e)
			{
				if (this.GetUserCompletedEvent != null)
					GetUserCompletedEvent(null, new UserDataEventArgs { userData = new UserData { Error = e.ToString() } });
			}
		}

		/// <summary>
		/// Loads a user by id and key for this game and platform. It reports through the same event
		/// and builds the same fallback UserData as the service-id overload.
		/// </summary>
		public void GetUser(int userID, string userKey, int gameId)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userID },
					{ "userkey", userKey },
					{ "gameid", gameId },
					{ "platform", (int)currentplatform }
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<UserData>("POST", "GetUserGameIdPlatform", parms, (r) =>
				{
					UserData ud = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<UserData>(r.Raw);
						ud = r.Data;
					}

					if (ud == null)
					{
						ud = new UserData();
						ud.Error = r.Error.Message;
					}


					if (this.GetUserCompletedEvent != null)
						GetUserCompletedEvent(null, new UserDataEventArgs { userData = ud });
				});
			}
			catch (Exception e)
			{
				if (this.GetUserCompletedEvent != null)
					GetUserCompletedEvent(null, new UserDataEventArgs { userData = new UserData { Error = e.ToString() } });
			}
		}

		/// <summary>
		/// Uses GET rather than POST. When the callback runs, handlers get args whose friendsData
		/// is null on failure.
		/// </summary>
		public void GetFriends(int userID, string userKey, int gameId, UserServiceEnum userService)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userID },
					{ "userkey", userKey },
					{ "gameid", gameId },
					{ "userservice", (int)userService },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<FriendsData>("GET", "GetFriendsWithServiceId", parms, (r) =>
				{
					FriendsData fd = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<FriendsData>(r.Raw);
						fd = r.Data;
					}


					if (this.GetFriendsCompletedEvent != null)
						GetFriendsCompletedEvent(null, new FriendsDataEventArgs { friendsData = fd });
				});
			}
			catch
			{
				// This path passes null args rather than args holding null data, so handlers must
				// check both the args and args.friendsData.
				if (this.GetFriendsCompletedEvent != null)
					GetFriendsCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// This request is unsigned and sends the friend's display name and service id together
		/// with the service kind. Handlers always receive a FriendData. Its Error comes from
		/// r.Error.Message when nothing was deserialized, or is a fixed message when the request
		/// could not be started.
		/// </summary>
		public void AddFriend(int userID, string userKey, string friend_displayname, string friend_serviceId, UserServiceEnum userService, int gameId)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userID },
					{ "userkey", userKey },
					{ "friend_displayname", friend_displayname },
					{ "friend_serviceId", friend_serviceId },
 					{ "userservice", (int)userService },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<FriendData>("POST", "AddFriend", parms, (r) =>
				{
					FriendData fd = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<FriendData>(r.Raw);
						fd = r.Data;
					}

					if (fd == null)
					{
						fd = new FriendData();
						fd.Error = r.Error.Message;
					}


					if (this.AddFriendCompletedEvent != null)
						AddFriendCompletedEvent(null, new FriendDataEventArgs { friendData = fd });
				});
			}
			catch
			{
				if (this.AddFriendCompletedEvent != null)
					AddFriendCompletedEvent(null, new FriendDataEventArgs { friendData = new FriendData { Error = "Add friend failed" } });
			}
		}

		/// <summary>
		/// Searches by a name-or-email string and forwards addFriendToFriendsList unchanged. Result
		/// handling matches CreateUser: a UserData carrying Error replaces a null result.
		/// </summary>
		public void FindFriend(int userID, string userKey, string friendNameOrEmail, int gameId, bool addFriendToFriendsList)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userID },
					{ "userkey", userKey },
					{ "friendnameoremail", friendNameOrEmail },
					{ "gameid", gameId },
					{ "addfriendtofriendslist", addFriendToFriendsList },
				};


				var com = new Communicator(this.endPoint);
				com.SendPayload<UserData>("POST", "FindFriend", parms, (r) =>
				{
					UserData ud = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<UserData>(r.Raw);
						ud = r.Data;
					}

					if (ud == null)
					{
						ud = new UserData();
						ud.Error = r.Error.Message;
					}


					if (this.FindFriendCompletedEvent != null)
						FindFriendCompletedEvent(null, new UserDataEventArgs { userData = ud });
				});
			}
			catch
			{
				if (this.FindFriendCompletedEvent != null)
					FindFriendCompletedEvent(null, new UserDataEventArgs { userData = new UserData { Error = "Add friend failed" } });
			}
		}

		/// <summary>
		/// friendID is a string and is paired with the service kind. success is true only when the
		/// call succeeded and the response text parses as true.
		/// </summary>
		public void RemoveFriend(int userID, string userKey, string friendID, UserServiceEnum userService, int gameId)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userID },
					{ "userkey", userKey },
					{ "friendid", friendID },
					{ "userservice", (int)userService },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<bool>("POST", "RemoveFriendServiceId", parms, (r) =>
				{
					bool success = false;
					if (r.Success && r.Success)
					{
						success = Convert.ToBoolean(r.Raw);
					}

					if (this.RemoveFriendCompletedEvent != null)
						RemoveFriendCompletedEvent(null, new BoolEventArgs { success = success });
				});
			}
			catch
			{

				if (this.RemoveFriendCompletedEvent != null)
					RemoveFriendCompletedEvent(null, new BoolEventArgs { success = false });
			}
		}

		/// <summary>
		/// The callback is null, so no event is raised and the caller learns nothing about the
		/// outcome. Exceptions while starting the request are swallowed by the empty catch.
		/// </summary>
		public void SendEmailInvite(string userName, string friendEmail, int gameId)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "username", userName },
					{ "friendemail", friendEmail },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<object>("POST", "SendEmailInviteGameId", parms, null);
			}
			catch
			{

			}
		}

		/// <summary>
		/// hash2 covers userID, then friend_serviceid or nothing when it is null or empty, then
		/// mapName. For example, user 12, service id "abc" and map "m1" at 42 ms hash "12abcm142"
		/// followed by the first key.
		/// </summary>
		public void SendChallenge(
			string host_aticket, UserServiceEnum host_uservice,
			int userID, string userKey, string displayname,
			int friend_userid, string friend_serviceid, string friend_displayname, UserServiceEnum friend_uservice,
			string mapName, int gameId)
		{
			// Declared outside the try so the catch can report it. If the failure happens before
			// the callback assigns it, it is still null.
			TurnInvite invite = null;
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				// The conditional turns a null or empty friend_serviceid into an empty string, so
				// concatenation never calls ToString on null.
				var hash2 = GlobalServices.GetSha1(
					userID.ToString() +
					((friend_serviceid != null && friend_serviceid.Length > 0) ? friend_serviceid.ToString() : "") +
					mapName + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "host_aticket", host_aticket },
					{ "host_uservice", (int)host_uservice },
					{ "userid", userID },
					{ "userkey", userKey },
					{ "displayname", displayname },
					{ "friend_userid", friend_userid },
					{ "friend_serviceid", friend_serviceid },
					{ "friend_displayname", friend_displayname },
					{ "friend_uservice", (int)friend_uservice },
					{ "mapname", mapName },
					{ "gameid", gameId },
				};



				var com = new Communicator(this.endPoint);
				com.SendPayload<TurnInvite>("POST", "SendChallenge_aticket", parms, (r) =>
				{
					
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<TurnInvite>(r.Raw);
						invite = r.Data;
					}

					if (this.SendChallengeCompletedEvent != null)
						SendChallengeCompletedEvent(null, new SendChallengeCompletedEventArgs { challengeInvite = invite });
				});
			}
			catch
			{
				if (this.SendChallengeCompletedEvent != null)
					SendChallengeCompletedEvent(null, new SendChallengeCompletedEventArgs { challengeInvite = invite });
			}
		}

		/// <summary>
		/// Reports a score for one challenge, signed over userID and score. The event receives the
		/// completed and winner flags and the challenger score, or false, false and -1 when the
		/// request fails or cannot start.
		/// </summary>
		public void ChallengePlayed(int userID, string userKey, int challangeID, int score, int gameId)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userID.ToString() + score.ToString() + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "userid", userID },
					{ "userkey", userKey },
					{ "challangeid", challangeID },
					{ "score", score },
					{ "gameid", gameId },
				};



				var com = new Communicator(this.endPoint);
				com.SendPayload<ChallengePlayedData>("POST", "ChallengePlayedSecure", parms, (r) =>
				{
					bool isCompleted = false;
					bool isWinner = false;
					int challengerScore = -1;

					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<ChallengePlayedData>(r.Raw);
						// The three values are read directly from the deserialized object into the
						// locals that the event receives.
						isCompleted = r.Data.isCompleted;
						isWinner = r.Data.isWinner;
						challengerScore = r.Data.challangerScore;
					}

					if (this.ChallengePlayedCompletedEvent != null)
						ChallengePlayedCompletedEvent(null, isCompleted, isWinner, challengerScore);
				});
			}
			catch
			{
				if (this.ChallengePlayedCompletedEvent != null)
					ChallengePlayedCompletedEvent(null, false, false, -1);
			}
		}

		/// <summary>
		/// Signed over userID and passcode. Handlers get args with null challengeData on a failed
		/// call, but null args when an exception occurs before sending.
		/// </summary>
		public void Challenge_JoinPasscodeGame(int userID, string userKey, UserServiceEnum userService, string passcode, int gameId)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userID.ToString() + passcode + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "userid", userID },
					{ "userkey", userKey },
					{ "userservice", (int)userService },
					{ "passcode", passcode },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<ChallengeData>("POST", "ChallengeJoinPasscodeGame", parms, (r) =>
				{
					ChallengeData cd = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<ChallengeData>(r.Raw);
						cd = r.Data;
					}

					if (this.Challenge_JoinPasscodeGameCompletedEvent != null)
						Challenge_JoinPasscodeGameCompletedEvent(null, new ChallengeDataEventArgs { challengeData = cd });
				});
			}
			catch
			{
				if (this.Challenge_JoinPasscodeGameCompletedEvent != null)
					Challenge_JoinPasscodeGameCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// Uses GET and forwards updateNews unchanged. The handler receives the GetChallengesData
		/// itself, or null.
		/// </summary>
		public void GetChallenges(int userID, string userKey, int gameId, bool updateNews)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userID },
					{ "userkey", userKey },
					{ "gameid", gameId },
					{ "updatenews", updateNews }
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<GetChallengesData>("GET", "GetChallenges_serviceid", parms, (r) =>
				{
					GetChallengesData gcd = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<GetChallengesData>(r.Raw);
						gcd = r.Data;
					}

					if (this.GetChallengesCompletedEvent != null)
						GetChallengesCompletedEvent(null, gcd);
				});
			}
			catch
			{
				if (this.GetChallengesCompletedEvent != null)
					GetChallengesCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// Signed over userID, gameId and challengeId concatenated without separators. For example,
		/// 12, 3 and 77 at 42 ms hash "1237742" followed by the first key. The request is sent with
		/// GET.
		/// </summary>
		public void Challenges_RemoveGame(int userID, string userKey, int gameId, int challengeId)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userID.ToString() + gameId.ToString() + challengeId.ToString() + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "userid", userID },
					{ "userkey", userKey },
					{ "gameid", gameId },
					{ "challengeid", challengeId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<bool>("GET", "ChallengesRemoveGame", parms, (r) =>
				{
					bool success = false;
					if (r.Success)
					{
						success = Convert.ToBoolean(r.Raw);
					}

					if (this.Challenges_RemoveGameCompletedEvent != null)
						Challenges_RemoveGameCompletedEvent(null, new BoolEventArgs { success = success });
				});
			}
			catch
			{
				// Unlike the callback, which sends success = false, this path passes null args.
				if (this.Challenges_RemoveGameCompletedEvent != null)
					Challenges_RemoveGameCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// Creates a turn-based game for several players. hash2 uses only the first user id, the
		/// first friend service id and mapName. Each array is flattened into one underscore-joined
		/// string so that it fits in a single parameter.
		/// </summary>
		public void Turn_NewGame(string host_aticket, UserServiceEnum host_uservice, int[] userIDs,
			string userKey, string[] friend_serviceid, string[] friend_displayname, UserServiceEnum friend_uservice,
			int nrofFreeSlots,
			string mapName, int gameId)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(
					((userIDs != null && userIDs.Length != 0) ? userIDs[0].ToString() : "") +
					((friend_serviceid != null && friend_serviceid.Length != 0) ? friend_serviceid[0].ToString() : "") +
					mapName + timestamp + this.hardcodedKey1);
					

				string userIDsAsString = "";
				// userIDs [5, 17, 3] becomes "5_17_3", and an empty array gives "". A null array
				// passes the guarded hash step but throws here, and the catch then reports a null
				// invite.
				for (int i = 0; i < userIDs.Length; i++)
				{
					if (i > 0)
						userIDsAsString += "_";
					userIDsAsString += userIDs[i].ToString();
				}

				// Starts as null, so a null or empty array is sent as null. For a non-empty array,
				// appending to null yields just the joined text: ["Ann", "Bo"] gives "Ann_Bo".
				string friend_displaynameAsString = null;
				if (friend_displayname != null)
				{
					for (int i = 0; i < friend_displayname.Length; i++)
					{
						if (i > 0)
							friend_displaynameAsString += "_";
						friend_displaynameAsString += friend_displayname[i].ToString();
					}
				}

				string friend_serviceidAsString = null;
				if (friend_serviceid != null)
				{
					for (int i = 0; i < friend_serviceid.Length; i++)
					{
						if (i > 0)
							friend_serviceidAsString += "_";
						friend_serviceidAsString += friend_serviceid[i].ToString();
					}
				}

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "host_aticket", host_aticket },
					{ "host_uservice", (int)host_uservice },
					{ "userids", userIDsAsString },
					{ "userkey", userKey },
					{ "friend_serviceid", friend_serviceidAsString },
					{ "friend_displayname", friend_displaynameAsString },
					{ "friend_uservice", (int)friend_uservice },
					{ "nroffreeslots", nrofFreeSlots },
					{ "mapname", mapName },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<TurnInvite>("POST", "TurnNewGame_aticket", parms, (r) =>
				{
					TurnInvite invite = null;
					if (r.Success)
					{
						// r.Data is not set here; the invite is taken straight from the
						// deserialized JSON.
						invite = JsonConvert.DeserializeObject<TurnInvite>(r.Raw);
					}

					if (this.Turn_NewGameCompletedEvent != null)
						Turn_NewGameCompletedEvent(null, new Turn_NewGameCompletedEventArgs { turnInvite = invite });
				});
			}
			catch
			{
				if (this.Turn_NewGameCompletedEvent != null)
					Turn_NewGameCompletedEvent(null, new Turn_NewGameCompletedEventArgs { turnInvite = null });
			}
		}

		

		/// <summary>
		/// Signed over userID and mapName, and the service kind is sent under the key "uservice".
		/// Both a failed call and an exception give handlers args with a null turnInfo.
		/// </summary>
		public void Turn_JoinRandomGame(int userID, string userKey, string mapName, int gameId, UserServiceEnum uservice)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userID.ToString() + mapName + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "userid", userID },
					{ "userkey", userKey },
					{ "mapname", mapName },
					{ "gameid", gameId },
					{ "uservice", (int)uservice },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<TurnInfo>("POST", "TurnJoinRandomGame_service", parms, (r) =>
				{
					TurnInfo ti = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<TurnInfo>(r.Raw);
						ti = r.Data;
					}

					if(this.Turn_JoinRandomGameCompletedEvent != null)
						Turn_JoinRandomGameCompletedEvent(null, new TurnInfoEventArgs { turnInfo = ti });
				});
			}
			catch
			{
				if (this.Turn_JoinRandomGameCompletedEvent != null)
					Turn_JoinRandomGameCompletedEvent(null, new TurnInfoEventArgs{ turnInfo = null } );
			}
		}

		/// <summary>
		/// Joins by passcode with the same hash2 layout as Challenge_JoinPasscodeGame (userID then
		/// passcode), but sends no service kind and returns a TurnInfo.
		/// </summary>
		public void Turn_JoinPasscodeGame(int userID, string userKey, string passcode, int gameId)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userID.ToString() + passcode + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "userid", userID },
					{ "userkey", userKey },
					{ "passcode", passcode },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<TurnInfo>("POST", "TurnJoinPasscodeGame", parms, (r) =>
				{
					TurnInfo ti = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<TurnInfo>(r.Raw);
						ti = r.Data;
					}

					if (this.Turn_JoinPasscodeGameCompletedEvent != null)
						Turn_JoinPasscodeGameCompletedEvent(null, new TurnInfoEventArgs { turnInfo = ti });
				});
			}
			catch
			{
				if (this.Turn_JoinPasscodeGameCompletedEvent != null)
					Turn_JoinPasscodeGameCompletedEvent(null, new TurnInfoEventArgs { turnInfo = null });
			}
		}

		/// <summary>
		/// Signed over userID, gameId and turnId, and sent with POST. The event reports true only
		/// when the response text parses as true.
		/// </summary>
		public void Turn_RemoveGame(int userID, string userKey, int gameId, int turnId)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userID.ToString() + gameId.ToString() + turnId.ToString() + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "userid", userID },
					{ "userkey", userKey },
					{ "gameid", gameId },
					{ "turnid", turnId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<bool>("POST", "TurnRemoveGame", parms, (r) =>
				{
					bool success = false;
					if (r.Success)
					{
						success = Convert.ToBoolean(r.Raw);
					}

					if (this.Turn_RemoveGameCompletedEvent != null)
						Turn_RemoveGameCompletedEvent(null, new BoolEventArgs { success = success });
				});
			}
			catch
			{
				if (this.Turn_RemoveGameCompletedEvent != null)
					Turn_RemoveGameCompletedEvent(null, new BoolEventArgs{ success = false });
			}
		}

		/// <summary>
		/// Submits one turn with a single accumulated score. hash2 covers userID, score_accum,
		/// finish as "True" or "False", nextup_userid and the tail of data.
		/// </summary>
		public void Turn_Played(string host_aticket, UserServiceEnum host_uservice, int userID, string userKey, int gameId, int turnID, int score_accum, int currentround, bool finish, int nextup_userid, string data)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));

				// The Substring call keeps at most the last 20 characters of data: 25 characters
				// contribute positions 5 to 24, and "xyz" contributes all of it. User 12, score
				// 300, finish true, next player 8 and data "xyz" at 42 ms hash "12300True8xyz42"
				// followed by the first key. Null data throws, which ends in the catch.
				var hash2 = GlobalServices.GetSha1(
					userID.ToString() + 
					score_accum.ToString() +
					finish.ToString() +
					nextup_userid.ToString() +
					data.Substring(data.Length - Math.Min(20, data.Length)) +
					timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "host_aticket", host_aticket },
					{ "host_uservice", (int)host_uservice },
					{ "userid", userID },
					{ "userkey", userKey },
					{ "gameid", gameId },
					{ "turnid", turnID },
					{ "score", score_accum },
					{ "currentround", currentround },
					{ "finish", finish },
					{ "nextup_userid", nextup_userid },
					{ "data", data },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<TurnPlayedData>("POST", "TurnPlayed_aticket", parms, (r) =>
				{
					TurnPlayedData tpd = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<TurnPlayedData>(r.Raw);
						tpd = r.Data;
					}

					if (this.Turn_PlayedCompletedEvent != null)
					{
						// A null tpd, from a failed call or null JSON, maps to the same defaults
						// the catch uses, so handlers never get null args from this method.
						if (tpd != null)
							Turn_PlayedCompletedEvent( null, new Turn_PlayedCompletedEventArgs{ isCompleted = tpd.isCompleted, isWinner = tpd.isWinner, challengerScore = tpd.challangerScore } );
						else
							Turn_PlayedCompletedEvent(null, new Turn_PlayedCompletedEventArgs { isCompleted = false, isWinner = false, challengerScore = -1 });
					}
				});
			}
			catch
			{
				if (this.Turn_PlayedCompletedEvent != null)
					Turn_PlayedCompletedEvent(null, new Turn_PlayedCompletedEventArgs { isCompleted = false, isWinner = false, challengerScore = -1 });
			}
		}

		/// <summary>
		/// Overload for per-player totals: score_total and score_userid are sent as
		/// underscore-joined lists. hash2 puts a literal "0" after userID, then the first total or
		/// nothing. User 12, totals [40, 55], finish false, next player 8 and data "xyz" at 42 ms
		/// hash "12040False8xyz42" followed by the key.
		/// </summary>
		public void Turn_Played(string host_aticket, UserServiceEnum host_uservice, int userID, string userKey, int gameId, int turnID, int[] score_total, int[] score_userid, int currentround, bool finish, int nextup_userid, string data)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(
					userID.ToString() +
					"0" +
					((score_total != null && score_total.Length != 0) ? score_total[0].ToString() : "") + 
					finish.ToString() +
					nextup_userid.ToString() +
					data.Substring(data.Length - Math.Min(20, data.Length)) +
					timestamp + this.hardcodedKey1);

				// These strings start as "", so null or empty arrays are sent as empty strings.
				// The two arrays are joined independently, so position i in one list matches
				// position i in the other only if the caller keeps them aligned.
				string stotalAsString = "";
                if (score_total != null && score_total.Length != 0)
				{
					for (int i = 0; i < score_total.Length; i++)
					{
						if (i > 0)
							stotalAsString += "_";
						stotalAsString += score_total[i].ToString();
					}
				}

				string suidAsString = "";
				if (score_userid != null && score_userid.Length != 0)
				{
					for (int i = 0; i < score_userid.Length; i++)
					{
						if (i > 0)
							suidAsString += "_";
						suidAsString += score_userid[i].ToString();
					}
				}

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "host_aticket", host_aticket },
					{ "host_uservice", (int)host_uservice },
					{ "userid", userID },
					{ "userkey", userKey },
					{ "gameid", gameId },
					{ "turnid", turnID },
					{ "score_total", stotalAsString },
					{ "score_userid", suidAsString },
					{ "currentround", currentround },
					{ "finish", finish },
					{ "nextup_userid", nextup_userid },
					{ "data", data },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<TurnPlayedData>("POST", "TurnPlayed_tscore", parms, (r) =>
				{
					TurnPlayedData tpd = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<TurnPlayedData>(r.Raw);
						tpd = r.Data;
					}

					if (this.Turn_PlayedCompletedEvent != null)
					{
						if (tpd != null)
							Turn_PlayedCompletedEvent(null, new Turn_PlayedCompletedEventArgs { isCompleted = tpd.isCompleted, isWinner = tpd.isWinner, challengerScore = tpd.challangerScore });
						else
							Turn_PlayedCompletedEvent(null, new Turn_PlayedCompletedEventArgs { isCompleted = false, isWinner = false, challengerScore = -1 });
					}
				});
			}
            catch
            {
				if (this.Turn_PlayedCompletedEvent != null)
					Turn_PlayedCompletedEvent(null, new Turn_PlayedCompletedEventArgs { isCompleted = false, isWinner = false, challengerScore = -1 });
			}
		}

		/// <summary>
		/// Uses GET and forwards the getprivate, getisfriend and service values unchanged. Handlers
		/// get args with null turnData on a failed call, and null args when an exception occurs
		/// before sending.
		/// </summary>
		public void Turn_GetGame(int userID, string userKey, int gameId, int turnId, bool getprivate, bool getisfriend, UserServiceEnum userservice)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userID },
					{ "userkey", userKey },
					{ "gameid", gameId },
					{ "turnid", turnId },
					{ "getprivate", getprivate },
					{ "getisfriend", getisfriend },
					{ "userservice", (int)userservice },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<TurnData>("GET", "TurnGetGame_serviceid", parms, (r) =>
				{
					TurnData td = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<TurnData>(r.Raw);
						td = r.Data;
					}

					if (this.Turn_GetGameCompletedEvent != null)
						Turn_GetGameCompletedEvent(null, new Turn_GetGameCompletedEventArgs { turnData = td });
				});
			}
			catch
			{
				if (this.Turn_GetGameCompletedEvent != null)
					Turn_GetGameCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// hash2 covers userID, to_userId, gameId, turnId and isgameover as "True" or "False", in
		/// that order. Changing the order of these parts changes the digest.
		/// </summary>
		public void Turn_SetPlayerIsGameOver(int userID, string userKey, int gameId, int turnId, int to_userId, bool isgameover)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userID.ToString() + to_userId.ToString() + gameId.ToString() + turnId.ToString() + isgameover.ToString() + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "userid", userID },
					{ "userkey", userKey },
					{ "gameid", gameId },
					{ "turnid", turnId },
					{ "to_userid", to_userId },
					{ "isgameover", isgameover },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<bool>("POST", "TurnSetPlayerGameOver", parms, (r) =>
				{
					bool success = false;
					// Checking Raw for null first means an empty response is reported as false
					// without calling Convert.
					if (r.Success && r.Raw != null)
					{
						r.Data = Convert.ToBoolean(r.Raw);
						success = r.Data;
					}

					if (this.Turn_SetPlayerIsGameOverCompletedEvent != null)
						Turn_SetPlayerIsGameOverCompletedEvent(null, new BoolEventArgs { success = success });
				});
			}
			catch
			{
				if (this.Turn_SetPlayerIsGameOverCompletedEvent != null)
					Turn_SetPlayerIsGameOverCompletedEvent(null, new BoolEventArgs { success = false });
			}
		}

		/// <summary>
		/// This request is unsigned and sent with GET. The result is true only when the call
		/// succeeded and a non-null response parses as true.
		/// </summary>
		public void Turn_RemovePrivate(int userID, string userKey, int gameId, int turnId, int privateId)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userID },
					{ "userkey", userKey },
					{ "gameid", gameId },
					{ "turnid", turnId },
					{ "privateid", privateId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<bool>("GET", "TurnRemovePrivate", parms, (r) =>
				{
					bool success = false;
					if (r.Success && r.Raw != null)
					{
						r.Data = Convert.ToBoolean(r.Raw);
						success = r.Data;
					}

					if (this.Turn_RemovePrivateCompletedEvent != null)
						Turn_RemovePrivateCompletedEvent(null, new BoolEventArgs { success = success });
				});
			}
			catch
			{
				if (this.Turn_RemovePrivateCompletedEvent != null)
					Turn_RemovePrivateCompletedEvent(null, new BoolEventArgs { success = false });
			}
		}

		/// <summary>
		/// Signed over userID, to_userId, gameId and turnId; data is sent but is not part of the
		/// hash. The event reports the integer parsed from the response, or -1 on failure.
		/// </summary>
		public void Turn_AddPrivate(int userID, string userKey, int gameId, int turnId, int to_userId, string data)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userID.ToString() + to_userId.ToString() + gameId.ToString() + turnId.ToString() + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "userid", userID },
					{ "userkey", userKey },
					{ "gameid", gameId },
					{ "turnid", turnId },
					{ "to_userid", to_userId },
					{ "data", data },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<int>("POST", "TurnAddPrivate", parms, (r) =>
				{
					int privateid = -1;
					if (r.Success)
					{
						// Convert.ToInt32 throws FormatException on non-numeric text. A throw here
						// happens inside the callback.
						r.Data = Convert.ToInt32(r.Raw);
						privateid = r.Data;
					}

					if (this.Turn_AddPrivateCompletedEvent != null)
						Turn_AddPrivateCompletedEvent(null, new Turn_AddPrivateCompletedEventArgs { privateid = privateid });
				});
			}
			catch
			{
				if (this.Turn_AddPrivateCompletedEvent != null)
					Turn_AddPrivateCompletedEvent(null, new Turn_AddPrivateCompletedEventArgs { privateid = -1 });
			}
		}

		/// <summary>
		/// Uses GET and forwards updateNews and the service kind unchanged. On an exception before
		/// sending, handlers get null args.
		/// </summary>
		public void Turn_GetGames(int userID, string userKey, int gameId, bool updateNews, UserServiceEnum userService)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userID },
					{ "userkey", userKey },
					{ "gameid", gameId },
					{ "updatenews", updateNews },
					{ "userservice", (int)userService }
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<TurnsData>("GET", "TurnGetGames_serviceid", parms, (r) =>
				{
					TurnsData tsd = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<TurnsData>(r.Raw);
						tsd = r.Data;
					}

					if (this.Turn_GetGamesCompletedEvent != null)
						Turn_GetGamesCompletedEvent(null, new Turn_GetGamesCompletedEventArgs { turnsData = tsd });
				});
			}
			catch
			{
				if (this.Turn_GetGamesCompletedEvent != null)
					Turn_GetGamesCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// This request is unsigned and sends the day as separate year, month and day numbers. The
		/// handler receives the DC_DayData itself, or null.
		/// </summary>
		public void DC_GetDay(int userID, string userKey, int year, int month, int day, int gameId)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userID },
					{ "userkey", userKey },
					{ "year", year },
					{ "month", month },
					{ "day", day },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<DC_DayData>("POST", "DC_GetDay", parms, (r) =>
				{
					DC_DayData dcd = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<DC_DayData>(r.Raw);
						dcd = r.Data;
					}

					if (this.DC_GetDayCompletedEvent != null)
						DC_GetDayCompletedEvent(null, dcd);
				});
			}
			catch
			{
				if (this.DC_GetDayCompletedEvent != null)
					DC_GetDayCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// Same pattern as DC_GetDay, but for a whole month without a day number.
		/// </summary>
		public void DC_GetMonth(int userID, string userKey, int year, int month, int gameId)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userID },
					{ "userkey", userKey },
					{ "year", year },
					{ "month", month },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<DC_MonthData>("POST", "DC_GetMonth", parms, (r) =>
				{
					DC_MonthData dcd = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<DC_MonthData>(r.Raw);
						dcd = r.Data;
					}

					if (this.DC_GetMonthCompletedEvent != null)
						DC_GetMonthCompletedEvent(null, dcd);
				});
			}
			catch
			{
				if (this.DC_GetMonthCompletedEvent != null)
					DC_GetMonthCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// Asks for a list of months and passes handlers a DC_MonthData array, or null.
		/// </summary>
		public void DC_GetPrevious(int userID, string userKey, int gameId)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userID },
					{ "userkey", userKey },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<DC_MonthData[]>("POST", "DC_GetPrevious", parms, (r) =>
				{
					DC_MonthData[] dcd = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<DC_MonthData[]>(r.Raw);
						dcd = r.Data;
					}

					if (this.DC_GetPreviousCompletedEvent != null)
						DC_GetPreviousCompletedEvent(null, dcd);
				});
			}
			catch
			{
				if (this.DC_GetPreviousCompletedEvent != null)
					DC_GetPreviousCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// Same parameters as DC_GetMonth, but the handler receives a DC_MonthDayData array, or
		/// null.
		/// </summary>
		public void DC_GetMonthDays(int userID, string userKey, int year, int month, int gameId)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userID },
					{ "userkey", userKey },
					{ "year", year },
					{ "month", month },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<DC_MonthDayData[]>("POST", "DC_GetMonthDays", parms, (r) =>
				{
					DC_MonthDayData[] dcd = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<DC_MonthDayData[]>(r.Raw);
						dcd = r.Data;
					}

					if (this.DC_GetMonthDaysCompletedEvent != null)
						DC_GetMonthDaysCompletedEvent(null, dcd);
				});
			}
			catch
			{
				if (this.DC_GetMonthDaysCompletedEvent != null)
					DC_GetMonthDaysCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// Signed over userID, challengeid and gameId. The handler receives the integer parsed from
		/// the response, or -1 when the call fails or cannot start.
		/// </summary>
		public void DC_ChallengeComplete(int userID, string userKey, int challengeid, int gameId)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userID.ToString() + challengeid.ToString() + gameId.ToString() + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "userid", userID },
					{ "userkey", userKey },
					{ "challengeid", challengeid },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<int>("POST", "DC_ChallengeComplete", parms, (r) =>
				{
					int success = -1;
					if (r.Success)
					{
						success = Convert.ToInt32(r.Raw);
					}

					if (this.DC_ChallengeCompleteCompletedEvent != null)
						DC_ChallengeCompleteCompletedEvent(null, success);
				});
			}
			catch
			{
				if (this.DC_ChallengeCompleteCompletedEvent != null)
					DC_ChallengeCompleteCompletedEvent(null, -1);
			}
		}



		public void SaveScore(int leaderboardId, Score score)
		{
			try
			{
				// The platform parameter is sent as the enum's number, while hash2 below uses its
				// name text.
				var platform = (int)GlobalServices.currentplatform;
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				// For user "ann" with 500 points at 42 ms, the input is "ann500Android42" followed
				// by the first key. A null score throws here, and the catch passes null args.
				var hash2 = GlobalServices.GetSha1(score.UserName + score.Points.ToString() + GlobalServices.currentplatform.ToString() + timestamp + this.hardcodedKey1);

				// The date parts are joined with 's' and are not zero-padded, so hour 9, minute 5
				// and second 7 end the string with "9s5s7". Dated is not converted between local
				// time and UTC; the stored value is sent.
				var date_formated = string.Format("{0}s{1}s{2}s{3}s{4}s{5}", score.Dated.Year, score.Dated.Month, score.Dated.Day,
					score.Dated.Hour, score.Dated.Minute, score.Dated.Second);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "leaderboardid", leaderboardId },
					{ "platform", platform },
					{ "score_points", score.Points },
					{ "score_data", score.Data },
					{ "score_dated", date_formated },
					{ "score_username", score.UserName },
					{ "score_userid", score.UserId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<SavedScore>("POST", "SaveScorePlatform", parms, (r) =>
				{
					SavedScore ss = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<SavedScore>(r.Raw);
						ss = r.Data;
					}

					if (this.SaveScoreCompletedEvent != null)
						SaveScoreCompletedEvent(null, new SavedScoreEventArgs { savedScore = ss });
				});
			}
			catch
			{
				if (this.SaveScoreCompletedEvent != null)
					SaveScoreCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// Paged leaderboard query sent with GET: page and records are forwarded unchanged. On an
		/// exception before sending, handlers get null args.
		/// </summary>
		public void GetLeaderboard(int leaderboardId, LeaderboardScope scope, int page, int records)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "leaderboardid", leaderboardId },
					{ "scope", (int)scope },
					{ "page", page },
					{ "records", records },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<LeaderboardScores>("GET", "GetLeaderboard", parms, (r) =>
				{
					LeaderboardScores ls = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<LeaderboardScores>(r.Raw);
						ls = r.Data;
					}

					if (this.GetLeaderboardCompletedEvent != null)
						GetLeaderboardCompletedEvent(null, new LeaderboardScoresEventArgs { leaderboardScores = ls });
				});
			}
			catch
			{
				if (this.GetLeaderboardCompletedEvent != null)
					GetLeaderboardCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// Rivals variant: the leaderboard is located through userName and userId instead of a page
		/// number. It shares GetLeaderboardCompletedEvent with the paged overload.
		/// </summary>
		public void GetLeaderboard(int leaderboardId, LeaderboardScope scope, string userName, int userId, int records)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "leaderboardid", leaderboardId },
					{ "scope", (int)scope },
					{ "username", userName },
					{ "userid", userId },
					{ "records", records },
				};



				var com = new Communicator(this.endPoint);
				com.SendPayload<LeaderboardScores>("GET", "GetLeaderboardRivals_userid", parms, (r) =>
				{
					LeaderboardScores ls = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<LeaderboardScores>(r.Raw);
						ls = r.Data;
					}

					if (this.GetLeaderboardCompletedEvent != null)
						GetLeaderboardCompletedEvent(null, new LeaderboardScoresEventArgs { leaderboardScores = ls });
				});
			}
			catch
			{
				if (this.GetLeaderboardCompletedEvent != null)
					GetLeaderboardCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// This request is unsigned and sent with GET. Handlers receive the deserialized int array,
		/// or null inside the args.
		/// </summary>
		public void GetEarnedAchievements(int userId, int gameId)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userId },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<int[]>("GET", "GetEarnedAchievementsUID", parms, (r) =>
				{
					int[] ea = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<int[]>(r.Raw);
						ea = r.Data;
					}

					if (this.GetEarnedAchievementsCompletedEvent != null)
						GetEarnedAchievementsCompletedEvent(null, new EarnedAchievementsEventArgs { earnedAchievements = ea });
				});
			}
			catch
			{
				if (this.GetEarnedAchievementsCompletedEvent != null)
					GetEarnedAchievementsCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// Signed over userName and the timestamp only; achievementId and userId are sent but are
		/// not part of the hash.
		/// </summary>
		public void AchievementEarned(int achievementId, string userName, int userId, int gameId)
		{
			try
			{
				// Replacing null with "" sends an empty username parameter instead of null. The
				// hash is unaffected, because string concatenation treats null as empty.
				if (userName == null)
				{
					userName = "";
				}

				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userName + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "achievementid", achievementId },
					{ "username", userName },
					{ "userid", userId },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<MinetixGamesServiceReference.Achievement>("POST", "AchievementEarnedUID", parms, (r) =>
				{
					MinetixGamesServiceReference.Achievement a = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<MinetixGamesServiceReference.Achievement>(r.Raw);
						a = r.Data;
					}

					if (this.AchievementEarnedCompletedEvent != null)
						AchievementEarnedCompletedEvent(null, new AchievementEventArgs { achievement = a });
				});
			}
			catch
			{
				if (this.AchievementEarnedCompletedEvent != null)
					AchievementEarnedCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// This request is unsigned and sent with GET, and sends only userId and gameId.
		/// </summary>
		public void GetSavedData(int userId, int gameId)
		{
			try
			{
				var parms = new Dictionary<string, object> {
					{ "userid", userId },
					{ "gameid", gameId },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<Saves>("GET", "GetSavedData", parms, (r) =>
				{
					Saves s = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<Saves>(r.Raw);
						s = r.Data;
					}

					if (this.GetSavedDataCompletedEvent != null)
						GetSavedDataCompletedEvent(null, new SavedDataEventArgs { savesData = s });
				});
			}
			catch
			{
				if (this.GetSavedDataCompletedEvent != null)
					GetSavedDataCompletedEvent(null, null);
			}
		}

		/// <summary>
		/// hash2 covers only userId with the timestamp, so saveName and saveData are not part of
		/// the digest. updatedDate is formatted the same way as Score.Dated in SaveScore.
		/// </summary>
		public void SaveData(int userId, string userKey, int gameId, string saveName, string saveData, DateTime updatedDate)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userId.ToString() + timestamp + this.hardcodedKey1);

				var date_formated = string.Format("{0}s{1}s{2}s{3}s{4}s{5}", updatedDate.Year, updatedDate.Month, updatedDate.Day,
					updatedDate.Hour, updatedDate.Minute, updatedDate.Second);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "userid", userId },
					{ "gameid", gameId },
					{ "savename", saveName },
					{ "savedata", saveData },
					{ "updateddate", date_formated },
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<SavedData>("POST", "SaveData", parms, (r) =>
				{
					SavedData s = null;
					if (r.Success)
					{
						r.Data = JsonConvert.DeserializeObject<SavedData>(r.Raw);
						s = r.Data;
					}

					if (this.SaveDataCompletedEvent != null)
						SaveDataCompletedEvent(null, new SaveDataEventArgs { savedData = s });
				});
			}
			catch
			{
				if (this.SaveDataCompletedEvent != null)
					SaveDataCompletedEvent(null, null);
			}
		}

		public void RemovePushNotificationChannel(string channelUri, int userId, int gameId)
		{
			// Delegates to the full overload with UserServiceEnum.NoService.
			RemovePushNotificationChannel(channelUri, userId, gameId, UserServiceEnum.NoService);
		}

		/// <summary>
		/// Raises no event: the callback returns without reading the result and the catch is empty,
		/// so the caller gets no confirmation.
		/// </summary>
		public void RemovePushNotificationChannel(string channelUri, int userId, int gameId, UserServiceEnum userService)
		{
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userId.ToString() + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "userid", userId },
					{ "channeluri", channelUri },
					{ "gameid", gameId },
					{ "platform", (int)currentplatform },
					{ "userservice", (int)userService }
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<bool>("POST", "RemovePushNotificationChannel_service", parms, (r) =>
				{
					return;
				});
			}
			catch
			{

			}
		}

		public void AddPushNotificationChannel(string channelUri, int userId, int gameId)
		{
			// Delegates to the full overload with UserServiceEnum.NoService.
			AddPushNotificationChannel(channelUri, userId, gameId, UserServiceEnum.NoService);
		}

		public void AddPushNotificationChannel(string channelUri, int userId, int gameId, UserServiceEnum userService)
		{
			// Declared outside the callback so the callback can set it. It stays false unless the
			// call succeeds and the response parses as true.
			bool result = false;
			try
			{
				var timestamp = DateTime.Now.Millisecond.ToString();
				var hash1 = this.hardcodedKey2 + timestamp;
				hash1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(hash1));
				var hash2 = GlobalServices.GetSha1(userId.ToString() + timestamp + this.hardcodedKey1);

				var parms = new Dictionary<string, object> {
					{ "hash1", hash1 },
					{ "hash2", hash2 },
					{ "userid", userId },
					{ "channeluri", channelUri },
					{ "gameid", gameId },
					{ "platform", (int)currentplatform },
					{ "userservice", (int)userService }
				};

				var com = new Communicator(this.endPoint);
				com.SendPayload<bool>("POST", "AddPushNotificationChannel_service", parms, (r) =>
				{
					if (r.Success)
					{
						result = Convert.ToBoolean(r.Raw);
					}

					if (this.AddPushNotificationChannelCompletedEvent != null)
						AddPushNotificationChannelCompletedEvent(null, new BoolEventArgs { success = result } );
				});
			}
			catch
			{
				// Unlike the callback path, this path passes null args.
				if (this.AddPushNotificationChannelCompletedEvent != null)
					AddPushNotificationChannelCompletedEvent(null, null);
			}
		}
		#endregion

		#region helper methods

		/// <summary>
		/// Returns the SHA-1 of the UTF-8 bytes of value as 40 lowercase hex characters. Each of
		/// the 20 bytes is formatted with "X2", so byte 10 becomes "0A", and the final ToLower
		/// turns that into "0a".
		/// </summary>
		public static string GetSha1(string value)
		{
			var data = Encoding.UTF8.GetBytes(value);
			var hashData = new SHA1Managed().ComputeHash(data);
			var hash = string.Empty;
			foreach (var b in hashData)
			{
				hash += b.ToString("X2");
			}
			return hash.ToLower();
		}

		#endregion

	}
}
