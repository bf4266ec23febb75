/*
 * Describes a placeable object type: its name and category handles, full and LOD model handles,
 * material, particle type, usage kind, and material and cash costs. The constructor turns the type
 * string into a PropUsage value. The properties read and write the stored fields, and all of them
 * are settable except Particle.
 */
#region Using Statements
using System;

// types
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace ProjectB
{
    public class Prop
    {
        /// <summary>
        /// The intended usage of the prop
        /// </summary>
        public enum PropUsage
        {
            Internal,
            Visible,
            Design,
            Unknown
        };

        /// <summary>
        /// Construct a new prop
        /// </summary>
        public Prop(Handle<string> name, 
            Handle<string> category, 
            Handle<Model> model, 
            Handle<Model> lodModel, 
            Handle<Material> material,
            Handle<ParticleType> particle,
            string type, 
            int costMaterial, 
            int costCash)
        {
            m_name = name;
            m_category = category;
            m_model = model;
            m_lodModel = lodModel;
            m_material = material;
            m_particle = particle;
            CostMaterial = costMaterial;
            CostCash = costCash;

            // Matching ignores case, and the text "Placeable" maps to Visible. The string
            // "Visible" itself, a null, or any other text gives Unknown. For example, "placeable"
            // becomes Visible and "visible" becomes Unknown.
            if (String.Equals(type, "Internal", StringComparison.InvariantCultureIgnoreCase))
            {
                m_type = PropUsage.Internal;
            }
            else if (String.Equals(type, "Placeable", StringComparison.InvariantCultureIgnoreCase))
            {
                m_type = PropUsage.Visible;
            }
            else if (String.Equals(type, "Design", StringComparison.InvariantCultureIgnoreCase))
            {
                m_type = PropUsage.Design;
            }
            else
            {
                m_type = PropUsage.Unknown;
            }
        }

        /// <summary>
        /// Getter and setters for data
        /// </summary>
        public Handle<string> Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public Handle<string> Category
        {
            get { return m_category; }
            set { m_category = value; }
        }

        public Handle<Model> Model
        {
            get { return m_model; }
            set { m_model = value; }
        }

        public Handle<Model> LODModel
        {
            get { return m_lodModel; }
            set { m_lodModel = value; }
        }

        public Handle<Material> Material
        {
            get { return m_material; }
            set { m_material = value; }
        }

        public PropUsage Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Particle has no setter, but m_particle is a public field and can still be assigned
        /// directly.
        /// </summary>
        public Handle<ParticleType> Particle
        {
            get { return m_particle; }
        }

        // The data
        private Handle<string> m_name;
        private Handle<string> m_category;
        private Handle<Model> m_model;
        private Handle<Model> m_lodModel;
        private Handle<Material> m_material;
        public Handle<ParticleType> m_particle;
        private PropUsage m_type;

        /// <summary>
        /// Both costs are stored exactly as passed to the constructor, with no range check.
        /// </summary>
        public int CostMaterial;
        public int CostCash;
    }
}
