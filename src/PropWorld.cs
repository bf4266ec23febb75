using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ProjectB
{
    /// <summary>
    /// The saved form of the placed props: one entry per prop in each array.
    /// </summary>
    public struct PropWorldData
    {
        public uint[] Props;
        public Vector3[] Positions;
        public Quaternion[] Rotations;
        public Vector3[] Scales;
        public float[] Intensities;
    }

    /// <summary>
    /// The props placed in the world.
    /// </summary>
    public class PropWorld
    {
        /// <summary>
        /// How many props the world holds at the most.
        /// </summary>
        public const int MaxProps = 256;

        public PropWorld(GameManager game)
        {
            m_game = game;
            PropEntities = new List<PropEntity>(MaxProps);
        }

        public PropWorld(GameManager game, ref PropWorldData data) : this(game)
        {
            ImportData(ref data);
        }

        public List<PropEntity> PropEntities;

        public int Count { get { return PropEntities.Count; } }

        public void Clear()
        {
            PropEntities.Clear();
        }

        public void ExportData(ref PropWorldData data)
        {
            int count = PropEntities.Count;
            data.Props = new uint[count];
            data.Positions = new Vector3[count];
            data.Rotations = new Quaternion[count];
            data.Scales = new Vector3[count];
            data.Intensities = new float[count];
            for (int i = 0; i < count; ++i)
            {
                PropEntity entity = PropEntities[i];
                data.Props[i] = entity.Prop.ID;
                data.Positions[i] = entity.Spatial.Position;
                data.Rotations[i] = entity.Spatial.Rotation;
                data.Scales[i] = entity.Spatial.Scale;
                data.Intensities[i] = entity.Intensity;
            }
        }

        /// <summary>
        /// Replaces the placed props with the saved ones; data with no props leaves the world empty.
        /// </summary>
        public void ImportData(ref PropWorldData data)
        {
            PropEntities.Clear();
            if (data.Props == null)
            {
                return;
            }
            for (int i = 0; i < data.Props.Length; ++i)
            {
                PropEntity entity = new PropEntity(new Handle<Prop>((int)data.Props[i]), m_game);
                entity.Spatial.Position = data.Positions[i];
                entity.Spatial.Rotation = data.Rotations[i];
                entity.Spatial.Scale = data.Scales[i];
                entity.Intensity = data.Intensities[i];
                PropEntities.Add(entity);
            }
        }

        private GameManager m_game;
    }
}
