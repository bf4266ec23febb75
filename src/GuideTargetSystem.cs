using Microsoft.Xna.Framework;

namespace ProjectB
{
    public class GuideTargetSystem
    {
        public void Reset() { }
        public void SetTargets(GameManager game, PropWorld props) { }
        public Vector3 GetBestTarget(Vector3 kitePosition, float cleanseLevel) { return kitePosition; }
    }
}
