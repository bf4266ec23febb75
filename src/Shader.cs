/*
 * Wraps an XNA Effect so that named parameters can be set whether or not the effect declares them.
 * The constructor indexes every top-level parameter by a Handle<string> of its name. The
 * write-only properties map fixed names such as View, World or BaseMap onto the typed SetValue
 * overloads. Each overload looks up the handle and forwards the value to the matching
 * EffectParameter, or drops it when the name is absent. This lets the same per-frame values be
 * pushed to any effect, and values live in the effect itself, not here.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ProjectB
{
    public class Shader
    {
        /// <summary>
        /// These handles are looked up in m_params, whose keys compare with
        /// Handle&lt;string&gt;.Comparer, so each string must match a parameter name of the effect
        /// under that comparer to have any effect.
        /// </summary>
        private static readonly Handle<string> VIEWPARAM = new Handle<string>("View");
        private static readonly Handle<string> WORLDPARAM = new Handle<string>("World");
        private static readonly Handle<string> PROJECTIONPARAM = new Handle<string>("Projection");
        private static readonly Handle<string> VIEWPROJECTIONPARAM = new Handle<string>("ViewProjection");
        private static readonly Handle<string> EYEPARAM = new Handle<string>("EyePos");
        private static readonly Handle<string> SHADOWPROJPARAM = new Handle<string>("ShadowProjection");

        private static readonly Handle<string> BASEMAPPARAM = new Handle<string>("BaseMap");
        private static readonly Handle<string> LIGHTMAPPARAM = new Handle<string>("LightMap");
        private static readonly Handle<string> NORMALMAPPARAM = new Handle<string>("NormalMap");
        private static readonly Handle<string> SHADERMAP1PARAM = new Handle<string>("ShaderMap1");
        private static readonly Handle<string> SHADERMAP2PARAM = new Handle<string>("ShaderMap2");
        private static readonly Handle<string> SHADOWMAPPARAM = new Handle<string>("ShadowMap");
        private static readonly Handle<string> REFLECTIONMAPPARAM = new Handle<string>("ReflectionMap");

        private static readonly Handle<string> MATDIFFUSEPARAM = new Handle<string>("MatDiffuse");
        private static readonly Handle<string> MATGLOWSPECPARAM = new Handle<string>("MatGlowSpec");
        private static readonly Handle<string> AMBIENTLIGHTPARAM = new Handle<string>("AmbientLight");
        private static readonly Handle<string> LIGHTSET1PARAM = new Handle<string>("LightSet1");
        private static readonly Handle<string> FOGPARAM = new Handle<string>("FogParam");
        private static readonly Handle<string> SATURATIONPARAM = new Handle<string>("SaturationValues");
        private static readonly Handle<string> TINTPARAM = new Handle<string>("Tint");
        private static readonly Handle<string> OUTLINETINTPARAM = new Handle<string>("OutlineTint");

        /// <summary>
        /// Maps a name handle to its parameter. It is filled once in the constructor and not
        /// changed afterwards.
        /// </summary>
        Dictionary<Handle<string>, EffectParameter> m_params;
        Effect m_effect;

        public Shader(Effect effect)
        {
            m_params = new Dictionary<Handle<string>, EffectParameter>(Handle<string>.Comparer);
            m_effect = effect;

            foreach (EffectParameter p in effect.Parameters)
            {
                // Add throws if two parameters give equal handles, so construction fails rather
                // than keeping only one of them.
                m_params.Add(new Handle<string>(p.Name), p);
            }
        }

        /// <summary>
        /// This is the only getter in the class, and it gives callers the wrapped Effect itself.
        /// </summary>
        public Effect Effect { get { return m_effect; } }
        /// <summary>
        /// Write-only: a value cannot be read back through these properties. It goes straight into
        /// the effect parameter, or nowhere if the effect has no parameter of that name.
        /// </summary>
        public Matrix View { set { SetValue(VIEWPARAM, value); } }
        public Matrix Projection { set { SetValue(PROJECTIONPARAM, value); } }
        public Matrix ViewProjection { set { SetValue(VIEWPROJECTIONPARAM, value); } }
        public Matrix World { set { SetValue(WORLDPARAM, value); } }
        public Matrix ShadowProj { set { SetValue(SHADOWPROJPARAM, value); } }
        public Vector3 Eye { set { SetValue(EYEPARAM, value); } }
        public Texture BaseMap { set { SetValue(BASEMAPPARAM, value); } }
        public Texture ShaderMap1 { set { SetValue(SHADERMAP1PARAM, value); } }
        public Texture ShaderMap2 { set { SetValue(SHADERMAP2PARAM, value); } }
        public Texture LightMap { set { SetValue(LIGHTMAPPARAM, value); } }
        public Texture NormalMap { set { SetValue(NORMALMAPPARAM, value); } }
        public Texture ShadowMap { set { SetValue(SHADOWMAPPARAM, value); } }
        public Texture ReflectionMap { set { SetValue(REFLECTIONMAPPARAM, value); } }
        public Vector4 MatDiffuse { set { SetValue(MATDIFFUSEPARAM, value); } }
        public Vector4 MatGlowSpec { set { SetValue(MATGLOWSPECPARAM, value); } }
        public Vector4 AmbientLight { set { SetValue(AMBIENTLIGHTPARAM, value); } }
        public Vector4[] LightSet1 { set { SetValue(LIGHTSET1PARAM, value); } }
        public Vector4 FogParam { set { SetValue(FOGPARAM, value); } }
        /// <summary>
        /// Tint here is a Vector3, so it goes through the Vector3 overload and sets three
        /// components.
        /// </summary>
        public Vector3 Tint { set { SetValue(TINTPARAM, value); } }
        public Vector2 Saturation { set { SetValue(SATURATIONPARAM, value); } }
        public Vector4 OutlineTint { set { SetValue(OUTLINETINTPARAM, value); } }

        /// <summary>
        /// Every overload repeats this guarded forward. Checking ContainsKey first makes a missing
        /// name a no-op instead of a KeyNotFoundException from the indexer, at the cost of looking
        /// the key up twice.
        /// </summary>
        public void SetValue(Handle<string> handle, float value)
        {
            if (m_params.ContainsKey(handle))
                m_params[handle].SetValue(value);
        }

        /// <summary>
        /// The array overloads pass the whole array in one call to EffectParameter.SetValue.
        /// </summary>
        public void SetValue(Handle<string> handle, float[] value)
        {
            if (m_params.ContainsKey(handle))
                m_params[handle].SetValue(value);
        }

        public void SetValue(Handle<string> handle, Matrix value)
        {
            if (m_params.ContainsKey(handle))
                m_params[handle].SetValue(value);
        }

        public void SetValue(Handle<string> handle, Matrix[] value)
        {
            if (m_params.ContainsKey(handle))
                m_params[handle].SetValue(value);
        }

        public void SetValue(Handle<string> handle, Vector2 value)
        {
            if (m_params.ContainsKey(handle))
                m_params[handle].SetValue(value);
        }

        public void SetValue(Handle<string> handle, Vector2[] value)
        {
            if (m_params.ContainsKey(handle))
                m_params[handle].SetValue(value);
        }

        public void SetValue(Handle<string> handle, Vector3 value)
        {
            if (m_params.ContainsKey(handle))
                m_params[handle].SetValue(value);
        }

        public void SetValue(Handle<string> handle, Vector3[] value)
        {
            if (m_params.ContainsKey(handle))
                m_params[handle].SetValue(value);
        }

        public void SetValue(Handle<string> handle, Vector4 value)
        {
            if (m_params.ContainsKey(handle))
                m_params[handle].SetValue(value);
        }

        public void SetValue(Handle<string> handle, Vector4[] value)
        {
            if (m_params.ContainsKey(handle))
                m_params[handle].SetValue(value);
        }

        /// <summary>
        /// Textures go through the same check, so a texture for a name the effect lacks is dropped
        /// without error.
        /// </summary>
        public void SetValue(Handle<string> handle, Texture value)
        {
            if (m_params.ContainsKey(handle))
                m_params[handle].SetValue(value);
        }
    }
}
