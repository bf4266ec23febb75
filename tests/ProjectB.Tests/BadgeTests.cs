/*
 * Checks the badges kept by TriggerManager. A badge is earned once, when the figure it watches in
 * the world's metric data passes its mark, and its earn date is then fixed. That date goes out
 * through ExportData and comes back when a TriggerManager is built from the same metric data.
 * Reset and importing fresh metric data clear every badge. The overlay's badge grid is driven with
 * key presses and read back through a private field.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using ProjectB;
using Xunit;

namespace ProjectB.Tests
{
    [Collection("Game")]
    public class BadgeTests
    {
        private readonly GameManager m_game;

        public BadgeTests(GameFixture fixture)
        {
            m_game = fixture.Game;
        }

        /// <summary>
        /// Badges are found by their resolved display name; List.Find gives null when no badge has
        /// that name.
        /// </summary>
        private Trigger Badge(TriggerManager triggers, string name)
        {
            return triggers.TriggerList.Find(t => m_game.Strings.Get(t.Name) == name);
        }

        [Fact]
        public void BadgeIsEarnedOnceWhenItsFigurePassesItsMark()
        {
            World world = new World(m_game);
            world.MetricData.FlyMeters = 99.0f;
            world.Triggers.Update(GameFixture.Step(0.016f), world);
            // 99 meters is below the mark, so the badge stays unearned.
            Assert.False(Badge(world.Triggers, "Off the Ground").Earned);

            world.MetricData.FlyMeters = 101.0f;
            world.Triggers.Update(GameFixture.Step(0.016f), world);
            Trigger earned = Badge(world.Triggers, "Off the Ground");
            Assert.True(earned.Earned);
            // The earn date comes from the clock when the badge is earned, so it lies within the
            // last minute.
            Assert.InRange(DateTime.Now - earned.DateTimeEarned, TimeSpan.Zero, TimeSpan.FromMinutes(1));

            world.MetricData.FlyMeters = 500.0f;
            world.Triggers.Update(GameFixture.Step(0.016f), world);
            // A later update, even with a much larger figure, keeps the first earn date, and no
            // other badge is earned along the way.
            Assert.Equal(earned.DateTimeEarned, Badge(world.Triggers, "Off the Ground").DateTimeEarned);
            Assert.Single(world.Triggers.TriggerList, t => t.Earned);
        }

        [Fact]
        public void EachBadgeWatchesItsOwnFigure()
        {
            World world = new World(m_game);
            // Anchoring earns "Tied Down" and 300 seconds played earns "Time Aloft"; fly meters
            // and the other figures are left as a new world has them, so the other two badges stay
            // unearned.
            world.Kite.Anchored = true;
            world.MetricData.TimePlayed = 300.0f;
            world.Triggers.Update(GameFixture.Step(0.016f), world);
            Assert.True(Badge(world.Triggers, "Tied Down").Earned);
            Assert.True(Badge(world.Triggers, "Time Aloft").Earned);
            Assert.False(Badge(world.Triggers, "Off the Ground").Earned);
            Assert.False(Badge(world.Triggers, "Purifier").Earned);
        }

        [Fact]
        public void EarnDateSurvivesExportAndImport()
        {
            World world = new World(m_game);
            world.Kite.Anchored = true;
            world.Triggers.Update(GameFixture.Step(0.016f), world);
            // ExportData writes the earn dates into the metric data that the next constructor
            // reads.
            world.Triggers.ExportData(world.MetricData);

            // A world built from saved data imports the dates through its TriggerManager.
            TriggerManager loaded = new TriggerManager(m_game, world.MetricData);
            Trigger badge = Badge(loaded, "Tied Down");
            Assert.True(badge.Earned);
            Assert.Equal(Badge(world.Triggers, "Tied Down").DateTimeEarned, badge.DateTimeEarned);
            Assert.Single(loaded.TriggerList, t => t.Earned);
        }

        [Fact]
        public void EveryBadgeOfAFullLastRowCanBeSelected()
        {
            World world = new World(m_game);
            // Strings.Add gives handles for the new texts, and the added badge becomes the fifth
            // of the list, one more than the four named here.
            Trigger fifth = new Trigger { Name = m_game.Strings.Add("Fifth"), Description = m_game.Strings.Add("The fifth badge.") };
            world.Triggers.TriggerList.Add(fifth);
            GameOverlay overlay = new GameOverlay(m_game, world);
            overlay.UpdateBadgeLayoutData(world.Triggers);
            // The selected badge's name is read from the overlay's private text field, as the
            // tests can read nothing else of the grid.
            FieldInfo name = typeof(GameOverlay).GetField("m_badgeTextName", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<Keys, string> press = key =>
            {
                // Keys are released before each press so every press is a new push rather than a
                // held key.
                GameFixture.ReleaseInput(m_game);
                m_game.Controller.Update(GameFixture.Step(0.25f), new KeyboardState(key), new MouseState(), new GamePadState());
                overlay.UpdateBadgeMode(GameFixture.Step(0.25f));
                overlay.UpdateBadgeDisplay();
                return ((ScreenText)name.GetValue(overlay)).Text.ToString();
            };
            try
            {
                // Five badges fill the one row: Right steps along it, Left from the first wraps to
                // the fifth, Down on the last row keeps the column.
                Assert.Equal("Time Aloft", press(Keys.Right));
                Assert.Equal("Off the Ground", press(Keys.Left));
                Assert.Equal("Fifth", press(Keys.Left));
                Assert.Equal("Fifth", press(Keys.Down));
                // Right from the fifth badge, the end of the row, wraps back to the first.
                Assert.Equal("Off the Ground", press(Keys.Right));
            }
            finally
            {
                // Keys are released even when an assert fails, so no key carries over into the
                // next test.
                GameFixture.ReleaseInput(m_game);
            }
        }

        [Fact]
        public void ResetAndNewMetricDataClearEarnedBadges()
        {
            World world = new World(m_game);
            world.Kite.Anchored = true;
            world.Triggers.Update(GameFixture.Step(0.016f), world);
            world.Triggers.Reset();
            Assert.DoesNotContain(world.Triggers.TriggerList, t => t.Earned);

            // New metric data has no dates, so importing it over an earned badge clears it.
            world.Triggers.Update(GameFixture.Step(0.016f), world);
            // The badge earned again by the update above is cleared by the import.
            world.Triggers.ImportData(new GameMetricData());
            Assert.DoesNotContain(world.Triggers.TriggerList, t => t.Earned);
        }
    }
}
