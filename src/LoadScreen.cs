using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    /// <summary>
    /// Shows the status of the first queued event whose lock is still held, over a dimmed scene;
    /// events whose lock has been released are dropped.
    /// </summary>
    public class LoadScreen
    {
        /// <summary>
        /// What is shown for each GameSettings.GameStatus, in the enum's order.
        /// </summary>
        private static readonly string[] StatusText = { "Writing save..." };

        public LoadScreen()
        {
            m_events = new Queue<KeyValuePair<GameSettings.GameStatus, LightSpinLock>>();
            m_background = new ScreenSprite(new Handle<Texture2D>("ui_blankwhite"));
            m_background.Tint = new Color(0, 0, 0, 160);
            m_text = new ScreenText(new Handle<SpriteFont>("fnt_teen"), new Vector2(0.5f, 0.45f), new Vector2(0.6f, 0.1f));
            m_text.Alignment = ScreenText.Justification.Centered;
        }

        /// <summary>
        /// Queues the status and returns its lock, already entered; release it when the work is done.
        /// </summary>
        public LightSpinLock Queue(GameSettings.GameStatus status)
        {
            LightSpinLock eventLock = new LightSpinLock();
            eventLock.Enter();
            m_events.Enqueue(new KeyValuePair<GameSettings.GameStatus, LightSpinLock>(status, eventLock));
            return eventLock;
        }

        public void Draw(Renderer renderer)
        {
            while (m_events.Count > 0 && !m_events.Peek().Value.IsHeld)
            {
                m_events.Dequeue();
            }
            if (m_events.Count == 0)
            {
                return;
            }

            m_text.Text.Length = 0;
            m_text.Text.Append(StatusText[(int)m_events.Peek().Key]);
            renderer.Push(m_background);
            renderer.Push(m_text);
            renderer.FlushSprites();
        }

        private Queue<KeyValuePair<GameSettings.GameStatus, LightSpinLock>> m_events;
        private ScreenSprite m_background;
        private ScreenText m_text;
    }
}
