using Microsoft.Xna.Framework;

namespace ProjectB
{
    /// <summary>
    /// A particle type as it is written in content; PolytrailType is built from it.
    /// </summary>
    public struct PolytrailData
    {
        public string Material;
        public float ReleaseLife;
        public Vector3 Acceleration;
        public Vector3 Offset;
        public Vector3 Direction;
        public float AngleRandom;
        public float SpeedMin;
        public float SpeedMax;
        public float Turbulence;
        public float Drag;
        public float LifeTimeMin;
        public float LifeTimeMax;
        public float FadeIntensity;
        public float SizeMin;
        public float SizeMax;
        public float GrowthRate;
        public float MovementEmission;
    }
}
