/*
 * Platform service contract for the ps5 build: user identity, trophies, premium and online access
 * checks, activities and intents, friends and blocked lists, communication restrictions, adaptive
 * triggers and haptics, with Initialize and Tick entry points.
 */
using System;
using Boardgame.Networking;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Prototyping;
using Boardgame.Data;
using Boardgame.Boot;
using Photon.Pun;
using Newtonsoft.Json;
using Boardgame.Social;
using Boardgame.Board;
using Boardgame.Haptic;

namespace Boardgame.Networking
{
    public interface IPs5Manager
    {
        /// <summary>
        /// Localization keys for the error texts; as interface constants they are reached as
        /// IPs5Manager.noInternetLocalizationKey and so on.
        /// </summary>
        public const string noInternetLocalizationKey = "Ui/errors/noInternetNoMultiplayer";
        public const string premiumNeededLocalizationKey = "Ui/player/connection/noPremium";
        public const string psnNeededLocalizationKey = "Ui/player/connection/noPSN";
        public const string kickedLocalizationKey = "Ui/player/connection/kicked";
        public const string blockedLocalizationKey = "Ui/player/connection/userBlocked";

        /// <summary>
        /// Delegate-typed properties rather than events: assigning with = replaces the previous
        /// handler, and outside code may also invoke them.
        /// </summary>
        System.Action PremiumAccess { get; set; }
        System.Action OnSuccessCanPlayOnline { get; set; }
        System.Action<Action> ValidateVersion { get; set; }
        System.Action<string> ShowErrorMessage { get; set; }

        /// <summary>
        /// Lookup tables from game type to activity id and task prefix, from activity id to a
        /// play-with-friends destination, and from floor index to task floor.
        /// </summary>
        Dictionary<LevelSequence.GameType, string> GameTypeToActivityID { get; }
        Dictionary<string, PlayWithFriendsController.Destination> ActivityIDToDestination { get; }
        Dictionary<LevelSequence.GameType, string> GameTypeToTaskPrefix { get; }
        Dictionary<int, string> FloorIndexToTaskFloor { get; }
        void Initialize();
        void Tick();
        bool IsReady();
        void SetErrorMessage(ErrorMessages errorMessage);
        int GetPrimaryUserId();
        string GetPrimaryUserAccountId();
        string GetPrimaryUserName();

        void UnlockTrophy(int id);
        void ProgressTrophy(int id, long newProgressValue);
        void CheckPremiumRequest();
        bool HasActivityIntent();
        void ResetActivityIntent();
        /// <summary>
        /// Completion callbacks take a success flag plus a list of strings.
        /// </summary>
        void GetListOfBlockedUsers(System.Action<bool, List<string>> onComplete);
        void GetListOfFriends(System.Action<bool, List<string>> onComplete);
        void SetGameContext(GameContext gameContext);
        bool GetLatestActivityId(out string activityId);
        void GetCommunicationRestrictionStatus(Action<bool> onComplete);
        void OpenSystemDialogCommunicationRestriction();
        /// <summary>
        /// Activity methods return IEnumerator so they can be stepped over several frames as
        /// coroutines.
        /// </summary>
        IEnumerator SetUpActivities();
        IEnumerator ActivityStart(string activityID);
        IEnumerator ActivityEnd(string activityID, string endState);
        IEnumerator MakeActivitiesUnavailable(string[] activityIDs);
        void UseAdaptiveTriggers(Prototyping.HandType handType, bool play, HapticId hapticId, AdaptiveTriggerType adaptiveTriggerType);
        IHapticModule GetHapticModule();
    }
}
