/*
 * Keeps a board piece's status effects in a StatusEffectViewModel and forwards each change to the
 * registered views. Effects arrive one at a time through AddStatusEffect, RemoveStatusEffect and
 * UpdateDuration, or as a full list through Sync, which is ignored until OnAssembled has run. Each
 * change updates the model first, then passes the model and the affected effect to every view.
 * Update also steps through the effects that have icons every two seconds and tells the views
 * which index is current. The visual data for each effect is built from effect, VFX, color and
 * localization configs.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Fidelity;
using Prototyping;
using UnityEngine;

namespace Boardgame.Ui
{
    public class StatusEffectsController : MonoBehaviour, IBoardPieceComponent
    {
        private const string LOG_TAG = "StatusEffectsController";
    
        public Action OnDestroyedCallback;
        
        /// <summary>
        /// Seconds between cycle steps; dt counts down from it.
        /// </summary>
        private const float dur = 2f;
        private float dt = dur; // delta time that counts down until 0
       
        /// <summary>
        /// Index into the model's full effect list, not into the visible list.
        /// </summary>
        private int currentIndex; // current index that is rending effect

        private List<StatusEffectViewBase> statusEffectViews;
        private StatusEffectViewModel viewModel;
        private bool isAssembled;
        
        private void Awake()
        {
            // init    
            statusEffectViews = new List<StatusEffectViewBase>();
            viewModel = new StatusEffectViewModel();
            
            isAssembled = false;
        }

        public void OnAssembled(BoardPieceContext context)
        {
            // Set first; Sync returns early until this flag is true.
            isAssembled = true;
            
            for (int i = 0; i < statusEffectViews.Count; i++)
            {
                statusEffectViews[i].Init(context);
            }

            // A null context, as passed by the tester, initialises the views but skips the effect
            // sink.
            if (context != null)
            {
                context.piece.effectSink.SetOwner(context.piece);
                context.piece.effectSink.SyncStatusEffectsToController();
            }
        }

        public List<VisualStatusEffectData> GetVisibleStatusEffects()
        {
            return viewModel.GetAllVisibleEffects();
        }

        public bool HasStatusEffect(DataKeys.EffectStateType effectType)
        {
            return viewModel.ContainsEffect(effectType);
        }

        public void AddView(StatusEffectViewBase view)
        {
            statusEffectViews.Add(view);
        }

        public void AddAndSyncView(StatusEffectViewBase view)
        {
            statusEffectViews.Add(view);
            // Brings a view added later up to date with the current model in one call.
            view.SyncEffects(viewModel);
        }

        public void AddViews(List<StatusEffectViewBase> views)
        {
            statusEffectViews.AddRange(views);
        }

        public void RemoveView(StatusEffectViewBase view)
        {
            statusEffectViews.Remove(view);
        }

        public void Sync(List<EffectStateDescr> newStatusEffects)
        {
            if (!isAssembled)
            {
                return; // No one is listening, don't sync.
            }

            RG.Log(LOG_TAG, "Syncing new status effects");
            List<DataKeys.EffectStateType> effectsToRemove = null;
            
            // Removals are collected first and applied afterwards, because RemoveStatusEffect
            // edits viewModel.StatusEffects, the list this loop walks, and a foreach over a List
            // does not allow that.
            foreach (var currEffect in viewModel.StatusEffects)
            {
                var shouldRemove = true;
                foreach (var newEffect in newStatusEffects)
                {
                    if (currEffect.effect == newEffect.type)
                    {
                        shouldRemove = false;
                        break;
                    }
                }

                if (shouldRemove)
                {
                    effectsToRemove ??= new List<DataKeys.EffectStateType>();
                    effectsToRemove.Add(currEffect.effect);
                }
            }

            if (effectsToRemove != null)
            {
                foreach (var effectType in effectsToRemove)
                {
                    RemoveStatusEffect(effectType);
                }
            }
            
            foreach (var newEffect in newStatusEffects)
            {
                var currEffect = viewModel.GetEffectByType(newEffect.type, out _);
                // Example: with a model of A(2) and B(1) and a new list of A(1) and C(3), B was
                // removed above. A then goes through AddStatusEffect as a duration update to 1,
                // and C is added. An unchanged duration sends nothing to the views.
                if (currEffect == null || currEffect.duration != newEffect.turnsLeft)
                {
                    AddStatusEffect(newEffect.type, newEffect.turnsLeft);
                }
            }
        }

        public void AddStatusEffect(DataKeys.EffectStateType statusEffect, int duration = -1)
        {
            var statusEffectVisualData = GetNewVisualEffectsData(statusEffect, duration);
            
            // An existing effect of the same type only has its duration changed in the model. The
            // views then get the freshly built data, which has the same type and the new duration.
            var addOrUpdateResponse = viewModel.AddEffectOrUpdateDuration(statusEffectVisualData);
            if (addOrUpdateResponse.wasDurationUpdated)
            {
                RG.Log(LOG_TAG, $"Updated duration for: {statusEffect}, duration: {duration}");
                UpdateDurationInViews(statusEffectVisualData);
                return;
            }
            
            RG.Log(LOG_TAG, $"Added: {statusEffect}, duration: {duration}");
            AddEffectToViews(statusEffectVisualData);
        }

        public void RemoveStatusEffect(DataKeys.EffectStateType statusEffect)
        {
            // Views hear of a removal only when the model held the effect, and only after the
            // counts have dropped, so they see the model without it.
            var removedEffect = viewModel.RemoveEffectByType(statusEffect);
            if (removedEffect != null)
            {
                RG.Log(LOG_TAG, $"Removed: {statusEffect}");
                RemoveEffectFromViews(removedEffect);
            }
        }
        
        public void UpdateDuration(DataKeys.EffectStateType statusEffect, int newDuration)
        {
            // Unlike AddStatusEffect, an unknown effect type is not added here.
            var updatedEffectData = viewModel.UpdateEffectDuration(statusEffect, newDuration);
            
            if (updatedEffectData != null)
            {
                RG.Log(LOG_TAG, $"UpdateDuration: Updated duration for: {statusEffect}, duration: {newDuration}");
                UpdateDurationInViews(updatedEffectData);
                return;
            }
            
            RG.Log(LOG_TAG, $"UpdateDuration: {statusEffect} was not found among current effects. Skipping duration update.");
        }

        private void CycleStatuses()
        {
            var nextIndex = GetIndexOfNextVisibleEffectInCycle();
            if (nextIndex == -1)
            {
                return;
            }
            
            UpdateCurrentEffectInViews(nextIndex);
        }

        private int GetIndexOfNextVisibleEffectInCycle()
        {
            // short-circuit trivial case
            if (viewModel.EffectCount == 1 && viewModel.GetEffectAt(0).HasImageIcon)
            {
                // A single effect with an icon is always index 0.
                currentIndex = 0;
                return currentIndex;
            }
            
            if (viewModel.EffectCount > 0)
            {
                // Checks at most one pass over the list, starting after the current index and
                // wrapping to 0. Example: with three effects where only index 0 has an icon and
                // currentIndex is 1, index 2 fails, index 0 passes and 0 is returned.
                var numChecks = viewModel.EffectCount; // prevent infinite loop
                var index = currentIndex;

                while (numChecks > 0)
                {
                    index++;
                    numChecks--;

                    if (index >= viewModel.EffectCount)
                    {
                        index = 0;
                    }
                    // currentIndex moves with each check, so a failed search leaves it at the last
                    // index checked.
                    currentIndex = index;

                    if (viewModel.GetEffectAt(index).HasImageIcon)
                    {
                        return currentIndex;
                    }
                }
            }

            // Reached when there are no effects or none with an icon; CycleStatuses then tells the
            // views nothing.
            return -1;
        }

        private void Update()
        {
            // With no effects the countdown pauses rather than resets.
            if (viewModel.EffectCount < 1)
            {
                return;
            }

            dt -= Time.deltaTime;
            if (dt < 0)
            {
                // The timer restarts before cycling, so a step happens about every two seconds of
                // frame time.
                dt = dur;
                CycleStatuses();
            }
        }

        private void OnDestroy()
        {
            OnDestroyedCallback?.Invoke();
        }

        #region View Methods

        private VisualStatusEffectData GetNewVisualEffectsData(DataKeys.EffectStateType statusEffect, int duration = -1)
        {
            // These config and registry singletons must be set up before any effect is added; the
            // tester sets them in its Awake.
            var effectConfig = EffectConfig.Instance.GetEffectConfig(statusEffect);
            var localizationData = StatusEffectsConfig.GetLocalizationFor(statusEffect);
            
            return new VisualStatusEffectData
            {
                duration = duration,
                effect = statusEffect,
                image = effectConfig.imageSprite,
                particleEffect = VFXRegistry.Instance.GetVFX(effectConfig.vfxId),
                color = CommonRegistry.Instance.colorConfigs.GetColorForEffectState(statusEffect),
                label = localizationData.title,
                description = localizationData.description,
            };
        }

        private void AddEffectToViews(VisualStatusEffectData lastAddedEffect)
        {
            for (int i = 0; i < statusEffectViews.Count; i++)
            {
                // Every view gets the already updated model along with the single effect that
                // changed.
                statusEffectViews[i].AddEffect(viewModel, lastAddedEffect);
            }
        }

        private void RemoveEffectFromViews(VisualStatusEffectData lastRemovedEffect)
        {
            for (var i = 0; i < statusEffectViews.Count; i++)
            {
                statusEffectViews[i].RemoveEffect(viewModel, lastRemovedEffect);
            }
        }

        private void UpdateDurationInViews(VisualStatusEffectData lastUpdatedEffect)
        {
            for (int i = 0; i < statusEffectViews.Count; i++)
            {
                statusEffectViews[i].UpdateDuration(viewModel, lastUpdatedEffect);
            }
        }

        private void UpdateCurrentEffectInViews(int nextIndexInCycle)
        {
            if (viewModel.EffectCount == 0)
            {
                return;
            }

            for (int i = 0; i < statusEffectViews.Count; i++)
            {
                statusEffectViews[i].OnStatusEffectCycleUpdated(viewModel, nextIndexInCycle);
            }
        }

        #endregion
    }
}
