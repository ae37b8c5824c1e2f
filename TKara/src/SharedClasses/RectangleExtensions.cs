using Microsoft.Xna.Framework;

namespace SharedClasses
{
    public static class RectangleExtensions
    {
        /// <summary>
        /// The middle of the rectangle relative to its own corner (half its size), as used for a
        /// draw origin with the rectangle as source.
        /// </summary>
        public static Vector2 Center(this Rectangle _rectangle)
        {
            return new Vector2(_rectangle.Width * 0.5f, _rectangle.Height * 0.5f);
        }
    }
}
