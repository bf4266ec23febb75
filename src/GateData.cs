/*
 * Holds one array of cleansed states; as a struct field it stays null until assigned.
 */
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    public struct GateData
    {
        public bool[] Cleansed;
    }
}
