using System.Collections.Generic;
using Boardgame.BoardEntities;

namespace Boardgame.Ui
{
    /// <summary>
    /// Keeps effects in insertion order with at most one entry per type; EffectCount and
    /// VisibleEffectCount must match the list.
    /// </summary>
    public class StatusEffectViewModel
    {
        public List<VisualStatusEffectData> StatusEffects => statusEffects;
        
        public int EffectCount { get; private set; }

        /// <summary>
        /// Some status effects don't have icons. This returns only the icon amount.
        /// </summary>
        public int VisibleEffectCount { get; private set; }
        
        private List<VisualStatusEffectData> statusEffects = new List<VisualStatusEffectData>();

        /// <summary>
        /// Adding an effect whose type exists only overwrites its duration; the stored entry keeps
        /// its other fields.
        /// </summary>
        public AddEffectOrUpdateDurationResponse AddEffectOrUpdateDuration(VisualStatusEffectData statusEffect)
        {
            // When an update happens, the response carries the stored entry, not the argument.
            var updatedEffect = UpdateEffectDuration(statusEffect.effect, statusEffect.duration);
            if (updatedEffect != null)
            {
                return new AddEffectOrUpdateDurationResponse
                {
                    addedOrUpdatedEffect = updatedEffect,
                    wasDurationUpdated = true
                };
            }
            
            AddStatusEffect(statusEffect);

            return new AddEffectOrUpdateDurationResponse
            {
                addedOrUpdatedEffect = statusEffect,
                wasDurationUpdated = false
            };
        }

        private void AddStatusEffect(VisualStatusEffectData statusEffect)
        {
            statusEffects.Add(statusEffect);

            if (statusEffect.HasImageIcon)
            {
                VisibleEffectCount++;
            }
            
            EffectCount++;
        }

        /// <summary>
        /// Updates a given effect's duration, if the effect is found.
        /// </summary>
        public VisualStatusEffectData UpdateEffectDuration(DataKeys.EffectStateType effectType, int duration)
        {
            var effect = GetEffectByType(effectType, out var index);

            if (effect != null)
            {
                // The duration is written through the list entry, so every holder of this entry
                // sees the change.
                statusEffects[index].duration = duration; // has to be an index update direct from list
                return statusEffects[index]; // a modified **copy** might be skipping a few steps..
            }

            return null;
        }

        /// <summary>
        /// Removes the effect, if found, and returns it.
        /// </summary>
        public VisualStatusEffectData RemoveEffectByType(DataKeys.EffectStateType effectType)
        {
            var effect = GetEffectByType(effectType, out var index);
            if (effect != null)
            {
                statusEffects.RemoveAt(index);
                
                if (effect.HasImageIcon)
                {
                    VisibleEffectCount--;
                }
                
                EffectCount--;
            }
            
            return effect;
        }

        /// <summary>
        /// Checks if an effect type is in this view model by iterating the list of effects.
        /// </summary>
        public bool ContainsEffect(DataKeys.EffectStateType statusEffect)
        {
            // Loops over EffectCount, not the list count, so the counters must stay in step with
            // the list.
            for (var i = 0; i < EffectCount; i++)
            {
                if (statusEffects[i].effect == statusEffect)
                {
                    return true;
                }
            }

            return false;
        }

        public bool DontContainEffect(DataKeys.EffectStateType statusEffect)
        {
            for (var i = 0; i < EffectCount; i++)
            {
                if (statusEffects[i].effect == statusEffect)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the effect at index, or null if index is out of bounds.
        /// </summary>
        public VisualStatusEffectData GetEffectAt(int index)
        {
            // Out-of-range indexes give null rather than throwing, so callers must check for null.
            if (EffectCount == 0 || index < 0 || index >= EffectCount)
            {
                return null;
            }
            
            return statusEffects[index];
        }

        /// <summary>
        /// Returns the effects of an effect type.
        /// Returns null if there was not an effect of this type in this view model.
        /// </summary>
        public VisualStatusEffectData GetEffectByType(DataKeys.EffectStateType effectState, out int index)
        {
            for (var i = 0; i < EffectCount; i++)
            {
                if (statusEffects[i].effect == effectState)
                {
                    index = i;
                    return statusEffects[i];
                }
            }

            index = -1;
            return null;
        }

        /// <summary>
        /// Returns a list of all the status effects the view can show as icons.
        /// </summary>
        public List<VisualStatusEffectData> GetAllVisibleEffects()
        {
            // A new list is built on each call, so callers may change it without affecting the
            // model.
            List<VisualStatusEffectData> visibleEffects = new List<VisualStatusEffectData>();
            
            for (var i = 0; i < EffectCount; i++)
            {
                if (statusEffects[i].HasImageIcon)
                {
                    visibleEffects.Add(statusEffects[i]);
                }
            }

            return visibleEffects;
        }

        /// <summary>
        /// Rebuilds both counters from the list.
        /// </summary>
        private void UpdateCount()
        {
            EffectCount = 0;
            VisibleEffectCount = 0;
            
            for (var i = 0; i < statusEffects.Count; i++)
            {
                if (statusEffects[i].HasImageIcon)
                {
                    VisibleEffectCount++;
                }
                
                EffectCount++;
            }
        }

        public class AddEffectOrUpdateDurationResponse
        {
            public VisualStatusEffectData addedOrUpdatedEffect;
            public bool wasDurationUpdated;
        }
    }
}
