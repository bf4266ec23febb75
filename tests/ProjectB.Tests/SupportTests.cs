/*
 * Unit checks on small helpers: the kite's speed ratio, MathUtil clamping and Perlin noise, camera
 * matrices, terrain generation and splines, and handles made from names. Most build their objects
 * directly and use the shared game only where a Kite needs it.
 */
using Microsoft.Xna.Framework;
using ProjectB;
using Xunit;

namespace ProjectB.Tests
{
    [Collection("Game")]
    public class SupportTests
    {
        private readonly GameManager m_game;

        public SupportTests(GameFixture fixture)
        {
            m_game = fixture.Game;
        }

        [Fact]
        public void VelocityPercentIsSpeedOverMaxClampedToOne()
        {
            Kite kite = new Kite(m_game);
            kite.MaxVelocity = 5.0f;
            kite.Velocity = new Vector3(0.0f, 2.5f, 0.0f);
            // 2.5 over a MaxVelocity of 5 gives 0.5; 7.5 over 5 is 1.5, which clamps to 1.
            Assert.Equal(0.5f, kite.VelocityPercent, 4);
            kite.Velocity = new Vector3(0.0f, 7.5f, 0.0f);
            Assert.Equal(1.0f, kite.VelocityPercent, 4);
        }

        [Fact]
        public void OverSpeedCapTakesTheMinWhenMinIsAboveMax()
        {
            // KiteController caps an over-speed kite with Clamp(small, prevVelocity, MaxVelocity):
            // the min is tested first, so the result is the previous speed.
            Assert.Equal(6.0f, MathUtil.Clamp(0.1f, 6.0f, 5.0f));
            Assert.Equal(5.0f, MathUtil.Clamp(9.0f, 6.0f, 5.0f));
        }

        [Fact]
        public void CameraProjectionWidensWithTheWorldBuilderWindow()
        {
            Camera camera = new Camera();
            camera.Viewport = new ViewportPosition(0.0f, 0.0f, 1.0f, 0.9f);
            // The projection's aspect is the screen's times the window's: 16/9 * 1/0.9.
            Matrix projection = camera.Projection;
            // A perspective projection has M11 = M22 / aspect, so M22 / M11 gives the aspect back:
            // 1.778 / 0.9 ≈ 1.975.
            float aspect = projection.M22 / projection.M11;
            Assert.Equal(16.0f / 9.0f / 0.9f, aspect, 3);

            // A lens change after the projection was made is seen by the next one.
            camera.FOV = MathHelper.PiOver4;
            // M22 is 1 / tan(fov / 2); for π/4 that is 1 / tan(π/8) ≈ 2.414.
            Assert.Equal(1.0f / (float)System.Math.Tan(MathHelper.PiOver4 / 2.0f), camera.Projection.M22, 3);
            camera.Orthographic = true;
            // An orthographic projection's M22 is 2 / height, so the switch of mode is also picked
            // up.
            Assert.Equal(2.0f / camera.OrthographicHeight, camera.Projection.M22, 3);
        }

        [Fact]
        public void CameraKeepsTheMatricesItIsGiven()
        {
            Matrix view = Matrix.CreateLookAt(new Vector3(10.0f, 0.0f, 5.0f), Vector3.Zero, Vector3.UnitZ);
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(1.0f, 1.5f, 1.0f, 100.0f);
            Camera camera = new Camera();
            camera.SetMatrix(view, projection);
            Assert.Equal(view, camera.View);
            Assert.Equal(projection, camera.Projection);
            Assert.Equal(view * projection, camera.BoundingFrustum.Matrix);
        }

        [Fact]
        public void ASplineWithItsMiddlePointsTogetherWritesFiniteHeights()
        {
            Terrain terrain = new Terrain();
            terrain.GenerateNewTerrain();
            Vector3 before = new Vector3(-16.0f, 0.0f, 20.0f);
            Vector3 middle = new Vector3(0.0f, 0.0f, 20.0f);
            Vector3 after = new Vector3(16.0f, 0.0f, 20.0f);
            // Passing middle twice makes the two inner control points coincide, a middle span of
            // zero length; every height must still be neither NaN nor infinite.
            terrain.SetSplineHeight(ref before, ref middle, ref middle, ref after, 1.0f, 0.0f, true);
            Assert.All(terrain.Heights, h => Assert.True(float.IsFinite(h)));
        }

        [Fact]
        public void StringsAndContentAreFoundThroughHandlesMadeFromTheSameName()
        {
            StringManager strings = new StringManager();
            Handle<string> added = strings.AddText("txt_hello", "Hello");
            Assert.Equal("Hello", strings.GetText(new Handle<string>("txt_hello")));
            // Handles made from the same name are equal, so a handle built later finds text added
            // earlier, and an unknown name gives null.
            Assert.Equal(added, new Handle<string>("txt_hello"));
            Assert.Null(strings.GetText(new Handle<string>("txt_missing")));

            ContentDictionary<string> dictionary = new ContentDictionary<string>();
            dictionary.Add(new Handle<string>("a"), "a", "first", null);
            Assert.True(dictionary.Contains(new Handle<string>("a")));
            Assert.Equal("first", dictionary.Get(new Handle<string>("a")));
            Assert.Null(dictionary.Get(new Handle<string>("b")));
        }

        [Fact]
        public void GeneratedTerrainStaysWithinItsNoiseRange()
        {
            Terrain terrain = new Terrain();
            terrain.GenerateNewTerrain();
            // Heights are WATERHEIGHT +/- 10 from Perlin in 0..1, blended toward -50 at the edges.
            foreach (float height in terrain.Heights)
            {
                // InRange is inclusive, so heights of exactly -50 or 20 pass.
                Assert.InRange(height, -50.0f, 20.0f);
            }
            Assert.Contains(terrain.Heights, h => h > 10.0f);
        }

        [Fact]
        public void PerlinStaysInZeroToOne()
        {
            // Steps of 0.37 and 0.41 keep the samples off whole-number lattice points and give
            // about 28 by 25 points from -5 to 5, negative inputs included.
            for (float x = -5.0f; x < 5.0f; x += 0.37f)
            {
                for (float y = -5.0f; y < 5.0f; y += 0.41f)
                {
                    Assert.InRange(MathUtil.Perlin(x, y), 0.0f, 1.0f);
                }
            }
        }
    }
}
