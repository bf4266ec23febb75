using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ProjectB
{
    /// <summary>
    /// The guide targets: every prop in the guide-target category. A target leads the bird while
    /// the cleanse level is below the target's intensity (the builder's intensity when placed; at
    /// the default 1 it leads until every gate is cleansed).
    /// </summary>
    public class GuideTargetSystem
    {
        private readonly Handle<string> GuideTargetCategory = new Handle<string>("GuideTarget");

        /// <summary>
        /// With no target leading, the bird is led to this far above the kite.
        /// </summary>
        private const float FallbackHeight = 2.0f;

        private List<PropEntity> m_targets = new List<PropEntity>();

        public void Reset()
        {
            m_targets.Clear();
        }

        public void SetTargets(GameManager game, PropWorld props)
        {
            int count = props.Count;
            var propEnts = props.PropEntities;
            m_targets.Clear();

            for (int i = 0; i < count; ++i)
            {
                if (game.Props.Get(propEnts[i].Prop).Category.ID == GuideTargetCategory.ID)
                {
                    m_targets.Add(propEnts[i]);
                }
            }
        }

        /// <summary>
        /// The nearest target still leading at this cleanse level, or a point above the kite when
        /// none is.
        /// </summary>
        public Vector3 GetBestTarget(Vector3 kitePosition, float cleanseLevel)
        {
            Vector3 best = kitePosition + Vector3.UnitZ * FallbackHeight;
            float bestDistSq = float.MaxValue;

            for (int i = 0; i < m_targets.Count; ++i)
            {
                Vector3 position = m_targets[i].Spatial.Position;
                float distSq = (position - kitePosition).LengthSquared();
                if (cleanseLevel < m_targets[i].Intensity && distSq < bestDistSq)
                {
                    bestDistSq = distSq;
                    best = position;
                }
            }

            return best;
        }
    }
}
