/*
 * Attaches a serialized NonVrCanvasId to a GameObject so that canvas can be told apart.
 */
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class GlobalCanvasTag : MonoBehaviour
    {
        public NonVrCanvasId id;
    }
}
