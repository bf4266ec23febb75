using System;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    // A struct available to the Player that describes the possible unlockable Triggers
    public struct Trigger
    {
        /// <summary>
        /// Identifies this trigger among the unlockables.
        /// </summary>
        public int Key;
        public Handle<String> Name;
        public Handle<Texture2D> Icon;

        public bool Earned;
        /// <summary>
        /// Meaningful only when Earned is true.
        /// </summary>
        public DateTime DateTimeEarned;

        public Handle<String> Description;
    }
}
