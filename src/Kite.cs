/*
 * Keeps the flight state of one kite. Kite holds the live velocity, rotations, mood and anchor
 * fields next to its PropEntity, and KiteData is a plain value snapshot of part of that state.
 * ExportData copies the live state into a snapshot passed by ref. ImportData copies it back and
 * rebuilds the entity rotation from the three stored quaternions. A snapshot takes effect only
 * when Set is true, so importing a default KiteData does nothing.
 */
using System;
using Microsoft.Xna.Framework;

namespace ProjectB
{
    public struct KiteData
    {
        /// <summary>
        /// This is false in default(KiteData), and in that case ImportData skips the whole
        /// snapshot.
        /// </summary>
        public bool Set;
        public Vector3 Position;
        public Vector3 Velocity;
        public Vector3 Acceleration;
        public Quaternion RotX, RotY, RotZ;

        /// <summary>
        /// Holds the int value of a Kite.Moods member, which ImportData casts back.
        /// </summary>
        public int Mood;
        public bool Anchored;
        public int AnchorIndex;
        public float AnchorDistance;
        public bool Taut;

        public KiteData(Vector3 position)
        {
            Set = true;
            Position = position;
            Velocity = new Vector3();
            Acceleration = new Vector3();

            RotX = Quaternion.Identity;
            RotY = Quaternion.Identity;
            // Starts with a half turn (pi radians) about Z, and Mood starts Happy, whereas a new
            // Kite starts Adventurous.
            RotZ = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, (float)Math.PI);
            Mood = (int)Kite.Moods.Happy;
            Anchored = false;
            AnchorIndex = 0;
            AnchorDistance = 0.0f;
            Taut = false;
        }
    }

    public class Kite
    {
        #region Fields
        public enum Moods
        {
            Happy,
            Tired,
            Straining,
            Surprised,
            Adventurous,
            Bored,
            /// <summary>
            /// Not a mood: its value, 6, is the count of the moods above and sizes the Props array.
            /// </summary>
            All
        };

        public static readonly Handle<Prop> KiteHappy = new Handle<Prop>("prp_kite_happy");
        public static readonly Handle<Prop> KiteSurprised = new Handle<Prop>("prp_kite_surprised");
        public static readonly Handle<Prop> KiteStraining = new Handle<Prop>("prp_kite_tired");
        public static readonly Handle<Prop> KiteBored = new Handle<Prop>("prp_kite_bored");

        public PropEntity Entity;
        public Prop[] Props;
        public Vector3 Acceleration;
        public Vector3 Velocity;
        public Quaternion RotX, RotY, RotZ;
        public float MaxVelocity;

        //AI
        public float MaxHeight;
        public Moods Mood;

        //Anchor
        public bool Anchored;
        public int AnchorIndex;
        public float AnchorDistance; //current distance
        public bool AnchorInRange;
        public int AnchorInRangeIndex;
        public float AnchorInRangeDistance;
        public bool Taut;
        public bool TautCW;
        #endregion

        #region Construction
        public Kite(GameManager game)
        {
            Entity = new PropEntity(KiteHappy, game);
            // One slot per mood, indexed by (int)Moods, and every slot starts null.
            Props = new Prop[(int)Moods.All];
            Acceleration = new Vector3();
            Velocity = new Vector3();

            Mood = Moods.Adventurous;
            RotX = new Quaternion(new Vector3(), 1.0f);
            RotY = new Quaternion(new Vector3(), 1.0f);
            RotZ = new Quaternion(new Vector3(), 1.0f);

            Anchored = false;
            AnchorIndex = 0;
            AnchorDistance = 0.0f;
            AnchorInRange = false;
            AnchorInRangeIndex = 0;
            AnchorInRangeDistance = 0.0f;

            MaxVelocity = 5.0f; // meters per second
            MaxHeight = 10.0f;
            Taut = false;
            TautCW = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// The AnchorInRange fields, TautCW, MaxVelocity and MaxHeight are not copied, so they keep
        /// their current values across an export and import.
        /// </summary>
        public void ExportData(ref KiteData data)
        {
            data.Set = true;
            data.Position = Entity.Spatial.Position;
            data.Acceleration = Acceleration;
            data.Velocity = Velocity;
            data.RotX = RotX;
            data.RotY = RotY;
            data.RotZ = RotZ;

            data.Mood = (int)Mood;
            data.Anchored = Anchored;
            data.AnchorIndex = AnchorIndex;
            data.AnchorDistance = AnchorDistance;
            data.Taut = Taut;
        }

        public void ImportData(ref KiteData data)
        {
            if (data.Set)
            {
                Entity.Spatial.Position = data.Position;
                Acceleration = data.Acceleration;
                Velocity = data.Velocity;
                RotX = data.RotX;
                RotY = data.RotY;
                RotZ = data.RotZ;
                // The combined rotation is RotZ * (RotX * RotY). Entity.Spatial.Rotation is
                // rebuilt from these parts rather than stored in the snapshot.
                Quaternion rot = Quaternion.Multiply(RotX, RotY);
                rot = Quaternion.Multiply(RotZ, rot);
                Entity.Spatial.Rotation = rot;
                Mood = (Moods)data.Mood;
                Anchored = data.Anchored;
                AnchorIndex = data.AnchorIndex;
                AnchorDistance = data.AnchorDistance;
                Taut = data.Taut;
            }
        }

        //in the range of 0.0f to 1.0f. Note that this can't be negative
        public float VelocityPercent
        {
            get
            {
                return MathUtil.Clamp(Velocity.Length() / MaxVelocity, 0.0f, 1.0f);
            }
            set
            {
                // A zero velocity has no direction to scale, so in that case setting the percent
                // leaves it at zero. Otherwise the direction is kept and the length becomes
                // MaxVelocity * value, so 0.5 with MaxVelocity 5 gives 2.5. The value itself is
                // not clamped.
                if (Velocity.LengthSquared() > 0.0f)
                {
                    Velocity.Normalize();
                    Velocity *= MaxVelocity * value;
                }
            }
        }

        public void Boost(float percent)
        {
            // The kite's local +Y axis, turned into world space by the entity rotation. The boost
            // adds MaxVelocity * percent along it, so 0.2 adds 1, and the result is not clamped to
            // MaxVelocity.
            Vector3 dolly = Vector3.Transform(Vector3.UnitY, Entity.Spatial.Rotation);
            Velocity += dolly * (MaxVelocity * percent);
        }

        public float AnchorDistPercent
        {
            // 15 counts as full distance: 7.5 gives 0.5, and anything at or beyond 15 gives 1.
            get { return MathUtil.Clamp(AnchorDistance / 15.0f, 0.0f, 1.0f); }
        }

        #endregion
    }
}
