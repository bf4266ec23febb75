using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ProjectB
{
    /// <summary>
    /// The gates: every prop in the gate category. A gate's opening is the disc through the
    /// middle of the prop's bound, across the prop's local Y axis, with the bound's radius; in
    /// the world it is scaled, turned and moved with the prop.
    /// </summary>
    public class GateSystem
    {
        private readonly Handle<string> GateCategory = new Handle<string>("Gate");

        /// <summary>
        /// Squared; gates 100 units or farther from the camera get no effect update.
        /// </summary>
        private const float GateVisDistSq = 100.0f * 100.0f;

        public class Gate
        {
            public PropEntity PropEnt;
            public bool Cleansed;
        }

        public List<Gate> Gates = new List<Gate>();

        public void Reset() { Gates.Clear(); }

        /// <summary>
        /// Rebuilds the list from the props, every gate uncleansed; ImportData then restores which
        /// were cleansed.
        /// </summary>
        public void SetGates(GameManager game, PropWorld props)
        {
            int count = props.Count;
            var propEnts = props.PropEntities;
            Gates.Clear();

            for (int i = 0; i < count; ++i)
            {
                if (game.Props.Get(propEnts[i].Prop).Category.ID == GateCategory.ID)
                {
                    Gate gate = new Gate();
                    gate.PropEnt = propEnts[i];
                    Gates.Add(gate);
                }
            }
        }

        /// <summary>
        /// Returns the gate whose opening centre lies nearest and strictly closer than
        /// maxDistance, cleansed or not.
        /// </summary>
        public bool GetClosestGate(float maxDistance, Vector3 position, out float distance, out int index)
        {
            index = -1;
            distance = maxDistance;

            int count = Gates.Count;
            for (int i = 0; i < count; ++i)
            {
                float gateDistance = (position - GetCentre(Gates[i].PropEnt)).Length();
                if (gateDistance < distance)
                {
                    distance = gateDistance;
                    index = i;
                }
            }

            if (index < 0)
            {
                distance = 0.0f;
            }
            return index >= 0;
        }

        /// <summary>
        /// True when the move from one point to the next crosses the gate's opening. A point
        /// lying on the opening's plane counts as behind it, so a move that ends on the plane and
        /// one that then leaves it count once between them.
        /// </summary>
        public bool PassThroughGate(int index, Vector3 from, Vector3 to)
        {
            PropEntity propEnt = Gates[index].PropEnt;
            Matrix toLocal = Matrix.Invert(propEnt.Spatial.World.Matrix);
            Vector3 centre = GetLocalCentre(propEnt);
            Vector3 a = Vector3.Transform(from, toLocal) - centre;
            Vector3 b = Vector3.Transform(to, toLocal) - centre;

            if ((a.Y > 0.0f) == (b.Y > 0.0f))
            {
                return false;
            }

            Vector3 hit = a + (b - a) * (a.Y / (a.Y - b.Y));
            float radius = propEnt.Bound.Radius;
            return hit.X * hit.X + hit.Z * hit.Z < radius * radius;
        }

        public void CleanseGate(int index)
        {
            Gates[index].Cleansed = true;
        }

        public int CleansedCount
        {
            get
            {
                int cleansed = 0;
                for (int i = 0; i < Gates.Count; ++i)
                {
                    if (Gates[i].Cleansed)
                    {
                        ++cleansed;
                    }
                }
                return cleansed;
            }
        }

        /// <summary>
        /// The fraction of the gates cleansed, 0 to 1; 0 with no gates.
        /// </summary>
        public float CleanseLevel
        {
            get { return Gates.Count > 0 ? (float)CleansedCount / Gates.Count : 0.0f; }
        }

        /// <summary>
        /// Updates the emitters of the uncleansed gates within 100 units of the camera; alpha falls
        /// from 1 at the camera to 0 at 100 units (linear in squared distance).
        /// </summary>
        public void Update(ParticleController particles, Vector3 cameraPosition, RunTime runTime)
        {
            int count = Gates.Count;

            for (int i = 0; i < count; ++i)
            {
                if (Gates[i].Cleansed)
                    continue;

                float magnitude = (cameraPosition - Gates[i].PropEnt.Spatial.Position).LengthSquared();
                if (magnitude >= GateVisDistSq)
                    continue;

                float intensity = 1.0f - magnitude / GateVisDistSq;
                particles.UpdateEmitter(runTime.FrameTime, Gates[i].PropEnt, new Vector4(0.5f, 0.5f, 0.5f, intensity));
            }
        }

        public void ExportData(ref GateData data)
        {
            data.Cleansed = new bool[Gates.Count];
            for (int i = 0; i < Gates.Count; ++i)
            {
                data.Cleansed[i] = Gates[i].Cleansed;
            }
        }

        /// <summary>
        /// Gates match the saved flags by their order among the props; gates without a flag are
        /// left uncleansed.
        /// </summary>
        public void ImportData(ref GateData data)
        {
            for (int i = 0; i < Gates.Count; ++i)
            {
                Gates[i].Cleansed = data.Cleansed != null && i < data.Cleansed.Length && data.Cleansed[i];
            }
        }

        /// <summary>
        /// The bound's offset is the middle of the prop (its sphere's centre, see PropEntity).
        /// </summary>
        private static Vector3 GetLocalCentre(PropEntity propEnt)
        {
            return propEnt.Bound.Offset;
        }

        private static Vector3 GetCentre(PropEntity propEnt)
        {
            return Vector3.Transform(GetLocalCentre(propEnt), propEnt.Spatial.World.Matrix);
        }
    }
}
