// Stand-in for XNA 4.0's MessageBoxIcon (icon of a Guide message box); the stand-in shows no box.
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Alert
    }
}
