/*
 * Checks the Controller and the scene flow it drives on the shared game. Key presses are fed as
 * keyboard states, either to the Controller alone or through GameFixture.Frame, which also runs
 * the scenes. Space acts as button A, F as button B and S as the left stick pointing down. The
 * scene tests go from the main menu to a scene, check it, and return with Enter. Overlay text is
 * read from private fields by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ProjectB;
using Xunit;

namespace ProjectB.Tests
{
    [Collection("Game")]
    public class ControlsTests
    {
        private readonly GameManager m_game;

        public ControlsTests(GameFixture fixture)
        {
            m_game = fixture.Game;
        }

        /// <summary>
        /// Feeds the Controller one frame of keys (mouse and gamepad idle).
        /// </summary>
        private void Feed(float frameTime, params Keys[] keys)
        {
            m_game.Controller.Update(GameFixture.Step(frameTime), new KeyboardState(keys), new MouseState(), new GamePadState());
        }

        /// <summary>
        /// One game frame with the given keys down: input, then the scenes.
        /// </summary>
        private void Frame(float frameTime, params Keys[] keys)
        {
            GameFixture.Frame(m_game, frameTime, keys);
        }

        /// <summary>
        /// A push of the key then a frame with it up.
        /// </summary>
        private void Tap(Keys key)
        {
            Frame(0.25f, key);
            Frame(0.25f);
        }

        /// <summary>
        /// Moves to the top of the main menu, then down to the item, and chooses it with A.
        /// </summary>
        private void ChooseMenuItem(int index)
        {
            // A one-second frame lets the menu settle and confirms the menu is the current scene.
            Frame(1.0f);
            Assert.Equal(ScenarioManager.Scene.MainMenu, m_game.Scenarios.CurrentScene);
            for (int i = 0; i < 3; ++i)
            {
                Tap(Keys.Up);
            }
            for (int i = 0; i < index; ++i)
            {
                Tap(Keys.Down);
            }
            // Space is the A button, which chooses the item.
            Tap(Keys.Space);
        }

        private void BackToMenu()
        {
            // Enter leaves the scene, and a one-second frame lets the menu come back.
            Tap(Keys.Enter);
            Frame(1.0f);
            Assert.Equal(ScenarioManager.Scene.MainMenu, m_game.Scenarios.CurrentScene);
        }

        [Fact]
        public void AUseRepeatsOnlyAfterItsDelayAndPushedIsOnlyTheFirstFrame()
        {
            Controller controller = m_game.Controller;
            // A one-second frame with nothing held clears any button state left by earlier tests.
            Feed(1.0f);
            Feed(0.1f, Keys.Space);
            Assert.True(controller.Pushed(Button.A));
            Assert.True(controller.UseButton(Button.A, 0.25f));
            // Used this frame: a second caller waits its delay, but delay 0 is granted every call.
            Assert.False(controller.UseButton(Button.A, 0.25f));
            Assert.True(controller.UseButton(Button.A, 0.0f));

            Feed(0.1f, Keys.Space);
            Assert.False(controller.Pushed(Button.A));
            // On the second frame the button is held: no longer a push, but still pressed.
            Assert.True(controller.Pressed(Button.A));
            // Only 0.1 s has passed since the use at the push, short of the 0.25 s delay.
            Assert.False(controller.UseButton(Button.A, 0.25f));
            Feed(0.2f, Keys.Space);
            Assert.True(controller.UseButton(Button.A, 0.25f));
            // The held time starts at the push frame and adds the later frames, 0.1 + 0.2 = 0.3,
            // which also passes the 0.25 s delay since the use.
            Assert.Equal(0.3f, controller.TimeHeld(Button.A), 3);

            // A click use is one per push however long it is held.
            Assert.False(controller.UseButton(Button.A, 0.0f, true));
            Feed(1.0f, Keys.Space);
            Assert.False(controller.UseButton(Button.A, 0.25f, true));
            // Releasing the button resets its held time to zero.
            Feed(0.1f);
            Assert.Equal(0.0f, controller.TimeHeld(Button.A));
            Feed(0.1f, Keys.Space);
            Assert.True(controller.UseButton(Button.A, 0.25f, true));
            // The release frame keeps the held Space from carrying into other tests.
            Feed(1.0f);
        }

        [Fact]
        public void AClickIsStillUsableOnTheFrameItIsReleased()
        {
            // KiteController asks only in its fixed steps, which can miss the frame of the push.
            Controller controller = m_game.Controller;
            Feed(1.0f);
            // F is the B button; it is pushed for one frame and released on the next.
            Feed(0.02f, Keys.F);
            Feed(0.02f);
            // On the release frame the button is no longer held, so a plain use fails, but the
            // click use is granted once.
            Assert.False(controller.UseButton(Button.B, 0.01f, true));
            Assert.True(controller.UseButtonClick(Button.B, 0.01f, true));
            Assert.False(controller.UseButtonClick(Button.B, 0.01f, true));
            Feed(0.02f);
            // A frame later the click is gone, even with no delay and a non-click use.
            Assert.False(controller.UseButtonClick(Button.B, 0.0f, false));
            Feed(1.0f);
        }

        [Fact]
        public void TheLeftStickPointsDirectionsLikeThePad()
        {
            Controller controller = m_game.Controller;
            Feed(1.0f, Keys.S);
            // The stick moved from rest, so its change over the frame equals its position.
            Assert.Equal(new Vector2(0.0f, -1.0f), controller.AnalogL);
            Assert.Equal(new Vector2(0.0f, -1.0f), controller.AnalogDeltaL);
            Assert.False(controller.Pressed(Button.PadD));
            // The stick counts as the pad's down direction without pressing the pad button itself.
            Assert.True(controller.DirectionalPressed(Button.PadD));
            Assert.True(controller.UseDirectional(Button.PadD, 0.2f));
            Assert.False(controller.DirectionalPressed(Button.PadU));
            Feed(1.0f);
        }

        [Fact]
        public void MenuChoicesReachTheirScenes()
        {
            // Item 1 starts a new game, item 2 opens the builder and item 0 continues with the
            // world in memory.
            ChooseMenuItem(1);
            Assert.Equal(ScenarioManager.Scene.Game, m_game.Scenarios.CurrentScene);
            Assert.True(m_game.Scenarios.World.GameLoaded);
            BackToMenu();

            ChooseMenuItem(2);
            Assert.Equal(ScenarioManager.Scene.WorldBuilder, m_game.Scenarios.CurrentScene);
            BackToMenu();

            // The world in memory goes on flying.
            ChooseMenuItem(0);
            Assert.Equal(ScenarioManager.Scene.Game, m_game.Scenarios.CurrentScene);
            BackToMenu();
        }

        [Fact]
        public void BackAndEscapeOpenTheOverlayThatPausesFlyingAndEnterGoesToTheMenu()
        {
            ChooseMenuItem(1);
            GameMetricData metrics = m_game.Scenarios.World.MetricData;
            float played = metrics.TimePlayed;
            Frame(0.25f);
            // Time played grows while flying.
            Assert.True(metrics.TimePlayed > played);

            Tap(Keys.Back);
            played = metrics.TimePlayed;
            Frame(0.25f);
            // With the overlay open, time played does not move.
            Assert.Equal(played, metrics.TimePlayed);

            // A second Back closes the overlay and flying goes on.
            Tap(Keys.Back);
            played = metrics.TimePlayed;
            Frame(0.25f);
            Assert.True(metrics.TimePlayed > played);

            Tap(Keys.Escape);
            played = metrics.TimePlayed;
            Frame(0.25f);
            Assert.Equal(played, metrics.TimePlayed);
            // Escape opens the same overlay; the scene stays Game until Enter.
            Assert.Equal(ScenarioManager.Scene.Game, m_game.Scenarios.CurrentScene);
            BackToMenu();
        }

        [Fact]
        public void NewGameShowsTheIntroSubtitlesInOrder()
        {
            ChooseMenuItem(1);
            CinematicsOverlay cinematics = m_game.Scenarios.World.Cinematics;
            List<string> shown = new List<string> { Subtitle(cinematics) };
            // 28 quarter-second frames cover 7 s of the intro; a subtitle is recorded each time it
            // changes.
            for (int i = 0; i < 28; ++i)
            {
                Frame(0.25f);
                if (Subtitle(cinematics) != shown[shown.Count - 1])
                {
                    shown.Add(Subtitle(cinematics));
                }
            }
            // Each entry is the first line and the second line joined by "|", so a line that
            // appears alone shows as text followed by "|".
            string[] expected = { "Huh...|", "Huh...|What was that?", "Over here...|", "Over here...|The bird.", "Well, I'm a kite!|" };
            Assert.Equal(expected, shown.Take(expected.Length));
            BackToMenu();
        }

        [Fact]
        public void TabShowsTheDebugOverlayOnlyWhileHeld()
        {
            Frame(1.0f);
            Frame(0.6f, Keys.Tab);
            Scenario debug = Scenarios()[(int)ScenarioManager.Scene.DebugOverlay];
            Assert.False(debug.Hidden);
            // Half a second and more in one 0.6 s frame: 600 ms, 2 frames a second.
            Assert.EndsWith(" ms  2 fps", Text(debug, "m_text"));
            // With Tab released, the overlay is hidden on the next frame.
            Frame(0.1f);
            Assert.True(debug.Hidden);
        }

        private List<Scenario> Scenarios()
        {
            // The scene list is private to ScenarioManager and indexed by the Scene enum's value.
            return (List<Scenario>)typeof(ScenarioManager).GetField("m_scenarios", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_game.Scenarios);
        }

        private static string Text(object owner, string field)
        {
            FieldInfo info = owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
            return ((ScreenText)info.GetValue(owner)).Text.ToString();
        }

        private static string Subtitle(CinematicsOverlay cinematics)
        {
            // The two subtitle lines are joined with "|", the form the expected list uses.
            return Text(cinematics, "m_screenTextLine1") + "|" + Text(cinematics, "m_screenTextLine2");
        }
    }
}
