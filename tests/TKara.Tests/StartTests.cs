/*
 * Checks that startup shows the logo, intro and main menu screens in that order, and that the main
 * menu's categories list holds four expected names.
 */
using System.Linq;
using SharedClasses.PivotMenuSystem;
using Xunit;

namespace TKara.Tests
{
	[Collection("game")]
	public class StartTests
	{
		readonly GameFixture game;
		public StartTests(GameFixture game) { this.game = game; }

		[Fact]
		public void Start_LogoThenTitle_ContinueOpensTheMainMenu()
		{
			game.EnsureStarted();
			// Distinct keeps the order in which screens were first seen, so a screen recorded
			// repeatedly counts once.
			Assert.Equal(new[] { typeof(LogoScreen), typeof(IntroScreen), typeof(MainMenuScreen) }, game.StartScreens.Distinct().ToArray());
			game.Do(() =>
			{
				var categories = GameFixture.Field<System.Collections.Generic.List<PivotCategory>>(GameFixture.Top, "categories");
				Assert.Equal(new[] { "PLAY", "SOCIAL", "ACHIEVEMENTS", "Other" }, categories.Select(c => GameFixture.Field<string>(c, "name")).ToArray());
			});
		}
	}
}
