using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ProjectB;
using Xunit;

namespace ProjectB.Tests
{
    /// <summary>
    /// One GameManager for the whole run (MonoGame allows one Game at a time), started by running
    /// its first frame, which creates the device and loads the content.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public GameFixture()
        {
            Game = new GameManager();
            Game.RunOneFrame();
        }

        public GameManager Game;

        /// <summary>
        /// A RunTime stepped by one frame of the given length.
        /// </summary>
        public static RunTime Step(float frameTime)
        {
            RunTime runTime = new RunTime();
            runTime.Update(frameTime);
            return runTime;
        }

        /// <summary>
        /// One game frame with the given keys down: input, then the scenes.
        /// </summary>
        public static void Frame(GameManager game, float frameTime, params Keys[] keys)
        {
            RunTime runTime = Step(frameTime);
            runTime.RealFrameTime = frameTime;
            game.Controller.Update(runTime, new KeyboardState(keys), new MouseState(), new GamePadState());
            game.Scenarios.Update(runTime);
        }

        /// <summary>
        /// Feeds the Controller two frames with nothing held, so no button, stick or mouse
        /// movement is left from an earlier test.
        /// </summary>
        public static void ReleaseInput(GameManager game)
        {
            for (int i = 0; i < 2; ++i)
            {
                game.Controller.Update(Step(1.0f / 60.0f), new KeyboardState(), new MouseState(), new GamePadState());
            }
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
