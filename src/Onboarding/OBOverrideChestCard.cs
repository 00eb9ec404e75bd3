/*
 * Fluent chest card override that sets the card and a replenishable flag, chaining each call.
 */
using DataKeys;

namespace Onboarding
{
    public interface OBOverrideChestCard
    {
        OBOverrideChestCard Card( AbilityKey card );
        OBOverrideChestCard IsReplenishable( bool b );
    }
}
