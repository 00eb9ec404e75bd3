/*
 * Drives a StatusEffectsController from the keyboard in a scene without a board piece. Awake
 * registers one view with the controller, assembles it with no context, and sets up the config and
 * registry singletons the controller reads when building effect visuals. Key 1 adds the next
 * effect from statusEffectsToAdd that is not yet in the local list, and key 2 removes a random
 * one. Key 3 replaces the list with a random leading slice of statusEffectsToAdd and calls Sync.
 * The local list mirrors what was sent to the controller.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using UnityEngine;

namespace Boardgame.Ui
{
    // Temporary script to test controller
    public class StatusEffectsControllerTester : MonoBehaviour
    {
        [SerializeField]
        private List<EffectStateDescr> statusEffects = new List<EffectStateDescr>();
            
        public KeyCode addEffectKey = KeyCode.Alpha1;
        public KeyCode removeEffectKey = KeyCode.Alpha2;
        public KeyCode syncEffectsKey = KeyCode.Alpha3;
        public GameObject statusEffectViewGO;
        
        private StatusEffectViewBase statusEffectView;
        public StatusEffectsController controller;
        
        [SerializeField]
        public DataKeys.EffectStateType[] statusEffectsToAdd;

        [SerializeField]
        private EffectConfig effectConfig;
        
        [SerializeField]
        private VFXMappings vfxMappings;

        [SerializeField]
        private CommonRegistry commonRegistry;

        private void Awake()
        {
            statusEffectView = statusEffectViewGO.GetComponent<StatusEffectViewBase>();
            controller.AddView(statusEffectView);
            // With a null context the views are initialised and Sync is enabled, but no effect
            // sink is touched.
            controller.OnAssembled(null);
            
            effectConfig.Awake();
            new VFXRegistry(vfxMappings);
            CommonRegistry.Instance = commonRegistry;
        }

        private void Update()
        {
            if (Input.GetKeyUp(addEffectKey))
            {
                // Every configured effect is already in the list, so there is nothing to add.
                if (statusEffects.Count == statusEffectsToAdd.Length)
                {
                    return;
                }

                var effectToAdd = DataKeys.EffectStateType.Undefined;
                for (int i = 0; i < statusEffectsToAdd.Length; i++)
                {
                    var nextEffect = statusEffectsToAdd[i];
                    if (!HasEffectBeenAdded(nextEffect))
                    {
                        effectToAdd = nextEffect;
                        break;
                    }
                }

                // Undefined remains when no unadded effect was found, for example when
                // statusEffectsToAdd holds duplicates.
                if (effectToAdd == DataKeys.EffectStateType.Undefined)
                {
                    return;
                }

                // UnityEngine's integer Random.Range excludes the maximum, so maxTurns is 3 to 5
                // and turnsLeft is 0 to 2. A turnsLeft of 0 leaves the transition view's duration
                // text hidden.
                var newEffect = new EffectStateDescr
                {
                    maxTurns = Random.Range(3, 6),
                    turnsLeft = Random.Range(0, 3),
                    name = effectToAdd.ToString(),
                    type = effectToAdd
                };
                
                statusEffects.Add(newEffect);
                
                controller.AddStatusEffect(effectToAdd, newEffect.turnsLeft);
            }

            if (Input.GetKeyUp(removeEffectKey))
            {
                if (statusEffects.Count == 0)
                {
                    return;
                }

                // Removes from both the local list and the controller so the two stay matched.
                var removeIndex = Random.Range(0, statusEffects.Count);
                var effectToRemove = statusEffects[removeIndex].type;
                statusEffects.RemoveAt(removeIndex);
                
                controller.RemoveStatusEffect(effectToRemove);
            }

            if (Input.GetKeyUp(syncEffectsKey))
            {
                statusEffects.Clear();

                // syncCount runs from 0 to Length - 1 and the loop takes the first syncCount
                // entries, so the last configured effect never appears in a synced list.
                var syncCount = Random.Range(0, statusEffectsToAdd.Length);
                
                for (int i = 0; i < syncCount; i++)
                {
                    var effect = statusEffectsToAdd[i];
                    
                    var newEffect = new EffectStateDescr
                    {
                        maxTurns = Random.Range(3, 6),
                        turnsLeft = Random.Range(0, 3),
                        name = effect.ToString(),
                        type = effect
                    };
                
                    statusEffects.Add(newEffect);
                }
                
                controller.Sync(statusEffects);
            }
        }

        /// <summary>
        /// Linear search of the local list by effect type.
        /// </summary>
        bool HasEffectBeenAdded(DataKeys.EffectStateType effect)
        {
            for (int i = 0; i < statusEffects.Count; i++)
            {
                if (statusEffects[i].type == effect)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
