using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using SharedClasses;
using SharedClasses.Helpers;
using SharedClasses.PivotMenuSystem;
using SolneRix.MinetixGamesServiceReference;
using TKara.PivotMenuSystem;
using Xunit;

namespace TKara.Tests
{
	/// <summary>
	/// The online account against the server stand-in: Google Play sign-in, the profile screen,
	/// the login screens, cloud saves and the score-attack leaderboards.
	/// </summary>
	[Collection("game")]
	public class OnlineAccountTests
	{
		/// <summary>
		/// The fixture of the "game" collection, shared with the other test classes in that
		/// collection, so the state a test leaves behind is what the next test starts from.
		/// </summary>
		readonly GameFixture game;
		public OnlineAccountTests(GameFixture game) { this.game = game; }

		static ServiceManager Service { get { return GameSettings.Global.ServiceManager; } }
		static GlobalServicesManager Services { get { return GameSettings.Global.GlobalServicesManager; } }
		/// <summary>
		/// Read fresh on each call, so a condition given to RunUntil also sees screens added after
		/// it was written.
		/// </summary>
		static GameScreenBase[] Screens { get { return TeakGame.screenManager.GetScreens(); } }
		static string Unique(string name) { return name + Guid.NewGuid().ToString("N").Substring(0, 8); }

		/// <summary>The messages shown (DisplayMessage boxes), newest last, with the line breaks of word wrapping undone.</summary>
		static List<string> Messages()
		{
			// A box with a null message counts as "", and every whitespace run becomes one space,
			// so Contains can match a sentence even when it was wrapped over several lines.
			return Screens.OfType<CommonMsgScreenBase>().Select(m => Regex.Replace(GameFixture.Field<string>(m, "message") ?? "", @"\s+", " ")).ToList();
		}

		static void Select(PivotMenuItem item)
		{
			// Calls the private ClickedItem with the item as sender, the handler a tap ends in,
			// with no hit testing involved.
			typeof(PivotMenuItem).GetMethod("ClickedItem", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(item, new object[] { item, EventArgs.Empty });
		}

		static PivotMenuItem Item(GameScreenBase screen, string name)
		{
			// Searches the items of all categories; First throws when no item has the name, which
			// fails the test.
			return GameFixture.Field<List<PivotCategory>>(screen, "categories").SelectMany(c => GameFixture.Field<List<PivotMenuItem>>(c, "menuItems"))
				.First(i => GameFixture.Field<string>(i, "name") == name);
		}

		/// <summary>A message box's button, as a tap on it would choose it.</summary>
		static void Answer(CommonMsgScreenBase box, string id)
		{
			// The box is exited as well, so the next wait does not still find it on top.
			typeof(CommonMsgScreenBase).GetMethod("ClickedButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { id, 0 });
			box.ExitScreen();
		}

		/// <summary>Text typed into a field of a user screen, handed on as its entry popup does.</summary>
		static void Enter(GameScreenBase screen, int field, string text)
		{
			// InputPopupClosed receives only the text, so the index of the field it fills has to
			// be set first.
			typeof(UserScreenBase).GetField("selectedInputField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(screen, field);
			typeof(UserScreenBase).GetMethod("InputPopupClosed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(screen, new object[] { null, new Input_MessageBoxEventArgs { Result = text } });
		}

		static string[] Fields(GameScreenBase screen) { return GameFixture.Field<string[]>(screen, "inputValues"); }

		static void TapButton(GameScreenBase screen, string list, int index)
		{
			// Taps the centre of the touch area of the button at that index in the named
			// ButtonsHelper field ("buttons" or "buttons_retry").
			GameFixture.Tap(screen, GameFixture.Field<ButtonsHelper>(screen, list)[index].TouchArea.Center.ToVector2());
		}

		/// <summary>The profile button's action; waits for the screen it opens.</summary>
		T OpenProfile<T>() where T : GameScreenBase
		{
			game.Do(() => Service.TryOpenUserScreen());
			// The screen counts as open once its transition is done and all its categories are
			// loaded; a screen whose categories are null passes because of the "!= false" check.
			game.RunUntil(() => Screens.OfType<T>().Any(s => s.TransitionPosition == 0 && GameFixture.Field<List<PivotCategory>>(s, "categories")?.All(c => c.ContentLoaded) != false));
			return Screens.OfType<T>().Last();
		}

		/// <summary>The login screen as the profile button opens it when there is no Google Play player, in login mode.</summary>
		LoginScreen OpenLogin()
		{
			game.Do(() => Service.TryOpenUserScreen());
			// With no Google Play player the login screen comes together with a connection-failure
			// box, so both are waited for.
			game.RunUntil(() => Screens.OfType<LoginScreen>().Any() && Messages().Contains("Could not connect to Google play."));
			game.Do(() => { foreach (var box in Screens.OfType<CommonMsgScreenBase>()) Answer(box, "ok"); });
			// A loginMode_alpha of 1 means the screen has fully faded into login mode.
			game.RunUntil(() => GameFixture.Top is LoginScreen login && GameFixture.Field<float>(login, "loginMode_alpha") == 1f);
			return (LoginScreen)GameFixture.Top;
		}

		/// <summary>Signs out on the profile screen and waits for the offline user.</summary>
		void SignOut()
		{
			var home = OpenProfile<UserHomeScreen>();
			game.Do(() => Select(Item(home, StringsBase.Get("user_signout"))));
			// Besides the user being gone, waits for the offline user data to be loaded again, so
			// later steps do not read half-switched state.
			game.RunUntil(() => Service.OnlineUser == null && string.IsNullOrEmpty(Service.LastServiceID) && !Service.IsSignedIn() && GameSettings.Global.SaveManager.UserDataLoaded);
		}

		/// <summary>The main menu with the offline user and no Google Play player.</summary>
		void Offline()
		{
			game.ToMainMenu();
			// Tests set TKARA_PLAYER to a name to provide a Google Play player; clearing it leaves
			// none.
			Environment.SetEnvironmentVariable("TKARA_PLAYER", null);
			if (Service.OnlineUser != null) SignOut();
			// SignOut leaves the profile screen open, so the game goes back to the main menu once
			// more.
			game.ToMainMenu();
		}

		/// <summary>A new account made through GlobalServicesManager; the player is signed in with it.</summary>
		string NewAccount()
		{
			Offline();
			string name = Unique("acc");
			game.Do(() => Services.GlobalServices_CreateUser(name, name + "@example.org", "secret"));
			// The action going back to none means the create request has finished.
			game.RunUntil(() => Service.OnlineUser != null && Services.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.none);
			return name;
		}

		void SaveScore(GameMode mode, int points)
		{
			game.Do(() =>
			{
				GameSettings.gameMode = mode;
				// The points become the saved score; the other arguments are fixed values.
				GameSettings.stats.SaveStats(TeakGame.screenManager, points, 20, 1, 60f, GameSettings.multiplayer_ID);
			});
			game.RunUntil(() => !GameSettings.Global.SaveManager.IsSaving);
		}

		/// <summary>Takes a test's score off the offline user's local board again, for the tests after.</summary>
		void ForgetScore(GameMode mode, int points)
		{
			game.Do(() =>
			{
				// Removes every entry with that score, then saves the user data so the removal
				// lasts.
				GameSettings.Global.LocalScores[(int)mode].RemoveAll(e => e.score_raw == points);
				GameSettings.Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.userdata_save);
			});
			game.RunUntil(() => !GameSettings.Global.SaveManager.IsSaving);
		}

		[Fact]
		public void GooglePlayPlayer_SignsIn_ProfileShowsHim_SignOutGoesOffline()
		{
			Offline();
			string player = Unique("gp");
			Environment.SetEnvironmentVariable("TKARA_PLAYER", player);
			game.Do(() => Service.TryOpenUserScreen());
			// A first sign-in on a device with offline progress asks whether to copy it: not now.
			game.RunUntil(() => Service.OnlineUser != null || GameFixture.Top is CommonMsgScreenBase box && GameFixture.Field<string>(box, "title") == StringsBase.Get("user_merge_title"));
			if (Service.OnlineUser == null) game.Do(() => Answer((CommonMsgScreenBase)GameFixture.Top, "no"));
			// Also waits for the turn lists and the cloud saves that are fetched after sign-in, so
			// nothing is still loading when the assertions run.
			game.RunUntil(() => Service.OnlineUser != null && Services.Turn_ListsCatched > DateTime.MinValue && GameFixture.Field<Dictionary<string, SavedData>>(Services, "cloud_saves") != null);

			Assert.Equal(Service.play_UserId, Service.LastServiceID);
			Assert.Contains(player, Service.LastServiceID);
			Assert.Equal(player, Service.OnlineUser.DisplayName);
			var home = OpenProfile<UserHomeScreen>();
			// The player's display name must appear as an item of the account category.
			Assert.Contains(GameFixture.Field<List<PivotCategory>>(home, "categories").OfType<UserAccountPivot>().SelectMany(c => GameFixture.Field<List<PivotMenuItem>>(c, "menuItems")),
				i => GameFixture.Field<string>(i, "name") == player);

			game.Do(() => Select(Item(home, StringsBase.Get("user_signout"))));
			game.RunUntil(() => Messages().Contains(StringsBase.Get("user_signedout")) && GameSettings.Global.SaveManager.UserDataLoaded);
			Assert.Null(Service.OnlineUser);
			Assert.True(string.IsNullOrEmpty(Service.LastServiceID));
			Offline();
		}

		[Fact]
		public void CreatedUser_SignsInWithItsPassword()
		{
			Offline();
			string name = Unique("new");
			var login = OpenLogin();
			// Button 1 of the login screen opens CreateUserScreen, button 2 ForgotPasswordScreen,
			// and button 0 submits.
			game.Do(() => TapButton(login, "buttons", 1));
			game.RunUntil(() => GameFixture.Top is CreateUserScreen);
			var create = GameFixture.Top;
			// Field 0 is the user name, field 1 the e-mail and field 2 the password.
			game.Do(() => { Enter(create, 0, name); Enter(create, 1, name + "@example.org"); Enter(create, 2, "secret"); TapButton(create, "buttons", 0); });
			game.RunUntil(() => Service.OnlineUser != null && GameFixture.Top is UserHomeScreen);
			// Kept so the later password login can be checked to reach the same account.
			int id = Service.OnlineUserID;
			Assert.Equal(name, Service.OnlineUser.UserName);
			SignOut();

			login = OpenLogin();
			game.Do(() => { Enter(login, 0, name); Enter(login, 1, "secret"); TapButton(login, "buttons", 0); });
			game.RunUntil(() => Service.OnlineUser != null && GameFixture.Top is UserHomeScreen);
			Assert.Equal(id, Service.OnlineUserID);
			Offline();
		}

		[Fact]
		public void WrongPassword_ShowsTheServersError()
		{
			Offline();
			var login = OpenLogin();
			game.Do(() => { Enter(login, 0, Unique("nobody")); Enter(login, 1, "wrong"); TapButton(login, "buttons", 0); });
			game.RunUntil(() => Messages().Contains("Wrong user name or password."));
			Assert.Null(Service.OnlineUser);
			Offline();
		}

		[Fact]
		public void ForgotPassword_ShowsTheServersText()
		{
			string name = NewAccount();
			Offline();
			var login = OpenLogin();
			game.Do(() => TapButton(login, "buttons", 2));
			game.RunUntil(() => GameFixture.Top is ForgotPasswordScreen);
			var forgot = GameFixture.Top;
			game.Do(() => { Enter(forgot, 0, name); TapButton(forgot, "buttons", 0); });
			// The server's text names the e-mail address NewAccount gave the account.
			game.RunUntil(() => Messages().Contains("A reminder of your password has been sent to " + name + "@example.org."));
			Offline();
		}

		/// <summary>
		/// Fields are entered in order (null leaves one empty); the screen's button then finds
		/// them wanting, or the entry itself is refused, and nothing is sent.
		/// </summary>
		[Theory]
		[InlineData("login", "Incorrect Username/Email", null, "secret")]
		[InlineData("login", "Allowed characters: a-z, A-Z, 0-9,!?@#¤$£+-_.", "someone", "sec ret")]
		[InlineData("create", "Incorrect Email", "someone", "someone.example.org", "secret")]
		[InlineData("create", "Password cannot be less than 3 characters.", "someone", "someone@example.org", "se")]
		[InlineData("create", "Allowed characters: a-z, A-Z, 0-9.", "some_one", "someone@example.org", "secret")]
		[InlineData("forgot", "Incorrect Username/Email")]
		public void EmptyOrMalformedField_IsRefusedByTheScreen(string screenName, string message, params string[] values)
		{
			Offline();
			var login = OpenLogin();
			GameScreenBase screen = login;
			if (screenName != "login")
			{
				// Buttons 1 and 2 lead to the create and forgot screens; "login" stays on the
				// login screen.
				game.Do(() => TapButton(login, "buttons", screenName == "create" ? 1 : 2));
				game.RunUntil(() => GameFixture.Top != login && GameFixture.Top.TransitionPosition == 0);
				screen = GameFixture.Top;
			}
			game.Do(() =>
			{
				// A null value leaves its field empty while the index still advances; e.g. the
				// first case fills only field 1 with "secret".
				for (int i = 0; i < values.Length; i++)
					if (values[i] != null) Enter(screen, i, values[i]);
				TapButton(screen, "buttons", 0);
			});
			game.RunUntil(() => Messages().Contains(message));
			// Nothing was sent, because no web action was started.
			Assert.Equal(GlobalServicesManagerBase.WebServiceUserAction.none, Services.CurrentWebServiceUserAction);
			Assert.Null(Service.OnlineUser);
			Offline();
		}

		[Fact]
		public void LoginRetryMode_AnswersOnlyItsOwnButtons()
		{
			Offline();
			// A Google Play player remembered but not there now: the login screen opens in retry mode.
			game.Do(() => { Service.LastServiceID = "ggone"; TeakGame.screenManager.AddScreen(new LoginScreen(), false); });
			game.RunUntil(() => GameFixture.Top is LoginScreen s && GameFixture.Field<float>(s, "retryMode_alpha") == 1f);
			var login = GameFixture.Top;

			// Where login mode has Forgot password, retry mode has nothing.
			game.Do(() => TapButton(login, "buttons", 2));
			// Checked right after the tap, with no wait, since nothing is meant to happen.
			Assert.False(login.IsExiting);
			// Retry button 1 drops the remembered ID and switches the screen to login mode.
			game.Do(() => TapButton(login, "buttons_retry", 1));
			game.RunUntil(() => string.IsNullOrEmpty(Service.LastServiceID) && GameFixture.Field<float>(login, "loginMode_alpha") == 1f);
			Offline();
		}

		[Fact]
		public void CloudSave_IsWrittenAndReadBack()
		{
			NewAccount();
			// What this device had shared went up with the new account first.
			game.RunUntil(() => GameFixture.Field<Dictionary<string, SavedData>>(Services, "cloud_saves")?.ContainsKey("social_shared") == true
				|| GameSettings.Global.Social_sharewaitdate.Count == 0 && GameSettings.Global.Social_pointscollected.All(d => d == null || d.Values.All(l => l.Count == 0)));
			var type = GameSettings.SharedItem.SocialPointsType.sharescoreonmywall;
			var network = GameSettings.SharedItem.SocialNetworkEnum.Twitter;
			// Adds a Twitter share item with the values shown, then asks for a cloud save if one
			// is needed.
			game.Do(() => { GameSettings.Global.social_AddToShareList_common(type, 0, 4711, null, network, true); Services.SaveInCloudIfNeeded(); });
			game.RunUntil(() => GameFixture.Field<Dictionary<string, SavedData>>(Services, "cloud_saves")?.ContainsKey("social_shared") == true);

			// As on another device: the item is not here until the cloud save is read.
			game.Do(() => { GameSettings.Global.Social_pointscollected[(int)type].Remove(0); Services.GlobalServices_GetSavedData(); });
			game.RunUntil(() => GameSettings.Global.socialpoints_HasValue(type, network, 0, 4711, null));
			// Removed again so later tests do not find it.
			game.Do(() => GameSettings.Global.Social_pointscollected[(int)type].Remove(0));
			Offline();
		}

		[Fact]
		public void Leaderboards_ShowTheSavedScore()
		{
			string name = NewAccount();
			SaveScore(GameMode.DirectHit, 999999);

			game.Do(() => TeakGame.screenManager.AddScreen(new ScoreAttackMenuScreen(GameMode.DirectHit)));
			game.RunUntil(() => GameFixture.Top is ScoreAttackMenuScreen);
			var boards = GameFixture.Field<List<PivotCategory>>(GameFixture.Top, "categories").OfType<LeaderboardPivot>()
				.Where(b => !GameFixture.Field<bool>(b, "primaryBoard")).ToList();
			Assert.Equal(new[] { LeaderboardType.rivals, LeaderboardType.top }, boards.Select(b => GameFixture.Field<LeaderboardType>(b, "listType")));
			game.RunUntil(() => boards.All(b => GameFixture.Field<List<ScoreboardEntry>>(b, "sblist").Any(e => e.username == name && e.score_raw == 999999)));
			Offline();
			ForgetScore(GameMode.DirectHit, 999999);
		}

		[Fact]
		public void MergingOfflineProgress_KeepsTheScoresOfBoth()
		{
			Offline();
			SaveScore(GameMode.DirectHit, 4321);
			// Waits until the offline file holds data, so a merge can be offered.
			game.RunUntil(() => GameSettings.Global.SaveManager.OfflineUserFile_hasData);

			Environment.SetEnvironmentVariable("TKARA_PLAYER", Unique("merge"));
			game.Do(() => Service.TrySignIn(false, false, true));
			// As in the sign-in test, declining the first merge question keeps the two sets of
			// progress apart until the profile's merge item is used.
			game.RunUntil(() => Service.OnlineUser != null || GameFixture.Top is CommonMsgScreenBase box && GameFixture.Field<string>(box, "title") == StringsBase.Get("user_merge_title"));
			if (Service.OnlineUser == null) game.Do(() => Answer((CommonMsgScreenBase)GameFixture.Top, "no"));
			game.RunUntil(() => Service.OnlineUser != null && GameSettings.Global.SaveManager.UserDataLoaded);
			SaveScore(GameMode.LimitedMoves, 1234);

			var home = OpenProfile<UserHomeScreen>();
			// Picks the merge item on the profile screen and answers yes to its box.
			game.Do(() => Select(Item(home, StringsBase.Get("user_merge_title"))));
			game.RunUntil(() => GameFixture.Top is CommonMsgScreenBase);
			game.Do(() => Answer((CommonMsgScreenBase)GameFixture.Top, "yes"));
			// Waits until both the merge and the save after it are over.
			game.RunUntil(() => !GameSettings.Global.SaveManager.IsMergingUser && !GameSettings.Global.SaveManager.IsSaving);

			// The offline score survives the merge next to the online one, which carries the
			// online user's id.
			Assert.Contains(GameSettings.Global.LocalScores[(int)GameMode.DirectHit], e => e.score_raw == 4321);
			Assert.Contains(GameSettings.Global.LocalScores[(int)GameMode.LimitedMoves], e => e.score_raw == 1234 && e.userid == Service.OnlineUserID);
			Offline();
			ForgetScore(GameMode.DirectHit, 4321);
		}
	}
}
