using Boardgame.Ui;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    /// <summary>
    /// A view that pops up turn events for the local player: a status condition that makes the
    /// player miss a turn, and the death of the player's piece.
    /// </summary>
    public abstract class BaseEventIndicatorView : MonoBehaviour
    {
        public abstract void ShowStatusCondition(VisualStatusEffectData effectData);

        public abstract void ShowPlayerDeath();

        public abstract void HideAllPopups();
    }
}
