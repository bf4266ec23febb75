using Microsoft.Xna.Framework;

namespace ProjectB
{
    /// <summary>
    /// A point light with a camera that looks from it, for shadows.
    /// </summary>
    public class Light
    {
        public Light(Vector3 position, float range)
        {
            Position = position;
            Range = range;
            Hue = Color.White;
            ShadowCamera = new Camera();
            ShadowCamera.Orthographic = true;
        }

        /// <summary>
        /// Aims the shadow camera from the light's direction at what the view camera looks at.
        /// </summary>
        public void UpdateShadowCamera(Camera view)
        {
            Vector3 focus = view.Position;
            Vector3 direction = Position;
            MathUtil.Normalize(ref direction);
            ShadowCamera.OrthographicHeight = view.Far * 0.5f;
            ShadowCamera.SetDepth(1.0f, view.Far * 2.0f);
            ShadowCamera.Position = focus + direction * view.Far;
            ShadowCamera.LookAt(focus, Vector3.UnitZ);
        }

        public Vector3 Position;
        public float Range;
        public Color Hue;
        public Camera ShadowCamera;
    }
}
