using Microsoft.Xna.Framework;

namespace ProjectB
{
    /// <summary>
    /// A position and its matrix.
    /// </summary>
    public class Transform
    {
        public Vector3 Position { get { return Matrix.Translation; } }
        public Matrix Matrix = Matrix.Identity;
    }

    /// <summary>
    /// Position, rotation and scale of an object; Local and World are its transform (an object has
    /// no parent, so both are the same).
    /// </summary>
    public class Spatial
    {
        public Spatial()
        {
            m_rotation = Quaternion.Identity;
            m_scale = Vector3.One;
            m_transform = new Transform();
        }

        public Vector3 Position { get { return m_position; } set { m_position = value; m_dirty = true; } }
        public Quaternion Rotation { get { return m_rotation; } set { m_rotation = value; m_dirty = true; } }
        public Vector3 Scale { get { return m_scale; } set { m_scale = value; m_dirty = true; } }

        public Transform Local
        {
            get
            {
                if (m_dirty)
                {
                    m_transform.Matrix = Matrix.CreateScale(m_scale) * Matrix.CreateFromQuaternion(m_rotation) * Matrix.CreateTranslation(m_position);
                    m_dirty = false;
                }
                return m_transform;
            }
        }

        public Transform World { get { return Local; } }

        private Vector3 m_position;
        private Quaternion m_rotation;
        private Vector3 m_scale;
        private Transform m_transform;
        private bool m_dirty = true;
    }
}
