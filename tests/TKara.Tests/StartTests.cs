using System.Linq;
using Microsoft.Xna.Framework;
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
			game.RunUntil(() => GameFixture.Top is IntroScreen intro && GameFixture.Field<Rectangle>(intro, "pressRectangle") != Rectangle.Empty);
			game.Do(() =>
			{
				var intro = (IntroScreen)GameFixture.Top;
				GameFixture.Tap(intro, GameFixture.Field<Rectangle>(intro, "pressRectangle").Center.ToVector2());
			});
			game.RunUntil(() => GameFixture.Top is MainMenuScreen);
			game.Do(() =>
			{
				var categories = GameFixture.Field<System.Collections.Generic.List<PivotCategory>>(GameFixture.Top, "categories");
				Assert.Equal(new[] { "PLAY", "SOCIAL", "ACHIEVEMENTS", "Other" }, categories.Select(c => GameFixture.Field<string>(c, "name")).ToArray());
			});
		}
	}
}
