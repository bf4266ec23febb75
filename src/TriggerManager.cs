using System.Collections.Generic;

namespace ProjectB
{
    public class TriggerManager
    {
        public TriggerManager(GameManager game)
        {
            m_game = game;
            TriggerList = new List<Trigger>();
        }

        public TriggerManager(GameManager game, GameMetricData data) : this(game)
        {
            ImportData(data);
        }

        public List<Trigger> TriggerList;

        public void Reset() { }
        public void Update(RunTime runTime, World world) { }
        public void ExportData(GameMetricData data) { }
        public void ImportData(GameMetricData data) { }

        private GameManager m_game;
    }
}
