/*
 * Holds per-frame timing in seconds. Update(GameTime, maxDelta) caps FrameTime at maxDelta while
 * RealFrameTime keeps the value before the cap, so 0.05 with a maxDelta of 0.033 gives 0.033 and
 * 0.05. Update(float) instead adds each frame to GameTime.
 */
#region Using Statements
using Microsoft.Xna.Framework;
#endregion

namespace ProjectB
{
    public struct RunTime
    {
        public void Update(GameTime gameTime, float maxDelta)
        {
            ++GameTicks;

            float elapsedGameTime = MathUtil.Saturate((float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f);
            RealFrameTime = elapsedGameTime;

            if (elapsedGameTime > maxDelta)
            {
                elapsedGameTime = maxDelta;
            }

            FrameTime = elapsedGameTime;
            GameTime = (float)gameTime.TotalGameTime.TotalMilliseconds * 0.001f;
        }

        public void Update(float frameTime)
        {
            ++GameTicks;
            FrameTime = frameTime;
            GameTime += frameTime;
        }

        // game time
        public float FrameTime;
        public float RealFrameTime;
        public float GameTime;
        public int GameTicks;
    }
}
