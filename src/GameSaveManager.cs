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

        private GameManager m_game;
    }
}
