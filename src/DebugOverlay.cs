/*
 * Each Update adds RealFrameTime and counts one frame. Once half a second has gathered, it
 * rewrites the text with the mean frame time and its rate, then starts a new period. Draw pushes
 * that text and flushes sprites at once, so the overlay is drawn immediately.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    /// <summary>
    /// Frame time and frame rate in the top left corner, averaged over the last half second of real
    /// (unclamped) frame time.
    /// </summary>
    public class DebugOverlay : Scenario
    {
        public DebugOverlay(GameManager game) : base(game)
        {
            m_text = new ScreenText(new Handle<SpriteFont>("fnt_teen_small"), new Vector2(0.01f, 0.01f), new Vector2(0.3f, 0.04f));
            m_text.Tint = new Color(1.0f, 0.9f, 0.5f);
        }

        public override void Update(RunTime runTime)
        {
            m_time += runTime.RealFrameTime;
            ++m_frames;
            // Worked example: 30 frames summing 0.5 s give a mean of 0.0167 s, shown as 16.7 ms
            // and 60 fps. The text changes only here, so it holds steady between periods.
            if (m_time >= AveragePeriod)
            {
                float frameTime = m_time / m_frames;
                // Setting Length to 0 empties the text before it is rebuilt.
                m_text.Text.Length = 0;
                m_text.Text.Append((frameTime * 1000.0f).ToString("0.0")).Append(" ms  ");
                m_text.Text.Append((1.0f / frameTime).ToString("0")).Append(" fps");
                m_time = 0.0f;
                m_frames = 0;
            }
        }

        public override void Draw(Renderer renderer, RunTime runTime)
        {
            renderer.Push(m_text);
            renderer.FlushSprites();
        }

        public override void SwitchModeStart(RunTime runTime) { }
        public override void SwitchModeEnd(RunTime runTime) { }

        private const float AveragePeriod = 0.5f;

        private ScreenText m_text;
        private float m_time;
        private int m_frames;
    }
}
