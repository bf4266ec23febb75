using Microsoft.Xna.Framework;

namespace ProjectBCustomTypes
{
    /// <summary>
    /// A material as it is written in content; MaterialManager makes a Material from it.
    /// </summary>
    public class MaterialData
    {
        public string Effect;
        public string EffectLOD;
        public string BaseMap;
        public string LightMap;
        public Vector4 Diffuse;
        public float Shininess;
    }
}
