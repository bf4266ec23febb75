/*
 * Pairs a mesh with its own Spatial transform, bounding cylinder, tint and culling settings, and
 * the constructor fills in their defaults.
 */
using Microsoft.Xna.Framework;

namespace ProjectB
{
    public class MeshEntity
    {
        #region Fields
        public Mesh             Mesh;
        public Spatial          Spatial;
        public BoundingCylinder Bound;
        public Vector4          Tint;
        public bool             NoCull;
        public bool             ForceAlpha;
        public float            CullAlpha;
        #endregion

        #region Construction
        public MeshEntity(Mesh mesh)
        {
            this.Mesh = mesh;
            this.Spatial = new Spatial();
            Bound = new BoundingCylinder(Vector3.Zero, 1.0f, 1.0f);
            // The default tint is mid grey at full alpha, and CullAlpha starts at 1.
            Tint = new Vector4(0.5f, 0.5f, 0.5f, 1.0f);
            NoCull = false;
            ForceAlpha = false;
            CullAlpha = 1.0f;
        }
        #endregion
    }
}
