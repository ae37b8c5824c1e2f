// Stand-in for the FloodedRenderEngine renderer (not available here): particle systems, effects and emitters that keep their state and draw nothing.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.SceneItems;

namespace FloodedRenderEngine
{
    /// <summary>Keeps the particle systems and effects registered by id and advances them.</summary>
    public class ParticleEffectManager
    {
        private readonly Dictionary<int, ParticleSystem> systems = new Dictionary<int, ParticleSystem>();
        private readonly Dictionary<int, RegisteredEffect> effects = new Dictionary<int, RegisteredEffect>();

        private class RegisteredEffect
        {
            public string TemplateName;
            public int MaxInstances;
            public readonly List<ParticleEffect> Instances = new List<ParticleEffect>();
        }

        public ParticleEffectManager(ContentManager content, GraphicsDevice graphicsDevice, string effectsFolder)
        {
        }

        public void RegisterParticleSystem(int id, string templateName)
        {
            systems[id] = new ParticleSystem();
        }

        /// <summary>The system registered under the id; an id not registered gets an empty system, so this is never null.</summary>
        public ParticleSystem GetParticleSystem(int id)
        {
            ParticleSystem system;
            if (!systems.TryGetValue(id, out system))
            {
                system = new ParticleSystem();
                systems[id] = system;
            }
            return system;
        }

        public void RegisterParticleEffect(int id, string templateName, int maxInstances)
        {
            effects[id] = new RegisteredEffect { TemplateName = templateName, MaxInstances = Math.Max(1, maxInstances) };
        }

        public void UnregisterParticleEffect(int id)
        {
            effects.Remove(id);
        }

        /// <summary>Plays a copy of the effect's template at the position; the oldest instance gives way past the maximum. The tint is not kept (nothing is drawn).</summary>
        public void SpawnEffect(int id, Vector2 position, Color tint)
        {
            RegisteredEffect registered;
            if (!effects.TryGetValue(id, out registered))
                return;

            ParticleEffect effect = new ParticleEffect();
            FloodedScene scene = SceneManager.ActiveScene;
            if (scene != null)
                ((ParticleEffect)scene.GetTemplateItem(registered.TemplateName)).CopyValuesTo(effect);
            effect.Position = position;
            effect.Play();

            if (registered.Instances.Count >= registered.MaxInstances)
                registered.Instances.RemoveAt(0);
            registered.Instances.Add(effect);
        }

        /// <summary>Advances every system and spawned effect; finished effects are dropped.</summary>
        public void Update(float elapsedTime)
        {
            foreach (ParticleSystem system in systems.Values)
                system.Update(elapsedTime);

            foreach (RegisteredEffect registered in effects.Values)
            {
                foreach (ParticleEffect effect in registered.Instances)
                    effect.Update(elapsedTime);
                registered.Instances.RemoveAll(e => !e.IsPlaying);
            }
        }

        /// <summary>Particles are not drawn here.</summary>
        public void Draw(SpriteBatch spriteBatch, BlendState blendState, Camera camera)
        {
        }
    }

    /// <summary>A pool of particles that move with their velocity and expire after a fixed time.</summary>
    public class ParticleSystem
    {
        private const float ParticleLifeTime = 1f;
        private const int MaxParticles = 1000;

        private struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public Color Color;
            public float Age;
        }

        private readonly List<Particle> particles = new List<Particle>();

        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            AddParticle(position, velocity, 1, Color.White);
        }

        public void AddParticle(Vector3 position, Vector3 velocity, int count, Color color)
        {
            for (int i = 0; i < count; i++)
            {
                if (particles.Count >= MaxParticles)
                    particles.RemoveAt(0);
                particles.Add(new Particle { Position = position, Velocity = velocity, Color = color });
            }
        }

        internal void Update(float elapsedTime)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.Age += elapsedTime;
                if (p.Age >= ParticleLifeTime)
                {
                    particles.RemoveAt(i);
                    continue;
                }
                p.Position += p.Velocity * elapsedTime;
                particles[i] = p;
            }
        }
    }

    /// <summary>Emits particles into a system at a steady rate, spread over a rectangle around Position.</summary>
    public class PersonalParticleEmittor
    {
        private static readonly Random random = new Random();

        public float ParticlesPerSecond;
        public Vector2 Position;

        private readonly ParticleSystem system;
        private readonly Vector2 spread;
        private float pending;

        public PersonalParticleEmittor(float particlesPerSecond, ParticleSystem particleSystem, Vector2 position, Vector2 spread, bool flag)
        {
            ParticlesPerSecond = particlesPerSecond;
            system = particleSystem;
            Position = position;
            this.spread = spread;
        }

        public void Update(float elapsedTime)
        {
            if (system == null)
                return;

            pending += ParticlesPerSecond * elapsedTime;
            while (pending >= 1f)
            {
                pending -= 1f;
                Vector2 offset = new Vector2(
                    ((float)random.NextDouble() - 0.5f) * spread.X,
                    ((float)random.NextDouble() - 0.5f) * spread.Y);
                system.AddParticle(new Vector3(Position + offset, 0f), Vector3.Zero);
            }
        }
    }
}
