// Stand-in for the FloodedRenderEngine renderer (not available here): drawing manager (filled rectangles with a 1x1 white texture) and a render target manager that draws straight to the back buffer.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing.FloodedEffects;
using FloodedRenderEngine.SceneItems;

namespace FloodedRenderEngine.Drawing
{
    public static class DrawingManager
    {
        public static GraphicsDevice GraphicsDevice;
        public static Point NativeResolution;
        public static int ActiveDrawingCamera;
        public static Camera ActiveRenderCamera;
        public static Camera[] Cameras = new Camera[4];

        /// <summary>The engine's built-in effects; [4] is the shock wave effect.</summary>
        public static object[] EmbeddedFloodedEffects = { null, null, null, null, new ShockWaveEffect() };

        /// <summary>Set by LoadContent.</summary>
        public static RenderTargetManager RenderTargetManager;

        private static Texture2D whiteTexture;

        /// <summary>The active render camera defaults to the active drawing camera.</summary>
        public static void Intialize()
        {
            if (ActiveRenderCamera == null)
                ActiveRenderCamera = Cameras[ActiveDrawingCamera];
        }

        /// <summary>Keeps the device, makes the white texture and the render target manager. The switches are not used here.</summary>
        public static void LoadContent(GraphicsDevice graphicsDevice, bool option1, bool option2, bool option3, bool option4, bool option5, bool option6, bool option7)
        {
            GraphicsDevice = graphicsDevice;
            ResetGraphics();
            if (RenderTargetManager == null)
                RenderTargetManager = new RenderTargetManager();
        }

        /// <summary>Makes the white texture again if it is missing or was lost.</summary>
        public static void ResetGraphics()
        {
            if ((whiteTexture == null || whiteTexture.IsDisposed) && GraphicsDevice != null)
                whiteTexture = CreateTexture(GraphicsDevice, Color.White);
        }

        public static void Dispose()
        {
            if (whiteTexture != null)
                whiteTexture.Dispose();
            whiteTexture = null;
            RenderTargetManager = null;
        }

        /// <summary>
        /// Draws the rectangle in the colour with the given (already begun) sprite batch: filled,
        /// or as a one-pixel outline when filled is false.
        /// </summary>
        public static void DrawFilledRectangle(float layer, Rectangle rectangle, Color color, bool filled, SpriteBatch spriteBatch)
        {
            if (whiteTexture == null || whiteTexture.IsDisposed)
            {
                if (GraphicsDevice == null)
                    GraphicsDevice = spriteBatch.GraphicsDevice;
                whiteTexture = CreateTexture(GraphicsDevice, Color.White);
            }

            if (filled)
            {
                spriteBatch.Draw(whiteTexture, rectangle, null, color, 0f, Vector2.Zero, SpriteEffects.None, layer);
                return;
            }

            spriteBatch.Draw(whiteTexture, new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, 1), null, color, 0f, Vector2.Zero, SpriteEffects.None, layer);
            spriteBatch.Draw(whiteTexture, new Rectangle(rectangle.X, rectangle.Bottom - 1, rectangle.Width, 1), null, color, 0f, Vector2.Zero, SpriteEffects.None, layer);
            spriteBatch.Draw(whiteTexture, new Rectangle(rectangle.X, rectangle.Y + 1, 1, rectangle.Height - 2), null, color, 0f, Vector2.Zero, SpriteEffects.None, layer);
            spriteBatch.Draw(whiteTexture, new Rectangle(rectangle.Right - 1, rectangle.Y + 1, 1, rectangle.Height - 2), null, color, 0f, Vector2.Zero, SpriteEffects.None, layer);
        }

        internal static Texture2D CreateTexture(GraphicsDevice graphicsDevice, Color color)
        {
            Texture2D texture = new Texture2D(graphicsDevice, 1, 1);
            texture.SetData(new[] { color });
            return texture;
        }
    }

    public enum RenderTargetInstance
    {
        BackBuffer,
        Background
    }

    /// <summary>
    /// Everything is drawn straight to the back buffer: SwitchTo selects the back buffer whatever
    /// the target, and GetTexture gives a 1x1 transparent texture so the copy-back draw the callers
    /// make has something to draw.
    /// </summary>
    public class RenderTargetManager
    {
        private Texture2D emptyTexture;

        public void SwitchTo(RenderTargetInstance instance)
        {
            if (DrawingManager.GraphicsDevice != null)
                DrawingManager.GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>No targets to resize.</summary>
        public void BackbufferResized(int width, int height)
        {
        }

        /// <summary>Nothing to resolve: the frame is already on the back buffer.</summary>
        public void ResolveToTexture(RenderTargetInstance instance)
        {
        }

        public Texture2D GetTexture(RenderTargetInstance instance)
        {
            if ((emptyTexture == null || emptyTexture.IsDisposed) && DrawingManager.GraphicsDevice != null)
                emptyTexture = DrawingManager.CreateTexture(DrawingManager.GraphicsDevice, Color.Transparent);
            return emptyTexture;
        }
    }
}

namespace FloodedRenderEngine.Drawing.FloodedEffects
{
    /// <summary>Keeps the running shock waves, ages them and drops them when done; draws nothing.</summary>
    public class ShockWaveEffect
    {
        private const float WaveDuration = 1f;

        public List<AShockWave> ShockWaves = new List<AShockWave>();

        public void Update(float elapsedTime)
        {
            for (int i = ShockWaves.Count - 1; i >= 0; i--)
            {
                ShockWaves[i].Time += elapsedTime;
                if (ShockWaves[i].Time >= WaveDuration)
                    ShockWaves.RemoveAt(i);
            }
        }

        /// <summary>The distortion needs the scene on a render target, which is not used here.</summary>
        public void Draw(SpriteBatch spriteBatch)
        {
        }
    }

    /// <summary>One shock wave: its age and centre.</summary>
    public class AShockWave
    {
        public float Time;
        public Vector2 Position;

        public AShockWave(float time, Vector2 position)
        {
            Time = time;
            Position = position;
        }
    }
}
