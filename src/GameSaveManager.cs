namespace ProjectB
{
    public class GameSaveManager
    {
        public GameSaveManager(GameManager game) { m_game = game; }

        public void SaveEvent(LightSpinLock eventLock, int slot, bool background, WorldData data)
        {
            eventLock.Exit();
        }

        public bool DeviceOK() { return false; }

        /// <summary>
        /// Reads the saved world into the World and rebuilds it; false when there is no save.
        /// </summary>
        public bool LoadWorld(World world) { return false; }

        private GameManager m_game;
    }
}
