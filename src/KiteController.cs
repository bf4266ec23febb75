/*
 * Steers and flies a kite each frame: Update first finds the nearest mooring in range, then runs
 * fixed 1/60-second steps. Each step applies stick and button input to the kite's three rotation
 * parts and its anchor state, then folds wind, tether, flap thrust, friction, lift and ground
 * contact into its velocity and position. After the steps, Update picks the kite's face prop and
 * drives its particle emitter. During the steps the Flapping property still holds the previous
 * frame's flap state, because Update stores the new state only after its loop.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace ProjectB
{
    public class KiteController
    {
        /// <summary>
        /// Form friction weights: side friction blends from FormFrictionForward up to
        /// FormFrictionFace as the kite's forward axis lines up with the air force, and
        /// FormFrictionSide scales the final friction force by the squared wind speed.
        /// </summary>
        const float FormFrictionFace = 1.5f;
        const float FormFrictionForward = 0.05f;
        const float FormFrictionSide = 0.1f;

        /// <summary>
        /// Anchors are searched within MaxStartAnchorDistance; the tether length is held between
        /// MinAnchorDistance and MaxAnchorDistance when attaching, reeling, or paying out line
        /// while flapping.
        /// </summary>
        const float MaxStartAnchorDistance = 10.0f;
        const float MinAnchorDistance = 1.0f;
        public const float MaxAnchorDistance = 15.0f;

        /// <summary>
        /// Fixed simulation step; TimeSinceUpdate carries the unspent remainder of frame time into
        /// the next Update.
        /// </summary>
        private const float UpdateDelta = (1.0f / 60.0f);
        private float TimeSinceUpdate;

        /// <summary>
        /// Holds the previous Update's flap state while the steps run, since Update assigns it only
        /// after its loop; UpdateControls and UpdateMooringPhysics read it.
        /// </summary>
        public bool Flapping
        {
            get;
            set;
        }

        /// <summary>
        /// Phase in [0, 1] of the triangle wave that scales the mooring wind; it advances 0.2 per
        /// second and wraps to 0, so one cycle lasts five seconds.
        /// </summary>
        private float m_mooringWindSine;

        public KiteController()
        {
            Flapping = false;
            m_mooringWindSine = 0.0f;
        }

        /// <summary>
        /// The order matters: the steps read AnchorInRange set by GetInRangeMoorings, and the face
        /// and particle choice after the loop read the Taut state the last step left.
        /// </summary>
        public void Update(GameManager game,
            Kite kite,
            RunTime runTime)
        {
            // The scale is reset every frame, flattening the kite almost to zero depth.
            kite.Entity.Spatial.Scale = new Vector3(0.5f, 0.5f, 0.0001f);

            GetInRangeMoorings(game, kite);

            // The current anchor is tinted opaque grey before the steps; if a step switches
            // anchors, the old one keeps this tint and the new one gets the lighter translucent
            // tint below, otherwise that later tint replaces this one.
            if(kite.Anchored == true)
            {
                game.Scenarios.World.Moorings.Anchors[kite.AnchorIndex].PropEnt.Tint = 
                    new Vector4(0.5f, 0.5f, 0.5f, 1.0f);
            }

            // Either the A button or the left mouse button counts as flapping; the value is
            // sampled once and used for every step of this frame.
            bool flapping = (game.Controller.Pressed(Button.A) || game.Controller.Pressed(Button.MouseLB));
            float waggleFactor = 0.0f;

            // Fixed-step accumulator: with no leftover and a 0.035 s frame, two 1/60 s steps run
            // and about 0.0017 s carries over; a short frame may run no step at all.
            float updateAccum = TimeSinceUpdate + runTime.FrameTime;

            while (updateAccum > UpdateDelta)
            {
                updateAccum -= UpdateDelta;
                RunTime updateRun = runTime;
                updateRun.FrameTime = UpdateDelta;

                // Controls run before physics in each step, so rotation and anchor changes take
                // effect in the same step; waggleFactor feeds the flap thrust.
                UpdateControls(game, kite, flapping, updateRun, out waggleFactor);

                UpdatePhysics(game.Scenarios.World, kite, updateRun, waggleFactor, flapping);

            }

            if (kite.Anchored == true)
            {
                game.Scenarios.World.Moorings.Anchors[kite.AnchorIndex].PropEnt.Tint =
                    new Vector4(0.7f, 0.7f, 0.7f, 0.5f);
            }

            TimeSinceUpdate = updateAccum;

            Flapping = flapping;

            // Face choice: happy by default; straining when flapping on a taut line, or flapping
            // slack at a speed below about 1.41 (squared 2); when slack and not flapping, bored
            // below speed 0.5, surprised below speed 1 or when falling faster than 5 units per
            // second.
            kite.Entity.Prop = Kite.KiteHappy;

            if (kite.Taut == true)
            {
                if(flapping == true)
                {
                    kite.Entity.Prop = Kite.KiteStraining;
                }

                // Particle intensity follows the kite's velocity percent, clamped to 0.25..1 when
                // taut and to 0.5..1 when flapping slack; a slack kite that is not flapping gets
                // no emitter update.
                float partVelPerc = MathUtil.Clamp(kite.VelocityPercent, 0.25f, 1.0f);
                game.Scenarios.World.Particles.UpdateEmitter(
                        runTime.FrameTime,
                        kite.Entity,
                        new Vector4(partVelPerc)
                        );
            }
            else
            {
                if (flapping == true)
                {
                    if(kite.Velocity.LengthSquared() < 2.0f)
                    {
                        kite.Entity.Prop = Kite.KiteStraining;
                    }
                    float partVelPerc = MathUtil.Clamp(kite.VelocityPercent, 0.5f, 1.0f);
                    game.Scenarios.World.Particles.UpdateEmitter(
                            runTime.FrameTime,
                            kite.Entity,
                            new Vector4(partVelPerc)
                            );
                }
                else if(kite.Velocity.LengthSquared() < 0.25f)
                {
                    kite.Entity.Prop = Kite.KiteBored;
                }
                else if (kite.Velocity.LengthSquared() < 1.0f || kite.Velocity.Z < - 5.0f)
                {
                    kite.Entity.Prop = Kite.KiteSurprised;
                }
            }
        }

        /// <summary>
        /// Queries the moorings for the closest anchor within 10 units of the kite, passing the
        /// current anchor index, or -1 when unanchored, and records whether one was found along
        /// with its index and distance. On a miss only AnchorInRange is cleared.
        /// </summary>
        public void GetInRangeMoorings(GameManager game,
            Kite kite)
        {
            float distance = 0.0f;

            int index;

            int prevAnchor = -1;

            if (kite.Anchored == true)
            {
                prevAnchor = kite.AnchorIndex;
            }

            bool anchorFound = game.Scenarios.World.Moorings.GetClosestAnchor(
                    MaxStartAnchorDistance,
                    kite.Entity.Spatial.Position,
                    prevAnchor,
                    out distance,
                    out index
                );

            if (anchorFound == true)
            {
                kite.AnchorInRange = true;
                kite.AnchorInRangeIndex = index;
                kite.AnchorInRangeDistance = distance;
            }
            else
            {
                kite.AnchorInRange = false;
            }
        }

        public void UpdateControls(GameManager game,
            Kite kite,
            bool flapping,
            RunTime runTime,
            out float waggleFactor
            )
        {
            // All rates below are per second, multiplied by the fixed step.
            float updateDelta = runTime.FrameTime;

            waggleFactor = 0.0f;
            Vector2 mouseLeft = game.Controller.MouseAnalogL;
            // While flapping, yaw eases toward mouseX * 1.5 radians at a rate scaled by the
            // stick's X size and then relaxes to identity. Roll accumulates: a full sideways push
            // gives about -0.039 radians per step (-0.025 * pi/2), roughly -2.4 radians per
            // second.
            if (flapping == true)
            {
                float magX = mouseLeft.X;
                if(magX < 0) { magX = -magX; }
                Quaternion rotateY = Quaternion.CreateFromAxisAngle(Vector3.UnitY, mouseLeft.X * 1.5f);
                rotateY = Quaternion.Lerp(kite.RotY, rotateY, updateDelta * 1.5f * magX);

                kite.RotY = Quaternion.Lerp(rotateY, Quaternion.Identity, updateDelta);
                float inclination = -mouseLeft.X * updateDelta * 1.5f;
                Quaternion rotateZ = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, inclination * MathHelper.PiOver2);
                kite.RotZ = Quaternion.Multiply(kite.RotZ, rotateZ);

                float magY = mouseLeft.Y;
                if(magY < 0.0f) { magY = -magY; }
                waggleFactor = MathUtil.Saturate(magY + magX);

                // Pitch targets up to 0.9 * pi/2 (81 degrees) against the stick's Y and drifts
                // slowly back to level at 0.2 per second.
                Quaternion rotateX = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -mouseLeft.Y * MathHelper.PiOver2 * 0.9f);
                rotateX = Quaternion.Lerp(kite.RotX, rotateX, updateDelta * 1.5f * magY);
                kite.RotX = Quaternion.Lerp(rotateX, Quaternion.Identity, updateDelta * 0.2f);

                // The orientation is rebuilt from its three parts as RotZ times (RotX times RotY),
                // so each part can be eased on its own.
                Quaternion rotate = Quaternion.Multiply(kite.RotX, kite.RotY);
                rotate = Quaternion.Multiply(kite.RotZ, rotate);
                kite.Entity.Spatial.Rotation = rotate;

            }
            else
            {
                // Without flapping, a total stick deflection below 0.01 leaves the rotation parts
                // unchanged. Otherwise pitch eases toward the stick target at twice the flapping
                // rate, yaw eases toward mouseX * 1.5 radians, and roll accumulates.
                float magY = mouseLeft.Y;
                if (magY < 0) { magY = -magY; }

                float magX = mouseLeft.X;
                if (magX < 0) { magX = -magX; }

                waggleFactor = MathUtil.Saturate(magY + magX);

                if (magY + magX> 0.01f)
                {

                    Quaternion rotateX = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -mouseLeft.Y * MathHelper.PiOver2 * 0.9f);
                    kite.RotX = Quaternion.Lerp(kite.RotX, rotateX, updateDelta * 1.5f * magY * 2.0f);
                    kite.RotY = Quaternion.Lerp(kite.RotY, Quaternion.Identity, updateDelta * 4.0f);

                    float inclination = -mouseLeft.X * updateDelta;
                    // Each shoulder button adds or removes one step's worth of inclination, which
                    // is tripled below: holding the left shoulder alone rolls 0.05 radians per
                    // step, 3 radians per second.
                    if(game.Controller.Pressed(Button.ShoulderL) == true)
                    {
                        inclination += updateDelta;
                    }

                    if(game.Controller.Pressed(Button.ShoulderR) == true)
                    {
                        inclination -= updateDelta;
                    }

                    Quaternion rotateZ = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, inclination * 1.5f * 2.0f);
                    kite.RotZ = Quaternion.Multiply(kite.RotZ, rotateZ);

                    Quaternion rotateY = Quaternion.CreateFromAxisAngle(Vector3.UnitY, mouseLeft.X * 1.5f );
                    kite.RotY = Quaternion.Lerp(kite.RotY, rotateY, updateDelta * 4.0f );
                }
                Quaternion rotate = Quaternion.Multiply(kite.RotX, kite.RotY);
                rotate = Quaternion.Multiply(kite.RotZ, rotate);
                kite.Entity.Spatial.Rotation = rotate;
            }

            // waggleFactor is the saturated sum of both stick axes, so after halving it lies in
            // [0, 0.5].
            waggleFactor *= 0.5f;

            // While anchored, a click moves the tether to another anchor in range, with its
            // distance kept no shorter than MinAnchorDistance and the in-range search refreshed,
            // or releases the kite when none is in range.
            if (kite.Anchored == true)
            {

                //Detach anchor
                if (game.Controller.UseButtonClick(Button.B, 0.05f, true) == true ||
                    game.Controller.UseButtonClick(Button.MouseRB, 0.05f, true) == true ||
                    game.Controller.UseButtonClick(Button.X, 0.05f, true) == true)
                {
                    if (kite.AnchorInRange == true)
                    {
                        kite.Anchored = true;
                        kite.AnchorIndex = kite.AnchorInRangeIndex;

                        float anchorInRangeDistance = kite.AnchorInRangeDistance;

                        if (anchorInRangeDistance < MinAnchorDistance)
                        {
                            anchorInRangeDistance = MinAnchorDistance;
                        }

                        kite.AnchorDistance = anchorInRangeDistance;

                        kite.Taut = false;
                        GetInRangeMoorings(game, kite);
                    }
                    else
                    {
                        kite.Taut = false;
                        kite.Anchored = false;
                    }
                }
                // Reeling uses the previous frame's flap state. Reel speed scales with line length
                // but never drops below half: at length 13 with full stick for one 1/60 step,
                // reelFactor is 0.8 and the line grows by 8 * 0.8 / 60, about 0.107. The result is
                // clamped to 1..15.
                if(Flapping == false)
                {
                    float scrAddDist = mouseLeft.Y * updateDelta;

                    float reelFactor = (kite.AnchorDistance - MinAnchorDistance) / MaxAnchorDistance;

                    if (reelFactor < 0.5f)
                    {
                        reelFactor = 0.5f;
                    }

                    float anchorLen = kite.AnchorDistance + 8.0f * scrAddDist * reelFactor;

                    if (anchorLen < MinAnchorDistance)
                    {
                        anchorLen = MinAnchorDistance;
                    }
                    else if (anchorLen > MaxAnchorDistance)
                    {
                        anchorLen = MaxAnchorDistance;
                    }

                    kite.AnchorDistance = anchorLen;
                }
            }
            else //Attach anchor
            {
                // Attaching takes the anchor found by GetInRangeMoorings. A kite closer than
                // MinAnchorDistance starts with a one-unit line, and the search reruns at once,
                // now passing the new anchor's index.
                if (game.Controller.UseButtonClick(Button.B, 0.01f, true) == true ||
                    game.Controller.UseButtonClick(Button.MouseRB, 0.01f, true) == true
                    )
                {
                    if (kite.AnchorInRange == true)
                    {
                        kite.Anchored = true;
                        kite.AnchorIndex = kite.AnchorInRangeIndex;

                        float anchorInRangeDistance = kite.AnchorInRangeDistance;

                        if (anchorInRangeDistance < MinAnchorDistance)
                        {
                            anchorInRangeDistance = MinAnchorDistance;
                        }

                        kite.AnchorDistance = anchorInRangeDistance;

                        GetInRangeMoorings(game, kite);
                    }
                }


            }
        }

        //Returns mooring wind
        public void UpdateMooringPhysics(World world,
            Kite kite,
            out Vector3 wind,
            float frameTime)
        {
            // Taut is recomputed each step; it stays false when the kite has no velocity or when
            // the button was held in the previous frame.
            bool taut = false;

            //Constrain to mooring
            Vector3 anchorPos = world.Moorings.Anchors[kite.AnchorIndex].Position;
            Vector3 kitePos = kite.Entity.Spatial.Position;

            // Offset from the anchor to the kite; its squared length is tested against the squared
            // tether length to tell whether the line is fully out.
            Vector3 dist = kitePos - anchorPos;

            Vector3 norm = dist;
            float distLenSq = norm.LengthSquared();

            // The squared distance is compared against the squared line length further down.
            // Normalizing a zero offset would give a non-number direction.
            norm.Normalize();

            wind = Vector3.Zero;

            //Push sideways from wind
            Vector3 vel = kite.Velocity;

            if (vel.LengthSquared() > 0)
            {
                Vector3 velNorm = vel;
                velNorm.Normalize();

                // The line goes taut only while the button is released.
                bool notFlapping = !Flapping;

                //Determine taut angle
                Vector3 cross;
                Vector3.Cross(ref norm, ref velNorm, out cross);

                // On the first taut step, the sign of the cross product's Z records which way the
                // kite winds around the anchor. Pitch is then reset to identity for clockwise, or
                // flipped by pi for counterclockwise.
                if (kite.Taut == false && notFlapping != false)
                {
                    taut = true;
                    bool clockWise = (cross.Z < 0.0f);
                    kite.TautCW = clockWise;

                    if (clockWise == true)
                    {
                        kite.RotX = Quaternion.Identity;
                    }
                    else
                    {
                        kite.RotX = Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.Pi);
                    }
                }
                else if (notFlapping == true)
                {
                    taut = true;
                }

                //Roll around anchor
                //rotate 90 degrees
                Vector3.Cross(ref cross, ref norm, out cross);
                cross.Normalize();

                // axis is the line direction with its component along the mooring's up vector
                // removed, so lerping toward it pulls the kite down toward the anchor's plane.
                Vector3 mooringUp = world.Moorings.Anchors[kite.AnchorIndex].Up;

                Vector3 axis;
                Vector3.Cross(ref mooringUp, ref norm, out axis);
                Vector3.Cross(ref axis, ref mooringUp, out axis);
                axis.Normalize();

                // Triangle wave: the phase maps to |2(p - 0.5)| and then to 0.5..1, so phase 0.25
                // gives 0.75 and phase 0.5 gives 0.5. The phase advances only on steps where the
                // anchored kite is moving.
                float windSine = m_mooringWindSine;
                windSine = windSine + frameTime * 0.2f;
                if(windSine > 1.0f)
                {
                    windSine = 0.0f;
                }

                m_mooringWindSine = windSine;

                windSine = (windSine - 0.5f) * 2.0f;
                if(windSine < 0.0f)
                {
                    windSine = -windSine;
                }

                windSine = windSine * 0.5f + 0.5f;
                
                // A flapping kite on a line gets a straight upward push of 10. Otherwise the wind
                // blows outward along the line, with its Z made non-negative, at 15 to 30 units
                // depending on the wave.
                if(Flapping == true)
                {
                    wind.Z = 10.0f;
                }
                else
                {
                    Vector3 mooringWind = norm;
                    if(mooringWind.Z < 0)
                    {
                        mooringWind.Z = -mooringWind.Z;
                    }
                    wind = mooringWind * 30.0f * windSine;
                }


                // The target direction moves one step's fraction toward the flattened axis. The
                // kite is pulled to the line's end only when its velocity points outward along
                // that direction and the line is fully out; a flapping kite then pays out line at
                // 3 units per second, up to MaxAnchorDistance.
                Vector3 newDist = Vector3.Lerp (norm, axis, frameTime);
                newDist.Normalize();

                if (Vector3.Dot(newDist, velNorm) > 0 && distLenSq >= kite.AnchorDistance * kite.AnchorDistance)
                {
                    if(Flapping == true)
                    {
                        float anchorLen = kite.AnchorDistance;
                        anchorLen = anchorLen + (frameTime * MaxAnchorDistance * 0.2f);
                        if(anchorLen > MaxAnchorDistance)
                        {
                            anchorLen = MaxAnchorDistance;
                        }
                        kite.AnchorDistance = anchorLen;
                    }


                    Vector3 anchorDestination = newDist * kite.AnchorDistance + anchorPos;
                    // Each step the position eases a sixth of the way (10 * 1/60) toward the point
                    // at tether length, rather than snapping to it.
                    kitePos = Vector3.Lerp(kitePos, anchorDestination, frameTime * 10.0f);
                    kite.Entity.Spatial.Position = kitePos;
                }
            }
            kite.Taut = taut;
        }

        public void UpdatePhysics(World world,
            Kite kite,
            RunTime runTime,
            float waggleFactor,
            bool flapping)
        {
            float updateDelta = runTime.FrameTime;

            //Constrain to mooring
            Vector3 mooringWind = Vector3.Zero;

            // An unanchored kite is never taut; an anchored one has its tether constraint and
            // mooring wind applied before the free-flight forces below.
            if (kite.Anchored == false)
            {
                kite.Taut = false;
            }
            else
            {
                UpdateMooringPhysics(world, kite, out mooringWind, updateDelta);
            }

            Vector3 kitePos = kite.Entity.Spatial.Position;

            // The kite's local +Z and +Y axes in world space, used as its forward and up faces for
            // thrust and friction.
            Vector3 posForward = Vector3.Transform(Vector3.UnitZ, kite.Entity.Spatial.Rotation);
            Vector3 posUp = Vector3.Transform(Vector3.UnitY, kite.Entity.Spatial.Rotation);
            Vector3 velNorm = kite.Velocity;

            if (kite.Velocity.LengthSquared() > 0)
            {
                velNorm.Normalize();
            }

            float groundHeight = 0.0f;
            Vector3 terrainNormal = Vector3.UnitZ;

            // Heights under 10 are raised to 10 and keep a flat +Z normal. Elsewhere the ground
            // 0.5 units ahead along the velocity is also sampled and the higher height wins, with
            // the normal taken at that look-ahead point. The final height carries 0.1 of
            // clearance.
            groundHeight = world.Terrain.GetSmoothHeight(kitePos);
            if (groundHeight < 10.0f)
            {
                groundHeight = 10.0f;
            }
            else
            {
                Vector3 lookAheadPos = kitePos + (velNorm * 0.5f);
                float lookAheadGroundHeight = world.Terrain.GetSmoothHeight(lookAheadPos);
                if (lookAheadGroundHeight > groundHeight)
                {
                    groundHeight = lookAheadGroundHeight;
                }

                terrainNormal = world.Terrain.GetSmoothNormal(lookAheadPos);
            }

            groundHeight += 0.1f;


            // A taut line halves velocity drag; accelPower is the net air force: wind plus mooring
            // wind minus the dragged velocity.
            float drag = 1.0f;
            if (kite.Taut == true)
            {
                drag = 0.5f;
            }

            float kiteHeight = kitePos.Z - groundHeight;

            Vector3 windVelocity = world.Wind.GetWindVelocity(kitePos);
            Vector3 accelPower = windVelocity + mooringWind - kite.Velocity * drag;

            //If flapping
            if (flapping == true)
            {
                // Free-flight flap thrust fades with height and slope. With MaxHeight 20 at height
                // 15 on flat ground the factor is 0.25; on a slope whose normal has Z 0.8 it
                // becomes 0.25 * 0.8^4, about 0.10, and the 0.1 floor then applies. Anchored kites
                // get full thrust.
                float maxHeight = kite.MaxHeight;
                float flapPowerFactor = 1.0f;
                if (kite.Anchored == false)
                {
                    float flapDotFactor = Vector3.Dot(terrainNormal, Vector3.UnitZ);
                    if(flapDotFactor < 0.0f) { flapDotFactor = 0.0f; }

                    flapDotFactor *= flapDotFactor;
                    flapDotFactor *= flapDotFactor;

                    flapPowerFactor = (maxHeight - kiteHeight) / maxHeight;
                    flapPowerFactor = flapPowerFactor * flapDotFactor;

                    if(flapPowerFactor < 0.1f)
                    {
                        flapPowerFactor = 0.1f;
                    }
                }

                // Thrust along the kite's up axis reaches MaxVelocity times up to 1.75 at full
                // waggle. The velocity direction also swings toward up at 5 per second while its
                // speed is kept.
                accelPower += posUp * kite.MaxVelocity * (1.0f + waggleFactor * 1.5f) * flapPowerFactor;

                //Adjust direction to where its pointed

                velNorm = Vector3.Lerp(velNorm, posUp, updateDelta * 5.0f);
                if(velNorm.LengthSquared() > 0.0f)
                {
                    velNorm.Normalize();
                    kite.Velocity = velNorm * kite.Velocity.Length();
                }
            }
            else
            {
                //Rotate towards Eye Line
                Vector3 eyeLine = accelPower;
                // Without flapping, the kite slowly rolls and pitches to face the net air force; a
                // free kite whose force points along its velocity uses the reversed force. These
                // rotations ease at 0.5 per second, and yaw relaxes to identity.
                if (eyeLine.LengthSquared() > 0.1f)
                {
                    eyeLine.Normalize();

                    if (Vector3.Dot(eyeLine, velNorm) > 0 && kite.Anchored == false)
                    {
                        eyeLine = -eyeLine;
                    }

                    Vector3 eyeZ = -eyeLine; eyeZ.Z = 0;
                    if (eyeZ.LengthSquared() > 0.0f)
                    {
                        eyeZ.Normalize();
                        Quaternion rotateZ = MathUtil.CreateRotation(ref eyeZ, Vector3.UnitZ);

                        kite.RotZ = Quaternion.Lerp(kite.RotZ, rotateZ, updateDelta * 0.5f);
                    }

                    // The pitch target keeps only the force's Z with a fixed Y of 0.5, so sideways
                    // force does not affect it.
                    Vector3 eyeX = eyeLine; eyeX.Y = 0.5f; eyeX.X = 0;
                    if (eyeX.LengthSquared() > 0.0f)
                    {
                        eyeX.Normalize();

                        Quaternion rotateX = MathUtil.CreateRotation(ref eyeX, Vector3.UnitZ);

                        kite.RotX = Quaternion.Lerp(kite.RotX, rotateX, updateDelta * 0.5f);
                    }

                    kite.RotY = Quaternion.Lerp(kite.RotY, Quaternion.Identity, updateDelta);
                }
            }

            // Acceleration was set at the end of the previous step, in the ground or lift branch
            // below, so this applies last step's vertical acceleration.
            kite.Velocity = kite.Velocity + kite.Acceleration * updateDelta;


            // This adds extra drag and wind

            float windSpeed = accelPower.Length();

            //Modify drag based on speed
            if (windSpeed > 0)
            {
                //----------------------
                //  Calculate Friction
                //----------------------

                //Friction static in X and Y based on altitude
                float upForwardPower = 0.0f;
                float downForwardPower = 0.0f;

                // Ground effect acts only between 0 and 5 units above the ground. posDotTerrain
                // maps |forward . normal| into 0.5..1. When not flapping, upFriction is 1 -
                // smoothstep(h/4) below 4 units, so at height 2 it is 0.5; when flapping it
                // applies only below 1 unit.
                if (kiteHeight > 0.0f && kiteHeight < 5.0f)
                {
                    float posDotTerrain = Vector3.Dot(posForward, terrainNormal);
                    if (posDotTerrain < 0) { posDotTerrain = -posDotTerrain; }

                    posDotTerrain = (posDotTerrain + 1.0f) * 0.5f;

                    float upFriction = 0.0f;
                    if (flapping == true)
                    {
                        if (kiteHeight < 1.0f)
                        {
                            upFriction = kiteHeight;
                            upFriction = 1.0f - MathHelper.SmoothStep(0.0f, 1.0f, upFriction);
                        }
                    }
                    else if (kiteHeight < 4.0f)
                    {
                        upFriction = kiteHeight * 0.25f;
                        upFriction = 1.0f - MathHelper.SmoothStep(0.0f, 1.0f, upFriction);
                    }

                    downForwardPower = upFriction * posDotTerrain;
                    // downPowerDot is positive when the velocity heads into the terrain and
                    // shrinks linearly to zero at a height of 5 units.
                    float downPowerDot = (1.0f - kiteHeight * 0.2f) * -(Vector3.Dot(velNorm, terrainNormal));

                    upForwardPower = downPowerDot * posDotTerrain;
                }

                Vector3 accelNormal = accelPower;

                // Don't normalize zero length vector.
                if (accelNormal.LengthSquared() > 0f)
                    accelNormal.Normalize();

                float forwardDot = Vector3.Dot(posForward, accelNormal);

                // The signs record which side of the kite the air hits: a hit from below pushes
                // with -1, or -0.5 on a taut line, and a hit from above pushes with 1.25.
                bool forwardNeg = forwardDot < 0.0f;

                float forwardDotNonNeg = forwardDot;
                float wayForward = 1.0f;

                if (forwardNeg == true)
                {
                    wayForward = -1;
                    forwardDotNonNeg = -forwardDotNonNeg;
                }

                float upwardDot = Vector3.Dot(posUp, accelNormal);

                float upDotNonNegative = upwardDot;

                bool upNeg = upDotNonNegative < 0.0;
                float wayUp = 1.0f;
                if (upNeg == true)
                {
                    wayUp = -1.0f;
                    upDotNonNegative = -upDotNonNegative;
                    if (kite.Taut == true)
                    {
                        wayUp = -0.5f;
                    }
                }
                else
                {
                    wayUp = 1.25f;
                }

                // MathUtil.Lerp takes the blend factor first, as in the acceleration update below.
                float forwardFriction = MathUtil.Lerp(upDotNonNegative, 0.0f, FormFrictionForward);
                // Following that order, side friction is 0.05 when the air runs along the kite's
                // face and 1.5 when it hits the face head-on; forward friction grows from 0 to
                // 0.05 with up alignment.
                float sideFriction = MathUtil.Lerp(forwardDotNonNeg, FormFrictionForward, FormFrictionFace);

                Vector3 friction = posForward * sideFriction * wayForward;
                friction = friction + posUp * forwardFriction * wayUp;

                Vector3 levelFriction = terrainNormal;
                levelFriction.Normalize();

                friction = friction + levelFriction * upForwardPower;

                // Friction grows with the square of the net air speed: at windSpeed 10 it is
                // friction * 100 * 0.1, ten times the friction vector, before step scaling.
                Vector3 externalForce = friction * windSpeed * windSpeed * FormFrictionSide;
                kite.Velocity += externalForce * updateDelta;

                //Rotate into horizontal plane
                if (kite.Taut == false)
                {
                    // Near the ground, a slack kite's velocity is bent into the terrain plane: (n
                    // x v) x n is v minus its normal part, blended by step * downForwardPower with
                    // the speed kept.
                    velNorm = kite.Velocity;
                    if (velNorm.LengthSquared() > 0.0f)
                    {
                        velNorm.Normalize();

                        if (downForwardPower > 0)
                        {
                            Vector3 vertVel = Vector3.Cross(terrainNormal, velNorm);
                            vertVel = Vector3.Cross(vertVel, terrainNormal);
                            if (vertVel.LengthSquared() > 0.0f)
                            {
                                vertVel.Normalize();
                                Vector3 newVel = Vector3.Lerp(velNorm, vertVel, updateDelta * downForwardPower);
                                newVel.Normalize();
                                kite.Velocity = newVel * kite.Velocity.Length();
                            }
                        }

                        // Velocity then drifts toward the wind at a rate equal to the wind speed,
                        // cut to a tenth while flapping and capped at 10: a 5-unit wind without
                        // flapping blends about 0.083 per step.
                        float storedWindLength = windVelocity.Length();

                        if (storedWindLength > 0.01f)
                        {
                            if (flapping == true)
                            {
                                storedWindLength *= 0.1f;
                            }

                            if(storedWindLength > 10.0f)
                            {
                                storedWindLength = 10.0f;
                            }

                            kite.Velocity = Vector3.Lerp(kite.Velocity, windVelocity, updateDelta * storedWindLength);
                        }
                    }
                }
            }

            // Finaly velocit capping

            if (kite.Velocity.LengthSquared() > kite.MaxVelocity * kite.MaxVelocity)
            {
                // Speeds above MaxVelocity are rescaled along the same direction, with the pre-cap
                // speed first limited to 1.5 times MaxVelocity.
                float prevVelocity = kite.Velocity.Length();
                if(prevVelocity > kite.MaxVelocity * 1.5f)
                {
                    prevVelocity = kite.MaxVelocity * 1.5f;
                }

                kite.Velocity.Normalize();
                kite.Velocity *= MathUtil.Clamp(updateDelta * 4.0f, prevVelocity, kite.MaxVelocity);
            }

            kitePos += kite.Velocity * updateDelta;

            // Ground contact: a kite below groundHeight is pushed out along the terrain normal by
            // its depth. When its velocity's alignment with the normal is under 0.5, speed falls
            // by (1 - 2 * alignment) per second, applied only while the speed stays positive.
            kiteHeight = kitePos.Z - groundHeight;
            if (kiteHeight < 0.0f)
            {
                float clampHeight = -kiteHeight;
                Vector3 kitePosAdjustment = terrainNormal * clampHeight;

                kitePos = kitePos + kitePosAdjustment;

                //Angle a bit downwards
                float velY = Vector3.Dot(kite.Velocity, terrainNormal) * 2.0f - 1.0f;
                if (velY < 0.0f)
                {
                    float speedChange = velY * updateDelta;

                    float speed = kite.Velocity.Length();
                    if (speed > -speedChange && speed > 0.001f)
                    {
                        speed += speedChange;

                        kite.Velocity.Normalize();
                        kite.Velocity *= speed;
                    }
                }
                // Grounded kites get a small upward acceleration of 0.1 for the next step.
                kite.Acceleration.Z = 0.1f;
            }
            else
            {
                // Lift: windAlignmentZ is 0 when the kite's up axis points straight up or down,
                // and 1 when it is horizontal. Using the larger of net air speed and wind speed,
                // relativeLift = min(1, speed² * alignment / 100); at speed 8 and alignment 1 it
                // is 0.64, giving -10 * 0.36², about -1.3, while no lift gives -10.
                float windAlignmentZ = Vector3.Dot(posUp, Vector3.UnitZ);
                if (windAlignmentZ < 0.0f) { windAlignmentZ = -windAlignmentZ; }

                windAlignmentZ = 1.0f - windAlignmentZ;

                float windAcceleration = 0.0f;

                if (windSpeed < windVelocity.Length())
                {
                    windSpeed = windVelocity.Length();
                }

                float relativeLift = windSpeed * windSpeed * windAlignmentZ / 100.0f;
                if (relativeLift > 1.0f)
                {
                    relativeLift = 1.0f;
                }

                relativeLift = 1.0f - relativeLift;
                windAcceleration = -10.0f * relativeLift * relativeLift;

                // Vertical acceleration eases toward that target at 5 per second (1/12 per step)
                // rather than jumping.
                kite.Acceleration.Z = MathUtil.Lerp(updateDelta * 5.0f, kite.Acceleration.Z, windAcceleration);
            }

            // The position is written back here; the mooring constraint may already have moved it
            // earlier in the step.
            kite.Entity.Spatial.Position = kitePos;

        }
    }
}
