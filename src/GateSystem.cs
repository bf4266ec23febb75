using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ProjectB
{
    public class GateSystem
    {
        public class Gate
        {
            public PropEntity PropEnt;
            public bool Cleansed;
        }

        public List<Gate> Gates = new List<Gate>();

        public void Reset() { Gates.Clear(); }
        public void SetGates(GameManager game, PropWorld props) { }

        public bool GetClosestGate(float maxDistance, Vector3 position, out float distance, out int index)
        {
            distance = 0.0f;
            index = -1;
            return false;
        }

        public bool PassThroughGate(int index, Vector3 from, Vector3 to) { return false; }
        public void CleanseGate(int index) { }
        public int CleansedCount { get { return 0; } }
        public float CleanseLevel { get { return 0.0f; } }
        public void Update(ParticleController particles, Vector3 cameraPosition, RunTime runTime) { }
        public void ExportData(ref GateData data) { }
        public void ImportData(ref GateData data) { }
    }
}
