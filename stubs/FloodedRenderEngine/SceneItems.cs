// Stand-in for the FloodedRenderEngine renderer (not available here): the 2D camera and the particle effect scene item.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

namespace FloodedRenderEngine.SceneItems
{
    /// <summary>
    /// A 2D camera: the world point Position is shown at ScreenCenter, scaled by Zoom.
    /// </summary>
    public class Camera
    {
        public bool Enabled;
        public Point ViewPortSize;
        public Vector2 Zoom = Vector2.One;
        public Vector2 Position;

        /// <summary>Half the viewport size; the native resolution stands in while ViewPortSize is not set.</summary>
        public Vector2 ScreenCenter
        {
            get
            {
                Point size = ViewPortSize == Point.Zero ? DrawingManager.NativeResolution : ViewPortSize;
                return new Vector2(size.X, size.Y) * 0.5f;
            }
        }

        /// <summary>The matrix is built from the current fields on each GetMatrix: nothing to advance.</summary>
        public void Update(float elapsedTime)
        {
        }

        /// <summary>View matrix: moves Position (times the parallax) to the origin, scales by Zoom, then moves to ScreenCenter.</summary>
        public Matrix GetMatrix(Vector3 parallax)
        {
            Vector2 center = ScreenCenter;
            return Matrix.CreateTranslation(-Position.X * parallax.X, -Position.Y * parallax.Y, 0f)
                * Matrix.CreateScale(Zoom.X, Zoom.Y, 1f)
                * Matrix.CreateTranslation(center.X, center.Y, 0f);
        }
    }

    /// <summary>
    /// A particle effect that keeps its play state and draws nothing. Life counts down while it
    /// plays; each time it runs out a loop ends, and after LoopMax loops (0 = endless) it stops.
    /// </summary>
    public class ParticleEffect
    {
        public float Layer;
        public int LoopMax = 1;
        public float Life = 1f;
        public Vector2 Position;
        public ParticleEmitter Emitter = new ParticleEmitter();

        internal bool IsPlaying;
        private float lifeAtPlay;
        private int loops;

        public void CopyValuesTo(ParticleEffect target)
        {
            target.Layer = Layer;
            target.LoopMax = LoopMax;
            target.Life = Life;
            target.Position = Position;
            target.Emitter = Emitter.Clone();
        }

        /// <summary>Nothing is drawn, so there are no textures to load.</summary>
        public void LoadMaterials(ContentManager content)
        {
        }

        public void Play()
        {
            IsPlaying = true;
            lifeAtPlay = Life;
            loops = 0;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public void Update(float elapsedTime)
        {
            if (!IsPlaying)
                return;

            Life -= elapsedTime;
            if (Life > 0f)
                return;

            loops++;
            if (LoopMax > 0 && loops >= LoopMax)
            {
                Life = 0f;
                IsPlaying = false;
            }
            else
            {
                Life = lifeAtPlay;
            }
        }

        /// <summary>Particles are not drawn here.</summary>
        public void Draw(float elapsedTime, SpriteBatch spriteBatch)
        {
        }
    }

    /// <summary>The effect's emitter: attractor settings and the particle types it emits.</summary>
    public class ParticleEmitter
    {
        public float AttractorForce;
        public Vector2 AttractorPosition;
        public ParticleType[] ParticleTypes = { new ParticleType() };

        internal ParticleEmitter Clone()
        {
            ParticleEmitter copy = new ParticleEmitter();
            copy.AttractorForce = AttractorForce;
            copy.AttractorPosition = AttractorPosition;
            copy.ParticleTypes = new ParticleType[ParticleTypes.Length];
            for (int i = 0; i < ParticleTypes.Length; i++)
                copy.ParticleTypes[i] = ParticleTypes[i].Clone();
            return copy;
        }
    }

    /// <summary>One kind of particle: tint and life curves.</summary>
    public class ParticleType
    {
        public ParticleCurve RedTint = new ParticleCurve();
        public ParticleCurve GreenTint = new ParticleCurve();
        public ParticleCurve BlueTint = new ParticleCurve();
        public ParticleCurve Life = new ParticleCurve();

        internal ParticleType Clone()
        {
            return new ParticleType { RedTint = RedTint.Clone(), GreenTint = GreenTint.Clone(), BlueTint = BlueTint.Clone(), Life = Life.Clone() };
        }
    }

    /// <summary>Keys of a curve as (time, value); one key of value 1 by default.</summary>
    public class ParticleCurve
    {
        public Vector2[] Values = { new Vector2(0f, 1f) };

        internal ParticleCurve Clone()
        {
            return new ParticleCurve { Values = (Vector2[])Values.Clone() };
        }
    }
}
