// Stand-in namespace for XNA's Microsoft.Xna.Framework.Storage, which MonoGame does not have.
namespace Microsoft.Xna.Framework.Storage
{
}
