/*
 * Round-trips world saves through GameSaves, with the storage device redirected to a new temporary
 * folder for each test. Dispose restores the static device root and deletes the folder, so saves
 * never reach another test even though all of them share one GameManager. A save is queued as a
 * load-screen event whose LightSpinLock stays held until the write ends. LoadWorld then reads the
 * newest save into a World and rebuilds it. The autosave test drives WorldBuilder one frame at a
 * time and reads the back buffer to see what was drawn while the save was written.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using ProjectB;
using Xunit;

namespace ProjectB.Tests
{
    /// <summary>
    /// Saves go to a temporary folder that stands for the storage device.
    /// </summary>
    [Collection("Game")]
    public class SaveTests : IDisposable
    {
        private readonly GameManager m_game;
        /// <summary>
        /// StorageDevice.RootDirectory is static and shared by every test, so the value it had
        /// before is kept for Dispose to put back.
        /// </summary>
        private readonly string m_oldRoot;
        private readonly string m_folder;

        public SaveTests(GameFixture fixture)
        {
            m_game = fixture.Game;
            m_oldRoot = StorageDevice.RootDirectory;
            // xUnit builds a new instance for each test, and a new Guid gives each one an empty
            // folder, so every test starts with no saves.
            m_folder = Path.Combine(Path.GetTempPath(), "ProjectB.SaveTests." + Guid.NewGuid().ToString("N"));
            // The device is one level below the folder, so the folder itself can hold other files,
            // as the autosave test's blocker does.
            StorageDevice.RootDirectory = Path.Combine(m_folder, "device");
        }

        public void Dispose()
        {
            StorageDevice.RootDirectory = m_oldRoot;
            if (Directory.Exists(m_folder))
            {
                Directory.Delete(m_folder, true);
            }
        }

        /// <summary>
        /// A whole world's data, told apart by its time scale.
        /// </summary>
        private static WorldData MakeWorldData(float timeScale)
        {
            WorldData data = new WorldData();
            // One entry per terrain vertex, so the save writes arrays of the full terrain size.
            int count = Terrain.TERRAINVWIDTH * Terrain.TERRAINVHEIGHT;
            data.TerrainData.Heights = new float[count];
            data.TerrainData.Normals = new Vector3[count];
            data.TerrainData.Colors = new Color[count];
            for (int i = 0; i < count; ++i)
            {
                // Heights cycle from 0 to 96 and normals vary with i, so any shift or reordering
                // of entries on the way back shows up as a mismatch. The z of 10 keeps each normal
                // non-zero before Normalize.
                data.TerrainData.Heights[i] = i % 97;
                data.TerrainData.Normals[i] = Vector3.Normalize(new Vector3(i % 5, i % 7, 10.0f));
                data.TerrainData.Colors[i] = new Color((uint)i * 2654435761u);
            }
            data.TimeScale = timeScale;
            return data;
        }

        [Fact]
        public void AWorldSavedInTheBackgroundAndLoadedBackIsTheSameWorld()
        {
            WorldData data = MakeWorldData(0.5f);
            data.TimeScalePlayer = 2.0f;
            data.PropWorldData.Props = new uint[] { new Handle<Prop>("prp_mooring").ID, new Handle<Prop>("prp_gate").ID };
            data.PropWorldData.Positions = new Vector3[] { new Vector3(1, 2, 3), new Vector3(-4, 5, 6) };
            data.PropWorldData.Rotations = new Quaternion[] { Quaternion.Identity, Quaternion.CreateFromAxisAngle(Vector3.UnitZ, 1.0f) };
            data.PropWorldData.Scales = new Vector3[] { Vector3.One, new Vector3(2.0f) };
            data.PropWorldData.Intensities = new float[] { 0.25f, 1.0f };
            data.MetricData.TimePlayed = 123.5f;
            data.MetricData.FlyMeters = 4567.0f;
            data.MetricData.TriggerDates = new long[] { new DateTime(2024, 5, 1).Ticks, 0, 42, 0 };
            data.KiteData = new KiteData(new Vector3(10, 20, 30));
            data.KiteData.Velocity = new Vector3(1, 0, 0);
            data.KiteData.Mood = (int)Kite.Moods.Tired;
            data.KiteData.Taut = true;
            data.BirdData = new BirdData(new Vector3(7, 8, 9));
            data.GateData.Cleansed = new bool[] { true, false, true };

            LightSpinLock eventLock = m_game.QueueLoadScreenEvent(GameSettings.GameStatus.WritingSave);
            // The true argument is expected to write in the background, so the test waits up to 10
            // seconds for the lock to be released before loading.
            m_game.GameSaves.SaveEvent(eventLock, 3, true, data);
            Assert.True(SpinWait.SpinUntil(() => !eventLock.IsHeld, 10000));

            World world = new World(m_game);
            Assert.True(m_game.GameSaves.LoadWorld(world));
            WorldData loaded = world.WorldData;
            // Saving stamps LastSaveDate onto the passed data object itself, and the loaded copy
            // must carry the same stamp.
            Assert.NotEqual(default(DateTime), data.LastSaveDate);
            Assert.Equal(data.LastSaveDate, loaded.LastSaveDate);
            Assert.Equal(data.TerrainData.Heights, loaded.TerrainData.Heights);
            Assert.Equal(data.TerrainData.Normals, loaded.TerrainData.Normals);
            Assert.Equal(data.TerrainData.Colors, loaded.TerrainData.Colors);
            Assert.Equal(data.PropWorldData.Props, loaded.PropWorldData.Props);
            Assert.Equal(data.PropWorldData.Positions, loaded.PropWorldData.Positions);
            Assert.Equal(data.PropWorldData.Rotations, loaded.PropWorldData.Rotations);
            Assert.Equal(data.PropWorldData.Scales, loaded.PropWorldData.Scales);
            Assert.Equal(data.PropWorldData.Intensities, loaded.PropWorldData.Intensities);
            Assert.Equal(data.MetricData.TimePlayed, loaded.MetricData.TimePlayed);
            Assert.Equal(data.MetricData.FlyMeters, loaded.MetricData.FlyMeters);
            Assert.Equal(data.MetricData.TriggerDates, loaded.MetricData.TriggerDates);
            // KiteData and BirdData are compared as whole values with Equals, so every field they
            // hold must survive the round trip.
            Assert.Equal(data.KiteData, loaded.KiteData);
            Assert.Equal(data.BirdData, loaded.BirdData);
            Assert.Equal(data.GateData.Cleansed, loaded.GateData.Cleansed);
            Assert.Equal(2.0f, loaded.TimeScalePlayer);

            // and the world is rebuilt from it
            Assert.Equal(data.TerrainData.Heights, world.Terrain.Heights);
            Assert.Equal(2, world.PropWorld.Count);
            Assert.Equal(new Vector3(-4, 5, 6), world.PropWorld.PropEntities[1].Spatial.Position);
            Assert.Equal(new Vector3(10, 20, 30), world.Kite.Entity.Spatial.Position);
            // The saved TimeScale comes back as the world's TimeScaleEnv.
            Assert.Equal(0.5f, world.TimeScaleEnv);
        }

        [Fact]
        public void ContinueLoadsTheNewestSaveWhateverItsSlot()
        {
            LightSpinLock first = m_game.QueueLoadScreenEvent(GameSettings.GameStatus.WritingSave);
            m_game.GameSaves.SaveEvent(first, 2, false, MakeWorldData(0.5f));
            // With false the save ends inside SaveEvent, so the lock is already released when the
            // call returns.
            Assert.False(first.IsHeld);
            LightSpinLock second = m_game.QueueLoadScreenEvent(GameSettings.GameStatus.WritingSave);
            m_game.GameSaves.SaveEvent(second, 1, false, MakeWorldData(0.25f));

            World world = new World(m_game);
            // Slot 1 was written last, so its 0.25 time scale wins over slot 2's 0.5 even though
            // its slot number is lower.
            Assert.True(m_game.GameSaves.LoadWorld(world));
            Assert.Equal(0.25f, world.TimeScaleEnv);
        }

        [Fact]
        public void LoadingWithNoSaveLeavesTheWorldAsItWas()
        {
            World world = new World(m_game);
            WorldData before = world.WorldData;
            // With no save on the device, LoadWorld returns false and keeps the same WorldData
            // object instead of a blank replacement.
            Assert.False(m_game.GameSaves.LoadWorld(world));
            Assert.Same(before, world.WorldData);
            Assert.False(world.GameLoaded);
        }

        [Fact]
        public void AutosaveIsFlaggedOnlyWhileTheDeviceCanBeWritten()
        {
            string device = StorageDevice.RootDirectory;
            string saveFile = Path.Combine(device, "Saves", "world15.sav");
            WorldBuilder builder = new WorldBuilder(m_game, m_game.Scenarios.World);

            // The autosave time comes while the device is a path under a file.
            Directory.CreateDirectory(m_folder);
            string blocker = Path.Combine(m_folder, "file");
            File.WriteAllText(blocker, "");
            // The device root now lies beneath a regular file, so no folder can be made there and
            // DeviceOK reports false.
            StorageDevice.RootDirectory = Path.Combine(blocker, "device");
            Assert.False(m_game.GameSaves.DeviceOK());
            // The 301 s step passes the autosave time while the device fails, and the 0.1 s step
            // gives the builder one more frame to act on it.
            builder.Update(GameFixture.Step(301.0f));
            builder.Update(GameFixture.Step(0.1f));

            // Nothing was flagged, so nothing is written once the device works again.
            StorageDevice.RootDirectory = device;
            // The 4.0 s step passes the 3 s write delay. So if the earlier autosave had been
            // flagged, it would be written by the next frame.
            builder.Update(GameFixture.Step(4.0f));
            builder.Update(GameFixture.Step(0.1f));
            Assert.False(File.Exists(saveFile));

            // With the device writable the next autosave is flagged and written 3 seconds on, and
            // the frame with "Writing save..." is drawn and presented before the save holds it.
            builder.Update(GameFixture.Step(301.0f));
            builder.Update(GameFixture.Step(0.1f));
            // 301 s flags the autosave, 0.1 s is the next frame and 4.0 s passes the 3 s delay, so
            // the save happens in the frame that follows.
            builder.Update(GameFixture.Step(4.0f));
            GraphicsDevice graphics = m_game.GraphicsDevice;
            // Magenta marks every pixel nothing draws over. Any magenta left after the saving
            // frame means the status frame did not cover the whole screen.
            graphics.Clear(Color.Magenta);
            builder.Update(GameFixture.Step(0.1f));
            Assert.True(File.Exists(saveFile));

            // Nothing of the cleared screen is left; the scene is dimmed, so only the status text
            // is bright, and all of it lies in the text's box (0.45 to 0.55 of the height).
            int width = graphics.PresentationParameters.BackBufferWidth;
            int height = graphics.PresentationParameters.BackBufferHeight;
            Color[] frame = new Color[width * height];
            graphics.GetBackBufferData(frame);
            int magenta = 0, bright = 0, brightOutside = 0;
            // Pixels are in row-major order, so row = i / width by integer division. With a
            // 720-pixel height, only rows 324 to 396 count as inside the text box.
            for (int i = 0; i < frame.Length; ++i)
            {
                if (frame[i] == Color.Magenta)
                {
                    ++magenta;
                }
                else if (frame[i].R > 200 && frame[i].G > 200 && frame[i].B > 200)
                {
                    ++bright;
                    int row = i / width;
                    if (row < height * 0.45f || row > height * 0.55f)
                    {
                        ++brightOutside;
                    }
                }
            }
            Assert.Equal(0, magenta);
            Assert.True(bright > 0);
            Assert.Equal(0, brightOutside);
        }
    }
}
