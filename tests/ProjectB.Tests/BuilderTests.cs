/*
 * Checks the world builder on the shared game. PropBuilder places copies of its selected prop into
 * a PropWorld, deletes the nearest prop, undoes a pending placement and steps through the
 * placeable props. TerrainWorldUtility locks the terrain under a placed prop and unlocks it on
 * delete. The terrain raise and paint calls change the vertex data, and the geometry update refits
 * the chunk around the cursor. Two tests drive the real builder scene by keys through InBuilder,
 * reading its private fields by reflection and putting the game back on the main menu afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ProjectB;
using Xunit;

namespace ProjectB.Tests
{
    [Collection("Game")]
    public class BuilderTests
    {
        private readonly GameManager m_game;

        // (0, 0) is a terrain vertex (160, 160), the first vertex of the chunk that starts there.
        private const int OriginIndex = 160 + 160 * Terrain.TERRAINVWIDTH;

        public BuilderTests(GameFixture fixture)
        {
            m_game = fixture.Game;
        }

        /// <summary>
        /// Builds a world of its own and generates it, apart from the world the scenes use.
        /// </summary>
        private World NewWorld()
        {
            World world = new World(m_game);
            world.GenerateNewWorld(m_game);
            return world;
        }

        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField give null, so the
        /// call throws.
        /// </summary>
        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Runs the test in the builder scene on a new world, in the given build mode (0 props, 1
        /// terrain), and goes back to the main menu after.
        /// </summary>
        private void InBuilder(int mode, Action<WorldBuilder> test)
        {
            // The builder scene edits the scenario manager's world, so this world is the one
            // generated here.
            World world = m_game.Scenarios.World;
            world.GenerateNewWorld(m_game);
            world.SaveWorldToData();
            RunTime frame = GameFixture.Step(1.0f / 60.0f);
            try
            {
                m_game.Scenarios.RequestScene(ScenarioManager.Scene.WorldBuilder, frame);
                // The scene list is indexed by the Scene enum's value.
                List<Scenario> scenes = (List<Scenario>)Field(m_game.Scenarios, "m_scenarios");
                WorldBuilder builder = (WorldBuilder)scenes[(int)ScenarioManager.Scene.WorldBuilder];
                // A first frame lets the scene start; with two modes, one Right tap switches to
                // the other, and the assert below checks that.
                GameFixture.Frame(m_game, 0.5f);
                if (Convert.ToInt32(Field(builder, "m_buildMode")) != mode)
                {
                    GameFixture.Frame(m_game, 0.5f, Keys.Right);
                    GameFixture.Frame(m_game, 0.5f);
                }
                Assert.Equal(mode, Convert.ToInt32(Field(builder, "m_buildMode")));
                test(builder);
            }
            finally
            {
                // Keys are released, the menu is restored and the world is generated again, so
                // edits made in the scene don't reach the other tests.
                GameFixture.ReleaseInput(m_game);
                m_game.Scenarios.RequestScene(ScenarioManager.Scene.MainMenu, frame);
                world.GenerateNewWorld(m_game);
            }
        }

        private static void PlaceAt(PropBuilder builder, Vector3 position)
        {
            // Update moves the selected prop to the position, unrotated, before it is placed
            // there.
            builder.Update(GameFixture.Step(1.0f / 60.0f), position, Quaternion.Identity);
            Assert.True(builder.PlaceProp());
        }

        [Fact]
        public void PlacingLocksTheTerrainUnderThePropAndDeletingUnlocksIt()
        {
            World world = NewWorld();
            PropBuilder builder = new PropBuilder(m_game, world.PropWorld);
            Vector3 cursor = new Vector3(0.0f, 0.0f, world.Terrain.GetSmoothHeight(0.0f, 0.0f));

            // as WorldBuilder places: the selected prop is copied, then the terrain is locked under it
            PlaceAt(builder, cursor);
            // The lock uses the selected prop, which stands where the placed copy stands.
            TerrainWorldUtility.PropLockAndColor(world.Terrain, world.TerrainGeometry, builder.SelectedProp);
            PropEntity placed = Assert.Single(world.PropWorld.PropEntities);
            // The world holds a copy, so the selected prop can keep following the cursor.
            Assert.NotSame(builder.SelectedProp, placed);
            Assert.Equal(builder.SelectedProp.Prop, placed.Prop);
            Assert.Equal(cursor, placed.Spatial.Position);
            Assert.True(world.Terrain.GetLocked(0.0f, 0.0f));

            PropEntity deleted = builder.DeleteClosestProp(ref cursor);
            // The unlock uses the entity that was deleted, which is the same object that was
            // placed.
            TerrainWorldUtility.PropDeleteUnlock(world.Terrain, world.TerrainGeometry, deleted);
            Assert.Same(placed, deleted);
            Assert.Equal(0, world.PropWorld.Count);
            Assert.False(world.Terrain.GetLocked(0.0f, 0.0f));
        }

        [Fact]
        public void DeleteTakesTheNearestPropWithinReachOrNone()
        {
            PropWorld props = new PropWorld(m_game);
            PropBuilder builder = new PropBuilder(m_game, props);
            PlaceAt(builder, new Vector3(0.0f, 0.0f, 10.0f));
            PlaceAt(builder, new Vector3(20.0f, 0.0f, 10.0f));

            Vector3 far = new Vector3(500.0f, 500.0f, 10.0f);
            // The cursor is about 700 units from both props, out of reach, so nothing is deleted.
            Assert.Null(builder.DeleteClosestProp(ref far));
            Assert.Equal(2, props.Count);

            Vector3 near = new Vector3(14.0f, 0.0f, 10.0f);
            // At x = 14 the cursor is 6 units from the prop at 20 and 14 from the one at 0, so the
            // prop at 20 goes.
            PropEntity deleted = builder.DeleteClosestProp(ref near);
            Assert.Equal(20.0f, deleted.Spatial.Position.X);
            Assert.Equal(0.0f, Assert.Single(props.PropEntities).Spatial.Position.X);
        }

        [Fact]
        public void UndoTakesBackOnlyThePendingPlacement()
        {
            PropWorld props = new PropWorld(m_game);
            PropBuilder builder = new PropBuilder(m_game, props);
            PlaceAt(builder, new Vector3(0.0f, 0.0f, 10.0f));
            PlaceAt(builder, new Vector3(40.0f, 0.0f, 10.0f));

            // Undo returns the last placement, and there is only one pending placement, so the
            // second undo gives null.
            Assert.Equal(40.0f, builder.UndoPropPlacement().Spatial.Position.X);
            Assert.Null(builder.UndoPropPlacement());
            Assert.Equal(0.0f, Assert.Single(props.PropEntities).Spatial.Position.X);

            // ending the edit (leaving prop mode, saving) commits the placement
            PlaceAt(builder, new Vector3(80.0f, 0.0f, 10.0f));
            builder.PropUpdateEnd();
            // After PropUpdateEnd the placement at 80 is committed, so undo gives null and both
            // props stay.
            Assert.Null(builder.UndoPropPlacement());
            Assert.Equal(2, props.Count);
        }

        [Fact]
        public void AFullWorldRefusesAPlacement()
        {
            PropWorld props = new PropWorld(m_game);
            PropBuilder builder = new PropBuilder(m_game, props);
            // Without an Update every prop goes where the selected prop stands; the loop fills the
            // world to MaxProps.
            for (int i = 0; i < PropWorld.MaxProps; ++i)
            {
                Assert.True(builder.PlaceProp());
            }
            // FillPercent is a fraction of MaxProps, so a full world gives 1.0.
            Assert.Equal(1.0f, builder.FillPercent());
            Assert.False(builder.PlaceProp());
            Assert.Equal(PropWorld.MaxProps, props.Count);
        }

        [Fact]
        public void NextAndPreviousWrapThroughThePlaceablePropsOnly()
        {
            PropBuilder builder = new PropBuilder(m_game, new PropWorld(m_game));
            // Only props of Visible usage can be selected, so they set the number of steps.
            int placeable = m_game.Props.GetList().Count(h => m_game.Props.Get(h).Type == Prop.PropUsage.Visible);
            Handle<Prop> first = builder.SelectedProp.Prop;
            Assert.Equal(0.0f, builder.PropSelectPosition());

            HashSet<Handle<Prop>> seen = new HashSet<Handle<Prop>>();
            for (int i = 0; i < placeable; ++i)
            {
                Assert.Equal(Prop.PropUsage.Visible, m_game.Props.Get(builder.SelectedProp.Prop).Type);
                seen.Add(builder.SelectedProp.Prop);
                // After `placeable` steps every placeable prop has been seen once and the
                // selection is back on the first, which shows that NextProp wraps.
                builder.NextProp();
            }
            Assert.Equal(placeable, seen.Count);
            Assert.Equal(first, builder.SelectedProp.Prop);

            builder.PreviousProp();
            // Previous from the first wraps to the last, whose select position is 1.0 against 0.0
            // for the first.
            Assert.Equal(1.0f, builder.PropSelectPosition());
            string name, hint;
            builder.GetPropData(out name, out hint);
            Assert.Equal(m_game.Strings.Get(m_game.Props.Get(builder.SelectedProp.Prop).Name), name);
            // Next from the last wraps back to the first.
            builder.NextProp();
            Assert.Equal(first, builder.SelectedProp.Prop);
        }

        [Fact]
        public void RaiseAndPaintChangeTheTerrainAndItsMeshAroundTheCursor()
        {
            World world = NewWorld();
            Vector3 cursor = Vector3.Zero;
            // The cursor at the origin lies on the chunk whose position is the origin.
            MeshEntity chunk = world.TerrainGeometry.Meshes.Single(m => m.Spatial.Position == cursor);
            float height = world.Terrain.Heights[OriginIndex];

            // as WorldBuilder raises for five seconds, then paints grass at full trigger
            world.Terrain.AlterClosestHeight(cursor.X, cursor.Y, 5.0f * 20.0f, 0.0f);
            world.Terrain.PaintColor(Terrain.TerrainPalette.Grass, cursor.X, cursor.Y, 16.0f, 0, 1.0f);
            // The geometry is updated after both edits, so the chunk is rebuilt from the new
            // heights and colours.
            world.TerrainGeometry.Update(world.Terrain, cursor);

            Assert.Equal(height + 100.0f, world.Terrain.Heights[OriginIndex], 3);
            Color painted = world.Terrain.Colors[OriginIndex];
            // Grass is full green; only the colour channels are checked, and the alpha is taken
            // from the result.
            Assert.Equal(new Color(0, 255, 0, (int)painted.A), painted);
            // the chunk's bound is refitted from its new highest vertex
            Assert.Equal(height + 100.0f, chunk.Bound.Offset.Z + chunk.Bound.Height, 3);
        }

        [Fact]
        public void AutoPaintOnTheLeftTriggerRecoloursAroundTheCursor()
        {
            InBuilder(1, builder =>
            {
                Terrain terrain = m_game.Scenarios.World.Terrain;
                Vector3 cursor = (Vector3)Field(builder, "m_mapPosition");
                // two vertices from the cursor: inside the full trigger's 16 units
                int edge = Terrain.GetNearestI(cursor.X) - 2 + Terrain.GetNearestJ(cursor.Y) * Terrain.TERRAINVWIDTH;
                // Magenta marks the vertex, so any paint over it shows as a change.
                terrain.Colors[edge] = Color.Magenta;
                // One 0.1 s frame with Z held runs the auto paint.
                GameFixture.Frame(m_game, 0.1f, Keys.Z);
                Assert.NotEqual(Color.Magenta, terrain.Colors[edge]);
            });
        }

        [Fact]
        public void LookingStraightUpKeepsTheSideCameraFacingAhead()
        {
            InBuilder(0, builder =>
            {
                Camera side = (Camera)Field(builder, "m_cameraSide");
                Vector3 ahead = side.Direction;
                for (int i = 0; i < 10; ++i)
                {
                    // Ten 0.1 s frames of K pitch the side camera up until it points nearly
                    // straight up.
                    GameFixture.Frame(m_game, 0.1f, Keys.K);
                }
                Assert.True(side.Direction.Z > 0.99f);
                // The horizontal part of the direction still points the same way as at the start
                // (a positive dot product), so the camera has not flipped over the top.
                Assert.True(side.Direction.X * ahead.X + side.Direction.Y * ahead.Y > 0.0f);
            });
        }
    }
}
