/*
 * Gives each ContentCache its create function. The texture, font and shader managers cache the
 * loaded content itself. The material, prop and particle managers load a data type and build a
 * runtime object from it. ContentCache.Load calls create with a fresh ContentManager for each
 * name, so whatever one item loads can be unloaded along with that item.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectBCustomTypes;

namespace ProjectB
{
    public class TextureManager : ContentCache<Texture2D>
    {
        /// <summary>
        /// The cached Texture2D is owned by the per-item ContentManager that loaded it.
        /// </summary>
        public TextureManager(ContentManager content) : base(content, (cm, name) => cm.Load<Texture2D>(name)) { }
    }

    /// <summary>
    /// A font handle that is not loaded (the default handle, say) gives fnt_teen.
    /// </summary>
    public class FontManager : ContentCache<SpriteFont>
    {
        public FontManager(ContentManager content) : base(content, (cm, name) => cm.Load<SpriteFont>(name))
        {
            // Of the managers here, only this one sets a default handle for Get to fall back on.
            m_default = new Handle<SpriteFont>("fnt_teen");
        }
    }

    public class ShaderManager : ContentCache<Effect>
    {
        public ShaderManager(ContentManager content) : base(content, (cm, name) => cm.Load<Effect>(name)) { }
    }

    public class MaterialManager : ContentCache<Material>
    {
        public MaterialManager(ContentManager content) : base(content, (cm, name) => Create(cm.Load<MaterialData>(name))) { }

        private static Material Create(MaterialData data)
        {
            // Only handles are made here, from the names alone; ContentCache finds and unloads
            // items by a Handle built from the name, so these match what the shader and texture
            // managers load under those names.
            return new Material(new Handle<Effect>(data.Effect), new Handle<Effect>(data.EffectLOD),
                new Handle<Texture2D>(data.BaseMap), new Handle<Texture2D>(data.LightMap), data.Diffuse, data.Shininess);
        }
    }

    /// <summary>
    /// Props take their name and category as StringManager handles.
    /// </summary>
    public class PropManager : ContentCache<Prop>
    {
        public PropManager(ContentManager content, StringManager strings) : base(content, (cm, name) => Create(cm.Load<PropData>(name), strings)) { }

        private static Prop Create(PropData data, StringManager strings)
        {
            // A prop without an LODModel uses its Model for both: LODModel null and Model "m"
            // gives two handles to "m". strings.Add runs on every load, a Reload included.
            return new Prop(strings.Add(data.Name), strings.Add(data.Category), new Handle<Model>(data.Model),
                new Handle<Model>(data.LODModel ?? data.Model), new Handle<Material>(data.Material),
                new Handle<ParticleType>(data.Particle), data.Type, data.CostMaterial, data.CostCash);
        }
    }

    public class ParticleManager : ContentCache<ParticleType>
    {
        public ParticleManager(ContentManager content) : base(content, (cm, name) => Create(cm.Load<PolytrailData>(name))) { }

        private static ParticleType Create(PolytrailData data)
        {
            return new ParticleType(ref data);
        }
    }
}
