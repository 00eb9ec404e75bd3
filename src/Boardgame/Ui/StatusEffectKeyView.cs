/*
 * Shows a key icon on a board piece while it holds a key status effect, choosing between the
 * regular key and the end-chest key child object. Add and remove calls from the status effect
 * controller toggle it one effect at a time, while SyncEffects rebuilds the state from the whole
 * model; duration and cycle updates are ignored.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using UnityEngine;

namespace Boardgame.Ui
{
    // this controller just gets the call when a key is collected or used, nothing else..
    public class StatusEffectKeyView : MonoBehaviour, StatusEffectViewBase
    {
        [SerializeField] public GameObject regularKey;
        [SerializeField] public GameObject endChestKey;

        public void Init(BoardPieceContext context)
        {
            // Starts hidden until a key effect is added or synced.
            gameObject.SetActive(false);
        }
        
        private void SetHasKey(bool hasKey, bool isFinalBossKey = false)
        {
            // Hiding the root also hides both key children, so they are only switched when a key
            // is shown, and then exactly one of the two is active.
            gameObject.SetActive(hasKey);

            if (hasKey)
            {
                regularKey.SetActive(!isFinalBossKey);
                endChestKey.SetActive(isFinalBossKey);
            }
        }

        public void AddEffect(StatusEffectViewModel model, VisualStatusEffectData lastAddedEffect)
        {
            if (lastAddedEffect == null)
            {
                return;
            }

            if (lastAddedEffect.IsKey)
            {
                var isEndChest = lastAddedEffect.effect == DataKeys.EffectStateType.KeyEndChest;
                SetHasKey(true, isEndChest);
            }
        }
        
        public void RemoveEffect(StatusEffectViewModel model, VisualStatusEffectData lastRemovedEffect)
        {
            if (lastRemovedEffect == null)
            {
                return;
            }
            
            if (lastRemovedEffect.IsKey)
            {
                // Any removed key effect hides the whole view, without checking the model for
                // another key.
                SetHasKey(false);
            }
        }
        
        public void UpdateDuration(StatusEffectViewModel model, VisualStatusEffectData lastUpdatedEffect)
        {
        }
        
        public void SyncEffects(StatusEffectViewModel model)
        {
            var hasKey = false;
            var isFinalBoss = false;
            for (var i = 0; i < model.EffectCount; i++)
            {
                if (model.GetEffectAt(i).IsKey)
                {
                    hasKey = true;
                    // With several key effects, the boss flag comes from the last key in the list.
                    isFinalBoss = model.GetEffectAt(i).IsBossKey;
                }
            }

            SetHasKey(hasKey, isFinalBoss);
        }
        
        public void OnStatusEffectCycleUpdated(StatusEffectViewModel model, int currentIndex)
        {
        }
    }
}
