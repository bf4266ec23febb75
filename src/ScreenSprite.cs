using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    /// <summary>
    /// A textured quad on the screen. Position and Scale are screen fractions; Origin is the point
    /// of the quad (as a fraction of its size) that sits at Position; Depth orders sprites (0 on top).
    /// </summary>
    public class ScreenSprite
    {
        public ScreenSprite(Handle<Texture2D> texture) : this(texture, Vector2.Zero, Vector2.One, 0.5f) { }
        public ScreenSprite(Handle<Texture2D> texture, Vector2 position) : this(texture, position, Vector2.One, 0.5f) { }
        public ScreenSprite(Handle<Texture2D> texture, Vector2 position, Vector2 scale) : this(texture, position, scale, 0.5f) { }

        public ScreenSprite(Handle<Texture2D> texture, Vector2 position, Vector2 scale, float depth)
        {
            Texture = texture;
            Position = position;
            Scale = scale;
            Depth = depth;
            Origin = Vector2.Zero;
            Tint = Color.White;
        }

        public Handle<Texture2D> Texture;
        public Vector2 Position;
        public Vector2 Scale;
        public Vector2 Origin;
        public float Depth;
        public Color Tint;
    }
}
