using System.Collections.Generic;

namespace ProjectB
{
    public class ParticleGeometry
    {
        public ParticleGeometry(BufferFactory buffers)
        {
            Meshes = new List<MeshEntity>();
        }

        public List<MeshEntity> Meshes;

        public void Update(RunTime runTime, Camera camera, ParticleController particles) { }
    }
}
