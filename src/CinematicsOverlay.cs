/*
 * Shows timed two-line subtitles for cutscenes. The constructor builds two centered text lines and
 * a table of named dialogs, each a list of Subtitle entries. AddSubtitle queues a dialog's
 * entries, Update counts down the front entry each frame and advances when it runs out, and
 * UpdateText copies the front entry into the two text lines. Draw then hands the text to the
 * renderer. Update must be called every frame for entries to advance, and nothing new is visible
 * until AddSubtitle or UpdateText has run.
 */
#region Using Statements
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
#endregion

namespace ProjectB
{
    public class CinematicsOverlay
    {
        // Subtitle structure
        public struct Subtitle
        {
            /// <summary>
            /// Time and TimeLeft start equal and only TimeLeft is counted down, on the queued copy.
            /// Because Subtitle is a struct, the entries kept in the dialog table never lose time,
            /// so a dialog can be queued again at full length.
            /// </summary>
            public Subtitle(string first, string second, float time, Color color)
            {
                First = first;
                Second = second;
                Time = time;
                TimeLeft = time;
                Color = color;
            }

            public string   First;
            public string   Second;
            public float    Time;
            public float    TimeLeft;
            public Color    Color;
        };

        // construct a blank overlayer
        public CinematicsOverlay()
        {
            // text
            m_screenSprites = new List<ScreenSprite>(10);
            m_screenText = new List<ScreenText>(10);

            // text positioning
            Handle<SpriteFont> font = new Handle<SpriteFont>("fnt_teen");
            // Scale and position are fractions of the screen. The second line sits one line height
            // (0.08) below the first, which puts it at (0.5, 0.83).
            Vector2 scale = new Vector2(0.8f, 0.08f);
            Vector2 renderPosition = new Vector2(0.5f, 0.75f);
            Vector2 lineOffset = new Vector2(0.0f, scale.Y);

            ScreenText text = new ScreenText(font, renderPosition, scale);
            text.Alignment = ScreenText.Justification.Centered;
            // Text starts empty, so nothing shows until a subtitle is queued.
            text.Text.Length = 0;
            m_screenTextLine1 = text;
            m_screenText.Add(text);

            text = new ScreenText(font, renderPosition + lineOffset, scale);
            text.Alignment = ScreenText.Justification.Centered;
            text.Text.Length = 0;
            m_screenTextLine2 = text;
            m_screenText.Add(text);

            // text queue
            m_subtitles = new Deque<Subtitle>(50);
            m_subtitleDialog = new Dictionary<Handle<string>, List<Subtitle>>(10);

            // colors
            Color green = new Color(0.1f, 1.0f, 0.1f, 1.0f);
            Color orange = new Color(1.0f, 0.5f, 0.1f, 1.0f);
            List<Subtitle> subtitle;

            // sleeping text
            subtitle = new List<Subtitle>(1);
            m_subtitleDialog.Add(new Handle<string>("sleeping"), subtitle);

            subtitle.Add(new Subtitle("Zzzzz", null, 3.0f, green));
            subtitle.Add(new Subtitle("You made it this far.", null, 1000.0f, orange));

            // intro sequence
            subtitle = new List<Subtitle>(15);
            m_subtitleDialog.Add(new Handle<string>("intro"), subtitle);

            // Entries come in pairs that repeat the same First text. The top line stays in place
            // while the second line appears once the first entry's time runs out.
            subtitle.Add(new Subtitle("Huh...", null, 1.0f, green));
            subtitle.Add(new Subtitle("Huh...", "What was that?", 1.0f, green));

            subtitle.Add(new Subtitle("Over here...", null, 2.0f, orange));
            subtitle.Add(new Subtitle("Over here...", "The bird.", 2.0f, orange));

            subtitle.Add(new Subtitle("Well, I'm a kite!", null, 1.0f, green));
            subtitle.Add(new Subtitle("Well, I'm a kite!", "And a bit tired, actually.", 2.0f, green));

            subtitle.Add(new Subtitle("You're a bit weak.", null, 1.0f, orange));
            subtitle.Add(new Subtitle("You're a bit weak.", "You've gotta clean up these gates.", 2.0f, orange));

            subtitle.Add(new Subtitle("That thing?", null, 1.0f, green));
            subtitle.Add(new Subtitle("That thing?", "What do you mean?", 1.0f, green));

            subtitle.Add(new Subtitle("Dirty, dusty, old, tainted.", null, 1.0f, orange));
            subtitle.Add(new Subtitle("Dirty, dusty, old, tainted.", "Haunted...", 0.5f, orange));

            subtitle.Add(new Subtitle("Haunted!", null, 1.0f, green));

            subtitle.Add(new Subtitle("They need to be purified,", null, 1.5f, orange));
            subtitle.Add(new Subtitle("They need to be purified,", " what else are you going to do?", 1.5f, orange));

            subtitle.Add(new Subtitle("I... I guess.", null, 1.0f, green));
            subtitle.Add(new Subtitle("Don't sweat it.", null, 1.0f, orange));
            subtitle.Add(new Subtitle("Don't sweat it.", "I'll fly with you.", 1.0f, orange));
        }

        public void Update(RunTime runTime)
        {
            int count = m_subtitles.Count;
            if (count > 0)
            {
                // PeekFront returns a copy of the struct, so the new TimeLeft is only kept by
                // popping the front and pushing the updated copy back. For example, TimeLeft 1.0
                // with FrameTime 0.016 stores 0.984.
                Subtitle subtitle = m_subtitles.PeekFront();
                float timeleft = subtitle.TimeLeft - runTime.FrameTime;
                if (timeleft > 0)
                {
                    subtitle.TimeLeft = timeleft;
                    m_subtitles.PopFront();
                    m_subtitles.PushFront(subtitle);
                }
                else
                {
                    // Once TimeLeft reaches zero or below, the entry is dropped and the leftover
                    // time is not carried over. For example, 0.01 left with a 0.016 frame ends at
                    // -0.006, and the next entry still starts with its full time.
                    m_subtitles.PopFront();
                    UpdateText();
                }
            }
        }

        /// <summary>
        /// Clears both lines and refills them from the front entry. With an empty queue both lines
        /// stay blank and the tint is left unchanged. A null First or Second leaves that line
        /// empty.
        /// </summary>
        public void UpdateText()
        {
            m_screenTextLine1.Text.Length = 0;
            m_screenTextLine2.Text.Length = 0;

            if (m_subtitles.Count > 0)
            {
                Subtitle subtitle = m_subtitles.PeekFront();
                m_screenTextLine1.Tint = subtitle.Color;
                m_screenTextLine2.Tint = subtitle.Color;
                if (subtitle.First != null)
                {
                    m_screenTextLine1.Text.Append(subtitle.First);
                }

                if (subtitle.Second != null)
                {
                    m_screenTextLine2.Text.Append(subtitle.Second);
                }
            }
        }

        /// <summary>
        /// Empties the queue and both lines without touching the tints, so the next queued dialog
        /// starts from a blank screen.
        /// </summary>
        public void Reset()
        {
            m_subtitles.Clear();
            m_screenTextLine1.Text.Length = 0;
            m_screenTextLine2.Text.Length = 0;
        }

        /// <summary>
        /// Appends a copy of each entry of the named dialog to the back of the queue, clearing the
        /// queue first when clearQueue is set, and then refreshes the text. An unknown handle
        /// changes nothing, even when clearQueue is true.
        /// </summary>
        public void AddSubtitle(Handle<string> dialogHandle, bool clearQueue)
        {
            bool exists = m_subtitleDialog.ContainsKey(dialogHandle);
            if (exists)
            {
                if (clearQueue)
                {
                    m_subtitles.Clear();
                }

                List<Subtitle> subtitles = m_subtitleDialog[dialogHandle];
                int count = subtitles.Count;
                for (int i = 0; i < count; ++i)
                {
                    Subtitle subtitle = subtitles[i];
                    m_subtitles.PushBack(subtitle);
                }

                UpdateText();
            }
        }

        /// <summary>
        /// Pushes the sprite list and text list to the renderer and flushes them immediately. The
        /// runTime argument is not read here.
        /// </summary>
        public void Draw(Renderer renderer, RunTime runTime)
        {
            renderer.Push(m_screenSprites);
            renderer.Push(m_screenText);
            renderer.FlushSprites();
        }

        // default text color
        private Color DefaultTextColor = new Color(1.0f, 0.9f, 0.5f, 1.0f);

        // Basic geometry data
        private List<ScreenSprite> m_screenSprites;

        // Text data
        private List<ScreenText> m_screenText;
        private ScreenText m_screenTextLine1;
        private ScreenText m_screenTextLine2;

        /// <summary>
        /// Holds pending entries in play order. Only the front entry is shown and counted down.
        /// </summary>
        private Deque<Subtitle> m_subtitles;
        /// <summary>
        /// Maps each dialog name to its entries. It is filled in the constructor and only read
        /// afterwards.
        /// </summary>
        private Dictionary<Handle<string>, List<Subtitle>> m_subtitleDialog;
    }
}
