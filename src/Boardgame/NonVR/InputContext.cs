/*
 * Declares an empty class with no members in this namespace.
 */
namespace Boardgame.NonVR
{
    public class InputContext
    {
    }
}
