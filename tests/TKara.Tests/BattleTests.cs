using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using SolneRix;
using SolneRix.MinetixGamesServiceReference;
using TKara.PivotMenuSystem;
using Xunit;

namespace TKara.Tests
{
	/// <summary>
	/// Battles and friends: the game's player against a second player on another device (a
	/// GlobalServices client of his own), both on the game server stand-in.
	/// </summary>
	[Collection("game")]
	public class BattleTests
	{
		readonly GameFixture game;
		public BattleTests(GameFixture game) { this.game = game; }

		static GlobalServicesManager Services { get { return GameSettings.Global.GlobalServicesManager; } }
		static int Me { get { return GameSettings.Global.ServiceManager.OnlineUserID; } }
		static int GameId { get { return GameSettings.Global.GameId; } }

		#region Helpers

		/// <summary>The game's player signed in through Google Play (the stand-in's TKARA_PLAYER), on the main menu.</summary>
		void SignIn()
		{
			game.ToMainMenu();
			if (GameSettings.Global.ServiceManager.OnlineUser == null)
			{
				Environment.SetEnvironmentVariable("TKARA_PLAYER", "alice");
				game.Do(() => GameSettings.Global.ServiceManager.TrySignIn(false, false, true));
				game.RunUntil(() => GameSettings.Global.ServiceManager.OnlineUser != null || GameFixture.Top is CommonMsgScreenBase);
				// A first sign-in on a device with offline progress asks whether to copy it: not now.
				if (GameSettings.Global.ServiceManager.OnlineUser == null) game.Do(() => TapButton((CommonMsgScreenBase)GameFixture.Top, "no"));
			}
			Idle();
			game.ToMainMenu();
		}

		void Idle() { game.RunUntil(() => Services.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.none); }

		/// <summary>Waits for the top screen of the type with all its categories loaded.</summary>
		T Opened<T>() where T : PivotMenuScreenBase
		{
			game.RunUntil(() => GameFixture.Top is T top && top.ScreenState == ScreenState.Active && GameFixture.Field<List<PivotCategory>>(top, "categories").All(c => c.ContentLoaded), 1500);
			game.RunUntil(() => Items(GameFixture.Top).All(i => GameFixture.Field<Vector2>(i, "lastDrawPosition").X > -1000));
			return (T)GameFixture.Top;
		}

		static IEnumerable<PivotMenuItem> Items(GameScreenBase screen)
		{
			return GameFixture.Field<List<PivotCategory>>(screen, "categories").SelectMany(c => GameFixture.Field<List<PivotMenuItem>>(c, "menuItems"));
		}

		static PivotMenuItem Item(GameScreenBase screen, string name)
		{
			return Items(screen).First(i => GameFixture.Field<string>(i, "name") == name);
		}

		/// <summary>A tap near the item's lower right corner (the blank placeholder back button covers the upper left of the screen).</summary>
		static void TapItem(GameScreenBase screen, PivotMenuItem item)
		{
			var size = GameFixture.Field<PivotCategory>(item, "motherPivot").MenuItemSize * GameSettings.Global.MenuScale * new Vector2(item.Width, item.Height);
			GameFixture.Tap(screen, GameFixture.Field<Vector2>(item, "lastDrawPosition") + size - new Vector2(5, 5));
		}

		static void TapButton(CommonMsgScreenBase box, string id)
		{
			foreach (var button in GameFixture.Field<System.Collections.IList>(box, "buttons"))
				if (GameFixture.Field<string>(button, "ID_string") == id)
					GameFixture.Tap(box, GameFixture.Field<Vector2>(button, "btnPos"));
		}

		/// <summary>A text with its line breaks (and the box's word wrapping) as single spaces.</summary>
		static string Flat(string text) { return Regex.Replace(text, @"\s+", " "); }

		/// <summary>The battles of one list of the screen, as the list pivot shows them.</summary>
		static List<ChallengesPivotItem> Listed(ChallengesScreen screen, BattlesPivotItemBase.BattleListType list)
		{
			return GameFixture.Field<List<PivotCategory>>(screen, "categories").OfType<ChallengesScreen_ChallengeListPivot>()
				.First(p => p.BattleListType == list).MenuItems.Cast<ChallengesPivotItem>().ToList();
		}

		/// <summary>Social, Battles on the main menu.</summary>
		ChallengesScreen OpenBattles()
		{
			var menu = (PivotMenuScreenBase)GameFixture.Top;
			game.ScrollTo(menu, () => Items(menu).OfType<ChallengesInfoItem>().First());
			game.Do(() => TapItem(menu, Items(menu).OfType<ChallengesInfoItem>().First()));
			var screen = Opened<ChallengesScreen>();
			Idle();
			return screen;
		}

		/// <summary>
		/// Taps the battle's tile (it turns to show its buttons), then the button at the place Draw
		/// gives it. Battle tiles read the screen manager's own input, so these taps go through the
		/// touch panel; the list is scrolled to show the tile first. A button counts only where it
		/// lies on its tile's cells (the placeholder button is larger than the tile's row), and
		/// both taps go where nothing else of the screen takes them (OnlyOn).
		/// </summary>
		void TapBattleButton(ChallengesScreen screen, BattlesPivotItemBase.BattleListType list, int turnId, string button)
		{
			ChallengesPivotItem Tile() => Listed(screen, list).FirstOrDefault(i => i.ItemDataObject.turnID == turnId);
			game.RunUntil(() => Tile() != null);
			Settled(screen);
			game.ScrollTo(screen, Tile);
			var tile = Clear(screen, Tile, () => Cells(Tile()));
			TouchTap(() => tile);
			game.RunUntil(() => GameFixture.Field<bool>(Tile(), "isSelected") && !GameFixture.Field<bool>(Tile(), "isRotating"));
			for (int i = 0; i < 3; i++) game.Do(() => { });
			Rectangle Button()
			{
				var texture = (Rectangle)typeof(BattlesPivotItemBase).GetField(button == "playBtnPos" ? "puzzleList_PlayTexture" : "puzzleList_RemoveTexture", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
				return Centered(GameFixture.Field<Vector2>(Tile(), button), new Vector2(texture.Width, texture.Height) * GameSettings.Global.MenuScale);
			}
			var at = Clear(screen, Tile, () => Rectangle.Intersect(Button(), Cells(Tile())));
			TouchTap(() => at);
		}

		/// <summary>
		/// Waits for the screen's lists to keep their sizes for some frames: a battle list's width
		/// runs for a second to its new size after its items change, moving the lists after it.
		/// </summary>
		void Settled(PivotMenuScreenBase screen)
		{
			string last = null;
			int same = 0;
			game.RunUntil(() =>
			{
				string widths = string.Join(" ", GameFixture.Field<List<PivotCategory>>(screen, "categories").Select(c => c.Width));
				same = widths == last ? same + 1 : 0;
				last = widths;
				return same >= 5;
			});
		}

		static Rectangle Centered(Vector2 center, Vector2 size)
		{
			return new Rectangle((int)(center.X - size.X * 0.5f), (int)(center.Y - size.Y * 0.5f), (int)size.X, (int)size.Y);
		}

		/// <summary>Where a tile takes a tap, as PivotMenuItem.HandleInput tests it: its cells at its last draw position.</summary>
		static Rectangle Cells(PivotMenuItem item)
		{
			var at = GameFixture.Field<Vector2>(item, "lastDrawPosition");
			var cell = GameFixture.Field<PivotCategory>(item, "motherPivot").MenuItemSize * GameSettings.Global.MenuScale;
			return new Rectangle((int)at.X, (int)at.Y, item.Width * (int)cell.X, item.Height * (int)cell.Y);
		}

		/// <summary>The star of a friend's tile, as ThinPivotItem.HandleInput tests it: its icon centred on bibPos.</summary>
		static Rectangle StarArea(ThinPivotItem item)
		{
			var icon = GameFixture.Field<Rectangle?>(item, "sourceRectangle").Value;
			return Centered(GameFixture.Field<Vector2>(item, "bibPos"), new Vector2(icon.Width, icon.Height) * GameSettings.Global.MenuScale);
		}

		/// <summary>
		/// The places of the screen that take a tap: the back button, the screen manager's profile
		/// button while it shows (as ClickedOnProfile tests it), and each tile's cells and star.
		/// The blank placeholder buttons, stars and tile pictures are larger than the real ones and
		/// reach over their neighbours.
		/// </summary>
		static IEnumerable<(PivotMenuItem item, Rectangle area)> TouchAreas(PivotMenuScreenBase screen)
		{
			yield return (null, GameFixture.Field<Rectangle>(screen, "backBtn_touch_Rectangle"));
			var manager = TeakGame.screenManager;
			if (GameFixture.Field<float>(manager, "profileInfoAnimTime") == 0)
			{
				var picture = GameFixture.Field<Rectangle>(manager, "profilePicSize");
				int width = GameFixture.Field<int>(manager, "profileBtnWidth");
				yield return (null, new Rectangle((int)(picture.X - ((width - picture.Width) + width * 0.25f)), (int)(picture.Y - picture.Height * 0.25f), (int)(width * 1.5f), (int)(picture.Height * 1.5f)));
			}
			foreach (var item in Items(screen))
			{
				yield return (item, Cells(item));
				if (item is ThinPivotItem thin && GameFixture.Field<EventHandler<EventArgs>>(thin, "ButtonInButtonSelected") != null && GameFixture.Field<Rectangle?>(thin, "sourceRectangle") != null)
					yield return (item, StarArea(thin));
			}
		}

		/// <summary>A point of the area, on the screen, that no place of the screen but the item's own takes; null if there is none.</summary>
		static Vector2? OnlyOn(PivotMenuScreenBase screen, PivotMenuItem item, Rectangle area)
		{
			var others = TouchAreas(screen).Where(a => a.item != item).Select(a => a.area).ToList();
			area = Rectangle.Intersect(area, new Rectangle(0, 0, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y));
			for (int y = area.Top + 3; y <= area.Bottom - 3; y += 2)
				for (int x = area.Left + 3; x <= area.Right - 3; x += 2)
					if (!others.Any(r => x >= r.Left - 1 && x <= r.Right + 1 && y >= r.Top - 1 && y <= r.Bottom + 1)) return new Vector2(x, y);
			return null;
		}

		/// <summary>
		/// A point of the item's area that a tap reaches the item alone at (OnlyOn); while there
		/// is none, the menu is scrolled (as ScrollTo scrolls it) to bring the item to the middle
		/// of the screen, away from the back and profile buttons in its corners.
		/// </summary>
		Vector2 Clear(PivotMenuScreenBase screen, Func<PivotMenuItem> item, Func<Rectangle> area)
		{
			Vector2? at = null;
			game.RunUntil(() =>
			{
				if (screen.TransitionPosition == 0 && (at = OnlyOn(screen, item(), area())) != null) return true;
				var resolution = GameSettings.Global.screenResolution;
				var off = Cells(item()).Center.ToVector2() - new Vector2(resolution.X, resolution.Y) * 0.5f;
				off *= screen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Horizontal ? Vector2.UnitX : Vector2.UnitY;
				foreach (var name in new[] { "scrollPosition", "wantedScrollPosition" })
				{
					var field = typeof(PivotMenuScreenBase).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
					field.SetValue(screen, (Vector2)field.GetValue(screen) + off);
				}
				return false;
			}, 60);
			return at.Value;
		}

		/// <summary>A finger put down and lifted at the point, through the touch panel.</summary>
		void TouchTap(Func<Vector2> at)
		{
			int id = touchId++;
			Vector2 position = Vector2.Zero;
			game.Do(() => Touch(id, TouchLocationState.Pressed, position = at()));
			game.Do(() => { });
			game.Do(() => Touch(id, TouchLocationState.Released, position));
			game.Do(() => { });
		}

		/// <summary>Text typed into the next dialog of the dialog stand-in, which reads it from standard input.</summary>
		static void Type(string lines) { Console.SetIn(new StringReader(lines)); }

		/// <summary>What the game prints on its console (intents, toasts) while it is open.</summary>
		sealed class ConsoleLog : StringWriter
		{
			readonly TextWriter shown = Console.Out;
			public ConsoleLog() { Console.SetOut(TextWriter.Synchronized(this)); }
			public override void Write(char value) { base.Write(value); shown.Write(value); }
			public override void Write(string value) { base.Write(value); shown.Write(value); }
			protected override void Dispose(bool disposing) { Console.SetOut(shown); base.Dispose(disposing); }
		}

		/// <summary>The other player, on his own device: a GlobalServices client signed in by his Google Play id.</summary>
		class Device
		{
			readonly GameFixture game;
			public readonly GlobalServices Services = new GlobalServices();
			public UserData User;
			public Device(GameFixture game, string name)
			{
				this.game = game;
				Services.GetUserCompletedEvent += (s, e) => User = e.userData;
				Services.GetUser(name, "g" + name, UserServiceEnum.GooglePlay, GameId);
				game.RunUntil(() => User != null);
			}

			public TurnInfo Join(string passcode)
			{
				TurnInfo joined = null;
				TurnInfoEventHandler done = (s, e) => joined = e.turnInfo;
				Services.Turn_JoinPasscodeGameCompletedEvent += done;
				Services.Turn_JoinPasscodeGame(User.UserID, User.UserKey, passcode, GameId);
				game.RunUntil(() => joined != null);
				Services.Turn_JoinPasscodeGameCompletedEvent -= done;
				return joined;
			}

			/// <summary>A game he opens: against the given players (user ids), or with a free place and a code.</summary>
			public TurnInvite NewGame(params int[] opponents)
			{
				TurnInvite invite = null;
				Turn_NewGameCompletedEventHandler done = (s, e) => invite = e.turnInvite;
				Services.Turn_NewGameCompletedEvent += done;
				Services.Turn_NewGame(null, UserServiceEnum.MI, new[] { User.UserID }.Concat(opponents).ToArray(), User.UserKey, null, null, UserServiceEnum.MI, opponents.Length == 0 ? 1 : 0, "1", GameId);
				game.RunUntil(() => invite != null);
				Services.Turn_NewGameCompletedEvent -= done;
				return invite;
			}

			public TurnData GetGame(int turnId)
			{
				TurnData data = null;
				Turn_GetGameCompletedEventHandler done = (s, e) => data = e.turnData;
				Services.Turn_GetGameCompletedEvent += done;
				Services.Turn_GetGame(User.UserID, User.UserKey, GameId, turnId, false, false, UserServiceEnum.GooglePlay);
				game.RunUntil(() => data != null);
				Services.Turn_GetGameCompletedEvent -= done;
				return data;
			}

			public Turn_PlayedCompletedEventArgs Played(int turnId, int[] scores, int[] userIds, int round, bool finish, int nextUp, string data)
			{
				Turn_PlayedCompletedEventArgs played = null;
				Turn_PlayedCompletedEventHandler done = (s, e) => played = e;
				Services.Turn_PlayedCompletedEvent += done;
				Services.Turn_Played(null, UserServiceEnum.GooglePlay, User.UserID, User.UserKey, GameId, turnId, scores, userIds, round, finish, nextUp, data);
				game.RunUntil(() => played != null);
				Services.Turn_PlayedCompletedEvent -= done;
				return played;
			}

			public void Remove(int turnId)
			{
				BoolEventArgs removed = null;
				BoolEventHandler done = (s, e) => removed = e;
				Services.Turn_RemoveGameCompletedEvent += done;
				Services.Turn_RemoveGame(User.UserID, User.UserKey, GameId, turnId);
				game.RunUntil(() => removed != null);
				Services.Turn_RemoveGameCompletedEvent -= done;
			}
		}

		/// <summary>The lists fetched again, as the battle screen's timer does.</summary>
		void Refresh()
		{
			Idle();
			game.Do(() => Services.GlobalServices_Turn_GetGames(true, false));
			Idle();
		}

		#endregion

		#region Helpers (board)

		static int touchId = 800;

		static void Touch(int id, TouchLocationState state, Vector2 position)
		{
			typeof(TouchPanel).GetMethod("AddEvent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null,
				new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null).Invoke(null, new object[] { id, state, position });
		}

		static Vector2 CellCenter(int x, int y)
		{
			return (GameSettings.PuzzlePosition + new Vector2(x + 0.5f, y + 0.5f) * new Vector2(GameSettings.tileSize.X, GameSettings.tileSize.Y)) * GameSettings.Global.Scale;
		}

		/// <summary>A finger put on the cell, moved one tile left and lifted: a slide of its row.</summary>
		void SlideLeft(int x, int y)
		{
			int id = touchId++;
			game.Do(() => Touch(id, TouchLocationState.Pressed, CellCenter(x, y)));
			for (int i = 1; i <= 3; i++)
			{
				float part = i / 3f;
				game.Do(() => Touch(id, TouchLocationState.Moved, Vector2.Lerp(CellCenter(x, y), CellCenter(x - 1, y), part)));
			}
			game.Do(() => Touch(id, TouchLocationState.Released, CellCenter(x - 1, y)));
		}

		/// <summary>
		/// A board with no run ((x + 3y) mod 5) but type 4 in column 3 rows 1-3 and in column 4
		/// row 0: sliding row 0 one tile left makes a run of four (a battle is played in DirectHit,
		/// where only a slide that makes a run stays).
		/// </summary>
		static void SetRunAfterSlide()
		{
			for (int x = 0; x < GameSettings.nrOfBlocks.X; x++)
				for (int y = 0; y < GameSettings.nrOfBlocks.Y; y++)
					Blocks.blocks[x][y].ChangeBlockType((x == 3 && y >= 1 && y <= 3) || (x == 4 && y == 0) ? 4 : (x + 3 * y) % 5);
		}

		static int[] Board(int[,] blocks) { return blocks.Cast<int>().ToArray(); }

		static int[] Board(Block[][] blocks)
		{
			var board = new int[blocks.Length, blocks[0].Length];
			for (int x = 0; x < blocks.Length; x++)
				for (int y = 0; y < blocks[x].Length; y++) board[x, y] = blocks[x][y].FullBlockType;
			return Board(board);
		}

		#endregion

		/// <summary>
		/// Social, Battles, New battle: the friends screen's contact entry asks for an e-mail
		/// address through the dialog; a malformed one is refused and asked again; Create makes
		/// the battle with a free place (Turn_NewGame), the code goes out by e-mail and the battle
		/// waits in "their turn" with its code.
		/// </summary>
		[Fact]
		public void NewBattle_ByEmail_MalformedRefused_CodeMailed_WaitsInTheirTurn()
		{
			SignIn();
			var battles = OpenBattles();
			game.Do(() => TapItem(battles, Item(battles, StringsBase.Get("battle_newbattle"))));
			var friends = Opened<FriendsScreen>();
			TurnInvite invite = null;
			Turn_NewGameCompletedEventHandler created = (s, e) => invite = e.turnInvite;
			var stdin = Console.In;
			using (var log = new ConsoleLog())
			{
				try
				{
					Services.GlobalServices.Turn_NewGameCompletedEvent += created;
					Type("bob@nowhere\n1\nbob@example.org\n1\n");
					game.Do(() => TapItem(friends, Item(friends, StringsBase.Get("battle_contact"))));
					var create = Opened<NewChallengeScreen>();
					Assert.Equal("bob@example.org", create.selectedFriend.DisplayName);
					game.Do(() => TapItem(create, Item(create, StringsBase.Get("battle_create"))));
					game.RunUntil(() => invite != null);
				}
				finally
				{
					Services.GlobalServices.Turn_NewGameCompletedEvent -= created;
					Console.SetIn(stdin);
				}
				game.RunUntil(() => GameFixture.Top == battles && Listed(battles, BattlesPivotItemBase.BattleListType.theirTurn).Any(i => i.ItemDataObject.turnID == invite.turnid));

				Assert.Contains("[Toast] " + StringsBase.Get("user_invalidemail"), log.ToString());
				string mail = log.ToString().Split("[Android] StartActivity").Last();
				Assert.Contains("android.intent.action.SEND", mail);
				Assert.Contains("EMAIL=bob@example.org", mail);
				Assert.Contains(invite.passcode, mail);
			}
			Assert.Equal(invite.passcode, Listed(battles, BattlesPivotItemBase.BattleListType.theirTurn).First(i => i.ItemDataObject.turnID == invite.turnid).ItemDataObject.passcode);
		}

		/// <summary>
		/// Enter battle code: a code of a battle with a free place joins it and opens its board; a
		/// code nobody has, the code of a battle joined already and the code of one's own battle
		/// give their messages.
		/// </summary>
		[Theory]
		[InlineData("free", null)]
		[InlineData("wrong", "battle_codenotfound")]
		[InlineData("joined", "battle_alreadyjoined")]
		[InlineData("own", "battle_joinowngame")]
		public void EnterBattleCode(string code, string message)
		{
			SignIn();
			var bob = new Device(game, "bob");
			TurnInvite invite = code == "own" ? NewBattle() : bob.NewGame();
			if (code == "joined")
			{
				game.Do(() => Services.GlobalServices_Turn_JoinPasscodeGame(invite.passcode));
				Idle();
			}
			var battles = OpenBattles();
			var stdin = Console.In;
			try
			{
				// The server makes its codes without 0 and O.
				Type((code == "wrong" ? "WRONG0" : invite.passcode) + "\n1\n");
				game.Do(() => TapItem(battles, Item(battles, StringsBase.Get("battle_enterbattlecode"))));
				if (message == null)
					game.RunUntil(() => TeakGame.screenManager.GetScreens().OfType<GameplayScreen>().Any(), 1500);
				else
					game.RunUntil(() => GameFixture.Top is CommonMsgScreenBase);
			}
			finally { Console.SetIn(stdin); }

			// Every end of a join lets the code entry's handler go.
			Assert.Null(GameFixture.Field<TurnInfoEventHandler>(Services, "GlobalServices_Turn_JoinPasscodeGameCompletedEH"));
			if (message == null)
			{
				// The battle's board, waiting for bob's turn under its panel (and the help of its blocks).
				game.RunUntil(() => TeakGame.screenManager.GetScreens().OfType<PauseMenuScreen>().Any(p => p.TransitionPosition == 0) && Services.Turn_CurrentData?.turnInfo.turnID == invite.turnid, 1500);
				for (int i = 0; i < 10; i++) game.Do(() => { });
				Assert.Equal(invite.turnid, GameSettings.multiplayer_ID);
				Assert.Equal(bob.User.UserID, Services.Turn_CurrentData.turnInfo.nextupUserID);
			}
			else
				Assert.Equal(Flat(StringsBase.Get(message)), Flat(GameFixture.Field<string>(GameFixture.Top, "message")));
			game.ToMainMenu();
		}

		/// <summary>A battle made through the game's GlobalServicesManager, with a free place and its code sent to the contact.</summary>
		TurnInvite NewBattle(string contact = "bob@example.org")
		{
			TurnInvite invite = null;
			Turn_NewGameCompletedEventHandler created = (s, e) => invite = e.turnInvite;
			Services.GlobalServices.Turn_NewGameCompletedEvent += created;
			game.Do(() => Services.GlobalServices_Turn_NewGame(null, null, contact, UserServiceEnum.Mexond, 1, ((int)GameMode.DirectHit).ToString()));
			game.RunUntil(() => invite != null);
			Services.GlobalServices.Turn_NewGameCompletedEvent -= created;
			Idle();
			return invite;
		}

		/// <summary>
		/// A battle between two players: a new game with a free place, its code sent by SMS, bob
		/// joins it by the code; my turn, played from the "my turn" list in GameplayScreen: the
		/// board is the server's game, the last move of the turn sends the board and hands the
		/// turn to bob; bob is trapped in his turn and the battle ends: mine is the crown and the
		/// social points.
		/// </summary>
		[Fact]
		public void Battle_JoinedByCode_MyTurnPlayedInTheGame_OpponentTrapped_IWinTheCrownAndPoints()
		{
			SignIn();
			var bob = new Device(game, "bob");
			TurnInvite invite;
			using (var log = new ConsoleLog())
			{
				// The code goes out by SMS to a phone number.
				invite = NewBattle("+46 70-123 45 67");
				string sms = log.ToString().Split("[Android] StartActivity").Last();
				Assert.Contains("android.intent.action.SENDTO smsto:+46 70-123 45 67", sms);
				Assert.Contains(invite.passcode, sms);
			}
			Assert.Equal(invite.turnid, bob.Join(invite.passcode).turnID);

			var battles = OpenBattles();
			TapBattleButton(battles, BattlesPivotItemBase.BattleListType.myTurn, invite.turnid, "playBtnPos");
			GameplayScreen gameplay = null;
			game.RunUntil(() => (gameplay = TeakGame.screenManager.GetScreens().OfType<GameplayScreen>().FirstOrDefault()) != null && GameFixture.Field<bool>(gameplay, "turn_hasRecievedData"), 2000);
			GlobalServicesManager.DecodedTurnData data = null;
			game.Do(() =>
			{
				data = Services.Turn_CurrentData_decoded;
				Assert.Equal(invite.turnid, Services.Turn_CurrentData.turnInfo.turnID);
				Assert.Equal(Board(data.Blocks), Board(Blocks.blocks));
				Assert.Equal(Me, Services.Turn_CurrentData.turnInfo.nextupUserID);
			});
			// The turn's help and the battle's pause panel: Play.
			game.RunUntil(() => GameFixture.Top is PauseMenuScreen || GameFixture.Top is SpecialBlockHelpScreen);
			game.Do(() => { if (GameFixture.Top is SpecialBlockHelpScreen help) help.ExitScreen(); });
			game.RunUntil(() => GameFixture.Top is PauseMenuScreen pause && GameFixture.Field<Vector2>(pause, "resetButtonPos") != Vector2.Zero);
			// A turn read without its bonus array: the panel still sums the scores and draws a
			// finished match.
			game.Do(() =>
			{
				var bonus = data.SBonus;
				data.SBonus = null;
				data.Completed = true;
				var pause = GameFixture.Top;
				try
				{
					pause.Update(0.03f, false, false);
					try { pause.Draw(0.03f); } catch { pause.ScreenManager.SpriteBatch.End(); throw; }
				}
				finally { data.SBonus = bonus; data.Completed = false; }
			});
			game.Do(() =>
			{
				var pause = GameFixture.Top;
				var button = GameFixture.Field<Microsoft.Xna.Framework.Graphics.Texture2D>(pause, "btnTexture");
				GameFixture.Tap(pause, GameFixture.Field<Vector2>(pause, "resetButtonPos") + new Vector2(button.Width, button.Height) * GameSettings.Global.Scale * 0.5f);
			});
			game.RunUntil(() => GameFixture.Top == gameplay && gameplay.TransitionPosition == 0);

			// The turn's last move.
			game.Do(() => { GameSettings.moves = data.MovesMax - 1; SetRunAfterSlide(); });
			SlideLeft(4, 0);
			game.RunUntil(() => GameSettings.moves == data.MovesMax);
			game.RunUntil(() => Services.Turn_CurrentData.turnInfo.nextupUserID != Me && Services.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.none);
			var atBob = bob.GetGame(invite.turnid);
			Assert.Equal(bob.User.UserID, atBob.turnInfo.nextupUserID);
			game.ToMainMenu();

			// Bob's turn, from what was sent: the next board, my score; he is trapped and ends the battle.
			int myScore = 0;
			game.Do(() =>
			{
				Services.Turn_LoadValuesFromDataString(atBob.data, atBob.dataindex, invite.turnid);
				data = Services.Turn_CurrentData_decoded;
				Assert.Equal(Me, data.FirstPlayerUserId);
				Assert.Equal(0, data.Moves);
				myScore = (int)data.Score[0];
				data.Completed = true;
				data.Lives[1] = -1;
				data.SBonus[0] = 1000;
			});
			var end = bob.Played(invite.turnid, new[] { myScore + 1000, 0 }, atBob.turnInfo.playerIDs, atBob.turnInfo.currentround, true, Me, Services.Turn_WriteValuesToDataString(data));
			Assert.True(end.isCompleted);
			Assert.False(end.isWinner);

			battles = OpenBattles();
			game.RunUntil(() => Listed(battles, BattlesPivotItemBase.BattleListType.completed).Any(i => i.ItemDataObject.turnID == invite.turnid));
			var won = Listed(battles, BattlesPivotItemBase.BattleListType.completed).First(i => i.ItemDataObject.turnID == invite.turnid);
			Assert.True(won.ItemDataObject.isWinner);
			Assert.Equal(GameSettings.Global.SocialPointsAmount[(int)GameSettings.SharedItem.SocialPointsType.winbattleagainstnewopponent].ToString(), GameFixture.Field<string>(won, "sp_string"));
		}

		/// <summary>
		/// New battle with a friend picked from the friends screen: a favourite who plays the game
		/// gets the battle straight away (no code, my turn first); a Google Play player who has not
		/// played yet is not notified, and the chat is offered.
		/// </summary>
		[Theory]
		[InlineData("carl", true)]
		[InlineData("dora", false)]
		public void NewBattle_WithAFriendPicked(string name, bool favourite)
		{
			var list = favourite ? FriendsPivot.FriendType.Favorit : FriendsPivot.FriendType.PlatformService;
			SignIn();
			Device friend = null;
			if (list == FriendsPivot.FriendType.Favorit)
			{
				friend = new Device(game, name);
				game.Do(() => Services.GlobalServices_AddFriend("g" + name, name, UserServiceEnum.googleService));
				Idle();
			}
			Environment.SetEnvironmentVariable("TKARA_FRIENDS", name);
			var battles = OpenBattles();
			game.Do(() => TapItem(battles, Item(battles, StringsBase.Get("battle_newbattle"))));
			var friends = Opened<FriendsScreen>();
			ThinPivotItem Tile() => GameFixture.Field<List<PivotCategory>>(friends, "categories").OfType<FriendsPivot>().Where(p => GameFixture.Field<FriendsPivot.FriendType>(p, "friendType") == list)
				.SelectMany(p => GameFixture.Field<List<PivotMenuItem>>(p, "menuItems")).OfType<ThinPivotItem>().FirstOrDefault(i => ((ServiceManagerBase.OnlineFriend)i.Object).PlayID == "g" + name);
			game.RunUntil(() => Tile() != null);
			game.ScrollTo(friends, Tile);
			// The tile's name, left of its star.
			game.Do(() => GameFixture.Tap(friends, GameFixture.Field<Vector2>(Tile(), "lastDrawPosition") + new Vector2(60, GameFixture.Field<PivotCategory>(Tile(), "motherPivot").MenuItemSize.Y - 10) * GameSettings.Global.MenuScale));
			var create = Opened<NewChallengeScreen>();
			Assert.Equal("g" + name, create.selectedFriend.PlayID);

			TurnInvite invite = null;
			Turn_NewGameCompletedEventHandler created = (s, e) => invite = e.turnInvite;
			Services.GlobalServices.Turn_NewGameCompletedEvent += created;
			using (var log = new ConsoleLog())
			{
				game.Do(() => TapItem(create, Item(create, StringsBase.Get("battle_create"))));
				game.RunUntil(() => invite != null);
				Services.GlobalServices.Turn_NewGameCompletedEvent -= created;
				if (friend != null)
				{
					Assert.Null(invite.passcode);
					game.RunUntil(() => GameFixture.Top == battles && Listed(battles, BattlesPivotItemBase.BattleListType.myTurn).Any(i => i.ItemDataObject.turnID == invite.turnid));
					Assert.Equal(new[] { Me, friend.User.UserID }, Listed(battles, BattlesPivotItemBase.BattleListType.myTurn).First(i => i.ItemDataObject.turnID == invite.turnid).ItemDataObject.playerIDs);
				}
				else
				{
					Assert.Equal("nomuser" + "g" + name, invite.error);
					game.RunUntil(() => GameFixture.Top is CommonMsgScreenBase box && GameFixture.Field<string>(box, "title") == StringsBase.Get("battle_battlecreated"));
					game.Do(() => TapButton((CommonMsgScreenBase)GameFixture.Top, "openchat"));
					game.RunUntil(() => log.ToString().Contains("android.intent.action.VIEW https://hangouts.google.com/"));
				}
			}
		}

		/// <summary>Remove on a finished battle's tile: the battle leaves the list, on the server too.</summary>
		[Fact]
		public void RemoveFinishedBattle()
		{
			SignIn();
			var bob = new Device(game, "bob");
			var invite = bob.NewGame(Me);
			bob.Remove(invite.turnid);

			var battles = OpenBattles();
			TapBattleButton(battles, BattlesPivotItemBase.BattleListType.completed, invite.turnid, "removeBtnPos");
			game.RunUntil(() => !Listed(battles, BattlesPivotItemBase.BattleListType.completed).Any(i => i.ItemDataObject.turnID == invite.turnid));
			Refresh();
			Assert.DoesNotContain(Services.Turn_Completed, t => t.turnID == invite.turnid);
		}

		/// <summary>The board of a turn written as the game sends it and read back as the game reads it.</summary>
		[Fact]
		public void TurnData_WrittenAndReadBack()
		{
			game.ToMainMenu();
			var sent = new GlobalServicesManager.DecodedTurnData
			{
				FirstPlayerUserId = 7, Completed = true, Moves = 12, MovesMax = 30, Score = new ulong[] { 4200, 5100000000 },
				Blocks = new int[8, 9], Locks = new[] { new Point(1, 2), new Point(7, 8) }, Killers = new[] { new[] { 3, 4, 5 } },
				Lives = new[] { 2, -1 }, SBonus = new[] { 1000, 0 }
			};
			for (int x = 0; x < 8; x++)
				for (int y = 0; y < 9; y++) sent.Blocks[x, y] = (x * 9 + y) % 31;
			game.Do(() =>
			{
				string text = Services.Turn_WriteValuesToDataString(sent);
				Services.Turn_LoadValuesFromDataString(text, 3, 99);
				var read = Services.Turn_CurrentData_decoded;
				Assert.Equal(new object[] { 3, 99, false, 7, true, 12, 30 }, new object[] { read.dataindex, read.turnid, read.isLoading, read.FirstPlayerUserId, read.Completed, read.Moves, read.MovesMax });
				Assert.Equal(sent.Score, read.Score);
				Assert.Equal(Board(sent.Blocks), Board(read.Blocks));
				Assert.Equal(sent.Locks, read.Locks);
				Assert.Equal(sent.Killers, read.Killers);
				Assert.Equal(sent.Lives, read.Lives);
				Assert.Equal(sent.SBonus, read.SBonus);
			});
		}

		/// <summary>
		/// New battle, My friends lists the Google Play players the stand-in offers; one's star adds
		/// him to the favourites (AddFriend), his star there removes him after the question
		/// (RemoveFriendServiceId), on the server too.
		/// </summary>
		[Fact]
		public void Favourite_AddedFromGooglePlayPlayers_RemovedAfterTheQuestion()
		{
			SignIn();
			var erin = new Device(game, "erin");
			Environment.SetEnvironmentVariable("TKARA_FRIENDS", "erin");
			var battles = OpenBattles();
			game.Do(() => TapItem(battles, Item(battles, StringsBase.Get("battle_newbattle"))));
			var friends = Opened<FriendsScreen>();
			FriendsPivot Pivot(FriendsPivot.FriendType type) => GameFixture.Field<List<PivotCategory>>(friends, "categories").OfType<FriendsPivot>().First(p => GameFixture.Field<FriendsPivot.FriendType>(p, "friendType") == type);
			ThinPivotItem Erin(FriendsPivot.FriendType type) => GameFixture.Field<List<PivotMenuItem>>(Pivot(type), "menuItems").OfType<ThinPivotItem>().FirstOrDefault(i => ((ServiceManagerBase.OnlineFriend)i.Object).PlayID == "gerin");
			void Star(FriendsPivot.FriendType type)
			{
				game.RunUntil(() => Erin(type) != null);
				Settled(friends);
				game.ScrollTo(friends, () => Erin(type));
				// The blank placeholder star is larger than the tile and reaches over the next one.
				var at = Clear(friends, () => Erin(type), () => StarArea(Erin(type)));
				game.Do(() => GameFixture.Tap(friends, at));
			}

			Star(FriendsPivot.FriendType.PlatformService);
			game.RunUntil(() => Erin(FriendsPivot.FriendType.Favorit) != null, 600);
			Assert.Equal(erin.User.UserID, ((ServiceManagerBase.OnlineFriend)Erin(FriendsPivot.FriendType.Favorit).Object).UserID);

			Star(FriendsPivot.FriendType.Favorit);
			game.RunUntil(() => GameFixture.Top is CommonMsgScreenBase);
			game.Do(() => TapButton((CommonMsgScreenBase)GameFixture.Top, "ok"));
			game.RunUntil(() => Erin(FriendsPivot.FriendType.Favorit) == null && !GameSettings.Global.ServiceManager.OnlineFriends.Any(f => f.UserID == erin.User.UserID));

			game.ToMainMenu();
			game.Do(() => Services.GlobalServices_GetFriends());
			Idle();
			Assert.DoesNotContain(GameSettings.Global.ServiceManager.OnlineFriends, f => f.UserID == erin.User.UserID);
		}
	}
}
