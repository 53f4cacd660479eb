// FontData.cs names this namespace in a using line; the content builder's MonoGame.Framework
// has no such namespace, so an empty one stands here for that line alone.
namespace Microsoft.Xna.Framework.GamerServices
{
}
