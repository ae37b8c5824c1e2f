using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TKara
{
	/// <summary>
	/// Lightning between two points given in puzzle space (unscaled, PuzzlePosition included).
	/// Kind 0 is the blue-white bolt a lightning pattern sends along a row or column; kind 1 is the
	/// red strike on a killer block whose count ran out: a bolt from the top of the screen down to
	/// the middle of the two points, plus a short one between them. A bolt is a jagged line whose
	/// kinks move every few hundredths of a second; it fades out over its life.
	/// </summary>
	public class LightningBolts : DrawableGameComponent
	{
		private class Bolt
		{
			public Vector2 from;
			public Vector2 to;
			public Color color;
			public float thickness;
			public float age;
			public float life;
			public float nextJitter;
			public Vector2[] points;
		}

		private const float jitterInterval = 0.05f;
		/// <summary>
		/// Its own generator, so the effect leaves RandomMath's (maybe seeded) sequence alone.
		/// </summary>
		private static readonly Random random = new Random();

		private readonly List<Bolt> bolts = new List<Bolt>();
		private SpriteBatch spriteBatch;
		private Texture2D pixel;

		public LightningBolts(Game game, ContentManager content) : base(game)
		{
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);
			pixel = new Texture2D(GraphicsDevice, 1, 1);
			pixel.SetData(new[] { Color.White });
		}

		protected override void UnloadContent()
		{
			if (pixel != null) pixel.Dispose();
			pixel = null;
			if (spriteBatch != null) spriteBatch.Dispose();
			spriteBatch = null;
		}

		public void AddLightningBolt(Vector2 from, Vector2 to, int kind)
		{
			if (kind == 1)
			{
				Vector2 middle = (from + to) * 0.5f;
				Color red = new Color(255, 70, 40);
				AddBolt(new Vector2(middle.X + RandomBetween(-40, 40), 0), middle, red, 4f, 0.6f);
				AddBolt(from, to, red, 3f, 0.6f);
			}
			else
			{
				AddBolt(from, to, new Color(140, 190, 255), 3f, 0.4f);
			}
		}

		private void AddBolt(Vector2 from, Vector2 to, Color color, float thickness, float life)
		{
			Bolt bolt = new Bolt { from = from, to = to, color = color, thickness = thickness, life = life };
			bolt.points = new Vector2[Math.Max(2, (int)(Vector2.Distance(from, to) / 12f) + 1)];
			Jitter(bolt);
			bolts.Add(bolt);
		}

		/// <summary>
		/// Places the inner points along the line, each pushed sideways by a random amount; the end
		/// points stay where they were asked for.
		/// </summary>
		private static void Jitter(Bolt bolt)
		{
			Vector2 line = bolt.to - bolt.from;
			float length = line.Length();
			Vector2 side = length > 0 ? new Vector2(-line.Y, line.X) / length : Vector2.Zero;
			float amplitude = Math.Min(12f, length * 0.08f);
			int last = bolt.points.Length - 1;

			for (int i = 0; i <= last; i++)
			{
				float offset = (i == 0 || i == last) ? 0f : RandomBetween(-amplitude, amplitude);
				bolt.points[i] = bolt.from + line * ((float)i / last) + side * offset;
			}
			bolt.nextJitter = jitterInterval;
		}

		private static float RandomBetween(float minimum, float maximum)
		{
			return minimum + (float)random.NextDouble() * (maximum - minimum);
		}

		public override void Update(GameTime gameTime)
		{
			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

			for (int i = bolts.Count - 1; i >= 0; i--)
			{
				Bolt bolt = bolts[i];
				bolt.age += elapsedTime;
				if (bolt.age >= bolt.life)
				{
					bolts.RemoveAt(i);
					continue;
				}
				bolt.nextJitter -= elapsedTime;
				if (bolt.nextJitter <= 0)
					Jitter(bolt);
			}
		}

		public override void Draw(GameTime gameTime)
		{
			if (bolts.Count == 0 || spriteBatch == null) return;

			float scale = GameSettings.Global.Scale;
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

			foreach (Bolt bolt in bolts)
			{
				float alpha = 1f - bolt.age / bolt.life;
				for (int i = 1; i < bolt.points.Length; i++)
				{
					Vector2 a = bolt.points[i - 1] * scale;
					Vector2 b = bolt.points[i] * scale;
					// A wide faint glow under a thin white core.
					DrawLine(a, b, bolt.color * (alpha * 0.5f), bolt.thickness * 3f * scale);
					DrawLine(a, b, Color.White * alpha, bolt.thickness * scale);
				}
			}

			spriteBatch.End();
		}

		private void DrawLine(Vector2 a, Vector2 b, Color color, float thickness)
		{
			Vector2 line = b - a;
			float angle = (float)Math.Atan2(line.Y, line.X);
			spriteBatch.Draw(pixel, a, null, color, angle, new Vector2(0f, 0.5f), new Vector2(line.Length(), thickness), SpriteEffects.None, 0f);
		}
	}
}
