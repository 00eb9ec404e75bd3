/*
 * Stands in for the PS5 platform layer. Most queries return fixed values, empty lists or one-frame
 * coroutines. Tick drives two deferred flows. CheckPremiumRequest raises a flag, and the next Tick
 * dispatches one pending callback through ValidateVersion. SetErrorMessage stores an error, and
 * the next Tick shows it once through ShowErrorMessage and then clears it. The game context is
 * static, so it is shared by every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boardgame.Haptic;
using Fidelity.Localization;
using Fidelity.Singleton;
using Prototyping;
using UnityEngine;

namespace Boardgame.Networking
{
    // null object pattern
    public class NullPs5Manager : IPs5Manager
    {
        /// <summary>
        /// This is static, so SetGameContext on any instance affects all of them. GetHapticModule
        /// returns null until it is set.
        /// </summary>
        private static GameContext gameContext;

        private bool testGameStartupActivity;
        private LevelSequence.GameType gameStartupActivity;

        /// <summary>
        /// PremiumAccess and OnSuccessCanPlayOnline are one-shot: CheckPremiumAccess clears
        /// whichever one it hands to ValidateVersion.
        /// </summary>
        public Action PremiumAccess { get => premiumAccess; set => premiumAccess = value; }
        public Action OnSuccessCanPlayOnline { get => onSuccessCanPlayOnline; set => onSuccessCanPlayOnline = value; }
        public Action<Action> ValidateVersion { get => validateVersion; set => validateVersion = value; }
        public Action<string> ShowErrorMessage { get => showErrorMessage; set => showErrorMessage = value; }

        private bool premiumReturned = false;
        private Action premiumAccess;
        private Action onSuccessCanPlayOnline;
        private Action<Action> validateVersion;
        private Action<string> showErrorMessage;

        private ErrorMessages errorMessage;
        private bool hasActivityIntent;

        /// <summary>
        /// Both mappings come straight from PS5ActivityManager, so changes made through them are
        /// visible there.
        /// </summary>
        public Dictionary<LevelSequence.GameType, string> GameTypeToActivityID => PS5ActivityManager.GameTypeToActivityID;

        public Dictionary<string, Boardgame.Social.PlayWithFriendsController.Destination> ActivityIDToDestination => PS5ActivityManager.ActivityIDToDestination;

        public Dictionary<LevelSequence.GameType, string> GameTypeToTaskPrefix { get; } // unused

        public Dictionary<int, string> FloorIndexToTaskFloor { get; } // unused

        public void Initialize()
        {
            RG.Log("Ps5Manager", $"{nameof(NullPs5Manager)}.{nameof(Initialize)}()");
        }

        public void Tick()
        {
            HandlePremium();
            // Premium handling runs before error handling, so an error raised while checking
            // premium is shown in the same Tick.
            HandleErrorMessage();
        }

        public bool IsReady()
        {
            return true;
        }

        public void SetErrorMessage(Boardgame.Networking.ErrorMessages errorMessage)
        {
            this.errorMessage = errorMessage;
        }

        public void SetGameContext(GameContext gameContext)
        {
            NullPs5Manager.gameContext = gameContext;
        }

        /// <summary>
        /// ShowErrorMessage is invoked without a null check, so it must be assigned before any
        /// error other than NoError reaches Tick.
        /// </summary>
        void HandleErrorMessage()
        {
            switch (errorMessage)
            {
                case ErrorMessages.SignedOut:
                    showErrorMessage("Ui/player/connection/noPSN");
                    break;
                case ErrorMessages.NoInternet:
                    showErrorMessage("Ui/errors/noInternetNoMultiplayer");
                    break;
                case ErrorMessages.PremiumNeeded:
                    showErrorMessage("Ui/player/connection/noPremium");
                    break;
                case ErrorMessages.Kicked:
                    // Kicked is the only case that localizes here. It formats the localized text
                    // with GetPrimaryUserName, which is "Testname"; the other cases pass the key
                    // itself.
                    showErrorMessage(string.Format(Singleton<Locale>.Instance.GetString("Ui/player/connection/kicked"), GetPrimaryUserName()));
                    break;
                case ErrorMessages.Blocked:
                    showErrorMessage("Ui/player/connection/userBlocked");
                    break;
                case ErrorMessages.NoError:
                default:
                    break;
            }

            // Resetting to NoError makes each stored error show only once, in the Tick after it
            // was set.
            errorMessage = ErrorMessages.NoError;
        }

        public int GetPrimaryUserId()
        {
            return 0;
        }

        public string GetPrimaryUserAccountId()
        {
            return "unknown_user_playstation5_EDITOR";
        }

        public string GetPrimaryUserName()
        {
            return "Testname";
        }

        public void GetListOfBlockedUsers(Action<bool, List<string>> onComplete)
        {
            onComplete?.Invoke(true, new List<string>());
        }

        public void GetListOfFriends(Action<bool, List<string>> onComplete)
        {
            onComplete?.Invoke(true, new List<string>());
        }

        public void GetCommunicationRestrictionStatus(Action<bool> onComplete)
        {
            onComplete?.Invoke(false);
        }

        public void OpenSystemDialogCommunicationRestriction()
        {
        }

        /// <summary>
        /// This only raises a flag. The callbacks run from the next Tick, not from this call.
        /// </summary>
        public void CheckPremiumRequest()
        {
            premiumReturned = true;
        }

        private void HandlePremium()
        {
            if (GetPremiumReturned())
            {
                ResetPremiumReturned();
                CheckPremiumAccess();
            }
        }

        private bool GetPremiumAccess()
        {
            return true;
        }

        private bool GetPremiumReturned()
        {
            return premiumReturned;
        }

        private void ResetPremiumReturned()
        {
            premiumReturned = false;
        }

        /// <summary>
        /// PremiumAccess takes precedence, and only one callback is dispatched per check. If both
        /// are set, PremiumAccess goes to ValidateVersion and is cleared, while
        /// onSuccessCanPlayOnline waits for another CheckPremiumRequest. If ValidateVersion is
        /// null, the callback is still cleared without running.
        /// </summary>
        private void CheckPremiumAccess()
        {
            if (GetPremiumAccess())
            {
                if (PremiumAccess != null)
                {
                    ValidateVersion?.Invoke(PremiumAccess);
                    PremiumAccess = null;
                }
                else if (onSuccessCanPlayOnline != null)
                {
                    ValidateVersion?.Invoke(onSuccessCanPlayOnline);
                    onSuccessCanPlayOnline = null;
                }
            }
            else
            {
                errorMessage = ErrorMessages.PremiumNeeded;
            }


        }

        public void ResetActivityIntent()
        {
            hasActivityIntent = false;
        }

        /// <summary>
        /// activityId is always empty, so this always returns false.
        /// </summary>
        public bool GetLatestActivityId(out string activityId)
        {
            activityId = String.Empty;
            return !string.IsNullOrEmpty(activityId);
        }

        /// <summary>
        /// ActivityStart, ActivityEnd and SetUpActivities each wait one frame and finish.
        /// </summary>
        public IEnumerator ActivityStart(string activityID)
        {
            yield return null;
        }

        public IEnumerator ActivityEnd(string activityID, string endState)
        {
            yield return null;
        }

        public IEnumerator SetUpActivities()
        {
            yield return null;
        }

        public bool HasActivityIntent()
        {
            return hasActivityIntent;
        }

        public IEnumerator MakeActivitiesUnavailable(string[] activityIDs)
        {
            // An empty array throws here, because element 0 is read before the first yield.
            Debug.Log($"Acticity ID:s {activityIDs[0]}");
            yield return null;
        }

        public void UnlockTrophy(int id)
        {
        }

        public void ProgressTrophy(int id, long newProgressValue)
        {
        }

        /// <summary>
        /// Only logs the request; no trigger effect is applied.
        /// </summary>
        public void UseAdaptiveTriggers(HandType handType, bool play, HapticId hapticId, AdaptiveTriggerType adaptiveTriggerType)
        {
            HapticHand hapticHand = HapticHandConverter.GetHapticHand(handType);
            Debug.Log($"{play}{hapticId} on {hapticHand} from {adaptiveTriggerType}");
        }

        public IHapticModule GetHapticModule()
        {
            return gameContext == null ? null : gameContext.hapticModule;
        }
    }
}
