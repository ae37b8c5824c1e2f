/*
 * Exercises the daily-challenge screens end to end inside the running game, with every step posted
 * to the game loop through the shared GameFixture. OpenToday is the usual entry point: it signs in
 * a fixed player, opens the daily challenges tile from the main menu and waits until the day
 * screen lists its three challenges. The tests then walk the screens by tapping items and buttons
 * at the positions where they were last drawn. Where no tap reaches a case, they set the game's
 * state directly or call private members through reflection. They check the parsing of challenge
 * data, the play-through outcome, the month view, the medal history, the progress meter and medal
 * sharing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using SolneRix.MinetixGamesServiceReference;
using Xunit;

namespace TKara.Tests
{
	/// <summary>
	/// Daily challenges, from the main menu's tile, against the game server stand-in, with a
	/// Google Play player signed in as the code does.
	/// </summary>
	[Collection("game")]
	public class DailyChallengeTests
	{
		readonly GameFixture game;
		public DailyChallengeTests(GameFixture game) { this.game = game; }

		/// <summary>
		/// The categories and items are private lists, read through GameFixture.Field, which
		/// searches base classes as well, so every pivot screen and category type works with these
		/// helpers.
		/// </summary>
		static List<PivotCategory> Categories(GameScreenBase screen) => GameFixture.Field<List<PivotCategory>>(screen, "categories");
		static List<PivotMenuItem> Items(PivotCategory category) => GameFixture.Field<List<PivotMenuItem>>(category, "menuItems");
		static string Name(object pivotOrItem) => GameFixture.Field<string>(pivotOrItem, "name");

		/// <summary>
		/// Searches every category in order and returns the first item with that name; First throws
		/// if no item has that name yet.
		/// </summary>
		static PivotMenuItem Item(GameScreenBase screen, string name) => Categories(screen).SelectMany(Items).First(i => Name(i) == name);

		/// <summary>A tap inside the tile where it was last drawn.</summary>
		/// <summary>
		/// The screen scrolled to show the item, then a tap near its lower right corner (the blank
		/// placeholder back button covers the upper left of the screen).
		/// </summary>
		void TapItem(GameScreenBase screen, PivotMenuItem item)
		{
			game.ScrollTo((PivotMenuScreenBase)screen, () => item);
			// The item's size in pixels is the category's unit item size, scaled by the menu
			// scale, times the item's width and height in units.
			var size = GameFixture.Field<PivotCategory>(item, "motherPivot").MenuItemSize * GameSettings.Global.MenuScale * new Vector2(item.Width, item.Height);
			// Adding the size to the last drawn position gives the lower right corner, so the tap
			// lands 5 pixels inside it on each axis.
			game.Do(() => GameFixture.Tap(screen, GameFixture.Field<Vector2>(item, "lastDrawPosition") + size - new Vector2(5, 5)));
		}

		static void TapButton(GameScreenBase msg, string id)
		{
			// Matches the button by its ID_string and taps at its btnPos; a screen with no such
			// button throws, so a wrong id fails the test instead of tapping nothing.
			foreach (var button in GameFixture.Field<System.Collections.IList>(msg, "buttons"))
				if (GameFixture.Field<string>(button, "ID_string") == id) { GameFixture.Tap(msg, GameFixture.Field<Vector2>(button, "btnPos")); return; }
			throw new InvalidOperationException("no button " + id);
		}

		/// <summary>
		/// True while no web service request started by the player is in progress; the waits below
		/// use it so that no reply can arrive after a check has passed.
		/// </summary>
		static bool Idle => GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.none;

		/// <summary>
		/// From the main menu, signed in (the Google Play stand-in's player), the daily challenges
		/// tile opens today's DC_DayScreen; returns it once the day's challenges are listed.
		/// </summary>
		DC_DayScreen OpenToday()
		{
			game.ToMainMenu();
			// The player name is set before the sign-in starts, which is when it is read.
			Environment.SetEnvironmentVariable("TKARA_PLAYER", "dcplayer");
			game.Do(() => GameSettings.Global.ServiceManager.TrySignIn(false, false, true));
			// Waits for the signed-in user, no request in progress and the main menu fully
			// transitioned in, so the tile tap below reaches a settled screen.
			game.RunUntil(() => GameSettings.Global.ServiceManager.OnlineUser != null && Idle && GameFixture.Top.TransitionPosition == 0, 1500);
			TapItem(GameFixture.Top, Item(GameFixture.Top, StringsBase.Get("dc_dailychallenges")));
			game.RunUntil(() => GameFixture.Top is DC_DayScreen);
			var day = (DC_DayScreen)GameFixture.Top;
			// The second category holds the day's challenges; three items, a loaded current month
			// and no pending request mean the day's data has arrived.
			game.RunUntil(() => Items(Categories(day)[1]).Count == 3 && GameSettings.Global.DC_CurrentMonth != null && Idle && day.TransitionPosition == 0, 1500);
			return day;
		}

		[Theory]
		[InlineData("1|2|5|1|4|77|40|2700", GameMode.LimitedMoves, WinConditions.CollectScore, LooseConditions.Moves, 2700, 0, false)]
		[InlineData("1|0|3|3|2|91|180|45|3", GameMode.TimeAttack, WinConditions.CollectColor, LooseConditions.Time, 45, 3, false)]
		[InlineData("1|1|4|1|5", GameMode.DirectHit, WinConditions.CollectCombos, LooseConditions.Moves, 0, 0, true)]
		public void ChallengeData_ParsedIntoDailyChallange(string data, GameMode mode, WinConditions win, LooseConditions loose, int amount, int colour, bool loadError)
		{
			game.ToMainMenu();
			GlobalServicesManager.DailyChallange challenge = null;
			// Parsing runs inside the game loop; the id 7 and the completed flag should come
			// through unchanged, as the first assertion checks.
			game.Do(() => challenge = GameSettings.Global.GlobalServicesManager.DectryptDailyChallangeData(new DC_ChallengeData { challengeid = 7, data = data, isCompleted = true }));

			// The first two rows are expected to parse into full objectives. The shorter third
			// string is expected to come back with loaderror set and a zero amount and colour.
			Assert.Equal((7, true, loadError), (challenge.challangeid, challenge.previouslyCompleted, challenge.loaderror));
			Assert.Equal((mode, win, loose), (challenge.gameMode, challenge.winConditions, challenge.looseCondition));
			Assert.Equal((amount, colour), (challenge.objectiveAmount, challenge.objectiveVar));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void Challenge_PlayedToTheEnd_DayScreenShowsTheOutcome(bool reachGoal)
		{
			var day = OpenToday();
			var month = GameSettings.Global.DC_CurrentMonth;
			// These counts are taken before play, so the checks at the end can compare the month's
			// totals against them.
			int doneBefore = month.ChallangesDone, pointsBefore = month.PointsEarned;
			// Picks the first challenge that is not completed yet; First throws if every challenge
			// of the day is already done.
			var item = Items(Categories(day)[1]).Cast<DC_DayPivotItem>().First(i => !i.ChallangeData.isCompleted);
			var challenge = item.ChallangeData;

			TapItem(day, item);
			game.RunUntil(() => GameFixture.Top is DC_PlayMsg msg && msg.TransitionPosition == 0);
			game.Do(() => TapButton(GameFixture.Top, "play"));
			game.RunUntil(() => GameFixture.Top is GameplayScreen && GameFixture.Top.TransitionPosition == 0, 1500);
			var play = (GameplayScreen)GameFixture.Top;
			game.Do(() =>
			{
				// The gameplay screen must have been set up from the chosen challenge, with
				// exactly one objective whose total is the challenge's amount.
				Assert.Equal(challenge.challengeid, GameSettings.Global.DailyChallangeData.challangeid);
				Assert.Single(GameSettings.mapObjectiveCompletePercent);
				Assert.Equal(GameSettings.Global.DailyChallangeData.objectiveAmount, Assert.Single(GameSettings.CurrentMap.mapObjectiveTotalAmount));
				// The player reaches the goal, or runs out of moves, or of time after the first grab.
				if (reachGoal) GameSettings.CurrentSavedPuzzle.MapObjectiveComplete = true;
				else if (GameSettings.looseCondition == LooseConditions.Time) { GameSettings.timer = 0; typeof(GameplayScreen).GetField("started_timer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(play, true); }
				else GameSettings.movesLeft = 0;
			});
			// The end-of-play message must sit directly above the day screen, which is second from
			// the top of the screen stack.
			game.RunUntil(() => GameFixture.Top is CommonMsgScreenBase && TeakGame.screenManager.GetScreens()[^2] == day, 1500);
			if (reachGoal)
				game.RunUntil(() => GameSettings.Global.DC_CurrentMonth.ChallangesDone == doneBefore + 1 && Idle
					&& ((DC_DayPivotItem)Items(Categories(day)[1]).First(i => ((DC_DayPivotItem)i).ChallangeData.challengeid == challenge.challengeid)).ChallangeData.isCompleted, 1500);
			else
				for (int i = 0; i < 30; i++) game.Do(() => { });

			game.Do(() =>
			{
				var msg = (CommonMsgScreenBase)GameFixture.Top;
				Assert.Equal(reachGoal, msg is DC_PlayMsg);
				Assert.Equal(reachGoal ? StringsBase.Get("gameover_congratulations") : StringsBase.Get("dc_sorry"), GameFixture.Field<string>(msg, "title"));
				// A win earns the challenge's points plus the day bonus if it completed the day.
				// For example, 10 points and a 5 day bonus give 15 when the day is complete, or 10
				// otherwise. A loss earns 0.
				Assert.Equal(reachGoal ? challenge.points + (DC_DayScreen.isDayComplete ? challenge.daybonus : 0) : 0, GameSettings.Global.DC_CurrentMonth.PointsEarned - pointsBefore);
				// The queue of completions waiting to be sent must be empty at the end.
				Assert.Empty(GameFixture.Field<List<int>>(GameSettings.Global.GlobalServicesManager, "dc_newChallengesCompleted"));
			});
		}

		[Fact]
		public void MonthView_DayMissingFromTheReplyIsNotOffered_ListedDayOpens()
		{
			var day = OpenToday();
			TapItem(day, Item(day, StringsBase.Get("dc_changeday")));
			game.RunUntil(() => GameFixture.Top is DC_CurrentMonthScreen month && Name(Categories(month)[1]) == StringsBase.Get("dc_selectday") && Idle && month.TransitionPosition == 0, 1500);
			var monthScreen = GameFixture.Top;
			var pivot = (DC_CurrentMonthPivot)Categories(monthScreen)[1];
			// The month view has one tile for each day of the current month, whether or not the
			// server has listed it.
			Assert.Equal(DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), Items(pivot).Count);

			// A reply that leaves out day 1: the month is drawn, and day 1's tile opens nothing.
			var now = DateTime.Now;
			// Range(2, Day - 1) lists days 2 through today: on day 10 that gives nine entries, 2
			// to 10. On day 1, Math.Max keeps the count at 0, so the reply is empty.
			var reply = Enumerable.Range(2, Math.Max(0, now.Day - 1)).Select(d => new DC_MonthDayData { year = now.Year, month = now.Month, day = d, nrofctotal = 3 }).ToArray();
			// The private reply handler is called directly with a null sender, as if the server
			// had answered with this list.
			game.Do(() => typeof(DC_CurrentMonthPivot).GetMethod("GetMonthDaysCompletedEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(pivot, new object[] { null, reply }));
			for (int i = 0; i < 5; i++) game.Do(() => { });
			TapItem(monthScreen, Item(monthScreen, "1"));
			for (int i = 0; i < 5; i++) game.Do(() => { });
			// With no data for day 1, tapping its tile leaves the month screen on top.
			Assert.Same(monthScreen, GameFixture.Top);

			// The server's reply lists every day up to today: day 1 opens its day screen.
			game.Do(() => GameSettings.Global.GlobalServicesManager.GlobalServices_DC_GetMonthDays(true, now.Year, now.Month));
			// This wait lasts until a real reply has filled day 1's DayData; the extra frames let
			// the pivot rebuild before the tap.
			game.RunUntil(() => Idle && ((DC_CurrentMonthPivotItem)Item(monthScreen, "1")).DayData != null, 1500);
			for (int i = 0; i < 5; i++) game.Do(() => { });
			TapItem(monthScreen, Item(monthScreen, "1"));
			// Opening a day replaces the month screen, so the wait also requires that it is gone
			// from the stack.
			game.RunUntil(() => GameFixture.Top is DC_DayScreen && !TeakGame.screenManager.ContainsScreen(typeof(DC_CurrentMonthScreen)));
			var dayOne = (DC_DayScreen)GameFixture.Top;
			game.RunUntil(() => Items(Categories(dayOne)[1]).Count == 3, 1500);
			Assert.Equal(1, DC_DayScreen.day);
			Assert.Equal(string.Format(StringsBase.Get("dc_challengesday"), 1), Name(Categories(dayOne)[1]));
		}

		[Fact]
		public void PreviousMonths_ShowEachMonthsMedal()
		{
			var day = OpenToday();
			// Enough whole days of last month for a bronze medal (a quarter of its points), sent
			// one after another through the completion queue (the stand-in takes past days too).
			var last = DateTime.Now.AddMonths(-1);
			// Packs year, month, day and index into one decimal number, in the form yyyymmddi; for
			// day 5, index 2 the number ends in 052.
			int Id(DateTime m, int d, int i) => ((m.Year * 100 + m.Month) * 100 + d) * 10 + i;
			// Rounds a quarter of the month's days up: a 31- or 30-day month gives 8 days, a
			// 28-day month gives 7.
			int bronzeDays = (DateTime.DaysInMonth(last.Year, last.Month) + 3) / 4;
			game.Do(() =>
			{
				// Sends three completions for each of those days, all within one frame, so they
				// queue up behind one another.
				for (int d = 1; d <= bronzeDays; d++)
					for (int i = 0; i < 3; i++)
						GameSettings.Global.GlobalServicesManager.GlobalServices_DC_ChallengeComplete(true, Id(last, d, i));
			});
			// The completions have all been sent once the queue is empty and no request is
			// pending.
			game.RunUntil(() => GameFixture.Field<List<int>>(GameSettings.Global.GlobalServicesManager, "dc_newChallengesCompleted").Count == 0 && Idle, 1500);

			TapItem(day, Item(day, StringsBase.Get("dc_history")));
			// The wait lasts until every category is a loaded month pivot, with none still named
			// as loading.
			game.RunUntil(() => GameFixture.Top is DC_PreviousMonthScreen screen && Categories(screen).All(c => c is DC_PreviousMonthPivot && Name(c) != StringsBase.Get("com_loading")) && Idle, 1500);
			// Flattens the categories into (year, month item) pairs, taking the year from the
			// category name; the last pair should be last month.
			var months = Categories(GameFixture.Top).SelectMany(c => Items(c).Select(i => (year: Name(c), item: i))).ToList();

			Assert.Equal(12, months.Count);
			Assert.Equal(last.ToString("MMMM"), Name(months[11].item));
			Assert.Equal(last.Year.ToString(), months[11].year);
			game.Do(() =>
			{
				Rectangle Tile(string name) => GameSettings.Global.MenuMaterial.GetTileByName(name).SourceRectangle;
				foreach (var (_, item) in months)
				{
					// Only last month earned a medal, so it alone is tinted white; the others are
					// drawn black with the same bronze image.
					bool bronze = item == months[11].item;
					Assert.Equal(bronze ? Color.White : Color.Black, GameFixture.Field<Color>(item, "medal_tint"));
					Assert.Equal(Tile("dc_medal_b"), GameFixture.Field<Rectangle>(item, "medal_srcRec"));
				}
			});
		}

		[Theory]
		[InlineData(0, 20, -1, 0.20f)]
		[InlineData(20, 40, 0, 0.25f)]
		[InlineData(40, 70, 1, 0.50f)]
		[InlineData(80, 98, 2, 0.90f)]
		[InlineData(95, 100, 3, 1.00f)]
		public void ProgressMeter_StopsAtTheMedalThreshold_AndOffersTheMedal(int pointsFrom, int pointsTo, int medal, float stopsAt)
		{
			var day = OpenToday();
			game.Do(() =>
			{
				var month = GameSettings.Global.DC_CurrentMonth;
				month.PointsTotal = 100;
				month.PointsEarned = pointsFrom;
				month.RefreshStrings();
				day.progressMeter.Refresh();
				month.PointsEarned = pointsTo;
				month.RefreshStrings();
				// As the OK of a completed challenge's message does.
				day.progressMeter.PauseAnim(false);
			});
			game.RunUntil(() => !day.progressMeter.IsAnimating(), 6000);

			// Stopped at the threshold: at most one frame's fill (0.02 a second) past it.
			float drawn = GameFixture.Field<float>(day.progressMeter, "drawn_PointsPercent");
			Assert.InRange(drawn, stopsAt, stopsAt + 0.03f);
			if (medal < 0)
				Assert.Same(day, GameFixture.Top);
			else
				Assert.Equal(medal, GameFixture.Field<int>(Assert.IsType<DC_ShareMedalMsg>(GameFixture.Top), "medal"));
		}

		[Fact]
		public void MedalMessage_ShareGoesThroughTheSharingStandIn()
		{
			var day = OpenToday();
			// The medal message is opened directly with medal 2 instead of reaching it through the
			// progress meter.
			game.Do(() => TeakGame.screenManager.AddScreen(new DC_ShareMedalMsg(2)));
			game.RunUntil(() => GameFixture.Top is DC_ShareMedalMsg msg && msg.TransitionPosition == 0);
			game.Do(() => TapButton(GameFixture.Top, "twitter"));
			game.RunUntil(() => GameFixture.Top is Twitter_ShareMsg msg && msg.TransitionPosition == 0);
			var share = GameFixture.Top;
			game.Do(() => TapButton(share, "share"));
			game.RunUntil(() => !TeakGame.screenManager.ContainsScreen(typeof(Twitter_ShareMsg)));

			// The key joins the year with the month number and no padding, so month 3 gives the
			// year's digits followed by 3.
			int yearMonth = int.Parse(DateTime.Now.Year + "" + DateTime.Now.Month);
			game.Do(() =>
			{
				// The share must have been recorded exactly once for this month, with the medal
				// value 2 and the network flag set.
				var medal = Assert.Single(GameSettings.Global.Social_pointscollected[(int)GameSettings.SharedItem.SocialPointsType.sharemedalonmywall][yearMonth]);
				Assert.Equal(2, medal.Value_int);
				Assert.True(medal.OnNetwork[(int)GameSettings.SharedItem.SocialNetworkEnum.Twitter]);
			});
		}
	}
}
