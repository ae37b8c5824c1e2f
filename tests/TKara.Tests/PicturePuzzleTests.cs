using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using TKara.PivotMenuSystem;
using Xunit;

namespace TKara.Tests
{
	[Collection("game")]
	public class PicturePuzzleTests
	{
		readonly GameFixture game;
		public PicturePuzzleTests(GameFixture game) { this.game = game; }

		static SaveManager Saves { get { return GameSettings.Global.SaveManager; } }

		static string Key(string puzzle) { return GameSettings.Global.ServiceManager.LastServiceID_nonnull + "_" + puzzle; }

		static List<PivotCategory> Categories(GameScreenBase screen) { return GameFixture.Field<List<PivotCategory>>(screen, "categories"); }

		static List<PivotMenuItem> Items(PivotCategory category) { return GameFixture.Field<List<PivotMenuItem>>(category, "menuItems"); }

		static void Select(PivotMenuItem item)
		{
			typeof(PivotMenuItem).GetMethod("ClickedItem", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(item, new object[] { item, EventArgs.Empty });
		}

		/// <summary>At the main menu, with no saved picture puzzle and no achievement earned.</summary>
		void FreshStart()
		{
			game.ToMainMenu();
			game.Do(() =>
			{
				for (int i = 1; i <= 10; i++) Saves.RemovePuzzleRequest(Key("picture" + i));
				TKara.ScreenManager.AchievementManager.Reset();
			});
			game.RunUntil(() => Saves.SavedPuzzlesNeedRemove.Count == 0);
		}

		/// <summary>The puzzle opened as its menu tile opens it; waits for the board, the first-time help closed.</summary>
		void Play(string puzzle)
		{
			game.Do(() => TeakGame.screenManager.AddScreen(new LoadingScreen(GameMode.Puzzle, puzzle, -1, false)));
			WaitForBoard();
		}

		void WaitForBoard()
		{
			game.RunUntil(() => GameFixture.Top is SpecialBlockHelpScreen || (GameFixture.Top is GameplayScreen && GameFixture.Top.TransitionPosition == 0 && GameFixture.Field<object>(GameFixture.Top, "wantsToAddScreen") == null), 3000);
			game.Do(() => { if (GameFixture.Top is SpecialBlockHelpScreen) GameFixture.Top.ExitScreen(); });
			game.RunUntil(() => GameFixture.Top is GameplayScreen);
		}

		static Block[][] Board() { return GameFixture.Field<Blocks>(GameFixture.Top, "blocks").GetBlocks(); }

		/// <summary>Every tile put where the puzzle's pattern wants it, but the row shifted one cell right.</summary>
		static void NearlySolved(int shiftedRow)
		{
			int width = GameSettings.nrOfBlocks.X;
			for (int x = 0; x < width; x++)
				for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
					Board()[y == shiftedRow ? (x + 1) % width : x][y].ChangeBlockType(GameSettings.CurrentPuzzle.PatternData[y * width + x]);
		}

		static readonly MethodInfo addTouch = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);

		/// <summary>
		/// A finger event for the touch panel (as the host feeds it the mouse); waits till the
		/// game's input has read a finger down there (posts may share a frame, so frames are not
		/// counted). Frames meanwhile skip their draw, which nothing in a slide waits for.
		/// </summary>
		void Touch(TouchLocationState state, Vector2 at)
		{
			game.Do(() => { addTouch.Invoke(null, new object[] { 9, state, at }); game.Game.SuppressDraw(); });
			if (state != TouchLocationState.Released)
				game.RunUntil(() => { game.Game.SuppressDraw(); return InputStateBase.TouchStates.Any(t => t.TouchDown && Vector2.Distance(t.Position, at) < 0.5f); });
		}

		/// <summary>A finger slides a row (or a column) by whole cells, a cell a frame, and lets go; waits for the move to count.</summary>
		void Slide(bool row, int line, int cells)
		{
			int moves = 0;
			Vector2 at = Vector2.Zero, step = Vector2.Zero;
			game.Do(() =>
			{
				moves = GameSettings.moves;
				Vector2 tile = new Vector2(GameSettings.tileSize.X, GameSettings.tileSize.Y);
				at = (GameSettings.PuzzlePosition + tile * (row ? new Vector2(3.5f, line + 0.5f) : new Vector2(line + 0.5f, 4.5f))) * GameSettings.Global.Scale;
				step = tile * (row ? Vector2.UnitX : Vector2.UnitY) * GameSettings.Global.Scale * Math.Sign(cells);
			});
			Touch(TouchLocationState.Pressed, at);
			for (int i = 0; i < Math.Abs(cells); i++)
			{
				at += step;
				Touch(TouchLocationState.Moved, at);
			}
			Touch(TouchLocationState.Released, at);
			game.RunUntil(() => { game.Game.SuppressDraw(); return GameSettings.moves == moves + 1; }, 120);
		}

		/// <summary>
		/// The slides that undo the shuffle PatternLoader.LoadPuzzle gives every fresh puzzle: 200
		/// turns drawn from Random(1), each a row one cell right or a column one cell down. Turns
		/// of rows (or of columns) in a row commute, so each such run becomes one slide per line.
		/// </summary>
		static List<(bool row, int line, int cells)> Unshuffle()
		{
			var random = new Random(1);
			var turns = new List<(bool row, int line)>();
			for (int i = 0; i < 200; i++)
			{
				bool row = random.Next(0, 2) == 1;
				turns.Add((row, random.Next(0, row ? GameSettings.nrOfBlocks.Y : GameSettings.nrOfBlocks.X)));
			}
			var slides = new List<(bool, int, int)>();
			for (int end = turns.Count, start; end > 0; end = start)
			{
				bool row = turns[end - 1].row;
				for (start = end; start > 0 && turns[start - 1].row == row; start--) { }
				int length = row ? GameSettings.nrOfBlocks.X : GameSettings.nrOfBlocks.Y;
				foreach (var line in turns.GetRange(start, end - start).GroupBy(t => t.line))
				{
					int back = line.Count() % length;
					if (back != 0) slides.Add((row, line.Key, back <= length / 2 ? -back : length - back));
				}
			}
			return slides;
		}

		[Fact]
		public void PicturePuzzle_SolvedBySlidingBack_ShowsTheMedalForItsMoves_IsSaved_AndOpensTheNext()
		{
			FreshStart();
			game.Do(() => Select(Categories(GameFixture.Top).SelectMany(Items).First(i => GameFixture.Field<string>(i, "name") == StringsBase.Get("menu_picturepuzzle"))));
			game.RunUntil(() => GameFixture.Top is PicturePuzzleScreen && Items(Categories(GameFixture.Top)[0]).Count == 10, 3000);
			PicturePuzzleScreen listScreen = (PicturePuzzleScreen)GameFixture.Top;
			var tiles = Items(Categories(listScreen)[0]).Cast<PicturePuzzleItem>().ToList();
			Assert.Equal(new[] { false, true, true }, tiles.Take(3).Select(t => t.Locked).ToArray());
			Assert.DoesNotContain(Items(Categories(listScreen)[1]), i => i is PicturePuzzleItem);

			game.Do(() => Select(tiles[0]));
			WaitForBoard();
			game.Do(() =>
			{
				Assert.Equal(GameMode.Puzzle, GameSettings.gameMode);
				Assert.Equal(new[] { 150, 250, 400 }, GameSettings.CurrentPuzzle.MedalMaxMoves);
				Assert.True(GameSettings.score < 100);
			});

			var slides = Unshuffle();
			foreach (var (row, line, cells) in slides)
				Slide(row, line, cells);

			game.RunUntil(() => GameFixture.Top is PauseMenuScreen);
			var completion = (PauseMenuScreen)GameFixture.Top;
			game.Do(() =>
			{
				Assert.Equal(100, GameSettings.score);
				Assert.Equal(slides.Count, GameSettings.moves);
				Assert.Equal(2, GameFixture.Field<int>(completion, "newNrOfStars"));
				Assert.True(TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.Puzzled));
				Assert.Equal(slides.Count, Saves.SavedPuzzles[Key("picture1")].BestMoves);
			});
			game.RunUntil(() => Saves.SavedPuzzlesNeedSave.Count == 0);
			game.Do(() => Assert.Equal(slides.Count, new SavedPuzzleBinary(null, "picture1", GameSettings.Global.ServiceManager.LastServiceID_nonnull, SaveFileType.PicturePuzzle).BestMoves));

			game.RunUntil(() => GameFixture.Field<Vector2>(completion, "menuButtonPos") != Vector2.Zero);
			game.Do(() => GameFixture.Tap(completion, GameFixture.Field<Vector2>(completion, "menuButtonPos") + Vector2.One * 5));
			// Leaving a solved puzzle shows the full-screen ad (the house ad, as no ad fills): closed by its back button.
			game.RunUntil(() => GameFixture.Top is FullAdScreen ad && GameFixture.Field<bool>(ad, "showContent") && GameFixture.Field<float>(ad, "contentAlpha") >= 0.5f, 3000);
			game.Do(() => GameFixture.Tap(GameFixture.Top, GameFixture.Field<Rectangle>(GameFixture.Top, "backbtn_rectangle").Center.ToVector2()));
			game.RunUntil(() => GameFixture.Top == listScreen && !tiles[1].Locked, 3000);
			Assert.Equal(2, tiles[0].puzzleListItem.BestMedal);
			Assert.Equal("100%", tiles[0].puzzleListItem.Completed);
			Assert.True(tiles[2].Locked);
		}

		[Fact]
		public void PaidPack_StaysLocked_ItsBuyTileOpensTheStoreForIt()
		{
			game.ToMainMenu();
			game.Do(() => TeakGame.screenManager.AddScreen(new PicturePuzzleScreen()));
			game.RunUntil(() => Categories(GameFixture.Top).All(c => c.ContentLoaded) && Items(Categories(GameFixture.Top)[1]).Count > 0, 3000);
			var buyTile = Items(Categories(GameFixture.Top)[1]).Single();
			Assert.IsNotType<PicturePuzzleItem>(buyTile);
			game.Do(() => Select(buyTile));
			game.RunUntil(() => GameFixture.Top is BuyScreen);
			Assert.Equal(InAppPurchaseType.Puzzle1, GameFixture.Field<InAppPurchaseType>(Categories(GameFixture.Top).Single(), "inAppPurchaseType"));
		}

		[Fact]
		public void Score_IsThePercentOfTilesInPlace_OnAPartlySolvedBoard()
		{
			FreshStart();
			Play("picture3");
			game.Do(() => NearlySolved(-1));
			// Row 3 one cell off: 8 of the 71 counted tiles (the top-left cell counts for any tile) out of place.
			Slide(true, 3, 1);
			game.Do(() => Assert.Equal(88, GameSettings.score));
			// Column 5 one cell off too: 9 more out of place, one of them already counted.
			Slide(false, 5, 1);
			game.Do(() => Assert.Equal(77, GameSettings.score));
		}

		[Theory]
		[InlineData(150, 3)]
		[InlineData(151, 2)]
		[InlineData(250, 2)]
		[InlineData(251, 1)]
		[InlineData(400, 1)]
		[InlineData(401, 0)]
		public void Medal_FollowsMedalMaxMoves_AtTheCompletionAndInTheList(int moves, int stars)
		{
			FreshStart();
			game.Do(() =>
			{
				GameSettings.gameMode = GameMode.Puzzle;
				GameSettings.winCondition = WinConditions.None;
				GameSettings.CurrentPuzzle = new Puzzle(TeakGame.screenManager.Content, "picture4");
				GameSettings.CurrentSavedPuzzle = new SavedPuzzleBinary("picture4", "", SaveFileType.PicturePuzzle);
				GameSettings.score = 100;
				GameSettings.moves = moves;
				Assert.Equal(stars, GameFixture.Field<int>(new PauseMenuScreen(StringsBase.Get("gameover_puzzlecomp")), "newNrOfStars"));

				Saves.SavedPuzzles[Key("picture4")] = (SavedPuzzleBinary)new SavedPuzzleBinary("picture4", "", SaveFileType.PicturePuzzle) { BestMoves = moves, BestTimePlayed = 1, PercentCompleted = 100 }.Clone();
				var listed = new PuzzleList(TeakGame.screenManager.Content, null, GameSettings.Global.ServiceManager.LastServiceID_nonnull, "PuzzleList").PuzzleItems[3];
				Assert.Equal(stars == 0 ? 0 : 4 - stars, listed.BestMedal);
				Saves.SavedPuzzles.Remove(Key("picture4"));
			});
		}

		[Theory]
		[InlineData(300, false)]
		[InlineData(200, true)]
		public void Completion_EarnsJustEnoughAndMoreIsMore_OnlyForFiveSilverPuzzles(int othersBestMoves, bool earned)
		{
			FreshStart();
			game.Do(() =>
			{
				for (int i = 6; i <= 9; i++)
					Saves.SavedPuzzles[Key("picture" + i)] = (SavedPuzzleBinary)new SavedPuzzleBinary("picture" + i, "", SaveFileType.PicturePuzzle) { BestMoves = othersBestMoves, BestTimePlayed = 1, PercentCompleted = 100 }.Clone();
			});
			Play("picture5");
			game.Do(() =>
			{
				NearlySolved(2);
				GameSettings.moves = 199;
			});
			Slide(true, 2, -1);
			game.RunUntil(() => GameFixture.Top is PauseMenuScreen);
			game.Do(() =>
			{
				Assert.True(TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.Puzzled));
				Assert.Equal(earned, TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.JustEnough));
				Assert.Equal(earned, TKara.ScreenManager.AchievementManager.HasAchievement(AchievementType.MoreIsMore));
			});
			game.ToMainMenu();
			game.Do(() => { for (int i = 5; i <= 9; i++) Saves.RemovePuzzleRequest(Key("picture" + i)); });
		}
	}
}
