using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
    {
    /// <summary>
    /// Holds every prop in the mooring category as an anchor the kite line can attach to, and fades
    /// each anchor's particle effect by the player's distance.
    /// </summary>
    public class KiteMooring
        {
        private readonly Handle<string> MooringCategory = new Handle<string>("Mooring");

        /// <summary>
        /// Squared so that distance tests avoid square roots. Anchors 100 units or farther away get
        /// no effect update.
        /// </summary>
        private const float AnchorVisDistSq = 100.0f * 100.0f;

        public List<Anchor> Anchors;
        public KiteMooring()
            {
            Anchors = new List<Anchor>(100);
            }

        public void Reset()
            {
            Anchors.Clear();
            }

        /// <summary>
        /// Only anchors closer than 100 units update their emitter. Inside 5 units, alpha rises
        /// from 0 at the anchor to 1 at 5 units. Between 5 and 100 units, alpha falls from 1 to
        /// 0.5, and the size factor grows from 1 to 2; the squared factor (1 up to 4) is passed on.
        /// </summary>
        public void UpdateClosestParticles(ParticleController controller, Vector3 position, RunTime runTime)
            {
            float dt = runTime.FrameTime;

            int count = Anchors.Count;

            for (int i = 0; i < count; ++i)
                {
                float magnitude = (position - Anchors[i].Position).LengthSquared();

                if (magnitude >= AnchorVisDistSq)
                    continue;

                if (magnitude > 5.0f * 5.0f)
                    {
                    // Worked example: at 52.5 units, magnitude is 2756.25, so intensity is 1 -
                    // (2756.25 - 25) / 9975, about 0.73. That gives alpha 0.86 and size 1.27.
                    float intensity = 1.0f - (magnitude - (5.0f * 5.0f)) / (AnchorVisDistSq - (5.0f * 5.0f));

                    float size = 1.0f + (1.0f - intensity) * 1.0f;

                    controller.UpdateEmitter(dt, Anchors[i].PropEnt, new Vector4(0.5f, 0.5f, 0.5f, 0.5f + intensity * 0.5f), size * size);
                    }
                else
                    {
                    // Linear in squared distance, not in distance: at 2.5 units the alpha is 0.25.
                    float intensity = magnitude / (5.0f * 5.0f);

                    controller.UpdateEmitter(dt, Anchors[i].PropEnt, new Vector4(0.5f, 0.5f, 0.5f, intensity));
                    }
                }
            }

        /// <summary>
        /// Rebuilds the list from scratch, so calling it again does not duplicate anchors. The
        /// anchor's Up vector is the prop's local Z axis after rotation.
        /// </summary>
        public void SetMoorings(GameManager game, PropWorld props)
            {
            int count = props.Count;
            var propEnts = props.PropEntities;
            Anchors.Clear();
            
            for (int i = 0; i < count; ++i)
                {
                if (game.Props.Get(propEnts[i].Prop).Category.ID == MooringCategory.ID)
                    {
                    Anchor anchor = new Anchor();
                    anchor.PropEnt = propEnts[i];
                    anchor.Position = propEnts[i].Spatial.Position;
                    anchor.Up = Vector3.Transform(Vector3.UnitZ, propEnts[i].Spatial.Rotation);
                    Anchors.Add(anchor);
                    }
                }
            }

        /// <summary>
        /// Returns the nearest anchor that lies strictly closer than maxDistance and is not
        /// excludeIndex. A negative excludeIndex disables the exclusion. The distance is computed
        /// exactly only for the anchor that wins.
        /// </summary>
        public bool GetClosestAnchor(float maxDistance, Vector3 position, int excludeIndex, out float distance, out int index)
            {
            index = -1;
            distance = 0.0f;
            
            int count = Anchors.Count;

            // Squared so the comparison below needs no square root; each accepted candidate then
            // shrinks this bound.
            float magSq = maxDistance * maxDistance;

            bool hasExclusion = excludeIndex >= 0;

            Vector3 exToP = new Vector3();
            float exToPLenSq = 0.0f;

            if (hasExclusion)
                {
                exToP = position - Anchors[excludeIndex].Position;
                exToPLenSq = exToP.LengthSquared();

                if (exToPLenSq > 0.0f)
                    exToP.Normalize();
                }

            if (count > 0)
                {
                for (int i = 0; i < count; ++i)
                    {
                    if (i != excludeIndex )
                        {
                        var pToA = position - Anchors[i].Position;

                        bool accept = true;

                        float magnitudeSq = pToA.LengthSquared();

                        // If we expected to have an exclusion and 
                        // the dot product < 0 means the vectors are pointing 
                        // opposite of one another and possibly the Ex anchor 
                        // might not be on the opposite end of the line segment
                        if (hasExclusion)
                            {
                            // recalc exToP, since we may be changing its parts around
                            exToP = position - Anchors[excludeIndex].Position;

                            // Dot product < 0, means 2 vectors are pointing in opposite 
                            // directions or forming an obtuse angle, but the ex point might 
                            // still be on the near side of the line segement. In 
                            // that case we need to make sure the distance from ex to 
                            // the current point (pToA) is farther away then the distance from ex to p
                            accept = Vector3.Dot(exToP, pToA) < 0 || exToPLenSq > magnitudeSq;
                            }

                        // A strict comparison keeps the first of several anchors at the same
                        // distance.
                        if (accept && magSq > magnitudeSq)
                            {
                            magSq = magnitudeSq;
                            index = i;
                            }
                        }
                    }

                }

            if (index >= 0)
                {
                distance = (position - Anchors[index].Position).Length();
                }

            return (index >=0);
            }


        /// <summary>
        /// Looks for the first anchor lying within about 8 degrees (dot product above 0.99) of the
        /// direction from the given anchor toward position. The search stops at the first match
        /// rather than the best one.
        /// </summary>
        public bool GetIntersectingAnchor(int anchorIndex, Vector3 position, out int index, out float distance)
            {
            // Uses where Anchor and position are connected to do line intersection
            // tests on all other anchors. Returns the anchor index that 
            // best intersect this specified anchor.
            Vector3 apos = Anchors[anchorIndex].Position;

            Vector3 ap = position - apos;

            // If position equals the anchor position, normalizing gives a zero-length or undefined
            // vector, and no dot test can pass.
            ap.Normalize();


            float apLenSq = (position - apos).LengthSquared();


            int count = Anchors.Count;

            index = -1;
            distance = 0.0f;

            float bestDot = 0.99f;

            for (int i = 0; i < count; ++i)
                {
                if (index != anchorIndex)
                    {
                    Vector3 ab = Anchors[i].Position - apos;

                    float abLenSq = ab.LengthSquared();

                    if (abLenSq < apLenSq) // only do the test if the point is within the line segment
                    { 
                        ab.Normalize();

                        float d = 0.0f;
                        Vector3.Dot(ref ap, ref ab, out d);

                        if (d > bestDot)
                            {
                            index = i;
                            break; // first one we find is good enough
                            }
                        }
                    }
                }

            if (index >= 0 )
                {
                distance = (position - Anchors[index].Position).Length();
                }

            return index >= 0;

            }

        /// <summary>
        /// A value copy of an anchor's placement, taken when SetMoorings runs; it does not follow
        /// the prop if the prop moves later.
        /// </summary>
        public struct Anchor
            {
            public PropEntity PropEnt;
            public Vector3 Position;
            public Vector3 Up;
            }
        }
    }
