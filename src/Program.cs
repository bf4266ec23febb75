/*
 * Entry point: creates the game, runs it, and disposes of it once Run returns or throws.
 */
using System;

namespace ProjectB
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            using (GameManager game = new GameManager())
            {
                game.Run();
            }
        }
    }
}
