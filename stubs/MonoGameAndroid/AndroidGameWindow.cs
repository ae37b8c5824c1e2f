// Stand-in for MonoGame's Android AndroidGameWindow and ResumeManager: wraps the real (SDL) window.
extern alias mg;
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class AndroidGameWindow
    {
        readonly mg::Microsoft.Xna.Framework.GameWindow window;

        public AndroidGameWindow(mg::Microsoft.Xna.Framework.GameWindow window)
        {
            this.window = window;
        }

        public Rectangle ClientBounds { get { return window.ClientBounds; } }

        /// <summary>The resume manager draws while a lost GL context is rebuilt; the desktop never loses it.</summary>
        public ResumeManager Resumer { get; private set; }

        public void SetResumer(ResumeManager resumer)
        {
            Resumer = resumer;
        }
    }

    /// <summary>Shows a texture while Android rebuilds the game's graphics; kept, never needed here.</summary>
    public class ResumeManager
    {
        public ResumeManager(IServiceProvider services, SpriteBatch spriteBatch, string resumeTextureName, float textureScale, float rotateSpeed)
        {
        }
    }
}
