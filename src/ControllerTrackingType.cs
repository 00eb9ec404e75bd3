/// <summary>
/// Says whether input is tracked through controllers or through hands; Unknown is 0 and the
/// default.
/// </summary>
public enum ControllerTrackingType
{
    Unknown = 0,
    Controllers = 1,
    Hands = 2,
}
