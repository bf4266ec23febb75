/*
 * Runs the flight game state. Each Update scales the world clock, advances cinematics, kite, bird,
 * gates, wind and particles, and handles gate cleansing. It then places the camera according to
 * the play mode and mirrors it across the water plane for reflections. Draw reads the taint,
 * powerup and vignette values set there and renders a shadow pass, a reflection pass and the main
 * pass. Camera smoothing keeps its state in the m_last* fields from frame to frame, so Update has
 * to run before Draw every frame.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ProjectB
{

    #region FlyMode

    /// <summary>
    ///  Game play state where you control the kite.
    /// </summary>
    public class FlyMode : Scenario
    {
        /// <summary>
        /// Base size of both sun sprites. Each frame a random target between these two scales is
        /// drawn, and the sprite is eased toward it so the sun flickers.
        /// </summary>
        private const float SunScale1 = 500f;
        private const float SunScale2 = 1250f;
        /// <summary>
        /// Range for the third-person camera's distance from the kite. The kite's speed picks a
        /// point in this range.
        /// </summary>
        private const float MinZoom = 1f;
        private const float MaxZoom = 3f;
        /// <summary>
        /// Range for the third-person field of view, in the degrees that Camera.SetFOV takes.
        /// </summary>
        private const float MINFOV = 50f;
        private const float MAXFOV = 90f;
        /// <summary>
        /// Pressing the left stick holds look input, and in free look it turns vertical look into
        /// height change. A right-stick click steps the zoom.
        /// </summary>
        private const Button ButtonZoomSmoothStick = Button.StickL;
        private const Button ButtonZoomClickStick = Button.StickR;
        /// <summary>
        /// Angle limits written in degrees and divided by 57.29578 (degrees per radian) to get
        /// radians. The free-look tilt is measured from straight up, and keeping it between 1 and
        /// 179 degrees keeps the look direction off the up axis used by LookAt.
        /// </summary>
        private const float FREELOOKMINTILT = 1f / 57.29578f;
        private const float FREELOOKMAXTILT = 179f / 57.29578f;
        private const float FIRSTPERSONMINTILT = 70f / 57.29578f;
        private const float FIRSTPERSONMAXTILT = 150f / 57.29578f;
        private const float THIRDPERSONMINTILT = 10f / 57.29578f;
        private const float THIRDPERSONMAXTILT = 170f / 57.29578f;
        private const float FIRSTPERSONMINPAN = -45f / 57.29578f;
        private const float FIRSTPERSONMAXPAN = +45f / 57.29578f;
        private const Button ButtonSwitchView = Button.PadU;

        /// <summary>
        /// Update's camera switch handles only Guided, FirstPerson and ThirdPerson. The constructor
        /// starts in ThirdPerson.
        /// </summary>
        enum PlayMode
        {
            Guided,
            FirstPerson,
            ThirdPerson,
            AutoCam,
        }

        private World m_world;
        private PlayMode m_playMode;
        private Light m_sun;
        private Color m_skyColor;
        private Vector3 m_fogColor;
        private PropEntity m_skyBox;
        private Quaternion m_skyBoxRotation;
        private Camera m_skyBoxCamera;
        private PropEntity m_skySun;
        private PropEntity m_skySun2;
        /// <summary>
        /// Multiplier applied to the frame time that particles, gates and wind see. It is eased
        /// toward World.TimeScaleEnv each frame and starts at 0.01, so the world speeds up from
        /// almost frozen.
        /// </summary>
        private float m_smoothTimeScale;
        private Camera m_camera;
        /// <summary>
        /// Smoothed camera aim from the last frame. The next frame blends from it, so the camera
        /// turns gradually.
        /// </summary>
        private Vector3 m_lastSuggestedDir;
        private Quaternion m_cameraLastRotation;
        private float m_lastFov;
        /// <summary>
        /// Last camera position. Both the third-person camera and free look write it, and free look
        /// starts from it, so switching modes keeps the camera where it was.
        /// </summary>
        private Vector3 m_lastCamPos;
        /// <summary>
        /// Offset from the kite to the camera from the last frame. Its length and its direction are
        /// blended separately toward the new ideal offset.
        /// </summary>
        private Vector3 m_lastCamDirToPos;
        private Vector3 m_lastCamFocus;
        private Vector3 m_lastFocusPos;
        private Vector3 m_lastFocusOffsetPos;
        /// <summary>
        /// Camera situation from the last frame: 1 is anchored and taut, 2 is flapping, 3 is
        /// anything else. It starts at 0, which no computed type matches, so the first frame counts
        /// as a cut.
        /// </summary>
        private int m_lastCamType;
        private float m_lastFocusOffset;
        /// <summary>
        /// Seconds since the camera situation last changed. This value limits how fast the camera
        /// blends just after a change.
        /// </summary>
        private float m_timeSinceCamChange;
        private Quaternion m_lastKiteRot;
        private Vector3 m_lastCamDir;
        /// <summary>
        /// Cameras mirrored across the water plane at Z = 10. Draw uses them to render the
        /// reflection target.
        /// </summary>
        private Camera m_cameraReflection;
        private Camera m_skyBoxCameraReflection;
        private PropEntity m_water;
        /// <summary>
        /// Running scroll offset for the water prop. Wind drives it, and it shifts the grid the
        /// water snaps to.
        /// </summary>
        private Vector2 m_waterMovement;
        private Vector3 m_waterMovementVelocity;
        private PropEntity m_waterSkyBox;

        private Vector3 m_mapPosition;
        /// <summary>
        /// Camera distance from the kite. Each frame it is eased toward a target set by speed, and
        /// a right-stick click also steps it down by a third.
        /// </summary>
        private float m_zoom;
        /// <summary>
        /// Free-look angles in radians. Pan turns about Z. Tilt is measured from +Z, so π/2 is
        /// level.
        /// </summary>
        private float m_panAngle;
        private float m_tiltAngle;
        /// <summary>
        /// Third-person orbit offsets from the right stick. They ease back to identity while the
        /// stick rests.
        /// </summary>
        private Quaternion m_pan;
        private Quaternion m_tilt;
        /// <summary>
        /// Seconds since the right stick last moved. It drives how fast pan and tilt return to
        /// center.
        /// </summary>
        private float m_timeSinceLook;
        /// <summary>
        /// Free-look move speed per axis. It builds up while the left stick is held.
        /// </summary>
        private Vector2 m_mapMoveAccel;

        public KiteController KiteController;

        private ScreenText m_textFlyData;
        private bool m_textFlyDataOn;
        /// <summary>
        /// Tilde state from the last frame, so the data display toggles once per press.
        /// </summary>
        private bool m_tildeHeld;

        private ScreenSprite m_vignette;
        /// <summary>
        /// Smoothed time scale that controls the vignette. At 1 the vignette is fully clear, and
        /// Draw skips it at 0.99 or above.
        /// </summary>
        private float m_vignetteScale;

        /// <summary>
        /// Stretched props drawn as kite strings. The first runs to the anchor the kite is tied to,
        /// the second to an anchor in range.
        /// </summary>
        private PropEntity m_tempString;
        private PropEntity m_tempStringInRange;

        /// <summary>
        /// One spawn point and one spawn timer each for the kite's and the bird's dust or spray
        /// effect.
        /// </summary>
        private Spatial m_kiteParticleEnvSpatial;
        private float m_kiteParticleUpdateTime;
        private Spatial m_birdParticleEnvSpatial;
        private float m_birdParticleUpdateTime;

        /// <summary>
        /// Both are set in Update and read in Draw. Taint grows as the kite nears an uncleansed
        /// gate. Powerup jumps to 1 when a gate is cleansed and falls by 0.25 a second.
        /// </summary>
        private float m_taintScale;
        private float m_powerupScale;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FlyMode(GameManager game, World world)
            : base(game)
        {
            m_world = world;
            // Builds the terrain mesh from the current terrain before the first draw.
            m_world.TerrainGeometry.Update(m_world.Terrain);
            m_playMode = PlayMode.ThirdPerson;
            Vector3 lightPosition = new Vector3(0f, 0f, 2000f);
            // The sun sits straight above the origin at a height of 2000.
            m_sun = new Light(lightPosition, 2f * lightPosition.LengthSquared());
            m_sun.Hue = new Color(1f, 1f, 0.8f);
            m_skyColor = new Color(0.9f, 0.9f, 1f, 0.8f);
            m_fogColor = new Vector3(0.5f, 0.7f, 1f);
            
            m_skyBox = new PropEntity(new Handle<Prop>("prp_skyday"), game);
            // Small turn about Z. Update blends the skybox toward this turn every frame, which
            // gives a slow spin.
            m_skyBoxRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, 0.06f);
            m_skyBox.Spatial.Scale = new Vector3(100f, 100f, 10f);
            m_skyBox.Spatial.Position = new Vector3(0f, 0f, -500f);
            m_skyBoxCamera = new Camera();
            m_skyBoxCamera.Far = 11000f;
            m_skySun = new PropEntity(new Handle<Prop>("prp_skysun"), game);
            m_skySun2 = new PropEntity(new Handle<Prop>("prp_skysun"), game);

            // These later values override the scale and position set a few lines above. The skybox
            // ends up uniformly scaled by 100 and 5000 below the origin.
            m_skyBox.Spatial.Scale = new Vector3(100f);
            m_skyBox.Spatial.Position = new Vector3(0f, 0f, -5000f);
            m_skySun.Spatial.Scale = new Vector3(SunScale1);
            // Both sun sprites lie on the line from the origin to the light, at 95% and 94% of its
            // distance, so they sit inside the 11000 far plane of the sky camera.
            m_skySun.Spatial.Position = lightPosition * 0.95f;
            m_skySun2.Spatial.Scale = new Vector3(SunScale1);
            m_skySun2.Spatial.Position = lightPosition * 0.94f;
            m_skySun2.Tint = new Vector4(1f, 1f, 1f, 0.8f);
            // A low start means the first frames run almost frozen and ease in.
            m_smoothTimeScale = 0.01f;
            Vector3 sunDir = m_skySun.Spatial.Position;
            sunDir.Normalize();
            // Points the sun sprites along the direction to the sun, with an extra quarter turn
            // about X. Update recomputes this from the sky camera's position.
            Quaternion sunRotation = Quaternion.Multiply(MathUtil.CreateRotation(ref sunDir, Vector3.UnitZ), Quaternion.CreateFromAxisAngle(Vector3.UnitX, (float)(Math.PI / 2)));
            m_skySun.Spatial.Rotation = sunRotation;
            m_skySun2.Spatial.Rotation = sunRotation;
            m_camera = new Camera();
            m_camera.Position = new Vector3(30f, 10f, 30f);
            m_lastCamPos = new Vector3();
            // The view distance also sizes the water plane below (2.5 × 1250 = 3125) and the fog
            // distance in Draw.
            m_camera.Far = 1250f;
            m_cameraLastRotation = Quaternion.Identity;
            m_lastSuggestedDir = new Vector3();
            m_lastFov = MINFOV;
            // Zero is not one of the computed camera types, so the first SuggestedLookDirection
            // call starts a new cut.
            m_lastCamType = 0;
            m_timeSinceCamChange = 0f;
            m_lastFocusOffset = 0f;
            m_lastCamFocus = new Vector3();
            m_lastFocusPos = new Vector3();
            m_lastFocusOffsetPos = new Vector3();
            m_lastCamDirToPos = new Vector3();

            m_lastCamDir = new Vector3();
            m_lastKiteRot = Quaternion.Identity;

            m_cameraReflection = new Camera();
            m_skyBoxCameraReflection = new Camera();

            m_water = new PropEntity(new Handle<Prop>("prp_water"), game);
            // Water is a flat prop at Z = 10, the same height the code treats as sea level for the
            // terrain, camera and particle limits.
            m_water.Spatial.Scale = new Vector3(m_camera.Far * 2.5f, m_camera.Far * 2.5f, 1f);
            m_water.Spatial.Position = new Vector3(0f, 0f, 10f);
            m_waterSkyBox = new PropEntity(new Handle<Prop>("prp_water"), game);
            // A second, very wide water plane lower down. No shown code draws it.
            m_waterSkyBox.Spatial.Scale = new Vector3(15000f, 15000f, 1f);
            m_waterSkyBox.Spatial.Position = new Vector3(0f, 0f, -100f);
            m_waterMovement = new Vector2();
            m_waterMovementVelocity = new Vector3();

            m_mapPosition = new Vector3(0f);
            m_zoom = 0.5f;
            // Free look starts level (tilt π/2) and facing −Y (pan π).
            m_panAngle = (float)Math.PI;
            m_tiltAngle = (float)Math.PI / 2f;
            m_pan = Quaternion.Identity;
            m_tilt = Quaternion.Identity;
            m_timeSinceLook = 0f;
            m_mapMoveAccel = new Vector2(0f);

            // child objects
            KiteController = new KiteController();

            // ui stuff
            m_textFlyData = new ScreenText(default(Handle<SpriteFont>), new Vector2(0.1f, 0.5f), new Vector2(0.5f, 0.4f));
            m_textFlyDataOn = false;
            // Centered vignette sprite. Update scales it up and fades it as time scale rises.
            m_vignette = new ScreenSprite(new Handle<Texture2D>("ui_vignette_black"), new Vector2(0.5f));
            m_vignette.Origin = new Vector2(0.5f);
            m_vignetteScale = 1f;

            // kite string
            m_tempString = new PropEntity(new Handle<Prop>("prp_string_temp"), game);
            m_tempStringInRange = new PropEntity(new Handle<Prop>("prp_string_temp"), game);

            m_kiteParticleEnvSpatial = new Spatial();
            m_kiteParticleUpdateTime = 0f;
            m_birdParticleEnvSpatial = new Spatial();
            m_birdParticleUpdateTime = 0f;

            m_taintScale = 0f;
            m_powerupScale = 0f;
        }

        /// <summary>
        /// Resets the time scale low on each entry into the mode, so play ramps back in from near
        /// freeze.
        /// </summary>
        public override void SwitchModeStart(RunTime runTime)
        {
            m_smoothTimeScale = 0.01f;
        }

        public override void SwitchModeEnd(RunTime runTime)
        {
            // The builder rebuilds the world from its data, so the flight's progress is kept there.
            m_world.SaveWorldToData();
        }

        /// <summary>
        /// Advances one frame of flight. Some systems get the unscaled frame time, and particles,
        /// gates and wind get a time scaled by m_smoothTimeScale. Update also decides gate
        /// cleansing and taint, updates the active camera, and then moves the sky, sun, water and
        /// string props to follow it.
        /// </summary>
        public override void Update(RunTime runTime)
        {
            float frameTime = runTime.FrameTime;
            // Kept before runTime.FrameTime is overwritten below. Cinematics, the kite controller,
            // the bird and the powerup decay use it.
            RunTime baseRunTime = runTime;

            // Play time uses the unscaled frame time.
            m_world.MetricData.TimePlayed += frameTime;

            // Eases the time scale toward the world's target at a rate of frameTime × 4. The
            // vignette then eases toward that time scale at the same rate.
            float smoothTimeScale = MathUtil.Lerp(frameTime * 4f, m_smoothTimeScale, m_world.TimeScaleEnv);
            m_smoothTimeScale = smoothTimeScale;
            float vignetteScale = MathUtil.Lerp(frameTime * 4f, m_vignetteScale, smoothTimeScale);
            // Alpha is 1 − v and scale is 1 + v². At v = 0.5 that gives alpha 0.5 and scale 1.25.
            // At v = 1 it gives alpha 0 and scale 2.
            m_vignette.Tint = new Color(0f, 0f, 0f, 1f - vignetteScale);
            m_vignette.Scale = new Vector2(1f + (vignetteScale * vignetteScale));
            m_vignetteScale = vignetteScale;
            // From here on, systems that read runTime.FrameTime run in slowed time.
            runTime.FrameTime = frameTime * smoothTimeScale;

            // Position before the kite moves. It is used for the distance flown, the gate pass
            // test and the wind sample for the water.
            Vector3 prevPosition = m_world.Kite.Entity.Spatial.Position;

            // Update cinematic
            m_world.Cinematics.Update(baseRunTime);

            // Update kite
            KiteController.Update(Game, m_world.Kite, baseRunTime);

            // Update particle spatials
            UpdateMovementEnvironmentParticles(m_world.Particles, m_world.Kite.Entity.Spatial, m_world.Kite.Velocity, m_kiteParticleEnvSpatial, KiteController.Flapping, m_world.Terrain, runTime.FrameTime, ref m_kiteParticleUpdateTime);
            // The bird passes forceSpeed as true, so it kicks up effects near the ground even when
            // slow.
            UpdateMovementEnvironmentParticles(m_world.Particles, m_world.Bird.Entity.Spatial, m_world.Bird.Velocity, m_birdParticleEnvSpatial, true, m_world.Terrain, runTime.FrameTime, ref m_birdParticleUpdateTime);

            Vector3 kitePosition = m_world.Kite.Entity.Spatial.Position;
            // Adds this frame's straight-line kite movement to the distance flown.
            m_world.MetricData.FlyMeters += (kitePosition - prevPosition).Length();

            // update wind
            m_world.Gates.Update(m_world.Particles, m_camera.Position, runTime);
            m_world.Wind.Update(m_world.Particles, m_camera.Position, m_camera.Direction, runTime);

            // Update anchor particles
            m_world.Moorings.UpdateClosestParticles(m_world.Particles, m_camera.Position, runTime);

            // The bird is updated with the kite's position, speed and the camera direction, plus
            // the best guide target for the current cleanse level.
            m_world.Bird.Update(m_world, baseRunTime, kitePosition, m_world.Kite.Velocity.Length(), m_camera.Direction, m_world.GuideTargets.GetBestTarget(kitePosition, m_world.Gates.CleanseLevel), true);
            float timeScaleEnv = 1f;

            // enable taint when not moving
            float closestGateDist;
            int closestGateIndex;
            // Looks for a gate within 10 units of the kite. The distance and index are used only
            // when one is found.
            bool gateInRange = m_world.Gates.GetClosestGate(10f, m_world.Kite.Entity.Spatial.Position, out closestGateDist, out closestGateIndex);
            m_taintScale = 0f;
            // Powerup decays by 0.25 per unscaled second, so it goes from 1 to 0 in four seconds.
            // It is snapped to 0 on the frame after it goes negative.
            if(m_powerupScale < 0f)
            {
                m_powerupScale = 0f;
            }
            else
            {
                m_powerupScale -= baseRunTime.FrameTime * 0.25f;
            }
            // A true result from PassThroughGate for this frame's movement cleanses the gate if
            // needed and always boosts the kite. An uncleansed gate nearby that was not passed
            // slows time and adds taint.
            if (gateInRange)
            {
                // Tested on the segment from prevPosition to the kite's new position, so a fast
                // kite cannot skip the gate between frames.
                bool cleansed = m_world.Gates.PassThroughGate(closestGateIndex, prevPosition, m_world.Kite.Entity.Spatial.Position);
                if (cleansed)
                {
                    if (!m_world.Gates.Gates[closestGateIndex].Cleansed)
                    {
                        m_world.Gates.CleanseGate(closestGateIndex);
                        m_world.Particles.CreateParticle(new Handle<ParticleType>("prt_kite_powerup"), m_world.Kite.Entity.Spatial);

                        m_powerupScale = 1f;
                        
                    }
                    else
                    {
                        m_world.Particles.CreateParticle(new Handle<ParticleType>("prt_kite_powerup"), m_world.Kite.Entity.Spatial);
                    }
                    
                    // A boost is granted on every pass, including through gates that are already
                    // cleansed.
                    m_world.Kite.Boost(0.5f);
                }
                else if (!m_world.Gates.Gates[closestGateIndex].Cleansed)
                {
                    // Turns the distance into a 0–1 fraction of the 10-unit range, so taint is 1
                    // at the gate and 0 at the edge.
                    closestGateDist /= 10f;
                    float veloTime = 1f - m_world.Kite.VelocityPercent;
                    // Near an uncleansed gate, time slows the closer and faster the kite is. For
                    // example, at distance 3 (0.3) and 20% speed (veloTime 0.8), moveTime is 0.8
                    // and the scale is SmoothStep(0.3, 1, 0.8), about 0.9.
                    float moveTime = MathUtil.Max(closestGateDist, veloTime);
                    timeScaleEnv = MathUtil.Min(timeScaleEnv, MathHelper.SmoothStep(0.3f, 1f, moveTime));
                    m_taintScale = 1f - closestGateDist;
                }
            }

            // Update camera
            if (m_playMode == PlayMode.Guided)
            {
                // Guided mode flies a free camera with the sticks. Pressing PadU returns to third
                // person.
                UpdateFreeLook(baseRunTime.FrameTime);
                if (Game.Controller.UseButton(ButtonSwitchView, 0.3f))
                {
                    m_playMode = PlayMode.ThirdPerson;
                }
            }
            else if (m_playMode == PlayMode.FirstPerson)
            {
                // First person only listens for the view switch. No camera update runs in this
                // mode.
                if (Game.Controller.UseButton(ButtonSwitchView, 0.3f))
                {
                    m_playMode = PlayMode.ThirdPerson;
                }
            }
            else if (m_playMode == PlayMode.ThirdPerson)
            {
                // Uses the unscaled frame time, so the camera stays responsive while the world is
                // slowed.
                UpdateThirdPersonCamera(frameTime);
            }

            // Written after the gate check, so next frame's smoothing eases toward this value. It
            // is 1 unless a nearby uncleansed gate lowered it.
            m_world.TimeScaleEnv = timeScaleEnv;

            // Blending from the current rotation toward one 0.06-radian step by the frame time
            // spins the skybox at roughly 0.06 radians per second.
            Quaternion skyBoxRot = Quaternion.Multiply(m_skyBox.Spatial.Rotation, m_skyBoxRotation);
            skyBoxRot = Quaternion.Lerp(m_skyBox.Spatial.Rotation, skyBoxRot, baseRunTime.FrameTime);
            skyBoxRot.Normalize();
            m_skyBox.Spatial.Rotation = skyBoxRot;
            // The skybox follows the camera in X and Y but keeps its own depth, so it never gets
            // closer.
            Vector3 skyBoxPos = m_camera.Spatial.Position;
            skyBoxPos.Z = m_skyBox.Spatial.Position.Z;
            m_skyBox.Spatial.Position = skyBoxPos;
            // Camera.FOV is in radians and SetFOV takes degrees, so the value is converted here.
            m_skyBoxCamera.SetFOV(m_camera.FOV * (180f / (float)Math.PI));
            Vector3 cameraPos = m_camera.Spatial.Position;
            m_skyBoxCamera.Position = cameraPos;
            m_skyBoxCamera.LookAt(cameraPos + m_camera.Direction, Vector3.UnitZ);

            m_skyBoxCameraReflection.SetFOV(m_camera.FOV * (180f / (float)Math.PI));
            // Mirrors across Z = 10: z becomes 20 − z. A camera at 15 maps to 5, and the up vector
            // and direction Z are flipped to match.
            cameraPos.Z = -cameraPos.Z + 20f;
            m_skyBoxCameraReflection.Position = cameraPos;
            Vector3 cameraDir = m_camera.Direction;
            cameraDir.Z = -cameraDir.Z;
            m_skyBoxCameraReflection.LookAt(cameraPos + cameraDir, -Vector3.UnitZ);

            // Turns the sun sprites to face the direction from the sky camera, now that the camera
            // has moved.
            Vector3 sunDir = m_skySun.Spatial.Position - m_skyBoxCamera.Position;
            sunDir.Normalize();
            Quaternion sunRotation = Quaternion.Multiply(MathUtil.CreateRotation(ref sunDir, Vector3.UnitZ), Quaternion.CreateFromAxisAngle(Vector3.UnitX, (float)(Math.PI / 2)));
            m_skySun.Spatial.Rotation = sunRotation;
            m_skySun2.Spatial.Rotation = sunRotation;

            // The water follows the camera at Z = 10 so the finite plane always covers the view.
            Vector3 newWaterPos = m_camera.Spatial.Position;
            newWaterPos.Z = 10f;
            // Wind is sampled at the kite's old position. The small bias on X and Y keeps the
            // vector from being exactly zero.
            Vector3 waterWind = m_world.Wind.GetWindVelocity(prevPosition);
            waterWind.X += 0.01f;
            waterWind.Y += 0.01f;
            float waterWindLengthSqr = waterWind.LengthSquared();
            // Weak wind below unit length is stretched to unit length, so the water always scrolls
            // at least this fast. Stronger wind keeps its magnitude.
            if (waterWindLengthSqr < 1f && waterWindLengthSqr > 0f)
            {
                waterWind.Normalize();
            }
            // Water speed eases toward the wind at a rate of the scaled frame time.
            waterWind = Vector3.Lerp(m_waterMovementVelocity, waterWind, runTime.FrameTime);
            m_waterMovementVelocity = waterWind;
            // Snaps the plane to a 100-unit grid shifted by the scroll offset, so its pattern
            // stays put as the camera moves. For example, Y = 250 with no offset lands at 200.
            // C#'s % keeps the sign of the dividend, so negative positions snap too.
            newWaterPos.Y -= (newWaterPos.Y + m_waterMovement.Y) % 100f;
            newWaterPos.X -= (newWaterPos.X + m_waterMovement.X) % 100f;
            // Scrolls against the wind at half its speed, in scaled time.
            m_waterMovement.X -= (waterWind.X * runTime.FrameTime * 0.5f);
            m_waterMovement.Y -= (waterWind.Y * runTime.FrameTime * 0.5f);
            m_water.Spatial.Position = newWaterPos;
            
            // Particles and their geometry update after the camera, so they face this frame's
            // view.
            m_world.Particles.Update(runTime, m_camera);
            m_world.ParticleGeo.Update(runTime, m_camera, m_world.Particles);
            
            KeyboardState keyState = Game.Controller.KeyState;
            // Flips the display when tilde goes down, not on every frame it is held.
            if (keyState.IsKeyDown(Keys.OemTilde) && !m_tildeHeld)
            {
                m_textFlyDataOn = !m_textFlyDataOn;
            }
            m_tildeHeld = keyState.IsKeyDown(Keys.OemTilde);

            if (m_textFlyDataOn)
            {
                // Wind rotations are only advanced while the data display is on.
                m_world.Wind.UpdateRotations(runTime.FrameTime);
                UpdateFlyDataText();
            }

            // Gives the glow sprite a small random twist about Z each frame, up to frameTime × 10
            // degrees.
            m_skySun2.Spatial.Rotation = Quaternion.Multiply(Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(MathUtil.Rand(0f, runTime.FrameTime * 10f))), m_skySun2.Spatial.Rotation);
            Vector3 sun2Dir = m_skySun2.Spatial.Position;
            sun2Dir.Normalize();
            // The squared dot product maps to 0.5 when the camera looks across the sun direction
            // and to 1 when it looks along it.
            float sun2Intensity = Vector3.Dot(sun2Dir, m_camera.Direction);
            sun2Intensity *= sun2Intensity;
            sun2Intensity = (1f + sun2Intensity) * 0.5f;
            // The glow eases toward 10 × a random size between 500 and 1250, times its intensity,
            // so the target ranges from 2500 to 12500. The sun disc eases toward a random size
            // between 500 and 1250 without the ×10.
            m_skySun2.Spatial.Scale = new Vector3(MathUtil.Lerp(runTime.FrameTime * 2f, m_skySun2.Spatial.Scale.X, MathUtil.Lerp(MathUtil.Rand(0f, 1f), SunScale1, SunScale2) * 10f * sun2Intensity));
            m_skySun.Spatial.Scale = new Vector3(MathUtil.Lerp(runTime.FrameTime, m_skySun.Spatial.Scale.X, MathUtil.Lerp(MathUtil.Rand(0f, 1f), SunScale1, SunScale2)));

            // The intensity is fixed at 1. MaxHeight's two endpoints are equal, so it is 5 for any
            // blend. MaxVelocity takes a value between 5 and 10.
            float intensity = 1f;
            if (intensity > 1f)
            {
                intensity = 1f;
            }
            m_world.Kite.MaxHeight = MathUtil.Lerp(intensity, 5f, 5f);
            m_world.Kite.MaxVelocity = MathUtil.Lerp(intensity, 5f, 10f);

            // Update the temp string
            if (m_world.Kite.Anchored)
            {
                // The red string runs from the anchor to a point 0.15 back along the kite's local
                // Y axis.
                Vector3 ap = m_world.Moorings.Anchors[m_world.Kite.AnchorIndex].Position;
                // The kite end is found by rotating UnitY by the kite's rotation and stepping back
                // by 0.15.
                Vector3 kp = m_world.Kite.Entity.Spatial.Position - (Vector3.Transform(Vector3.UnitY, m_world.Kite.Entity.Spatial.Rotation) * 0.15f);
                Vector3 diffpos = ap - kp;
                m_tempString.Spatial.Position = kitePosition + (diffpos * 0.5f);
                float difflength = diffpos.Length();
                diffpos.Normalize();
                // The string prop is stretched on Y to the gap length and turned by CreateRotation
                // toward the gap direction. Its center sits half the gap from the kite.
                m_tempString.Spatial.Scale = new Vector3(0.1f, difflength, 0.1f);
                m_tempString.Tint = new Vector4(1f, 0f, 0f, 1f);
                m_tempString.Spatial.Rotation = MathUtil.CreateRotation(ref diffpos, Vector3.UnitZ);
            }
            if(m_world.Kite.AnchorInRange)
            {
                // The faint in-range string is centered between the anchor and the kite.
                Vector3 ap = m_world.Moorings.Anchors[m_world.Kite.AnchorInRangeIndex].Position;
                Vector3 diffpos = m_world.Kite.Entity.Spatial.Position - ap;
                m_tempStringInRange.Spatial.Position = ap + (diffpos * 0.5f);
                // The length is shortened by 1 and floored at 0.1, so a kite very close to the
                // anchor still shows a short string.
                float difflength = diffpos.Length() - 1f;
                if(difflength < 0.1f)
                {
                    difflength = 0.1f;
                }
                diffpos.Normalize();
                m_tempStringInRange.Spatial.Scale = new Vector3(0.1f, difflength, 0.1f);
                m_tempStringInRange.Tint = new Vector4(1f, 1f, 1f, 0.3f);
                m_tempStringInRange.Spatial.Rotation = MathUtil.CreateRotation(ref diffpos, Vector3.UnitZ);
            }
        }

        /// <summary>
        /// Spawns a dirt or water kick effect under an entity flying within 2 units of the surface.
        /// The spawn point trails behind by the height. A spawn happens once the per-entity timer
        /// passes 0.2 seconds, and the timer only counts while the entity is low.
        /// </summary>
        private static void UpdateMovementEnvironmentParticles(ParticleController particles, Spatial entitySpatial, Vector3 velocity, Spatial particleSpatial, bool forceSpeed, Terrain terrain, float frameTime, ref float updateTime)
        {
            Vector3 kitePos = entitySpatial.Position;
            // Terrain below 10 is treated as water at height 10.
            float terrainZ = terrain.GetSmoothHeight(kitePos);
            if (terrainZ < 10f)
            {
                terrainZ = 10f;
            }
            float distZ = kitePos.Z - terrainZ;
            float speed = velocity.Length();
            // Runs only within 2 units of the surface and when moving faster than 1, or when
            // forceSpeed is set.
            if (distZ < 2f && (speed > 1f || forceSpeed))
            {
                Vector3 captureVelocity = velocity;
                // The spawn point is pushed back along the direction of travel by the height, so
                // the effect trails behind. A zero velocity leaves it under the entity.
                if (speed > 0f)
                {
                    captureVelocity.Normalize();
                }
                kitePos = entitySpatial.Position - (captureVelocity * distZ);
                terrainZ = terrain.GetSmoothHeight(kitePos);
                // The height is sampled again at the trailing point. That point decides whether
                // the kick is water or dirt, and where it sits.
                bool water = false;
                if (terrainZ < 10f)
                {
                    water = true;
                    terrainZ = 10f;
                }
                Vector3 particleEnvPos = kitePos;
                particleEnvPos.Z = terrainZ;
                particleSpatial.Position = particleEnvPos;
                particleSpatial.Rotation = Quaternion.Identity;
                // 0.2 seconds between spawns.
                if (updateTime > 0.2f)
                {
                    // A kick that is closer and faster is more opaque. The height is floored at 0
                    // and the speed capped at 10.
                    distZ = kitePos.Z - terrainZ;
                    if (distZ < 0f)
                    {
                        distZ = 0f;
                    }
                    if (speed > 10f)
                    {
                        speed = 10f;
                    }
                    // Alpha is (1 − d/2)³ × speed/10. At height 1 and speed 5 that is 0.125 × 0.5
                    // = 0.0625. At height 0 and speed 10 or more it is 1.
                    float distScaledVal = (1f - (distZ * 0.5f));
                    float distAlpha = distScaledVal * distScaledVal * distScaledVal * (speed * 0.1f);
                    // The timer is reset on spawn. It keeps counting only while the low-flight
                    // condition holds.
                    updateTime = 0f;

                    if (water)
                    {
                        particles.CreateParticle(new Handle<ParticleType>("prt_waterkick"), particleSpatial, 1f, new Vector4(1f, 1f, 1f, distAlpha));
                    }
                    else
                    {
                        particles.CreateParticle(new Handle<ParticleType>("prt_dirtkick"), particleSpatial, 1f, new Vector4(1f, 1f, 1f, distAlpha));
                    }
                }
                else
                {
                    updateTime += frameTime;
                }
            }
        }

        /// <summary>
        /// Places the chase camera. Zoom clicks and right-stick orbit come first, then the
        /// suggested position from SuggestedLookDirection. The view is rotated about the kite by
        /// the pan and tilt offsets and kept above terrain and water, and the reflection camera is
        /// mirrored from the result.
        /// </summary>
        private void UpdateThirdPersonCamera(float frameTime)
        {
            // Each click lowers m_zoom by a third, wraps to 1 below 0, and snaps to a multiple of
            // a third. SuggestedLookDirection then eases m_zoom on from there.
            if (Game.Controller.UseButton(ButtonZoomClickStick, 0.2f))
            {
                m_zoom -= 0.333333f;
                if (m_zoom < 0f)
                {
                    m_zoom = 1f;
                }
                m_zoom = MathUtil.SnapFloor(m_zoom, 0f, 1f - 0f, 0.333333f);
            }

            // Get analog
            Vector2 analog = Game.Controller.AnalogR;
            float tilt = 0f;
            float pan = 0f;

            // If look axis
            if (Game.Controller.Pressed(ButtonZoomSmoothStick))
            {
                m_timeSinceLook = 0f;
            }
            else
            {
                // Tilt and pan
                tilt = analog.Y;
                // A dead zone of 0.1: the squared deflection must exceed 0.01.
                if (tilt * tilt > 0.01f)
                {
                    // The stick's deflection becomes an absolute angle up to 1 radian, and the
                    // offset eases toward it at frameTime × 4.
                    Quaternion tiltRot = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -tilt);
                    m_tilt = Quaternion.Lerp(m_tilt, tiltRot, frameTime * 4f);
                    m_timeSinceLook = 0f;
                }
                pan = analog.X;
                if (pan * pan > 0.01f)
                {
                    Quaternion panRot = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, -pan);
                    m_pan = Quaternion.Lerp(m_pan, panRot, frameTime * 4f);
                    m_timeSinceLook = 0f;
                }
                m_timeSinceLook += frameTime;
            }

            // Within five seconds of the last look, the return rate is (t × 0.2)² × 10 ×
            // frameTime. It is 0 right after a look and 2.5 × frameTime at 2.5 seconds. Later than
            // five seconds, no return is applied.
            float autoResetPan = m_timeSinceLook;
            if (autoResetPan < 5f)
            {
                autoResetPan *= 0.2f;
                autoResetPan *= autoResetPan;
                autoResetPan *= 10f;
                autoResetPan *= frameTime;
                m_tilt = Quaternion.Lerp(m_tilt, Quaternion.Identity, autoResetPan);
                m_pan = Quaternion.Lerp(m_pan, Quaternion.Identity, autoResetPan);
            }

            // Suggested camera position/focus
            Vector3 camPos, focus, inputDir;
            float zoomScale;
            float fovIntensity;
            // Returns the ideal camera position, the focus (the kite), the aim direction, the zoom
            // scale and the FOV intensity.
            SuggestedLookDirection(frameTime, m_world.Kite, out camPos, out focus, out inputDir, out zoomScale, out fovIntensity);

            // The aim is smoothed into m_cameraLastRotation at frameTime × 10.
            Quaternion inputDirQuat = MathUtil.CreateRotation(ref inputDir, Vector3.UnitZ);
            inputDirQuat = Quaternion.Lerp(m_cameraLastRotation, inputDirQuat, frameTime * 10f);
            m_cameraLastRotation = inputDirQuat;
            Vector3 cameraFinalOffset = Vector3.Transform(Vector3.UnitY, inputDirQuat);

            // The camera floor is 0.3 above smooth terrain and never below 10.2, which is 0.2
            // above the water plane.
            float terrainZ = m_world.Terrain.GetSmoothHeight(camPos) + 0.3f;
            if (terrainZ < 10.2f)
            {
                terrainZ = 10.2f;
            }
            if (terrainZ > camPos.Z)
            {
                camPos.Z = terrainZ;
            }

            // Maps intensity 0–1 onto 50–90 degrees, then blends the result into the last FOV by
            // frameTime per frame.
            float newFov = MathUtil.Lerp(fovIntensity, MINFOV, MAXFOV);
            newFov = (m_lastFov * (1f - frameTime)) + (newFov * frameTime);
            m_lastFov = newFov;
            m_camera.SetFOV(newFov);

            m_lastCamPos = camPos;
            // Rotates the direction from the focus back toward the camera by pan and tilt. The
            // camera keeps its focus distance, so stick input orbits the kite.
            Vector3 camDir = focus - camPos;
            float camFocusdist = camDir.Length();
            camDir.Normalize();
            camDir = -camDir;
            Quaternion panTilt = Quaternion.Multiply(m_pan, m_tilt);
            camDir = Vector3.Transform(camDir, panTilt);

            // The camera is placed back on the orbit, and its direction is flipped to face the
            // focus again.
            camPos = focus + (camDir * camFocusdist);
            camDir = -camDir;
            Quaternion newCamRot = MathUtil.CreateRotation(ref camDir, Vector3.UnitZ);

            m_lastCamDir = camDir;
            cameraFinalOffset = camDir;
            // Clamped again because orbiting by tilt can drop the camera below the floor.
            if (terrainZ > camPos.Z)
            {
                camPos.Z = terrainZ;
            }
            m_camera.Position = camPos;
            m_camera.Spatial.Rotation = newCamRot;
            focus = cameraFinalOffset + camPos;
            m_lastCamFocus = focus;
            m_camera.LookAt(focus, Vector3.UnitZ);

            // The reflection camera copies the near plane, far plane and FOV, then is mirrored
            // across Z = 10 like the sky reflection camera.
            m_cameraReflection.Near = m_camera.Near;
            m_cameraReflection.Far = m_camera.Far;
            m_cameraReflection.SetFOV(newFov);
            cameraFinalOffset.Z = -cameraFinalOffset.Z;
            camPos.Z = -camPos.Z + 20f;
            m_cameraReflection.Position = camPos;
            focus = cameraFinalOffset + camPos;
            m_cameraReflection.LookAt(focus, -Vector3.UnitZ);
        }

        /// <summary>
        /// Suggests where the chase camera should sit and look. The choice depends on whether the
        /// kite is tied taut, flapping or gliding. Distance and direction are blended separately
        /// from the last frame, and the blend rate is limited just after the situation changes.
        /// Class fields carry the smoothing state between calls.
        /// </summary>
        public void SuggestedLookDirection(float frameTime, Kite kite, out Vector3 camPos, out Vector3 focus, out Vector3 inputDir, out float zoomScale, out float fovIntensity)
        {
            // Smooths the kite's rotation at frameTime × 10. The local Y axis serves as the kite's
            // up and the local Z axis as its forward.
            Quaternion kiteRot = Quaternion.Lerp(m_lastKiteRot, kite.Entity.Spatial.Rotation, frameTime * 10f);
            m_lastKiteRot = kiteRot;
            Vector3 kiteAxisUp = Vector3.Transform(Vector3.UnitY, kiteRot);
            Vector3 kiteAxisForward = Vector3.Transform(Vector3.UnitZ, kiteRot);

            Vector3 suggestedDir = kiteAxisUp;
            Vector3 idealPosition = kite.Entity.Spatial.Position;
            focus = idealPosition;
            m_lastFocusPos = focus;

            // Compute camera type
            int cameraViewType = 0;
            // Taut anchoring takes priority over flapping.
            if (kite.Anchored && kite.Taut)
            {
                cameraViewType = 1;
            }
            else if (KiteController.Flapping)
            {
                cameraViewType = 2;
            }
            else
            {
                cameraViewType = 3;
            }

            // Check for new camera cut
            if (cameraViewType != m_lastCamType)
            {
                m_lastCamType = cameraViewType;
                m_timeSinceCamChange = 0f;
            }
            else
            {
                m_timeSinceCamChange += frameTime;
            }
            // Blend rates are scaled by this age. It is clamped to 0.1–1, so the camera moves
            // slowly right after a cut and at full rate after a second.
            float cameraCutAge = m_timeSinceCamChange;
            if (cameraCutAge > 1f)
            {
                cameraCutAge = 1f;
            }
            else if (cameraCutAge < 0.1f)
            {
                cameraCutAge = 0.1f;
            }

            // zoom = 1 − (1 − v)⁴, so it rises fast with speed. At v = 0.5 it is 0.9375, which
            // gives a target distance of 1 + 2 × 0.9375 = 2.875. At rest both are 0 and 1.
            float zoom = m_world.Kite.VelocityPercent;
            zoom = 1f - zoom;
            zoom *= zoom; // exp
            zoom *= zoom;
            zoom = 1f - zoom; // Reverse
            zoomScale = zoom;
            float distToKite = MinZoom * (1f - zoomScale) + MaxZoom * zoomScale;
            // Eases m_zoom toward the target at half the frame time, so distance changes lag
            // behind speed.
            distToKite = MathUtil.Lerp(frameTime * 0.5f, m_zoom, distToKite);
            m_zoom = distToKite;

            // Raises the camera by a tenth of its distance: about 0.29 at a distance of 2.875.
            Vector3 cameraOffset = Vector3.UnitZ * m_zoom * 0.1f;
            Vector3 kiteVeloDir = kite.Velocity;
            if (kiteVeloDir.LengthSquared() > 0f)
            {
                kiteVeloDir.Normalize();
            }

            float curAngleThresholdTimeScale = 0f;

            // Render taut anchor suggested position
            if (cameraViewType == 1)
            {
                // Builds a frame from the anchor's up axis. The kite direction is flattened
                // perpendicular to up, and "left" is perpendicular to both.
                KiteMooring.Anchor anchor = Game.Scenarios.World.Moorings.Anchors[kite.AnchorIndex];
                suggestedDir = focus - anchor.Position;
                suggestedDir.Normalize();

                Vector3 left = Vector3.Cross(suggestedDir, anchor.Up);
                suggestedDir = Vector3.Cross(anchor.Up, left);
                left = Vector3.Cross(left, suggestedDir);
                left.Normalize();
                suggestedDir.Normalize();

                // Places the camera one unit to the side of the anchor and one unit behind it,
                // away from the kite. It then aims at a point one unit above the kite along the
                // kite's up axis.
                idealPosition = anchor.Position + left - suggestedDir;
                suggestedDir = focus + (kiteAxisUp) - idealPosition;
                suggestedDir.Normalize();

                curAngleThresholdTimeScale = 0f;
                if ((idealPosition - m_camera.Position).Length() > 5f)
                {
                    curAngleThresholdTimeScale = 0f;
                }
            }
            // Render flying suggested position
            else if (cameraViewType == 2)
            {
                // In flight the camera sits behind the kite's up axis, tilted against its forward
                // by (1 − zoom)/2. That tilt is 0.5 at rest and shrinks as speed rises.
                if (kiteVeloDir.LengthSquared() > 0f)
                {
                    suggestedDir = kiteAxisUp - (kiteAxisForward * (1f - zoom) * 0.5f);
                    suggestedDir.Normalize();
                    idealPosition = kite.Entity.Spatial.Position - (suggestedDir * distToKite) + cameraOffset;
                }
                else
                {
                    suggestedDir = kiteAxisUp - (kiteAxisForward);
                    suggestedDir.Normalize();
                    idealPosition = kite.Entity.Spatial.Position - (suggestedDir * distToKite) + cameraOffset;
                }
                // This value is only stored in m_lastFocusOffset.
                curAngleThresholdTimeScale = Vector3.Dot(suggestedDir, kiteAxisUp) * (1f + zoomScale);
                if (curAngleThresholdTimeScale < 0f)
                {
                    curAngleThresholdTimeScale = -curAngleThresholdTimeScale;
                }
            }
            else
            {
                curAngleThresholdTimeScale = 0f;
                suggestedDir = kiteAxisUp - (kiteAxisForward);
                suggestedDir.Normalize();
                idealPosition = kite.Entity.Spatial.Position - (suggestedDir * distToKite) + cameraOffset;
            }

            // Speed is clamped to 1–10 to scale the distance blend. At 1/60 s, cut age 1 and speed
            // 5, the length moves 1/60 × 5 ≈ 0.083 of the way per frame.
            float veloTimeScale = MathUtil.Clamp(kite.Velocity.Length(), 1f, 10f);
            float newCamThreshold = frameTime * cameraCutAge * veloTimeScale;
            m_lastFocusOffset = curAngleThresholdTimeScale;
            Vector3 lastPos = m_lastCamDirToPos;
            float posAngleDiff = (lastPos).Length();
            Vector3 idealDif = (idealPosition - focus);
            float idealDiffLength = idealDif.Length();
            // The length blends at the speed-scaled rate and the direction at frameTime × 5 ×
            // cutAge. The camera therefore swings around the kite instead of cutting through it.
            idealDiffLength = MathUtil.Lerp(newCamThreshold, posAngleDiff, idealDiffLength);
            idealDif = Vector3.Lerp(lastPos, idealDif, frameTime * 5f * cameraCutAge);
            if (idealDif.LengthSquared() > 0f)
            {
                idealDif.Normalize();
            }
            // The offset is renormalized and then given the blended length. A zero offset stays
            // zero.
            idealDif *= idealDiffLength;
            m_lastCamDirToPos = idealDif;
            idealPosition = focus + idealDif;

            // Works out to 1 − d², with d the dot of the camera offset and velocity directions. A
            // camera in line with the flight path gives 0, and one to the side gives 1. With zero
            // velocity the vectors are left unnormalized and d is 0.
            fovIntensity = 1f;
            Vector3 normPos = idealDif;
            Vector3 veloDir = m_world.Kite.Velocity;
            if (veloDir.LengthSquared() > 0f)
            {
                normPos.Normalize();
                veloDir.Normalize();
            }
            fovIntensity = 1f - Vector3.Dot(normPos, veloDir);
            fovIntensity = 1f - fovIntensity;
            fovIntensity *= fovIntensity;
            fovIntensity = 1f - fovIntensity;
            // Averaged with zoomScale. Directly behind at zoomScale 0.9375 this gives 0.47, about
            // 69 degrees of FOV.
            fovIntensity = (fovIntensity + zoomScale) * 0.5f;
            // While anchored, the FOV intensity is capped by how far the kite is from its anchor
            // distance limit.
            if(kite.Anchored)
            {
                fovIntensity = MathUtil.Min(1f - kite.AnchorDistPercent, fovIntensity);
            }

            // The aim eases at frameTime × zoom × cutAge. At rest zoom is 0, so the aim holds
            // still.
            suggestedDir = Vector3.Lerp(m_lastSuggestedDir, suggestedDir, frameTime * zoom * cameraCutAge);
            if (suggestedDir.LengthSquared() > 0f)
            {
                suggestedDir.Normalize();
            }
            m_lastSuggestedDir = suggestedDir;

            inputDir = suggestedDir;

            camPos = idealPosition;
        }

        /// <summary>
        /// Free-flying camera for Guided mode. The left stick moves it with speed that builds up,
        /// the right stick turns it, and a left-stick press turns vertical look into climbing. It
        /// starts from m_lastCamPos and mirrors itself for the reflection camera.
        /// </summary>
        private void UpdateFreeLook(float frameTime)
        {
            Vector2 analogL = Game.Controller.AnalogL;
            Vector2 analogLDelta = Game.Controller.AnalogDeltaL;

            // Squaring twice (x⁴) gives fine control near center. A full stick adds 50 per second
            // to the speed.
            float dirX = analogL.X * analogL.X;
            float dirY = analogL.Y * analogL.Y;
            float leftAccelX = dirX * dirX * 50f * frameTime;
            float leftAccelY = dirY * dirY * 50f * frameTime;

            // Speed is held between 10 and 250 × x², so letting go of the stick lowers the cap.
            m_mapMoveAccel.X = MathUtil.Clamp(m_mapMoveAccel.X + leftAccelX, 10f, 250f * dirX);
            m_mapMoveAccel.Y = MathUtil.Clamp(m_mapMoveAccel.Y + leftAccelY, 10f, 250f * dirY);

            Vector2 deltaR = Game.Controller.AnalogDeltaR;
            // Free look uses stick deltas (stick times frame time): full stick turns π radians a second.
            m_panAngle += deltaR.X * MathHelper.Pi;
            float tiltAngle = m_tiltAngle;
            float zoomMoveMod = 0f;
            // While the left stick is pressed, vertical right-stick movement changes height
            // instead of tilt.
            if (Game.Controller.Pressed(ButtonZoomSmoothStick))
            {
                zoomMoveMod += deltaR.Y;
            }
            else
            {
                tiltAngle += deltaR.Y * MathHelper.Pi;
                tiltAngle = MathUtil.Clamp(tiltAngle, FREELOOKMINTILT, FREELOOKMAXTILT);
                m_tiltAngle = tiltAngle;
            }

            float cosTilt = (float)Math.Cos(tiltAngle);
            float sinTilt = (float)Math.Sin(tiltAngle);
            float sinPan = (float)Math.Sin(m_panAngle);
            float cosPan = (float)Math.Cos(m_panAngle);
            // Spherical direction from the angles. Tilt 0 looks straight up, π/2 looks level, and
            // at pan π level it faces −Y.
            Vector3 lookDirection = new Vector3{ X = sinPan * sinTilt, Y = cosPan * sinTilt, Z = cosTilt };
            lookDirection.Normalize();

            // A level vector perpendicular to the look direction, used for strafing.
            Vector3 moveDirection = new Vector3{ X = -lookDirection.Y, Y = lookDirection.X, Z = 0f };

            Vector3 cameraPos = m_lastCamPos;
            // Strafes horizontally. Forward motion follows the full look direction, including its
            // vertical part.
            cameraPos -= (moveDirection * (analogLDelta.X * m_mapMoveAccel.X));
            cameraPos -= (lookDirection * -(analogLDelta.Y * m_mapMoveAccel.Y));
            // The height change is applied directly from the stick delta, without acceleration.
            cameraPos.Z += zoomMoveMod;

            m_lastCamPos = cameraPos;
            m_camera.Position = cameraPos;
            m_camera.LookAt(lookDirection + cameraPos, Vector3.UnitZ);
            m_mapPosition = cameraPos;

            // Mirrors across Z = 10: z becomes 20 − z and the look direction's Z is flipped.
            lookDirection.Z = -lookDirection.Z;
            cameraPos.Z = -cameraPos.Z + 20f;
            m_cameraReflection.Position = cameraPos;
            Vector3 lookPosition = lookDirection + cameraPos;
            m_cameraReflection.LookAt(lookPosition, -Vector3.UnitZ);
        }

        /// <summary>
        /// Rewrites the debug text in place in the ScreenText's StringBuilder: kite speed and
        /// whole-number position, followed by blank lines.
        /// </summary>
        public void UpdateFlyDataText()
        {
            StringBuilder builder = m_textFlyData.Text;
            // Setting Length to 0 clears the text while keeping the builder.
            builder.Length = 0;
            // Truncates the speed to one decimal: 12.37 becomes 123, then 12.3.
            builder.AppendLine("Velocity: " + ((int)(m_world.Kite.Velocity.Length() * 10f)) / 10f);
            builder.Append("X " + ((int)m_world.Kite.Entity.Spatial.Position.X));
            builder.Append("    |    Y " + ((int)m_world.Kite.Entity.Spatial.Position.Y));
            builder.AppendLine("    |    Z " + ((int)m_world.Kite.Entity.Spatial.Position.Z));
            builder.AppendLine();
            builder.AppendLine("");
            builder.AppendLine("");
            builder.AppendLine("");
            builder.AppendLine("");
        }

        /// <summary>
        /// Renders the frame in passes. An optional shadow pass draws props, kite and bird from the
        /// sun, and a reflection pass draws at lower detail from the mirrored cameras without
        /// water. The main pass goes into the post-process target, or to the back buffer when
        /// post-processing is off, and then the vignette, cinematics and debug text are drawn.
        /// </summary>
        public override void Draw(Renderer renderer, RunTime runTime)
        {
            // Draw the fricken stuff
            renderer.Desaturation = m_taintScale;
            Vector3 tint = Vector3.Lerp(new Vector3(0.5f), new Vector3(0.5f, 0.4f, 0.5f), m_taintScale);
            tint = Vector3.Lerp(tint, new Vector3(0.5f, 0.6f, 0.5f), m_powerupScale);
            renderer.Tint = tint;
            // Saturation follows the square of the powerup and is capped just under 1.
            float saturation = m_powerupScale * m_powerupScale;
            if (saturation > 0.99f)
                saturation = 0.99f;
            renderer.Saturation = saturation;

            // Holding 8 turns multisampling off, 9 skips shadows, 0 skips post-processing, and 7
            // (in DrawScene) skips the opaque props, kite and bird.
            if (Game.Controller.KeyState.IsKeyDown(Keys.D8))
            {
                Game.GraphicsDeviceManager.PreferMultiSampling = false;
            }
            else
            {
                Game.GraphicsDeviceManager.PreferMultiSampling = true;
            }
            // The sun is pushed before any pass, so shadows and lighting both use it.
            renderer.Push(m_sun, true);
            bool shadowOn = true;
            if (Game.Controller.KeyState.IsKeyDown(Keys.D9))
            {
                shadowOn = false;
            }
            if (shadowOn)
            {
                // The shadow camera is fitted to the main camera before casters are drawn into the
                // cleared shadow target.
                m_sun.UpdateShadowCamera(m_camera);
                Camera shadowCamera = m_sun.ShadowCamera;
                renderer.SetShadowRenderTarget();
                renderer.ClearScreen(Color.White);
                renderer.Push(m_world.PropWorld.PropEntities, shadowCamera);
                renderer.Push(m_world.Kite.Entity, shadowCamera);
                renderer.Push(m_world.Bird.Entity, shadowCamera);
                renderer.FlushMeshesShadow();
            }
            renderer.DefaultRasterizerState();
            bool reflectionOn = true;
            // The reflection pass draws with LOD offset 1, and the offset is reset to 0 for the
            // main pass.
            renderer.LODOffset = 1;
            renderer.SetReflectionRenderTarget();
            renderer.ClearScreen(Color.White);
            DrawScene(renderer, runTime, m_cameraReflection, m_skyBoxCameraReflection, false, true);
            renderer.LODOffset = 0;
            bool postProcessOn = true;
            if (Game.Controller.KeyState.IsKeyDown(Keys.D0))
            {
                postProcessOn = false;
            }
            if (postProcessOn)
            {
                renderer.SetPostProcessTarget();
            }
            else if (shadowOn || reflectionOn)
            {
                // With post-processing off, rendering returns from the reflection target to the
                // screen.
                renderer.EndRenderTarget();
            }

            // Fog color doubles as the clear color, so empty sky blends into fog.
            Color fogColor = new Color(m_fogColor);
            renderer.ClearScreen(fogColor);
            Vector4 skyColor = m_skyColor.ToVector4();
            renderer.FogColor = m_fogColor;
            // Ambient light is 75% of the sky color, including its alpha.
            renderer.AmbientLight = skyColor * 0.75f;
            renderer.FogDistance = m_camera.Far;
            DrawScene(renderer, runTime, m_camera, m_skyBoxCamera, true, false);
            renderer.FlushMeshLightShaderComplete();

            // Post-processing runs after the main scene is flushed and before the vignette and
            // cinematics, so these overlays are not post-processed.
            if (postProcessOn)
            {
                renderer.PostProcess();
            }
            // The vignette is drawn only while the smoothed time scale is below 0.99.
            if(m_vignetteScale < 0.99f)
                renderer.Push(m_vignette);

            // Debug display follows the tilde toggle set in Update.
            m_world.Cinematics.Draw(renderer, runTime);
            renderer.DebugDisplay = m_textFlyDataOn;
            if (m_textFlyDataOn)
            {
                renderer.Push(m_textFlyData);
                renderer.FlushSprites();
            }
        }

        /// <summary>
        /// Draws one view of the world: opaque props, kite, bird and strings first, then terrain,
        /// then water (not in reflections), then the sky with the sky camera, and finally alpha
        /// particles. Fog color and distance are changed between flushes, and the distance is left
        /// at the camera's far plane.
        /// </summary>
        public void DrawScene(Renderer renderer, RunTime runTime, Camera camera, Camera skyCamera, bool postprocess, bool reflection)
        {
            // Holding 7 drops the opaque object pass. Terrain, sky and particles still draw.
            bool fullRender = true;
            if (Game.Controller.KeyState.IsKeyDown(Keys.D7))
            {
                fullRender = false;
            }
            if (fullRender)
            {
                renderer.Push(m_world.PropWorld.PropEntities, camera);
                renderer.Push(m_world.Kite.Entity, camera);
                renderer.Push(m_world.Bird.Entity, camera);
                if (m_world.Kite.Anchored)
                {
                    renderer.PushNoCull(m_tempString);
                }
                if (m_world.Kite.AnchorInRange)
                {
                    renderer.PushNoCull(m_tempStringInRange);
                }
                // The strings are pushed without culling so they draw even when their bounds leave
                // the view.
                renderer.FlushMeshOpaque(runTime.FrameTime, camera, 300, true);
            }
            renderer.Push(m_world.TerrainGeometry.Meshes, camera);
            renderer.FlushMeshAll(runTime.FrameTime, camera, 101, false);
            // Water is fogged toward a pale sky color instead of the scene fog.
            renderer.FogColor = new Vector3(0.9f, 0.9f, 1f);
            if(!reflection)
                renderer.PushNoCull(m_water);
            renderer.FlushMeshAll(runTime.FrameTime, camera, 1, false);
            renderer.FogColor = m_fogColor;
            // The sky uses a fog distance of 100 × its far plane.
            renderer.FogDistance = skyCamera.Far * 100f;
            renderer.PushNoCull(m_skyBox);
            renderer.PushNoCull(m_skySun);
            renderer.PushNoCull(m_skySun2);
            // The sky flushes with the sky camera, which sits at the main camera's position with a
            // far plane of 11000.
            renderer.FlushMeshAll(runTime.FrameTime, skyCamera, 3, false);

            // Particles draw last with the scene fog distance restored.
            renderer.FogDistance = camera.Far;
            renderer.Push(m_world.ParticleGeo.Meshes, camera);
            renderer.FlushMeshAlpha(runTime.FrameTime, camera, 50, true, false);
        }
    }

    #endregion
}
