/*
 * Drives the menus reached from the main menu through taps, back-key input and direct calls inside
 * the game loop. The helpers wait for each screen to finish its transition before tapping, and
 * they return to the main menu so that each test starts from it. SaveOnExit_ThenStartAgain
 * imitates an exit and a restart in the same process. It changes the in-memory state first, so a
 * passing check shows that the value was read back from the save. Tests that change shared state,
 * such as owned packs, ad display or music volume, set it back before they end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using TKara.PivotMenuSystem;
using Xunit;

namespace TKara.Tests
{
	/// <summary>
	/// The menus around the game: the Other category's screens, settings, the store, the
	/// achievements category, the interstitial ad, and saving on exit.
	/// </summary>
	[Collection("game")]
	public class MenuTests
	{
		readonly GameFixture game;
		public MenuTests(GameFixture game) { this.game = game; }

		static List<PivotCategory> Categories(object screen) { return GameFixture.Field<List<PivotCategory>>(screen, "categories"); }
		static List<PivotMenuItem> Items(PivotCategory category) { return GameFixture.Field<List<PivotMenuItem>>(category, "menuItems"); }
		static Vector2 Drawn(PivotMenuItem item) { return GameFixture.Field<Vector2>(item, "lastDrawPosition"); }

		/// <summary>
		/// Waits until the top screen has come in and the item has been drawn, then taps it near
		/// its lower right corner (its upper left may lie under the back button).
		/// </summary>
		void TapItem(Func<PivotMenuItem> item)
		{
			// The item may not exist until the screen has loaded, so the item delegate is called
			// again on every frame until it returns one.
			game.RunUntil(() => GameFixture.Top.TransitionPosition == 0 && item() != null);
			game.ScrollTo((PivotMenuScreenBase)GameFixture.Top, item);
			game.Do(() =>
			{
				var size = GameFixture.Field<PivotCategory>(item(), "motherPivot").MenuItemSize * GameSettings.Global.MenuScale;
				// Taps 5 pixels inside the item's lower right corner, with the size in pixels
				// computed as in ScrollTo.
				GameFixture.Tap(GameFixture.Top, Drawn(item()) + new Vector2(item().Width * size.X, item().Height * size.Y) - new Vector2(5));
			});
		}

		void TapBack(Type screenType)
		{
			// Taps the centre of the screen's back button rectangle once the screen has settled,
			// then waits for the main menu.
			game.RunUntil(() => GameFixture.Top.GetType() == screenType && GameFixture.Top.TransitionPosition == 0);
			game.Do(() => GameFixture.Tap(GameFixture.Top, GameFixture.Field<Rectangle>(GameFixture.Top, "backBtn_touch_Rectangle").Center.ToVector2()));
			game.RunUntil(() => GameFixture.Top is MainMenuScreen);
		}

		PivotMenuItem OtherTile(string key)
		{
			// The main menu must have exactly one StartPivot category; FirstOrDefault returns null
			// until a tile with the localized name exists, which TapItem waits for.
			var other = Categories(GameFixture.Top).OfType<StartPivot>().Single();
			return Items(other).FirstOrDefault(i => GameFixture.Field<string>(i, "name") == StringsBase.Get(key));
		}

		[Theory]
		[InlineData("menu_credits", typeof(CreditsScreen))]
		[InlineData("menu_helpmenu_horizontal", typeof(HelpScreen))]
		[InlineData("com_achievements", typeof(AchievementScreen))]
		[InlineData("buy_btn_gotostore", typeof(BuyScreen))]
		public void OtherCategory_TileOpensItsScreen_BackReturnsToTheMainMenu(string tileKey, Type screenType)
		{
			game.ToMainMenu();
			TapItem(() => OtherTile(tileKey));
			game.RunUntil(() => GameFixture.Top.GetType() == screenType);
			TapBack(screenType);
		}

		/// <summary>
		/// The save the game makes on exit (GameBase.OnExiting), then the loads of a new start
		/// (SaveManager.Initialize, as GameSettings does when the game starts).
		/// </summary>
		void SaveOnExit_ThenStartAgain(Action beforeStart)
		{
			var saveManager = GameSettings.Global.SaveManager;
			// A save-all within 3 s of the last one is skipped.
			game.RunUntil(() => GameSettings.Global.TotalElapsedTime - GameFixture.Field<float>(saveManager, "lastSaveAllNowRequest") >= 3);
			game.Do(() =>
			{
				// OnExiting is protected, so it is invoked through reflection. Afterwards
				// GameIsExiting is cleared so the loop and later tests keep running.
				typeof(GameBase).GetMethod("OnExiting", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game.Game, new object[] { game.Game, new ExitingEventArgs() });
				GameSettings.Global.GameIsExiting = false;
				beforeStart();
				// beforeStart resets the value before the reload, so the load has to restore the
				// saved value for the test to pass.
				saveManager.Initialize(false);
			});
			game.RunUntil(() => saveManager.SettingsLoaded && saveManager.UserDataLoaded);
		}

		[Fact]
		public void Settings_MusicSwitch_TurnsTheMusicOff_ANewStartReadsItBack()
		{
			game.ToMainMenu();
			// On, as on a fresh install (and as the load of a new start begins).
			game.Do(() => GameSettings.Global.musicVolume = 1f);
			game.Do(() => GameFixture.Tap(GameFixture.Top, GameFixture.Field<Rectangle>(GameFixture.Top, "settingsBtn_touch_Rectangle").Center.ToVector2()));
			game.RunUntil(() => GameFixture.Top is SettingsScreen);
			TapItem(() => Items(Categories(GameFixture.Top)[0]).First(i => GameFixture.Field<SettingsPivotItem.SettingsTypeEnum>(i, "settingsType") == SettingsPivotItem.SettingsTypeEnum.music));
			game.Do(() => Assert.Equal(0f, GameSettings.Global.musicVolume));
			TapBack(typeof(SettingsScreen));

			SaveOnExit_ThenStartAgain(() => GameSettings.Global.musicVolume = 1f);
			game.Do(() => Assert.Equal(0f, GameSettings.Global.musicVolume));
			// Restores full volume and applies it to the audio, leaving the music on for later
			// tests.
			game.Do(() => { GameSettings.Global.musicVolume = 1f; AudioManagerBase.setVolumes(); });
		}

		static InputState BackKey()
		{
			var input = new InputState();
			// Only the previous gamepad state holds Back, and that is all the screens receive as
			// the back key here.
			input.LastGamePadStates[0] = new GamePadState(default, default, new GamePadButtons(Buttons.Back), default);
			return input;
		}

		[Fact]
		public void Back_AsksBeforeQuitting_ProgressSavedOnExitIsRestoredByANewStart()
		{
			game.ToMainMenu();
			game.RunUntil(() => GameFixture.Top.TransitionPosition == 0);
			game.Do(() => GameFixture.Top.HandleInput(BackKey()));
			game.RunUntil(() => GameFixture.Top is CommonMsgScreenBase);
			game.Do(() => Assert.Equal(StringsBase.Get("com_msg_exitgame"), GameFixture.Field<string>(GameFixture.Top, "message")));
			// A second back press on the quit question dismisses it, and the main menu returns
			// instead of the game exiting.
			game.Do(() => GameFixture.Top.HandleInput(BackKey()));
			game.RunUntil(() => GameFixture.Top is MainMenuScreen);

			var entry = new ScoreboardEntry { username = "Me", score_raw = 4321, score_string = "4321", data = "7", date = DateTime.Now };
			var board = GameSettings.Global.LocalScores[(int)GameMode.DirectHit];
			// Any earlier copy of the entry is removed first, so the board holds it exactly once.
			game.Do(() => { board.RemoveAll(e => e.score_raw == 4321 && e.username == "Me"); board.Add(entry); });
			SaveOnExit_ThenStartAgain(() => board.Clear());
			game.Do(() =>
			{
				var restored = GameSettings.Global.LocalScores[(int)GameMode.DirectHit];
				Assert.Contains(restored, e => e.score_raw == 4321 && e.username == "Me");
				restored.RemoveAll(e => e.score_raw == 4321 && e.username == "Me");
			});
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void Store_BuyButton_EndsUnpaid_OnlyAPackTheTestMarkedOwnedUnlocks(bool markedOwned)
		{
			const InAppPurchaseType pack = InAppPurchaseType.Planets_Pack2;
			game.ToMainMenu();
			TapItem(() => OtherTile("buy_btn_gotostore"));
			game.RunUntil(() => GameFixture.Top is BuyScreen);
			// The ad setting is saved so the finally block can restore it.
			bool ads = SharedClasses.Helpers.Ads.AdHelperBase.Current.DisplayAds;
			if (markedOwned)
				Xamarin.InAppBilling.InAppBillingServiceConnection.TestMarkOwned(pack.ToString());
			try
			{
				// Taps the buy button of the pack's own category, which is found by its
				// InAppPurchaseType.
				TapItem(() => Items(Categories(GameFixture.Top).Single(c => GameFixture.Field<InAppPurchaseType>(c, "inAppPurchaseType") == pack)).OfType<BuyAddonBtn>().FirstOrDefault());
				game.Do(() =>
				{
					var manager = GameSettings.Global.InAppPurchaseManager;
					Assert.False(manager.IsPurchasing);
					// After the tap no purchase is in progress, and only a pack marked owned shows
					// as owned, and only that one.
					Assert.Equal(markedOwned, manager.InAppPurchasesOwned.TryGetValue((int)pack, out bool owned) && owned);
					Assert.Equal(markedOwned ? 1 : 0, manager.InAppPurchasesOwned.Values.Count(o => o));
				});
			}
			finally
			{
				Xamarin.InAppBilling.InAppBillingServiceConnection.TestUnmarkOwned(pack.ToString());
				// Owning a pack turns the ads off for good; later tests find the game unpaid.
				game.Do(() => { GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned.Remove((int)pack); SharedClasses.Helpers.Ads.AdHelperBase.Current.DisplayAds = ads; });
			}
			TapBack(typeof(BuyScreen));
		}

		/// <summary>One not yet earned, of those no other job earns in its tests.</summary>
		static AchievementType NotEarned()
		{
			var manager = ScreenManager.AchievementManager;
			var gold = new[] { AchievementType.GoldDiggerTime, AchievementType.GoldDiggerLimited, AchievementType.GoldDiggerDirect };
			// The gold achievements come first, then any other type; First throws if every
			// achievement is already earned.
			return gold.Concat(Enum.GetValues<AchievementType>()).First(t => !manager.HasAchievement(t));
		}

		[Fact]
		public void AchievementsCategory_ProgressTileCountsAnEarnedOne_AndTheBannerAnnouncesIt()
		{
			game.ToMainMenu();
			var manager = ScreenManager.AchievementManager;
			AchivementInfoItem tile = null;
			// Waits until the achievements category has exactly one progress tile.
			game.RunUntil(() => (tile = Categories(GameFixture.Top).OfType<AchievementPivot>().SelectMany(Items).OfType<AchivementInfoItem>().SingleOrDefault()) != null);
			int earned = 0;
			AchievementType type = default;
			game.Do(() =>
			{
				type = NotEarned();
				earned = manager.NrOfEarnedAchievements;
				manager.Add(type);
			});
			// For example, 4 earned out of 30 visible gives "5/30" after one more is added.
			string expected = (earned + 1) + "/" + manager.NrOfVisibleAchievements;
			game.ScrollTo((PivotMenuScreenBase)GameFixture.Top, () => tile);
			game.RunUntil(() => GameFixture.Field<string>(tile, "achievementProgressString") == expected);
			// Adding the achievement also queues its banner announcement.
			game.Do(() => Assert.Contains((int)type, GameFixture.Field<List<int>>(manager, "announcements")));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void OnlineAchievements_AReplyMarksProgressCollected_AndCountsWhatItUnlocks(bool unlocksOne)
		{
			game.ToMainMenu();
			var manager = ScreenManager.AchievementManager;
			game.Do(() =>
			{
				var list = new List<Android.Gms.Games.Achievement.IAchievement>();
				var type = NotEarned();
				if (unlocksOne)
					list.Add(new Android.Gms.Games.Achievement.UnlockedAchievement { AchievementId = manager.AchievementInfo[(int)type].ServiceAchivementId });
				int earned = manager.NrOfEarnedAchievements;
				// Clearing the flag first shows that handling the result is what sets it again.
				manager.HasCollectedOnlineProgress = false;
				manager.GetAchievements_OnResult(new Android.Gms.Games.Achievement.LoadAchievementsResult { Achievements = new Android.Gms.Games.Achievement.AchievementBuffer(list) });
				Assert.True(manager.HasCollectedOnlineProgress);
				Assert.Equal(earned + (unlocksOne ? 1 : 0), manager.NrOfEarnedAchievements);
				Assert.Equal(unlocksOne, manager.HasAchievement(type));
			});
		}

		[Fact]
		public void InterstitialAd_NeverFilled_ShowsTheHouseAd_WhichOpensTheStore_ExitCloses()
		{
			game.ToMainMenu();
			// One interstitial in 10 s at most.
			var lastShown = typeof(FullAdScreenBase).GetField("lastshowntime", BindingFlags.Static | BindingFlags.NonPublic);
			// Waits up to 600 frames until no interstitial has been shown yet, or 10 seconds have
			// passed since the last one.
			game.RunUntil(() => (float)lastShown.GetValue(null) == 0 || GameSettings.Global.TotalElapsedTime - (float)lastShown.GetValue(null) >= 10, 600);
			FullAdScreen ad = null;
			game.Do(() =>
			{
				Assert.True(SharedClasses.Helpers.Ads.AdHelperBase.Current.DisplayAds);
				// The ad screen is added directly; ads must still be on, or it would not show.
				TeakGame.screenManager.AddScreen(ad = new FullAdScreen());
			});
			// No ad network fills the slot, so the house ad appears; the tap waits until its
			// content is shown at half opacity or more.
			game.RunUntil(() => GameFixture.Field<bool>(ad, "showContent") && GameFixture.Field<float>(ad, "contentAlpha") >= 0.5f);
			game.Do(() =>
			{
				Assert.Equal(StringsBase.Get("buy_removeads"), GameFixture.Field<string>(ad, "inhouse_title"));
				// A tap at the screen's centre opens the store from the house ad.
				GameFixture.Tap(ad, new Vector2(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y) * 0.5f);
			});
			game.RunUntil(() => GameFixture.Top is BuyScreen && GameFixture.Top.TransitionPosition == 0);
			game.Do(() => GameFixture.Tap(GameFixture.Top, GameFixture.Field<Rectangle>(GameFixture.Top, "backBtn_touch_Rectangle").Center.ToVector2()));
			// Back from the store returns to the ad, and the ad's own back button then closes it.
			game.RunUntil(() => GameFixture.Top == ad);
			game.Do(() => GameFixture.Tap(ad, GameFixture.Field<Rectangle>(ad, "backbtn_rectangle").Center.ToVector2()));
			game.RunUntil(() => GameFixture.Top is MainMenuScreen);
		}
	}
}
