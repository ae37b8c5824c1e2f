// Stand-in for MonoGame Android's GameComponent.InitializeIfNeeded (absent from MonoGame 3.8).
extern alias mg;
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework
{
    public static class GameComponentExtensions
    {
        static readonly ConditionalWeakTable<IGameComponent, object> initialized = new ConditionalWeakTable<IGameComponent, object>();

        /// <summary>
        /// Initializes a component once. One in its game's Components is left to MonoGame 3.8,
        /// which initializes it in Game.Initialize, or at once when added after that.
        /// </summary>
        public static void InitializeIfNeeded(this IGameComponent component)
        {
            if (component is mg::Microsoft.Xna.Framework.GameComponent gc && gc.Game != null && gc.Game.Components.Contains(component))
                return;
            lock (initialized)
            {
                if (initialized.TryGetValue(component, out _)) return;
                initialized.Add(component, null);
            }
            component.Initialize();
        }
    }
}
