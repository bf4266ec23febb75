/*
 * Checks the particle system on the shared game. Bursts made through ParticleController fill
 * fixed-size slot ranges in its PolytrailGroup. Prop emitters release particles for as long as
 * they are updated each frame. ParticleGeometry turns the live slots into quads that face the
 * camera. Time only moves through Run or direct Update calls, so every lifetime check is a count
 * of 0.05 second frames.
 */
using System;
using Microsoft.Xna.Framework;
using ProjectB;
using Xunit;
using ParticleType = ProjectB.PolytrailType;

namespace ProjectB.Tests
{
    /// <summary>
    /// The "Game" collection shares one GameFixture, so these tests run one after another on the
    /// same game instance instead of in parallel.
    /// </summary>
    [Collection("Game")]
    public class ParticleTests
    {
        private readonly GameManager m_game;

        public ParticleTests(GameFixture fixture)
        {
            m_game = fixture.Game;
        }

        /// <summary>
        /// Counts the slots whose Alive flag is true, wherever they lie in the array; FindAll
        /// copies the true flags only so their number can be read.
        /// </summary>
        private static int LiveCount(ParticleController particles)
        {
            return Array.FindAll(particles.Group.Alive, alive => alive).Length;
        }

        /// <summary>
        /// Updates the particles for the given number of 0.05 second frames.
        /// </summary>
        private static void Run(ParticleController particles, int frames)
        {
            for (int frame = 0; frame < frames; ++frame)
            {
                particles.Update(GameFixture.Step(0.05f), null);
            }
        }

        [Fact]
        public void CreatedParticlesLiveForTheirLifetimeAndAreGoneAfter()
        {
            // prt_explosion lives 0.3 to 0.6 seconds and is 0.3 to 0.6 in size.
            ParticleController particles = new ParticleController(m_game);
            Spatial spatial = new Spatial();
            spatial.Position = new Vector3(10.0f, 20.0f, 30.0f);
            Vector4 color = new Vector4(1.0f, 0.5f, 0.25f, 0.8f);
            // One call fills a whole range of SLOTCOUNT slots, all at the spatial's position and
            // in the given colour. The 2.0 doubles the type's 0.3 to 0.6 size into the 0.6 to 1.2
            // checked below.
            particles.CreateParticle(new Handle<ParticleType>("prt_explosion"), spatial, 2.0f, color);

            PolytrailGroup group = particles.Group;
            Assert.Equal(ParticleController.SLOTCOUNT, LiveCount(particles));
            for (int i = 0; i < ParticleController.SLOTCOUNT; ++i)
            {
                Assert.Equal(spatial.Position, group.Positions[i]);
                Assert.InRange(group.Sizes[i], 0.6f, 1.2f);
                Assert.Equal(color, group.Colors[i]);
            }

            // Five frames are 0.25 s, under the shortest 0.3 s lifetime, so every particle is
            // still alive but has moved and begun to fade.
            Run(particles, 5);
            Assert.Equal(ParticleController.SLOTCOUNT, LiveCount(particles));
            Assert.NotEqual(spatial.Position, group.Positions[0]);
            Assert.InRange(group.Opacities[0], 0.0f, 0.99f);
            // Eight more frames bring the total to 0.65 s, past the longest 0.6 s lifetime, so
            // every slot must be dead.
            Run(particles, 8);
            Assert.Equal(0, LiveCount(particles));

            // A type that is not loaded releases nothing.
            particles.CreateParticle(new Handle<ParticleType>("prt_missing"), Vector3.Zero, Quaternion.Identity);
            Assert.Equal(0, LiveCount(particles));
        }

        [Fact]
        public void BusyEmittersAreNotReusedUntilTheirParticlesAreGone()
        {
            ParticleController particles = new ParticleController(m_game);
            Handle<ParticleType> sparks = new Handle<ParticleType>("prt_sparks");
            // Each burst takes its own range, and the assertion expects EMITTERCOUNT bursts to
            // fill all MAXPARTICLES slots.
            for (int i = 0; i < ParticleController.EMITTERCOUNT; ++i)
            {
                particles.CreateParticle(sparks, Vector3.Zero, Quaternion.Identity);
            }
            Assert.Equal(ParticleController.MAXPARTICLES, LiveCount(particles));

            // Every range is live, so another burst finds no emitter and moves none of them.
            particles.CreateParticle(sparks, new Vector3(100.0f), Quaternion.Identity);
            // The new position is in no slot, so the extra burst neither started a range nor
            // overwrote a live one.
            Assert.DoesNotContain(new Vector3(100.0f), particles.Group.Positions);

            // Fourteen frames are 0.7 s, past the 0.6 s sparks lifetime, so every range frees up
            // and the next burst takes exactly one.
            Run(particles, 14);
            Assert.Equal(0, LiveCount(particles));
            particles.CreateParticle(sparks, new Vector3(100.0f), Quaternion.Identity);
            Assert.Equal(ParticleController.SLOTCOUNT, LiveCount(particles));
        }

        [Fact]
        public void EmitterReleasesWhileUpdatedAndStopsAfter()
        {
            // prp_mooring releases prt_sparks (ReleaseLife 0.1, lifetime up to 0.6).
            ParticleController particles = new ParticleController(m_game);
            PropEntity mooring = new PropEntity(new Handle<Prop>("prp_mooring"), m_game);
            mooring.Spatial.Position = new Vector3(5.0f, 5.0f, 12.0f);
            Vector4 color = new Vector4(0.5f, 0.5f, 0.5f, 0.75f);
            // Each frame first lets the emitter release for 0.05 s and then ages the particles, so
            // releases and deaths overlap across the 1 s run.
            for (int frame = 0; frame < 20; ++frame)
            {
                particles.UpdateEmitter(0.05f, mooring, color, 4.0f);
                particles.Update(GameFixture.Step(0.05f), null);
            }
            // One emitter: at most its range alive, all in the given colour and size.
            int live = LiveCount(particles);
            // The SLOTCOUNT upper bound expects the single prop to stay within one emitter range,
            // however many releases it made.
            Assert.InRange(live, 2, ParticleController.SLOTCOUNT);
            for (int i = 0; i < ParticleController.MAXPARTICLES; ++i)
            {
                if (particles.Group.Alive[i])
                {
                    Assert.Equal(color, particles.Group.Colors[i]);
                    Assert.InRange(particles.Group.Sizes[i], 0.2f, 0.4f);
                }
            }

            // Once UpdateEmitter is no longer called, 0.7 s outlasts the 0.6 s lifetime and
            // nothing is left.
            Run(particles, 14);
            Assert.Equal(0, LiveCount(particles));

            // A prop without a particle type releases nothing.
            PropEntity water = new PropEntity(new Handle<Prop>("prp_water"), m_game);
            particles.UpdateEmitter(0.05f, water, Vector4.One);
            Assert.Equal(0, LiveCount(particles));
        }

        [Fact]
        public void GeometryHasTwoTrianglesPerLiveParticleFacingTheCamera()
        {
            ParticleController particles = new ParticleController(m_game);
            ParticleGeometry geometry = new ParticleGeometry(m_game.Buffers);
            particles.CreateParticle(new Handle<ParticleType>("prt_explosiondust"), Vector3.Zero, Quaternion.Identity);
            particles.CreateParticle(new Handle<ParticleType>("prt_slamdust"), new Vector3(2.0f, 0.0f, 0.0f), Quaternion.Identity);
            Run(particles, 2);

            Camera camera = new Camera();
            camera.Position = new Vector3(-10.0f, -20.0f, 15.0f);
            camera.LookAt(Vector3.Zero, Vector3.UnitZ);
            // The camera sits off every axis, so a quad that faced a fixed world axis would fail
            // the normal check below.
            geometry.Update(GameFixture.Step(0.05f), camera, particles);

            int live = LiveCount(particles);
            Assert.Equal(2 * ParticleController.SLOTCOUNT, live);
            // Two triangles per quad: 2 × SLOTCOUNT live particles give 4 × SLOTCOUNT primitives.
            Assert.Equal(live * 2, geometry.Meshes[0].Mesh.PrimitiveCount);
            PolytrailGroup group = particles.Group;
            // Quad q is compared with slot q, so the live particles must fill the first slots in
            // order, and each quad's four vertices start at 4q.
            for (int q = 0; q < live; ++q)
            {
                Vector3[] v = geometry.Positions;
                int i = q * 4;
                // A square of the particle's size around its position, its normal along the view.
                Vector3 across = v[i + 1] - v[i];
                Vector3 down = v[i + 2] - v[i];
                Assert.Equal(group.Sizes[q], across.Length(), 3);
                Assert.Equal(group.Sizes[q], down.Length(), 3);
                Assert.Equal(0.0f, Vector3.Dot(across, down), 3);
                // Vertices 0 and 3 are opposite corners, so their midpoint is the quad's centre
                // and must sit on the particle.
                Assert.True(Vector3.Distance(group.Positions[q], (v[i] + v[i + 3]) * 0.5f) < 0.001f);
                Vector3 normal = Vector3.Normalize(Vector3.Cross(across, down));
                // Abs accepts either winding: the normal may point toward or away from the camera,
                // but it must lie along the camera's direction.
                Assert.Equal(1.0f, Math.Abs(Vector3.Dot(normal, camera.Direction)), 3);
            }

            // Thirty more frames (1.5 s) leave no live particle, so the rebuilt mesh must have no
            // primitives.
            Run(particles, 30);
            geometry.Update(GameFixture.Step(0.05f), camera, particles);
            Assert.Equal(0, geometry.Meshes[0].Mesh.PrimitiveCount);
        }
    }
}
