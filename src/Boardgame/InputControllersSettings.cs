using System;
using UnityEngine;

namespace Boardgame
{
    /// <summary>
    /// Per-controller hand offsets, one entry per controller type.
    /// </summary>
    public class InputControllersSettings : ScriptableObject
    {
        public InputControllerSettings[] settings;
    }

    /// <summary>
    /// How far the tracked hands are turned (euler degrees) and moved for one controller type.
    /// </summary>
    [Serializable]
    public class InputControllerSettings
    {
        public InputControllerType controllerType;
        public Vector3 rotationOffset;
        public Vector3 positionOffset;
    }
}
