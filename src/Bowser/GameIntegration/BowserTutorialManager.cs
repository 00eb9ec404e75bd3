/*
 * Runs the first-time wrist menu tutorial and the emote menu reminder for one player, remembering
 * each in PlayerPrefs under a key suffixed with the player ID. The constructor finds the tutorial
 * page in the player menu. For an unseen tutorial, the menu is set to open on that page, the
 * manager subscribes to the wrist trigger visibility event, and Tick pulses haptics until that
 * event fires. The emote reminder is cleared separately by OnEmoteMenuOpened.
 */
using Bowser.Menus;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class BowserTutorialManager
    {
        private readonly string localPlayerId;
        private readonly MotherbrainWristMenuTutorial wristMenuTutorial;
        private readonly MotherbrainWristMenuTutorial wristMenuEmoteTutorial;
        private readonly WristMenuInteractionHandler wristMenuInteractionHandler;
        private readonly MotherbrainPlayerMenu playerMenu;
        private bool hasSeenTutorial;
        private float hapticsTimer;
        // Update version of key so the player gets a fresh dose of tutorial.
        private const string TUTORIAL_KEY_PREFIX = "PareaHasSeenTutorial_";
        private const string TUTORIAL_EMOTE_KEY_PREFIX = "PareaHasSeenEmoteMenu_";
        /// <summary>
        /// Index of the first page that carries TutorialMenuPageData, or -1 when none does.
        /// </summary>
        private readonly int tutorialPageNumber = -1;
        private const float HAPTICS_COOLDOWN = 3;

        public BowserTutorialManager(string localPlayerId, MotherbrainPlayerMenu playerMenu, MotherbrainPlayerMenuData playerMenuData, MotherbrainWristMenuTutorial wristMenuTutorial, MotherbrainWristMenuTutorial wristMenuEmoteTutorial, WristMenuInteractionHandler wristMenuInteractionHandler)
        {
            this.localPlayerId = localPlayerId;
            this.playerMenu = playerMenu;
            this.wristMenuTutorial = wristMenuTutorial;
            this.wristMenuEmoteTutorial = wristMenuEmoteTutorial;
            this.wristMenuInteractionHandler = wristMenuInteractionHandler;
            // The timer starts full, so the first pulse comes after three seconds.
            hapticsTimer = HAPTICS_COOLDOWN;

            // Cache off the page
            for (int i = 0; i < playerMenuData.pageData.Length; i++)
            {
                if (playerMenuData.pageData[i].GetComponent<TutorialMenuPageData>() != null)
                {
                    tutorialPageNumber = i;
                    break;
                }
            }

            // Without the page, no reminder is shown and no event is subscribed.
            if (tutorialPageNumber == -1)
            {
                Debug.LogError("[BowserTutorialManager] Could not find the page number for the tutorial on the player menu, the tutorial will not work without it!");
                return;
            }
            
            DisplayTutorialToNewPlayers();
        }

        private void DisplayTutorialToNewPlayers()
        {
            // The key's existence, not its value, marks the tutorial as seen.
            hasSeenTutorial = PlayerPrefs.HasKey(GetPlayerTutorialKey());
            if (hasSeenTutorial == false)
            {
                playerMenu.SetFirstPageToShow(tutorialPageNumber);

                wristMenuInteractionHandler.OnWristMenuTriggerVisibilityChanged += OnWristMenuTriggerVisibilityChanged;
                wristMenuTutorial.ShowReminder();
            }

            // The emote reminder is shown or hidden independently of the main tutorial.
            if (!PlayerPrefs.HasKey(GetPlayerEmoteMenuShownKey()))
            {
                wristMenuEmoteTutorial.ShowReminder();
            }
            else
            {
                wristMenuEmoteTutorial.HideReminder();
            }
        }

        public void Tick()
		{
            if (hasSeenTutorial == false)
			{
                // Counts down by frame time. Once below zero, it plays a left-controller pulse and
                // resets, giving about one pulse every three seconds.
                hapticsTimer -= Time.deltaTime;
                if (hapticsTimer < 0)
                {
                    BowserXR.PlayHaptics(RGXR_Device.LeftController, 0.6f, 0.3f);
                    hapticsTimer = HAPTICS_COOLDOWN;
                }
            }
		}

        private void OnWristMenuTriggerVisibilityChanged(Core.WristMenuTriggerData trigger, bool isVisible)
        {
            // Unsubscribes at once, so only the first visibility change opens the menu on that
            // trigger's hand and completes the tutorial, whether the trigger became shown or
            // hidden.
            wristMenuInteractionHandler.OnWristMenuTriggerVisibilityChanged -= OnWristMenuTriggerVisibilityChanged;
            wristMenuInteractionHandler.OpenMenu(trigger.handedness);

            // Set local player key
            hasSeenTutorial = true;
            wristMenuTutorial.HideReminder();
            PlayerPrefs.SetInt(GetPlayerTutorialKey(), 1);
            PlayerPrefs.Save();
        }

        private string GetPlayerTutorialKey()
        {
            return TUTORIAL_KEY_PREFIX + localPlayerId;
        }

        private string GetPlayerEmoteMenuShownKey()
        {
            return TUTORIAL_EMOTE_KEY_PREFIX + localPlayerId;
        }

        /// <summary>
        /// Deletes both keys and reruns the display logic, so both reminders appear again.
        /// </summary>
        public void DebugResetTutorial()
        {
            PlayerPrefs.DeleteKey(GetPlayerEmoteMenuShownKey());

            PlayerPrefs.DeleteKey(GetPlayerTutorialKey());
            PlayerPrefs.Save();

            DisplayTutorialToNewPlayers();
        }

        public void OnEmoteMenuOpened()
        {
            wristMenuEmoteTutorial.HideReminder();

            PlayerPrefs.SetInt(GetPlayerEmoteMenuShownKey(), 1);
            PlayerPrefs.Save();
        }
    }
}
