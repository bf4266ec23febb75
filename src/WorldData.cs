/*
 * Holds the world's state: terrain, props, metrics, kite, bird and gates, plus the last save date
 * and two time scales. A new instance places the kite and the bird at the same starting position
 * and sets both time scales to 1.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
#endregion

namespace ProjectB
{
    public class WorldData
    {
        public WorldData()
        {
            TerrainData = new TerrainData();                // generate no geometry to start with
            PropWorldData = new PropWorldData();
            MetricData = new GameMetricData();
            KiteData = new KiteData(new Vector3(-29.0f, -748.0f, 13.0f));
            BirdData = new BirdData(new Vector3(-29.0f, -748.0f, 13.0f));
            GateData = new GateData();
            TimeScale = 1.0f;
            TimeScalePlayer = 1.0f;
        }

        public System.DateTime LastSaveDate;

        public TerrainData TerrainData;
        public PropWorldData PropWorldData;
        public GameMetricData MetricData;
        public KiteData KiteData;
        public BirdData BirdData;
        public GateData GateData;

        public float TimeScale;
        public float TimeScalePlayer;
    }
}
