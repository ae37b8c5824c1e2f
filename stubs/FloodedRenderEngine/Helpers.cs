// Stand-in for the FloodedRenderEngine renderer (not available here): thread-safe content manager and small math helpers.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace FloodedRenderEngine.Helpers
{
    /// <summary>A ContentManager whose Load may be called from worker threads (menus load in the background).</summary>
    public class ThreadSafeContentManager : ContentManager
    {
        private readonly object loadLock = new object();

        public ThreadSafeContentManager(IServiceProvider serviceProvider, string rootDirectory)
            : base(serviceProvider, rootDirectory)
        {
        }

        public override T Load<T>(string assetName)
        {
            lock (loadLock)
            {
                return base.Load<T>(assetName);
            }
        }

        /// <summary>The code names assets with Windows separators; on Linux they become '/'.</summary>
        protected override System.IO.Stream OpenStream(string assetName)
        {
            return base.OpenStream(assetName.Replace('\\', '/'));
        }
    }
}

namespace FloodedRenderEngine
{
    public static class GraphicsHelper
    {
        /// <summary>A point on the unit circle that goes round once every 1/speed seconds of time.</summary>
        public static Vector2 MoveInCircle(float time, float speed)
        {
            float angle = time * speed * MathHelper.TwoPi;
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }
    }

    public static class MathHelperPlus
    {
        /// <summary>Hermite interpolation from 'from' (amount 0) to 'to' (amount 1); the sharpness is not used here.</summary>
        public static float SmoothStep(float from, float to, float amount, float sharpness)
        {
            return MathHelper.SmoothStep(from, to, amount);
        }
    }
}
