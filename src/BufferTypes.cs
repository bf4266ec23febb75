/*
 * Describes single-attribute vertex layouts and creates GPU buffers for them, so a mesh can keep
 * positions, normals, texture coordinates and colors in separate vertex buffers instead of one
 * interleaved buffer. Each struct holds one value and exposes a static VertexDeclaration with a
 * single element at offset 0. XNA reads that declaration through IVertexType when BufferFactory
 * passes the struct type to the VertexBuffer constructor. BufferFactory ties every buffer to the
 * game's graphics device and marks it write-only, so contents go in through SetData, as Mesh's
 * array loaders do.
 */
#region Using Directives

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace ProjectB
    {
    /// <summary>
    /// Texture coordinate buffer descriptor
    /// </summary>
    public struct BufferTexCoordType : IVertexType
        {
        /// <summary>
        /// Texture coordinate data.
        /// </summary>
        Vector2 m_data;

        /// <summary>
        /// Static texture coordinate buffer layout.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(

            new VertexElement(

                 0,
                 VertexElementFormat.Vector2,
                 VertexElementUsage.TextureCoordinate, 0)
            );

        /// <summary>
        /// The struct holds only this Vector2, so its 8-byte size matches the one Vector2 element
        /// declared at offset 0; adding fields would break that match.
        /// </summary>
        public Vector2 Value
            {
            get
                {
                return m_data;
                }
            set
                {
                m_data = value;
                }
            }

        /// <summary>
        /// The explicit implementation hands back the shared static declaration, so every instance
        /// reports the same layout without building a new one.
        /// </summary>
        VertexDeclaration IVertexType.VertexDeclaration
            {
            get { return VertexDeclaration; }
            }
        }

    /// <summary>
    /// Color buffer descriptor
    /// </summary>
    public struct BufferColorType : IVertexType
        {
        /// <summary>
        /// Color data.
        /// </summary>
        Color m_data;

        /// <summary>
        /// Static color buffer layout.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(

            new VertexElement(

                 0,
                 VertexElementFormat.Color,
                 VertexElementUsage.Color, 0)
            );

        /// <summary>
        /// Color packs into 4 bytes, matching the single Color-format element at offset 0.
        /// </summary>
        public Color Value
            {
            get
                {
                return m_data;
                }
            set
                {
                m_data = value;
                }
            }

        VertexDeclaration IVertexType.VertexDeclaration
            {
            get { return VertexDeclaration; }
            }
        }

    public class BufferFactory
        {
        GameManager m_game;

        public BufferFactory(GameManager game)
            {
            m_game = game;
            }

        public VertexBuffer CreatePositionBuffer(int count)
            {
            // The device is read from the game at call time, not at construction, so each buffer
            // is created on whatever device the game holds at that moment; count is a number of
            // vertices, not bytes.
            return new VertexBuffer(m_game.GraphicsDevice,
                                      typeof(BufferPositionType),
                                      count,
                                      BufferUsage.WriteOnly);
            }

        public VertexBuffer CreateNormalBuffer(int count)
            {
            return new VertexBuffer(m_game.GraphicsDevice,
                                      typeof(BufferNormalType),
                                      count,
                                      BufferUsage.WriteOnly);
            }

        public VertexBuffer CreateTexCoordBuffer(int count)
            {
            return new VertexBuffer(m_game.GraphicsDevice,
                                      typeof(BufferTexCoordType),
                                      count,
                                      BufferUsage.WriteOnly);
            }

        public VertexBuffer CreateColorBuffer(int count)
            {
            return new VertexBuffer(m_game.GraphicsDevice,
                                      typeof(BufferColorType),
                                      count,
                                      BufferUsage.WriteOnly);
            }

        /// <summary>
        /// Indices are 16-bit, so one index buffer can address at most 65,536 vertices; count is
        /// the number of indices, not triangles.
        /// </summary>
        public IndexBuffer CreateIndexBuffer(int count)
            {
            return new IndexBuffer(m_game.GraphicsDevice,
                                     typeof(UInt16),
                                     count,
                                     BufferUsage.WriteOnly);
            }
        }

    }
