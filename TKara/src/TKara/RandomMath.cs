using System;
using Microsoft.Xna.Framework;

namespace TKara
{
	/// <summary>
	/// Random math class
	/// </summary>
	public static class RandomMath
	{
		static Random random = new Random();

		/// <summary>
		/// Random type
		/// </summary>
		public static Random Random {
			// The shared generator can be replaced, for example with a seeded Random, to get
			// repeatable sequences.
			get { return random; }
			set { random = value; }
		}

		/// <summary>
		/// Gets a random float between min/max
		/// </summary>
		/// <param name="minimum">Minimum</param>
		/// <param name="maximum">Maximum</param>
		/// <returns>Random value</returns>
		public static float RandomBetween(float minimum, float maximum)
		{
			// NextDouble is in [0,1), so the result is in [minimum, maximum). If minimum is
			// greater than maximum, the range is simply reversed.
			return minimum + (float)random.NextDouble() * (maximum - minimum);
		}

		/// <summary>
		/// Gets a random direction.
		/// </summary>
		/// <returns>Random direction</returns>
		public static Vector2 RandomDirection()
		{
			float angle = RandomBetween(0, MathHelper.TwoPi);

			return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
		}

		/// <summary>
		/// Gets a random direction.
		/// </summary>
		/// <param name="minimumAngle">Minimum angle in degrees</param>
		/// <param name="maximumAngle">Maximum angle in degrees</param>
		/// <returns>Random directoin</returns>
		public static Vector2 RandomDirection(float minimumAngle, float maximumAngle)
		{
			// The angle is shifted back by 90 degrees so that 0 degrees points along negative Y,
			// which is up in screen space. For example, 0..360 still covers every direction.
			float angle = RandomBetween(MathHelper.ToRadians(minimumAngle), MathHelper.ToRadians(maximumAngle)) - MathHelper.PiOver2;

			return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
		}
	}
}
