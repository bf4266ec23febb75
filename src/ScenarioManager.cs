#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
#endregion

namespace ProjectB
{
    /// <summary>
    /// Owns one slot per Scene value and a stack of requested scenes; the front of that stack is
    /// the current scene, and only unpaused slots update and only unhidden slots draw.
    /// </summary>
    public class ScenarioManager
    {
        /// <summary>
        /// An enumeration of the different scenes the the ScenarioManager can handle.
        /// NOTE: these values should be co-ordinated with the Scenario list, ie: Game is scenario[0]
        /// </summary>
        public enum Scene
        {
            Game = 0,
            WorldBuilder = 1,
            GameOverlay = 2,
            MainMenu = 3,
            MessageOverlay = 4,
            MessageOverlay2 = 5,
            DebugOverlay = 6,
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ScenarioManager(GameManager game)
        {
            m_game = game;
            m_world = new World(game);

            // insert all the different scenarios
            m_scenarios = new List<Scenario>(ScenarioCount);
            // Scenes are pushed onto the front of this stack on every switch and never popped, so
            // it grows with each switch.
            m_sceneCall = new Deque<Scene>(ScenarioCount);
            for (int i = 0; i < ScenarioCount; ++i)
            {
                m_scenarios.Add(null);
            }
            // Only the main menu is built up front; the other scene slots stay null until first
            // requested.
            m_scenarios[(int)Scene.MainMenu] = new MenuScreen(game);

            // start at the main menu scene
            RequestScene(Scene.MainMenu, new RunTime());

            // Message Overlay
            // right side
            MessageOverlayRight = new MessageOverlay(game, false, 0.75f, false);
            MessageOverlayLeft = new MessageOverlay(game, true, 0.75f, false);
            m_scenarios[(int)Scene.MessageOverlay] = MessageOverlayRight;
            m_scenarios[(int)Scene.MessageOverlay2] = MessageOverlayLeft;
            // hidden and paused
            PauseHidden(Scene.MessageOverlay, false, false);
            PauseHidden(Scene.MessageOverlay2, false, false);

            // quad for fade-in
            m_fadeInScreen = new ScreenSprite(new Handle<Texture2D>("ui_blankwhite"));
            m_fadeInScreen.Scale = new Vector2(1.0f);
            m_fadeInScreen.Tint = Color.Black;
            m_fadeInScreen.Depth = 0.0f;
            m_timeSinceFade = 0.0f;
            m_fadeIn = true;

            // start the game without the overlay
            m_activateGameOverlay = false;
        }

        /// <summary>
        /// Helper function
        /// </summary>
        private void PauseHidden(Scene mode, bool paused, bool hidden)
        {
            // Null slots are skipped, so this is a no-op for scenes not built yet.
            Scenario s = m_scenarios[(int)mode];
            if (s != null)
            {
                m_scenarios[(int)mode].Hidden = hidden;
                m_scenarios[(int)mode].Paused = paused;
            }
        }

        public World World 
        { 
            get { return m_world; } 
        }

        // initialize the current scene
        private void InitializeScene(Scene scene)
        {
            // MainMenu and the two message overlays have no case here, because the constructor
            // fills those slots directly.
            switch (scene)
            {
                case Scene.WorldBuilder:
                    m_scenarios[(int)Scene.WorldBuilder] = new WorldBuilder(m_game, m_world);
                    break;

                case Scene.Game:
                    m_scenarios[(int)Scene.Game] = new FlyMode(m_game, m_world);
                    break;

                case Scene.GameOverlay:
                    m_scenarios[(int)Scene.GameOverlay] = new GameOverlay(m_game, m_world);
                    break;

                case Scene.DebugOverlay:
                    m_scenarios[(int)Scene.DebugOverlay] = new DebugOverlay(m_game);
                    break;
            }
        }

        /// <summary>
        /// Request the active state
        /// </summary>
        /// <param name="scene">Scene to activate</param>
        public void RequestScene(Scene scene, RunTime runTime)
        {
            // On the very first request the stack is empty, so there is no current scene to pause
            // or end.
            if (m_sceneCall.Count > 0)
            {
                Scene current = m_sceneCall.PeekFront();

                // check if we're trying to switch scenes
                // if we're trying to switch to the same scene we're currently at
                // just close our eyes for a minute or two :
                if (scene == current)
                {
                    // if our game overlay is open then get handled by the cae below
                    if (m_activateGameOverlay)
                    {
                        DeactivateOverlay(runTime);
                    }
                    return;
                }

                // pause and hide the current scenario
                PauseHidden(current, true, true);

                // call the end of the scene switch
                m_scenarios[(int)current].SwitchModeEnd(runTime);
            }

            // check if we need to initialize this scene
            Scenario s = m_scenarios[(int)scene];
            // A scene is built on first use and then kept, so leaving and re-entering it reuses
            // the same instance.
            if (s == null)
            {
                InitializeScene(scene);
            }

            // collect all unused memory
            GC.Collect();
            
            // Unhide and unpause
            PauseHidden(scene, false, false);

            // now trigger the new scene
            m_scenarios[(int)scene].SwitchModeStart(runTime);

            // and update the request stack
            m_sceneCall.PushFront(scene);

            // now fade in the scene
            FadeIn();

            // If were trying to switch scenes - then lets deactivate the game overlay and reset the world timestep
            if (m_activateGameOverlay) 
            {
                DeactivateOverlay(runTime);
            }
        }

        /// <summary>
        /// Request the current requested stack on state
        /// </summary>
        public void RequestLastScene(RunTime runTime)
        {
            // Needs at least two entries; PeekFromFront(1) is the scene below the current one.
            // Switching to it pushes it again rather than popping.
            if (m_sceneCall.Count >= 2)
            {
                RequestScene(m_sceneCall.PeekFromFront(1), runTime);
            }
        }

        /// <summary>
        /// Get the requested game state of the game.
        /// </summary>
        public Scene CurrentScene 
        { 
            // Throws or misbehaves if read before any scene is requested; the constructor requests
            // MainMenu so the stack is never empty afterwards.
            get { return m_sceneCall.PeekFront(); } 
        }

        /// <summary>
        /// Update the current state
        /// </summary>
        /// <param name="runTime">Update time</param>
        public void Update(RunTime runTime)
        {
            // Debug overlay
            bool debugOverlay = Game.Controller.KeyState.IsKeyDown(Keys.Tab);
            // Tab, or Back held while Start is used, shows the debug overlay only while held; it
            // is paused and hidden again on any frame without input.
            debugOverlay |= Game.Controller.Pressed(Button.Back) && Game.Controller.UseButton(Button.Start, 0.0f);
            if (debugOverlay && m_scenarios[(int)Scene.DebugOverlay] == null)
            {
                InitializeScene(Scene.DebugOverlay);
            }
            PauseHidden(Scene.DebugOverlay, !debugOverlay, !debugOverlay);

            // check if the state is in a scene that supports an overlay or not
            bool hasOverlay = CurrentScene == Scene.WorldBuilder || CurrentScene == Scene.Game;

            // if not any scene (i.e. menu screen) do the normal mode switch
            if (CurrentScene != Scene.MainMenu)
            {
                // special case
                if (!hasOverlay || m_activateGameOverlay)
                {
                    // In scenes without an overlay, or while the overlay is open, Start returns to
                    // the main menu.
                    if (Game.Controller.UseButton(Button.Start, 0.2f, true))
                    {
                        RequestScene(Scene.MainMenu, runTime);
                    }
                }
                else
                {
                    // Triggers are only updated while flying or editing with the overlay closed.
                    m_world.Triggers.Update(runTime, m_world);

                    bool gameMenu = Game.Controller.UseButton(Button.Start, 0.1f, true);
                    // Back, or Start pressed together with Escape, opens the overlay; Start alone
                    // goes to the main menu.
                    if (Game.Controller.UseButton(Button.Back, 0.2f) || ((gameMenu && Game.Controller.KeyState.IsKeyDown(Keys.Escape))))
                    {
                        ActivateOverlay(runTime);
                    }
                    else if (gameMenu)
                    {
                        RequestScene(Scene.MainMenu, runTime);
                    }
                }
            }

            // Closes the overlay if the current scene no longer supports one, or when Back is
            // used.
            if (m_activateGameOverlay)
            {
                // special case
                if (!hasOverlay || Game.Controller.UseButton(Button.Back, 0.2f, true))
                {
                    DeactivateOverlay(runTime);
                }
            }

            // Update all the scenarios
            int sceneCount = m_scenarios.Count;
            // Scenarios update in slot order, so lower Scene values update first.
            for (int i = 0; i < sceneCount; ++i)
            {
                // check if their updating
                if (m_scenarios[i] != null && m_scenarios[i].Paused == false)
                {
                    m_scenarios[i].Update(runTime);
                }
            }

            if (m_fadeIn)
            {
                // The black quad's alpha falls from 1 to 0 over one second of frame time, e.g.
                // 0.25 s in gives alpha 0.75.
                if (m_timeSinceFade < 1.0f)
                {
                    m_timeSinceFade += runTime.FrameTime;
                    m_fadeInScreen.Tint = new Color(0.0f, 0.0f, 0.0f, 1.0f - m_timeSinceFade);
                }
                else
                {
                    m_fadeIn = false;
                }
            }
        }

        public void ActivateOverlay(RunTime runTime)
        {
            // Built lazily the first time the overlay opens.
            if (m_scenarios[(int)Scene.GameOverlay] == null)
            {
                InitializeScene(Scene.GameOverlay);
            }

            m_scenarios[(int)Scene.GameOverlay].SwitchModeStart(runTime);
            PauseHidden(Scene.GameOverlay, false, false);
            m_activateGameOverlay = true;

            // The underlying scene stays visible but paused behind the overlay.
            PauseHidden(CurrentScene, true, false);
        }

        public void DeactivateOverlay(RunTime runTime)
        {
            // Assumes the overlay slot was built; it is only reached after ActivateOverlay has set
            // the flag.
            m_scenarios[(int)Scene.GameOverlay].SwitchModeEnd(runTime);
            m_activateGameOverlay = false;
            PauseHidden(Scene.GameOverlay, true, true);

            // now continue running the world
            PauseHidden(CurrentScene, false, false);
        }

        /// <summary>
        /// Fade in the current scene
        /// </summary>
        public void FadeIn()
        {
            // Restarts the one-second fade from fully black.
            m_timeSinceFade = 0.0f;
            m_fadeIn = true;
        }

        public void Draw(RunTime runTime)
        {
            int sceneCount = m_scenarios.Count;
            for (int i = 0; i < sceneCount; ++i)
            {
                // check if their visible
                if (m_scenarios[i] != null && m_scenarios[i].Hidden == false)
                {
                    // Slots draw in index order, so higher Scene values draw on top.
                    m_scenarios[i].Draw(Game.Renderer, runTime);
                }
            }

            // The fade quad is pushed after all scenarios so it covers them.
            if (m_fadeIn)
            {
                Game.Renderer.Push(m_fadeInScreen);
                Game.Renderer.FlushSprites();
            }
        }

        public void Unload()
        {
        }

        /// <summary>
        /// Where to place the overlay trigger button (Back or Start)
        /// </summary>
        public const Button GameOverlayButton = Button.Back;

        // Members
        private GameManager             m_game;
        private World                   m_world;
        private List<Scenario>          m_scenarios;
        private bool                    m_activateGameOverlay;
        private Deque<Scene>            m_sceneCall;
        private ScreenSprite            m_fadeInScreen;
        private float                   m_timeSinceFade;
        private bool                    m_fadeIn;
        public GameManager Game
        {
            get { return m_game; }
        }

        /// <summary>
        /// The message overlay used by external users to raise messages
        /// </summary>
        public MessageOverlay MessageOverlayLeft;
        public MessageOverlay MessageOverlayRight;

        /// <summary>
        /// Number of actual difference scenarios, absolutely must match the number
        /// of enum types stored in Scene
        /// </summary>
        private const int ScenarioCount = 7;
    }
}
