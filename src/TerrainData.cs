using Microsoft.Xna.Framework;

namespace ProjectB
{
    /// <summary>
    /// The terrain's saved samples, one per grid point.
    /// </summary>
    public struct TerrainData
    {
        public float[] Heights;
        public Vector3[] Normals;
        public Color[] Colors;
    }
}
