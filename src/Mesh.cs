/*
 * Holds one drawable piece of geometry: a material handle, up to four per-attribute vertex buffers
 * and a 16-bit index buffer. Callers first attach buffers through the Buffer properties and then
 * fill them through the array setters, which do nothing while the matching buffer is unset.
 * Finally they call FinalizeBinding, after which Buffers returns the stream bindings for drawing.
 * Assigning the index buffer or its data resets the drawn triangle count to the full count, and
 * PrimitiveCount can then trim it to draw only a leading part of the indices.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace ProjectB
    {
    public class Mesh
        {
        Handle<Material> m_material;

        VertexBuffer        m_positions;                                                 
        VertexBuffer        m_normals;                                                 
        VertexBuffer        m_uvs;                                                 
        VertexBuffer        m_colors;                                                 
        IndexBuffer         m_indices;

        /// <summary>
        /// Whole triangles in the index buffer; the upper bound for PrimitiveCount.
        /// </summary>
        int                 m_maxPrimitiveCount;

        /// <summary>
        /// Triangles actually drawn, counted from the start of the index buffer.
        /// </summary>
        int                 m_primitiveCount;

        /// <summary>
        /// Null until FinalizeBinding runs.
        /// </summary>
        VertexBufferBinding[] m_bufferArray;

        public Mesh(Handle<Material> material)
            {
            m_material = material;

            m_positions = null;
            m_normals = null;
            m_uvs = null;
            m_colors = null;
            m_indices = null;
            m_bufferArray = null;

            m_maxPrimitiveCount = 0;
            m_primitiveCount = 0;
            }

        public Handle<Material> Material
            {
            get { return m_material;}
            set { m_material = value; }
            }

        /// <summary>
        /// Streams are packed in the order positions, normals, texture coordinates, colors,
        /// skipping unset buffers, so stream numbers shift: with no normals, the texture
        /// coordinates become stream 1. The bindings capture the buffers present now, so call this
        /// again after replacing any buffer.
        /// </summary>
        public void FinalizeBinding()
            {
            List<VertexBuffer> list = new List<VertexBuffer>(4);

            if ( m_positions != null )
                {
               list.Add(m_positions);
                }

            if (m_normals != null)
                {
                list.Add(m_normals);
                }

            if ( m_uvs != null )
                {
                list.Add(m_uvs);
                }

            if ( m_colors != null )
                {
                list.Add(m_colors);
                }


            // With no buffers set, the array is empty rather than null.
            m_bufferArray = new VertexBufferBinding[list.Count];

            for (int i = 0, count = list.Count; i < count; ++i)
                {
                VertexBuffer vb = list[i];

                // Writes straight into the array slot through a reference rather than copying the
                // struct out and back.
                ref VertexBufferBinding v = ref m_bufferArray[i];
                v = new VertexBufferBinding(vb);

                }

            }

        public VertexBufferBinding[] Buffers
            {
            get { return m_bufferArray;}
            }


        /// <summary>
        /// Vertex Buffer loader
        /// </summary>
        public Vector3[] Positions
            {
            // Writes the array from the start of the buffer; it is silently ignored if
            // PositionBuffer has not been assigned yet.
            set 
                {
                if ( m_positions != null )
                    {
                    m_positions.SetData<Vector3>(value);
                    }
                }
            }

        public VertexBuffer PositionBuffer
            {
            get { return m_positions; }
            set { m_positions = value; }
            }

        /// <summary>
        /// The vertex count comes from the position buffer alone and is 0 when that buffer is
        /// unset.
        /// </summary>
        public int VertCount
            {
            get
                {
                if (m_positions == null)
                    return 0;
                return m_positions.VertexCount;
                }
            }

        /// <summary>
        /// Vertex Buffer loader
        /// </summary>
        public Vector3[] Normals
            {
            set
                {
                if (m_normals != null)
                    {
                    m_normals.SetData<Vector3>(value);
                    }
                }
            }

        public VertexBuffer NormalBuffer
            {
            get { return m_normals; }
            set { m_normals = value; }
            }

        /// <summary>
        /// Vertex Buffer loader
        /// </summary>
        public Vector2[] TexCoords
            {
            set
                {
                if (m_uvs != null)
                    {
                    m_uvs.SetData<Vector2>(value);
                    }
                }
            }

        public VertexBuffer TexCoordBuffer
            {
            get { return m_uvs; }
            set { m_uvs = value; }
            }

        /// <summary>
        /// Vertex Buffer loader
        /// </summary>
        public Color[] Colors
            {
            set
                {
                if ( m_colors != null )
                    {
                    m_colors.SetData<Color>(value);
                    }
                }
            }

        public VertexBuffer ColorBuffer
            {
            get { return m_colors; }
            set { m_colors = value; }
            }


        /// <summary>
        /// Index Buffer loader. Also sets the primitive count to 
        /// one third of the number of indices.
        /// </summary>
        public UInt16[] Indices
            {
            set
                {
                if ( m_indices != null )
                    {
                    m_indices.SetData<UInt16>(value);
                    // Integer division drops leftover indices: 8 indices give 2 triangles.
                    m_maxPrimitiveCount = value.Length / 3;
                    m_primitiveCount = m_maxPrimitiveCount;
                    }
                }
            }

        public IndexBuffer IndexBuffer
            {
            get { return m_indices; }
            set 
                { 
                m_indices = value;
                // Reads IndexCount from the new buffer, so value must not be null; the drawn count
                // resets to all triangles.
                m_maxPrimitiveCount = m_indices.IndexCount / 3;
                m_primitiveCount = m_maxPrimitiveCount;
                }
            }

        public int IndexCount
            {
            // Requires an index buffer to be assigned.
            get { return m_indices.IndexCount;}
            }
        /// <summary>
        /// Primitive count descibes how many triangles to render from the index buffer
        /// </summary>
        public int PrimitiveCount
            {
            set
                {
                // Values outside 0..max are ignored and the previous count stays; with a max of 4,
                // setting 6 leaves it unchanged.
                if ( value >=0 && value <= m_maxPrimitiveCount )
                    m_primitiveCount = value;
                }
            get
                {
                return m_primitiveCount;
                }
            }
        }
    }
