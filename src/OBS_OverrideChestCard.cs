using Onboarding;

/*
 Action that forces the next chest card to a set value.
*/
public class OBS_OverrideChestCard : OBS_BaseClass
{
    /// <summary>
    /// Card every chest gives while this is active.
    /// </summary>
    public DataKeys.AbilityKey chestCard;
    public bool isReplenishable;

    public override string Describe()
    {
        return $"Chest always returns {chestCard}";
    }
}
