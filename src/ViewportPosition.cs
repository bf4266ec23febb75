namespace ProjectB
{
    /// <summary>
    /// A window on the screen in screen fractions (0..1).
    /// </summary>
    public class ViewportPosition
    {
        public ViewportPosition() : this(0.0f, 0.0f, 1.0f, 1.0f) { }

        public ViewportPosition(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left, Top, Right, Bottom;

        /// <summary>
        /// Width over height of the window, relative to the screen's own aspect.
        /// </summary>
        public float AspectRatio { get { return (Right - Left) / (Bottom - Top); } }
    }
}
