using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    /// <summary>
    /// Text on the screen. Position is the top left of its box and Scale the box's size, both in
    /// screen fractions; a culled text is not drawn.
    /// </summary>
    public class ScreenText
    {
        public enum Justification
        {
            Left,
            Centered,
            Right
        }

        public ScreenText(Handle<SpriteFont> font, Vector2 position, Vector2 scale)
        {
            Font = font;
            Position = position;
            Scale = scale;
            Text = new StringBuilder();
            Tint = Color.White;
            Alignment = Justification.Left;
        }

        public Handle<SpriteFont> Font;
        public Vector2 Position;
        public Vector2 Scale;
        public StringBuilder Text;
        public Color Tint;
        public Justification Alignment;
        public bool Cull;
    }
}
