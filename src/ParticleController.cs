using Microsoft.Xna.Framework;

namespace ProjectB
{
    public class ParticleController
    {
        public ParticleController(GameManager game) { m_game = game; }

        public void CreateParticle(Handle<ParticleType> type, Spatial spatial) { }
        public void CreateParticle(Handle<ParticleType> type, Spatial spatial, float scale) { }
        public void CreateParticle(Handle<ParticleType> type, Spatial spatial, float scale, Vector4 color) { }
        public void CreateParticle(Handle<ParticleType> type, Vector3 position, Quaternion rotation) { }
        public void UpdateEmitter(float dt, PropEntity entity, Vector4 color) { }
        public void UpdateEmitter(float dt, PropEntity entity, Vector4 color, float size) { }
        public void Update(RunTime runTime, Camera camera) { }

        private GameManager m_game;
    }
}
