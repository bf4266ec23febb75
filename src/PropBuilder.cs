using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ProjectB
{
    /// <summary>
    /// Places the props the player may build with (usage Visible) into a PropWorld: a selected prop
    /// follows the cursor and copies of it are placed. The last placement stays pending, and can be
    /// undone, until the next placement or PropUpdateEnd.
    /// </summary>
    public class PropBuilder
    {
        /// <summary>
        /// How far from the cursor a prop may be and still be deleted, in world units (a little
        /// more than one terrain cell).
        /// </summary>
        const float DeleteReach = 10.0f;

        const float IntensityStep = 0.1f;
        const float MinIntensity = 0.1f;
        const float MaxIntensity = 2.0f;

        public PropBuilder(GameManager game, PropWorld propWorld)
        {
            m_game = game;
            m_propWorld = propWorld;

            // the placeable props, ordered by asset name so the order never changes
            m_props = new List<Handle<Prop>>();
            foreach (Handle<Prop> handle in game.Props.GetList())
            {
                if (game.Props.Get(handle).Type == Prop.PropUsage.Visible)
                {
                    m_props.Add(handle);
                }
            }
            m_props.Sort((a, b) => String.CompareOrdinal(game.Props.GetName(a), game.Props.GetName(b)));

            m_selected = 0;
            SelectedProp = new PropEntity(m_props[m_selected], game);
            Intensity = 1.0f;
        }

        /// <summary>
        /// The prop at the cursor; the builder scales it directly, and placing copies it.
        /// </summary>
        public PropEntity SelectedProp;
        public float Intensity;

        public void Update(RunTime runTime, Vector3 position, Quaternion rotation)
        {
            SelectedProp.Spatial.Position = position;
            SelectedProp.Spatial.Rotation = rotation;
        }

        public void NextProp()
        {
            m_selected = (m_selected + 1) % m_props.Count;
            SelectedProp.Prop = m_props[m_selected];
        }

        public void PreviousProp()
        {
            m_selected = (m_selected + m_props.Count - 1) % m_props.Count;
            SelectedProp.Prop = m_props[m_selected];
        }

        /// <summary>
        /// Adds a copy of the selected prop where it stands; false when the world is full.
        /// </summary>
        public bool PlaceProp()
        {
            if (m_propWorld.Count >= PropWorld.MaxProps)
            {
                return false;
            }

            PropEntity placed = new PropEntity(SelectedProp.Prop, m_game);
            placed.Spatial.Position = SelectedProp.Spatial.Position;
            placed.Spatial.Rotation = SelectedProp.Spatial.Rotation;
            placed.Spatial.Scale = SelectedProp.Spatial.Scale;
            placed.Tint = SelectedProp.Tint;
            placed.Intensity = Intensity;
            m_propWorld.PropEntities.Add(placed);

            m_lastPlaced = placed;
            return true;
        }

        /// <summary>
        /// Removes and returns the prop nearest the position, or null when none is within reach.
        /// </summary>
        public PropEntity DeleteClosestProp(ref Vector3 position)
        {
            List<PropEntity> props = m_propWorld.PropEntities;
            int closest = -1;
            float closestDistanceSq = DeleteReach * DeleteReach;
            for (int i = 0; i < props.Count; ++i)
            {
                float distanceSq = Vector3.DistanceSquared(props[i].Spatial.Position, position);
                if (distanceSq <= closestDistanceSq)
                {
                    closest = i;
                    closestDistanceSq = distanceSq;
                }
            }

            if (closest < 0)
            {
                return null;
            }

            PropEntity deleted = props[closest];
            props.RemoveAt(closest);
            if (deleted == m_lastPlaced)
            {
                m_lastPlaced = null;
            }
            return deleted;
        }

        /// <summary>
        /// Takes back the pending placement and returns it (null when there is none), so the
        /// terrain under it can be unlocked.
        /// </summary>
        public PropEntity UndoPropPlacement()
        {
            PropEntity undone = m_lastPlaced;
            if (undone != null)
            {
                m_propWorld.PropEntities.Remove(undone);
                m_lastPlaced = null;
            }
            return undone;
        }

        /// <summary>
        /// Commits the pending placement: it can no longer be undone. Called before leaving prop
        /// mode and before the world is rebuilt from its data (which replaces the placed entities).
        /// </summary>
        public void PropUpdateEnd()
        {
            m_lastPlaced = null;
        }

        public void IntensityIncrement()
        {
            Intensity = MathUtil.Min(Intensity + IntensityStep, MaxIntensity);
        }

        public void IntensityDecrement()
        {
            Intensity = MathUtil.Max(Intensity - IntensityStep, MinIntensity);
        }

        public float FillPercent()
        {
            return (float)m_propWorld.Count / PropWorld.MaxProps;
        }

        /// <summary>
        /// The selected prop's place in the list: 0 for the first, 1 for the last.
        /// </summary>
        public float PropSelectPosition()
        {
            if (m_props.Count < 2)
            {
                return 0.0f;
            }
            return (float)m_selected / (m_props.Count - 1);
        }

        /// <summary>
        /// The selected prop's display name and a line on what it does.
        /// </summary>
        public void GetPropData(out string message, out string hint)
        {
            Prop prop = m_game.Props.Get(SelectedProp.Prop);
            message = m_game.Strings.Get(prop.Name);
            switch (m_game.Strings.Get(prop.Category))
            {
                case "Mooring":
                    hint = "Tie the kite's line to it";
                    break;
                case "Gate":
                    hint = "Fly through it to cleanse it";
                    break;
                case "Wind":
                    hint = "Blows wind; intensity sets its strength";
                    break;
                case "GuideTarget":
                    hint = "The bird guides the kite to it";
                    break;
                default:
                    hint = "";
                    break;
            }
        }

        private GameManager m_game;
        private PropWorld m_propWorld;
        private List<Handle<Prop>> m_props;
        private int m_selected;
        private PropEntity m_lastPlaced;
    }
}
