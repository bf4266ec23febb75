#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.Xna.Framework;

#endregion

namespace ProjectB
    {
    /// <summary>
    /// Emitter settings copied once from PolytrailData. Direction and angle are converted to their
    /// runtime form here.
    /// </summary>
    public class PolytrailType
        {
        //Material: a handle that specifies particle texture and lighting model
        public Handle<Material> Material;
        // Release Life: amount of time a particle lasts.
        public float ReleaseLife;
        // Release Count Initial: amount of particles to release at the 
        // time of “turning on” the emitter.
        public int ReleaseCountInitial;

        // Release Rate: how many particles per second the emitter should release 
        // at a steady state. This can also be thought of as the particle release frequency (release rate).
        public float ReleaseRateMin;
        /// <summary>
        /// Paired with ReleaseRateMin to give a range of release rates.
        /// </summary>
        public float ReleaseRateMax;

        // Release Particle: maximum amount of particles that the emitter can have on at any given time.
        public float ReleaseParticleMin;
        /// <summary>
        /// Paired with ReleaseParticleMin; neither this nor ReleaseRateMin/Max, ReleaseCountInitial
        /// or the rotation fields are set by the constructor, so they stay 0 unless assigned.
        /// </summary>
        public float ReleaseParticleMax;

        // Emission Radius: Gives control over the radius of the emitter from which particles start.
        public Vector3 EmissionRadius;
        // Offset: the offset/base from which the emission radius will be centered at.
        public Vector3 Offset;

        //The Primary Direction: is defined by the direction field

        // Angle: the angular spread that the particles have upon emission.
        public Quaternion Direction;
        /// <summary>
        /// Stored in radians; the constructor converts it from degrees.
        /// </summary>
        public float AngleRandom;


        // Speed Min: defines the minimum speed that a particle will have
        public float SpeedMin;
        // Speed Max: defines the maximum speed that a particle will have
        public float SpeedMax;
        // LifeTime Min: The minimum amount of time a particle will exist.
        public float LifeTimeMin;
        // LifeTime Max: The maximum amount of time a particle will exist.
        public float LifeTimeMax;
        // Size Min: minimum amount of scaling that the quad used for the particle will be scaled to.
        public float SizeMin;
        // Size Max: maximum amount of scaling that the quad used for the particle will be scaled to
        public float SizeMax;
        // Acceleration: the universal acceleration that a particle will have
        public Vector3    Acceleration;

        // Turbulence: introduces random motions on all three axes, whose magnitude is increasingly 
        // as the magnitude of the input turbulence parameter increases.
        public float Turbulence;
        // Drag: particle drag in the fluid. It defines how much the “wind” affects it.
        public float Drag;
        // Fade Intensity: controls how fast a particle becomes transparent over its lifetime. 
        // All values after 0.5f give a linear fade.
        public float FadeIntensity;
        // Growth Rate: particles become larger over time if the Growth Rate is positive.
        public float GrowthRate;


        // Rotation Speed: how fast the particle is rotating (not spinning, the particle only spins to face the camera).
        public float RotationMin;
        /// <summary>
        /// Paired with RotationMin to give a range.
        /// </summary>
        public float RotationMax;

        // Rotation Speed Min: Min rotation rate for each particle.
        public float RotationSpeedMin;

        // Rotation Speed Max: Max rotation rate for each particle.
        public float RotationSpeedMax;


        /// <summary>
        /// Not set by the constructor, so it stays false unless assigned.
        /// </summary>
        public bool VelocityAligned;
        /// <summary>
        /// Treated as disabled when it is zero or negative.
        /// </summary>
        public float MovementEmission;

        public PolytrailType(ref PolytrailData data)
            {
            Material = new Handle<Material>(data.Material);
            ReleaseLife = data.ReleaseLife;
            Acceleration = data.Acceleration;
            Offset = data.Offset;
            //create a quaternion from unit z and the direction
            var vD = data.Direction;
            vD.Normalize();
            // A rotation that turns local +Y onto the normalized data direction. A zero direction
            // cannot be normalized and yields an undefined rotation.
            Direction = MathUtil.CreateRotation(ref vD, Vector3.UnitZ);
            // Degrees to radians: 45 becomes about 0.785.
            AngleRandom = data.AngleRandom * 0.017453292f;

            SpeedMax = data.SpeedMax;
            SpeedMin = data.SpeedMin;
            Turbulence = data.Turbulence;
            Drag = data.Drag;
            LifeTimeMax = data.LifeTimeMax;
            LifeTimeMin = data.LifeTimeMin;
            FadeIntensity = data.FadeIntensity;
            SizeMin = data.SizeMin;
            SizeMax = data.SizeMax;
            GrowthRate = data.GrowthRate;
            MovementEmission = data.MovementEmission;

            // A huge sentinel stands in for values at or below 0.0001, so any comparison against
            // this setting never triggers.
            if (MovementEmission <= 0.0001f)
                MovementEmission = 10000000.0f;
            }
        }

    /// <summary>
    /// Structure-of-arrays particle storage: index i of every array describes the same particle.
    /// All arrays share the length given to the constructor.
    /// </summary>
    public class PolytrailGroup
        {
        // Alive: determines if a particle is alive (potentially being drawn and updated) or dead (potentially on the freelist).
        public bool[] Alive;
        /// <summary>
        /// if diewithparent is set to false, this derieves from the parent spatial velocity
        /// </summary>
        public Vector3[] Velocities;
        // Positions: the current position for each particle.
        public Vector3[] Positions;
        // Sizes: the current size of the particles (it is used by a scale matrix).
        public float[] Sizes;
        // LifeLefts: how much life is left in this particle (time that is left - current age).
        public float[] LifeLeft;
        // LifeTimes: the Life Time of each particle (Life Time - Current Age = Life Left).
        public float[] LifeTimes;
        // Opacities: the opacity for each individual particle.
        public float[] Opacities;
        // Colors: the color each particle was released with; its alpha is multiplied by the opacity.
        public Vector4[] Colors;

        public PolytrailGroup(int count)
            {
            Alive = new bool[count];
            Velocities = new Vector3[count];
            Positions = new Vector3[count];
            Sizes = new float[count];
            LifeLeft = new float[count];
            LifeTimes = new float[count];
            Opacities = new float[count];
            Colors = new Vector4[count];
            }
        }
    }
