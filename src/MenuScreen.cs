using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ProjectB
{
    /// <summary>
    /// The main menu: up/down moves between the items and A (or Start, but not Escape) chooses one.
    /// </summary>
    public class MenuScreen : Scenario
    {
        private enum Item
        {
            Continue,
            NewGame,
            WorldBuilder,
            Quit
        }

        private static readonly string[] ItemNames = { "Continue", "New game", "World builder", "Quit" };

        public MenuScreen(GameManager game) : base(game)
        {
            Handle<SpriteFont> font = new Handle<SpriteFont>("fnt_teen");
            m_items = new List<ScreenText>(ItemNames.Length);
            for (int i = 0; i < ItemNames.Length; ++i)
            {
                ScreenText text = new ScreenText(font, new Vector2(0.5f, 0.35f + i * ItemSpacing), new Vector2(0.4f, 0.07f));
                text.Alignment = ScreenText.Justification.Centered;
                text.Text.Append(ItemNames[i]);
                m_items.Add(text);
            }
            m_selected = 0;
        }

        public override void Update(RunTime runTime)
        {
            Controller controller = Game.Controller;
            // Stops at the first and last item.
            if (controller.UseDirectional(Button.PadU, MoveDelay) && m_selected > 0)
            {
                --m_selected;
            }
            else if (controller.UseDirectional(Button.PadD, MoveDelay) && m_selected < m_items.Count - 1)
            {
                ++m_selected;
            }

            // Escape is Start too, but there it only opens and leaves the overlay.
            if (controller.UseButton(Button.A, ChooseDelay, true)
                || (!controller.KeyState.IsKeyDown(Keys.Escape) && controller.UseButton(Button.Start, ChooseDelay, true)))
            {
                Choose((Item)m_selected, runTime);
            }
        }

        private void Choose(Item item, RunTime runTime)
        {
            World world = Game.Scenarios.World;
            switch (item)
            {
                case Item.Continue:
                    // The world in memory goes on; without one the saved world is loaded.
                    if (world.GameLoaded || Game.GameSaves.LoadWorld(world))
                    {
                        Game.Scenarios.RequestScene(ScenarioManager.Scene.Game, runTime);
                    }
                    else
                    {
                        Game.Scenarios.MessageOverlayRight.AddMessage("Nothing to continue.", "Start a new game.");
                    }
                    break;

                case Item.NewGame:
                    world.NewGame();
                    world.GenerateNewWorld(Game);
                    world.Cinematics.AddSubtitle(new Handle<string>("intro"), true);
                    Game.Scenarios.RequestScene(ScenarioManager.Scene.Game, runTime);
                    break;

                case Item.WorldBuilder:
                    if (!world.GameLoaded)
                    {
                        world.GenerateNewWorld(Game);
                    }
                    Game.Scenarios.RequestScene(ScenarioManager.Scene.WorldBuilder, runTime);
                    break;

                case Item.Quit:
                    Game.Exit();
                    break;
            }
        }

        public override void Draw(Renderer renderer, RunTime runTime)
        {
            for (int i = 0; i < m_items.Count; ++i)
            {
                m_items[i].Tint = i == m_selected ? SelectedColor : ItemColor;
            }
            renderer.Push(m_items);
            renderer.FlushSprites();
        }

        public override void SwitchModeStart(RunTime runTime) { }
        public override void SwitchModeEnd(RunTime runTime) { }

        private const float ItemSpacing = 0.1f;
        private const float MoveDelay = 0.2f;
        private const float ChooseDelay = 0.2f;
        private readonly Color ItemColor = new Color(0.6f, 0.6f, 0.6f);
        private readonly Color SelectedColor = new Color(1.0f, 0.9f, 0.5f);

        private List<ScreenText> m_items;
        private int m_selected;
    }
}
