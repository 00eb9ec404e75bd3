using System;
using Prototyping;
using UnityEngine;
using UnityEngine.XR;

namespace Boardgame
{
    public static class PSVR2HmdDetection
    {
        public static void Run(Action<bool> onComplete)
        {
            Log($"Unsupported platform");

            onComplete?.Invoke(false);
        }

        static void Log(string log)
        {
#if RG_DEV
            if (!RG.IsDevBuild())
                return;

            RG.LogFormat("PSVR2HmdDetection : {0}", log);
#endif
        }
    }
}
