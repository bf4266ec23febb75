/*
 * Runs an in-game world editor with two modes: placing and deleting props, or sculpting and
 * painting terrain. All editing and both cameras revolve around one shared focus point,
 * m_mapPosition. Each frame Update sends input to either the prop path (UpdatePropMode, then
 * PropLook) or the terrain path (UpdateTerrainMode, MapMove, then CameraLook). Update also swaps
 * the two viewports, runs a two-step autosave, and advances particles with whichever camera fills
 * the large window. Draw renders a sun shadow map, then the large view, then the small view over
 * it, and finally the overlay. SwitchModeStart and SwitchModeEnd rebuild the world from its saved
 * data.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ProjectBCustomTypes;

namespace ProjectB
{
    public class WorldBuilder : Scenario
    {
        /// <summary>
        /// Each value is cast straight to WorldBuilderOverlay.BuildMode in the BuilderMode setter,
        /// so the numbers must stay in step with the overlay's enum. Update's switch handles only
        /// Prop and Terrain, so with All no editing or camera input runs.
        /// </summary>
        enum BuildMode
        {
            Prop = 0,
            Terrain = 1,
            All = 2
        };
        
        /// <summary>
        /// Viewport rectangles given as fractions of the screen. SmallWindow covers the same area
        /// as m_eraserSprite, which is built from corner (0.7, 0.6) and size (0.2, 0.3), so the
        /// sprite can blank exactly the small view.
        /// </summary>
        static readonly ViewportPosition LargeWindow = new ViewportPosition(0.0f, 0.0f, 1.0f, 0.9f);
        static readonly ViewportPosition SmallWindow = new ViewportPosition(0.7f, 0.6f, 0.9f, 0.9f);

        /// <summary>
        /// The zoom fraction maps to a camera distance of MaxZoom * m_zoom + 1. Zoom 0 gives 1,
        /// zoom 0.5 gives 15.5, and zoom 1 gives 30. The overhead camera's orthographic height is
        /// OrthoScale times that distance.
        /// </summary>
        const float MinZoom = 1.0f;
        const float MaxZoom = 29.0f;
        const float OrthoScale = 4.0f;
        /// <summary>
        /// While this stick is held, vertical right-stick motion changes zoom in CameraLook, or
        /// raises and lowers the focus in PropLook, instead of changing tilt.
        /// </summary>
        const Button ButtonZoomSmoothStick = Button.StickL;
        const Button ButtonZoomClickStick = Button.StickR;

        /// <summary>
        /// In CameraLook the tilt is not an angle: its square is the vertical share of the camera
        /// offset before normalising. For example, 0.48 gives 0.2304 up and 0.7696 across.
        /// </summary>
        const float MINTILT = 0.01f;
        const float MAXTILT = 0.95f;

        /// <summary>
        /// PropLook treats tilt as a polar angle in radians, measured from straight up. Keeping it
        /// off 0 and 180 degrees keeps sin(tilt) above zero, so the sideways vector it builds can
        /// always be normalised.
        /// </summary>
        const float FREELOOKMINTILT = 1.0f * (float)Math.PI / 180.0f;
        const float FREELOOKMAXTILT = 179.0f *(float)Math.PI / 180.0f;

        /// <summary>
        /// The overhead camera sits this far straight above the focus. FarDistance is its far
        /// plane, and DrawOverhead sets fog at ten times it, which is 8000.
        /// </summary>
        const float CameraOverDistance = 150.0f;
        const float FarDistance = 800.0f;

        const float SunDistance = 100000.0f;

        const float MountainHeight = 200.0f;
        /// <summary>
        /// Z height of the water plane, which is moved only in X and Y after construction.
        /// </summary>
        const float WaterHeight = 10.0f;

        /// <summary>
        /// Mode changes go through UseButton with a 0.3 second delay, so holding the pad does not
        /// flip modes every frame.
        /// </summary>
        const Button ButtonModePrev = Button.PadL;
        const Button ButtonModeNext = Button.PadR;
        const Button ButtonPlayMode = Button.PadD;

        const Button ButtonSwitchView = Button.PadU;

        const Button ButtonTrackLay = Button.A;
        const Button ButtonTrackDelete = Button.B;
        const Button ButtonTrackUndo = Button.Y;
        const Button ButtonTrackRedo = Button.X;

        /// <summary>
        /// Only one of flatten, raise or lower acts per frame. UpdateTerrainMode checks them in
        /// that order, so flatten wins when several are held.
        /// </summary>
        const Button ButtonTerrainRaise = Button.Y;
        const Button ButtonTerrainLower = Button.A;
        const Button ButtonTerrainFlatten = Button.X;
        const Button ButtonTerrainPaintPrev = Button.ShoulderL;
        const Button ButtonTerrainPaintNext = Button.ShoulderR;
        const Button ButtonTerrainAutoPaint = Button.TriggerL;
        const Button ButtonTerrainPaint = Button.TriggerR;

        /// <summary>
        /// The triggers change intensity while a stick is held, and change scale otherwise. The
        /// mouse wheel always changes intensity.
        /// </summary>
        const Button ButtonPropPrev = Button.ShoulderL;
        const Button ButtonPropNext = Button.ShoulderR;
        const Button ButtonPropRotateCCW = Button.TriggerL;
        const Button ButtonPropRotateCW = Button.TriggerR;
        const Button ButtonPropPlace = Button.A;
        const Button ButtonPropDelete = Button.B;
        const Button ButtonPropUndo = Button.Y;
        const Button ButtonPropRedo = Button.X;

        /// <summary>
        /// Seconds between autosave announcements. The save itself runs on a later frame, once
        /// about three more seconds have passed.
        /// </summary>
        const float TimeToAutoSave = 300.0f;

        // build mode
        BuildMode m_buildMode;

        // render
        WorldBuilderOverlay m_uiOverlay; // gui rendering

        // terrain data
        World m_world;
        /// <summary>
        /// Captured on the frame flatten is first pushed. It is the target height for every repeat
        /// while the button stays held.
        /// </summary>
        float m_flattenHeight;

        //cursor types
        PropEntity m_terrainCursorArrow;
        PropEntity m_terrainPaintBrush;
        /// <summary>
        /// Always points to one of the two cursor props above. Only the terrain branch of the draw
        /// methods renders it.
        /// </summary>
        PropEntity m_terrainCurrentCursor;

        /// <summary>
        /// Counts up by the frame time on every terrain frame. Sculpting effects fire once it
        /// passes 0.2 seconds, painting effects once it passes 0.1, and it then resets to zero.
        /// </summary>
        float m_terrainParticleTimer;
        /// <summary>
        /// Shared by the height and colour helpers. It wraps to zero after 2 seconds while
        /// sculpting and after 1 second while painting.
        /// </summary>
        float m_terrainActionSecondsAccumulation;
        /// <summary>
        /// Not set in the constructor, so it starts at the palette's zero value.
        /// </summary>
        Terrain.TerrainPalette m_terrainPaletteSelect;

        /// <summary>
        /// Particle types are looked up by name once here and reused for every effect.
        /// </summary>
        Handle<ParticleType> m_particleDust;
        Handle<ParticleType> m_particleSparks;
        Handle<ParticleType> m_particleExplosion;
        Handle<ParticleType> m_particleExplosionDust;
        Handle<ParticleType> m_particleExplosionConfetti;
        Handle<ParticleType> m_particlePaintGrass;
        Handle<ParticleType> m_particlePaintRock;
        Handle<ParticleType> m_particlePaintSnow;
        Handle<ParticleType> m_particlePaintDirt;
        Handle<ParticleType> m_particlePaintAuto;

        // track data
        PropBuilder m_propBuilder;

        // map controls
        Vector3 m_mapPosition;
        /// <summary>
        /// Zoom fraction, kept in 0..1 by CameraLook. PropLook reads it but never changes it, so
        /// prop mode keeps the last terrain-mode zoom.
        /// </summary>
        float m_zoom;
        /// <summary>
        /// Pan angle in radians around Z, giving a horizontal forward of (sin pan, cos pan).
        /// Starting at π points forward along -Y.
        /// </summary>
        float m_pan;
        float m_panSnap;
        /// <summary>
        /// Shared by both look methods, each with its own range. CameraLook clamps it to
        /// 0.01..0.95, and PropLook clamps it to about 0.017..3.124 radians. After a mode switch,
        /// the next clamp pulls it into range; for example, a free-look tilt of 2.0 becomes 0.95 in
        /// terrain mode.
        /// </summary>
        float m_tilt;
        /// <summary>
        /// Look-at height from the previous CameraLook frame, used to blend the look-at Z in
        /// terrain mode.
        /// </summary>
        float m_lastLookAtZ;
        /// <summary>
        /// Per-axis speed factor that grows while the stick is held. MapMove and PropLook share it.
        /// </summary>
        Vector2 m_mapMoveAccel;

        // cameras
        Camera m_cameraSide;
        /// <summary>
        /// Set up in the constructor as an orthographic camera. CameraLook places it straight above
        /// the focus, looking down with +Y as up.
        /// </summary>
        Camera m_cameraOver;

        // screen overlay
        ScreenSprite m_eraserSprite;
        
        // map view modes
        bool m_overMoveMode;

        // user settings, lighting
        Light m_sun;
        float m_sunRotation;
        /// <summary>
        /// The RGB part is the clear and fog colour. The whole vector times 0.75 becomes the
        /// ambient light in Draw.
        /// </summary>
        Vector4 m_skyColor;
        /// <summary>
        /// A 2000 by 2000 flat prop at WaterHeight. Update moves it under the side camera each
        /// frame so it always covers the view.
        /// </summary>
        PropEntity m_water;

        /// <summary>
        /// Counts seconds toward the next autosave. It resets after an announcement and after a
        /// save.
        /// </summary>
        float m_timeSinceAutoSave;
        /// <summary>
        /// Set when an autosave is announced. It makes Update save once the counter passes 3
        /// seconds.
        /// </summary>
        bool m_autoSaveReady;

        /// <summary>
        /// Builds every resource the editor uses up front. The terrain geometry is built before any
        /// drawing happens. UpdatePropSelectedUI comes last because it needs both m_propBuilder and
        /// m_uiOverlay.
        /// </summary>
        public WorldBuilder(GameManager game, World world)
            : base(game)
        {
            m_world = world;
            m_buildMode = BuildMode.Prop;

            // Starts in Prop mode to match m_buildMode, which is set through the field rather than
            // the BuilderMode property.
            m_uiOverlay = new WorldBuilderOverlay(game, WorldBuilderOverlay.BuildMode.Prop);

            // update terrain geo
            m_world.TerrainGeometry.Update(m_world.Terrain);

            m_flattenHeight = 0.0f;
            m_terrainActionSecondsAccumulation = 0.0f;
            m_terrainCursorArrow = new PropEntity(
                new Handle<Prop>("prp_arrowdown"), game);

            m_terrainCurrentCursor = m_terrainCursorArrow;

            m_terrainPaintBrush = new PropEntity(
                new Handle<Prop>("prp_paintbrush"), game);

            m_terrainParticleTimer = 0.0f;

            m_particleDust = new Handle<ParticleType>(
                "prt_slamdust");
            m_particleSparks = new Handle<ParticleType>(
                "prt_sparks");
            m_particleExplosion = new Handle<ParticleType>(
                "prt_explosion");
            m_particleExplosionDust = new Handle<ParticleType>(
                "prt_explosiondust");
            m_particleExplosionConfetti = new Handle<ParticleType>(
                "prt_explosionconfetti");
            m_particlePaintAuto = new Handle<ParticleType>(
                "prt_paintauto");
            m_particlePaintGrass = new Handle<ParticleType>(
                "prt_paintgrass");
            m_particlePaintRock = new Handle<ParticleType>(
                "prt_paintrock");
            m_particlePaintSnow = new Handle<ParticleType>(
                "prt_paintsnow");
            m_particlePaintDirt = new Handle<ParticleType>(
                "prt_paintdirt");

            //
            // CAMERA CONTROLS
            //
            m_mapPosition = new Vector3(0.0f);
            m_zoom = 0.5f;
            m_pan = (float)Math.PI;
            m_panSnap = (float)Math.PI;
            m_tilt = 0.48f;
            m_lastLookAtZ = 0.0f;
            m_mapMoveAccel = new Vector2(0.0f);

            //
            // CAMERAS
            //
            m_cameraOver = new Camera();
            m_cameraOver.Far = FarDistance;
            m_cameraSide = new Camera();

            m_overMoveMode = false;

            m_cameraOver.Orthographic = true;
            // With the starting zoom of 0.5 this gives 4 * (29 * 0.5 + 1) = 62. CameraLook later
            // sets it again from the live zoom.
            m_cameraOver.OrthographicHeight = OrthoScale * (MaxZoom*m_zoom+1.0f);
            m_cameraOver.Position = new Vector3(0.0f);
            // Only a starting value. The first PropLook or CameraLook call replaces the side
            // camera's position.
            m_cameraSide.Position = new Vector3(30.0f, 10.0f, 0.0f);

            // The side camera starts in the large window, which matches m_overMoveMode being
            // false.
            m_cameraOver.Viewport = SmallWindow;
            m_cameraSide.Viewport = LargeWindow;

            //
            // EXTRA UI ELEMENTS
            //
            m_eraserSprite = new ScreenSprite(
                new Handle<Texture2D>("ui_blankwhite"),
                new Vector2(0.7f, 0.6f), new Vector2(0.9f - 0.7f, 0.9f - 0.6f));

            //
            // Create a Track Builder: BUILD MODE: CREATE TRACKS
            //
            m_propBuilder = new PropBuilder(this.Game, world.PropWorld);

            //
            // Lighting
            //

            m_sun = new Light(new Vector3(SunDistance, 0.0f, SunDistance), SunDistance);
            m_sunRotation = 0.0f;
            m_skyColor = new Vector4(0.9f, 0.9f, 1.0f, 0.8f);
            m_water = new PropEntity(new Handle<Prop>("prp_water"), game);
            // Scale stretches the water prop across X and Y, leaving Z at 1, so it reads as a flat
            // sheet.
            m_water.Spatial.Scale = new Vector3(2000.0f, 2000.0f, 1.0f);
            m_water.Spatial.Position = new Vector3(0.0f, 0.0f, WaterHeight);

            //
            // AUTOSAVE
            //

            m_timeSinceAutoSave = 0.0f;
            m_autoSaveReady = false;
            
            //
            // OTHER STUFF
            //
            UpdatePropSelectedUI();
        
        }

        /// <summary>
        /// Use this property rather than m_buildMode for mode changes, so the overlay's mode
        /// display stays in sync.
        /// </summary>
        BuildMode BuilderMode
        {
            set
            {
                m_buildMode = value;

                // send mode change to overlay
                m_uiOverlay.SetMode((WorldBuilderOverlay.BuildMode)value);
            }
            get
            {
                return m_buildMode;
            }
        }

        /// <summary>
        /// The order matters. Pending prop edits are finished first, then the live world is written
        /// to data, and then it is rebuilt from that same data, so runtime objects match what was
        /// stored.
        /// </summary>
        public override void SwitchModeEnd(RunTime runTime)
        {
            m_propBuilder.PropUpdateEnd();
            m_world.SaveWorldToData();
            m_world.RebuildWorldFromData(Game);
        }
        
        public override void SwitchModeStart(RunTime runTime)
        {
            // Rebuilds the runtime world from its stored data before editing resumes.
            m_world.RebuildWorldFromData(Game);
            
        }

        //
        //
        // UPDATE
        //
        //
        public override void Update(RunTime runTime)
        {
            float delta = runTime.FrameTime;

            // Resets the sun tint to white every frame.
            m_sun.Hue = new Color(1.0f, 1.0f, 1.0f);

            // update controls
            switch (BuilderMode)
            {
                // Both mode buttons lead to Terrain here, since Update handles only two modes.
                // PropUpdateEnd runs before leaving so the builder can close its current edit.
                case BuildMode.Prop:
                    UpdatePropMode(runTime);
                    if (Game.Controller.UseButton(ButtonModePrev, 0.3f))
                    {
                        m_propBuilder.PropUpdateEnd();
                        BuilderMode = BuildMode.Terrain;
                    }
                    else if (Game.Controller.UseButton(ButtonModeNext, 0.3f))
                    {
                        m_propBuilder.PropUpdateEnd();
                        BuilderMode = BuildMode.Terrain;
                    }
                    // Runs after UpdatePropMode, so the builder works with the focus and camera
                    // direction from the previous frame.
                    PropLook(runTime.FrameTime);
                    break;

                // Terrain edits happen at the current focus before MapMove shifts it. CameraLook
                // then places both cameras from the moved focus.
                case BuildMode.Terrain:
                    UpdateTerrainMode(runTime.FrameTime);
                    MapMove(runTime.FrameTime);

                    if (Game.Controller.UseButton(ButtonModePrev, 0.3f))
                    {
                        BuilderMode = BuildMode.Prop;
                    }
                    else if (Game.Controller.UseButton(ButtonModeNext, 0.3f))
                    {
                        BuilderMode = BuildMode.Prop;
                    }
                    CameraLook(runTime.FrameTime);

                    break;
            }

            // swap view
            if (Game.Controller.UseButton(ButtonSwitchView, 0.5f))
            {
                // Swaps which camera fills the large window. The flag it flips also chooses the
                // particle camera and the draw order.
                if (!m_overMoveMode)
                {
                    m_cameraOver.Viewport = LargeWindow;
                    m_cameraSide.Viewport = SmallWindow;
                }
                else
                {
                    m_cameraOver.Viewport = SmallWindow;
                    m_cameraSide.Viewport = LargeWindow;
                }

                m_overMoveMode = !m_overMoveMode;
            }

            // minimap position
            UpdateMinimapPositionText(ref m_mapPosition);

            // handle autosave
            if (m_autoSaveReady && m_timeSinceAutoSave > 3.0f)
            {
                // The lock from the load-screen event is passed to SaveEvent along with the
                // exported world data.
                LightSpinLock eventLock = Game.QueueLoadScreenEvent(GameSettings.GameStatus.WritingSave);
                
                // Exports the live world first, so the save holds this session's edits.
                Game.Scenarios.World.SaveWorldToData();
                bool background = false;
                Game.GameSaves.SaveEvent(eventLock, 15, background, Game.Scenarios.World.WorldData);

                Game.Scenarios.MessageOverlayRight.AddMessage("Save complete!", null, 3.0f, new Vector3(1.0f, 1.0f, 0.0f));
                // Disarming the flag and resetting the counter together keeps the next
                // announcement a full TimeToAutoSave away.
                m_autoSaveReady = false;
                m_timeSinceAutoSave = 0.0f;
            }
            else if (m_timeSinceAutoSave > TimeToAutoSave)
            {
                if (Game.GameSaves.DeviceOK())
                {
                    Game.Scenarios.MessageOverlayRight.AddMessage("Autosaving...", null, 5.0f, new Vector3(1.0f, 1.0f, 0.0f));
                    m_autoSaveReady = true;
                }

                // The counter resets whether or not the device check passed.
                m_timeSinceAutoSave = 0.0f;
            }
            // Added after the checks, so a frame that resets the counter still counts its own
            // time.
            m_timeSinceAutoSave += delta;
            
            // update
            m_uiOverlay.Update(runTime);

            // particles
            if (m_overMoveMode)
            {
                // Particles are updated against whichever camera fills the large window.
                m_world.Particles.Update(runTime, m_cameraOver);
                m_world.ParticleGeo.Update(runTime, m_cameraOver, m_world.Particles);
            }
            else
            {
                m_world.Particles.Update(runTime, m_cameraSide);
                m_world.ParticleGeo.Update(runTime, m_cameraSide, m_world.Particles);
            }
            // water
            m_water.Spatial.Position = new Vector3(
                m_cameraSide.Position.X,
                m_cameraSide.Position.Y,
                m_water.Spatial.Position.Z);

            m_world.Wind.UpdateRotations(delta);

        }

        void UpdateMinimapPositionText(ref Vector3 position)
        {
            m_uiOverlay.UpdatePositionText(ref position);
        }

        public void VibrateDestroyAction()
        {
            // Pairs with VibrateBuildAction but plays no sound.
            Game.Controller.Vibrate(0.2f, 0.2f, 0.2f);
        }

        public void VibrateBuildAction()
        {
            Game.Sounds.PlaySound("snd_prp_place_01");

            Game.Controller.Vibrate(0.2f, 0.2f, 0.05f);
        }

        public void VibrateApplyAction(float rate)
        {
            // The rate is passed as the third value and, scaled by 0.1, as the second. The paint
            // callers pass the trigger times 0.2, so a full trigger gives (0.1, 0.02, 0.2).
            Game.Controller.Vibrate(0.1f, rate * 0.1f, rate);
        }

        /// <summary>
        /// Moves the focus from the left stick in terrain mode. Speed ramps up with stick
        /// deflection to the fourth power. For example, with the stick fully over, the factor grows
        /// by 50 per second from 10 to its cap of 250 in about 4.8 seconds. The actual step is the
        /// stick delta times that factor.
        /// </summary>
        void MapMove(float frameTime)
        {
            Vector2 padL = Game.Controller.AnalogL;
            Vector2 deltaL = Game.Controller.AnalogDeltaL;

            float r2x = padL.X * padL.X;
            float r2y = padL.Y * padL.Y;

            // moving
            float rateX = r2x * r2x * 50.0f * frameTime;
            float rateY = r2y * r2y * 50.0f * frameTime;

            m_mapMoveAccel.X = MathUtil.Clamp(m_mapMoveAccel.X + rateX, 10.0f, 250.0f * r2x);
            m_mapMoveAccel.Y = MathUtil.Clamp(m_mapMoveAccel.Y + rateY, 10.0f, 250.0f * r2y);

            // When the overhead view is large, the stick moves along world X and Y. Otherwise it
            // moves relative to the pan direction.
            if (m_overMoveMode)
            {
                m_mapPosition.X += deltaL.X * m_mapMoveAccel.X;
                m_mapPosition.Y += deltaL.Y * m_mapMoveAccel.Y;
            }
            else
            {
                Vector3 forward3 = new Vector3(
                    (float)Math.Sin(m_pan),
                    (float)Math.Cos(m_pan),
                    0.0f);

                // Rotates forward 90 degrees counter-clockwise in the XY plane. With pan π,
                // forward is (0, -1) and left is (1, 0).
                Vector3 left3 = new Vector3(-forward3.Y, forward3.X, 0.0f);

                m_mapPosition += left3 * (deltaL.X * m_mapMoveAccel.X);
                m_mapPosition += forward3 * -(deltaL.Y * m_mapMoveAccel.Y);
            }

            // clamp to terrain
            m_world.Terrain.ClampToTerrain(ref m_mapPosition, out m_mapPosition);
        }

        void CameraLook(float frameTime)
        {
            // Right-stick or mouse input is scaled by the frame time. A full X deflection then
            // turns the pan by π radians per second.
            Vector2 padR = Game.Controller.MouseAnalogR * frameTime;

            m_pan += padR.X * (float)Math.PI;

            // zoom
            if (Game.Controller.UseButton(Button.MouseScrollDown, .1f))
            {
                m_zoom -= 0.1f;
            }
            if (Game.Controller.UseButton(Button.MouseScrollUp, .1f))
            {
                m_zoom += 0.1f;
            }
            m_zoom = MathUtil.Clamp(m_zoom, 0.0f, 1.0f);
            
            if (Game.Controller.Pressed(ButtonZoomSmoothStick))
            {
                m_zoom -= padR.Y;
                m_zoom = MathUtil.Clamp(m_zoom, 0.0f, 1.0f);
            }
            else
            {
                m_tilt += padR.Y;
                m_tilt = MathUtil.Clamp(m_tilt, MINTILT, MAXTILT);
            }

            // handle control
            m_cameraOver.Position = new Vector3(
                m_mapPosition.X, m_mapPosition.Y, m_mapPosition.Z + CameraOverDistance);
            m_cameraOver.LookAt(m_mapPosition, Vector3.UnitY);

            // get position on this frame        
            float tiltsq = m_tilt * m_tilt;
            float antitilt = 1.0f - tiltsq;
            Vector3 viewportPosition = 
                new Vector3(
                    (float)Math.Sin(m_pan) * antitilt, 
                    (float)Math.Cos(m_pan) * antitilt, 
                    tiltsq);
            viewportPosition.Normalize();
            
            // handle zoom
            float distance = MaxZoom * m_zoom + 1.0f;
            
            // overview mode
            if (m_overMoveMode)
            {
                // currently locked to standard
                m_cameraOver.OrthographicHeight = 2.0f * OrthoScale * distance;
            }
            else
            {
                // // currently locked to standard
                // scale this with zoom, keep zoom from going inside prop ////
                m_cameraOver.OrthographicHeight = OrthoScale * distance; 
            }
            
            switch (BuilderMode)
            {
                case BuildMode.Prop:
                    float selectedRadius = m_propBuilder.SelectedProp.Bound.Radius;
                    if (distance < selectedRadius)
                    {
                        // Turns the selected prop's radius back into a zoom fraction, then
                        // rebuilds the distance from it. For example, radius 30 gives (30 - 1) /
                        // 29 = 1, so m_zoom becomes 1 and distance becomes 30.
                        distance = ((selectedRadius - 1.0f) / MaxZoom); /// get pos within rang
                        m_zoom = distance;
                        distance = MaxZoom * distance + 1.0f;
                    }
                    break;
            }
            
            // Only X and Y are moved to the focus. Z stays as an offset that is added to the
            // ground height below.
            viewportPosition *= distance;
            viewportPosition.X += m_mapPosition.X;
            viewportPosition.Y += m_mapPosition.Y;

            // position
            Vector3 lookAt = m_mapPosition;                
            
            // update height
            float groundHeight =
                m_world.Terrain.GetSmoothHeight(viewportPosition.X, viewportPosition.Y) + 1.0f;
            
            // clamp groud height to minemap position
            if (groundHeight < lookAt.Z)
            {
                groundHeight = lookAt.Z;
            }

            // The camera height is the vertical offset on top of the ground height.
            float height = viewportPosition.Z + groundHeight;

            // transition
            if (BuilderMode == BuildMode.Terrain)
            {
                // Blends from the side camera's current Z toward the new height, with a weight of
                // frameTime * 5 (about 0.083 at 60 fps), and then keeps the result no lower than
                // the ground. The look-at height is blended the same way from the previous frame.
                height = MathUtil.Lerp(frameTime * 5.0f, m_cameraSide.Position.Z, height);
                if (height < groundHeight)
                {
                    height = groundHeight;
                }

                lookAt.Z = MathUtil.Lerp(frameTime * 5.0f, m_lastLookAtZ, lookAt.Z);
            }
            
            // Keeps the camera within the terrain's half-width on each axis, so it stays over the
            // map square.
            MathUtil.Clamp(ref viewportPosition, -Terrain.TERRAINHWIDTHF, Terrain.TERRAINHWIDTHF, out viewportPosition);
            viewportPosition.Z = MathUtil.Clamp(viewportPosition.Z, 11.0f, Terrain.MAXHEIGHT + distance);
           
            // Stored so the next terrain frame can blend from it.
            m_lastLookAtZ = lookAt.Z;
            viewportPosition.Z = height;

            m_cameraSide.Position = viewportPosition;
            m_cameraSide.LookAt(lookAt, Vector3.UnitZ);
        }

        /// <summary>
        /// Free-fly camera for prop mode. The focus moves along the full view direction, including
        /// vertically, and the side camera sits the zoom distance behind the focus, looking along
        /// that direction.
        /// </summary>
        void PropLook(float frameTime)
        {
            Vector2 padL = Game.Controller.AnalogL;
            Vector2 deltaL = Game.Controller.AnalogDeltaL;

            float r2x = padL.X * padL.X;
            float r2y = padL.Y * padL.Y;

            // moving
            float rateX = r2x * r2x * 50.0f * frameTime;
            float rateY = r2y * r2y * 50.0f * frameTime;

            m_mapMoveAccel.X = MathUtil.Clamp(m_mapMoveAccel.X + rateX, 10.0f, 250.0f * r2x);
            m_mapMoveAccel.Y = MathUtil.Clamp(m_mapMoveAccel.Y + rateY, 10.0f, 250.0f * r2y);

            // panning
            Vector2 padR = Game.Controller.MouseAnalogR * frameTime;

            m_pan += padR.X * (float)Math.PI;
            float tilt = m_tilt;
            float zchange = 0.0f;
            
            if (Game.Controller.Pressed(ButtonZoomSmoothStick))
            {
                // While the stick is held, vertical input raises or lowers the focus directly
                // instead of tilting.
                zchange += padR.Y;
            }
            else
            {
                // In free-look, tilt is an angle in radians, clamped between 1 and 179 degrees.
                // This differs from the 0.01..0.95 range used by CameraLook.
                tilt += padR.Y * (float)Math.PI;
                tilt = MathUtil.Clamp(tilt, FREELOOKMINTILT, FREELOOKMAXTILT);
                m_tilt = tilt;
            }

            //  create panned vector
            float cosTilt = (float)Math.Cos(tilt);
            float sinTilt = (float)Math.Sin(tilt);
            float sinPan = ((float)Math.Sin(m_pan));
            float cosPan = ((float)Math.Cos(m_pan));

            Vector3 forward3 = new Vector3(
                sinPan* sinTilt,
                cosPan* sinTilt,
                cosTilt);
            forward3.Normalize();

            // get left
            Vector3 left3 = new Vector3(-forward3.Y, forward3.X, 0.0f);
            left3.Normalize();

            // move by un-panned postwriion
            Vector3 newPos = m_mapPosition;
            // The signs are the reverse of MapMove's, so the same stick push moves the focus the
            // other way relative to the view.
            newPos -= left3 * (deltaL.X * m_mapMoveAccel.X);
            newPos -= forward3 * -(deltaL.Y * m_mapMoveAccel.Y);
            newPos.Z += zchange;
                    

            // Averaging the old and new positions halves every step, including the vertical one. A
            // push that would move 2 units moves the focus 1.
            newPos = (m_mapPosition + newPos) * 0.5f;            
            m_mapPosition = newPos;

            float distance = MaxZoom * m_zoom + 1.0f;            
            // The camera is placed distance units back along forward and looks one unit ahead. At
            // zoom 0.5 it sits 15.5 units behind the focus.
            newPos -= distance * forward3;           
                        
            m_cameraSide.Position = newPos;
            m_cameraSide.LookAt(forward3+newPos, Vector3.UnitZ);
        }

        void UpdatePropMode(RunTime runTime)
        {
            Vector3 pos = m_mapPosition;
            // The negated camera direction, with Z as up, becomes the rotation handed to the prop
            // builder along with the focus position.
            Vector3 rot = -m_cameraSide.Direction;

            // update tracks
            m_propBuilder.Update(
                runTime, pos, MathUtil.CreateRotation(ref rot, Vector3.UnitZ));

            // update gui            
            UpdatePropSelectedUI();

            // switch piece selected
            if (Game.Controller.UseButton(ButtonPropPrev, .2f) ||
                Game.Controller.UseButton(ButtonPropPrev, .15f) ||
                Game.Controller.UseButton(ButtonPropPrev, .1f) ||
                Game.Controller.UseButton(ButtonPropPrev, .05f) ||
                Game.Controller.UseButton(ButtonPropPrev, 0.01f) ||
                Game.Controller.UseButton(ButtonPropPrev, 0.0f))
            {
                Game.Controller.VibrateButtonUse();

                m_propBuilder.PreviousProp();
                Game.Controller.TimeHeld(ButtonPropPrev);
            }
            if (Game.Controller.UseButton(ButtonPropNext, .2f) ||
                Game.Controller.UseButton(ButtonPropNext, .15f) ||
                Game.Controller.UseButton(ButtonPropNext, .1f) ||
                Game.Controller.UseButton(ButtonPropNext, .05f) ||
                Game.Controller.UseButton(ButtonPropNext, 0.01f) ||
                Game.Controller.UseButton(ButtonPropNext, 0.0f))
            {
                Game.Controller.VibrateButtonUse();

                m_propBuilder.NextProp();
                Game.Controller.TimeHeld(ButtonPropNext);
            }

            // update intensity and scale
            bool heldStick = Game.Controller.Pressed(Button.AnalogL) || Game.Controller.Pressed(ButtonZoomSmoothStick);

            // fine adjust: up
            if (   (heldStick && Game.Controller.UseButton(ButtonPropRotateCW, .15f))
                || Game.Controller.Pressed(Button.MouseScrollUp))
            {
                Game.Controller.VibrateButtonUse();

                m_propBuilder.IntensityIncrement();
            }
            
            // fine adjust: down
            else if ( (heldStick && Game.Controller.UseButton(ButtonPropRotateCCW, .15f)) 
                    || Game.Controller.Pressed(Button.MouseScrollDown))
            {
                Game.Controller.VibrateButtonUse();

                m_propBuilder.IntensityDecrement();
            }

            // coarse adjust: up
            if (!heldStick)
            {
                if (Game.Controller.UseButton(ButtonPropRotateCW, .15f))
                {
                    Game.Controller.VibrateButtonUse();

                    m_propBuilder.SelectedProp.Spatial.Scale += new Vector3(1.0f);
                }
                
                // coarse adjust: down
                else if (Game.Controller.UseButton(ButtonPropRotateCCW, .15f))
                {
                    Game.Controller.VibrateButtonUse();

                    // A scale-down is refused when the result's squared length is 0.1 or less.
                    // (2,2,2) becomes (1,1,1), with 3 accepted, but (1,1,1) would become zero and
                    // is kept.
                    Vector3 value = m_propBuilder.SelectedProp.Spatial.Scale - new Vector3(1.0f);
                    if (value.LengthSquared() > 0.1f)
                    {
                        m_propBuilder.SelectedProp.Spatial.Scale=value;
                    }
                }
            }

            if (Game.Controller.UseButton(ButtonPropRotateCW, .15f))
            {
                Game.Controller.VibrateButtonUse();

                m_propBuilder.SelectedProp.Spatial.Scale += new Vector3(1.0f);
            }
            else if (Game.Controller.UseButton(ButtonPropRotateCCW, .15f))
            {
                Game.Controller.VibrateButtonUse();
                Vector3 value = m_propBuilder.SelectedProp.Spatial.Scale - new Vector3(1.0f);
                if (value.LengthSquared() > 0.1f)
                {
                    m_propBuilder.SelectedProp.Spatial.Scale = value;
                }
            }

            // delete or place track
            if (Game.Controller.UseButton(ButtonPropPlace, .5f)
                || Game.Controller.UseButton(Button.MouseLB, .1f))
            {
                // The selected prop is captured before PlaceProp, and this reference is then used
                // for the terrain lock and the dust effect.
                var track = m_propBuilder.SelectedProp;

                // create track
                bool created = m_propBuilder.PlaceProp();
                if (created == true)
                {
                    VibrateBuildAction();

                    // deform the terrain, update the zero terrain height
                    TerrainWorldUtility.PropLockAndColor(
                        m_world.Terrain,
                        m_world.TerrainGeometry,
                        track);

                    // Dust size is one tenth of the prop's radius, with a floor of 0.25. Radius 10
                    // gives 1.0, and radius 1 gives 0.25.
                    float scale = track.Bound.Radius * 0.1f;
                    if (scale < 0.25f)
                    {
                        scale = 0.25f;
                    }

                    // add particle
                    m_world.Particles.CreateParticle(
                        m_particleDust, track.Spatial, scale);
                }
                else
                {
                    Game.Controller.VibrateFailAction();
                }
            }
            else if (Game.Controller.UseButton(ButtonPropDelete, .1f)
                || Game.Controller.UseButton(Button.MouseRB, .1f))
            {
                VibrateDestroyAction();

                // check if deleted
                PropEntity track = m_propBuilder.DeleteClosestProp(ref m_mapPosition);
                if (track != null)
                {
                    TerrainWorldUtility.PropDeleteUnlock(
                        m_world.Terrain,
                        m_world.TerrainGeometry,
                        track);

                    // Explosion size is a tenth of the radius, floored at 0.25 and then halved
                    // past 1 and shifted up by 1. Radius 5 gives 0.5, radius 20 gives 2.0, and
                    // radius 40 gives 3.0.
                    float scale = track.Bound.Radius * 0.1f;
                    if (scale < 0.25f)
                    {
                        scale = 0.25f;
                    }
                    else if (scale > 1.0f)
                    {
                        scale = 1.0f + scale * 0.5f;
                    }
                    // add particle
                    m_world.Particles.CreateParticle(
                        m_particleExplosion, track.Spatial, scale);
                    m_world.Particles.CreateParticle(
                        m_particleExplosionDust, track.Spatial, scale);
                    m_world.Particles.CreateParticle(
                        m_particleExplosionConfetti, track.Spatial, scale);
                }
                else
                {
                    Game.Controller.VibrateFailAction();
                }
            }
            else if (Game.Controller.UseButton(ButtonPropUndo, .5f))
            {
                Game.Controller.VibrateButtonUse();

                // the undone prop's terrain lock is released as a delete releases it
                PropEntity undone = m_propBuilder.UndoPropPlacement();
                if (undone != null)
                {
                    TerrainWorldUtility.PropDeleteUnlock(m_world.Terrain, m_world.TerrainGeometry, undone);
                }
            }
            
            // The fill bar shows the builder's current fill percentage every prop frame.
            m_uiOverlay.UpdateFillBar( m_propBuilder.FillPercent() );
        }

        /// <summary>
        /// Pushes the selected prop's name, hint, intensity and X scale to the overlay, along with
        /// the selector pointer position. It runs once in the constructor and on every prop frame.
        /// </summary>
        void UpdatePropSelectedUI()
        {
            string msg, hint;
            m_propBuilder.GetPropData(out msg, out hint);
            m_uiOverlay.UpdatePropSelectedText(ref msg, ref hint, m_propBuilder.Intensity, m_propBuilder.SelectedProp.Spatial.Scale.X);

            // scroll selector precentage
            float position = m_propBuilder.PropSelectPosition();
            m_uiOverlay.UpdatePropSelectedPointer(position);
        }
        
        /// <summary>
        /// Handles sculpting, palette choice and painting at the focus. Every change sets
        /// updateMesh, so the terrain geometry around the focus is rebuilt once at the end rather
        /// than after each edit.
        /// </summary>
        void UpdateTerrainMode(float frameTime)
        {
            bool updateMesh = false;

            if (Game.Controller.Pressed(ButtonTerrainFlatten))
            {
                // On the frame the button goes down, only the target height is sampled. Later
                // repeats, gated at 0.1 seconds, pull the nearest group to that height.
                if (Game.Controller.Pushed(ButtonTerrainFlatten))
                {
                    VibrateDestroyAction();

                    // set the target height to the current mounds height
                    m_flattenHeight = m_world.Terrain.GetSmoothHeight(m_mapPosition.X, m_mapPosition.Y);
                }
                else if (Game.Controller.UseButton(ButtonTerrainFlatten, .1f))
                {
                    TerrainHeightAlterAnalysis(frameTime, ButtonTerrainFlatten);
                    VibrateDestroyAction();

                    m_world.Terrain.SetNearestGroupHeight(m_mapPosition.X, m_mapPosition.Y, m_flattenHeight, 0.5f, 0.0f);
                    updateMesh = true;


                    // particeffect
                    if (m_terrainParticleTimer > 0.2f)
                    {
                        m_terrainParticleTimer = 0.0f;
                    }
                }
            }
            else if (Game.Controller.Pressed(ButtonTerrainRaise))
            {
                if (Game.Controller.Pushed(ButtonTerrainRaise))
                {
                    VibrateBuildAction();
                }

                TerrainHeightAlterAnalysis(frameTime, ButtonTerrainRaise);
                VibrateBuildAction();

                // The height changes by frameTime * 20, which is 20 units per second, or about
                // 0.33 per frame at 60 fps. Lowering uses the same rate with the sign flipped.
                m_world.Terrain.AlterClosestHeight(m_mapPosition.X, m_mapPosition.Y, frameTime * 20.0f, 0.0f);
                
                updateMesh = true;

                // particle
                if (m_terrainParticleTimer > 0.2f)
                {
                    // create particle		
                    m_world.Particles.CreateParticle(
                        m_particleDust, m_mapPosition, new Quaternion(0.0f, 0.0f, 0.0f, 1.0f));
                    m_terrainParticleTimer = 0.0f;
                }
            }
            else if (Game.Controller.Pressed(ButtonTerrainLower))
            {
                if (Game.Controller.Pushed(ButtonTerrainLower))
                {
                    VibrateDestroyAction();
                }

                TerrainHeightAlterAnalysis(frameTime, ButtonTerrainLower);
                VibrateDestroyAction();

                m_world.Terrain.AlterClosestHeight(m_mapPosition.X, m_mapPosition.Y, -frameTime * 20.0f, 0.0f);

                updateMesh = true;

                // particeffect
                if (m_terrainParticleTimer > 0.2f)
                {
                    m_terrainParticleTimer = 0.0f;
                }
            }

            // palette control
            if (Game.Controller.UseButton(ButtonTerrainPaintPrev, .25f))
            {
                Game.Controller.VibrateButtonUse();

                // Palette cycles through the entries before MAX, wrapping at both ends.
                int current = (int)m_terrainPaletteSelect;
                --current;
                if (current < 0)
                {
                    current = (int)Terrain.TerrainPalette.MAX - 1;
                }

				Terrain.TerrainPalette selection = (Terrain.TerrainPalette)current;
				m_terrainPaletteSelect = selection;
				// update UI
				m_uiOverlay.UpdateTerrainPalette(selection);
            }
            else if (Game.Controller.UseButton(ButtonTerrainPaintNext, .25f))
            {
                Game.Controller.VibrateButtonUse();

                // Stepping forward wraps from MAX - 1 back to 0, mirroring the backward step
                // above.
                int current = (int)m_terrainPaletteSelect;
                ++current;
                if (current >= (int)Terrain.TerrainPalette.MAX)
                {
                    current = 0;
                }

				Terrain.TerrainPalette selection = (Terrain.TerrainPalette)current;
				m_terrainPaletteSelect = selection;
				// update UI
				m_uiOverlay.UpdateTerrainPalette(selection);
            }

            if (Game.Controller.Pressed(ButtonTerrainPaint))
            {
                TerrainColorAlterAnalysis(frameTime, m_terrainPaletteSelect);
                VibrateApplyAction(Game.Controller.TriggerR * 0.2f);

                // paint color
                const float maxRadius = 16.0f;
                // The brush radius rises with the square of the trigger. Half trigger gives 0.25 *
                // 16 = 4; full trigger gives 16.
                float radius = Game.Controller.TriggerR * Game.Controller.TriggerR * maxRadius;

                // Intensity scales with the trigger's delta (its press times the frame time) and
                // how far it is pressed.
                float intensity = Game.Controller.TriggerDeltaR * 4.0f;
                intensity *= Game.Controller.TriggerR;

                m_world.Terrain.PaintColor(
                    m_terrainPaletteSelect,
                    m_mapPosition.X, m_mapPosition.Y,
                    radius,
                    0,
                    intensity);

                updateMesh = true;

                // particeffect
                m_terrainCurrentCursor = m_terrainPaintBrush;
                // Uses the rock effect unless the palette is grass, dirt or snow.
                if (m_terrainParticleTimer > 0.1f)
                {
                    Handle<ParticleType> particle = m_particlePaintRock;
                    if(Terrain.TerrainPalette.Grass == m_terrainPaletteSelect)
                    {
                        particle = m_particlePaintGrass;
                    }
                    else if(Terrain.TerrainPalette.Dirt == m_terrainPaletteSelect)
                    {
                        particle = m_particlePaintDirt;
                    }
                    else if(Terrain.TerrainPalette.Snow == m_terrainPaletteSelect)
                    {
                        particle = m_particlePaintSnow;
                    }

                    // create particle	
                    m_world.Particles.CreateParticle(
                        particle, m_mapPosition, new Quaternion(0.0f, 0.0f, 0.0f, 1.0f));
                    m_terrainParticleTimer = 0.0f;
                }
            }
            else if (Game.Controller.Pressed(ButtonTerrainAutoPaint))
            {
                TerrainColorAlterAnalysis(frameTime, Terrain.TerrainPalette.MAX);
                VibrateApplyAction(Game.Controller.TriggerL * 0.2f);

                // paint color
                const float maxRadius = 16.0f;
                // Unlike the paint brush, the radius here rises linearly with the left trigger:
                // half trigger gives 8, full trigger gives 16.
                float radius = Game.Controller.TriggerL * maxRadius;
                
                m_world.Terrain.AutoColor(
                    m_mapPosition.X, m_mapPosition.Y,
                    radius,
                    0);

                updateMesh = true;

                // particeffect
                m_terrainCurrentCursor = m_terrainPaintBrush;
                if (m_terrainParticleTimer > 0.1f)
                {
                    
                    // create particle	
                    m_world.Particles.CreateParticle(
                        m_particlePaintAuto, m_mapPosition, new Quaternion(0.0f, 0.0f, 0.0f, 1.0f));
                    m_terrainParticleTimer = 0.0f;
                }

            }
            else
            {
                // The arrow cursor shows whenever neither paint trigger is held, so the brush
                // cursor only appears while painting.
                m_terrainCurrentCursor = m_terrainCursorArrow;
            }

            m_terrainParticleTimer += frameTime;

            // update edge mesh
            if (updateMesh)
            {
                // Rebuilds geometry around the focus only, and only on frames with an edit.
                m_world.TerrainGeometry.Update(m_world.Terrain, m_mapPosition);
            }

            // The active cursor follows the focus.
            m_terrainCurrentCursor.Spatial.Position = m_mapPosition;        
        }

        /// <summary>
        /// Counts how long a sculpt action has been held and wraps to zero after 2 seconds. It
        /// shares its counter with TerrainColorAlterAnalysis.
        /// </summary>
        void TerrainHeightAlterAnalysis(float frameTime, Button action)
        { 
            // time alter for sounds
            m_terrainActionSecondsAccumulation += frameTime;

            // decay
            if (m_terrainActionSecondsAccumulation > 2.0f)
            {
                m_terrainActionSecondsAccumulation = 0.0f;
            }     
        }

        /// <summary>
        /// Same as the height helper, but it wraps after 1 second.
        /// </summary>
        void TerrainColorAlterAnalysis(float frameTime, Terrain.TerrainPalette type)
        {
            m_terrainActionSecondsAccumulation += frameTime;
            if (m_terrainActionSecondsAccumulation > 1.0f)
            {
                m_terrainActionSecondsAccumulation = 0.0f;
            }
        }

        //
        //  RENDER
        //
        public override void Draw(Renderer renderer, RunTime runTime)
        {
            // The sun's shadow camera is fitted to the side camera even when the overhead view is
            // large.
            renderer.Push(m_sun, true);
            m_sun.UpdateShadowCamera(m_cameraSide);
            Camera shadowCamera = m_sun.ShadowCamera;
            
            // render shadow map
            renderer.SetShadowRenderTarget();
            // The shadow map is cleared to white, and only prop entities are drawn into it, so
            // terrain and water cast no shadow.
            renderer.ClearScreen(Color.White);
            renderer.Push(m_world.PropWorld.PropEntities, shadowCamera);
            renderer.FlushMeshesShadow();
            renderer.EndRenderTarget();

            Vector3 skyColorV3 = new Vector3(m_skyColor.X, m_skyColor.Y, m_skyColor.Z);
            Color skyColor = new Color(m_skyColor);
            // The full sky vector, alpha included, is scaled by 0.75 for ambient light, while fog
            // uses only its RGB part.
            renderer.AmbientLight = m_skyColor * 0.75f;
            renderer.FogColor = skyColorV3;
            renderer.DebugDisplay = true;

            // draw scene
            if (m_overMoveMode)
            {
                // The large view is drawn first and clears the screen. The small view is drawn
                // afterwards over its own rectangle.
                DrawOverhead(renderer, runTime, ref skyColor, true);
                DrawSide(renderer, runTime, ref skyColor, false);
                
            }
            else
            {
                DrawSide(renderer, runTime, ref skyColor, true);
                
                DrawOverhead(renderer, runTime, ref skyColor, false);
                                
                
            }    
            
            // Shared lighting and light passes are flushed once, after both views.
            renderer.FlushMeshLightShaderComplete();
            
            renderer.FlushLights();
            // Clearing depth lets the overlay draw on top of both views.
            renderer.ClearDepth();

            // render over lay
            m_uiOverlay.Draw(renderer, runTime);
        }

        /// <summary>
        /// As the large view, it renders into the post-process target and then composites. As the
        /// small view, it clears depth and paints m_eraserSprite at depth 1 in the clear colour,
        /// blanking its rectangle before drawing.
        /// </summary>
        void DrawSide(Renderer renderer, RunTime runTime,
            ref Color clearColor, bool postProcess)
        {
            // back half of view orb
            if (postProcess)
            {
                renderer.SetPostProcessTarget();
                renderer.ClearScreen(clearColor);
            }
            else
            {
                renderer.ClearDepth();
                // clear the view with a giant sprite in the clear colour
                m_eraserSprite.Tint = clearColor;
                m_eraserSprite.Depth = 1.0f;
                renderer.Push(m_eraserSprite);
                renderer.FlushSprites();
            }
            {
                // The true flag passed here is the opposite of DrawOverhead's false.
                renderer.FlushMeshSetup(m_cameraSide, true);

                // Fog reaches full distance at the side camera's far plane.
                renderer.FogDistance = m_cameraSide.Far;

                
                renderer.Push(m_world.PropWorld.PropEntities, m_cameraSide);
                // Shows the piece being placed in prop mode, or the arrow or brush in terrain
                // mode.
                switch (BuilderMode)
                {
                    case BuildMode.Prop:
                        renderer.Push(m_propBuilder.SelectedProp, m_cameraSide);
                        break;

                    case BuildMode.Terrain:
                        renderer.Push(m_terrainCurrentCursor, m_cameraSide);
                        break;
                }
                // Opaque props and the cursor are flushed first, then terrain, water and particle
                // meshes in a second flush.
                renderer.FlushMeshOpaque(runTime.FrameTime, m_cameraSide, 200, true);

                // water might be cheaper to drawn first.
                renderer.Push(m_world.TerrainGeometry.Meshes, m_cameraSide);
                renderer.Push(m_water, m_cameraSide);
                renderer.Push(m_world.ParticleGeo.Meshes, m_cameraSide);
                renderer.FlushMeshAll(runTime.FrameTime, m_cameraSide, 40, false);
            }
            if (postProcess)
            {
                renderer.EndRenderTarget();
                renderer.PostProcess();
            }
        }

        /// <summary>
        /// Draws straight to the screen with no post-process. It clears only when it is the large
        /// view. As the small view it draws over the side view without clearing here.
        /// </summary>
        void DrawOverhead(Renderer renderer, RunTime runTime,
            ref Color clearColor, bool clearScreen)
        {
            // draw directly to the screen
            if (clearScreen)
            {
                renderer.ClearScreen(clearColor);
            }

            renderer.FlushMeshSetup(m_cameraOver, false);
            // Fog distance is ten times the far plane, which is 8000 with FarDistance 800.
            renderer.FogDistance = m_cameraOver.Far * 10.0f;
            renderer.Push(m_world.PropWorld.PropEntities, m_cameraOver);
            switch (BuilderMode)
            {
                case BuildMode.Prop:
                    renderer.Push(m_propBuilder.SelectedProp, m_cameraOver);
                    break;

                case BuildMode.Terrain:
                    renderer.Push(m_terrainCurrentCursor, m_cameraOver);
                    break;
            }
            // As in DrawSide, props and the cursor are flushed before terrain, water and
            // particles.
            renderer.FlushMeshOpaque(runTime.FrameTime, m_cameraOver, 100, false);

            // water might be cheaper to drawn first.
            renderer.Push(m_world.TerrainGeometry.Meshes, m_cameraOver);
            renderer.Push(m_water, m_cameraOver);
            renderer.Push(m_world.ParticleGeo.Meshes, m_cameraOver);
            renderer.FlushMeshAll(runTime.FrameTime, m_cameraOver, 40, false);
        }

    }
}
