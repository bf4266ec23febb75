using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    /// <summary>
    /// One mesh of camera-facing quads, one per live particle, rebuilt by each Update. Every
    /// particle type in the content uses mat_def, so one mesh holds them all.
    /// </summary>
    public class ParticleGeometry
    {
        public ParticleGeometry(BufferFactory buffers)
        {
            int vertexCount = ParticleController.MAXPARTICLES * 4;
            m_positions = new Vector3[vertexCount];
            m_colors = new Color[vertexCount];
            Vector2[] texCoords = new Vector2[vertexCount];
            ushort[] indices = new ushort[ParticleController.MAXPARTICLES * 6];
            for (int q = 0; q < ParticleController.MAXPARTICLES; ++q)
            {
                // Corners: 0 top left, 1 top right, 2 bottom left, 3 bottom right, drawn as the
                // clockwise triangles 0-1-2 and 2-1-3.
                int v = q * 4;
                texCoords[v] = new Vector2(0.0f, 0.0f);
                texCoords[v + 1] = new Vector2(1.0f, 0.0f);
                texCoords[v + 2] = new Vector2(0.0f, 1.0f);
                texCoords[v + 3] = new Vector2(1.0f, 1.0f);
                int i = q * 6;
                indices[i] = (ushort)v;
                indices[i + 1] = (ushort)(v + 1);
                indices[i + 2] = (ushort)(v + 2);
                indices[i + 3] = (ushort)(v + 2);
                indices[i + 4] = (ushort)(v + 1);
                indices[i + 5] = (ushort)(v + 3);
            }

            m_mesh = new Mesh(new Handle<Material>("mat_def"));
            m_mesh.PositionBuffer = buffers.CreatePositionBuffer(vertexCount);
            m_mesh.TexCoordBuffer = buffers.CreateTexCoordBuffer(vertexCount);
            m_mesh.ColorBuffer = buffers.CreateColorBuffer(vertexCount);
            m_mesh.IndexBuffer = buffers.CreateIndexBuffer(indices.Length);
            m_mesh.TexCoords = texCoords;
            m_mesh.Indices = indices;
            m_mesh.FinalizeBinding();
            m_mesh.PrimitiveCount = 0;

            // The quads are in world space and fade, so the entity is neither culled by its bound
            // nor drawn opaque.
            MeshEntity entity = new MeshEntity(m_mesh);
            entity.NoCull = true;
            entity.ForceAlpha = true;
            Meshes = new List<MeshEntity>();
            Meshes.Add(entity);
        }

        public List<MeshEntity> Meshes;

        /// <summary>
        /// The positions last written to the position buffer (which cannot be read back): four
        /// corners per live particle, in the order drawn.
        /// </summary>
        public Vector3[] Positions
        {
            get { return m_positions; }
        }

        /// <summary>
        /// Writes a quad of the particle's size facing the camera for each live particle, colored
        /// with its color and opacity, and trims the mesh to them.
        /// </summary>
        public void Update(RunTime runTime, Camera camera, ParticleController particles)
        {
            // The view matrix's columns are the camera's right and up in world space.
            Matrix view = camera.View;
            Vector3 right = new Vector3(view.M11, view.M21, view.M31);
            Vector3 up = new Vector3(view.M12, view.M22, view.M32);

            PolytrailGroup group = particles.Group;
            int count = 0;
            for (int i = 0; i < group.Alive.Length; ++i)
            {
                if (!group.Alive[i])
                {
                    continue;
                }
                float half = group.Sizes[i] * 0.5f;
                Vector3 r = right * half;
                Vector3 u = up * half;
                Vector3 p = group.Positions[i];
                int v = count * 4;
                m_positions[v] = p - r + u;
                m_positions[v + 1] = p + r + u;
                m_positions[v + 2] = p - r - u;
                m_positions[v + 3] = p + r - u;

                Vector4 c = group.Colors[i];
                c.W *= group.Opacities[i];
                Color color = new Color(c);
                m_colors[v] = color;
                m_colors[v + 1] = color;
                m_colors[v + 2] = color;
                m_colors[v + 3] = color;
                ++count;
            }

            if (count > 0)
            {
                m_mesh.PositionBuffer.SetData(m_positions, 0, count * 4);
                m_mesh.ColorBuffer.SetData(m_colors, 0, count * 4);
            }
            m_mesh.PrimitiveCount = count * 2;
        }

        private Mesh m_mesh;
        private Vector3[] m_positions;
        private Color[] m_colors;
    }
}
