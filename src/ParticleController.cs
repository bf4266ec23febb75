using System;
using Microsoft.Xna.Framework;

namespace ProjectB
{
    /// <summary>
    /// Releases and moves the particles: one PolytrailGroup holds them all, split into ranges of
    /// SLOTCOUNT slots, each owned by a PolytrailEntity emitter. The content sets no release
    /// counts or rates, so the range stands for the most particles one emitter has alive: a
    /// CreateParticle burst fills its emitter's range at once, and an emitter kept by
    /// UpdateEmitter refills the free slots of its range at a rate of one range per ReleaseLife.
    /// </summary>
    public class ParticleController
    {
        public const int EMITTERCOUNT = 128;
        public const int SLOTCOUNT = 16;
        public const int MAXPARTICLES = EMITTERCOUNT * SLOTCOUNT;

        public ParticleController(GameManager game)
        {
            m_game = game;
            Group = new PolytrailGroup(MAXPARTICLES);
            m_emitters = new PolytrailEntity[EMITTERCOUNT];
            for (int i = 0; i < EMITTERCOUNT; ++i)
            {
                m_emitters[i] = new PolytrailEntity(0, i * SLOTCOUNT, (i + 1) * SLOTCOUNT);
            }
        }

        /// <summary>
        /// Every particle; a slot is live while Alive is set. ParticleGeometry builds its quads from
        /// it.
        /// </summary>
        public PolytrailGroup Group;

        public void CreateParticle(Handle<ParticleType> type, Spatial spatial)
        {
            CreateParticle(type, spatial.Position, spatial.Rotation, 1.0f, Vector4.One);
        }

        public void CreateParticle(Handle<ParticleType> type, Spatial spatial, float scale)
        {
            CreateParticle(type, spatial.Position, spatial.Rotation, scale, Vector4.One);
        }

        public void CreateParticle(Handle<ParticleType> type, Spatial spatial, float scale, Vector4 color)
        {
            CreateParticle(type, spatial.Position, spatial.Rotation, scale, color);
        }

        public void CreateParticle(Handle<ParticleType> type, Vector3 position, Quaternion rotation)
        {
            CreateParticle(type, position, rotation, 1.0f, Vector4.One);
        }

        /// <summary>
        /// A burst: a free emitter releases its whole range at once. Nothing is released when the
        /// type is not loaded or every emitter is busy.
        /// </summary>
        private void CreateParticle(Handle<ParticleType> type, Vector3 position, Quaternion rotation, float scale, Vector4 color)
        {
            PolytrailEntity emitter = TakeEmitter(type);
            if (emitter == null)
            {
                return;
            }
            emitter.Scale = scale;
            for (int i = emitter.StartIndex; i < emitter.EndIndex; ++i)
            {
                Release(emitter, i, position, rotation, color);
            }
        }

        public void UpdateEmitter(float dt, PropEntity entity, Vector4 color)
        {
            UpdateEmitter(dt, entity, color, 1.0f);
        }

        /// <summary>
        /// Keeps the entity's emitter of its prop's particle type on (taking one the first time)
        /// and releases for dt at the entity. An emitter not updated for its type's ReleaseLife
        /// lapses in Update.
        /// </summary>
        public void UpdateEmitter(float dt, PropEntity entity, Vector4 color, float size)
        {
            Handle<ParticleType> type = m_game.Props.Get(entity.Prop).Particle;
            PolytrailEntity emitter = null;
            for (int i = 0; i < EMITTERCOUNT; ++i)
            {
                PolytrailEntity candidate = m_emitters[i];
                if (candidate.Active && candidate.ParentSpatial == entity.Spatial && candidate.PolytrailTypeHandle.Equals(type))
                {
                    emitter = candidate;
                    break;
                }
            }
            if (emitter == null)
            {
                emitter = TakeEmitter(type);
                if (emitter == null)
                {
                    return;
                }
                emitter.Active = true;
                emitter.ParentSpatial = entity.Spatial;
                emitter.TimeSinceEmission = 0.0f;
            }
            emitter.TimeSinceLastUpdate = 0.0f;
            emitter.Scale = size;

            float interval = emitter.PolytrailType.ReleaseLife / SLOTCOUNT;
            emitter.TimeSinceEmission += dt;
            while (emitter.TimeSinceEmission >= interval)
            {
                emitter.TimeSinceEmission -= interval;
                int slot = FreeSlot(emitter);
                if (slot < 0)
                {
                    // A full range waits for a slot instead of saving up releases.
                    emitter.TimeSinceEmission = 0.0f;
                    break;
                }
                Release(emitter, slot, entity.Spatial.Position, entity.Spatial.Rotation, color);
            }
        }

        /// <summary>
        /// Lapses emitters that were not updated, then ages, moves, fades and grows every live
        /// particle by its emitter's type and retires those whose life is over.
        /// </summary>
        public void Update(RunTime runTime, Camera camera)
        {
            float dt = runTime.FrameTime;
            for (int e = 0; e < EMITTERCOUNT; ++e)
            {
                PolytrailEntity emitter = m_emitters[e];
                PolytrailType type = emitter.PolytrailType;
                if (type == null)
                {
                    continue;
                }
                if (emitter.Active)
                {
                    emitter.TimeSinceLastUpdate += dt;
                    if (emitter.TimeSinceLastUpdate > type.ReleaseLife)
                    {
                        emitter.Active = false;
                        emitter.ParentSpatial = null;
                    }
                }

                float turbulence = type.Turbulence;
                // Drag slows a particle by that share of its velocity per second.
                float keep = MathUtil.Max(0.0f, 1.0f - type.Drag * dt);
                for (int i = emitter.StartIndex; i < emitter.EndIndex; ++i)
                {
                    if (!Group.Alive[i])
                    {
                        continue;
                    }
                    Group.LifeLeft[i] -= dt;
                    if (Group.LifeLeft[i] <= 0.0f)
                    {
                        Group.Alive[i] = false;
                        continue;
                    }
                    // Turbulence is a random acceleration of up to its value on each axis.
                    Vector3 random = new Vector3(
                        MathUtil.Rand(-turbulence, turbulence),
                        MathUtil.Rand(-turbulence, turbulence),
                        MathUtil.Rand(-turbulence, turbulence));
                    Vector3 velocity = (Group.Velocities[i] + (type.Acceleration + random) * dt) * keep;
                    Group.Velocities[i] = velocity;
                    Group.Positions[i] += velocity * dt;
                    Group.Sizes[i] += type.GrowthRate * dt;
                    Group.Opacities[i] = Fade(Group.LifeLeft[i] / Group.LifeTimes[i], type.FadeIntensity);
                }
            }
        }

        /// <summary>
        /// Opacity for the share of life left: the particle fades out linearly over the last
        /// 2 * intensity of its life, so from 0.5 up it fades over its whole life; 0 never fades.
        /// </summary>
        private static float Fade(float lifeLeft, float intensity)
        {
            if (intensity <= 0.0f)
            {
                return 1.0f;
            }
            return MathUtil.Saturate(lifeLeft / MathUtil.Min(intensity * 2.0f, 1.0f));
        }

        /// <summary>
        /// An emitter that is off and has no live particle left, set to the type; null when the
        /// type is not loaded or none is free.
        /// </summary>
        private PolytrailEntity TakeEmitter(Handle<ParticleType> type)
        {
            PolytrailType polytrailType = m_game.Particles.Get(type);
            if (polytrailType == null)
            {
                return null;
            }
            for (int e = 0; e < EMITTERCOUNT; ++e)
            {
                PolytrailEntity emitter = m_emitters[e];
                if (!emitter.Active && Array.IndexOf(Group.Alive, true, emitter.StartIndex, SLOTCOUNT) < 0)
                {
                    emitter.PolytrailTypeHandle = type;
                    emitter.PolytrailType = polytrailType;
                    return emitter;
                }
            }
            return null;
        }

        /// <summary>
        /// The first dead slot of the emitter's range from LastEmissionIndex on (wrapping round),
        /// or -1 when the whole range is live.
        /// </summary>
        private int FreeSlot(PolytrailEntity emitter)
        {
            for (int n = 0; n < SLOTCOUNT; ++n)
            {
                int i = emitter.StartIndex + (emitter.LastEmissionIndex - emitter.StartIndex + n) % SLOTCOUNT;
                if (!Group.Alive[i])
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Starts a particle in the slot: at the position plus the type's offset, moving within
        /// AngleRandom of the type's direction (both turned by the rotation) at a speed, size and
        /// lifetime drawn from the type's ranges. The emitter's Scale scales the offset and size.
        /// </summary>
        private void Release(PolytrailEntity emitter, int slot, Vector3 position, Quaternion rotation, Vector4 color)
        {
            PolytrailType type = emitter.PolytrailType;
            // A direction within the angle of local +Y, which the type's Direction turns onto the
            // content's direction.
            float angle = MathUtil.Rand(0.0f, type.AngleRandom);
            float turn = MathUtil.Rand(0.0f, MathHelper.TwoPi);
            float sin = (float)Math.Sin(angle);
            Vector3 direction = new Vector3(sin * (float)Math.Cos(turn), (float)Math.Cos(angle), sin * (float)Math.Sin(turn));
            direction = Vector3.Transform(Vector3.Transform(direction, type.Direction), rotation);

            float life = MathUtil.Rand(type.LifeTimeMin, type.LifeTimeMax);
            Group.Alive[slot] = true;
            Group.Positions[slot] = position + Vector3.Transform(type.Offset * emitter.Scale, rotation);
            Group.Velocities[slot] = direction * MathUtil.Rand(type.SpeedMin, type.SpeedMax);
            Group.Sizes[slot] = MathUtil.Rand(type.SizeMin, type.SizeMax) * emitter.Scale;
            Group.LifeTimes[slot] = life;
            Group.LifeLeft[slot] = life;
            Group.Opacities[slot] = 1.0f;
            Group.Colors[slot] = color;
            emitter.LastEmissionIndex = slot + 1 < emitter.EndIndex ? slot + 1 : emitter.StartIndex;
        }

        private PolytrailEntity[] m_emitters;
        private GameManager m_game;
    }
}
