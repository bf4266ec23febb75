using Microsoft.Xna.Framework;

namespace ProjectB
{
    public class WindSystem
    {
        public void Reset() { }
        public void SetWindEntities(GameManager game, PropWorld props) { }
        public Vector3 GetWindVelocity(Vector3 position) { return Vector3.Zero; }
        public void Update(ParticleController particles, Vector3 cameraPosition, Vector3 cameraDirection, RunTime runTime) { }
        public void UpdateRotations(float frameTime) { }
    }
}
