// Stand-in for the FloodedRenderEngine renderer (not available here): scene, scene manager and engine core; the scene keeps particle templates by name.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.SceneItems;

namespace FloodedRenderEngine
{
    /// <summary>Holds the template items (particle effects) deserialized into the scene, by name.</summary>
    public class FloodedScene
    {
        private readonly Dictionary<string, object> templates = new Dictionary<string, object>();

        /// <summary>The template of that name; a name not registered yet gets a default ParticleEffect, so this is never null.</summary>
        public object GetTemplateItem(string name)
        {
            lock (templates)
            {
                object item;
                if (!templates.TryGetValue(name, out item))
                {
                    item = new ParticleEffect();
                    templates[name] = item;
                }
                return item;
            }
        }

        internal void RegisterTemplate(string name)
        {
            GetTemplateItem(name);
        }
    }

    /// <summary>The engine's global state: the active scene and the particle effect manager.</summary>
    public static class SceneManager
    {
        public static ParticleEffectManager ParticleEffectManager { get; set; }

        public static FloodedScene ActiveScene { get; set; }

        /// <summary>The embedded effects need no content here; they exist from the start (DrawingManager.EmbeddedFloodedEffects).</summary>
        public static void LoadEmbedded(ContentManager content, string folder)
        {
        }
    }

    /// <summary>Per-frame engine entry points.</summary>
    public static class FloodedCore
    {
        /// <summary>Advances the particle effect manager's systems and effects.</summary>
        public static void Update(float elapsedTime)
        {
            ParticleEffectManager manager = SceneManager.ParticleEffectManager;
            if (manager != null)
                manager.Update(elapsedTime);
        }

        /// <summary>The scene holds no drawable items here: draws nothing.</summary>
        public static void DrawScene(GraphicsDevice graphicsDevice, float elapsedTime, FloodedScene scene, SpriteBatch spriteBatch)
        {
        }
    }
}
