/*
 * Links terrain data to world objects: it classifies the ground at a position by its terrain
 * colour, and locks and tints terrain under props. The per-prop methods lock and colour, or
 * unlock, one area and refresh geometry at that spot. LockAndColorAll clears every lock, reapplies
 * all props, then rebuilds the geometry in one pass.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace ProjectB
{
	public class TerrainWorldUtility
	{
		public static Terrain.TerrainPalette GetPaletteType(Terrain terrain, Vector3 position, out bool underWater)
		{
			Color color = terrain.GetNearestColor(position.X, position.Y);
			// underWater is true when the smoothed terrain height at the position is below 10.
			underWater = terrain.GetSmoothHeight(position) < 10.0f;
			return GetPaletteType(color);
		}


		public static Terrain.TerrainPalette GetPaletteType(Color color)
		{
			// Picks the palette whose reference vector has the largest dot product with the
			// colour, testing Rock, Dirt, Grass and Snow in that order; because each comparison is
			// strict, a tie keeps the earlier palette.
			Vector4 fcolor = color.ToVector4();
			float biggest = Vector4.Dot(fcolor, Terrain.TerrainPaletteRock);
			Terrain.TerrainPalette palette = Terrain.TerrainPalette.Rock;

			float dot = Vector4.Dot(fcolor, Terrain.TerrainPaletteDirt);
			if (biggest < dot)
			{
				biggest = dot;
				palette = Terrain.TerrainPalette.Dirt;
			}
			dot = Vector4.Dot(fcolor, Terrain.TerrainPaletteGrass);
			if (biggest < dot)
			{
				biggest = dot;
				palette = Terrain.TerrainPalette.Grass;
			}
			dot = Vector4.Dot(fcolor, Terrain.TerrainPaletteSnow);
			if (biggest < dot)
			{
				palette = Terrain.TerrainPalette.Snow;
			}
            return palette;
        }


        public static void PropLockAndColor(Terrain terrain, TerrainGeometry terrainGeo, PropEntity propEntity)
        {
            Vector3 pos = propEntity.Spatial.Position;
            float radius = propEntity.Bound.Radius;
            // The alpha for color0 falls with prop size: radius 1 gives 0.9 - 0.2 = 0.7, and from
            // radius 3.25 up it stays at 0.25.
            float blur = 0.9f - MathUtil.Min(0.65f, radius * 0.2f);

            Vector4 color0 = new Vector4() { X=0, Y=0, Z=0, W=blur };
            Vector4 color1 = new Vector4() { X = 0, Y = 0, Z = 0, W = 0.9f };
            // Both colours are black and differ only in alpha: color0 carries the size-based value
            // and color1 a fixed 0.9.
            terrain.LockAndColor(pos.X, pos.Y, radius, 1, 1, ref color0, ref color1);
            terrainGeo.Update(terrain, pos);
        }


        public static void PropDeleteUnlock(Terrain terrain, TerrainGeometry terrainGeo, PropEntity propEntity)
        {
            Vector3 pos = propEntity.Spatial.Position;
            float radius = propEntity.Bound.Radius;
            // Passes -1 where PropLockAndColor passes 1, to undo the lock for this prop, then
            // refreshes the geometry only around its position.
            terrain.SetLocks(pos.X, pos.Y, radius, 1, -1);
            terrainGeo.Update(terrain, pos);
        }


        public static void PropsLockAndColor(Terrain terrain, List<PropEntity> propEntities)
        {
            int num = propEntities.Count;
            for (int i = 0; i < num; i++)
            {
                PropEntity propEntity = propEntities[i];
                Vector3 pos = propEntity.Spatial.Position;
                float radius = propEntity.Bound.Radius;
                // Same size-based alpha as PropLockAndColor.
                float blur = 0.9f - MathUtil.Min(0.65f, radius * 0.2f);

                Vector4 color0 = new Vector4() { X = 0, Y = 0, Z = 0, W = blur };
                Vector4 color1 = new Vector4() { X = 0, Y = 0, Z = 0, W = 0.9f };
                // Unlike PropLockAndColor, this leaves the geometry update to the caller, so a
                // batch of props triggers a single rebuild.
                terrain.LockAndColor(pos.X, pos.Y, radius, 1, 1, ref color0, ref color1);
            }
        }


        public static void LockAndColorAll(Terrain terrain, TerrainGeometry terrainGeo, List<PropEntity> propEntities)
        {
            // Locks are cleared first, so only the props in this list end up locked; the geometry
            // is then updated without a position, for the whole terrain.
            terrain.ClearLocks();
            PropsLockAndColor(terrain, propEntities);
            terrainGeo.Update(terrain);
        }
    }
}
