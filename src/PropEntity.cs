using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    /// <summary>
    /// A prop placed in the world: which prop it shows, where, its tint and a bound that fits the
    /// prop's model, kept right when the prop changes.
    /// </summary>
    public class PropEntity
    {
        public PropEntity(Handle<Prop> prop, GameManager game)
        {
            m_game = game;
            Spatial = new Spatial();
            Tint = Vector4.One;
            m_prop = prop;
            FitBound();
        }

        public Handle<Prop> Prop
        {
            get { return m_prop; }
            set
            {
                if (!m_prop.Equals(value))
                {
                    m_prop = value;
                    FitBound();
                }
            }
        }

        /// <summary>
        /// A cylinder around the union of the model's bounding spheres, centred on it (the way
        /// TerrainGeometry sets its chunks' bounds), so GetSphere gives a sphere around it.
        /// </summary>
        private void FitBound()
        {
            Prop prop = m_game.Props.Get(m_prop);
            Model model = prop != null ? m_game.Models.Get(prop.Model) : null;
            if (model == null || model.Meshes.Count == 0)
            {
                Bound = new BoundingCylinder(Vector3.Zero, 1.0f, 1.0f);
                return;
            }
            BoundingSphere sphere = model.Meshes[0].BoundingSphere;
            for (int i = 1; i < model.Meshes.Count; ++i)
            {
                sphere = BoundingSphere.CreateMerged(sphere, model.Meshes[i].BoundingSphere);
            }
            Bound = new BoundingCylinder(sphere.Center, sphere.Radius, sphere.Radius);
        }

        public Spatial Spatial;
        public Vector4 Tint;
        public BoundingCylinder Bound;

        /// <summary>
        /// The builder's intensity when the prop was placed (the strength of a wind prop, say).
        /// </summary>
        public float Intensity = 1.0f;

        private GameManager m_game;
        private Handle<Prop> m_prop;
    }
}
