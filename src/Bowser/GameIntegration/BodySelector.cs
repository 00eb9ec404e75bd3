/*
 * Connects changing-room entries to body options. Each entry that has a matching option gets a
 * click handler, and any extra entries are hidden. A click applies and saves the body on the local
 * avatar, fires the shirt-change trigger, moves the selection highlight and reports the change to
 * tracking.
 */
using Bowser.Core;
using Bowser.Interaction;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class BodySelector : ChangingRoomSelectableSelector
    {
        private readonly ChangingRoomSelectablesData data;
        private readonly MotherbrainBowserTracking tracking;
        private readonly BowserMotherbrainAvatarVisuals localAvatarVisuals;

        public BodySelector(ChangingRoomSelectablesData data, BowserMotherbrainAvatarVisuals localAvatarVisuals, Mesh[] customizationOptions, int selectedIndex, MotherbrainBowserTracking tracking)
        {
            this.data = data;
            this.tracking = tracking;
            this.localAvatarVisuals = localAvatarVisuals;

            for (int i=0;i<data.entries.Length;i++)
            {
                if (i < customizationOptions.Length)
                {
                    // A C# for-loop shares one counter across iterations, so the copy gives each
                    // handler its own index.
                    int index = i;
                    data.entries[i].selectable.OnClicked += (ClickEventArgs) => { OnPressed(index); };
                }
                else
                {
                    // Entries past the option count are deactivated. For example, 5 entries and 3
                    // meshes leave entries 3 and 4 hidden.
                    data.entries[i].selectable.gameObject.SetActive(false);
                }
            }
            
            // Highlights the starting choice before any click has happened.
            UpdateSelectedState(data.entries, selectedIndex);
        }

        private void OnPressed(int index)
        {
            localAvatarVisuals.SetPlayerBodyCustomization(index);
            BowserMotherbrainTriggerHandler.OnShirtChange(data.transform);
            UpdateSelectedState(data.entries, index);
            tracking.OnBodyChanged(index);
        }
    }
}
