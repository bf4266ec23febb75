/*
 * Exercises how a World turns into WorldData and back, and how its props drive terrain locking,
 * bounds, terrain chunk meshes and kite moorings. Props are placed by appending PropEntity objects
 * straight to a PropWorld's list. Calls such as SaveWorldToData or SetMoorings then read that
 * list, so placing must come first. The last test switches the shared game's ScenarioManager
 * between scenes and always returns it to the main menu.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using ProjectB;
using Xunit;

namespace ProjectB.Tests
{
    [Collection("Game")]
    public class WorldTests
    {
        private readonly GameManager m_game;

        public WorldTests(GameFixture fixture)
        {
            m_game = fixture.Game;
        }

        private PropEntity Place(PropWorld props, string name, Vector3 position)
        {
            // Appends straight to PropEntities with nothing else kept up to date here. Whatever is
            // built from the list, such as moorings or saved data, must be built again afterwards.
            PropEntity entity = new PropEntity(new Handle<Prop>(name), m_game);
            entity.Spatial.Position = position;
            props.PropEntities.Add(entity);
            return entity;
        }

        [Fact]
        public void SavedWorldRebuildsIntoAFreshWorldWithTheSameTerrainPropsAndKite()
        {
            World world = new World(m_game);
            world.GenerateNewWorld(m_game);
            PropEntity mooring = Place(world.PropWorld, "prp_mooring", new Vector3(40.0f, -64.0f, 12.0f));
            PropEntity wind = Place(world.PropWorld, "prp_wind", new Vector3(-200.0f, 100.0f, 30.0f));
            wind.Spatial.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, 1.0f);
            wind.Spatial.Scale = new Vector3(2.0f);
            wind.Intensity = 0.4f;
            world.Kite.Entity.Spatial.Position = new Vector3(45.0f, -64.0f, 20.0f);
            world.Kite.Velocity = new Vector3(1.0f, 2.0f, 0.0f);
            world.Kite.Anchored = true;
            world.Kite.AnchorIndex = 0;
            // Copies the world into WorldData after every change above, so those changes are what
            // gets rebuilt.
            world.SaveWorldToData();

            World rebuilt = new World(m_game);
            // The rebuilt world takes the same WorldData object, with no save file in between, so
            // only rebuilding is tested.
            rebuilt.WorldData = world.WorldData;
            rebuilt.RebuildWorldFromData(m_game);

            Assert.Equal(world.Terrain.Heights, rebuilt.Terrain.Heights);
            Assert.Equal(world.Terrain.Normals, rebuilt.Terrain.Normals);
            // The props lock the terrain under them again and fade its alpha there; elsewhere the
            // colours are the saved ones.
            Assert.True(rebuilt.Terrain.GetLocked(mooring.Spatial.Position.X, mooring.Spatial.Position.Y));
            // RGB must match everywhere. Alpha is compared only where LockedVerts is zero, because
            // the props fade it on the vertices they lock.
            for (int i = 0; i < rebuilt.Terrain.Colors.Length; ++i)
            {
                Color saved = world.Terrain.Colors[i];
                Color loaded = rebuilt.Terrain.Colors[i];
                Assert.Equal(new Vector3(saved.R, saved.G, saved.B), new Vector3(loaded.R, loaded.G, loaded.B));
                if (rebuilt.Terrain.LockedVerts[i] == 0)
                {
                    Assert.Equal(saved.A, loaded.A);
                }
            }

            Assert.Equal(2, rebuilt.PropWorld.Count);
            PropEntity windLoaded = rebuilt.PropWorld.PropEntities[1];
            Assert.Equal(wind.Prop, windLoaded.Prop);
            Assert.Equal(wind.Spatial.Position, windLoaded.Spatial.Position);
            Assert.Equal(wind.Spatial.Rotation, windLoaded.Spatial.Rotation);
            Assert.Equal(wind.Spatial.Scale, windLoaded.Spatial.Scale);
            Assert.Equal(0.4f, windLoaded.Intensity);
            // WorldData keeps no bound, so the radius is fitted again from the prop on rebuild and
            // must come out equal.
            Assert.Equal(wind.Bound.Radius, windLoaded.Bound.Radius);
            // Only the mooring becomes an anchor; the wind prop adds none.
            Assert.Single(rebuilt.Moorings.Anchors);

            Assert.Equal(world.Kite.Entity.Spatial.Position, rebuilt.Kite.Entity.Spatial.Position);
            Assert.Equal(world.Kite.Velocity, rebuilt.Kite.Velocity);
            Assert.True(rebuilt.Kite.Anchored);
        }

        [Fact]
        public void PropBoundFitsTheModelAndFollowsThePropWhenItChanges()
        {
            // A prop that is not loaded has no model and gets the unit bound; the placeable props
            // are on the placeholder cube (unit sides, standing on the origin).
            PropEntity entity = new PropEntity(new Handle<Prop>("prp_missing"), m_game);
            Assert.Equal(new BoundingCylinder(Vector3.Zero, 1.0f, 1.0f), entity.Bound);
            // Assigning a new prop handle is expected to fit the bound again, to that prop.
            entity.Prop = new Handle<Prop>("prp_mooring");
            BoundingSphere sphere;
            entity.Bound.GetSphere(entity.Spatial, out sphere);
            // The sphere passes through the cylinder's rim, so it holds the whole cylinder.
            Vector3 rim = entity.Bound.Offset + new Vector3(entity.Bound.Radius, 0.0f, entity.Bound.Height);
            Assert.Equal(Vector3.Distance(rim, sphere.Center), sphere.Radius, 3);
            // All eight corners of the placeholder cube, from (-0.5, -0.5, 0) to (0.5, 0.5, 1),
            // must lie inside the sphere, allowing 0.001 for float error.
            foreach (Vector3 corner in new BoundingBox(new Vector3(-0.5f, -0.5f, 0.0f), new Vector3(0.5f, 0.5f, 1.0f)).GetCorners())
            {
                Assert.True(Vector3.Distance(corner, sphere.Center) <= sphere.Radius + 0.001f);
            }

            // A point is tested in the prop's own space, wherever the prop stands.
            entity.Spatial.Position = new Vector3(10.0f, 20.0f, 5.0f);
            // Position plus the bound's offset is the offset point in world space. Raising it by
            // twice the height puts it above the cylinder.
            Vector3 inside = entity.Spatial.Position + entity.Bound.Offset;
            Assert.True(entity.Bound.PointInBounds(entity.Spatial.World.Matrix, inside));
            Assert.False(entity.Bound.PointInBounds(entity.Spatial.World.Matrix, inside + Vector3.UnitZ * 2.0f * entity.Bound.Height));
        }

        [Fact]
        public void TerrainGeometryUpdateReturnsWithChunksFollowingTheTerrain()
        {
            Terrain terrain = new Terrain();
            terrain.GenerateNewTerrain();
            TerrainGeometry geometry = new TerrainGeometry(m_game.Buffers);
            geometry.Update(terrain);

            // Raise one sample of chunk (3, 6) and update around it: that chunk's bound (which
            // SetMeshPositions derives from the heights it writes) reaches the new top.
            Vector3 sample = Terrain.TerrainOffset + new Vector3(100 * Terrain.TERRAINSCALE, 200 * Terrain.TERRAINSCALE, 0.0f);
            // Heights are in row-major order, so vertex (100, 200) sits at 100 + 200 ×
            // TERRAINVWIDTH, matching the world position built from TERRAINSCALE above.
            terrain.Heights[100 + 200 * Terrain.TERRAINVWIDTH] = 400.0f;
            geometry.Update(terrain, sample);

            Vector3 corner = Terrain.TerrainOffset + new Vector3(3 * Terrain.CHUNKWIDTHF, 6 * Terrain.CHUNKWIDTHF, 0.0f);
            // Chunk (3, 6) is found by its corner, TerrainOffset plus 3 and 6 chunk widths, and
            // Single also checks that no other mesh shares that corner.
            MeshEntity chunk = geometry.Meshes.Single(m => m.Spatial.Position == corner);
            Assert.Equal(400.0f, chunk.Bound.Offset.Z + chunk.Bound.Height, 3);
            Assert.Equal(Terrain.TerrainSpatialScale, chunk.Spatial.Scale);
            // The chunk at TerrainOffset, away from the raised sample, must keep its top below
            // 400.
            MeshEntity other = geometry.Meshes.Single(m => m.Spatial.Position == Terrain.TerrainOffset);
            Assert.True(other.Bound.Offset.Z + other.Bound.Height < 400.0f);

            // The chunk's sphere stands over its middle.
            BoundingSphere sphere;
            chunk.Bound.GetSphere(chunk.Spatial, out sphere);
            Vector3 middle = corner + new Vector3(Terrain.CHUNKWIDTHF, Terrain.CHUNKWIDTHF, 0.0f) * 0.5f;
            Assert.Equal(new Vector2(middle.X, middle.Y), new Vector2(sphere.Center.X, sphere.Center.Y));
        }

        [Fact]
        public void MooringPropBecomesAnAnchorTheKiteFinds()
        {
            PropWorld props = new PropWorld(m_game);
            Place(props, "prp_gate", new Vector3(0.0f, 0.0f, 10.0f));
            PropEntity mooring = Place(props, "prp_mooring", new Vector3(50.0f, 0.0f, 10.0f));
            KiteMooring moorings = new KiteMooring();
            // Anchors are built from the props in the list; the gate gives none, so the mooring is
            // the only anchor.
            moorings.SetMoorings(m_game, props);

            float distance;
            int index;
            // With a reach of 20 from (40, 0, 10), the mooring at (50, 0, 10) is 10 away and
            // found. From the origin it is 50 away and out of reach.
            Assert.True(moorings.GetClosestAnchor(20.0f, new Vector3(40.0f, 0.0f, 10.0f), -1, out distance, out index));
            Assert.Same(mooring, moorings.Anchors[index].PropEnt);
            Assert.Equal(10.0f, distance, 3);
            Assert.False(moorings.GetClosestAnchor(20.0f, new Vector3(0.0f, 0.0f, 10.0f), -1, out distance, out index));

            // A line from a mooring catches another mooring only between it and the kite.
            PropEntity beyond = Place(props, "prp_mooring", new Vector3(150.0f, 0.0f, 10.0f));
            // Called again because the anchor list reflects the props as they were; the third
            // mooring only joins now.
            moorings.SetMoorings(m_game, props);
            int from = moorings.Anchors.FindIndex(a => a.PropEnt == mooring);
            // From the mooring at x = 50, a line to x = 100 stops short of the one at x = 150,
            // while a line to x = 200 passes through it.
            Assert.False(moorings.GetIntersectingAnchor(from, new Vector3(100.0f, 0.0f, 10.0f), out index, out distance));
            Assert.True(moorings.GetIntersectingAnchor(from, new Vector3(200.0f, 0.0f, 10.0f), out index, out distance));
            Assert.Same(beyond, moorings.Anchors[index].PropEnt);
        }

        [Fact]
        public void FlyingAndBuildingScenesRunOnAGeneratedWorld()
        {
            ScenarioManager scenarios = m_game.Scenarios;
            RunTime runTime = GameFixture.Step(1.0f / 60.0f);
            try
            {
                scenarios.World.GenerateNewWorld(m_game);
                // The world is saved and rebuilt after placing a mooring, so the scenes start from
                // data that holds an anchor.
                Place(scenarios.World.PropWorld, "prp_mooring", new Vector3(0.0f, -700.0f, 12.0f));
                scenarios.World.SaveWorldToData();
                scenarios.World.RebuildWorldFromData(m_game);

                scenarios.RequestScene(ScenarioManager.Scene.Game, runTime);
                Assert.Equal(ScenarioManager.Scene.Game, scenarios.CurrentScene);
                // Two full frames through the game loop; TimePlayed rising above zero shows the
                // game scene's update ran.
                m_game.RunOneFrame();
                m_game.RunOneFrame();
                Assert.True(scenarios.World.MetricData.TimePlayed > 0.0f);

                scenarios.RequestScene(ScenarioManager.Scene.WorldBuilder, runTime);
                Assert.Equal(ScenarioManager.Scene.WorldBuilder, scenarios.CurrentScene);
                m_game.RunOneFrame();
                m_game.RunOneFrame();
            }
            finally
            {
                // Runs even when an assertion fails, so the shared game is back on the main menu
                // for the tests that follow.
                scenarios.RequestScene(ScenarioManager.Scene.MainMenu, runTime);
            }
            Assert.Equal(ScenarioManager.Scene.MainMenu, scenarios.CurrentScene);
        }
    }
}
