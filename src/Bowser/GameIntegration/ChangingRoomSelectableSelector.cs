/*
 * Base for the changing-room selectors. UpdateSelectedState marks the entry at selectedIndex
 * "Selected" and all others "Default"; an index out of range leaves every entry Default.
 */
namespace Bowser.GameIntegration
{
    public abstract class ChangingRoomSelectableSelector
    {
        protected void UpdateSelectedState(ChangingRoomSelectablesData.Entry[] entries, int selectedIndex)
        {
            for (int i = 0; i < entries.Length; i++)
            {
                var state = i == selectedIndex ? "Selected" : "Default";
                entries[i].selectable.states.SetState(state);
            }
        }
    }
}
