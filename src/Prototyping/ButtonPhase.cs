/*
 * Three phases of a button press: Began (0, the default), Holding and Released.
 */
namespace Prototyping
{
    public enum ButtonPhase
    {
        Began,
        Holding,
        Released
    }
}
