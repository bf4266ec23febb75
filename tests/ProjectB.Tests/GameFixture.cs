using System;
using Microsoft.Xna.Framework;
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
