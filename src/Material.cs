using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace ProjectB
{
    /// <summary>
    /// Surface settings: main and LOD effect handles, base and light maps, diffuse colour and
    /// shininess. The UV transform starts as identity.
    /// </summary>
    public class Material
    {
        public Material(
            Handle<Effect> shader,
            Handle<Effect> shaderLOD,
            Handle<Texture2D> baseMap,
            Handle<Texture2D> lightMap,
            Vector4 diffuse,
            float shininess
            )
        {
            m_effect = shader;
            m_effectLOD = shaderLOD;
            m_baseMap = baseMap;
            m_lightMap = lightMap;
            m_diffuse = diffuse;
            m_shininess = shininess;

            m_uvMatrix = Matrix.Identity;
        }

        public Handle<Effect> Effect { get { return m_effect; } }
        public Handle<Effect> EffectLOD { get { return m_effectLOD; } }
        public Handle<Texture2D> BaseMap { get { return m_baseMap; } }
        public Handle<Texture2D> LightMap { get { return m_lightMap; } }
        
        public Matrix UVTransform { get { return m_uvMatrix; } set { m_uvMatrix = value; } }
        public Vector4 Diffuse { get { return m_diffuse; } set { m_diffuse = value; } }
        public float Shininess { get { return m_shininess; } set { m_shininess = value; } }

        /// <summary>
        /// Empty here, so calling it sets no effect parameters. Rendering has to bind this
        /// material's handles and values some other way.
        /// </summary>
        public void SetupEffect(Transform perspective, Transform cameraView, Transform model)
        {
        }

        /// <summary>
        /// Effect and texture handles are fixed at construction, with no setters. Diffuse,
        /// shininess and the UV transform can still change per material.
        /// </summary>
        private Handle<Effect> m_effect;
        private Handle<Effect> m_effectLOD;
        private Handle<Texture2D> m_baseMap;
        private Handle<Texture2D> m_lightMap;

        private Matrix m_uvMatrix;

        private Vector4 m_diffuse;
        private float m_shininess;
    }
}
