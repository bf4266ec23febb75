using System;
using Microsoft.Xna.Framework;

namespace ProjectB
{
    public struct BirdData
    {
        public Vector3 Position;

        public BirdData(Vector3 position)
        {
            Position = position;
        }
    }

    public class BirdGuide
    {
        public PropEntity Entity;

        public BirdGuide(GameManager game)
        {
            Entity = new PropEntity(m_soar, game);
            m_timeSinceFlap = 0.0f;
            Velocity = new Vector3(0.0f, 0.0f, 0.0f);
            m_preferredDist = 5.0f;
        }

        public void ExportData(ref BirdData data)
        {
            data.Position = Entity.Spatial.Position;
        }

        public void ImportData(ref BirdData data)
        {
            Entity.Spatial.Position = data.Position;
        }

        public void Update(
            World world,
            RunTime runTime,
            Vector3 guideePos,
            float guideeSpeed,
            Vector3 cameraDir,
            Vector3 suggestedPos,
            bool fly)
        {
            // Lookahead factor runs 0 to 1: 1 when the suggested spot lies along the camera
            // direction, 0.5 when it is at right angles, 0 when it is behind.
            Vector3 lookaheadDir = suggestedPos - guideePos;
            if (lookaheadDir.LengthSquared() > 0.0f) { lookaheadDir.Normalize(); }
            float lookaheadFactor = (Vector3.Dot(lookaheadDir, cameraDir) + 1.0f) * 0.5f;

            Vector3 position = Entity.Spatial.Position;
            // XYZ
            Vector3 target = suggestedPos - guideePos;
            Vector3 targetPos = suggestedPos;
            if (target.LengthSquared() > 0.0f)
            {
                target.Normalize();
                // Aim for a point m_preferredDist from the guidee toward the suggested spot, not
                // the spot itself.
                targetPos = guideePos + target * m_preferredDist;
            }
            Vector3 diff = targetPos - position;
            // Gain on the position error. Lerping by frame time makes velocity settle toward five
            // times the distance left.
            diff *= 5.0f;

            Vector3 origVelocity = Velocity;
            Vector3 newVelocity = Vector3.Lerp(Velocity, diff, runTime.FrameTime);

            float minSpeed = 3.0f;
            // Holds only when guideeSpeed is above zero. The floor then runs from 3 toward the
            // guidee's speed as the lookahead factor drops.
            if (guideeSpeed + minSpeed > minSpeed)
            {
                minSpeed = MathUtil.Lerp(1.0f - lookaheadFactor, minSpeed, guideeSpeed);
            }
            if (newVelocity.LengthSquared() < minSpeed*minSpeed)
            {
                // Halving Z before rescaling tilts the minimum-speed push toward the horizontal.
                newVelocity.Z *= 0.5f;
                newVelocity.Normalize();
                newVelocity *= minSpeed;
            }

            origVelocity = newVelocity - origVelocity;
            Vector3 dir = newVelocity;
            dir.Normalize();

            float flapImpulse = origVelocity.Length();
            if (flapImpulse > 0.0f)
            {
                origVelocity.Normalize();
            }
            else
            {
                origVelocity = dir;
            }
            // A flap comes sooner the harder the bird is accelerating. The Z boost is given at the
            // 0.55 mark, and the flap pose shows between 0.5 and 0.55.
            m_timeSinceFlap += runTime.FrameTime * flapImpulse;
            if (m_timeSinceFlap > 0.55f)
            {
                m_timeSinceFlap = 0.0f;
                Entity.Prop = m_soar;
                newVelocity.Z += 1.0f;
                dir = newVelocity;
                dir.Normalize();
            }
            else if (m_timeSinceFlap > 0.5f)
            {
                Entity.Prop = m_flap;
            }
            else
            {
                Entity.Prop = m_soar;
            }

            Vector3 up = Vector3.Lerp(origVelocity, Vector3.UnitZ, 0.5f);
            if (up.LengthSquared() > 0.0f) { up.Normalize(); }
            else { up = Vector3.UnitZ; }
            // Moves by last frame's velocity. The new velocity is only stored after this step.
            Vector3 newPosition = Entity.Spatial.Position + Velocity * runTime.FrameTime;

            float terrainHeight = world.Terrain.GetSmoothHeight(newPosition);
            // Heights below 10 count as 10, so the bird also keeps clear of that floor over low
            // ground.
            if (terrainHeight < 10.0f) { terrainHeight = 10.0f; }
            float groundHeight = newPosition.Z - terrainHeight;

            if (groundHeight < 2.0f)
            {
                if (groundHeight < 0.0f) { groundHeight = 0.0f; }
                Vector3 terrainNormal = world.Terrain.GetSmoothNormal(newPosition);
                // Within 2 units of the ground, terrainLerp runs from 0 at 2 units to 1 at
                // contact. It weights how hard heading and up bend toward the terrain normal.
                float terrainLerp = 1.0f - groundHeight/2.0f;
                dir = Vector3.Lerp(dir, terrainNormal, runTime.FrameTime * terrainLerp*5.0f);
                // Worry about the Z
                if (dir.LengthSquared() > 0.0f)
                {
                    dir.Z *= 0.1f;
                    dir.Normalize();
                    newVelocity = dir * newVelocity.Length();
                }
                else
                {
                    newVelocity = terrainNormal * newVelocity.Length();
                }
                dir = newVelocity;
                dir.Normalize();
                up = Vector3.Lerp(up, terrainNormal, terrainLerp);
                up.Normalize();

                bool sit = false;
                if (groundHeight < 0.5f)
                {
                    // The bird sits only when nearly vertical after the bend, with dir.Z squared
                    // above 0.9. The two cross products then make the heading at right angles to
                    // the ground normal.
                    if ((dir.Z*dir.Z) > 0.9f)
                    {
                        sit = true;
                        newPosition.Z = terrainHeight;

                        up = terrainNormal;
                        dir = Vector3.Cross(up, dir);
                        dir = Vector3.Cross(dir, up);
                        Entity.Prop = m_sit;
                    }
                }
                if (!sit)
                {
                    newPosition.Z = MathUtil.Lerp(runTime.FrameTime * (terrainLerp + 1.0f) * 2.0f, newPosition.Z, newPosition.Z + 1.0f);
                }

            }

            // The trail shows only when both heading and the change in velocity point toward the
            // target. Squaring fades it out fast.
            float trailScalar = Vector3.Dot(dir, target);
            if (trailScalar < 0.0f) { trailScalar = 0.0f; }
            trailScalar = Vector3.Dot(origVelocity, target) * trailScalar;
            if (trailScalar < 0.0f) { trailScalar = 0.0f; }
            trailScalar *= trailScalar;

            world.Particles.UpdateEmitter(
                runTime.FrameTime,
                Entity,
                new Vector4(0.5f, 0.2f, 0.1f, trailScalar * 0.5f));

            Velocity = newVelocity;

            // Preferred distance runs from 0.1 with the target behind the camera to 5 when it is
            // dead ahead, and is eased in at five times frame time.
            float preferredDist = MathUtil.Lerp(lookaheadFactor*lookaheadFactor, 0.1f, 5.0f);
            m_preferredDist = MathUtil.Lerp(runTime.FrameTime * 5.0f, m_preferredDist, preferredDist);

            Quaternion diffQuat = MathUtil.CreateRotation(ref dir, up);
            Entity.Spatial.Rotation = Quaternion.Lerp(Entity.Spatial.Rotation, diffQuat, runTime.FrameTime * 5.0f);
            Entity.Spatial.Position = newPosition;
        }

        private readonly Handle<Prop> m_soar = new Handle<Prop>("prp_bird_soar");
        private readonly Handle<Prop> m_flap = new Handle<Prop>("prp_bird_flap");
        private readonly Handle<Prop> m_sit = new Handle<Prop>("prp_bird_sit");

        private float m_timeSinceFlap;
        public Vector3 Velocity;
        private float m_preferredDist;
    }
}
