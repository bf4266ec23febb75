using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ProjectB
{
    /// <summary>
    /// The wind: every prop in the wind category blows along its local Y axis (the axis the
    /// builder's placement rotation aims). Its strength is WindStrength times the prop's scale and
    /// intensity at the prop, fading linearly to nothing at WindReach times its scale; the winds
    /// of several props add up.
    /// </summary>
    public class WindSystem
    {
        private readonly Handle<string> WindCategory = new Handle<string>("Wind");

        private const float WindStrength = 5.0f;
        private const float WindReach = 20.0f;

        /// <summary>
        /// Squared; wind props farther than 100 units from the camera get no effect update.
        /// </summary>
        private const float WindVisDistSq = 100.0f * 100.0f;

        /// <summary>
        /// Radians per second that UpdateRotations turns a prop per unit of its strength.
        /// </summary>
        private const float SpinRate = 0.5f;

        private List<WindEntity> m_winds = new List<WindEntity>();

        public void Reset()
        {
            m_winds.Clear();
        }

        /// <summary>
        /// Rebuilds the list from the props, so calling it again does not duplicate winds. The
        /// direction, strength and reach are value copies taken here.
        /// </summary>
        public void SetWindEntities(GameManager game, PropWorld props)
        {
            int count = props.Count;
            var propEnts = props.PropEntities;
            m_winds.Clear();

            for (int i = 0; i < count; ++i)
            {
                if (game.Props.Get(propEnts[i].Prop).Category.ID == WindCategory.ID)
                {
                    WindEntity wind = new WindEntity();
                    wind.PropEnt = propEnts[i];
                    wind.Position = propEnts[i].Spatial.Position;
                    wind.Direction = Vector3.Transform(Vector3.UnitY, propEnts[i].Spatial.Rotation);
                    // The builder scales props evenly, so X stands for the scale.
                    float scale = propEnts[i].Spatial.Scale.X;
                    wind.Strength = WindStrength * scale * propEnts[i].Intensity;
                    wind.Reach = WindReach * scale;
                    m_winds.Add(wind);
                }
            }
        }

        public Vector3 GetWindVelocity(Vector3 position)
        {
            Vector3 velocity = Vector3.Zero;
            int count = m_winds.Count;

            for (int i = 0; i < count; ++i)
            {
                float distance = (position - m_winds[i].Position).Length();
                if (distance < m_winds[i].Reach)
                {
                    velocity += m_winds[i].Direction * (m_winds[i].Strength * (1.0f - distance / m_winds[i].Reach));
                }
            }

            return velocity;
        }

        /// <summary>
        /// Updates the emitters of the wind props within 100 units of the camera that are not
        /// behind it; alpha falls from 1 at the camera to 0 at 100 units (linear in squared
        /// distance).
        /// </summary>
        public void Update(ParticleController particles, Vector3 cameraPosition, Vector3 cameraDirection, RunTime runTime)
        {
            int count = m_winds.Count;

            for (int i = 0; i < count; ++i)
            {
                Vector3 toWind = m_winds[i].Position - cameraPosition;
                float magnitude = toWind.LengthSquared();

                if (magnitude >= WindVisDistSq || Vector3.Dot(toWind, cameraDirection) < 0.0f)
                    continue;

                float intensity = 1.0f - magnitude / WindVisDistSq;
                particles.UpdateEmitter(runTime.FrameTime, m_winds[i].PropEnt, new Vector4(0.5f, 0.5f, 0.5f, intensity));
            }
        }

        /// <summary>
        /// Spins each wind prop about its wind direction, faster the stronger it blows; the
        /// direction itself does not change.
        /// </summary>
        public void UpdateRotations(float frameTime)
        {
            int count = m_winds.Count;

            for (int i = 0; i < count; ++i)
            {
                Spatial spatial = m_winds[i].PropEnt.Spatial;
                Quaternion spin = Quaternion.CreateFromAxisAngle(Vector3.UnitY, frameTime * SpinRate * m_winds[i].Strength);
                spatial.Rotation = Quaternion.Normalize(Quaternion.Multiply(spatial.Rotation, spin));
            }
        }

        private struct WindEntity
        {
            public PropEntity PropEnt;
            public Vector3 Position;
            public Vector3 Direction;
            public float Strength;
            public float Reach;
        }
    }
}
