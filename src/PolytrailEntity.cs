#region Using Directives

using System;
using System.Collections.Concurrent;
using Microsoft.Xna.Framework;

#endregion

namespace ProjectB
    {
    /// <summary>
    /// One trail emitter that owns the slots StartIndex to EndIndex in the particle group given by
    /// GroupIndex.
    /// </summary>
    public class PolytrailEntity
        {
        public Handle<PolytrailType> PolytrailTypeHandle;
        public PolytrailType PolytrailType;
        public bool Active;

        // Offset from the parent ping
        // Maybe we should have a Vector3 array for
        // each emitter point in the tail/wing?
        public Vector3 Offset;

        /// <summary>
        /// The emitter position from the previous update, presumably used to find how far the
        /// emitter has moved between updates.
        /// </summary>
        public Vector3 LastPosition;
        public Vector3 WindVelocity;

        // Whether the particles follow the emitter or 
        // continue on their own if the emitter is destroyed?
        public bool DieWithParent;

		// Each emitter is killed when his age
        // (measured in seconds) reaches life.
        public float LifeTime;

        /// <summary>
        /// Accumulates time between releases.
        /// </summary>
        public float TimeSinceEmission;

        /// <summary>
        /// Starts at StartIndex and is meant to stay inside the reserved slot range.
        /// </summary>
        public int LastEmissionIndex;

           /// <summary>
        /// Physical reserved range within the parent emitter group
        /// </summary>
        public int StartIndex;
        /// <summary>
        /// Paired with StartIndex; the constructor stores both as given and does not check that
        /// they are in order.
        /// </summary>
        public int EndIndex;

        /// <summary>
        /// The group this emitter belongs to; needed to keep track/
        /// protect for storage.
        /// </summary>
        public int GroupIndex;

        /// <summary>
        /// scale is a runtime property that will scale the emitter positions
        /// </summary>
        public float Scale;
        //? or instead of a parent spatial, we could use a velocity entity, since 
        // the velocity can be obtained from either a spatial component. And more generic.
        System.WeakReference m_parentSpatial;

        /// <summary>
        /// Held weakly like the parent, so the emitter never keeps a destroyed spatial alive.
        /// </summary>
        System.WeakReference m_tailSpatial;

        // for culling
        public BoundingCylinder Bound;

        /// <summary>
        /// Starts at 1 second, so the first update is not treated as having happened moments ago.
        /// </summary>
        public float TimeSinceLastUpdate;

        /// <summary>
        /// The entity starts inactive with type handle 0. The slot range and group are fixed here,
        /// while everything else is set when the emitter is activated.
        /// </summary>
        public PolytrailEntity(int group, int initialIndex, int endIndex)
            {
            Active = false;
            PolytrailTypeHandle = new Handle<PolytrailType>(0);

            LastPosition = new Vector3();
            Offset = new Vector3();
            WindVelocity = new Vector3();
            DieWithParent = false;
            LifeTime = 0.0f;
            TimeSinceEmission = 0.0f;
            StartIndex = initialIndex;
            EndIndex = endIndex;
            LastEmissionIndex = initialIndex;
            Scale = 1.0f;
            GroupIndex = group;

            // A weak reference with a null target; ParentSpatial returns null until it is
            // assigned, or after the spatial has been collected.
            m_parentSpatial = new System.WeakReference(null);
            m_tailSpatial = new System.WeakReference(null);

            TimeSinceLastUpdate = 1.0f;
            }

        public Spatial ParentSpatial
            {
            // Can return null at any time once the spatial is garbage collected, so check the
            // result before use.
            get { return (Spatial)m_parentSpatial.Target; }
            set { m_parentSpatial.Target = value; }
            }

        public Spatial TailSpatial
            {
            // Can also return null at any time, so check the result before use.
            get { return (Spatial)m_tailSpatial.Target; }
            set { m_tailSpatial.Target = value; }
            }
        }
    }
