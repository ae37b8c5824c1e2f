/*
 * Drives the campaign flow through the shared running game. Each test returns to the main menu,
 * opens the planet list, and enters a map either by tapping a mission dot or by adding a
 * LoadingScreen directly. It waits for the board, paints block types with Play, and lets the game
 * resolve the matches. Helpers read private fields by reflection, call the private click handler,
 * and fake taps by handing a built InputState to HandleInput. Each state-touching step runs in
 * game.Do on the game thread, and RunUntil lets frames pass until a screen is fully in before the
 * next step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using Xunit;

namespace TKara.Tests
{
	/// <summary>
	/// Shares one running game with the other test classes in the "game" collection, so each test
	/// starts from whatever screen the previous one left, which is why every test first goes back
	/// to the main menu.
	/// </summary>
	[Collection("game")]
	public class CampaignTests
	{
		readonly GameFixture game;
		public CampaignTests(GameFixture game) { this.game = game; }

		/// <summary>A tap as the input state gives it when the finger lifts: the click, and the finger's last position.</summary>
		static void Tap(GameScreenBase screen, Vector2 position)
		{
			var input = new InputState { NewClick = true, NewTap = true, ClickPosition = position, TapPosition = position };
			// Also moves the first touch state to the point, so code reading the finger from
			// InputStateBase.TouchStates sees the same place; GameFixture.Tap leaves it untouched.
			InputStateBase.TouchStates[0].Position = position;
			screen.HandleInput(input);
		}

		static List<PivotMenuItem> Items(GameScreenBase screen)
		{
			// Flattens every category's items in order, so an index such as [0] or [4] counts
			// across category boundaries.
			return GameFixture.Field<List<PivotCategory>>(screen, "categories").SelectMany(c => GameFixture.Field<List<PivotMenuItem>>(c, "menuItems")).ToList();
		}

		static void Select(PivotMenuItem item)
		{
			// Calls the item's private click handler with the item as sender, skipping hit testing
			// and scrolling.
			typeof(PivotMenuItem).GetMethod("ClickedItem", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(item, new object[] { item, EventArgs.Empty });
		}

		/// <summary>Main menu, Play, Campaign: the planet list, loaded.</summary>
		void OpenPlanets()
		{
			game.ToMainMenu();
			// Looks the entry up by its localized name, so the match follows whatever text
			// StringsBase returns for the current language.
			game.Do(() => Select(Items(GameFixture.Top).First(i => GameFixture.Field<string>(i, "name") == StringsBase.Get("menu_campaign"))));
			// Waits for the screen's content and every category's content to be loaded and the
			// transition finished, so items and their draw positions are valid.
			game.RunUntil(() => GameFixture.Top is CampaignPlanetsScreen s && GameFixture.Field<bool>(s, "myContentLoaded") && s.TransitionPosition == 0
				&& GameFixture.Field<List<PivotCategory>>(s, "categories").All(c => c.ContentLoaded));
		}

		static bool PlanetScreenReady()
		{
			return GameFixture.Top is CampaignPlanetScreen s && GameFixture.Field<bool>(s, "myContentLoaded") && s.TransitionPosition == 0;
		}

		/// <summary>Frames pass until the map is playable; a help screen the game shows first is closed by its close button.</summary>
		void WaitPlayable()
		{
			// Stops on whichever comes first: the help screen fully in, or gameplay fully in with
			// no screen waiting to be pushed over it.
			game.RunUntil(() => GameFixture.Top is SpecialBlockHelpScreen h && h.TransitionPosition == 0
				|| GameFixture.Top is GameplayScreen g && g.TransitionPosition == 0 && GameFixture.Field<object>(g, "wantsToAddScreen") == null, 1500);
			if (!(GameFixture.Top is SpecialBlockHelpScreen)) return;
			game.Do(() =>
			{
				var box = GameFixture.Field<Microsoft.Xna.Framework.Graphics.Texture2D>(GameFixture.Top, "messageBoxTexture");
				float s = GameSettings.Global.Scale;
				// The close button sits right of centre by half the box width minus 200 and above
				// centre by half the box height minus 30, scaled. With a 600×400 box, scale 1 and
				// 1280×720, the tap lands at (740, 190).
				Tap(GameFixture.Top, new Vector2(GameSettings.Global.screenResolution.X * 0.5f + (box.Width * 0.5f - 200) * s, GameSettings.Global.screenResolution.Y * 0.5f - (box.Height * 0.5f - 30) * s));
			});
			game.RunUntil(() => GameFixture.Top is GameplayScreen g && g.TransitionPosition == 0);
		}

		/// <summary>
		/// Sets block types on the board (the stars, marks and locks stay where they are) and lets
		/// the game look for matches, as after a move; steps separated by ';' each wait until the
		/// board is still or the goal is met. "r4:0" a whole row of type 0, "r4:00001111" a row cell by cell, "r*:01"
		/// every row, types taken in turn, "c7:1" a whole column, "p5,4:1" one cell.
		/// </summary>
		void Play(string steps)
		{
			foreach (string step in steps.Split(';'))
			{
				game.Do(() =>
				{
					foreach (string paint in step.Split(' '))
					{
						// "r4:01" splits into where "r4" and types "01"; a step like "r2:0 r4:1"
						// holds several paints separated by spaces.
						string where = paint.Split(':')[0], types = paint.Split(':')[1];
						var cells = new List<int[]>();
						if (where == "r*")
							for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
								for (int x = 0; x < GameSettings.nrOfBlocks.X; x++) cells.Add(new[] { x, y, types[y % types.Length] - '0' });
						else if (where[0] == 'r')
							for (int x = 0; x < GameSettings.nrOfBlocks.X; x++) cells.Add(new[] { x, int.Parse(where.Substring(1)), types[x % types.Length] - '0' });
						else if (where[0] == 'c')
							for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++) cells.Add(new[] { int.Parse(where.Substring(1)), y, types[y % types.Length] - '0' });
						else
							cells.Add(new[] { int.Parse(where.Substring(1).Split(',')[0]), int.Parse(where.Split(',')[1]), types[0] - '0' });
						foreach (var c in cells)
						{
							// The board is indexed column first: blocks[x][y].
							Block block = Blocks.blocks[c[0]][c[1]];
							// The objective flag is read before the type change and written back
							// after it, so a star or mark stays on its cell whatever
							// ChangeBlockType does to it.
							bool objective = block.IsObjective;
							block.ChangeBlockType(c[2]);
							block.IsObjective = objective;
						}
					}
					// Makes the game search for matches as after a move; the wait below relies on
					// this flag being cleared again.
					Blocks.ForcePatternCheck = true;
				});
				// A step ends when the goal is met, or when the check is done, no combo runs, and
				// every cell is filled and still, so the next paint lands on a settled board.
				game.RunUntil(() => GameSettings.CurrentSavedPuzzle.MapObjectiveComplete || !Blocks.ForcePatternCheck && !GameSettings.InCombo
					&& !GameSettings.BlocksInMotion && Blocks.blocks.All(column => column.All(b => !b.IsEmpty && !b.IsMoving)));
			}
		}

		[Fact]
		public void Campaign_PlanetOne_MapFromItsFile_FirstMapWon_StarsSavedAndNextMapOpens()
		{
			OpenPlanets();
			game.Do(() =>
			{
				// The list shows exactly the campaign planets, in the same order.
				Assert.Equal(GameSettings.Global.CampaignPlanets, Items(GameFixture.Top).Select(i => ((TKara.PivotMenuSystem.CampaignPlanetPivotItem)i).planetItem));
				var planet = Items(GameFixture.Top)[0];
				// The offset, scaled by MenuScale, is a point inside the first planet's tile.
				Tap(GameFixture.Top, GameFixture.Field<Vector2>(planet, "lastDrawPosition") + new Vector2(155, 230) * GameSettings.Global.MenuScale);
			});
			game.RunUntil(PlanetScreenReady, 1500);
			List<MissionDot> dots = null;
			int planetStars = 0;
			game.Do(() =>
			{
				// Star total before the play, compared after the win.
				planetStars = GameSettings.Global.CampaignPlanets[0].nrOfStars;
				dots = GameFixture.Field<List<MissionDot>>(GameFixture.Top, "missionDots");
				Assert.Equal(new[] { "start" }.Concat(GameSettings.Global.CampaignMapList[0].Select(m => m.name)), dots.Select(d => d.MapName));
				// The "start" dot has index -2 and the first map index 0; both are open, and the
				// second map is locked.
				Assert.Equal(new[] { -2, 0, 1 }, dots.Take(3).Select(d => d.MapIndex));
				Assert.Equal(new[] { false, false, true }, dots.Take(3).Select(d => d.Locked));
				// Dot positions are in map space; scaling by mapScale and subtracting the scroll
				// gives the screen point.
				Tap(GameFixture.Top, dots[1].Position * GameFixture.Field<float>(GameFixture.Top, "mapScale") - GameFixture.Field<Vector2>(GameFixture.Top, "scrollPosition"));
			});
			WaitPlayable();
			Assert.Equal("collectstars1", GameSettings.CurrentMap.name);
			Assert.Equal(WinConditions.CollectStars, GameSettings.winCondition);
			Assert.Equal(15, GameSettings.movesLeft);

			// Painting spends no move, so the map is won with all 15 moves left.
			Play("r2:0 r4:1 r6:0");
			game.RunUntil(() => GameFixture.Top is PauseMenuScreen p && p.TransitionPosition == 0 && GameFixture.Field<float>(p, "contentAlphaTime") == 1);
			game.Do(() =>
			{
				Assert.Equal(StringsBase.Get("gameover_puzzlecomp"), GameFixture.Field<string>(GameFixture.Top, "titleText"));
				Assert.Equal(3, GameFixture.Field<int>(GameFixture.Top, "newNrOfStars"));
				var map = GameSettings.Global.CampaignMapList[0][0];
				// Best moves equal the 15 the map started with, since nothing was spent.
				Assert.Equal((3, 15), (map.bestStars, map.bestMoves));
				Assert.True(map.bestTime > 0);
				Assert.Equal(planetStars + 3, GameSettings.Global.CampaignPlanets[0].nrOfStars);
			});
			game.RunUntil(() => GameFixture.Field<float>(GameFixture.Top, "explosionWait") > 0);

			game.Do(() => Tap(GameFixture.Top, GameFixture.Field<Vector2>(GameFixture.Top, "menuButtonPos") + new Vector2(5, 5)));
			// An ad screen may or may not come first; both paths end on the planet screen.
			game.RunUntil(() => GameFixture.Top is FullAdScreenBase || PlanetScreenReady());
			if (GameFixture.Top is FullAdScreenBase)
			{
				game.RunUntil(() => GameFixture.Field<bool>(GameFixture.Top, "showContent") && GameFixture.Field<float>(GameFixture.Top, "contentAlpha") >= 0.5f);
				game.Do(() => Tap(GameFixture.Top, GameFixture.Field<Rectangle>(GameFixture.Top, "backbtn_rectangle").Center.ToVector2()));
				game.RunUntil(PlanetScreenReady);
			}
			game.RunUntil(() => GameFixture.Field<float>(GameFixture.Top, "lastScrollPositionY") == -1f);
			// The dots captured before the play now show the first map with 3 stars and the second
			// map open.
			Assert.Equal((3, false, false), (dots[1].Stars, dots[1].Locked, dots[2].Locked));
			Assert.True(dots[3].Locked);
		}

		/// <summary>
		/// Each goal the campaign maps use, started as a mission dot starts it: a first play that
		/// falls short of that goal's own rule leaves the map unfinished, the second meets it.
		/// </summary>
		[Theory]
		[InlineData(WinConditions.CollectStars, 0, 3, "r2:0 r3:1 r4:0 r5:1", "r6:0")]   // every star cleared
		[InlineData(WinConditions.Cover, 1, 1, "r2:0 r3:1 r4:0 r6:0 r7:1", "r3:0 r6:1 r7:0")] // a mark of 2 needs two hits
		[InlineData(WinConditions.CollectColor, 2, 0, "r*:01;r*:10", "r*:2")]          // every colour up to its amount
		[InlineData(WinConditions.CollectScore, 3, 0, "r2:0", "r*:01")]                 // the score reaches the amount
		[InlineData(WinConditions.MarkedExplosion, 4, 0, "r4:0", "r4:1")]               // a mark counts only when cleared as its own type
		[InlineData(WinConditions.RemoveLocks, 5, 0, "r2:0", "r6:0")]                   // every lock cleared
		[InlineData(WinConditions.Inplace, 6, 0, "p2,4:0", "p5,4:1")]                   // every mark holds its type, nothing cleared
		[InlineData(WinConditions.Final, 0, 15, "r0:0 r8:1", "c0:0 c7:1")]              // the whole border cleared once
		public void Goal_UnmetThenMet_ByItsOwnRule(WinConditions goal, int planet, int map, string unmet, string met)
		{
			OpenPlanets();
			// The planet and map index pair starts the map as its mission dot would, without
			// scrolling the map screen.
			game.Do(() => TeakGame.screenManager.AddScreen(new LoadingScreen(GameMode.DirectHit, new[] { planet, map }, null, -1, false)));
			WaitPlayable();
			Assert.Equal(goal, GameSettings.winCondition);
			Assert.Equal(GameSettings.Global.CampaignPlanets[planet].background, GameSettings.backgroundScreen.BackgroundType);
			Play(unmet);
			Assert.False(GameSettings.CurrentSavedPuzzle.MapObjectiveComplete);
			Play(met);
			Assert.True(GameSettings.CurrentSavedPuzzle.MapObjectiveComplete);
		}

		[Fact]
		public void Campaign_MovesUsedUp_GameOverRetryRestartsTheMap()
		{
			OpenPlanets();
			game.Do(() => TeakGame.screenManager.AddScreen(new LoadingScreen(GameMode.DirectHit, new[] { 1, 0 }, null, -1, false)));
			WaitPlayable();
			// With no moves left, the game goes to its game-over screen.
			game.Do(() => GameSettings.movesLeft = 0);
			// A non-zero retry position means the screen has laid out its buttons.
			game.RunUntil(() => GameFixture.Top is GameOverScreen g && g.TransitionPosition == 0 && GameFixture.Field<Vector2>(g, "retryBtnPosition") != Vector2.Zero);
			Assert.False(GameSettings.CurrentSavedPuzzle.MapObjectiveComplete);
			game.Do(() => Tap(GameFixture.Top, GameFixture.Field<Vector2>(GameFixture.Top, "retryBtnPosition") + new Vector2(5, 5)));
			game.RunUntil(() => GameFixture.Top is GameplayScreen || GameFixture.Top is FullAdScreenBase);
			// Retry restarts the same map with its full 15 moves.
			Assert.Equal(("cover1", 15), (GameSettings.CurrentMap.name, GameSettings.movesLeft));
		}

		[Fact]
		public void PaidPlanet_StaysLockedUnpaid_OpensOnceItsPackIsOwned()
		{
			// Kept by reference so the finally block can remove the pack from the game's owned
			// list.
			var owned = GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned;
			try
			{
				OpenPlanets();
				game.Do(() => Select(Items(GameFixture.Top)[4]));
				game.RunUntil(() => GameFixture.Top is CommonMsgScreenBase m && m.TransitionPosition == 0);
				game.Do(() =>
				{
					// Finds the message box's button whose ID is "store" and taps its position.
					var store = ((System.Collections.IEnumerable)GameFixture.Field<object>(GameFixture.Top, "buttons")).Cast<object>().First(b => GameFixture.Field<string>(b, "ID_string") == "store");
					Tap(GameFixture.Top, GameFixture.Field<Vector2>(store, "btnPos"));
				});
				game.RunUntil(() => TeakGame.screenManager.GetScreens().Any(s => s is InAppPurchaseScreen));
				// The purchase screen opens and gives way to the planet list again, with the pack
				// still unowned.
				game.RunUntil(() => GameFixture.Top is CampaignPlanetsScreen);
				Assert.False(owned.TryGetValue((int)InAppPurchaseType.Planets_Pack2, out bool paid) && paid);

				Xamarin.InAppBilling.InAppBillingServiceConnection.TestMarkOwned(InAppPurchaseType.Planets_Pack2.ToString());
				// UpdateLicenses pulls the billing connection's owned list into the game.
				game.Do(() => GameSettings.Global.InAppPurchaseManager.UpdateLicenses());
				game.Do(() => Select(Items(GameFixture.Top)[4]));
				game.RunUntil(PlanetScreenReady, 1500);
				game.Do(() =>
				{
					Assert.True(GameFixture.Field<bool>(GameFixture.Top, "hasPurchasedThisPlanet"));
					Assert.False(GameFixture.Field<List<MissionDot>>(GameFixture.Top, "missionDots")[1].Locked);
				});
			}
			finally
			{
				// Unpaid again for the tests after this one: the stand-in's owned list, the game's, and the ads it switched off.
				((HashSet<string>)typeof(Xamarin.InAppBilling.InAppBillingServiceConnection).GetField("owned", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
				// The owned entry and the ads switch are restored on the game thread, since the
				// game reads them during Update.
				game.Do(() =>
				{
					owned.Remove((int)InAppPurchaseType.Planets_Pack2);
					SharedClasses.Helpers.Ads.AdHelperBase.Current.DisplayAds = true;
				});
			}
		}
	}
}
