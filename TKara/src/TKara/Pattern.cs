using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using xact;
using Microsoft.Xna.Framework.Audio;

namespace TKara
{
	/// <summary>
	/// Loads a pattern from xml file
	/// </summary>
	internal class Pattern
	{
		public int[][] pattern;
		public int score;
		public int perLevelScore;
		public float time;
		public int moves;
		public SoundName sfx;
		public PatternType patternType = PatternType.Pattern;
		public Texture2D patternTexture;
		public string tileSet = "";
		public bool useShockWave;
		public bool useLightning;
		public MultiplierEffectType multiplierEffectType;
		public int deathMoves;

		private Point centerBlock;

		/// <summary>
		/// Constructor
		/// </summary>
		public Pattern()
		{
			deathMoves = 0;
			multiplierEffectType = MultiplierEffectType.PatternImage;
		}

		/// <summary>
		/// Sets the center block using the pattern with
		/// this instance.
		/// </summary>
		public void SetCenter()
		{
			// This must be called after pattern is set. For odd sizes it is the middle cell (3×3
			// gives 1,1). For even sizes it is the cell just past the middle (4 gives 2).
			centerBlock = new Point((int)(pattern.Length * 0.5f), (int)(pattern[0].Length * 0.5f));
		}

		/// <summary>
		/// Checks is a given block is the center
		/// </summary>
		/// <param name="x">X</param>
		/// <param name="y">Y</param>
		/// <returns>True if center</returns>
		public bool IsCenterBlock(int x, int y)
		{
			// Until SetCenter runs, the center is (0,0).
			return (x == centerBlock.X && y == centerBlock.Y);
		}
	}
}
