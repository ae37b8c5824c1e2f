// Stand-in for the game's online server, not the real server: every action GlobalServices sends, answered from data kept in memory.
using SolneRix.MinetixGamesServiceReference;

namespace GamesServer
{
	class User
	{
		public int Id;
		public string Key = Guid.NewGuid().ToString("N"), UserName, Password, Email, DisplayName;
		/// <summary>userservice number -> the player's id on that service.</summary>
		public Dictionary<int, string> Services = new();
		public List<int> Friends = new();
		public HashSet<string> PushChannels = new();
		public Dictionary<int, GameData> Games = new();

		/// <summary>What the player has in one game (gameid).</summary>
		public GameData Game(int gameId) => Games.TryGetValue(gameId, out var g) ? g : Games[gameId] = new GameData();
	}

	class GameData
	{
		public Dictionary<string, SavedData> Saves = new();
		public SortedSet<int> Achievements = new();
		/// <summary>Ids of the daily challenges completed.</summary>
		public HashSet<int> DcDone = new();
	}

	/// <summary>A place in a game: a player, one invited by a service id who doesn't play yet (UserId 0), or an open place (neither).</summary>
	class Slot
	{
		public int UserId, Service, Score;
		public string ServiceId = "", Name = "";
		public bool Played, GameOver, Removed;
		/// <summary>The game's change count when this player last looked; fewer than Changes is news.</summary>
		public int Seen;
		public bool Open => UserId == 0 && ServiceId == "";
	}

	class Private { public int Id, From, To; public string Data; }

	/// <summary>A turn game (IsTurn) or a challenge, where each player plays once.</summary>
	class Match
	{
		public int Id, GameId, Next, Round, DataIndex, Winner;
		public bool IsTurn, Random, Completed;
		public string Map, Passcode, Data = "";
		public List<Slot> Slots = new();
		public List<Private> Privates = new();
		public DateTime Updated;
		public int Changes;

		/// <summary>A change to the game, seen at once by the player who made it (by may be null).</summary>
		public void Touch(Slot by) { Updated = DateTime.Now; Changes++; if (by != null) by.Seen = Changes; }

		public Slot SlotOf(int userId) => userId == 0 ? null : Slots.FirstOrDefault(s => s.UserId == userId);
		public bool HasOpenSlot => Slots.Any(s => s.Open);
		/// <summary>A passcode game waits until someone joined with the code.</summary>
		public bool WaitsForCode => Passcode != null && HasOpenSlot && !Completed;
	}

	class Server
	{
		const int MI = (int)UserServiceEnum.MI;
		const int DayBonus = 15;
		static readonly string[] ModeNames = { "Time attack", "Direct hit", "Limited moves" };
		static readonly Dictionary<int, byte[]> GoalColors = new() { { 4, new byte[] { 230, 190, 60 } }, { 5, new byte[] { 70, 150, 230 } }, { 2, new byte[] { 200, 80, 160 } } };

		readonly Dictionary<int, User> users = new();
		readonly Dictionary<int, Match> matches = new();
		readonly Dictionary<int, List<Score>> boards = new();
		readonly Dictionary<string, Func<Args, object>> actions;
		readonly Random random = new Random();
		int nextUserId = 1, nextMatchId = 1, nextPrivateId = 1;

		public Server()
		{
			actions = new Dictionary<string, Func<Args, object>>(StringComparer.OrdinalIgnoreCase)
			{
				{ "SignInSecurePlatform", SignIn }, { "CreateUserSecurePlatform", CreateUser }, { "ForgotPasswordGameId", ForgotPassword },
				{ "CopyAutoUserData", CopyAutoUserData }, { "GetUserServiceId", GetUserServiceId }, { "GetUserGameIdPlatform", GetUser },
				{ "GetFriendsWithServiceId", GetFriends }, { "AddFriend", AddFriend }, { "FindFriend", FindFriend },
				{ "RemoveFriendServiceId", RemoveFriend }, { "SendEmailInviteGameId", SendEmailInvite },
				{ "SendChallenge_aticket", SendChallenge }, { "ChallengePlayedSecure", ChallengePlayed },
				{ "ChallengeJoinPasscodeGame", ChallengeJoin }, { "GetChallenges_serviceid", GetChallenges },
				{ "ChallengesRemoveGame", a => Remove(a, a.I("challengeid"), false) }, { "TurnNewGame_aticket", TurnNewGame },
				{ "TurnJoinRandomGame_service", TurnJoinRandom }, { "TurnJoinPasscodeGame", TurnJoin },
				{ "TurnRemoveGame", a => Remove(a, a.I("turnid"), true) }, { "TurnPlayed_aticket", TurnPlayed },
				{ "TurnPlayed_tscore", TurnPlayed }, { "TurnGetGame_serviceid", TurnGetGame }, { "TurnGetGames_serviceid", TurnGetGames },
				{ "TurnSetPlayerGameOver", TurnSetPlayerGameOver }, { "TurnAddPrivate", TurnAddPrivate },
				{ "TurnRemovePrivate", TurnRemovePrivate }, { "DC_GetDay", DcGetDay },
				{ "DC_GetMonth", a => Month(Auth(a).Game(a.I("gameid")).DcDone, a.I("year"), a.I("month")) },
				{ "DC_GetMonthDays", DcGetMonthDays }, { "DC_GetPrevious", DcGetPrevious }, { "DC_ChallengeComplete", DcChallengeComplete },
				{ "SaveScorePlatform", SaveScore }, { "GetLeaderboard", GetLeaderboard },
				{ "GetLeaderboardRivals_userid", GetLeaderboardRivals },
				{ "GetEarnedAchievementsUID", a => Known(a.I("userid")).Game(a.I("gameid")).Achievements.ToArray() },
				{ "AchievementEarnedUID", AchievementEarned }, { "GetSavedData", GetSavedData }, { "SaveData", SaveData },
				{ "AddPushNotificationChannel_service", AddPushChannel },
				{ "RemovePushNotificationChannel_service", a => Known(a.I("userid")).PushChannels.Remove(a.S("channeluri") ?? "") },
			};
		}

		/// <summary>Runs the action; false when there is no such action. A string result is sent as it is, anything else as JSON.</summary>
		public bool TryRun(string action, Args a, out object result)
		{
			result = actions.TryGetValue(action, out var run) ? run(a) : null;
			return run != null;
		}

		/// <summary>Local time to the second, without a zone, so it comes back unchanged in the "YYYYsMsDsHsMsS" dates.</summary>
		static DateTime Now { get { long t = DateTime.Now.Ticks; return new DateTime(t - t % TimeSpan.TicksPerSecond); } }

		#region users

		User ById(int id) => users.TryGetValue(id, out var u) ? u : null;
		User Known(int id) => ById(id) ?? throw new ServerError(404, "unknown user " + id);

		User Auth(Args a)
		{
			var u = ById(a.I("userid"));
			if (u == null || u.Key != a.S("userkey")) throw new ServerError(403, "unknown user or wrong user key");
			return u;
		}

		/// <summary>An account with a password, by user name or e-mail.</summary>
		User ByName(string nameOrEmail) => users.Values.FirstOrDefault(u => u.Password != null && (Same(u.UserName, nameOrEmail) || Same(u.Email, nameOrEmail)));
		User ByService(int service, string id) => string.IsNullOrEmpty(id) ? null : users.Values.FirstOrDefault(u => u.Services.TryGetValue(service, out var s) && s == id);
		static bool Same(string x, string y) => x != null && y != null && string.Equals(x.Trim(), y.Trim(), StringComparison.OrdinalIgnoreCase);

		/// <summary>The player's id on a service ("" for none; MI players are known by their user id).</summary>
		static string ServiceId(User u, int service) => service != MI && u.Services.TryGetValue(service, out var s) ? s : "";
		static UserData Data(User u) => new() { UserID = u.Id, UserKey = u.Key, UserName = u.UserName, DisplayName = u.DisplayName, UserEmail = u.Email };

		User NewUser(string userName, string displayName)
		{
			var u = new User { Id = nextUserId++, UserName = userName, DisplayName = displayName };
			users[u.Id] = u;
			return u;
		}

		object SignIn(Args a)
		{
			var u = ByName(a.S("username"));
			if (u == null || u.Password != a.S("password")) return new UserData { Error = "Wrong user name or password." };
			return Data(u);
		}

		object CreateUser(Args a)
		{
			string name = (a.S("username") ?? "").Trim(), email = (a.S("useremail") ?? "").Trim(), password = a.S("password") ?? "";
			string error =
				name.Length < 3 || name.Length > 30 || !name.All(char.IsAsciiLetterOrDigit) ? "The user name must be 3 to 30 letters or digits."
				: password.Length < 3 ? "The password must be at least 3 characters."
				: !email.Contains('@') || !email.Contains('.') ? "Please enter a valid e-mail address."
				: users.Values.Any(u => Same(u.UserName, name)) ? "The user name " + name + " is taken."
				: users.Values.Any(u => Same(u.Email, email)) ? "There already is an account with the e-mail address " + email + "."
				: null;
			if (error != null) return new UserData { Error = error };
			var user = NewUser(name, name);
			user.Password = password;
			user.Email = email;
			return Data(user);
		}

		/// <summary>Moves a player's data into another account: saves (the newer wins), achievements, daily challenges, friends and scores.</summary>
		void Merge(User from, User to)
		{
			foreach (var game in from.Games)
			{
				var into = to.Game(game.Key);
				foreach (var s in game.Value.Saves.Values)
					if (!into.Saves.TryGetValue(s.SaveName, out var old) || old.Dated < s.Dated) into.Saves[s.SaveName] = s;
				into.Achievements.UnionWith(game.Value.Achievements);
				into.DcDone.UnionWith(game.Value.DcDone);
			}
			foreach (int f in from.Friends)
				if (f != to.Id && !to.Friends.Contains(f)) to.Friends.Add(f);
			foreach (var s in boards.Values.SelectMany(b => b).Where(s => s.UserId == from.Id)) s.UserId = to.Id;
		}

		object CopyAutoUserData(Args a)
		{
			User to = ById(a.I("userid")), from = ById(a.I("from_autouserid"));
			if (to == null || from == null || to == from || to.Key != a.S("userkey") || from.Key != a.S("from_autouserkey")) return false;
			Merge(from, to);
			return true;
		}

		/// <summary>There is no mail here: the reminder is printed on the server's console.</summary>
		object ForgotPassword(Args a)
		{
			var u = ByName(a.S("username"));
			if (u == null) return "No account with the user name or e-mail " + a.S("username") + " was found.";
			Console.WriteLine("[mail to " + u.Email + "] password reminder for " + u.UserName + ": " + u.Password);
			return "A reminder of your password has been sent to " + u.Email + ".";
		}

		/// <summary>The player signed in with a service (Google Play): found by his id there, or made on his first visit.</summary>
		object GetUserServiceId(Args a)
		{
			int service = a.I("userservice");
			string sid = a.S("userserviceid"), name = a.S("displayname");
			if (string.IsNullOrEmpty(sid)) return new UserData { Error = "No user service id." };
			var u = ByService(service, sid);
			if (u == null)
			{
				u = NewUser(string.IsNullOrEmpty(name) ? "player" + nextUserId : name, null);
				u.Services[service] = sid;
				// Games he was invited to by this id before he played become his.
				foreach (var s in matches.Values.SelectMany(m => m.Slots).Where(s => s.UserId == 0 && s.Service == service && s.ServiceId == sid)) s.UserId = u.Id;
			}
			u.DisplayName = string.IsNullOrEmpty(name) ? u.DisplayName ?? u.UserName : name;
			return Data(u);
		}

		object GetUser(Args a)
		{
			var u = ById(a.I("userid"));
			return u != null && u.Key == a.S("userkey") ? Data(u) : new UserData { Error = "Unknown user or wrong user key." };
		}

		#endregion
		#region friends

		object GetFriends(Args a)
		{
			var me = Auth(a);
			int service = a.I("userservice");
			var friends = me.Friends.Select(Known).ToList();
			return new FriendsData
			{
				FriendIDs = friends.Select(f => f.Id).ToArray(), FriendNames = friends.Select(f => f.DisplayName ?? "").ToArray(),
				ServiceIDs = friends.Select(f => ServiceId(f, service)).ToArray()
			};
		}

		/// <summary>friend_serviceId is the friend's user id for MI, else his id on that service.</summary>
		object AddFriend(Args a)
		{
			var me = Auth(a);
			int service = a.I("userservice"), uid;
			string id = a.S("friend_serviceId");
			var f = service == MI ? (int.TryParse(id, out uid) ? ById(uid) : null) : ByService(service, id);
			if (f == null) return new FriendData { Error = "No player with the id " + id + " was found." };
			if (f == me) return new FriendData { Error = "You can't add yourself as a friend." };
			if (!me.Friends.Contains(f.Id)) me.Friends.Add(f.Id);
			return new FriendData { UserID = f.Id, DisplayName = f.DisplayName ?? "", ServiceID = ServiceId(f, service) };
		}

		object FindFriend(Args a)
		{
			var me = Auth(a);
			string q = a.S("friendnameoremail");
			var f = users.Values.FirstOrDefault(u => u != me && (Same(u.UserName, q) || Same(u.Email, q) || Same(u.DisplayName, q)));
			if (f == null) return new UserData { Error = "No player " + q + " was found." };
			if (a.B("addfriendtofriendslist") && !me.Friends.Contains(f.Id)) me.Friends.Add(f.Id);
			// Someone else's account: no key, no e-mail.
			return new UserData { UserID = f.Id, UserName = f.UserName, DisplayName = f.DisplayName };
		}

		object RemoveFriend(Args a)
		{
			var me = Auth(a);
			int service = a.I("userservice");
			string id = a.S("friendid") ?? "";
			return me.Friends.RemoveAll(f => service == MI ? f.ToString() == id : id != "" && ServiceId(Known(f), service) == id) > 0;
		}

		/// <summary>There is no mail here: the invitation is printed on the server's console.</summary>
		object SendEmailInvite(Args a)
		{
			string to = a.S("friendemail");
			if (string.IsNullOrEmpty(to) || !to.Contains('@')) return false;
			Console.WriteLine("[mail to " + to + "] " + a.S("username") + " invites you to play (game " + a.S("gameid") + ")");
			return true;
		}

		#endregion
		#region turn games and challenges

		Match NewMatch(User host, bool turn, string map, int gameId)
		{
			if (!int.TryParse(map, out _)) throw new ServerError(400, "mapname must be a game mode number");
			var m = new Match { GameId = gameId, IsTurn = turn, Map = map, Updated = DateTime.Now };
			m.Slots.Add(new Slot { UserId = host.Id });
			return m;
		}

		/// <summary>Adds a player invited by his service id. One who doesn't play yet keeps his place under that id, and the error "nomuser" + id tells the game to offer him a chat.</summary>
		static string Invite(Match m, User host, User found, int service, string sid, string name)
		{
			if (found == host) return null;
			if (found != null)
			{
				m.Slots.Add(new Slot { UserId = found.Id });
				return null;
			}
			m.Slots.Add(new Slot { Service = service, ServiceId = sid, Name = name ?? "" });
			return "nomuser" + sid;
		}

		/// <summary>Stores the game with its open places; a passcode is made when there are any and withCode.</summary>
		TurnInvite Created(Match m, int openSlots, string error, bool withCode)
		{
			for (int i = 0; i < openSlots; i++) m.Slots.Add(new Slot());
			if (m.Slots.Count < 2) return new TurnInvite { error = "There is nobody to play against." };
			const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			while (withCode && openSlots > 0 && (m.Passcode == null || matches.Values.Any(x => x.Passcode == m.Passcode)))
				m.Passcode = new string(Enumerable.Range(0, 6).Select(_ => chars[random.Next(chars.Length)]).ToArray());
			m.Id = nextMatchId++;
			matches[m.Id] = m;
			m.Touch(m.Slots[0]);
			return new TurnInvite { turnid = m.Id, passcode = m.Passcode, error = error };
		}

		Match Find(int id, User me, bool turn)
		{
			if (!matches.TryGetValue(id, out var m) || m.IsTurn != turn || m.SlotOf(me.Id) == null) throw new ServerError(404, "user " + me.Id + " has no game " + id);
			return m;
		}

		/// <summary>Joins the game with this passcode: its id, 0 when there is none (or it is full), -2 when already in it.</summary>
		int JoinByCode(Args a, User me, bool turn, out Match m)
		{
			string code = (a.S("passcode") ?? "").Trim();
			m = matches.Values.FirstOrDefault(x => x.IsTurn == turn && !x.Completed && x.GameId == a.I("gameid") && Same(x.Passcode, code));
			if (m == null) return 0;
			if (m.SlotOf(me.Id) != null) return -2;
			if (!m.HasOpenSlot) return 0;
			Join(m, me);
			return m.Id;
		}

		static void Join(Match m, User u)
		{
			m.Slots.First(s => s.Open).UserId = u.Id;
			m.Touch(m.Slots.First(s => s.UserId == u.Id));
		}

		/// <summary>Ends a game: the single best score wins, a tie has no winner.</summary>
		static void Finish(Match m)
		{
			m.Completed = true;
			var best = m.Slots.OrderByDescending(s => s.Score).ToList();
			m.Winner = best.Count > 1 && best[0].Score > best[1].Score ? best[0].UserId : 0;
		}

		static int OthersBest(Match m, User me) => m.Slots.Where(s => s.UserId != me.Id).Select(s => s.Score).DefaultIfEmpty(0).Max();

		/// <summary>The player leaves the game's lists; a game still running is given up, so the other player wins.</summary>
		object Remove(Args a, int id, bool turn)
		{
			var me = Auth(a);
			if (!matches.TryGetValue(id, out var m) || m.IsTurn != turn || m.SlotOf(me.Id) == null) return false;
			if (!m.Completed)
			{
				m.Completed = true;
				m.Winner = m.Slots.Where(s => s.UserId > 0 && s.UserId != me.Id).Select(s => s.UserId).FirstOrDefault();
				m.Touch(null);
			}
			m.SlotOf(me.Id).Removed = true;
			return true;
		}

		TurnInfo Info(Match m, User me, int service)
		{
			var mine = m.SlotOf(me.Id);
			return new TurnInfo
			{
				turnID = m.Id, mapName = m.Map, passcode = m.WaitsForCode ? m.Passcode : null, playerIDs = m.Slots.Select(s => s.UserId).ToArray(),
				playerNames = m.Slots.Select(s => s.UserId > 0 ? users[s.UserId].DisplayName ?? "" : s.Name).ToArray(),
				serviceIDs = m.Slots.Select(s => s.UserId > 0 ? ServiceId(users[s.UserId], service) : s.Service == service ? s.ServiceId : "").ToArray(),
				nextupUserID = m.Completed ? 0 : m.Slots[m.Next].UserId, currentround = m.Round, scores = m.Slots.Select(s => s.Score).ToArray(),
				playerGameover = m.Slots.Select(s => s.GameOver).ToArray(), isWinner = m.Winner == me.Id, isNews = mine != null && m.Changes > mine.Seen,
				minSinceUpdate = (int)(DateTime.Now - m.Updated).TotalMinutes
			};
		}

		/// <summary>userids: the host first, then players invited by user id; friend_serviceid/friend_displayname: players invited by service id, led by the host's own when he plays on a service.</summary>
		object TurnNewGame(Args a)
		{
			int[] ids = a.Ints("userids");
			var host = ids.Length > 0 ? ById(ids[0]) : null;
			if (host == null || host.Key != a.S("userkey")) throw new ServerError(403, "unknown user or wrong user key");
			var m = NewMatch(host, true, a.S("mapname"), a.I("gameid"));
			foreach (int id in ids.Skip(1))
			{
				if (ById(id) == null || id == host.Id) return new TurnInvite { error = "There is no player " + id + "." };
				m.Slots.Add(new Slot { UserId = id });
			}
			string[] sids = a.List("friend_serviceid"), names = a.List("friend_displayname");
			int service = a.I("friend_uservice"), first = a.I("host_uservice", MI) != MI ? 1 : 0;
			string error = null;
			for (int i = first; i < sids.Length; i++) error = Invite(m, host, ByService(service, sids[i]), service, sids[i], i < names.Length ? names[i] : "") ?? error;
			return Created(m, a.I("nroffreeslots"), error, true);
		}

		/// <summary>Joins someone's open game of that mode, or opens one (without a code) for the next who asks.</summary>
		object TurnJoinRandom(Args a)
		{
			var me = Auth(a);
			string map = a.S("mapname");
			var m = matches.Values.FirstOrDefault(x => x.IsTurn && x.Random && !x.Completed && x.GameId == a.I("gameid") && x.Map == map && x.HasOpenSlot && x.SlotOf(me.Id) == null);
			if (m != null) Join(m, me);
			else
			{
				m = NewMatch(me, true, map, a.I("gameid"));
				m.Random = true;
				Created(m, 1, null, false);
			}
			return Info(m, me, a.I("uservice"));
		}

		object TurnJoin(Args a)
		{
			var me = Auth(a);
			int id = JoinByCode(a, me, true, out var m);
			return id > 0 ? Info(m, me, MI) : new TurnInfo { turnID = id };
		}

		static bool MyTurn(Match m, User me) => !m.Completed && !m.WaitsForCode && m.Slots[m.Next].UserId == me.Id;

		object TurnGetGames(Args a)
		{
			var me = Auth(a);
			int service = a.I("userservice");
			var mine = matches.Values.Where(m => m.IsTurn && m.GameId == a.I("gameid") && m.SlotOf(me.Id) is Slot s && !s.Removed).ToList();
			var data = new TurnsData
			{
				turn_myturn = mine.Where(m => MyTurn(m, me)).Select(m => Info(m, me, service)).ToArray(),
				turn_waiting = mine.Where(m => !m.Completed && !MyTurn(m, me)).Select(m => Info(m, me, service)).ToArray(),
				turn_completed = mine.Where(m => m.Completed).Select(m => Info(m, me, service)).ToArray()
			};
			if (a.B("updatenews"))
				foreach (var m in mine) m.SlotOf(me.Id).Seen = m.Changes;
			return data;
		}

		/// <summary>data is "" with dataindex 0 until the first turn is sent; the game then builds the board itself.</summary>
		object TurnGetGame(Args a)
		{
			var me = Auth(a);
			var m = Find(a.I("turnid"), me, true);
			var data = new TurnData
			{
				data = m.Data, dataindex = m.DataIndex, turnInfo = Info(m, me, a.I("userservice")),
				player_isFriend = a.B("getisfriend") ? m.Slots.Select(s => me.Friends.Contains(s.UserId)).ToArray() : null,
				privateData = a.B("getprivate") ? m.Privates.Where(p => p.To == me.Id).Select(p => new TurnDataPrivate { privateid = p.Id, fromuserid = p.From, data = p.Data }).ToArray() : null
			};
			m.SlotOf(me.Id).Seen = m.Changes;
			return data;
		}

		/// <summary>Only the player whose turn it is may send; nextup_userid 0 hands the turn to the open place. finish ends the game with score_total (per score_userid) as the final scores.</summary>
		object TurnPlayed(Args a)
		{
			var me = Auth(a);
			var m = Find(a.I("turnid"), me, true);
			if (m.Completed || m.WaitsForCode || m.Slots[m.Next].UserId != me.Id) throw new ServerError(409, "it is not the turn of user " + me.Id + " in game " + m.Id);
			int nextUser = a.I("nextup_userid"), next = m.Slots.FindIndex(s => s.UserId == nextUser);
			if (next < 0) throw new ServerError(400, "user " + nextUser + " does not play game " + m.Id);
			m.Data = a.S("data") ?? "";
			m.DataIndex++;
			m.Round = a.I("currentround");
			m.Next = next;
			m.Touch(m.SlotOf(me.Id));

			int[] totals = a.Ints("score_total"), who = a.Ints("score_userid");
			if (totals.Length > 0)
			{
				for (int i = 0; i < totals.Length && i < who.Length; i++)
					if (m.SlotOf(who[i]) != null) m.SlotOf(who[i]).Score = totals[i];
			}
			else if (a.S("score") != null) m.SlotOf(me.Id).Score = a.I("score");
			else
			{
				var board = BoardScores(m.Data);
				for (int i = 0; board != null && i < board.Length && i < m.Slots.Count; i++) m.Slots[i].Score = (int)Math.Min(board[i], int.MaxValue);
			}
			if (a.B("finish")) Finish(m);
			return new TurnPlayedData { isCompleted = m.Completed, isWinner = m.Winner == me.Id, challangerScore = OthersBest(m, me) };
		}

		/// <summary>The players' scores inside the game's board data (web-safe base64: version, first player, completed, moves, moves max, then the count and the scores as UInt64), or null.</summary>
		static ulong[] BoardScores(string data)
		{
			try
			{
				string b64 = data.Trim().TrimEnd('=', '.', '*').Replace('-', '+').Replace('_', '/');
				var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(b64.PadRight((b64.Length + 3) / 4 * 4, '='))));
				reader.ReadInt32(); reader.ReadInt32(); reader.ReadBoolean(); reader.ReadInt32(); reader.ReadInt32();
				int n = reader.ReadInt32();
				return n < 0 || n > 16 ? null : Enumerable.Range(0, n).Select(_ => reader.ReadUInt64()).ToArray();
			}
			catch (Exception e) when (e is FormatException || e is IOException)
			{
				return null;
			}
		}

		/// <summary>Marks a player as out; when every player is out the game ends.</summary>
		object TurnSetPlayerGameOver(Args a)
		{
			var me = Auth(a);
			var m = Find(a.I("turnid"), me, true);
			var s = m.SlotOf(a.I("to_userid"));
			if (s == null) return false;
			s.GameOver = a.B("isgameover");
			m.Touch(null);
			if (!m.Completed && m.Slots.All(x => x.GameOver)) Finish(m);
			return true;
		}

		object TurnAddPrivate(Args a)
		{
			var me = Auth(a);
			var m = Find(a.I("turnid"), me, true);
			if (m.SlotOf(a.I("to_userid")) == null) return -1;
			var p = new Private { Id = nextPrivateId++, From = me.Id, To = a.I("to_userid"), Data = a.S("data") ?? "" };
			m.Privates.Add(p);
			return p.Id;
		}

		object TurnRemovePrivate(Args a)
		{
			var me = Auth(a);
			int id = a.I("privateid");
			return Find(a.I("turnid"), me, true).Privates.RemoveAll(p => p.Id == id && (p.To == me.Id || p.From == me.Id)) > 0;
		}

		/// <summary>A challenge to a friend by user id, by service id, or (neither) open to whoever has the passcode.</summary>
		object SendChallenge(Args a)
		{
			var me = Auth(a);
			var m = NewMatch(me, false, a.S("mapname"), a.I("gameid"));
			int friend = a.I("friend_userid"), service = a.I("friend_uservice");
			string sid = a.S("friend_serviceid"), error = null;
			if (friend > 0)
			{
				if (ById(friend) == null || friend == me.Id) return new TurnInvite { error = "There is no player " + friend + "." };
				m.Slots.Add(new Slot { UserId = friend });
			}
			else if (!string.IsNullOrEmpty(sid)) error = Invite(m, me, ByService(service, sid), service, sid, a.S("friend_displayname"));
			return Created(m, m.Slots.Count < 2 ? 1 : 0, error, true);
		}

		object ChallengePlayed(Args a)
		{
			var me = Auth(a);
			var m = Find(a.I("challangeid"), me, false);
			var mine = m.SlotOf(me.Id);
			if (m.Completed || mine.Played) throw new ServerError(409, "user " + me.Id + " has played challenge " + m.Id + " already");
			mine.Score = a.I("score");
			mine.Played = true;
			m.Touch(mine);
			if (m.Slots.All(s => s.Played)) Finish(m);
			return new ChallengePlayedData { isCompleted = m.Completed, isWinner = m.Winner == me.Id, challangerScore = OthersBest(m, me) };
		}

		ChallengeData Challenge(Match m, User me)
		{
			var other = m.Slots.FirstOrDefault(s => s.UserId != me.Id) ?? new Slot();
			var ou = other.UserId > 0 ? users[other.UserId] : null;
			return new ChallengeData
			{
				challengeID = m.Id, mapName = m.Map, passcode = m.WaitsForCode ? m.Passcode : null, challengerUserID = other.UserId,
				challangerName = ou != null ? ou.DisplayName ?? "" : other.Name,
				challangerServiceID = ou != null ? ou.Services.Values.FirstOrDefault() ?? "" : other.ServiceId, isWinner = m.Winner == me.Id,
				isNews = m.Changes > m.SlotOf(me.Id).Seen, minSinceUpdate = (int)(DateTime.Now - m.Updated).TotalMinutes,
				scores = m.Slots.Select(s => s.Score).ToArray()
			};
		}

		object ChallengeJoin(Args a)
		{
			var me = Auth(a);
			int id = JoinByCode(a, me, false, out var m);
			return id > 0 ? Challenge(m, me) : new ChallengeData { challengeID = id };
		}

		object GetChallenges(Args a)
		{
			var me = Auth(a);
			var mine = matches.Values.Where(m => !m.IsTurn && m.GameId == a.I("gameid") && m.SlotOf(me.Id) is Slot s && !s.Removed).ToList();
			var data = new GetChallengesData
			{
				challenges_myturn = mine.Where(m => !m.Completed && !m.SlotOf(me.Id).Played).Select(m => Challenge(m, me)).ToArray(),
				challenges_waiting = mine.Where(m => !m.Completed && m.SlotOf(me.Id).Played).Select(m => Challenge(m, me)).ToArray(),
				challenges_completed = mine.Where(m => m.Completed).Select(m => Challenge(m, me)).ToArray()
			};
			if (a.B("updatenews"))
				foreach (var m in mine) m.SlotOf(me.Id).Seen = m.Changes;
			return data;
		}

		#endregion
		#region daily challenges

		static DateTime? Date(int year, int month, int day) => month >= 1 && month <= 12 && year >= 1 && year <= 9999 && day >= 1 && day <= DateTime.DaysInMonth(year, month) ? new DateTime(year, month, day) : null;

		/// <summary>
		/// A day's three challenges (easy, medium, hard), made from the date alone: the same date
		/// gives the same challenges. Ids are yyyymmdd * 10 + index. data is
		/// "1|GameMode|level|LooseConditions|WinConditions|seed|timeormoves|amount[|block colour]".
		/// </summary>
		static DC_ChallengeData[] Day(DateTime day)
		{
			var r = new Random(day.Year * 10000 + day.Month * 100 + day.Day);
			var list = new DC_ChallengeData[3];
			for (int d = 0; d < 3; d++)
			{
				int mode = r.Next(3);                                   // GameMode: 0 timed, 1 DirectHit, 2 LimitedMoves
				int win = new[] { 4, 5, 2 }[r.Next(3)];                 // WinConditions: CollectScore, CollectCombos, CollectColor
				int level = 1 + 2 * d + r.Next(3);
				int loose = mode == 0 ? 3 : 1;                          // LooseConditions: Time, Moves
				int length = mode == 0 ? 60 * (2 + r.Next(3)) : 20 + 5 * r.Next(5);  // seconds (whole minutes) or moves
				double moves = (mode == 0 ? length / 4.0 : length) * (1 + 0.35 * d);  // a move taken as 4 seconds
				int amount = win == 4 ? Math.Max(1, (int)(moves * 0.4)) * 100 : win == 5 ? (int)(moves / 2) : (int)(moves * 1.5);
				int colour = r.Next(mode == 1 ? 5 : level >= 2 ? 4 : 3); // a block colour every level of the mode has
				int seed = r.Next(1, int.MaxValue);
				string goal = win == 4 ? "score " + amount : win == 5 ? amount + " combos" : amount + " blocks of one colour";
				list[d] = new DC_ChallengeData
				{
					challengeid = (day.Year * 10000 + day.Month * 100 + day.Day) * 10 + d, name = ModeNames[mode] + ": " + goal,
					data = string.Join("|", 1, mode, level, loose, win, seed, length, amount) + (win == 2 ? "|" + colour : ""), color = GoalColors[win],
					difficulty = d, points = 10 * (d + 1), daybonus = DayBonus
				};
			}
			return list;
		}

		object DcGetDay(Args a)
		{
			var me = Auth(a);
			var day = Date(a.I("year"), a.I("month"), a.I("day")) ?? throw new ServerError(400, "no such date");
			var done = me.Game(a.I("gameid")).DcDone;
			var list = day > DateTime.Today ? new DC_ChallengeData[0] : Day(day);
			foreach (var c in list) c.isCompleted = done.Contains(c.challengeid);
			return new DC_DayData { challenges = list };
		}

		/// <summary>The points earned: the challenge's, plus the day bonus when it completes the day; 0 when done before, -1 for no such challenge.</summary>
		object DcChallengeComplete(Args a)
		{
			var me = Auth(a);
			int id = a.I("challengeid");
			var day = Date(id / 100000, id / 1000 % 100, id / 10 % 100);
			if (day == null || day > DateTime.Today || id % 10 > 2) return -1;
			var done = me.Game(a.I("gameid")).DcDone;
			if (!done.Add(id)) return 0;
			var day_challenges = Day(day.Value);
			return day_challenges[id % 10].points + (day_challenges.All(c => done.Contains(c.challengeid)) ? DayBonus : 0);
		}

		/// <summary>A month's totals; the medal (-1 none, 0 bronze to 3 diamond) at 25, 50, 90 and 100 % of the points.</summary>
		static DC_MonthData Month(HashSet<int> done, int year, int month)
		{
			int days = DateTime.DaysInMonth(year, month), total = 0, points = 0, count = 0;
			for (int d = 1; d <= days; d++)
			{
				var list = Day(new DateTime(year, month, d));
				var mine = list.Where(c => done.Contains(c.challengeid)).ToList();
				total += list.Sum(c => c.points) + DayBonus;
				points += mine.Sum(c => c.points) + (mine.Count == list.Length ? DayBonus : 0);
				count += mine.Count;
			}
			double share = (double)points / total;
			return new DC_MonthData
			{
				year = year, month = month, nrofcdone = count, nrofctotal = 3 * days, points = points, pointstotal = total,
				medal = share >= 1 ? 3 : share >= 0.9 ? 2 : share >= 0.5 ? 1 : share >= 0.25 ? 0 : -1
			};
		}

		/// <summary>Every day of the month up to today.</summary>
		object DcGetMonthDays(Args a)
		{
			var me = Auth(a);
			int year = a.I("year"), month = a.I("month");
			var done = me.Game(a.I("gameid")).DcDone;
			var list = new List<DC_MonthDayData>();
			for (var d = new DateTime(year, month, 1); d.Month == month && d <= DateTime.Today; d = d.AddDays(1))
				list.Add(new DC_MonthDayData { year = year, month = month, day = d.Day, nrofctotal = 3, nrofcdone = Day(d).Count(c => done.Contains(c.challengeid)) });
			return list;
		}

		/// <summary>The twelve months before this one, oldest first.</summary>
		object DcGetPrevious(Args a)
		{
			var done = Auth(a).Game(a.I("gameid")).DcDone;
			var start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
			return Enumerable.Range(1, 12).Reverse().Select(i => start.AddMonths(-i)).Select(d => Month(done, d.Year, d.Month)).ToArray();
		}

		#endregion
		#region scores and achievements

		static string Player(Score s) => s.UserId > 0 ? "#" + s.UserId : s.UserName;

		/// <summary>Each player's best score on the board within the scope (Daily, Weekly = last 7 days, Yesterday, else all), best first.</summary>
		List<Score> Ranked(int board, int scope)
		{
			if (!boards.TryGetValue(board, out var rows)) return new List<Score>();
			DateTime today = DateTime.Today;
			Func<Score, bool> inScope =
				scope == (int)LeaderboardScope.Daily ? s => s.Dated.Date == today
				: scope == (int)LeaderboardScope.Weekly ? s => s.Dated.Date > today.AddDays(-7)
				: scope == (int)LeaderboardScope.Yesterday ? s => s.Dated.Date == today.AddDays(-1)
				: s => true;
			return rows.Where(inScope).GroupBy(Player).Select(g => g.OrderByDescending(s => s.Points).ThenBy(s => s.Dated).First())
				.OrderByDescending(s => s.Points).ThenBy(s => s.Dated).ToList();
		}

		static Score Ranked(Score s, int rank) => new() { Data = s.Data, Dated = s.Dated, Points = s.Points, UserId = s.UserId, UserName = s.UserName, Rank = rank };

		object SaveScore(Args a)
		{
			int board = a.I("leaderboardid");
			var score = new Score { UserId = a.I("score_userid"), UserName = a.S("score_username") ?? "", Points = a.I("score_points"), Data = a.S("score_data"), Dated = a.Date("score_dated") ?? Now };
			if (!boards.TryGetValue(board, out var rows)) boards[board] = rows = new List<Score>();
			rows.Add(score);
			Func<LeaderboardScope, List<Score>> ranked = scope => Ranked(board, (int)scope);
			Func<LeaderboardScope, int> rank = scope => ranked(scope).FindIndex(s => Player(s) == Player(score)) + 1;
			Func<LeaderboardScope, bool> high = scope => ranked(scope).Contains(score);
			return new SavedScore
			{
				LeaderboardId = board, Points = score.Points, Highs = new Highs { Daily = high(LeaderboardScope.Daily), Weekly = high(LeaderboardScope.Weekly), Overall = high(LeaderboardScope.Overall) },
				Ranks = new Ranks { Daily = rank(LeaderboardScope.Daily), Weekly = rank(LeaderboardScope.Weekly), Overall = rank(LeaderboardScope.Overall), Yesterday = rank(LeaderboardScope.Yesterday) }
			};
		}

		object GetLeaderboard(Args a)
		{
			int board = a.I("leaderboardid"), scope = a.I("scope", (int)LeaderboardScope.Overall), page = Math.Max(0, a.I("page")), records = Math.Max(1, a.I("records", 10));
			return new LeaderboardScores
			{
				LeaderboardId = board, LeaderboardScope = (LeaderboardScope)scope, Page = page,
				Scores = Ranked(board, scope).Select((s, i) => Ranked(s, i + 1)).Skip(page * records).Take(records).ToArray()
			};
		}

		/// <summary>The player and his friends, with their places on the whole board.</summary>
		object GetLeaderboardRivals(Args a)
		{
			int board = a.I("leaderboardid"), scope = a.I("scope", (int)LeaderboardScope.Overall), records = Math.Max(1, a.I("records", 10)), me = a.I("userid");
			var friends = ById(me)?.Friends ?? new List<int>();
			return new LeaderboardScores
			{
				LeaderboardId = board, LeaderboardScope = (LeaderboardScope)scope, Rivals = true,
				Scores = Ranked(board, scope).Select((s, i) => Ranked(s, i + 1)).Where(s => me > 0 && (s.UserId == me || friends.Contains(s.UserId))).Take(records).ToArray()
			};
		}

		object AchievementEarned(Args a)
		{
			int id = a.I("achievementid");
			Known(a.I("userid")).Game(a.I("gameid")).Achievements.Add(id);
			return new Achievement { Id = id };
		}

		#endregion
		#region cloud saves and push channels

		object GetSavedData(Args a)
		{
			var saves = Known(a.I("userid")).Game(a.I("gameid")).Saves.Values;
			return new Saves { SavesData = saves.Select(s => Copy(s, false)).ToArray(), ServerTime = Now };
		}

		/// <summary>
		/// updateddate is the date of the copy the client knows (2000-01-01 for none). A newer copy
		/// on the server is kept and sent back (IsNew false), so a device can't overwrite a save it
		/// hasn't seen; else the save is stored with the server's time (IsNew true).
		/// </summary>
		object SaveData(Args a)
		{
			string name = a.S("savename");
			if (string.IsNullOrEmpty(name)) throw new ServerError(400, "savename missing");
			var saves = Known(a.I("userid")).Game(a.I("gameid")).Saves;
			if (saves.TryGetValue(name, out var old) && old.Dated > (a.Date("updateddate") ?? DateTime.MinValue)) return Copy(old, false);
			saves[name] = new SavedData { SaveName = name, SaveData = a.S("savedata") ?? "", Dated = Now };
			return Copy(saves[name], true);
		}

		static SavedData Copy(SavedData s, bool isNew) => new() { SaveName = s.SaveName, SaveData = s.SaveData, Dated = s.Dated, IsNew = isNew };

		object AddPushChannel(Args a)
		{
			string uri = a.S("channeluri");
			if (string.IsNullOrEmpty(uri)) return false;
			Known(a.I("userid")).PushChannels.Add(uri);
			return true;
		}

		#endregion
	}
}
