using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    /// <summary>
    /// The badges. Each watches one figure the world keeps and is earned once, when that figure
    /// reaches its mark. Earn dates are saved in GameMetricData.TriggerDates as DateTime ticks
    /// indexed by Key, 0 meaning not earned.
    /// </summary>
    public class TriggerManager
    {
        /// <summary>
        /// The figure a badge watches; a badge's Key is its figure.
        /// </summary>
        private enum Figure
        {
            FlyMeters,
            TimePlayed,
            GatesCleansed,
            Moored,
        }

        /// <summary>
        /// The mark of each figure, indexed by Figure: meters flown, seconds played, gates
        /// cleansed, and 1 for a line tied to a mooring.
        /// </summary>
        private static readonly float[] Marks = { 100.0f, 300.0f, 1.0f, 1.0f };

        public TriggerManager(GameManager game)
        {
            m_game = game;
            TriggerList = new List<Trigger>(Marks.Length);

            // Names and descriptions are data strings, which GameOverlay reads with Get.
            AddTrigger("Off the Ground", "Fly 100 meters.", "ui_go_aw_ico_fly");
            AddTrigger("Time Aloft", "Play for 5 minutes.", "ui_go_aw_ico_time");
            AddTrigger("Purifier", "Cleanse a gate.", "ui_go_aw_ico_gate");
            AddTrigger("Tied Down", "Tie your line to a mooring.", "ui_go_aw_ico_mooring");
        }

        public TriggerManager(GameManager game, GameMetricData data) : this(game)
        {
            ImportData(data);
        }

        /// <summary>
        /// Every badge, in Key order.
        /// </summary>
        public List<Trigger> TriggerList;

        public void Reset()
        {
            for (int i = 0; i < TriggerList.Count; i++)
            {
                Trigger trigger = TriggerList[i];
                trigger.Earned = false;
                trigger.DateTimeEarned = new DateTime();
                TriggerList[i] = trigger;
            }
        }

        /// <summary>
        /// Earns each badge whose figure has reached its mark, and tells the player through the
        /// right message overlay.
        /// </summary>
        public void Update(RunTime runTime, World world)
        {
            for (int i = 0; i < TriggerList.Count; i++)
            {
                Trigger trigger = TriggerList[i];
                if (!trigger.Earned && GetFigure((Figure)trigger.Key, world) >= Marks[trigger.Key])
                {
                    trigger.Earned = true;
                    trigger.DateTimeEarned = DateTime.Now;
                    TriggerList[i] = trigger;
                    m_game.Scenarios.MessageOverlayRight.AddMessage("Badge earned!", m_game.Strings.Get(trigger.Name));
                }
            }
        }

        public void ExportData(GameMetricData data)
        {
            if (data.TriggerDates == null)
            {
                data.TriggerDates = new long[TriggerList.Count];
            }
            for (int i = 0; i < TriggerList.Count; i++)
            {
                Trigger trigger = TriggerList[i];
                data.TriggerDates[trigger.Key] = trigger.Earned ? trigger.DateTimeEarned.Ticks : 0;
            }
        }

        /// <summary>
        /// Null TriggerDates, as in new metric data, leaves every badge unearned.
        /// </summary>
        public void ImportData(GameMetricData data)
        {
            Reset();
            if (data.TriggerDates != null)
            {
                for (int i = 0; i < TriggerList.Count; i++)
                {
                    Trigger trigger = TriggerList[i];
                    long ticks = data.TriggerDates[trigger.Key];
                    if (ticks != 0)
                    {
                        trigger.Earned = true;
                        trigger.DateTimeEarned = new DateTime(ticks);
                        TriggerList[i] = trigger;
                    }
                }
            }
        }

        private void AddTrigger(string name, string description, string icon)
        {
            Trigger trigger = new Trigger();
            trigger.Key = TriggerList.Count;
            trigger.Name = m_game.Strings.Add(name);
            trigger.Description = m_game.Strings.Add(description);
            trigger.Icon = new Handle<Texture2D>(icon);
            TriggerList.Add(trigger);
        }

        private static float GetFigure(Figure figure, World world)
        {
            switch (figure)
            {
                case Figure.FlyMeters:
                    return world.MetricData.FlyMeters;
                case Figure.TimePlayed:
                    return world.MetricData.TimePlayed;
                case Figure.GatesCleansed:
                    return world.Gates.CleansedCount;
                default:
                    return world.Kite.Anchored ? 1.0f : 0.0f;
            }
        }

        private GameManager m_game;
    }
}
