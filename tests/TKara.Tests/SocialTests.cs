/*
 * Drives the running game through a shared fixture to check social features: a network share adds
 * its points once and locks its tile, score shares pay only for a new score, a tapped notice opens
 * its screen, a launch argument opens its screens, and the rate prompt asks on set launches.
 * Game-state changes run inside game.Do, frames are stepped with RunUntil and WaitFrames, and
 * private fields are read by reflection through GameFixture.Field. Every test starts from the main
 * menu and first resets what it relies on, since the collection shares one game.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using Xunit;
using SharedItem = TKara.GameSettings.SharedItem;

namespace TKara.Tests
{
	/// <summary>Social points and sharing, in-game notices, launch from a notification, the rate prompt.</summary>
	[Collection("game")]
	public class SocialTests
	{
		readonly GameFixture game;
		public SocialTests(GameFixture game) { this.game = game; }

		static GameSettings Global { get { return GameSettings.Global; } }

		/// <summary>Where a message box's button with that id sits.</summary>
		static Vector2 Button(GameScreenBase box, string id)
		{
			// Matches on each button's ID_string and returns the first match; an unknown id
			// throws, so the test fails instead of tapping nowhere.
			foreach (var button in GameFixture.Field<IList>(box, "buttons"))
				if (GameFixture.Field<string>(button, "ID_string") == id) return GameFixture.Field<Vector2>(button, "btnPos");
			throw new Exception("no button " + id);
		}

		/// <summary>Taps the button once the box is on top and in place.</summary>
		void TapButton<T>(string id) where T : GameScreenBase
		{
			// Tapping before the box has loaded and its transition has reached 0 could miss a
			// button that is still moving; the wait also checks that the top screen is a T.
			game.RunUntil(() => GameFixture.Top is T top && top.LoadComplete && top.TransitionPosition == 0);
			game.Do(() => GameFixture.Tap(GameFixture.Top, Button(GameFixture.Top, id)));
		}

		void WaitFrames(int frames)
		{
			int n = 0;
			// The captured counter makes the predicate true on its frames-th evaluation, so the
			// wait lasts that many checks.
			game.RunUntil(() => ++n >= frames);
		}

		static bool ServicesIdle()
		{
			// Tests wait on this so that background web actions do not change the screens being
			// checked.
			return Global.ServiceManager.OnlineUser != null && Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.none;
		}

		/// <summary>Notices and notifications are for a signed-in player: the battles and daily challenge screens fetch their data.</summary>
		void SignIn()
		{
			Environment.SetEnvironmentVariable("TKARA_PLAYER", "socialplayer");
			game.Do(() => Global.ServiceManager.TrySignIn(false, false, true));
			game.RunUntil(ServicesIdle, 3000);
		}

		/// <summary>No shares, no wait dates, no points, as for a new player.</summary>
		void NoShares()
		{
			game.Do(() =>
			{
				// Points are recomputed from the cleared records, so later totals count only this
				// test's shares.
				Array.Clear(Global.Social_pointscollected);
				Global.Social_sharewaitdate.Clear();
				Global.social_RefreshSocialPoints();
			});
		}

		[Theory]
		[InlineData(0, typeof(Facebook_ShareMsg))]
		[InlineData(1, typeof(Twitter_ShareMsg))]
		public void ShareTheGame_AddsItsPointsOnce_AndLocksSharingForADay(int network, Type shareMsg)
		{
			game.ToMainMenu();
			NoShares();
			game.Do(() => TeakGame.screenManager.AddScreen(new SocialScreen()));
			SocialPivotItem tile = null;
			game.RunUntil(() =>
			{
				// The second pivot category holds the share tiles, and network picks one by index.
				// The tile is read again on each check because the screen fills its categories as
				// it loads.
				tile = GameFixture.Field<System.Collections.Generic.List<PivotMenuItem>>(GameFixture.Field<System.Collections.Generic.List<PivotCategory>>(GameFixture.Top, "categories")[1], "menuItems").Cast<SocialPivotItem>().ElementAt(network);
				// A tile that is no longer time-locked shows that the cleared wait dates have
				// reached it.
				return GameFixture.Top.TransitionPosition == 0 && !GameFixture.Field<bool>(tile, "isTimeLocked");
			});
			game.Do(() => GameFixture.Tap(GameFixture.Top, GameFixture.Field<Vector2>(tile, "lastDrawPosition") + new Vector2(10, 10)));
			game.RunUntil(() => GameFixture.Top.GetType() == shareMsg);
			TapButton<CommonMsgScreenBase>("share");
			game.RunUntil(() => GameFixture.Top is SocialScreen && !SocialScreen.pleaseWait);

			Assert.Equal(Global.SocialPointsAmount[(int)SharedItem.SocialPointsType.sharegameonwall], Global.SocialPoints);
			// The wait date is stored as ticks and must be about 24 hours ahead; the 23.9-hour
			// floor leaves room for the time the test takes.
			Assert.InRange(new DateTime(Global.Social_sharewaitdate[network]), DateTime.Now.AddHours(23.9), DateTime.Now.AddHours(24));
			// The tile takes no more taps: nothing opens, no points come again.
			WaitFrames(2);
			game.Do(() => GameFixture.Tap(GameFixture.Top, GameFixture.Field<Vector2>(tile, "lastDrawPosition") + new Vector2(10, 10)));
			WaitFrames(3);
			Assert.IsType<SocialScreen>(GameFixture.Top);
			// Recomputing the points again shows that no second award was recorded.
			game.Do(() => Global.social_RefreshSocialPoints());
			Assert.Equal(Global.SocialPointsAmount[(int)SharedItem.SocialPointsType.sharegameonwall], Global.SocialPoints);
		}

		[Fact]
		public void ShareScoresAfterAGame_EachNewScoreAddsItsPointsOnce()
		{
			game.ToMainMenu();
			NoShares();
			int amount = Global.SocialPointsAmount[(int)SharedItem.SocialPointsType.sharescoreonmywall];
			// Each pair is a score and the expected running total. 1200 gives amount, 3400 adds
			// another for 2 * amount, and 1200 again adds nothing because that score was already
			// shared.
			foreach (var (score, points) in new[] { (1200, amount), (3400, 2 * amount), (1200, 2 * amount) })
			{
				// As the game-over screen offers it.
				game.Do(() => TeakGame.screenManager.AddScreen(new ScoreAttack_ShareScoreMsg(score, (int)GameMode.DirectHit)));
				TapButton<ScoreAttack_ShareScoreMsg>("twitter");
				TapButton<Twitter_ShareMsg>("share");
				// The wait is for the message to leave the whole stack, not only the top, before
				// points are read.
				game.RunUntil(() => !TeakGame.screenManager.ContainsScreen(typeof(Twitter_ShareMsg)));
				game.Do(() => Global.social_RefreshSocialPoints());
				Assert.Equal(points, Global.SocialPoints);
				game.ToMainMenu();
			}
		}

		/// <summary>
		/// AddEvent is found by its (id, state, position) signature with both visibility flags, so
		/// touches go through the touch panel's own input path instead of GameFixture.Tap.
		/// </summary>
		static readonly MethodInfo addTouchEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public,
			null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);

		/// <summary>
		/// A Count of 0 on the static private notifications list means nothing is left queued.
		/// </summary>
		static IList Queue() { return (IList)typeof(NotificationManagerBase).GetField("notifications", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }

		[Theory]
		[InlineData(GameSettings.social_notification_itemtype, 0, typeof(SocialScreen), false)]
		[InlineData("battle", 7, typeof(ChallengesScreen), false)]
		[InlineData(GameSettings.social_notification_itemtype, 0, typeof(SocialScreen), true)]
		public void Notice_SlidesIn_TapOpensItsScreen(string itemType, int itemId, Type opens, bool onTitleScreen)
		{
			game.ToMainMenu();
			SignIn();
			if (onTitleScreen)
				// The title screen as the game starts: no menu opened yet, so no menu's font loaded.
				game.Do(() =>
				{
					// With every screen removed and the pivot font cleared, the notice has to show
					// and take its tap with no menu font loaded.
					foreach (var screen in TeakGame.screenManager.GetScreens()) TeakGame.screenManager.RemoveScreen(screen);
					PivotCategory.font = null;
					TeakGame.screenManager.AddScreen(new IntroScreen());
				});
			// A fresh manager, as the screen manager makes one when it loads: only this notice is queued.
			NotificationManager notices = null;
			game.Do(() =>
			{
				// Assigning the static ScreenManager.NotificationManager puts this instance in
				// place of the existing one, so its queue holds only the notice added here.
				notices = ScreenManager.NotificationManager = new NotificationManager(TeakGame.screenManager.Content, TeakGame.screenManager.FontBold);
				notices.Add("+80", itemId, itemType);
			});
			// When animTime reaches 1 the slide-in has finished and itemRectangle holds the
			// notice's resting place.
			game.RunUntil(() => GameFixture.Field<float>(notices, "animTime") == 1f);
			// A finger on the notice, lifted two frames later, through the touch panel.
			var at = GameFixture.Field<Rectangle>(notices, "itemRectangle").Center.ToVector2();
			game.Do(() => addTouchEvent.Invoke(null, new object[] { 1, TouchLocationState.Pressed, at }));
			WaitFrames(2);
			game.Do(() => addTouchEvent.Invoke(null, new object[] { 1, TouchLocationState.Released, at }));
			game.RunUntil(() => GameFixture.Top?.GetType() == opens);
			game.RunUntil(() => Queue().Count == 0 && ServicesIdle(), 300);
			// Back leads to the main menu beneath.
			Assert.Single(TeakGame.screenManager.GetScreens(), s => s is MainMenuScreen && !s.IsExiting);
		}

		[Theory]
		[InlineData("-picture-", typeof(PicturePuzzleScreen))]
		[InlineData("-score-", typeof(ScoreAttackMenuScreen))]
		[InlineData("-dc-", typeof(DC_DayScreen))]
		[InlineData("from-push", typeof(ChallengesScreen))]
		public void LaunchFromNotification_ArgumentOpensItsScreens(string args, Type opens)
		{
			game.ToMainMenu();
			SignIn();
			// What Load does with FromToast_args on a launch from a notification.
			game.Do(() => GameBase.NewToast(args));
			// The screen must stay on top once services go idle and ten more frames pass, so data
			// fetched after the launch cannot replace it.
			game.RunUntil(() => GameFixture.Top?.GetType() == opens);
			game.RunUntil(ServicesIdle, 3000);
			WaitFrames(10);
			Assert.IsType(opens, GameFixture.Top);
			Assert.Single(TeakGame.screenManager.GetScreens(), s => s is MainMenuScreen);
		}

		/// <summary>Answers the first dialog with the given button; later ones are closed (Cancel).</summary>
		sealed class Answer : TextReader
		{
			readonly string first;
			public int Asked;
			public Answer(string first) { this.first = first; }
			/// <summary>
			/// Interlocked keeps the count exact across threads. Only the first call gets the
			/// answer, and Asked also counts the dialogs shown.
			/// </summary>
			public override string ReadLine() { return Interlocked.Increment(ref Asked) == 1 ? first : null; }
		}

		[Theory]
		[InlineData(null, new[] { 5, 10 })]
		[InlineData("OK", new[] { 5 })]
		public void RatePrompt_AsksOnThe5thAnd10thLaunch_NeverAfterOK(string answer, int[] askedOn)
		{
			game.ToMainMenu();
			var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(game.Activity);
			// Resetting the launch count and the reviewed flag makes the loop's launch 1 the first
			// counted launch.
			prefs.Edit().PutInt("rating_launchCount", 0).PutBoolean("rating_hasReviewed", false).Commit();
			var hasAsked = typeof(GameBase).GetField("hasTryAskForRating", BindingFlags.Instance | BindingFlags.NonPublic);
			var reader = new Answer(answer);
			var printed = new StringWriter();
			TextReader stdin = Console.In;
			TextWriter stdout = Console.Out;
			Console.SetIn(reader);
			// Synchronized serializes writes from any thread into the captured output.
			Console.SetOut(TextWriter.Synchronized(printed));
			var asked = new System.Collections.Generic.List<int>();
			try
			{
				// Twelve launches cover the asks at 5 and 10 and two launches after them.
				for (int launch = 1; launch <= 12; launch++)
				{
					int before = reader.Asked;
					// The first drawn frame of a launch asks, as GameBase.Draw does once per run.
					game.Do(() => hasAsked.SetValue(game.Game, false));
					game.RunUntil(() => (bool)hasAsked.GetValue(game.Game));
					WaitFrames(10);
					if (reader.Asked > before) asked.Add(launch);
				}
			}
			finally
			{
				// Restoring in finally means a failed launch does not leave the shared console
				// redirected for other tests.
				Console.SetIn(stdin);
				Console.SetOut(stdout);
			}
			// With null every dialog closes, so asks come on launches 5 and 10; with OK the
			// reviewed flag is saved and launch 10 does not ask.
			Assert.Equal(askedOn, asked.ToArray());
			// The store page request appears only as this printed StartActivity line, so it must
			// be printed exactly when the answer is OK.
			Assert.Equal(answer == "OK", printed.ToString().Contains("StartActivity (not opened here): android.intent.action.VIEW https://play.google.com/store/apps/details?id=com.minetix.tkarapuzzles"));
			Assert.Equal(answer == "OK", prefs.GetBoolean("rating_hasReviewed", false));
		}
	}
}
