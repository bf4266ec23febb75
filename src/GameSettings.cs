using System.Threading;

namespace ProjectB
{
    public static class GameSettings
    {
        /// <summary>
        /// What the load screen says the game is doing.
        /// </summary>
        public enum GameStatus
        {
            WritingSave
        }
    }

    /// <summary>
    /// A lock held by one side of a piece of work (a save, say) and waited on by spinning, released
    /// when the work is done.
    /// </summary>
    public class LightSpinLock
    {
        private int m_held;

        public bool IsHeld { get { return Volatile.Read(ref m_held) != 0; } }

        public void Enter()
        {
            SpinWait spin = new SpinWait();
            while (Interlocked.CompareExchange(ref m_held, 1, 0) != 0)
            {
                spin.SpinOnce();
            }
        }

        public void Exit()
        {
            Volatile.Write(ref m_held, 0);
        }
    }
}
