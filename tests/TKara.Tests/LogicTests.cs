/*
 * Checks several of the board's logic classes directly, mostly without the game loop. The
 * LockedBlocks cases cover which calls actually lock a cell and how locks wrap around when a row
 * or column moves. The save round trip needs the started game for its save path, and it runs
 * inside the game loop. The colour checks compare each special block type with its base type.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace TKara.Tests
{
	/// <summary>The rules of the board's own logic classes that the play jobs rest on.</summary>
	[Collection("game")]
	public class LogicTests
	{
		readonly GameFixture game;
		public LogicTests(GameFixture game) { this.game = game; }

		[Fact]
		public void LockedBlocks_OnlyALockedTileLocksItsCellRowAndColumn()
		{
			var locks = new LockedBlocks();
			// The three-argument call does not lock; only the fourth argument set to true makes
			// the cell count as locked.
			locks.LockBlock(2, 3, false);
			Assert.False(locks.IsBlockLocked(2, 3));
			Assert.False(locks.IsRowLocked(3));

			locks.LockBlock(5, 6, false, true);
			Assert.True(locks.IsBlockLocked(5, 6));
			Assert.True(locks.IsRowLocked(6));
			Assert.True(locks.IsColumnLocked(5));
			Assert.False(locks.IsColumnLocked(4));
			// The count is 2, so the first call also added an entry even though that entry locks
			// nothing.
			Assert.Equal(2, locks.NrOfLocks);

			locks.UnlockBlock(5, 6);
			Assert.False(locks.IsRowLocked(6));
			Assert.Equal(1, locks.NrOfLocks);
		}

		[Fact]
		public void LockedBlocks_MovesWrapAroundTheBoard()
		{
			var locks = new LockedBlocks();
			locks.LockBlock(GameSettings.nrOfBlocks.X - 1, 0, false, true);
			// A lock in the last column moved two steps to the right wraps around: X - 1 + 2 comes
			// out at column 1.
			locks.MoveRow(0, 2);
			Assert.True(locks.IsBlockLocked(1, 0));

			// Moving column 1 up by one wraps row 0 to the last row, Y - 1.
			locks.MoveColumn(1, -1);
			Assert.True(locks.IsBlockLocked(1, GameSettings.nrOfBlocks.Y - 1));
		}

		[Fact]
		public void SavedPuzzleBinary_SavedBoardReadsBack()
		{
			// The save path comes from the started game's SaveManager.
			game.EnsureStarted();
			game.Do(() =>
			{
				var sc = new SharedClasses.StorageContainerUniversal(GameSettings.Global.SaveManager.SavePath);
				var saved = new SavedPuzzleBinary("logictest", "tester", SaveFileType.ScoreAttack)
				{
					Level = 4, Moves = 17, LevelPoints = 950, PatternData = new[] { 1, 2, 3 }, MarkedBlocks = new int[2, 2] { { 1, -1 }, { 0, 3 } }
				};
				saved.LockedBlocks.Add(new LockedBlock(3, 4, true));
				Assert.True(saved.Save(sc));

				var read = new SavedPuzzleBinary(sc, "logictest", "tester", SaveFileType.ScoreAttack);
				Assert.True(read.Loaded);
				Assert.Equal(new[] { 4, 17, 950 }, new[] { read.Level, read.Moves, read.LevelPoints });
				Assert.Equal(new[] { 1, 2, 3 }, read.PatternData);
				Assert.Equal(3, read.MarkedBlocks[1, 1]);
				Assert.Equal(new Point(3, 4), new Point(read.LockedBlocks[0].x, read.LockedBlocks[0].y));
				// Reading a name that was never saved reports Loaded as false.
				Assert.False(new SavedPuzzleBinary(sc, "nosuchboard", "tester", SaveFileType.ScoreAttack).Loaded);
			});
		}

		[Theory]
		[InlineData(13, 1)]	// a multiplier block takes the colour it explodes as
		[InlineData(27, 0)]	// so does a colour remover
		public void RemovedBlocks_SpecialTypesTakeTheirBaseColour(int special, int baseType)
		{
			Assert.Equal(RemovedBlocks.ColorForBlockType(baseType), RemovedBlocks.ColorForBlockType(special));
			Assert.NotEqual(RemovedBlocks.ColorForBlockType(baseType + 1), RemovedBlocks.ColorForBlockType(special));
		}
	}
}
