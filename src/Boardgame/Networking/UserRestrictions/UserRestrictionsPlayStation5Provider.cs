/*
 * Turns the PlayStation communication-restriction status into restriction types. A restricted user
 * gets VoiceChat, Text and Video, and an unrestricted one an empty set. When the manager is not
 * ready, or the query throws, it answers at once as unrestricted. Notify opens the system
 * restriction dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.Networking.UserRestrictions
{
    public class UserRestrictionsPlayStation5Provider : IUserRestrictionsProvider
    {
        private readonly IPs5Manager ps5Manager;
        private const string PsnCommunicationRestrictionDialog = "SCE_MSG_DIALOG_SYSMSG_TYPE_PSN_COMMUNICATION_RESTRICTION";
        
        public UserRestrictionsPlayStation5Provider()
        {
            ps5Manager = Ps5ManagerFactory.GetOrCreatePs5Manager();
        }

        public void GetRestrictions(Action<HashSet<UserRestrictionType>> onComplete)
        {
            if (ps5Manager.IsReady() == false)
            {
                OnComplete(false);
                return;
            }

            try
            {
                ps5Manager.GetCommunicationRestrictionStatus(OnComplete);
            }
            catch (Exception e)
            {
                Debug.LogError("[UserRestrictionsPlayStation5Provider] Failed to GetRestrictions: " + e);
                OnComplete(false);
            }
            
            // Local function used on every path, so onComplete gets a fresh set whether the status
            // came back, the manager was not ready, or the call threw.
            void OnComplete(bool isRestricted)
            {
                var result = new HashSet<UserRestrictionType>();
                if (isRestricted)
                {
                    result.Add(UserRestrictionType.VoiceChat);
                    result.Add(UserRestrictionType.Text);
                    result.Add(UserRestrictionType.Video);
                }

                onComplete?.Invoke(new HashSet<UserRestrictionType>(result));
            }
        }

        /// <summary>
        /// Opens the same system dialog whatever restriction type is given; an exception is logged
        /// and not rethrown.
        /// </summary>
        public void Notify(UserRestrictionType restrictionWhichUserIsTryingToBreak)
        {
            try
            {
                ps5Manager.OpenSystemDialogCommunicationRestriction();
            }
            catch (Exception e)
            {
                Debug.LogError("[UserRestrictionsPlayStation5Provider] Failed to GetRestrictions: " + e);
            }
        }
        
        public bool IsReady()
        {
            return ps5Manager.IsReady();
        }
    }
}
