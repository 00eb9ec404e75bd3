namespace Onboarding
{
    /// <summary>
    /// Builder step that allows or forbids picking up pieces on non-VR platforms; it takes no further
    /// settings.
    /// </summary>
    public interface OBNonVrAllowPickupPiece
    {
    }

    /// <summary>
    /// Builder step that allows or forbids card hand interaction on non-VR platforms; it takes no
    /// further settings.
    /// </summary>
    public interface OBNonVrAllowCardHandInteraction
    {
    }
}
