/*
 * Plays a short pop-in and shrink-away animation of a status effect's icon, duration and label
 * each time an effect with an icon is added to a board piece. Added or synced effects are queued
 * as Show commands. Update starts the next command only after the previous animation's LeanTween
 * completion callback clears isCommandRunning, so effects play one at a time. Disabling the
 * object, or removing the last visible effect, cancels the tweens and hides the icon. Downed
 * effects and effects without an image are never queued.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardPiece;
using Fidelity.UnityMisc;
using TMPro;
using UnityEngine;

namespace Boardgame.Ui
{
    public class StatusEffectTransitionView : PlayerFacingInfo, StatusEffectViewBase, IIsRendering
    {
        /// <summary>
        /// Peak scale the icon grows to from zero before it shrinks to iconEndScale.
        /// </summary>
        private Vector3 iconStartScale = new Vector3(1.3f, 1.3f, 1.3f);

        private Vector3 iconEndScale = Vector3.zero;

        private Vector3 vectorZero = Vector3.zero;

        private Vector3 iconStartPos = new Vector3(0, 1.11f, 0);

        /// <summary>
        /// Local position the icon slides to while shrinking away; it is public, so it can be set
        /// from outside.
        /// </summary>
        public Vector3 iconEndPos = new Vector3(0, -0.4f, 0);

        private GameObject statusIconHolder;
        private GameObject durationIconHolder;
        private TextMeshPro durationText;
        private GameObject effectTextHolder;
        private TextMeshPro effectText;
        private SpriteRenderer statusEffectSpriteRenderer;
        
        // speed it takes to go from scale 0 to 1.3f
        [SerializeField]
        private float scaleFromZeroToStartSpeed = 0.2f;

        // Delay until transition starts
        [SerializeField]
        private float delayUntilTransitionStart = 0.6f;

        // Delay from start scale to end scale
        [SerializeField]
        private float transitionSpeed = 0.3f;

        /// <summary>
        /// Pending Show commands; Update takes one per animation.
        /// </summary>
        private readonly Queue<StatusEffectCmd> commandQueue = new Queue<StatusEffectCmd>();
        
        private Vector3 originalTextPos;
        public Action OnDestroyedCallback;

        /// <summary>
        /// True from the start of an animation until its completion callback, or until
        /// RemoveEffect, SyncEffects or OnDisable reset it; also reported as IsRendering.
        /// </summary>
        private bool isCommandRunning;
        /// <summary>
        /// Set only by OnEnable, so adds and syncs are dropped until the component has been
        /// enabled.
        /// </summary>
        private bool isEnabled;

        public bool IsRendering { get => isCommandRunning; }

        public void Init(BoardPieceContext context)
        {
            statusIconHolder = Find.ChildByName(this, "StatusIcon");
            durationIconHolder = Find.ChildByName(this, statusIconHolder, "Turn");
            durationText = Find.ComponentOnChild<TextMeshPro>(this, statusIconHolder, "Text");
            statusEffectSpriteRenderer = Find.ComponentOnChild<SpriteRenderer>(this, statusIconHolder, "Sprite");
            
            effectTextHolder = Find.ChildByName(this, "EffectLabel");
            if (!effectTextHolder)
                Debug.LogWarning($"StatusEffectTransitionView missing EffectLabel child: {this}", this);
            effectText = Find.ComponentOnChild<TextMeshPro>(this, effectTextHolder, "Text");
            
            // Saved before any MarkOfVerga shift so UpdateDurationText can restore it.
            originalTextPos = durationText.transform.localPosition;
            
            Hide();
        }

        protected override void InitializeView(BoardEntities.Piece piece, PieceAndTurnController pieceAndTurnController) { }

        public void OnStatusEffectCycleUpdated(StatusEffectViewModel model, int currentIndex) { }
        
        public void AddEffect(StatusEffectViewModel model, VisualStatusEffectData lastAddedEffect)
        {
            // Effects added while disabled are dropped, not queued for later.
            if (lastAddedEffect == null || !isEnabled)
            {
                return;
            }
            
            if (lastAddedEffect.HasImageIcon && lastAddedEffect.effect != DataKeys.EffectStateType.Downed)
            {
                commandQueue.Enqueue(new StatusEffectCmd(StatusEffectCmdAction.Show, lastAddedEffect));
            }
        }

        public void RemoveEffect(StatusEffectViewModel model, VisualStatusEffectData lastRemovedEffect)
        {
             // Removal only matters once no icon effects remain; commands already queued stay and
             // still play. The flag is reset here because Hide cancels the tweens before their
             // completion callback can clear it.
             if (model.VisibleEffectCount == 0)
             {
                 Hide();
                 isCommandRunning = false;
             }
        }

        public void UpdateDuration(StatusEffectViewModel model, VisualStatusEffectData lastRemovedEffect)
        { }

        public void SyncEffects(StatusEffectViewModel model)
        {
            // A sync replaces any pending commands with one per current icon effect, so the whole
            // set replays from the first.
            if (commandQueue.Count > 0)
            {
                commandQueue.Clear();
                isCommandRunning = false;
            }
            
            if (!isEnabled)
            {
                return;
            }
            
            for (var i = 0; i < model.EffectCount; i++)
            {
                if (model.GetEffectAt(i).HasImageIcon && model.GetEffectAt(i).effect != DataKeys.EffectStateType.Downed)
                {
                    commandQueue.Enqueue(new StatusEffectCmd(StatusEffectCmdAction.Show, model.GetEffectAt(i)));
                }
            }
        }
        
        // Update is called once per frame
        void Update()
        {
            // Waits for the running animation to finish before taking the next command.
            if (isCommandRunning)
            {
                return;
            }
            
            if (commandQueue.Count > 0)
            {
                var cmd = commandQueue.Dequeue();

                switch (cmd.action)
                {
                    case StatusEffectCmdAction.Show:
                        AddStatusEffectWithTransition(cmd.statusEffect);
                        break;
                }
                return;
            }
        }

        private void UpdateDurationText(VisualStatusEffectData effect)
        {
            var duration = effect.duration;

            string text;
            bool showIcon;

            // MarkOfVerga gets a +
            if (effect.effect == DataKeys.EffectStateType.MarkOfVerga)
            {
                // MarkOfVerga shows its duration as a bonus, for example 2 becomes "+2", without
                // the turn icon. Its text is lowered to y = 0 so it sits in front of the sprite.
                text = "+" + duration;
                showIcon = false;
                
                // adjust our text down a bit so it's still in front of image and not behind
                Vector3 textPos = originalTextPos;
                textPos.y = 0;
                durationText.transform.localPosition = textPos;
                
            }
            else
            {
                // Other effects show the plain number with the turn icon, and the text goes back
                // to its saved position, undoing any earlier MarkOfVerga shift.
                text = duration.ToString();
                showIcon = true;
     
                // put _original_ post back..
                durationText.transform.localPosition = originalTextPos;
            }
            
            // base the visible / invisible / null states resolving a duration == 0 first..
            if (duration > 0 && duration < 999)
            {
                // Only durations from 1 to 998 are drawn. For example, the controller's default of
                // -1, or a duration of 0, hides both the number and the turn icon.
                durationText.SetText(text);
                durationIconHolder.SetActive(showIcon);
                durationText.gameObject.SetActive(true);
            }
            else
            {
                durationIconHolder.SetActive(false);
                durationText.gameObject.SetActive(false);
            }
        }

        private void UpdateEffectText(string text)
        {
            // A null label hides the label holder; any other text is shown in upper case.
            if (text != null)
            {
                effectText.SetText(text.ToUpper());
                effectTextHolder.SetActive(true);
            }
            else
            {
                effectTextHolder.SetActive(false);
            }
        }

        private void AddStatusEffectWithTransition(VisualStatusEffectData currStatusEffect)
        {
            // Set first so Update starts no other command until this animation completes.
            isCommandRunning = true;

            // The previous run left the icon shrunk at the end position, so it is reset to scale
            // zero at the start position before growing again.
            ResetIconSizeAndPos();
            ActivateTextAndIcon();
            
            statusEffectSpriteRenderer.sprite = currStatusEffect.image;
            UpdateDurationText(currStatusEffect);
            UpdateEffectText(currStatusEffect.label);
        
            MoveAndScaleIconAndText();
        }

        private void MoveAndScaleIconAndText()
        {
            // With the default fields the icon grows from 0 to 1.3 over 0.2 s and holds until 0.2
            // + 0.6 = 0.8 s. It then slides and shrinks to zero over 0.3 s, ending at about 1.1 s.
            LeanTween.scale(statusIconHolder, iconStartScale, scaleFromZeroToStartSpeed);
            
            var initialDelay = scaleFromZeroToStartSpeed + delayUntilTransitionStart;
        
            LeanTween.moveLocal(statusIconHolder, iconEndPos, transitionSpeed).setDelay(initialDelay);
            // Only the shrink tween carries the completion callback, which hides the icon and
            // label and frees the queue for the next command.
            LeanTween.scale(statusIconHolder, iconEndScale, transitionSpeed)
                    .setOnComplete(() =>
                    {
                        InactivateTextAndIcon();
                        isCommandRunning = false;
                    })
                    .setDelay(initialDelay);
        }

        private void OnDestroy()
        {
            if (statusIconHolder != null)
            {
                // Cancels pending tweens so their callbacks do not run against this object after
                // destruction.
                LeanTween.cancel(statusIconHolder);
            }
            
            OnDestroyedCallback?.Invoke();
        }

        private void Hide()
        {
            if (statusIconHolder != null)
            {
                // Cancelling drops the completion callback, so callers that stop a running
                // animation also clear isCommandRunning themselves.
                LeanTween.cancel(statusIconHolder);
            }
            
            InactivateTextAndIcon();
        }

        private void InactivateTextAndIcon()
        {
            if (!effectTextHolder)
                Debug.LogWarning($"StatusEffectTransitionView missing EffectLabel child: {this}", this);
            
            effectTextHolder.SetActive(false);
            statusIconHolder.SetActive(false);
        }

        private void ActivateTextAndIcon()
        {
            effectTextHolder.SetActive(true);
            statusIconHolder.SetActive(true);
        }
        
        private void OnDisable()
        {
            // Disabling drops pending commands and the running animation, and blocks new adds
            // until OnEnable.
            Hide();
            isCommandRunning = false;
            isEnabled = false;
            commandQueue.Clear();
        }

        private void OnEnable()
        {
            isEnabled = true;
        }
        
        private void ResetIconSizeAndPos()
        {
            statusIconHolder.transform.localScale = vectorZero;
            statusIconHolder.transform.localPosition = iconStartPos;
        }
        
        public override bool PollForChange(PieceAndTurnController pieceAndTurnController)
        {
            return false;
        }
    }
}
