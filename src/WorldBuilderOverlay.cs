using Microsoft.Xna.Framework;

namespace ProjectB
{
    public class WorldBuilderOverlay
    {
        public enum BuildMode
        {
            Prop = 0,
            Terrain = 1,
            All = 2
        }

        public WorldBuilderOverlay(GameManager game, BuildMode mode)
        {
            m_game = game;
            SetMode(mode);
        }

        public void SetMode(BuildMode mode) { m_mode = mode; }
        public void Update(RunTime runTime) { }
        public void Draw(Renderer renderer, RunTime runTime) { }
        public void UpdateFillBar(float percent) { }
        public void UpdatePositionText(ref Vector3 position) { }
        public void UpdatePropSelectedPointer(float position) { }
        public void UpdatePropSelectedText(ref string message, ref string hint, float intensity, float scale) { }
        public void UpdateTerrainPalette(Terrain.TerrainPalette palette) { }

        private GameManager m_game;
        private BuildMode m_mode;
    }
}
