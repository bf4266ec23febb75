using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ProjectB
{
    /// <summary>
    /// The terrain geometry builds all geometry for terrain rendering.
    /// </summary>
    public class TerrainGeometry
    {
        public const int GRIDHEIGHT = 10;
        public const int GRIDWIDTH = 10;
        private const int CHUNKWIDTH = 32;
        private const int CHUNKWIDTHH = 16;
        private const int CHUNKVERTWIDTH = 33;
        private const int CHUNKVERTCOUNT = 1089;
        private const int CHUNKTRIANGLECOUNT = 2048;
        private const int CHUNKINDEXCOUNT = 6144;
        private const float CHUNKWIDTHF = 256.0f;
        private const float CHUNKWIDTHFINV = 1.0f / CHUNKWIDTHF;
        private const float CHUNKWIDTHHF = 128.0f;

        private TerrainChunk[] m_chunkGrid;

        private IndexBuffer m_indexBuffer;

        private List<MeshEntity> m_meshesLOD0;
        private EventPool m_events;

        /// <summary>
        /// Construct the geometry of the specified terrain.
        /// </summary>
        public TerrainGeometry(BufferFactory bufferFactory)
        {
            //create the index bufer (same across all meshes)
            var ib = bufferFactory.CreateIndexBuffer(CHUNKINDEXCOUNT);
            ushort[] indices = new ushort[CHUNKINDEXCOUNT];
            int ib_i = 0;
            for (int j = 0; j < CHUNKWIDTH; ++j)
            {
                for (int i = 0; i < CHUNKWIDTH; ++i)
                {
                    int x0 = i;
                    int x1 = i + 1;
                    // Vertices are stored row by row with 33 per row, so the vertex at column x of
                    // row j sits at index x + 33 * j. For example, j = 1, i = 2 gives c = 35 and a
                    // = 68.
                    int y0 = (CHUNKVERTWIDTH) * j; //row 0
                    int y1 = (CHUNKVERTWIDTH) * (j + 1); //row 1

                    ushort a = (ushort)(x0 + y1);
                    ushort b = (ushort)(x1 + y1);
                    ushort c = (ushort)(x0 + y0);
                    ushort d = (ushort)(x1 + y0);
                    // Each quad becomes the two triangles d-c-a and a-b-d, which share the
                    // diagonal a-d. 32 * 32 quads * 6 indices fills exactly CHUNKINDEXCOUNT
                    // (6144). The highest index is 32 + 33 * 32 = 1088, which still fits in a
                    // ushort.
                    indices[ib_i++] = d;
                    indices[ib_i++] = c;
                    indices[ib_i++] = a;
                    indices[ib_i++] = a;
                    indices[ib_i++] = b;
                    indices[ib_i++] = d;
                }
            }
            ib.SetData(indices);
            m_indexBuffer = ib;

            //get the material we're gonna use for all of these
            var mat = new Handle<Material>("mat_terrain");

            //grab a list of meshes to render
            m_meshesLOD0 = new List<MeshEntity>();

            //setup the terrain chunks
            m_chunkGrid = new TerrainChunk[GRIDWIDTH * GRIDHEIGHT];
            // Chunk (i, j) is stored at i + j * GRIDWIDTH, the same layout GetChunk reads.
            for(int i = 0; i < GRIDWIDTH; ++i)
            {
                for(int j = 0; j < GRIDHEIGHT; ++j)
                {
                    //make offset mesh
                    var pos = new Vector3(i*CHUNKWIDTHF, j*CHUNKWIDTHF, 0);
                    pos += Terrain.TerrainOffset;

                    //make the mesh
                    var mesh = new Mesh(mat);
                    mesh.PositionBuffer = bufferFactory.CreatePositionBuffer(CHUNKVERTCOUNT);
                    mesh.NormalBuffer = bufferFactory.CreateNormalBuffer(CHUNKVERTCOUNT);
                    mesh.ColorBuffer = bufferFactory.CreateColorBuffer(CHUNKVERTCOUNT);
                    // Every chunk mesh shares this one index buffer, because all chunks use the
                    // same 33 x 33 vertex layout.
                    mesh.IndexBuffer = m_indexBuffer;
                    mesh.FinalizeBinding();

                    //make a terrain chunk to update the mesh
                    var chunk = new TerrainChunk(mesh, pos);
                    m_chunkGrid[i+j*GRIDWIDTH] = chunk;

                    //insert the mesh entity into the mesh list
                    m_meshesLOD0.Add(chunk.MeshEntity);
                }
            }

            m_events = new EventPool();
        }

        /// <summary>
        /// Gets a terrain chunk with i and j coordinates.
        /// </summary>
        private TerrainChunk GetChunk(int i, int j)
        {
            return m_chunkGrid[i + j * GRIDWIDTH];
        }

        /// <summary>
        /// Get the meshes to be rendered.
        /// </summary>
        /// <value>The meshes.</value>
        public List<MeshEntity> Meshes
        {
            get { return m_meshesLOD0; }
        }

        /// <summary>
        /// Update the mesh geometry altogether.
        /// </summary>
        public void Update(Terrain terrain)
        {
            // The whole row width of the terrain arrays, so this refreshes every chunk in the grid.
            Update(terrain, 0, Terrain.TERRAINVWIDTH, 0, Terrain.TERRAINVWIDTH);
        }

        public void Update(Terrain terrain, Vector3 position)
        {
            // Takes the terrain sample nearest the position, then builds a window 16 samples
            // either side, kept inside 0 to TERRAINVWIDTH (321). For example, nearestI = 5 gives a
            // window of 0 to 21.
            int nearestI = Terrain.GetNearestI(position.X);
            int nearestJ = Terrain.GetNearestJ(position.Y);

            var minI = nearestI - CHUNKWIDTHH;
            minI = MathUtil.Max(minI, 0);

            var maxI = nearestI + CHUNKWIDTHH;
            maxI = MathUtil.Min(maxI, Terrain.TERRAINVWIDTH);

            var minJ = nearestJ - CHUNKWIDTHH;
            minJ = MathUtil.Max(minJ, 0);

            var maxJ = nearestJ + CHUNKWIDTHH;
            maxJ = MathUtil.Min(maxJ, Terrain.TERRAINVWIDTH);

            Update(terrain, minI, maxI, minJ, maxJ);
        }

        /// <summary>
        /// The sample range is turned into whole chunks of 32 samples. For example, minI = 40 and
        /// maxI = 72 select chunk columns 1 through 2. Every chunk's
        /// update is done when it returns.
        /// </summary>
        public void Update(Terrain terrain, int minI, int maxI, int minJ, int maxJ)
        {
            //update clamped portion
            var clampedWidth = maxI - minI;
            var clampedHeight = maxJ - minJ;

            var minChunkI = minI / CHUNKWIDTH;
            // The window width in chunks is added to the first chunk, so the result can point past
            // the grid. The clamp below stops it from indexing outside m_chunkGrid.
            var maxChunkI = ((int)(clampedWidth / (float)CHUNKWIDTH) + minChunkI);
            maxChunkI = MathUtil.Min(maxChunkI, GRIDWIDTH-1);

            var minChunkJ = minJ / CHUNKWIDTH;
            var maxChunkJ = ((int)(clampedHeight / (float)CHUNKWIDTH) + minChunkJ); //we can exceed the num grid chunks here
            maxChunkJ = MathUtil.Min(maxChunkJ, GRIDHEIGHT-1); //this check fixes that

            for(int j = minChunkJ; j <= maxChunkJ; ++j)
            {
                for(int i = minChunkI; i <= maxChunkI; ++i)
                {
                    var chunk = GetChunk(i, j);

                    int mini = i * CHUNKWIDTH;
                    int minj = j * CHUNKWIDTH;
                    // The bounds span 33 samples, one more than the chunk width, so neighbouring
                    // chunks share their edge row and column of vertices.
                    int maxi = mini + CHUNKVERTWIDTH;
                    int maxj = minj + CHUNKVERTWIDTH;

                    chunk.SetUpdateBounds(mini, minj, maxi, maxj, Terrain.TERRAINVWIDTH);
                    // A wait event is taken from the pool before each part runs; the part signals it
                    // when it finishes, and m_events.Wait() below waits on those signals.
                    m_events.NextEventWait(out chunk.PositionUpdateEvent);
                    // The source array is assigned first so that the part reads the current terrain
                    // data.
                    chunk.HeightData = terrain.Heights;
                    chunk.SetMeshPositions(null); // on the game thread: SetData waits for it under OpenGL

                    //update normals
                    m_events.NextEventWait(out chunk.NormalUpdateEvent);
                    chunk.NormalData = terrain.Normals;
                    chunk.SetMeshNormals(null);

                    //update colors
                    m_events.NextEventWait(out chunk.ColorUpdateEvent);
                    chunk.ColorData = terrain.Colors;
                    chunk.SetMeshColors(null);
                }
            }

            // Blocks until the position, normal and color work for every queued chunk has been
            // signalled. This keeps the next call from rebinding a chunk that is still in use.
            m_events.Wait();
        }


        /// <summary>
        /// A single chunk of terrain.
        /// </summary>
        private class TerrainChunk
        {
            /// <summary>
            /// Instantiates a new chunk with mesh, and at offset.
            /// </summary>
            public TerrainChunk(Mesh mesh, Vector3 offset)
            {
                m_meshEnt = new MeshEntity(mesh);
                m_meshEnt.Spatial.Position = offset;
                m_offset = offset;
                m_highest = 0;
                m_lowest = 0;

                PositionUpdateEvent = null;
                NormalUpdateEvent = null;
                ColorUpdateEvent = null;

                HeightData = null;
                NormalData = null;
                ColorData = null;
            }

            public void SetUpdateBounds(int minI, int minJ, int maxI, int maxJ, int arrayWidth)
            {
                m_minI = minI;
                m_minJ = minJ;
                m_maxI = maxI;
                m_maxJ = maxJ;
                m_arrayWidth = arrayWidth;
            }

            public MeshEntity MeshEntity
            {
                get { return m_meshEnt; }
            }
            /// <summary>
            /// Runs on the game thread, since SetData waits for it. It fills the 33 x 33 local grid of positions (local x,
            /// local y, height) and derives the vertical bound from the heights it sees.
            /// </summary>
            public void SetMeshPositions(Object obj)
            {
                //declare vars for max and min
                float max = 0.0f;
                float min = 0.0f;

                //offset position per-vertex by 0-32
                int meshIndex = 0;
                for(int j = m_minJ; j < m_maxJ; ++j)
                {
                    for(int i = m_minI; i < m_maxI; ++i)
                    {
                        float fi = i - m_minI;
                        float fj = j - m_minJ;
                        int terrainIndex = i + (j*m_arrayWidth);
                        this.PositionTemp[meshIndex] = new Vector3(fi, fj, this.HeightData[terrainIndex]);

                        // With else-if, a value checked against max is never checked against min.
                        // Because max starts at 0 and never drops below it, no value below min can
                        // be missed.
                        if (this.HeightData[terrainIndex] > max)
                        {
                            max = this.HeightData[terrainIndex];
                        }
                        else if (this.HeightData[terrainIndex] < min)
                        {
                            min = this.HeightData[terrainIndex];
                        }

                        ++meshIndex;
                    }
                }

                //set class values for max and min
                m_highest = max;
                m_lowest = min;

                //height offset is avg of max and min
                float heightOffset = (m_highest + m_lowest) * 0.5f;

                //setup the bound offset vector
                Vector3 boundOffset = new Vector3();
                boundOffset.X = CHUNKWIDTHH;
                boundOffset.Y = CHUNKWIDTHH;
                boundOffset.Z = heightOffset;

                //set bounds values
                m_meshEnt.Bound.Radius = CHUNKWIDTHHF;
                m_meshEnt.Bound.Height = m_highest - heightOffset;
                m_meshEnt.Bound.Offset = boundOffset;

                //set scale
                m_meshEnt.Spatial.Scale = Terrain.TerrainSpatialScale;

                // The mesh receives the reused temp array, so this must finish before the chunk is
                // queued again.
                m_meshEnt.Mesh.Positions = PositionTemp;

                if (this.PositionUpdateEvent != null) //used for update
                {
                    // The field is cleared before signalling, so the event is set once and the
                    // chunk no longer holds it after this update.
                    var old = this.PositionUpdateEvent;
                    this.PositionUpdateEvent = null;
                    old.Set();
                }
            }

            public void SetMeshNormals(Object obj)
            {
                int meshIndex = 0;
                for(int j = m_minJ; j < m_maxJ; ++j)
                {
                    for(int i = m_minI; i < m_maxI; ++i)
                    {
                        int terrainIndex = i + (j*m_arrayWidth);
                        // Copies the 33 x 33 window of the full terrain normal array into mesh
                        // order, using the same indexing as the positions.
                        this.NormalTemp[meshIndex] = this.NormalData[terrainIndex];
                        ++meshIndex;
                    }
                }
                m_meshEnt.Mesh.Normals = NormalTemp;

                if (this.NormalUpdateEvent != null) //used for update
                {
                    var old = this.NormalUpdateEvent;
                    this.NormalUpdateEvent = null;
                    old.Set();
                }
            }

            public void SetMeshColors(Object obj)
            {
                int meshIndex = 0;
                for(int j = m_minJ; j < m_maxJ; ++j)
                {
                    for(int i = m_minI; i < m_maxI; ++i)
                    {
                        int terrainIndex = i + (j*m_arrayWidth);
                        // Colors come from the same window and in the same order as positions and
                        // normals, so the vertex attributes line up.
                        this.ColorTemp[meshIndex] = this.ColorData[terrainIndex];
                        ++meshIndex;
                    }
                }
                m_meshEnt.Mesh.Colors = ColorTemp;

                if (this.ColorUpdateEvent != null) //used for update
                {
                    var old = this.ColorUpdateEvent;
                    this.ColorUpdateEvent = null;
                    old.Set();
                }
            }

            private MeshEntity m_meshEnt;

            private Vector3 m_offset;
            private float m_highest, m_lowest; 

            //makes it easier to just setup one bound block
            private int m_minI, m_minJ, m_maxI, m_maxJ, m_arrayWidth;

            //used to wait on threads finishing the first part of the update
            public ManualResetEvent PositionUpdateEvent, NormalUpdateEvent, ColorUpdateEvent;

            //source for geometry by position
            public float[] HeightData;
            public Vector3[] NormalData;
            public Color[] ColorData;
            private Vector3[] PositionTemp = new Vector3[CHUNKVERTCOUNT];
            private Vector3[] NormalTemp = new Vector3[CHUNKVERTCOUNT];
            private Color[] ColorTemp = new Color[CHUNKVERTCOUNT];
        }
    }
}
