// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (gamer profiles, sign-in and the Guide),
// which MonoGame does not have. Nothing in the game calls a member of it: StringManager.cs,
// WorldBuilder.cs and TerrainGeometry.cs only have its using line, so the namespace is empty.
namespace Microsoft.Xna.Framework.GamerServices
{
}
