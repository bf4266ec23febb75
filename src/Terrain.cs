/*
 * Holds a 321 by 321 vertex heightfield that spans world X and Y from -1280 to 1280 at 8 units per
 * vertex. Alongside it are per-vertex normals, colors, lock counters and a fixed Perlin noise
 * table that both constructors build. Heights come from GenerateNewTerrain, ImportData or the
 * editing calls (single vertex, 2x2 or 3x3 groups, Catmull-Rom spline strokes). Each edit that
 * calls PropagateAll then limits the height differences of surrounding vertices in a spiral and
 * recomputes normals, then colors, over the affected square. Queries turn world positions into
 * grid indices by truncation or rounding, and lock counters decide which vertices edits and color
 * recomputation may change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    /// <summary>
    /// Grid vertex (i, j) lives at index i + j * TERRAINVWIDTH, with i along world X and j along
    /// world Y. The position-based methods clamp indices into range, while the private GetHeight,
    /// GetNormal and GetColor accessors do no checking.
    /// </summary>
    public class Terrain
    {
        //We want the bounds to be axis-aligned
        //To do that the verts must be in a grid and we must have an even
        //  number of chunks (currently 10x10)

#region Constants

        //Terrain size and chunk information
        public const int GRIDHEIGHT = 10;
        public const int GRIDWIDTH = 10;
        public const int CHUNKWIDTH = 32;
        /// <summary>
        /// Ten chunks of 32 cells give 320 cells per side, so 321 vertices; the extra vertex closes
        /// the last cell.
        /// </summary>
        public const int TERRAINVWIDTH = GRIDWIDTH * CHUNKWIDTH + 1;
        public const int TERRAINVHEIGHT = GRIDHEIGHT * CHUNKWIDTH + 1;
        /// <summary>
        /// 321 * 321 = 103041 vertices, the length of every per-vertex array that the parameterless
        /// constructor builds.
        /// </summary>
        private const int TERRAINVERTCOUNT = TERRAINVWIDTH * TERRAINVHEIGHT;
        private const int LASTROW = TERRAINVERTCOUNT - TERRAINVWIDTH;

        /// <summary>
        /// Grid vertex 0 sits at world (-1280, -1280); with 8 units per cell, vertex 320 lands at
        /// +1280, matching TERRAINHWIDTHF.
        /// </summary>
        public static readonly Vector3 TerrainOffset = new Vector3(-1280.0f, -1280.0f, 0.0f);
        public static readonly Vector3 TerrainSpatialScale = new Vector3(8.0f, 8.0f, 1.0f);
        /// <summary>
        /// Multiplying by this inverse turns world offsets into grid units; Z stays 1, so heights
        /// are stored in world units.
        /// </summary>
        public static readonly Vector3 TerrainSpatialScaleInv = new Vector3(0.125f, 0.125f, 1.0f);

        // Terrain paint types
        public enum TerrainPalette
        {
            Rock = 0,
            Dirt,
            Grass,
            Snow,
            Water,
            MAX
        }
        /// <summary>
        /// Rock has no weight in any color channel and each other entry puts full weight in one
        /// channel, all with alpha 1; PaintColor blends one of these into the vertex colors.
        /// </summary>
        public static readonly Vector4 TerrainPaletteRock = new Vector4(0, 0, 0, 1.0f);
        public static readonly Vector4 TerrainPaletteDirt = new Vector4(1, 0, 0, 1.0f);
        public static readonly Vector4 TerrainPaletteGrass = new Vector4(0, 1, 0, 1.0f);
        public static readonly Vector4 TerrainPaletteSnow = new Vector4(0, 0, 1, 1.0f);
        
        public const float TERRAINSCALE = 8.0f;
        public const float TERRAINSCALEINV = 1.0f / TERRAINSCALE;
        /// <summary>
        /// These float sizes are in world units: 32 cells * 8 = 256 per chunk and 320 cells * 8 =
        /// 2560 across.
        /// </summary>
        public const float CHUNKWIDTHF = 256;
        public const float TERRAINWIDTHF = 2560;
        public const float TERRAINHWIDTHF = 1280;
        public const float TERRAINHEIGHTF = 2560;
        /// <summary>
        /// Clamp bounds used by ClampToTerrain; they map exactly onto grid indices 0 and 320.
        /// </summary>
        private const float TERRAINSTARTX = -TERRAINHWIDTHF;
        private const float TERRAINSTARTY = -TERRAINHWIDTHF;
        private const float TERRAINENDX = TERRAINHWIDTHF;
        private const float TERRAINENDY = TERRAINHWIDTHF;

		/// <summary>
		/// Slope limit used by PropagateHeight and CalculateColors: 32 height units of difference
		/// per cell of distance.
		/// </summary>
		private const float HEIGHTDELTA = TERRAINSCALE * 4;
        private const float HEIGHTDELTAINV = 1.0f / HEIGHTDELTA;
        public const int MAXALTERDISTANCE = 16;
        public const float MAXALTERDISTANCEF = MAXALTERDISTANCE * TERRAINSCALE;
        
        /// <summary>
        /// CalculateColors switches to its high band above 0.4 * 512 = 204.8.
        /// </summary>
        public const float MAXHEIGHT = 512.0f;
        private const float STARTHEIGHT = 12;
        /// <summary>
        /// Base level around which GenerateNewTerrain spreads the noise.
        /// </summary>
        private const float WATERHEIGHT = 10;
        /// <summary>
        /// Heights below this get the low-band coloring in CalculateColors.
        /// </summary>
        private const float BEACHHEIGHT = 12;

#endregion

        /// <summary>
        /// Row-major height per vertex in world units; edits write it in place and the Heights
        /// property hands out this same array.
        /// </summary>
        private float[] m_heights;
        private Vector3[] m_normals;
        private Color[] m_colors;

        /// <summary>
        /// A counter per vertex rather than a flag: lock calls add their argument, so pairing +n
        /// with -n at the same spot undoes it, and any value above zero counts as locked.
        /// </summary>
        private int[] m_locked;

        //Static data
        private float[] m_perlinNoise;

        private EventPool m_events;

        /// <summary>
        /// Copies the three arrays out of data into new arrays, so later changes to data do not
        /// reach this terrain. It sizes the lock counters to the height count and fills the noise
        /// table the same way as the parameterless constructor.
        /// </summary>
        public Terrain(GameManager game, ref TerrainData data)
        {
            m_heights = new float[data.Heights.Length];
            data.Heights.CopyTo(m_heights, 0);

            m_normals = new Vector3[data.Normals.Length];
            data.Normals.CopyTo(m_normals, 0);

            m_colors = new Color[data.Colors.Length];
            data.Colors.CopyTo(m_colors, 0);

            m_locked = new int[data.Heights.Length];
            m_perlinNoise = new float[TERRAINVERTCOUNT];
            int idx = 0;

            //The random noise seems to be limited to -1,1; so offset and scale appropriately
            float angStep = 20.0f / TERRAINVWIDTH;
            // Samples run from 0 to just under 20 on both axes, in 321 steps of 20/321 (about
            // 0.062).
            float distY = 20.0f / TERRAINVWIDTH;
            float xangle = 0;
            // The outer coordinate advances once per 321-entry row of the table and the inner one
            // along the row, so idx = i * 321 + j.
            for(int i = 0; i < TERRAINVWIDTH; i++)
            {
                float yangle = 0;
                for(int j = 0; j < TERRAINVWIDTH; j++)
                {
                    float perlin = MathUtil.Perlin(xangle, yangle);
                    m_perlinNoise[idx] = perlin;
                    idx++;
                    yangle += distY;
                }
                xangle += angStep;
            }

            m_events = new EventPool();
        }

        /// <summary>
        /// Allocates zeroed arrays at full grid size; heights, normals and colors stay zero until
        /// GenerateNewTerrain or ImportData fills them.
        /// </summary>
        public Terrain()
        {
            m_perlinNoise = new float[TERRAINVERTCOUNT];
            int idx = 0;

            //The random noise seems to be limited to -1,1; so offset and scale appropriately
            float angStep = 20.0f / TERRAINVWIDTH;
            float distY = 20.0f / TERRAINVWIDTH;
            float xangle = 0;
            for(int i = 0; i < TERRAINVWIDTH; i++)
            {
                float yangle = 0;
                for(int j = 0; j < TERRAINVWIDTH; j++)
                {
                    float perlin = MathUtil.Perlin(xangle, yangle);
                    m_perlinNoise[idx] = perlin;
                    idx++;
                    yangle += distY;
                }
                xangle += angStep;
            }

            m_locked = new int[TERRAINVERTCOUNT];
            m_heights = new float[TERRAINVERTCOUNT];
            m_normals = new Vector3[TERRAINVERTCOUNT];
            m_colors = new Color[TERRAINVERTCOUNT];

            m_events = new EventPool();
        }

        /// <summary>
        /// Zeroes every counter, which releases each lock no matter how many times that vertex was
        /// locked.
        /// </summary>
        public void ClearLocks()
        {
            for(int i = 0; i < TERRAINVERTCOUNT; i++)
			{
                m_locked[i] = 0;
            }
        }

        /// <summary>
        /// Builds a fresh heightfield from the noise table, then normals, then colors. It writes
        /// all arrays at TERRAINVERTCOUNT length, so they must be full size.
        /// </summary>
        public void GenerateNewTerrain()
        {
            // Locks are cleared first so no vertex of the old terrain stays locked on the new one.
            ClearLocks();


            int idx;

            for(idx = 0; idx < TERRAINVERTCOUNT; idx++)
            {
                // Noise of 0.5 maps to WATERHEIGHT (10), and each 0.1 of noise moves the height 2
                // units the other way: 0 gives 20 and 1 gives 0.
                m_heights[idx] = WATERHEIGHT - (m_perlinNoise[idx] - 0.5f)*20;
			}

            // Make some mountains
            float step_x = 1f/TERRAINVWIDTH;
            float step_y = 1f/TERRAINVHEIGHT;
            for (int i = 0; i < TERRAINVWIDTH; i++)
            {
                for (int j = 0; j < TERRAINVHEIGHT; j++)
                {
                    // x and y run from -1 at index 0 to about +0.994 at index 320, which centers
                    // the grid on zero.
                    float x = (i * 2 - TERRAINVWIDTH) * step_x;
                    float y = (j * 2 - TERRAINVHEIGHT) * step_y;

                    Vector2 pos = new Vector2 (x, y);

                    // dist is the square of 0.7 times the radius: 0 at the center, about 0.49 at
                    // an edge midpoint and about 0.98 at a corner.
                    float dist = pos.Length()*0.7f;
                    dist *= dist; // Make it a dropoff like a gaussian

                    // Blends the noise height toward -50 by dist, so the middle keeps its noise
                    // and the rim sinks. At an edge midpoint a height of 10 becomes about 10 *
                    // 0.51 - 24.5 = -19.4.
                    m_heights[i + j * TERRAINVWIDTH] = m_heights[i + j * TERRAINVWIDTH] * (1 - dist) + (-50 * dist);
                }
            }


            for(idx = 0; idx < TERRAINVERTCOUNT; idx++)
            {
                // CalculateNormals only covers indices 1 to 319, so this reset is what leaves the
                // border ring pointing straight up.
                m_normals[idx] = new Vector3(0.0f, 0.0f, 1.0f);
            }

            CalculateNormals();

            for(idx = 0; idx < TERRAINVERTCOUNT; idx++)
            {
                // Red comes from the noise table read backwards (entry 103040 - idx) and blue from
                // the forward entry; green is zero.
                m_colors[idx] = new Color((1.0f-m_perlinNoise[TERRAINVERTCOUNT-idx-1]) * 0.5f,
                                          0.0f, m_perlinNoise[idx]);
            }
        }

        /// <summary>
        /// Copies data's arrays in, reusing an existing array when the lengths match and replacing
        /// it otherwise. Arrays taken earlier from Heights, Normals or Colors stay live only in the
        /// first case.
        /// </summary>
        public void ImportData(ref TerrainData data)
        {
            if(m_heights.Length != data.Heights.Length)
            {
                m_heights = new float[data.Heights.Length];
            }
            data.Heights.CopyTo(m_heights, 0);

            if(m_normals.Length != data.Normals.Length)
            {
                m_normals = new Vector3[data.Normals.Length];
            }
            data.Normals.CopyTo(m_normals, 0);

            if(m_colors.Length != data.Colors.Length)
            {
                m_colors = new Color[data.Colors.Length];
            }
            data.Colors.CopyTo(m_colors, 0);
        }

        /// <summary>
        /// Reuses the caller's arrays when they are at least as long as the terrain's and replaces
        /// null or shorter ones. A longer array keeps its entries past the copied length.
        /// </summary>
        public void ExportData(ref TerrainData data)
        {
            if(data.Heights == null || data.Heights.Length < m_heights.Length)
            {
                data.Heights = new float[m_heights.Length];
            }
            m_heights.CopyTo(data.Heights, 0);

            if(data.Normals == null || data.Normals.Length < m_normals.Length)
            {
                data.Normals = new Vector3[m_normals.Length];
            }
            m_normals.CopyTo(data.Normals, 0);

            if(data.Colors == null || data.Colors.Length < m_colors.Length)
            {
                data.Colors = new Color[m_colors.Length];
            }
            m_colors.CopyTo(data.Colors, 0);
        }

        /// <summary>
        /// These return the live arrays, not copies; writing through them changes the terrain
        /// without recomputing normals or colors.
        /// </summary>
        public float[] Heights { get { return m_heights; } }
        public Vector3[] Normals { get { return m_normals; } }
        public Color[] Colors { get { return m_colors; } }
        public int[] LockedVerts { get { return m_locked; } }

        /// <summary>
        /// Skips the outer ring because each normal reads all eight neighbors.
        /// </summary>
        public void CalculateNormals()
        {
            CalculateNormals(1, TERRAINVWIDTH - 2, 1, TERRAINVWIDTH - 2);
        }

        public void CalculateNormals(int i, int j, int alterRadius)
        {
            // Clamped to 1..319 so the eight-neighbor stencil stays inside the grid; for i = 0 and
            // radius 3 the span becomes 1..3.
            int minI = MathUtil.Clamp(i - alterRadius, 1, TERRAINVWIDTH - 2);
            int maxI = MathUtil.Clamp(i + alterRadius, 1, TERRAINVWIDTH - 2);

            int minJ = MathUtil.Clamp(j - alterRadius, 1, TERRAINVWIDTH - 2);
            int maxJ = MathUtil.Clamp(j + alterRadius, 1, TERRAINVWIDTH - 2);

            CalculateNormals(minI, maxI, minJ, maxJ);
        }

        //Recalculate the normals around the given vertex
        public void CalculateNormals(int minI, int maxI, int minJ, int maxJ)
        {
            // Bounds are inclusive and must lie within 1..319, since the stencil reads i ± 1 and j
            // ± 1 unchecked.
            for(int j = minJ; j <= maxJ; j++)
            {
                int j1 = j + 1;
                int j_1 = j - 1;

                for(int i = minI; i <= maxI; i++)
                {
                    int i_1 = i - 1;
                    int i1 = i + 1;
                    float height = GetHeight(i, j);

                    // Vectors to the eight neighbors in cell units: X and Y are one cell, and the
                    // height difference is divided by the 8-unit cell width so Z uses the same
                    // scale.
                    Vector3 f1 = new Vector3(1.0f, 1.0f, (GetHeight(i1, j1) - height) * TERRAINSCALEINV);
                    Vector3 f2 = new Vector3(-1.0f, 1.0f, (GetHeight(i_1, j1) - height) * TERRAINSCALEINV);
                    Vector3 f3 = new Vector3(-1.0f, -1.0f, (GetHeight(i_1, j_1) - height) * TERRAINSCALEINV);
                    Vector3 f4 = new Vector3(1.0f, -1.0f, (GetHeight(i1, j_1) - height) * TERRAINSCALEINV);
                    Vector3 f5 = new Vector3(0.0f, 1.0f, (GetHeight(i, j1) - height) * TERRAINSCALEINV);
                    Vector3 f6 = new Vector3(-1.0f, 0.0f, (GetHeight(i_1, j) - height) * TERRAINSCALEINV);
                    Vector3 f7 = new Vector3(0.0f, -1.0f, (GetHeight(i, j_1) - height) * TERRAINSCALEINV);
                    Vector3 f8 = new Vector3(1.0f, 0.0f, (GetHeight(i1, j) - height) * TERRAINSCALEINV);

                    Vector3 normal = Vector3.Zero;
                    // Crossing consecutive vectors in counterclockwise order gives upward
                    // contributions. On flat ground each diagonal pair gives (0, 0, 2), so the
                    // four sum to 8, or 5.6 after the 0.7 weight. Each axis pair gives (0, 0, 1),
                    // adding 4, and 9.6 normalizes to (0, 0, 1).
                    normal += Vector3.Cross(f1, f2);
                    normal += Vector3.Cross(f2, f3);
                    normal += Vector3.Cross(f3, f4);
                    normal += Vector3.Cross(f4, f1);
                    normal *= 0.7f;
                    normal += Vector3.Cross(f5, f6);
                    normal += Vector3.Cross(f6, f7);
                    normal += Vector3.Cross(f7, f8);
                    normal += Vector3.Cross(f8, f5);
                    normal.Normalize();

                    m_normals[i + TERRAINVWIDTH * j] = normal;
                }
            }
        }

        private float GetHeight(int i, int j)
        {
            return m_heights[i + TERRAINVWIDTH * j];
        }

        private float GetHeight(int idx)
        {
            return m_heights[idx];
        }

        private Vector3 GetNormal(int i, int j)
        {
            return m_normals[i + TERRAINVWIDTH * j];
        }

        private Vector3 GetNormal(int idx)
        {
            return m_normals[idx];
        }

        private Color GetColor(int i, int j)
        {
            return m_colors[i + TERRAINVWIDTH * j];
        }

        private Color GetColor(int idx)
        {
            return m_colors[idx];
        }

        /// <summary>
        /// Truncates to the vertex at the lower corner of the cell holding (x, y). World x = -1276
        /// gives 0.5, so index 0, while GetNearestIndex would round it to 1.
        /// </summary>
        private int GetIndex(float x, float y)
        {
            int nx = MathUtil.Clamp((int)((x - TerrainOffset.X) * TERRAINSCALEINV),
                                0, TERRAINVWIDTH - 1);
            int ny = MathUtil.Clamp((int)((y - TerrainOffset.Y) * TERRAINSCALEINV),
                                0, TERRAINVWIDTH - 1);
            return nx + ny * TERRAINVWIDTH;
        }

        /// <summary>
        /// Rounds to the nearest vertex on both axes; positions beyond the grid clamp to the border
        /// row or column.
        /// </summary>
        private int GetNearestIndex(float x, float y)
        {
            int nx = GetNearestI(x);
            int ny = GetNearestJ(y);
            return nx + ny * TERRAINVWIDTH;
        }

        public Color GetNearestColor(float x, float y)
        {
            return GetColor(GetNearestIndex(x, y));

        }

        public float GetNearestHeight(float x, float y)
        {
            return GetHeight(GetNearestIndex(x, y));
        }

        public float GetSmoothHeight(Vector3 position)
        {
            return GetSmoothHeight(position.X, position.Y);
        }

        /// <summary>
        /// Interpolates over the two triangles of the cell, split along the diagonal from (nx + 1,
        /// ny) to (nx, ny + 1). Indices clamp to 0..319 so nx + 1 stays in range, but dx and dy are
        /// not clamped, so positions outside the grid extend the border cell's plane.
        /// </summary>
        public float GetSmoothHeight(float x, float y)
        {
            x = (x - TerrainOffset.X) * TERRAINSCALEINV;
            y = (y - TerrainOffset.Y) * TERRAINSCALEINV;
            int nx = MathUtil.Clamp((int)x, 0, TERRAINVWIDTH - 2);
            int nx1 = nx + 1;
            int ny = MathUtil.Clamp((int)y, 0, TERRAINVWIDTH - 2);
            int ny1 = ny + 1;

            float dx = x - nx;
            float dy = y - ny;
            float height;
            // Example: world (-1276, -1278) gives grid (0.5, 0.25). Since 0.5 < 0.75, the lower
            // triangle is picked and the result is a + 0.5 * (b - a) + 0.25 * (c - a), where b and
            // c are the +X and +Y neighbors.
            if(dx < 1.0f - dy) //a,b,c
            {
                float a = GetHeight(nx, ny);
                height = a + dx * (GetHeight(nx1, ny) - a) + dy * (GetHeight(nx, ny1) - a);
            }
            else //d,c,b
            {
                // In the upper triangle the plane is built from the opposite corner, weighted by
                // the distances 1 - dx and 1 - dy back from it.
                float d = GetHeight(nx1, ny1);
                height = d + (1.0f - dx) * (GetHeight(nx, ny1) - d) + (1.0f - dy) * (GetHeight(nx1, ny) - d);
            }
            return height; 
        }

        /// <summary>
        /// Tests the nearest vertex rather than the cell and reports it locked when its counter is
        /// above zero.
        /// </summary>
        public bool GetLocked(float x, float y)
        {
            //Don't want to interpolate the lock but
            //  do we want to use the smooth height for finding our verts?
            int index = GetNearestIndex(x, y);
            return m_locked[index] > 0;
        }

        /// <summary>
        /// Clamping X and Y to ±1280 keeps the height query on the grid. At x = 1280 the grid
        /// coordinate is 320, nx clamps to 319 and dx = 1, landing exactly on the border vertex.
        /// </summary>
        public void ClampToTerrain(ref Vector3 vec, out Vector3 vecOut)
        {
            float x = MathUtil.Clamp(vec.X, TERRAINSTARTX, TERRAINENDX);
            float y = MathUtil.Clamp(vec.Y, TERRAINSTARTY, TERRAINENDY);
            vecOut = new Vector3(x, y, GetSmoothHeight(x, y));
        }

        public Vector3 GetSmoothNormal(Vector3 position)
        {
            return GetSmoothNormal(position.X, position.Y);
        }

        /// <summary>
        /// Blends the four corner normals of the cell bilinearly, rather than by triangle as the
        /// height does, and renormalizes. As with the height, dx and dy are not clamped outside the
        /// grid.
        /// </summary>
        public Vector3 GetSmoothNormal(float x, float y)
        {
            x = (x - TerrainOffset.X) * TERRAINSCALEINV;
            y = (y - TerrainOffset.Y) * TERRAINSCALEINV;
            int nx = MathUtil.Clamp((int)x, 0, TERRAINVWIDTH - 2);
            int nx1 = nx + 1;
            int ny = MathUtil.Clamp((int)y, 0, TERRAINVWIDTH - 2);
            int ny1 = ny + 1;

            float dx = x - nx;
            float dy = y - ny;
            Vector3 normal = (1-dx) * GetNormal(nx, ny1);
            normal += dx * GetNormal(nx1, ny1);
            normal *= dy;

            Vector3 normal2 = (1 - dx) * GetNormal(nx, ny);
            normal2 += dx * GetNormal(nx1, ny);
            normal2 *= (1 - dy);

            normal += normal2;
            normal.Normalize();

            return normal;
        }

        public static int GetNearestI(float x)
        {
            // Adding 0.5 before truncating rounds to the nearest vertex; negative offsets truncate
            // toward 0 and then clamp.
            return MathUtil.Clamp((int)(((x - Terrain.TerrainOffset.X) * Terrain.TerrainSpatialScaleInv.X) + 0.5f), 0, TERRAINVWIDTH - 1);
        }

        public static int GetNearestJ(float y)
        {
            return MathUtil.Clamp((int)(((y - Terrain.TerrainOffset.Y) * Terrain.TerrainSpatialScaleInv.Y) + 0.5f), 0, TERRAINVWIDTH - 1);
        }

        /// <summary>
        /// Adds value to the nearest vertex. A locked vertex still changes when the new height
        /// falls below dipBelowHeight, so locks only block edits that keep it above that level. A
        /// change then propagates the slope limit and refreshes normals and colors.
        /// </summary>
        public void AlterClosestHeight(float x, float y, float value, float dipBelowHeight)
        {
            int qx = GetNearestI(x);
            int qy = GetNearestJ(y);

            value *= TerrainSpatialScaleInv.Z;
            int idx = qy * TERRAINVWIDTH + qx;
            float newHeight = m_heights[idx] + value;
            if(m_locked[idx] <= 0 || newHeight < dipBelowHeight)
			{
                m_heights[idx] = newHeight;

                PropagateAll(qx, qy);
            }
        }

        /// <summary>
        /// Stamps a ridge along the Catmull-Rom segment between firstPos and secondPos, with
        /// prevPos and nextPos shaping its tangents. Each newly reached vertex gets the curve
        /// height plus heightOffset, and its two neighbors across the run get the curve height plus
        /// roundOffHeight.
        /// </summary>
        public void SetSplineHeight(ref Vector3 prevPos, ref Vector3 firstPos, ref Vector3 secondPos, ref Vector3 nextPos, 
                                    float roundOffHeight, float dipBelowHeight, bool ignoreLock)
        {
            Vector3 dist = secondPos - firstPos;
            // A zero-length run makes length 0, so step becomes infinite and heightOffset is 0; the
            // curve is then sampled only at t = 0.
            float length = dist.Length()*TERRAINSCALEINV;
            // Length is in cells, so this samples about four points per cell: points 80 world
            // units apart give length 10, step 0.025 and about 41 samples.
            float step = 1.0f / (4.0f * length); //Can't look too far ahead or ridge will have holes in it
            // so we need the tilt back direction
            bool dirX = MathUtil.Abs(dist.X) > MathUtil.Abs(dist.Y);
            // This is how to select a neighbor
            int exI = 0;
            int exJ = 0;
            // If the run is mostly along X, exI = 1 moves the side neighbors in J; otherwise exJ =
            // 1 moves them in I, so the ridge is widened across its direction.
            if(dirX)
            {
                exI = 1;
            }
            else
            {
                exJ = 1;
            }
            //This is so we aren't super low in the middle
            float heightOffset = (length > 0.0f) ? -MathUtil.Abs(((firstPos.Z - secondPos.Z)/length)) : 0.0f;
            // heightOffset is minus the height change per cell: a 20-unit drop over 10 cells gives
            // -2. It lowers the center line, and once added here it lowers the side vertices too.
            roundOffHeight += heightOffset;

            // -1 marks that no vertex has been visited; the first sample always counts as a move
            // because clamped grid indices are never negative.
            int tempIndexI = -1;
            int tempIndexJ = -1;

            float t = 0.0f;
            // The loop always runs at least once, at t = 0.
            while(t <= 1.0f)
            {
                Vector3 pos;
                Vector3.CatmullRom(ref prevPos, ref firstPos, ref secondPos, ref nextPos, t, out pos);

                // Same rounding and clamping as GetNearestI and GetNearestJ, written inline.
                int xInd = MathUtil.Clamp((int)(((pos.X - Terrain.TerrainOffset.X) * Terrain.TerrainSpatialScaleInv.X) + 0.5f), 0, TERRAINVWIDTH - 1);
                int yInd = MathUtil.Clamp((int)(((pos.Y - Terrain.TerrainOffset.Y) * Terrain.TerrainSpatialScaleInv.Y) + 0.5f), 0, TERRAINVWIDTH - 1);

				bool movedI = tempIndexI != xInd;
				bool movedJ = tempIndexJ != yInd;

				// Samples that land on the vertex just handled are skipped, so consecutive samples
				// on one vertex write it only once.
				if(movedI || movedJ)
                {
                    float posHeight = pos.Z * TerrainSpatialScaleInv.Z;
                    int qx1 = MathUtil.Clamp(xInd + exJ, 0, TERRAINVWIDTH - 1);
                    int qy1 = MathUtil.Clamp(yInd + exI, 0, TERRAINVWIDTH - 1);
                    int qx_1 = MathUtil.Clamp(xInd - exJ, 0, TERRAINVWIDTH - 1);
                    int qy_1 = MathUtil.Clamp(yInd - exI, 0, TERRAINVWIDTH - 1);

                    int tempInd = xInd + yInd * TERRAINVWIDTH;
					// Writes happen when the curve is above dipBelowHeight. Below that level they
					// happen only if the center vertex is higher than the curve, so the stroke
					// there can only lower it.
					if(posHeight > dipBelowHeight || m_heights[tempInd] > posHeight)
					{
						// ignoreLock bypasses the counters; otherwise each of the three vertices
						// is checked on its own.
						if(ignoreLock || m_locked[tempInd] <= 0)
						{
							m_heights[tempInd] = posHeight + heightOffset;
						}

						tempInd = qx1 + qy1 * TERRAINVWIDTH;
						if(ignoreLock || m_locked[tempInd] <= 0)
						{
							m_heights[tempInd] = posHeight + roundOffHeight;
						}

						tempInd = qx_1 + qy_1 * TERRAINVWIDTH;
						if(ignoreLock || m_locked[tempInd] <= 0)
						{
							m_heights[tempInd] = posHeight + roundOffHeight;
						}
					}
					// The vertex is remembered even when nothing was written, so repeated samples
					// on it are not tested again.
					tempIndexI = xInd;
					tempIndexJ = yInd;
                }
                t += step;
            }

            // Propagation runs once, from the last vertex reached, so the slope limit and the
            // normal and color refresh center there rather than along the whole stroke.
            if(tempIndexI != -1 && tempIndexJ != -1)
            {
                PropagateAll(tempIndexI, tempIndexJ);
            }
        }

        /// <summary>
        /// Sets the four corners of the cell containing (x, y), found by truncation, to height. A
        /// locked corner changes only when both its current height and the new one are below
        /// dipBelowHeight.
        /// </summary>
        public void SetGroupHeight(float x, float y, float height, float roundness, float dipBelowHeight)
        {
            int i = MathUtil.Clamp((int)((x - Terrain.TerrainOffset.X) * TERRAINSCALEINV), 0, TERRAINVWIDTH - 1);
            int j = MathUtil.Clamp((int)((y - Terrain.TerrainOffset.Y) * TERRAINSCALEINV), 0, TERRAINVWIDTH - 1);
            // il and jl are the +1 neighbors, clamped at 320; on the last row or column the same
            // vertex is written twice.
            int il = MathUtil.Min(TERRAINVWIDTH - 1, i + 1);
            int jl = MathUtil.Min(TERRAINVWIDTH - 1, j + 1);

            height *= TerrainSpatialScaleInv.Z;

            int idx = i + j * TERRAINVWIDTH;
			if(m_locked[idx] <= 0 || (m_heights[idx] < dipBelowHeight && height < dipBelowHeight))
            {
                m_heights[idx] = height;
            }
			
            idx = i + jl * TERRAINVWIDTH;
			if(m_locked[idx] <= 0 || (m_heights[idx] < dipBelowHeight && height < dipBelowHeight))
			{
                m_heights[idx] = height;
			}
			
			idx = il + jl * TERRAINVWIDTH;
			if(m_locked[idx] <= 0 || (m_heights[idx] < dipBelowHeight && height < dipBelowHeight))
			{
                m_heights[idx] = height;
			}
			
			idx = il + j * TERRAINVWIDTH;
			if(m_locked[idx] <= 0 || (m_heights[idx] < dipBelowHeight && height < dipBelowHeight))
			{
                m_heights[idx] = height;
			}

            // Propagation starts only from the lower corner (i, j).
            this.PropagateAll(i, j);
        }

        /// <summary>
        /// Blends height into the 3x3 block around the nearest vertex with falling weights:
        /// roundness at the center, 0.9 of it on the four edge neighbors and 0.63 of it on the
        /// corners. With roundness 1, target 20 and old heights 0, the results are 20, 18 and 12.6.
        /// </summary>
        public void SetNearestGroupHeight(float x, float y, float height, float roundness, float dipBelowHeight)
        {
            int i = GetNearestI(x);
            int j = GetNearestJ(y);
            // il and ir are i - 1 and i + 1, and jr and jl are j - 1 and j + 1, each clamped to
            // the grid. On a border the clamped neighbor is the center row or column again, so
            // those vertices are blended more than once.
            int il = MathUtil.Max(0, i - 1);
            int ir = MathUtil.Min(TERRAINVWIDTH - 1, i + 1);
            int jl = MathUtil.Min(TERRAINVWIDTH - 1, j + 1);
            int jr = MathUtil.Max(0, j - 1);

            height *= TerrainSpatialScaleInv.Z;


            float invRoundness = 1.0f - roundness;

            int idx = i + j * TERRAINVWIDTH;
			if(m_locked[idx] <= 0 || (m_heights[idx] < dipBelowHeight && height < dipBelowHeight))
            {
                m_heights[idx] = height * roundness + m_heights[idx] * invRoundness;
            }
            roundness *= 0.9f;
            invRoundness = 1.0f - roundness;

            idx = i + jl * TERRAINVWIDTH;
			if(m_locked[idx] <= 0 || (m_heights[idx] < dipBelowHeight && height < dipBelowHeight))
			{
                m_heights[idx] = height * roundness + m_heights[idx] * invRoundness;
			}
            idx = i + jr * TERRAINVWIDTH;
			if(m_locked[idx] <= 0 || (m_heights[idx] < dipBelowHeight && height < dipBelowHeight))
			{
                m_heights[idx] = height * roundness + m_heights[idx] * invRoundness;
			}
            idx = il + j * TERRAINVWIDTH;
			if(m_locked[idx] <= 0 || (m_heights[idx] < dipBelowHeight && height < dipBelowHeight))
			{
                m_heights[idx] = height * roundness + m_heights[idx] * invRoundness;
			}
            idx = ir + j * TERRAINVWIDTH;
			if(m_locked[idx] <= 0 || (m_heights[idx] < dipBelowHeight && height < dipBelowHeight))
			{
                m_heights[idx] = height * roundness + m_heights[idx] * invRoundness;
			}

            roundness *= 0.7f;
            invRoundness = 1.0f - roundness;

            idx = il + jl * TERRAINVWIDTH;
			if(m_locked[idx] <= 0 || (m_heights[idx] < dipBelowHeight && height < dipBelowHeight))
            {
                m_heights[idx] = height * roundness + m_heights[idx] * invRoundness;
            }
            idx = il + jr * TERRAINVWIDTH;
			if(m_locked[idx] <= 0 || (m_heights[idx] < dipBelowHeight && height < dipBelowHeight))
			{
                m_heights[idx] = height * roundness + m_heights[idx] * invRoundness;
			}
            idx = ir + jl * TERRAINVWIDTH;
			if(m_locked[idx] <= 0 || (m_heights[idx] < dipBelowHeight && height < dipBelowHeight))
			{
                m_heights[idx] = height * roundness + m_heights[idx] * invRoundness;
			}
            idx = ir + jr * TERRAINVWIDTH;
			if(m_locked[idx] <= 0 || (m_heights[idx] < dipBelowHeight && height < dipBelowHeight))
			{
                m_heights[idx] = height * roundness + m_heights[idx] * invRoundness;
			}

            this.PropagateAll(i, j);
        }

        /// <summary>
        /// Locks or unlocks a world-space circle by adding locked to every vertex within radius; a
        /// zero value does nothing. Unlike LockAndColor, the center here is found by truncation.
        /// </summary>
        public void SetLocks(float x, float y, float radius, int minVertRadius, int locked)
        {
			if(locked != 0)
			{
            	Vector2 from = new Vector2();
            	from.X = (x - TerrainOffset.X) * Terrain.TERRAINSCALEINV;
            	from.Y = (y - TerrainOffset.Y) * Terrain.TERRAINSCALEINV;
            	radius *= Terrain.TERRAINSCALEINV;
            	radius += 0.01f; //So we definitely get the ends of the whole unit circle

				// minVertRadius widens only the scanned box. Which vertices change is still
				// decided by the circle test, so it adds none outside radius.
				int intRadius = (int)(radius) + minVertRadius;
				int centerI = MathUtil.Clamp((int)(from.X), 0, TERRAINVWIDTH-1);
				int centerJ = MathUtil.Clamp((int)(from.Y), 0, TERRAINVWIDTH-1);

				// For 20 world units the radius becomes 2.51 cells and intRadius becomes 2 plus
				// minVertRadius. The box runs from the center minus intRadius to the center plus
				// intRadius plus 1.
				int minI = MathUtil.Clamp(centerI - intRadius, 0, TERRAINVWIDTH-2);
				int maxI = MathUtil.Clamp(centerI + intRadius + 1, 0, TERRAINVWIDTH-2);
				int minJ = MathUtil.Clamp(centerJ - intRadius, 0, TERRAINVWIDTH-2);
				int maxJ = MathUtil.Clamp(centerJ + intRadius + 1, 0, TERRAINVWIDTH-2);
				SetLocks(locked, radius, from, minI, maxI, minJ, maxJ);
			}
        }

        /// <summary>
        /// Blends a palette color into a circle of vertex colors with strength intensity, scaled by
        /// distance. It passes locked as 0, so no locks change, and Water and MAX fall through to
        /// Rock.
        /// </summary>
        public void PaintColor(TerrainPalette type, float x, float y, float radius, int minVertRadius, float intensity)
        {
            // Intensity applies to R, G and B; the alpha weight is 0.
            Vector4 intens = new Vector4(intensity, intensity, intensity, 0.0f);
            Vector4 color;
            switch (type)
            {
                case Terrain.TerrainPalette.Rock:
                    color = TerrainPaletteRock;
                    break;
                case Terrain.TerrainPalette.Dirt:
                    color = TerrainPaletteDirt;
                    break;
                case Terrain.TerrainPalette.Grass:
                    color = TerrainPaletteGrass;
                    break;
                case Terrain.TerrainPalette.Snow:
                    color = TerrainPaletteSnow;
                    break;
                default:
                    color = TerrainPaletteRock;
                    break;
            }
            LockAndColor(x, y, radius, minVertRadius, 0, ref color, ref intens);
        }

        /// <summary>
        /// Shared path for painting: converts to grid units, rounds the center to the nearest
        /// vertex, adds lock counts when locked is nonzero, then blends color over the same circle.
        /// </summary>
        public void LockAndColor(float x, float y, float radius, int minVertRadius, int locked, 
                                ref Vector4 color, ref Vector4 intensity)
        {
            Vector2 from = new Vector2();
            from.X = (x - TerrainOffset.X) * Terrain.TERRAINSCALEINV;
            from.Y = (y - TerrainOffset.Y) * Terrain.TERRAINSCALEINV;
            radius *= Terrain.TERRAINSCALEINV;
            radius += 0.01f; //So we definitely get the ends of the whole unit circle

			int intRadius = (int)(radius) + minVertRadius;
            int centerI = MathUtil.Clamp((int)(from.X + 0.5f), 0, TERRAINVWIDTH-1);
            int centerJ = MathUtil.Clamp((int)(from.Y + 0.5f), 0, TERRAINVWIDTH-1);

			int minI = MathUtil.Clamp(centerI - intRadius, 0, TERRAINVWIDTH-2);
			int maxI = MathUtil.Clamp(centerI + intRadius + 1, 0, TERRAINVWIDTH-2);
			int minJ = MathUtil.Clamp(centerJ - intRadius, 0, TERRAINVWIDTH-2);
			int maxJ = MathUtil.Clamp(centerJ + intRadius + 1, 0, TERRAINVWIDTH-2);

            if(locked != 0)
            {
                SetLocks(locked, radius, from, minI, maxI, minJ, maxJ);
            }
            SetColors(ref color, ref intensity, radius, from, minI, maxI, minJ, maxJ);
        }

        /// <summary>
        /// Recomputes the procedural colors over the whole square box around the point, ignoring
        /// locks. There is no circle test, so the corners of the box are recolored too.
        /// </summary>
        public void AutoColor(float x, float y, float radius, int minVertRadius)
        {
            Vector2 from = new Vector2();
            from.X = (x - TerrainOffset.X) * Terrain.TERRAINSCALEINV;
            from.Y = (y - TerrainOffset.Y) * Terrain.TERRAINSCALEINV;
            radius *= Terrain.TERRAINSCALEINV;
            radius += 0.01f; //So we definitely get the ends of the whole unit circle

			int intRadius = (int)(radius) + minVertRadius;
            int centerI = MathUtil.Clamp((int)(from.X + 0.5f), 0, TERRAINVWIDTH-1);
            int centerJ = MathUtil.Clamp((int)(from.Y + 0.5f), 0, TERRAINVWIDTH-1);

			int minI = MathUtil.Clamp(centerI - intRadius, 0, TERRAINVWIDTH-2);
			int maxI = MathUtil.Clamp(centerI + intRadius + 1, 0, TERRAINVWIDTH-2);
			int minJ = MathUtil.Clamp(centerJ - intRadius, 0, TERRAINVWIDTH-2);
			int maxJ = MathUtil.Clamp(centerJ + intRadius + 1, 0, TERRAINVWIDTH-2);

            // Calling the range overload directly lets the box start at index 0, where
            // CalculateColors relies on its own neighbor clamps.
            CalculateColors(minI, maxI, minJ, maxJ, true);

        }


		/// <summary>
		/// Adds locked to each vertex in the inclusive box whose grid distance from pos is within
		/// radius; pos and radius are both in cells.
		/// </summary>
		public void SetLocks(int locked, float radius, Vector2 pos, int minI, int maxI, int minJ, int maxJ)
		{
			float radSq = radius * radius;
            for(int j = minJ; j <= maxJ; j++)
            {
                for(int i = minI; i <= maxI; i++)
                {
                    Vector2 relPos = new Vector2();
                    relPos.X = i - pos.X;
                    relPos.Y = j - pos.Y;

                    if(relPos.LengthSquared() <= radSq)
					{
                        m_locked[i + j * TERRAINVWIDTH] += locked;
					}
                }
            }
		}

        /// <summary>
        /// Blends color into each vertex within radius using per-channel weights of intensity *
        /// delta, where delta falls from 1 at pos to a floor of 0.1 at the rim.
        /// </summary>
        public void SetColors(ref Vector4 color, ref Vector4 intensity, float radius, Vector2 pos, int minI, int maxI, int minJ, int maxJ)
        {
            float radSq = radius * radius;
            // Callers in this class add 0.01 to radius before passing it, so this inverse stays
            // finite.
            float invRad = 1.0f / radius;

            for(int j = minJ; j <= maxJ; j++)
            {
                for(int i = minI; i <= maxI; i++)
                {
                    Vector2 relPos = new Vector2();
                    relPos.X = i - pos.X;
                    relPos.Y = j - pos.Y;
                    float radSqTemp = relPos.LengthSquared();

                    if(radSqTemp <= radSq)
					{
                        float stren = relPos.Length();
                        Vector4 prevColor = m_colors[i + j * TERRAINVWIDTH].ToVector4();

                        // Example: radius 2.51 and distance 1 give delta 1 - 1/2.51 = 0.60. Any
                        // vertex past 90% of the radius gets the 0.1 floor.
                        float delta = MathUtil.Max(1.0f - stren * invRad, 0.1f);

                        Vector4 preI = (intensity * delta);
                        Vector4 result;
                        MathUtil.Lerp(ref prevColor, ref color, ref preI, out result);
                        m_colors[i + j * TERRAINVWIDTH] = new Color(result);
					}
                }
            }
        }

        /// <summary>
        /// Adds locked to the 3x3 block around the nearest vertex. On a border the clamped
        /// neighbors repeat, so a vertex can receive several increments; unlocking with -locked at
        /// the same position cancels them exactly.
        /// </summary>
        public void LockGroupHeight(float x, float y, int locked)
        {
            int i = GetNearestI(x);
            int j = GetNearestJ(y);
            int il = MathUtil.Max(0, i - 1);
            int ir = MathUtil.Min(TERRAINVWIDTH - 1, i + 1);
            int jl = MathUtil.Min(TERRAINVWIDTH - 1, j + 1);
            int jr = MathUtil.Max(0, j - 1);

            int idx = i + j * TERRAINVWIDTH;
            m_locked[idx] += locked;

            idx = i + jr * TERRAINVWIDTH;
            m_locked[idx] += locked;

            idx = i + jl * TERRAINVWIDTH;
            m_locked[idx] += locked;

            idx = il + j * TERRAINVWIDTH;
            m_locked[idx] += locked;

            idx = ir + j * TERRAINVWIDTH;
            m_locked[idx] += locked;

            idx = il + jr * TERRAINVWIDTH;
            m_locked[idx] += locked;

            idx = il + jl * TERRAINVWIDTH;
            m_locked[idx] += locked;

            idx = ir + jr * TERRAINVWIDTH;
            m_locked[idx] += locked;

            idx = ir + jl * TERRAINVWIDTH;
            m_locked[idx] += locked;
        }
        //-----------------
        //-- For Gameplay
        //-----------------

        //Sets the height of a given vertex and all verticies nearby
        //This changes the heights of a bunch of verticies at once so we need to use it carefully
        private void PropagateAll(int i, int j)
        {
            // PropagateHeight reports how far out it changed anything, and normals then colors are
            // recomputed over that square. Colors come second because they read the new normals,
            // and they skip locked vertices.
            int alter;
            PropagateHeight(i, j, m_heights[i + j * TERRAINVWIDTH], out alter);
            this.CalculateNormals(i, j, alter);
            this.CalculateColors(i, j, alter, false);
        }

        /// <summary>
        /// Walks an outward square spiral around (i, j) and moves each unlocked vertex back within
        /// centerHeight ± perc, where perc grows with distance from the center.
        /// </summary>
        private void PropagateHeight(int i, int j, float centerHeight, out int alterRadius)
        {
            alterRadius = 0;
            const int MAX = CHUNKWIDTH;
            Vector2 cen = new Vector2(i, j);

            // This is a spiral by the way
            int stepCount = 0;
            int stepDir = -1; //1 means positing X, x_y
                              // 0 does not move in that axis
            while(stepCount <= MAX)
            {
                // Leg lengths go 1, 1, 2, 2, 3, 3, ... and the direction flips each round: +1 in i
                // and j, then -2, then +3, so after round k the walker sits about k/2 cells from
                // the center. Rounds run while stepCount ≤ 32, so the last one has 33 steps and
                // the spiral reaches about 17 cells out.
                stepCount++;
                stepDir *= -1;
                // When the current row is off the grid, the whole i leg is skipped in one jump;
                // the j leg below does the same for an off-grid column. The walk keeps going so it
                // can come back onto the grid.
                if((j < 0) || (j >= TERRAINVWIDTH))
                {
                    i += (stepDir * stepCount);
                }
                else
                {
                    // take step
                    for(int sz = 0; sz < stepCount; sz++)
                    {
                        i += stepDir;
                        if((i >= 0) && (i < TERRAINVWIDTH))
                        {
                            Vector2 diff = new Vector2(i, j) - cen;
                            // The allowed difference is 32 per cell of distance, damped near the
                            // center by Saturate(0.2 * d + 0.1). So d = 1 allows 32 * 0.3 = 9.6, d
                            // = 2 allows 64 * 0.5 = 32, and from d = 4.5 on the full 32 * d
                            // applies.
                            float perc = diff.Length() * HEIGHTDELTA; 

                            //make it flat around where the changes occour
                            perc *= MathUtil.Saturate(diff.Length() * 0.2f + 0.1f);

                            int index = i + j * TERRAINVWIDTH;
                            {
                                if(m_locked[index] <= 0)
                                {
                                    float height = m_heights[index];
                                    float delta = (height - centerHeight);
                                    // Only vertices outside the band are moved, onto its nearest
                                    // edge; alterRadius keeps the leg length of the latest change.
                                    if(delta > perc)
                                    {
                                        m_heights[index] = centerHeight + perc;
                                        alterRadius = stepCount;
                                    }
                                    else if(delta < -perc)
                                    {
                                        m_heights[index] = centerHeight - perc;
                                        alterRadius = stepCount;
                                    }
                                }
                            }
                        }
                    }
                }

                if((i >= 0) && (i < TERRAINVWIDTH))
                {
                    for(int sz = 0; sz < stepCount; sz++)
                    {
                        j += stepDir;
                        if((j >= 0) && (j < TERRAINVWIDTH))
                        {
                            Vector2 diff = new Vector2(i, j) - cen;
                            float perc = diff.Length() * HEIGHTDELTA;
                             
                            //make it flat around where the changes occour
                            perc *= MathUtil.Saturate(diff.Length() * 0.2f + 0.1f);


                            int index = i + j * TERRAINVWIDTH;
                            {
                                if(m_locked[index] <= 0)
                                {
                                    float height = m_heights[index];
                                    float delta = (height - centerHeight);
                                    if(delta > perc)
                                    {
                                        m_heights[index] = centerHeight + perc;
                                        alterRadius = stepCount;
                                    }
                                    else if(delta < -perc)
                                    {
                                        m_heights[index] = centerHeight - perc;
                                        alterRadius = stepCount;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    j += (stepDir * stepCount);
                }
            }
            // The walker is about half the leg length from the center, hence the halving, and then
            // 2 is added. Changes last seen on a 10-step leg give 7, and no change at all gives 2.
            alterRadius = alterRadius / 2;
            alterRadius = alterRadius + 2;
        }

        /// <summary>
        /// Clamps the square to 1..319 before recomputing; with ignoreLock false, locked vertices
        /// keep their colors.
        /// </summary>
        public void CalculateColors(int i, int j, int alterRadius, bool ignoreLock)
        {
            int minI = MathUtil.Clamp(i - alterRadius, 1, TERRAINVWIDTH - 2);
            int maxI = MathUtil.Clamp(i + alterRadius, 1, TERRAINVWIDTH - 2);

            int minJ = MathUtil.Clamp(j - alterRadius, 1, TERRAINVWIDTH - 2);
            int maxJ = MathUtil.Clamp(j + alterRadius, 1, TERRAINVWIDTH - 2);

            CalculateColors(minI, maxI, minJ, maxJ, ignoreLock);
        }

        //Recalculate the colors around the given vertex
        public void CalculateColors(int minI, int maxI, int minJ, int maxJ, bool ignoreLock)
        {
            // Each color depends on the height, the normal's Z, the noise table and draws from a
            // seed chain built from the vertex index, so normals must be current before this runs.
            for(int j = minJ; j <= maxJ; j++)
            {
                for(int i = minI; i <= maxI; i++)
                {
                    int idx = i + j * TERRAINVWIDTH;
                    if(m_locked[idx] <= 0 || ignoreLock)
                    {
                        Vector3 color;

                        float height = m_heights[idx];
                        MathUtil.SeedChain seed = new MathUtil.SeedChain(idx);
                        // Three bands: below BEACHHEIGHT (12), above 204.8, and the range between.
                        if(height < BEACHHEIGHT)
                        {
                            float value = m_normals[idx].Z * 0.5f;
                            color = new Vector3(m_perlinNoise[idx], 0.0f, (1.0f - m_perlinNoise[idx]) * 0.5f + value);
                        }
                        else if(height > (2.0f / 5.0f) * MAXHEIGHT)
                        {
                            // lerp is 0 at 204.8 and 1 at 409.6, e.g. 0.5 at 307.2. It is not
                            // clamped, so heights above 409.6 push it past 1.
                            float lerp = (height - (2.0f / 5.0f) * MAXHEIGHT) / ((2.0f / 5.0f) * MAXHEIGHT);
                            color = new Vector3(1.0f - lerp, m_perlinNoise[idx] * (1.0f - lerp), MathUtil.Rand(ref seed, lerp, 1.0f));
                            // minValue is how far the normal's Z exceeds 0.5. Surfaces tilted 60
                            // degrees or more from up give 0 and zero out the green term it
                            // scales.
                            float minValue = MathUtil.Max(0, m_normals[idx].Z - 0.5f);
                            float valueR = MathUtil.Rand(ref seed, minValue, 1.0f);
                            float minInv = MathUtil.Rand(ref seed, 0, (1.0f - minValue)*0.5f);
                            color.X = MathUtil.Min(color.X*minValue + minInv*(1-color.Z), 1.0f);
                            color.Y = color.Y*(valueR*minValue);
                            color.Z = color.Z*valueR;
							
                        }
                        else
                        {
                            //This is green
                            color = new Vector3(1f, m_perlinNoise[idx], 0.0f);
                            // Here the excess over 0.5 is doubled, so minValue runs from 0 at Z =
                            // 0.5 to 1 for flat ground.
                            float minValue = MathUtil.Max(0, m_normals[idx].Z - 0.5f) * 2;
                            float value = MathUtil.Rand(ref seed, minValue, 1.0f);
                            float minInv = MathUtil.Rand(ref seed, 0, (1.0f - minValue)*0.5f);
                            color.X = MathUtil.Min(color.X*minValue + minInv*(1-color.Z), 1.0f);
                            color.Y = color.Y*(value*minValue);
                            color.Z = color.Z*(value*value);
                        }

                        int il = MathUtil.Max(0, i - 1);
                        int ir = MathUtil.Min(TERRAINVWIDTH - 1, i + 1);
                        int jl = MathUtil.Min(TERRAINVWIDTH - 1, j + 1);
                        int jr = MathUtil.Max(0, j - 1);
                        // Neighbor indices are clamped, which matters when the range reaches row
                        // or column 0, as AutoColor allows. On the border the vertex itself then
                        // stands in for a neighbor, with difference 0.
                        float avgDeriv = m_heights[il + j * TERRAINVWIDTH] - height;
                        avgDeriv += m_heights[i + jl * TERRAINVWIDTH] - height;
                        avgDeriv += m_heights[ir + j * TERRAINVWIDTH] - height;
                        avgDeriv += m_heights[i + jr * TERRAINVWIDTH] - height;
                        avgDeriv += m_heights[il + jl * TERRAINVWIDTH] - height;
                        avgDeriv += m_heights[il + jr * TERRAINVWIDTH] - height;
                        avgDeriv += m_heights[ir + jl * TERRAINVWIDTH] - height;
                        avgDeriv += m_heights[ir + jr * TERRAINVWIDTH] - height;


                        // Dividing by 8 * 32 turns the sum into the mean neighbor difference in
                        // units of the slope limit, which is then saturated to 0..1, inverted and
                        // squared. Flat ground or a peak gives alpha 1; a vertex 16 below all its
                        // neighbors gives (1 - 0.5)^2 = 0.25.
                        avgDeriv *= 1.0f / (8.0f * HEIGHTDELTA);
                        avgDeriv = MathUtil.Saturate(avgDeriv);
                        avgDeriv = 1.0f - avgDeriv;
                        avgDeriv *= avgDeriv;

                        m_colors[idx] = new Color(color.X, color.Y, color.Z, avgDeriv);
                    }
                }
            }
        }
    }
}
