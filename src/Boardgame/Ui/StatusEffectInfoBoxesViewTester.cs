/*
 * Key-driven tester for StatusEffectInfoBoxesView. One key appends the next configured effect type
 * with a random duration and another removes the last one added. Two more keys expand or collapse
 * the boxes. The counter i records how many entries of statusEffectsToAdd have been added so far.
 */
using System.Collections.Generic;
using DataKeys;
using UnityEngine;

namespace Boardgame.Ui
{
    public class StatusEffectInfoBoxesViewTester : MonoBehaviour
    {
        public KeyCode addEffectKey = KeyCode.Alpha1;
        public KeyCode removeEffectKey = KeyCode.Alpha2;
        public KeyCode collapseKey = KeyCode.Alpha3;
        public KeyCode expandKey = KeyCode.Alpha4;

        public List<VisualStatusEffectData> statusEffects = new List<VisualStatusEffectData>();
        public EffectStateType[] statusEffectsToAdd;
        public StatusEffectInfoBoxesView view;
        public EffectConfig effectConfig;

        private int i;

        private void Update()
        {
            if (Input.GetKeyUp(addEffectKey))
            {
                // Does nothing more once every configured type has been added.
                if (i >= statusEffectsToAdd.Length)
                {
                    return;
                }

                var effectType = statusEffectsToAdd[i];
                // Random.Range with ints excludes the maximum, so durations run from -1 to 4. The
                // values -1 and 0 exercise the hidden-duration case.
                var newEffect = GetNewVisualEffectsData(effectType, Random.Range(-1, 5));
                statusEffects.Add(newEffect);
                i++;

                view.ShowInfoBoxes(statusEffects);
            }

            if (Input.GetKeyUp(removeEffectKey))
            {
                if (i <= 0)
                {
                    return;
                }

                i--;
                // After the decrement, i points at the most recently added entry, as long as the
                // list started out empty.
                var effectType = statusEffects[i].effect;
                statusEffects.RemoveAt(i);

                view.ShowInfoBoxes(statusEffects);
            }

            if (Input.GetKeyUp(expandKey))
            {
                // Recomputing the positions first lets an edited expandedBoxHeight take effect.
                view.UpdateExpandedPos();
                view.ExpandInfoBoxes();
            }

            if (Input.GetKeyUp(collapseKey))
            {
                view.CollapseInfoBoxes();
            }
            
        }

        private VisualStatusEffectData GetNewVisualEffectsData(EffectStateType statusEffect, int duration = -1)
        {
            // The local variable shadows the field. The image comes from the effect config and the
            // title and description from StatusEffectsConfig, and no particle effect is set.
            var effectConfig = this.effectConfig.GetEffectConfig(statusEffect);
            var localizationData = StatusEffectsConfig.GetLocalizationFor(statusEffect);
                    
            var visualEffectsData = new VisualStatusEffectData()
            {
                duration = duration,
                effect = statusEffect,
                image = effectConfig.imageSprite,
                particleEffect = null,
                label = localizationData.title, 
                description = localizationData.description
            };

            return visualEffectsData;
        }
    }
}
