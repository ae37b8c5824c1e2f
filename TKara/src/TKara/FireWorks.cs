/*
 * Each AddParticle call adds a burst of 40 sparks at one position, all in one colour picked from
 * five. Update ages each spark, pulls it down with gravity, slows it with drag, and removes it
 * once its life runs out. Draw renders the remaining sparks as small additive squares that fade
 * with age, and it draws nothing until LoadContent has created the sprite batch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TKara
{
	/// <summary>
	/// Firework bursts at positions in screen pixels (scaled): each burst is a ring of sparks of
	/// one bright colour that fly out, fall under gravity and fade over about a second.
	/// </summary>
	public class FireWorks : DrawableGameComponent
	{
		/// <summary>
		/// Each spark has its own life of 0.8 to 1.3 seconds; its alpha is 1 - age/life.
		/// </summary>
		private class Spark
		{
			public Vector2 position;
			public Vector2 velocity;
			public Color color;
			public float age;
			public float life;
		}

		private static readonly Color[] colors = { new Color(255, 80, 60), new Color(255, 210, 60), new Color(90, 220, 90), new Color(80, 170, 255), new Color(230, 110, 255) };
		private const int sparksPerBurst = 40;
		/// <summary>
		/// Its own generator, so the effect leaves RandomMath's (maybe seeded) sequence alone.
		/// </summary>
		private readonly Random random = new Random();

		private readonly List<Spark> sparks = new List<Spark>();
		private SpriteBatch spriteBatch;
		private Texture2D pixel;

		public FireWorks(Game game) : base(game)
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
		}

		public void AddParticle(Vector2 position)
		{
			Color color = colors[random.Next(colors.Length)];
			float speed = 220f * GameSettings.Global.Scale;
			for (int i = 0; i < sparksPerBurst; i++)
			{
				// Each spark flies in a uniform random direction at between half and full speed,
				// so the ring has depth.
				sparks.Add(new Spark
				{
					position = position,
					velocity = AngleToVector((float)(random.NextDouble() * MathHelper.TwoPi)) * speed * (0.5f + 0.5f * (float)random.NextDouble()),
					color = color,
					life = 0.8f + 0.5f * (float)random.NextDouble()
				});
			}
		}

		private static Vector2 AngleToVector(float angle)
		{
			return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
		}

		public override void Update(GameTime gameTime)
		{
			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
			float gravity = 200f * GameSettings.Global.Scale;

			// Walks backwards so RemoveAt doesn't skip the spark after a removed one.
			for (int i = sparks.Count - 1; i >= 0; i--)
			{
				Spark spark = sparks[i];
				spark.age += elapsedTime;
				if (spark.age >= spark.life)
				{
					sparks.RemoveAt(i);
					continue;
				}
				spark.velocity.Y += gravity * elapsedTime;
				// Drag scales velocity by 1 - 1.5·dt; at 60 fps that is about 2.5% lost per frame.
				// Min keeps the factor from going negative on frames longer than 2/3 second.
				spark.velocity *= 1f - Math.Min(1f, 1.5f * elapsedTime);
				spark.position += spark.velocity * elapsedTime;
			}
		}

		public override void Draw(GameTime gameTime)
		{
			if (sparks.Count == 0 || spriteBatch == null) return;

			float size = 4f * GameSettings.Global.Scale;
			// Additive blending makes overlapping sparks brighten rather than cover each other.
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
			foreach (Spark spark in sparks)
			{
				float alpha = 1f - spark.age / spark.life;
				// The half-pixel origin centres the 1×1 texture on the spark, and scaling by size
				// makes a square 4 scaled pixels wide.
				spriteBatch.Draw(pixel, spark.position, null, spark.color * alpha, 0f, new Vector2(0.5f, 0.5f), size, SpriteEffects.None, 0f);
			}
			spriteBatch.End();
		}
	}
}
