// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (sign-in services), which MonoGame does
// not have. Nothing in the game calls a member of it; only its using lines need the namespace.
namespace Microsoft.Xna.Framework.GamerServices
{
}
