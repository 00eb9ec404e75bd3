/*
 * A cursor texture paired with its hotspot offset.
 */
using UnityEngine;
using System;

namespace Boardgame.NonVR
{
    [Serializable]
    public struct CursorTheme 
    {
        public Texture2D texture;
        public Vector2 hotspot;
    }
}
