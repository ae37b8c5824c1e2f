using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using SharedClasses;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TKara.Tests
{
	/// <summary>
	/// The game started as stubs/Program.cs starts it (MainActivity's OnCreate runs the game loop),
	/// on a thread of its own. Tests run their steps inside the loop's Update through
	/// Application.SynchronizationContext, as the Android code posts its work.
	/// </summary>
	public sealed class GameFixture : IDisposable
	{
		readonly Thread thread;
		public MainActivity Activity;
		public TeakGame Game;

		public GameFixture()
		{
			// A fresh install: the game's saves and preferences go to a folder of this run's own.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tkara-data-" + Environment.ProcessId));
			GameServer.Start();
			Activity = new MainActivity();
			thread = new Thread(() => Activity.PerformCreate(null)) { IsBackground = true };
			thread.Start();
			for (int i = 0; i < 600 && !Android.App.GameThreadContext.LoopRunning; i++)
				Thread.Sleep(50);
			Game = (TeakGame)TeakGame.Current;
		}

		/// <summary>The screens that were on top, in order, while the game started.</summary>
		public readonly System.Collections.Generic.List<Type> StartScreens = new System.Collections.Generic.List<Type>();

		/// <summary>
		/// The start job, once: frames pass through the logo splash to the title screen, whose
		/// continue button is tapped, until the main menu is on top.
		/// </summary>
		public void EnsureStarted()
		{
			if (StartScreens.Count > 0) return;
			RunUntil(() =>
			{
				var top = Top;
				if (top != null && (StartScreens.Count == 0 || StartScreens[StartScreens.Count - 1] != top.GetType())) StartScreens.Add(top.GetType());
				return top is IntroScreen intro && Field<Microsoft.Xna.Framework.Rectangle>(intro, "pressRectangle") != Microsoft.Xna.Framework.Rectangle.Empty;
			});
			Do(() => Tap(Top, Field<Microsoft.Xna.Framework.Rectangle>(Top, "pressRectangle").Center.ToVector2()));
			RunUntil(() => Top is MainMenuScreen);
			StartScreens.Add(typeof(MainMenuScreen));
		}

		/// <summary>Started, with every screen above the main menu taken off.</summary>
		public void ToMainMenu()
		{
			EnsureStarted();
			Do(() =>
			{
				foreach (var screen in TeakGame.screenManager.GetScreens())
					if (!(screen is MainMenuScreen)) TeakGame.screenManager.RemoveScreen(screen);
			});
			RunUntil(() => Top is MainMenuScreen);
		}

		/// <summary>Runs the action in the game's next Update and waits for it.</summary>
		public void Do(Action action)
		{
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim())
			{
				Android.App.Application.SynchronizationContext.Post(_ =>
				{
					try { action(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } finally { done.Set(); }
				}, null);
				Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the game loop did not run the step");
			}
			error?.Throw();
		}

		/// <summary>Lets frames pass until the condition holds; fails after maxFrames.</summary>
		public void RunUntil(Func<bool> condition, int maxFrames = 900)
		{
			bool met = false;
			for (int i = 0; i < maxFrames && !met; i++)
				Do(() => met = condition());
			Assert.True(met, "not reached after " + maxFrames + " frames; top screen: " + Top + (Top is CommonMsgScreenBase box ? " \"" + Field<string>(box, "title") + ": " + Field<string>(box, "message") + "\"" : ""));
		}

		/// <summary>
		/// The pivot screen scrolled (as a swipe would) to the start of the item's category, until
		/// it is fully in and the whole item shows on the screen (or, for an item larger than the
		/// screen, its start).
		/// </summary>
		internal void ScrollTo(SharedClasses.PivotMenuSystem.PivotMenuScreenBase screen, Func<SharedClasses.PivotMenuSystem.PivotMenuItem> item)
		{
			int scrolledFrames = 0;
			RunUntil(() =>
			{
				var at = Field<Microsoft.Xna.Framework.Vector2>(item(), "lastDrawPosition");
				var pivot = Field<SharedClasses.PivotMenuSystem.PivotCategory>(item(), "motherPivot");
				var size = pivot.MenuItemSize * GameSettings.Global.MenuScale * new Microsoft.Xna.Framework.Vector2(item().Width, item().Height);
				var screenSize = GameSettings.Global.screenResolution;
				if (screen.TransitionPosition == 0 && at.X >= 0 && at.Y >= 0 && (at.X + size.X <= screenSize.X && at.Y + size.Y <= screenSize.Y || scrolledFrames++ > 30)) return true;
				var categories = Field<System.Collections.Generic.List<SharedClasses.PivotMenuSystem.PivotCategory>>(screen, "categories");
				float start = System.Linq.Enumerable.Sum(System.Linq.Enumerable.TakeWhile(categories, c => c != pivot), c => c.Width + Field<float>(screen, "spacing"));
				var to = screen.scrollDirection == SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Horizontal ? new Microsoft.Xna.Framework.Vector2(start, 0) : new Microsoft.Xna.Framework.Vector2(0, start);
				foreach (var name in new[] { "scrollPosition", "wantedScrollPosition" })
					typeof(SharedClasses.PivotMenuSystem.PivotMenuScreenBase).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(screen, to);
				return false;
			});
		}

		public static GameScreenBase Top
		{
			get { var screens = TeakGame.screenManager?.GetScreens(); return screens?.Length > 0 ? screens[screens.Length - 1] : null; }
		}

		/// <summary>A field of the object's class or of a base class, public or not.</summary>
		public static T Field<T>(object target, string name)
		{
			for (var type = target.GetType(); type != null; type = type.BaseType)
			{
				var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (field != null) return (T)field.GetValue(target);
			}
			throw new MissingFieldException(target.GetType().Name, name);
		}

		/// <summary>A tap at the point, handed to the screen as the game's input would.</summary>
		public static void Tap(GameScreenBase screen, Microsoft.Xna.Framework.Vector2 position)
		{
			var input = new InputState { NewClick = true, NewTap = true, ClickPosition = position, TapPosition = position };
			screen.HandleInput(input);
		}

		public void Dispose()
		{
			Do(() => Game.Exit());
			thread.Join(TimeSpan.FromSeconds(30));
			Activity.PerformStop();
			Activity.PerformDestroy();
		}
	}

	/// <summary>
	/// The game server stand-in (stubs/GamesServer), built and started on a free port of 127.0.0.1
	/// before the game, which reaches it through TKARA_SERVICE_URL as the start command does.
	/// </summary>
	public static class GameServer
	{
		static System.Diagnostics.Process process;
		public static string Url;

		public static void Start()
		{
			if (process != null) return;
			var root = System.IO.Path.GetFullPath(System.IO.Path.Combine(SourceFolder(), "..", ".."));
			string output = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tkara-server-" + Environment.ProcessId);
			Run("build " + System.IO.Path.Combine(root, "stubs", "GamesServer") + " -o " + output).WaitForExit();
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			process = Run(System.IO.Path.Combine(output, "GamesServer.dll") + " " + port);
			while (process.StandardOutput.ReadLine()?.StartsWith("listening") == false) { }
			AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill();
			Url = "http://127.0.0.1:" + port + "/GS/service.ashx";
			Environment.SetEnvironmentVariable("TKARA_SERVICE_URL", Url);
		}

		static string SourceFolder([System.Runtime.CompilerServices.CallerFilePath] string file = null)
		{
			return System.IO.Path.GetDirectoryName(file);
		}

		static System.Diagnostics.Process Run(string arguments)
		{
			return System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet", arguments) { RedirectStandardOutput = true, UseShellExecute = false });
		}
	}

	[CollectionDefinition("game")]
	public class GameCollection : ICollectionFixture<GameFixture> { }
}
