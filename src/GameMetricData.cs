/*
 * Plain data holder for time played, fly meters and trigger dates.
 */
namespace ProjectB
{
    public class GameMetricData
    {
        public float TimePlayed;
        public float FlyMeters;

        public long[] TriggerDates;

        public GameMetricData()
        {
        }
    }
}
