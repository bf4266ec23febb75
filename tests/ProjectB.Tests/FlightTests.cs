/*
 * Exercises the flight systems (kite controller, gates, wind, guide targets, bird, fly mode and
 * scene changes) against the one GameManager that GameFixture starts. Some tests build a World of
 * their own, while others use m_game.Scenarios.World, the shared one. Those regenerate it in a
 * finally block so no prop, kite state or scene leaks into the next test. Stick input goes through
 * the shared m_game.Controller and is cleared with GameFixture.ReleaseInput, for the same reason.
 * Props reach a world's systems through PlaceProps, which saves the world to data and rebuilds it.
 */
using System;
using Microsoft.Xna.Framework;
using ProjectB;
using Xunit;

namespace ProjectB.Tests
{
    /// <summary>
    /// xUnit hands every class in the "Game" collection the same GameFixture instance and does not
    /// run those classes in parallel with each other, which the shared game and world need.
    /// </summary>
    [Collection("Game")]
    public class FlightTests
    {
        /// <summary>
        /// The shared game: changes to its Controller, scene or Scenarios.World outlive this test
        /// unless undone.
        /// </summary>
        private readonly GameManager m_game;

        public FlightTests(GameFixture fixture)
        {
            m_game = fixture.Game;
        }

        /// <summary>
        /// Places the named props in the world and rebuilds it from its data, the way the builder
        /// hands a world to flying.
        /// </summary>
        private void PlaceProps(World world, params (string prop, Vector3 position)[] props)
        {
            // Each entity only joins the prop list here; nothing else in the world sees it until
            // the rebuild below.
            foreach (var (prop, position) in props)
            {
                PropEntity entity = new PropEntity(new Handle<Prop>(prop), m_game);
                entity.Spatial.Position = position;
                world.PropWorld.PropEntities.Add(entity);
            }
            // Saving first puts the new entities into the world's data, and the rebuild then
            // creates the systems from that data, as the gate count checked after this call shows.
            world.SaveWorldToData();
            world.RebuildWorldFromData(m_game);
        }

        /// <summary>
        /// With terrain at 3 the base is 10, so Above(world, x, y, 0.5f) gives Z = 10.5; with
        /// terrain at 12 it gives 12.5.
        /// </summary>
        private static Vector3 Above(World world, float x, float y, float height)
        {
            // The kite's ground is the terrain or the water at 10, whichever is higher.
            return new Vector3(x, y, Math.Max(world.Terrain.GetSmoothHeight(x, y), 10.0f) + height);
        }

        [Fact]
        public void KiteFlappingWhileSteeringGainsHeightAndOneLeftAloneLosesIt()
        {
            World world = new World(m_game);
            world.GenerateNewWorld(m_game);
            // One RunTime reused for every step, so each call sees the same 1/60 s frame.
            RunTime step = GameFixture.Step(1.0f / 60.0f);
            KiteController controller = new KiteController();
            Kite flapper = new Kite(m_game);
            Kite glider = new Kite(m_game);
            // As FlyMode sets them every frame.
            flapper.MaxHeight = glider.MaxHeight = 5.0f;
            flapper.MaxVelocity = glider.MaxVelocity = 10.0f;
            // Half a unit over the water, where the ground is flat.
            Vector3 start = Above(world, 1000.0f, 1000.0f, 0.5f);
            flapper.Entity.Spatial.Position = start;
            glider.Entity.Spatial.Position = start;

            // Four seconds: the flapper has the stick held to the side (it circles), the glider
            // gets no input.
            m_game.Controller.MouseAnalogL = Vector2.UnitX;
            // The stick is set on the shared Controller, so the finally clears it even if a step
            // throws.
            try
            {
                // 240 steps of 1/60 s make the four seconds.
                for (int i = 0; i < 240; ++i)
                {
                    float waggle;
                    // Only the flapper's controls are read; the waggle they yield feeds its
                    // physics, while the glider gets zero waggle and is not flapping.
                    controller.UpdateControls(m_game, flapper, true, step, out waggle);
                    controller.UpdatePhysics(world, flapper, step, waggle, true);
                    controller.UpdatePhysics(world, glider, step, 0.0f, false);
                }
            }
            finally
            {
                GameFixture.ReleaseInput(m_game);
            }

            // From a start half a unit up, the flapper must end more than 0.2 higher and the
            // glider more than 0.3 lower.
            Assert.True(flapper.Entity.Spatial.Position.Z > start.Z + 0.2f);
            Assert.True(glider.Entity.Spatial.Position.Z < start.Z - 0.3f);
        }

        [Fact]
        public void KiteTiedToAMooringInRangeStaysWithinTheLineWhileReeledAndFlapping()
        {
            // GetInRangeMoorings reads the moorings of the shared world.
            World world = m_game.Scenarios.World;
            // Regenerated first so only the mooring placed below is in range.
            world.GenerateNewWorld(m_game);
            Vector3 anchorPos = Above(world, 0.0f, 0.0f, 0.0f);
            PlaceProps(world, ("prp_mooring", anchorPos));
            try
            {
                RunTime step = GameFixture.Step(1.0f / 60.0f);
                Kite kite = world.Kite;
                // Six along Y and two up from the mooring: the distance is sqrt(36 + 4) =
                // sqrt(40), about 6.325, which the line length must match to three places.
                kite.Entity.Spatial.Position = anchorPos + new Vector3(0.0f, 6.0f, 2.0f);
                // Clears any motion the shared kite still carries from an earlier flight.
                kite.Velocity = kite.Acceleration = Vector3.Zero;
                // As FlyMode sets them every frame (the shared kite keeps them from any earlier
                // flight, not the Kite's own defaults).
                kite.MaxHeight = 5.0f;
                kite.MaxVelocity = 10.0f;
                KiteController controller = new KiteController();
                // Looks for a mooring near the kite and records its index and distance in the
                // kite's AnchorInRange fields.
                controller.GetInRangeMoorings(m_game, kite);
                Assert.True(kite.AnchorInRange);

                // Tied as B does in UpdateControls; the press itself comes through the Controller.
                kite.Anchored = true;
                // Copying the in-range values makes the line start at the kite's current distance.
                kite.AnchorIndex = kite.AnchorInRangeIndex;
                kite.AnchorDistance = kite.AnchorInRangeDistance;
                Assert.Equal((float)Math.Sqrt(40.0), kite.AnchorDistance, 3);

                // shortest and longest follow the line length, farthest the kite's real distance
                // from the mooring, and reeledIn that distance at the end of the reel-in phase.
                float shortest = float.MaxValue;
                float longest = 0.0f;
                float farthest = 0.0f;
                float reeledIn = 0.0f;
                GameFixture.ReleaseInput(m_game);
                // Reel out, reel in, then flap against the line: four seconds each.
                foreach (float stick in new[] { 1.0f, -1.0f, 0.0f })
                {
                    // Stick 1 reels out, -1 reels in; only the last phase, with the stick at rest,
                    // flaps.
                    bool flapping = stick == 0.0f;
                    controller.Flapping = flapping;
                    m_game.Controller.MouseAnalogL = new Vector2(0.0f, stick);
                    for (int i = 0; i < 240; ++i)
                    {
                        float waggle;
                        controller.UpdateControls(m_game, kite, flapping, step, out waggle);
                        controller.UpdatePhysics(world, kite, step, waggle, flapping);
                        shortest = Math.Min(shortest, kite.AnchorDistance);
                        longest = Math.Max(longest, kite.AnchorDistance);
                        farthest = Math.Max(farthest, (kite.Entity.Spatial.Position - anchorPos).Length());
                    }
                    // Measured once the four seconds of reeling in are over.
                    if (stick < 0.0f)
                    {
                        reeledIn = (kite.Entity.Spatial.Position - anchorPos).Length();
                    }
                }

                // The line goes from its longest to its shortest; the kite eases after the line at
                // 10 a second, so at its top speed (1.5 times MaxVelocity) it trails it by up to
                // 1.5 units, and flaps back out as far as the line lets it.
                float trail = 1.5f * kite.MaxVelocity / 10.0f + 0.25f;
                // With MaxVelocity 10 the trail allowance is 1.5 * 10 / 10 + 0.25 = 1.75. Exact
                // equality means the line is clamped at both ends, MaxAnchorDistance when reeled
                // out and 1 when reeled in.
                Assert.Equal(KiteController.MaxAnchorDistance, longest);
                Assert.Equal(1.0f, shortest);
                Assert.True(farthest < KiteController.MaxAnchorDistance + trail, "kite " + farthest + " from the mooring");
                // The reeled-in kite must be within 1 + 1.75 = 2.75 units.
                Assert.True(reeledIn < 1.0f + trail, "reeled in to " + reeledIn);
                Assert.True(kite.Anchored);
            }
            finally
            {
                GameFixture.ReleaseInput(m_game);
                // Removes the mooring from the shared world.
                world.GenerateNewWorld(m_game);
            }
        }

        [Fact]
        public void MoveThroughAGateOpeningPassesAndOneBesideItDoesNot()
        {
            // A bare PropWorld: SetGates needs only the prop list, not a whole World.
            PropWorld props = new PropWorld(m_game);
            PropEntity gateEnt = new PropEntity(new Handle<Prop>("prp_gate"), m_game);
            gateEnt.Spatial.Position = new Vector3(10.0f, 20.0f, 30.0f);
            props.PropEntities.Add(gateEnt);
            // Not a gate: left out.
            props.PropEntities.Add(new PropEntity(new Handle<Prop>("prp_mooring"), m_game));
            GateSystem gates = new GateSystem();
            gates.SetGates(m_game, props);
            // One gate: the mooring is skipped.
            Assert.Single(gates.Gates);

            // The opening: centred on the bound's offset (the placeholder cube's sphere, radius
            // about 1), across local Y.
            Vector3 centre = gateEnt.Spatial.Position + gateEnt.Bound.Offset;
            // Two units along X lies outside the unscaled opening of radius about 1.
            Vector3 side = new Vector3(2.0f, 0.0f, 0.0f);
            // A crossing counts in either direction; a move stopping 0.1 short of the centre does
            // not cross, and one beside the opening misses it.
            Assert.True(gates.PassThroughGate(0, centre - Vector3.UnitY, centre + Vector3.UnitY));
            Assert.True(gates.PassThroughGate(0, centre + Vector3.UnitY, centre - Vector3.UnitY));
            Assert.False(gates.PassThroughGate(0, centre - Vector3.UnitY, centre - Vector3.UnitY * 0.1f));
            Assert.False(gates.PassThroughGate(0, centre + side - Vector3.UnitY, centre + side + Vector3.UnitY));

            // Scaled up four times the same move beside it goes through; turned a quarter about Z
            // the opening faces X, so the move along Y no longer crosses it.
            gateEnt.Spatial.Scale = new Vector3(4.0f);
            // At scale 4 the radius is about 4, so the move two units off centre now crosses the
            // opening.
            Assert.True(gates.PassThroughGate(0, centre + side - Vector3.UnitY, centre + side + Vector3.UnitY));
            gateEnt.Spatial.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.PiOver2);
            Assert.False(gates.PassThroughGate(0, centre + side - Vector3.UnitY, centre + side + Vector3.UnitY));
            // The same move along X through the centre crosses the turned opening.
            Assert.True(gates.PassThroughGate(0, centre - Vector3.UnitX, centre + Vector3.UnitX));

            float distance;
            int index;
            // Within a range of 10, a gate 3 units away is found and one 20 away is not.
            Assert.True(gates.GetClosestGate(10.0f, centre + Vector3.UnitX * 3.0f, out distance, out index));
            Assert.Equal(0, index);
            Assert.False(gates.GetClosestGate(10.0f, centre + Vector3.UnitX * 20.0f, out distance, out index));
        }

        [Fact]
        public void CleansingCountsOnceAndSurvivesSavingAndRebuilding()
        {
            World world = new World(m_game);
            world.GenerateNewWorld(m_game);
            PlaceProps(world,
                ("prp_gate", new Vector3(0.0f, 0.0f, 20.0f)),
                ("prp_gate", new Vector3(0.0f, 10.0f, 20.0f)));
            Assert.Equal(2, world.Gates.Gates.Count);

            // Cleansing the same gate twice counts once: 1 of 2 gates gives CleanseLevel 0.5.
            world.Gates.CleanseGate(1);
            world.Gates.CleanseGate(1);
            Assert.Equal(1, world.Gates.CleansedCount);
            Assert.Equal(0.5f, world.Gates.CleanseLevel);

            // Each gate keeps its own cleansed flag, in order, across a save and rebuild.
            world.SaveWorldToData();
            world.RebuildWorldFromData(m_game);
            Assert.False(world.Gates.Gates[0].Cleansed);
            Assert.True(world.Gates.Gates[1].Cleansed);
            Assert.Equal(1, world.Gates.CleansedCount);
        }

        [Fact]
        public void WindIsStrongerNearAWindPropThanFarFromIt()
        {
            Vector3 windPos = new Vector3(0.0f, 0.0f, 20.0f);
            World world = new World(m_game);
            world.GenerateNewWorld(m_game);
            PlaceProps(world, ("prp_wind", windPos));

            // One unit from the prop blows harder than fifteen; at fifty there is no wind.
            Vector3 near = world.Wind.GetWindVelocity(windPos + Vector3.UnitX);
            Vector3 far = world.Wind.GetWindVelocity(windPos + Vector3.UnitX * 15.0f);
            Assert.True(near.Length() > far.Length());
            Assert.True(far.Length() > 0.0f);
            Assert.Equal(Vector3.Zero, world.Wind.GetWindVelocity(windPos + Vector3.UnitX * 50.0f));
            // An unturned prop blows along Y, and keeps doing so while UpdateRotations spins it.
            world.Wind.UpdateRotations(1.0f);
            // After a second of UpdateRotations, the wind at the prop still points along +Y to
            // four places.
            Assert.Equal(1.0f, Vector3.Dot(Vector3.Normalize(world.Wind.GetWindVelocity(windPos)), Vector3.UnitY), 4);
        }

        [Fact]
        public void BirdIsLedToTheNearestTargetStillLeadingAtTheCleanseLevel()
        {
            PropWorld props = new PropWorld(m_game);
            // The farther target has intensity 1 and the nearer 0.5.
            foreach (var (position, intensity) in new[] { (new Vector3(50.0f, 0.0f, 20.0f), 1.0f), (new Vector3(10.0f, 0.0f, 20.0f), 0.5f) })
            {
                PropEntity target = new PropEntity(new Handle<Prop>("prp_guidetarget"), m_game);
                target.Spatial.Position = position;
                target.Intensity = intensity;
                props.PropEntities.Add(target);
            }
            GuideTargetSystem targets = new GuideTargetSystem();
            targets.SetTargets(m_game, props);

            // The nearer target leads until half the gates are cleansed, the farther one until
            // all are; then the bird is led to just above the kite.
            Vector3 kite = new Vector3(0.0f, 0.0f, 20.0f);
            Assert.Equal(new Vector3(10.0f, 0.0f, 20.0f), targets.GetBestTarget(kite, 0.0f));
            // At level 0.5 the nearer target, whose intensity equals that level, no longer leads,
            // so the farther one is chosen.
            Assert.Equal(new Vector3(50.0f, 0.0f, 20.0f), targets.GetBestTarget(kite, 0.5f));
            // At full cleanse no target leads and the point two above the kite is returned.
            Assert.Equal(kite + Vector3.UnitZ * 2.0f, targets.GetBestTarget(kite, 1.0f));
        }

        [Fact]
        public void BirdSkimmingTheGroundRisesToFollowAKiteAboveIt()
        {
            World world = new World(m_game);
            world.GenerateNewWorld(m_game);
            // The kite is ten above the ground and the bird 0.2 above it.
            Vector3 kite = Above(world, 1000.0f, 1000.0f, 10.0f);
            world.Bird.Entity.Spatial.Position = Above(world, 1000.0f, 1000.0f, 0.2f);
            RunTime frame = GameFixture.Step(1.0f / 60.0f);
            for (int i = 0; i < 120; ++i)
            {
                // The target passed is the point two above the kite, the same one GetBestTarget
                // gives at full cleanse; 120 frames of 1/60 s make two seconds.
                world.Bird.Update(world, frame, kite, 0.0f, Vector3.UnitY, kite + Vector3.UnitZ * 2.0f, true);
            }
            Assert.True(world.Bird.Entity.Spatial.Position.Z > Above(world, 1000.0f, 1000.0f, 2.0f).Z);
        }

        [Fact]
        public void FlyingThroughAnUncleansedGateCleansesItAfterTimeSlowsNearIt()
        {
            World world = m_game.Scenarios.World;
            world.GenerateNewWorld(m_game);
            Vector3 gatePos = Above(world, 0.0f, 0.0f, 3.0f);
            PlaceProps(world, ("prp_gate", gatePos));
            try
            {
                // FlyMode runs over the shared world; SwitchModeStart sets flying up before the
                // first Update.
                FlyMode fly = new FlyMode(m_game, world);
                RunTime frame = GameFixture.Step(1.0f / 30.0f);
                GameFixture.ReleaseInput(m_game);
                fly.SwitchModeStart(frame);
                Kite kite = world.Kite;
                // Identity rotations keep the kite's facing from an earlier test out of this one.
                kite.RotX = kite.RotY = kite.RotZ = Quaternion.Identity;
                kite.Entity.Spatial.Rotation = Quaternion.Identity;
                // The opening's centre: the unturned, unscaled gate's bound offset.
                Vector3 centre = gatePos + world.Gates.Gates[0].PropEnt.Bound.Offset;

                // Flying at it three units before it: time slows (the faster, the more).
                kite.Entity.Spatial.Position = centre - Vector3.UnitY * 3.0f;
                // Five a second along +Y, toward the opening.
                kite.Velocity = Vector3.UnitY * 5.0f;
                fly.Update(frame);
                Assert.True(world.TimeScaleEnv < 1.0f);
                Assert.False(world.Gates.Gates[0].Cleansed);

                // Just before its opening, moving through: cleansed and boosted.
                kite.Entity.Spatial.Position = centre - Vector3.UnitY * 0.05f;
                // Only 0.05 short of the opening, so a 1/30 s frame moving at this speed carries
                // the kite through it.
                kite.Velocity = Vector3.UnitY * 5.0f;
                fly.Update(frame);
                Assert.True(world.Gates.Gates[0].Cleansed);
                Assert.Equal(1, world.Gates.CleansedCount);
                // The pass must raise the speed along Y from 5 to above 6.
                Assert.True(kite.Velocity.Y > 6.0f, "speed " + kite.Velocity);
                // Two Updates of a 1/30 s frame make 2/30 s of play.
                Assert.Equal(2.0f / 30.0f, world.MetricData.TimePlayed, 4);
                Assert.True(world.MetricData.FlyMeters > 0.0f);
            }
            finally
            {
                // Removes the gate and clears the cleanse from the shared world.
                world.GenerateNewWorld(m_game);
            }
        }
    
        [Fact]
        public void ABirdRestingOnTheGroundKicksDustUnderItself()
        {
            World world = m_game.Scenarios.World;
            world.GenerateNewWorld(m_game);
            RunTime frame = GameFixture.Step(0.1f);
            try
            {
                // The Game scene runs the bird and its particles through Scenarios.Update.
                m_game.Scenarios.RequestScene(ScenarioManager.Scene.Game, frame);
                // The kite is kept fifty up, away from the bird.
                world.Kite.Entity.Spatial.Position = Above(world, 0.0f, 0.0f, 50.0f);
                for (int i = 0; i < 10; ++i)
                {
                    // As a rebuilt world hands the bird to flying: on the ground, standing still.
                    world.Bird.Entity.Spatial.Position = Above(world, 1000.0f, 1000.0f, 0.5f);
                    world.Bird.Velocity = Vector3.Zero;
                    // Ten updates of 0.1 s, one second in all, with the bird put back on the
                    // ground before each.
                    m_game.Scenarios.Update(GameFixture.Step(0.1f));
                }
                PolytrailGroup group = world.Particles.Group;
                // At least one dust particle must be alive, and no live particle may have a NaN
                // position.
                Assert.Contains(group.Alive, alive => alive);
                for (int i = 0; i < group.Alive.Length; ++i)
                {
                    Assert.False(group.Alive[i] && float.IsNaN(group.Positions[i].X));
                }
            }
            finally
            {
                // Returns the shared game to the main menu and an empty world for later tests.
                m_game.Scenarios.RequestScene(ScenarioManager.Scene.MainMenu, frame);
                world.GenerateNewWorld(m_game);
            }
        }

        [Fact]
        public void TheBuilderKeepsWhatFlyingDid()
        {
            World world = m_game.Scenarios.World;
            world.GenerateNewWorld(m_game);
            PlaceProps(world, ("prp_gate", Above(world, 0.0f, 0.0f, 3.0f)));
            RunTime frame = GameFixture.Step(1.0f / 30.0f);
            try
            {
                // Changes made while flying, a cleansed gate and a moved kite, must still be there
                // after the switch to the builder.
                m_game.Scenarios.RequestScene(ScenarioManager.Scene.Game, frame);
                world.Gates.CleanseGate(0);
                world.Kite.Entity.Spatial.Position = Above(world, 20.0f, 30.0f, 4.0f);
                m_game.Scenarios.RequestScene(ScenarioManager.Scene.WorldBuilder, frame);
                Assert.True(world.Gates.Gates[0].Cleansed);
                Assert.Equal(Above(world, 20.0f, 30.0f, 4.0f), world.Kite.Entity.Spatial.Position);
            }
            finally
            {
                // Leaves the builder and clears the world so later tests start at the main menu.
                m_game.Scenarios.RequestScene(ScenarioManager.Scene.MainMenu, frame);
                world.GenerateNewWorld(m_game);
            }
        }
    }
}
