/*
 * Refreshes the cosmetics lists from the unlocked items, given as a read-only list of enum values.
 */
using System;
using System.Collections.Generic;

public interface IProgressionView
{
    void UpdateCosmeticsLists(IReadOnlyList<Enum> unlockedItems);
}
