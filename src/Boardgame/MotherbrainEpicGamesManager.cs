/*
 * Static holder for user fields and an Initialize entry point. Initialize reports success to a
 * non-null callback at once and does nothing else.
 */
using System;
using Prototyping;
using UnityEngine;
using UnityEngine.Events;

namespace Boardgame
{
    public static class MotherbrainEpicGamesManager
    {
        static Action<bool> onInitializationCompleteCallback;
        public static string UserId;
        public static bool HasUserInfo;
        public static string UserName;

        public static void Initialize(Action<bool> onInitializationComplete, GameObject managerGameObject)
        {
            if (onInitializationComplete != null)
            {
                onInitializationComplete(true);
            }
        }

        
        /// <summary>
        /// Both helpers route messages through RG under a fixed tag.
        /// </summary>
        static void Log(string msg)
        {
            RG.Log("EpicGamesManager", msg);
        }
        
        static void LogError(string msg)
        {
            RG.LogError("EpicGamesManager", msg);
        }
    }
}
