/*
 * Two single-element vertex structs, each wrapping one Vector3 and describing it to the graphics
 * device as a position or as a normal at offset 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    public struct BufferPositionType : IVertexType
    {
        private Vector3 m_data;
        public Vector3 Value { get { return m_data; } set { m_data = value; } }

        /// <summary>
        /// The declaration is shared static data; the explicit interface property returns this same
        /// instance for every vertex.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0));

        #region IVertexType Members

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
        #endregion
    }

    public struct BufferNormalType : IVertexType
    {
        private Vector3 m_data;
        public Vector3 Value { get { return m_data; } set { m_data = value; } }

        /// <summary>
        /// Same layout as the position struct, differing only in the Normal usage, so the two can
        /// feed separate vertex streams.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0));

        #region IVertexType Members

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
        #endregion
    }
}
