using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using Xunit;

namespace TKara.Tests
{
	/// <summary>
	/// Score attack: the three endless modes from the main menu through the board to game over,
	/// then the rules they rest on. Fingers are touches handed to MonoGame's touch panel, as the
	/// host hands the mouse.
	/// </summary>
	[Collection("game")]
	public class ScoreAttackTests
	{
		readonly GameFixture game;
		public ScoreAttackTests(GameFixture game) { this.game = game; }

		#region Helpers

		/// <summary>The tile's tap, as PivotMenuItem.HandleInput makes it.</summary>
		static void Select(PivotMenuItem item)
		{
			typeof(PivotMenuItem).GetMethod("ClickedItem", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(item, new object[] { item, EventArgs.Empty });
		}

		static IEnumerable<PivotMenuItem> Items(object screen, string category = null)
		{
			return GameFixture.Field<List<PivotCategory>>(screen, "categories")
				.Where(c => category == null || GameFixture.Field<string>(c, "name") == category)
				.SelectMany(c => GameFixture.Field<List<PivotMenuItem>>(c, "menuItems"));
		}

		static string ModeTitle(GameMode mode)
		{
			return StringsBase.Get(mode == GameMode.DirectHit ? "menu_directhit" : mode == GameMode.LimitedMoves ? "menu_limitedmoves" : "menu_timeattack").ToUpper();
		}

		/// <summary>Main menu, Score attack: the mode picker, loaded.</summary>
		void OpenScoreAttack()
		{
			game.ToMainMenu();
			game.Do(() => Select(Items(GameFixture.Top).First(i => GameFixture.Field<string>(i, "name") == StringsBase.Get("menu_scoreattack"))));
			game.RunUntil(() => GameFixture.Top is ScoreAttackMenuScreen && GameFixture.Field<List<PivotCategory>>(GameFixture.Top, "categories").All(c => c.ContentLoaded));
		}

		/// <summary>The mode's play tile, until the board is in. LimitedMoves is given the social
		/// points it costs, as sharing earns them.</summary>
		GameplayScreen Play(GameMode mode)
		{
			OpenScoreAttack();
			if (mode == GameMode.LimitedMoves)
				game.Do(() => GameSettings.Global.SocialPoints = GameSettings.limitedMoves_socialPoints);
			game.Do(() => Select(Items(GameFixture.Top, ModeTitle(mode)).First()));
			return InGame();
		}

		/// <summary>Waits for the board; the mode's first-time help is closed.</summary>
		GameplayScreen InGame()
		{
			GameplayScreen gameplay = null;
			game.RunUntil(() => (gameplay = TeakGame.screenManager.GetScreens().OfType<GameplayScreen>().FirstOrDefault()) != null
				&& gameplay.TransitionPosition == 0 && !TeakGame.screenManager.ContainsScreen(typeof(LoadingScreen)), 2000);
			game.Do(() => { if (GameFixture.Top is SpecialBlockHelpScreen help) help.ExitScreen(); });
			game.RunUntil(() => GameFixture.Top == gameplay);
			return gameplay;
		}

		static int touchId = 100;

		static void Touch(int id, TouchLocationState state, Vector2 position)
		{
			typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null,
				new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null).Invoke(null, new object[] { id, state, position });
		}

		static Vector2 CellCenter(int x, int y)
		{
			return (GameSettings.PuzzlePosition + new Vector2(x + 0.5f, y + 0.5f) * new Vector2(GameSettings.tileSize.X, GameSettings.tileSize.Y)) * GameSettings.Global.Scale;
		}

		/// <summary>A finger put on the cell, moved dx, dy tiles and lifted; eachFrame runs in every frame of it.</summary>
		void Drag(int x, int y, int dx, int dy, Action eachFrame = null)
		{
			int id = touchId++;
			Vector2 start = Vector2.Zero, end = Vector2.Zero;
			game.Do(() =>
			{
				start = CellCenter(x, y);
				end = CellCenter(x + dx, y + dy);
				Touch(id, TouchLocationState.Pressed, start);
				eachFrame?.Invoke();
			});
			int steps = 3 * Math.Max(Math.Abs(dx), Math.Abs(dy));
			for (int i = 1; i <= steps; i++)
			{
				float part = i / (float)steps;
				game.Do(() => { Touch(id, TouchLocationState.Moved, Vector2.Lerp(start, end, part)); eachFrame?.Invoke(); });
			}
			game.Do(() => { Touch(id, TouchLocationState.Released, end); eachFrame?.Invoke(); });
		}

		/// <summary>(x + 3y) mod 5: no two neighbours alike, so no run and no move anywhere.</summary>
		static int Stuck(int x, int y) { return (x + 3 * y) % 5; }

		/// <summary>The same with types 1 to 4, leaving type 0 for a run.</summary>
		static int Stuck4(int x, int y) { return 1 + (x + 2 * y) % 4; }

		static void SetBoard(Func<int, int, int> type)
		{
			for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
				for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
					Blocks.blocks[x][y].ChangeBlockType(type(x, y));
		}

		/// <summary>
		/// The stuck board with type 4 in column 3 rows 1-3 and in column 4 row 0: sliding row 0
		/// one tile left makes a run of four type 4 in column 3.
		/// </summary>
		static int RunAfterSlide(int x, int y)
		{
			return (x == 3 && y >= 1 && y <= 3) || (x == 4 && y == 0) ? 4 : Stuck(x, y);
		}

		static bool Quiet()
		{
			return !GameSettings.InCombo && !GameSettings.BlocksInMotion && Blocks.blocks.All(c => c.All(b => !b.IsEmpty && b.InPosition()));
		}

		static Blocks BoardOf(GameplayScreen gameplay) { return GameFixture.Field<Blocks>(gameplay, "blocks"); }

		/// <summary>Game over on top, its buttons drawn.</summary>
		static bool GameOverShown()
		{
			return GameFixture.Top is GameOverScreen screen && GameFixture.Field<Vector2>(screen, "continueBtnPosition") != Vector2.Zero;
		}

		/// <summary>Taps a button of the game over screen (its position is its top left corner).</summary>
		static void TapGameOver(GameOverScreen screen, string button)
		{
			var texture = GameFixture.Field<Microsoft.Xna.Framework.Graphics.Texture2D>(screen, "btnTexture");
			GameFixture.Tap(screen, GameFixture.Field<Vector2>(screen, button) + new Vector2(texture.Width, texture.Height) * GameSettings.Global.Scale * 0.5f);
		}

		/// <summary>Game over on top: its score is in the mode's local list, and continue shows that list.</summary>
		void ContinueShowsScoreInLocalBoard(GameMode mode, int score)
		{
			game.Do(() =>
			{
				Assert.Contains(GameSettings.Global.LocalScores[(int)mode], e => e.score_raw == score);
				TapGameOver((GameOverScreen)GameFixture.Top, "continueBtnPosition");
			});
			// The house ad shown on the way out is closed with its back button.
			ScoreAttackMenuScreen menu = null;
			game.RunUntil(() =>
			{
				if (GameFixture.Top is FullAdScreen ad) GameFixture.Tap(ad, GameFixture.Field<Rectangle>(ad, "backbtn_rectangle").Center.ToVector2());
				return (menu = TeakGame.screenManager.GetScreens().OfType<ScoreAttackMenuScreen>().LastOrDefault()) != null
					&& !TeakGame.screenManager.ContainsScreen(typeof(GameplayScreen)) && GameFixture.Field<List<PivotCategory>>(menu, "categories").All(c => c.ContentLoaded);
			});
			game.Do(() =>
			{
				var local = GameFixture.Field<List<PivotCategory>>(menu, "categories").OfType<TKara.PivotMenuSystem.LeaderboardPivot>().Single(p => GameFixture.Field<bool>(p, "primaryBoard"));
				Assert.Contains(GameFixture.Field<List<ScoreboardEntry>>(local, "sblist"), e => e.score_raw == score);
			});
		}

		#endregion

		#region The three modes

		[Fact]
		public void DirectHit_SlideMakingARunClearsAndScores_StuckBoardsTakeTheLivesToGameOver()
		{
			var gameplay = Play(GameMode.DirectHit);
			int score0 = 0, chance4 = 0;
			// Type 4 is kept out of the refill, so a 4 left in the run's cells means it was not cleared.
			game.Do(() =>
			{
				score0 = GameSettings.score; GameSettings.ComboMultiplier = 1; SetBoard(RunAfterSlide);
				chance4 = GameSettings.CurrentPuzzle.BlockTypeData[4].ChanceFactor;
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(4, 0);
			});

			Drag(4, 0, -1, 0);
			game.RunUntil(() => GameSettings.score > score0);
			game.Do(() =>
			{
				Assert.Equal(13 * GameSettings.majorLevel, GameSettings.score - score0);
				Assert.NotEqual(4, Blocks.blocks[3][1].FullBlockType % 1000);
				GameSettings.CurrentPuzzle.BlockTypeData.SetBlockChanceFactor(4, chance4);
			});

			// Each check of a board with no move costs a life; past the last one the game is over.
			game.RunUntil(() =>
			{
				if (TeakGame.screenManager.ContainsScreen(typeof(GameOverScreen))) return true;
				if (Quiet() && !BoardOf(gameplay).DoResetPlayfield && !Blocks.ForcePatternCheck) { SetBoard(Stuck); Blocks.ForcePatternCheck = true; }
				return false;
			}, 3000);
			game.RunUntil(GameOverShown);
			int score = 0;
			game.Do(() => { score = GameSettings.score; Assert.True(GameSettings.movesLeft < 0); });
			ContinueShowsScoreInLocalBoard(GameMode.DirectHit, score);
		}

		[Fact]
		public void TimeAttack_RunAddsTime_HelpOpens_TimeOutEndsTheGame_RetryStartsAgain()
		{
			var gameplay = Play(GameMode.Time);
			// A full clock gives no hurry-up arrow at the start.
			game.Do(() => Assert.DoesNotContain(GameFixture.Field<List<MessageEffect>>(TeakGame.messageEffects, "effects"), effect => effect.type == MessageEffectType.HurryUpArrowDown));
			float timer0 = 0, before = 0; int score0 = 0;
			game.Do(() => { timer0 = GameSettings.timer; score0 = GameSettings.score; SetBoard(RunAfterSlide); });

			Func<bool> scored = () => { if (GameSettings.score > score0) return true; before = GameSettings.timer; return false; };
			Drag(4, 0, -1, 0, () => scored());
			game.RunUntil(scored);
			// The clock runs from the grab on; the run of four gives it two seconds.
			game.Do(() =>
			{
				Assert.Equal(13 * GameSettings.majorLevel, GameSettings.score - score0);
				Assert.True(before < timer0);
				Assert.InRange(GameSettings.timer - before, 1.5f, 2f);
				GameFixture.Tap(gameplay, GameplayScreen.helpBtnPosition);
			});
			game.RunUntil(() => GameFixture.Top is HelpScreen);
			game.Do(() => GameFixture.Top.ExitScreen());
			game.RunUntil(() => GameFixture.Top == gameplay);

			game.Do(() => GameSettings.timer = 0.3f);
			game.RunUntil(GameOverShown, 3000);
			game.Do(() =>
			{
				Assert.True(GameSettings.timer < 0);
				TapGameOver((GameOverScreen)GameFixture.Top, "retryBtnPosition");
			});
			// Retry plays again on the same screen, from a new board.
			game.RunUntil(() => !TeakGame.screenManager.ContainsScreen(typeof(GameOverScreen)) && TeakGame.screenManager.ContainsScreen(typeof(GameplayScreen)));
			game.Do(() =>
			{
				Assert.Equal(0, GameSettings.score);
				Assert.Equal(LevelHelper.GetTimeForLevel(1), GameSettings.timer);
			});
		}

		[Fact]
		public void LimitedMoves_NeedsSocialPoints_RunGivesBackItsMove_OutOfMovesEndsTheGame()
		{
			OpenScoreAttack();
			game.Do(() =>
			{
				var menu = GameFixture.Top;
				GameSettings.Global.SocialPoints = 0;
				Select(Items(menu, ModeTitle(GameMode.LimitedMoves)).First());
				Assert.IsType<SocialPlanetMsg>(GameFixture.Top);
				TeakGame.screenManager.RemoveScreen(GameFixture.Top);
				GameSettings.Global.SocialPoints = GameSettings.limitedMoves_socialPoints;
				Select(Items(menu, ModeTitle(GameMode.LimitedMoves)).First());
			});
			var gameplay = InGame();
			int moves0 = 0, left0 = 0, score0 = 0;
			game.Do(() => { moves0 = GameSettings.moves; left0 = GameSettings.movesLeft; score0 = GameSettings.score; SetBoard(RunAfterSlide); });

			Drag(4, 0, -1, 0);
			game.RunUntil(() => GameSettings.score > score0);
			game.Do(() =>
			{
				Assert.Equal(moves0 + 1, GameSettings.moves);
				Assert.Equal(left0, GameSettings.movesLeft);
			});
			game.RunUntil(Quiet);
			game.Do(() => SetBoard(Stuck));

			// Slides that make nothing use the moves up.
			int left = 0;
			game.Do(() => left = GameSettings.movesLeft);
			for (int i = 0; i < left; i++)
			{
				Drag(2, 5, 1, 0);
				game.RunUntil(() => Quiet() || TeakGame.screenManager.ContainsScreen(typeof(GameOverScreen)));
			}
			game.RunUntil(GameOverShown, 3000);
			int score = 0;
			game.Do(() => { score = GameSettings.score; Assert.Equal(0, GameSettings.movesLeft); });
			ContinueShowsScoreInLocalBoard(GameMode.LimitedMoves, score);
		}

		#endregion

		#region Rules

		/// <summary>
		/// A run scores the block's score, plus half of it times the rank of each block past the
		/// fourth (type 0 scores 10: 10, 15, 25, 40). In DirectHit a run of five keeps its fifth
		/// block as a bomb (+1000), of six its sixth as a colour remover (+3000), of seven its
		/// seventh as a cross (+2000).
		/// </summary>
		[Theory]
		[InlineData(4, 10, -1, 0)]
		[InlineData(5, 15, 4, 1000)]
		[InlineData(6, 25, 5, 3000)]
		[InlineData(7, 40, 6, 2000)]
		public void DirectHit_RunOf4To7_ScoresAndMakesItsSpecialBlock(int length, int points, int specialAt, int special)
		{
			var gameplay = Play(GameMode.DirectHit);
			game.RunUntil(Quiet);
			game.Do(() =>
			{
				// Row 4 of the stuck board gets a run of type 0 from column 0.
				SetBoard((x, y) => y == 4 && x < length ? 0 : Stuck4(x, y));
				int score0 = GameSettings.score;
				GameSettings.InCombo = false;
				GameSettings.ComboMultiplier = 1;

				Assert.True(BoardOf(gameplay).FindPattern(false));

				Assert.Equal(points * GameSettings.majorLevel, GameSettings.score - score0);
				for (int x = 0; x < length; x++)
					if (x == specialAt)
						Assert.Equal(special, Blocks.blocks[x][4].FullBlockType);
					else
						Assert.True(Blocks.blocks[x][4].IsEmpty || Blocks.blocks[x][4].Position.Y < 4 * GameSettings.tileSize.Y);
			});
		}

		/// <summary>
		/// A slide counts as a move unless its net shift is a whole row (8) or column (9).
		/// </summary>
		[Theory]
		[InlineData(1, 0, 1)]
		[InlineData(8, 0, 0)]
		[InlineData(0, 9, 0)]
		public void Slide_WholeLineNetShift_IsNoMove(int dx, int dy, int moves)
		{
			Play(GameMode.LimitedMoves);
			int moves0 = 0, left0 = 0;
			game.Do(() => { SetBoard(Stuck); moves0 = GameSettings.moves; left0 = GameSettings.movesLeft; });
			Drag(1, 1, dx, dy);
			game.RunUntil(Quiet);
			game.Do(() =>
			{
				Assert.Equal(moves0 + moves, GameSettings.moves);
				Assert.Equal(left0 - moves, GameSettings.movesLeft);
			});
		}

		/// <summary>
		/// Level points of 1 or more bring the next level and its LevelUpScreen; closing it starts
		/// the new level's points from 0 and renews the clock.
		/// </summary>
		[Fact]
		public void LevelPoints_ReachingOne_LevelUpScreen_RenewsTheTime()
		{
			Play(GameMode.Time);
			int level0 = 0;
			game.Do(() =>
			{
				level0 = GameSettings.currentLevel;
				SetBoard(Stuck);
				GameSettings.timer = 3;
				GameSettings.levelPoints = 1;
				Blocks.ForcePatternCheck = true;
			});
			game.RunUntil(() => GameFixture.Top is LevelUpScreen);
			game.Do(() => Assert.Equal(level0 + 1, GameSettings.currentLevel));
			// Once its tank is full, a press closes it.
			int finger = -1;
			game.RunUntil(() =>
			{
				if (!(GameFixture.Top is LevelUpScreen)) return true;
				if (finger >= 0) { Touch(finger, TouchLocationState.Released, new Vector2(240, 400)); finger = -1; }
				else if (GameFixture.Field<float>(GameFixture.Top, "tankFillAnim") >= 1) Touch(finger = touchId++, TouchLocationState.Pressed, new Vector2(240, 400));
				return false;
			}, 3000);
			game.Do(() =>
			{
				Assert.Equal(0f, GameSettings.levelPoints);
				Assert.Equal(LevelHelper.GetTimeForLevel(GameSettings.currentLevel), GameSettings.timer);
			});
		}

		/// <summary>
		/// A run of six gives LimitedMoves two moves, up to 25 moves, and the timed mode four
		/// seconds, up to 60 seconds.
		/// </summary>
		[Theory]
		[InlineData(GameMode.LimitedMoves, 10, 12)]
		[InlineData(GameMode.LimitedMoves, 24, 25)]
		[InlineData(GameMode.Time, 50, 54)]
		[InlineData(GameMode.Time, 58, 60)]
		public void RunOfSix_AddsMovesOrTime_UpToTheCap(GameMode mode, int before, int after)
		{
			var gameplay = Play(mode);
			game.RunUntil(Quiet);
			game.Do(() =>
			{
				SetBoard((x, y) => y == 4 && x < 6 ? 0 : Stuck4(x, y));
				if (mode == GameMode.LimitedMoves) GameSettings.movesLeft = before; else GameSettings.timer = before;
				Assert.True(BoardOf(gameplay).FindPattern(false));
				Assert.Equal(after, mode == GameMode.LimitedMoves ? GameSettings.movesLeft : GameSettings.timer);
			});
		}

		/// <summary>
		/// The local list keeps the ten best, best first; a game above the best is the new high
		/// score, one below it is not.
		/// </summary>
		[Fact]
		public void LocalScores_BestFirst_TenKept_NewHighscoreOnlyAboveTheBest()
		{
			game.ToMainMenu();
			game.Do(() =>
			{
				var list = GameSettings.Global.LocalScores[(int)GameMode.DirectHit];
				GameSettings.gameMode = GameMode.DirectHit;
				int best = list.Count > 0 ? list[0].score_raw : 0;
				foreach (int score in new[] { 3, 1, 4, 1, 5, 9, 2, 6, 5, 3, 5 })
					GameSettings.stats.SaveStats(TeakGame.screenManager, best + 1000 + score, 1, 1, 1, -1);
				Assert.True(GameSettings.stats.IsNewHighscore == false);
				GameSettings.stats.SaveStats(TeakGame.screenManager, best + 2000, 1, 1, 1, -1);
				Assert.True(GameSettings.stats.IsNewHighscore);

				Assert.Equal(10, list.Count);
				Assert.Equal(new[] { 2000, 1009, 1006, 1005, 1005, 1005, 1004, 1003, 1003, 1002 }.Select(s => best + s), list.Select(e => e.score_raw));
			});
		}

		/// <summary>
		/// The menu button saves the endless board and leaves; after a restart (the save cache
		/// read again from the files) playing the mode again goes on from that board, its score
		/// and its moves.
		/// </summary>
		[Fact]
		public void MenuButton_SavesTheBoard_PlayingAgainRestoresIt()
		{
			var gameplay = Play(GameMode.DirectHit);
			game.RunUntil(Quiet);
			int[] board = null;
			game.Do(() =>
			{
				GameSettings.score = 4321;
				GameSettings.moves = 17;
				board = Blocks.blocks.SelectMany(c => c.Select(b => b.FullBlockType)).ToArray();
				GameFixture.Tap(gameplay, GameplayScreen.menuBtnPosition);
			});
			game.RunUntil(() => GameFixture.Top is ScoreAttackMenuScreen && GameSettings.Global.SaveManager.SavedPuzzlesNeedSave.Count == 0);
			game.Do(() =>
			{
				GameSettings.Global.SaveManager.ClearSavedPuzzleCache();
				GameSettings.Global.SaveManager.LoadGameModeProgress();
			});

			game.Do(() => Select(Items(GameFixture.Top, ModeTitle(GameMode.DirectHit)).First()));
			InGame();
			game.Do(() =>
			{
				Assert.Equal(board, Blocks.blocks.SelectMany(c => c.Select(b => b.FullBlockType)).ToArray());
				Assert.Equal(4321, GameSettings.score);
				Assert.Equal(17, GameSettings.moves);
				GameSettings.Global.SaveManager.RemovePuzzleRequest(GameSettings.Global.ServiceManager.LastServiceID_nonnull + "_" + GameMode.DirectHit);
			});
		}

		/// <summary>Passing 50000 points in DirectHit earns GoldDiggerDirect and shows its banner.</summary>
		[Fact]
		public void DirectHit_Passing50000_ShowsTheGoldDiggerBanner()
		{
			Play(GameMode.DirectHit);
			game.Do(() => { GameSettings.score = 49990; GameSettings.ComboMultiplier = 1; SetBoard(RunAfterSlide); });
			game.RunUntil(() => GameSettings.getScoreString() == "49990");
			Drag(4, 0, -1, 0);
			game.RunUntil(() => GameFixture.Field<List<int>>(ScreenManager.AchievementManager, "announcements").Contains((int)AchievementType.GoldDiggerDirect)
				&& GameFixture.Field<float>(ScreenManager.AchievementManager, "animTime") > 0);
			game.Do(() => Assert.True(ScreenManager.AchievementManager.HasAchievement(AchievementType.GoldDiggerDirect)));
		}

		/// <summary>A random block is always one of the unlocked types, in their odds.</summary>
		[Fact]
		public void RandomBlock_IsAlwaysAnUnlockedType()
		{
			game.ToMainMenu();
			game.Do(() =>
			{
				var data = new BlockTypeData(new Rectangle(0, 0, 88 * 8, 86 * 8));
				for (int i = 0; i < 3; i++)
				{
					data.AddBlockType(i, 10, i, 1, 8, true);
					data.SetBlockChanceFactor(i, 1);
				}
				var unlocked = GameSettings.unlockedBlocks;
				GameSettings.unlockedBlocks = new List<int> { 1, 2 };
				var picks = Enumerable.Range(0, 200).Select(i => data.GetRandomBlock().Type).ToList();
				// A type that reaches its cap after the odds were summed drops out of them.
				data.SetMaxAmount(2, 1);
				data.GetRandomBlock();
				data[2].NrOfBlocksInUse = 1;
				var capped = Enumerable.Range(0, 200).Select(i => data.GetRandomBlock().Type).ToList();
				GameSettings.unlockedBlocks = unlocked;
				Assert.DoesNotContain(0, picks);
				Assert.Contains(1, picks);
				Assert.Contains(2, picks);
				Assert.All(capped, type => Assert.Equal(1, type));
			});
		}

		/// <summary>
		/// Four alike across the wrap seam of a line are a move (sliding the line puts them in a
		/// run), for the boards made for battles as for the others.
		/// </summary>
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void FourAlikeAcrossTheSeam_IsAMove(bool column)
		{
			int[,] board = new int[8, 9];
			for (int x = 0; x < 8; x++)
				for (int y = 0; y < 9; y++)
					board[x, y] = Stuck4(x, y);
			foreach (int i in new[] { -2, -1, 0, 1 })
				if (column) board[5, (i + 9) % 9] = 0; else board[(i + 8) % 8, 5] = 0;
			var detect = typeof(Blocks).GetMethod("DetectAvailiableMoves", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(int[,]) }, null);
			Assert.True((bool)detect.Invoke(null, new object[] { board }));
		}

		/// <summary>The score's share offer lays its three buttons out from edge to edge of its box.</summary>
		[Fact]
		public void ShareScoreOffer_ThreeButtons_SpanTheBox()
		{
			game.ToMainMenu();
			game.Do(() =>
			{
				var msg = new ScoreAttack_ShareScoreMsg(5000, (int)GameMode.DirectHit);
				TeakGame.screenManager.AddScreen(msg);
				var buttons = GameFixture.Field<System.Collections.IList>(msg, "buttons").Cast<object>().ToList();
				float scale = GameFixture.Field<float>(msg, "screenScale"), half = GameFixture.Field<int>(msg, "width") * scale * 0.5f, middle = GameSettings.Global.screenResolution.X * 0.5f;
				Func<object, float> edge = b => GameFixture.Field<Vector2>(b, "btnPos").X + GameFixture.Field<int>(b, "width") * scale * 0.5f;
				Assert.Equal(3, buttons.Count);
				Assert.Equal(middle + half, edge(buttons[2]), 2);
				TeakGame.screenManager.RemoveScreen(msg);
			});
		}

		/// <summary>What a screen stores while the app is tombstoned can be read back.</summary>
		[Fact]
		public void Tombstoning_StoresTheModeOfTheScoreAttackMenu()
		{
			OpenScoreAttack();
			game.Do(() =>
			{
				var menu = new ScoreAttackMenuScreen(GameMode.LimitedMoves);
				menu.applicationIsTombstoning();
				Assert.True(ScreenManagerBase.HasTombstoneVariable("GameMode"));
				Assert.Equal((int)GameMode.LimitedMoves, ScreenManagerBase.GrabTombstoneVariable("GameMode"));
			});
		}

		#endregion
	}
}
