/*
 * Serializes WorldData field by field into one binary file per slot inside the Saves storage
 * container, and reads the newest back. SaveEvent stamps the date and runs Save either inline or
 * on a pool thread; Save releases the caller's lock in a finally. LoadWorld opens every
 * world*.sav, reads only its leading date to pick the newest, then reads that file in full and has
 * the World rebuild itself. Write and Read must keep the same field order and types, since the
 * format carries no tags or field names.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace ProjectB
{
    /// <summary>
    /// Writes the world to the storage device and reads it back. Each save slot is one file in the
    /// container, written with BinaryWriter; LastSaveDate comes first so a load can pick the newest.
    /// </summary>
    public class GameSaveManager
    {
        private const string ContainerName = "Saves";
        private const string FilePattern = "world*.sav";

        public GameSaveManager(GameManager game)
        {
            m_game = game;
            // The device is chosen once, at construction, blocking until the selector returns;
            // every later open uses it.
            m_device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(null, null));
        }

        /// <summary>
        /// Stamps LastSaveDate and writes the data to the save slot's file (slot 15 is
        /// Saves/world15.sav), on this thread or on a pool thread when background is set; the lock
        /// is released when the file is written.
        /// </summary>
        public void SaveEvent(LightSpinLock eventLock, int slot, bool background, WorldData data)
        {
            // The stamp is set on the caller's thread before any background work starts; it is
            // what LoadWorld compares across slots.
            data.LastSaveDate = DateTime.Now;
            string file = "world" + slot + ".sav";
            if (background)
            {
                // The lambda captures eventLock, file and data; the caller learns that the write
                // is done only through the lock.
                ThreadPool.QueueUserWorkItem(state => Save(eventLock, file, data));
            }
            else
            {
                Save(eventLock, file, data);
            }
        }

        /// <summary>
        /// Whether the storage device can be written.
        /// </summary>
        public bool DeviceOK()
        {
            return m_device.IsConnected;
        }

        /// <summary>
        /// Reads the newest save into the World and rebuilds it; false, leaving the world as it was,
        /// when there is no save.
        /// </summary>
        public bool LoadWorld(World world)
        {
            using (StorageContainer container = OpenContainer())
            {
                string newest = null;
                DateTime newestDate = DateTime.MinValue;
                // Each file is opened only to read its first eight bytes, the Int64 date that
                // Write puts first.
                foreach (string file in container.GetFileNames(FilePattern))
                {
                    using (BinaryReader reader = new BinaryReader(container.OpenFile(file, FileMode.Open)))
                    {
                        DateTime date = DateTime.FromBinary(reader.ReadInt64());
                        // Ties keep the first file seen: two slots stamped alike keep whichever
                        // GetFileNames lists first.
                        if (newest == null || date > newestDate)
                        {
                            newest = file;
                            newestDate = date;
                        }
                    }
                }
                // No file matching world*.sav means there is no save, and the World is left
                // untouched.
                if (newest == null)
                {
                    return false;
                }
                using (BinaryReader reader = new BinaryReader(container.OpenFile(newest, FileMode.Open)))
                {
                    world.WorldData = Read(reader);
                }
            }
            // The rebuild runs after the container is disposed, once WorldData holds the whole
            // read.
            world.RebuildWorldFromData(m_game);
            return true;
        }

        private StorageContainer OpenContainer()
        {
            // Begin and End are called back to back, so opening blocks this thread until the
            // container is ready.
            return m_device.EndOpenContainer(m_device.BeginOpenContainer(ContainerName, null, null));
        }

        private void Save(LightSpinLock eventLock, string file, WorldData data)
        {
            // The finally releases the lock even when opening or writing throws, so a caller
            // waiting on it is not left waiting.
            try
            {
                using (StorageContainer container = OpenContainer())
                using (BinaryWriter writer = new BinaryWriter(container.OpenFile(file, FileMode.Create)))
                {
                    Write(writer, data);
                }
            }
            finally
            {
                eventLock.Exit();
            }
        }

        private static void Write(BinaryWriter writer, WorldData data)
        {
            // The date goes first because LoadWorld reads only these eight bytes of every file;
            // ToBinary also keeps the DateTime's kind.
            writer.Write(data.LastSaveDate.ToBinary());
            writer.Write(data.TimeScale);
            writer.Write(data.TimeScalePlayer);

            // writer.Write as a method group binds to the overload for the element type, so each
            // float height takes four bytes.
            WriteArray(writer, data.TerrainData.Heights, writer.Write);
            WriteArray(writer, data.TerrainData.Normals, v => WriteVector(writer, v));
            // A Color is stored as its packed 32-bit value and rebuilt on read with new
            // Color(uint).
            WriteArray(writer, data.TerrainData.Colors, c => writer.Write(c.PackedValue));

            WriteArray(writer, data.PropWorldData.Props, writer.Write);
            WriteArray(writer, data.PropWorldData.Positions, v => WriteVector(writer, v));
            WriteArray(writer, data.PropWorldData.Rotations, q => WriteQuaternion(writer, q));
            WriteArray(writer, data.PropWorldData.Scales, v => WriteVector(writer, v));
            WriteArray(writer, data.PropWorldData.Intensities, writer.Write);

            writer.Write(data.MetricData.TimePlayed);
            writer.Write(data.MetricData.FlyMeters);
            // Trigger dates are Int64 values, read back with ReadInt64.
            WriteArray(writer, data.MetricData.TriggerDates, writer.Write);

            KiteData kite = data.KiteData;
            writer.Write(kite.Set);
            WriteVector(writer, kite.Position);
            WriteVector(writer, kite.Velocity);
            WriteVector(writer, kite.Acceleration);
            WriteQuaternion(writer, kite.RotX);
            WriteQuaternion(writer, kite.RotY);
            WriteQuaternion(writer, kite.RotZ);
            // Mood and AnchorIndex are Int32 and the flags are single bytes; Read must use
            // ReadInt32 and ReadBoolean at the same places.
            writer.Write(kite.Mood);
            writer.Write(kite.Anchored);
            writer.Write(kite.AnchorIndex);
            writer.Write(kite.AnchorDistance);
            writer.Write(kite.Taut);

            WriteVector(writer, data.BirdData.Position);
            WriteArray(writer, data.GateData.Cleansed, writer.Write);
        }

        /// <summary>
        /// Reads what Write wrote, in the same order.
        /// </summary>
        private static WorldData Read(BinaryReader reader)
        {
            WorldData data = new WorldData();
            data.LastSaveDate = DateTime.FromBinary(reader.ReadInt64());
            data.TimeScale = reader.ReadSingle();
            data.TimeScalePlayer = reader.ReadSingle();

            data.TerrainData.Heights = ReadArray(reader, reader.ReadSingle);
            data.TerrainData.Normals = ReadArray(reader, () => ReadVector(reader));
            data.TerrainData.Colors = ReadArray(reader, () => new Color(reader.ReadUInt32()));

            data.PropWorldData.Props = ReadArray(reader, reader.ReadUInt32);
            data.PropWorldData.Positions = ReadArray(reader, () => ReadVector(reader));
            data.PropWorldData.Rotations = ReadArray(reader, () => ReadQuaternion(reader));
            data.PropWorldData.Scales = ReadArray(reader, () => ReadVector(reader));
            data.PropWorldData.Intensities = ReadArray(reader, reader.ReadSingle);

            data.MetricData.TimePlayed = reader.ReadSingle();
            data.MetricData.FlyMeters = reader.ReadSingle();
            data.MetricData.TriggerDates = ReadArray(reader, reader.ReadInt64);

            KiteData kite = new KiteData();
            kite.Set = reader.ReadBoolean();
            kite.Position = ReadVector(reader);
            kite.Velocity = ReadVector(reader);
            kite.Acceleration = ReadVector(reader);
            kite.RotX = ReadQuaternion(reader);
            kite.RotY = ReadQuaternion(reader);
            kite.RotZ = ReadQuaternion(reader);
            kite.Mood = reader.ReadInt32();
            kite.Anchored = reader.ReadBoolean();
            kite.AnchorIndex = reader.ReadInt32();
            kite.AnchorDistance = reader.ReadSingle();
            kite.Taut = reader.ReadBoolean();
            data.KiteData = kite;

            data.BirdData.Position = ReadVector(reader);
            data.GateData.Cleansed = ReadArray(reader, reader.ReadBoolean);
            return data;
        }

        /// <summary>
        /// The length (-1 for null) and then the items.
        /// </summary>
        private static void WriteArray<T>(BinaryWriter writer, T[] items, Action<T> write)
        {
            // -1 marks null so that ReadArray can tell it from empty: null writes just -1, an
            // empty array writes 0, and three items write 3 followed by the items.
            writer.Write(items == null ? -1 : items.Length);
            if (items != null)
            {
                foreach (T item in items)
                {
                    write(item);
                }
            }
        }

        private static T[] ReadArray<T>(BinaryReader reader, Func<T> read)
        {
            // Any negative count reads back as null.
            int count = reader.ReadInt32();
            if (count < 0)
            {
                return null;
            }
            T[] items = new T[count];
            for (int i = 0; i < count; ++i)
            {
                items[i] = read();
            }
            return items;
        }

        private static void WriteVector(BinaryWriter writer, Vector3 v)
        {
            writer.Write(v.X);
            writer.Write(v.Y);
            writer.Write(v.Z);
        }

        private static Vector3 ReadVector(BinaryReader reader)
        {
            // C# evaluates arguments left to right, so the three reads fill X, Y and Z in the
            // order WriteVector wrote them, twelve bytes in all.
            return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        private static void WriteQuaternion(BinaryWriter writer, Quaternion q)
        {
            // A quaternion takes sixteen bytes, with W last, matching the argument order in
            // ReadQuaternion.
            writer.Write(q.X);
            writer.Write(q.Y);
            writer.Write(q.Z);
            writer.Write(q.W);
        }

        private static Quaternion ReadQuaternion(BinaryReader reader)
        {
            return new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        private GameManager m_game;
        private StorageDevice m_device;
    }
}
