/*
 * Shows one status effect at a time (icon, duration and label) as the view model cycles through
 * effects. Init finds the child objects by name and must run before any other call, because every
 * method uses those references. When an effect with an icon is added, the view can hide and ignore
 * cycle updates for a configured time. After that, the next cycle update shows it again. It hides
 * when no visible effects remain.
 */
using Boardgame.BoardPiece;
using Fidelity.UnityMisc;
using Prototyping;
using TMPro;
using UnityEngine;

namespace Boardgame.Ui
{
    public class StatusEffectCycleView : PlayerFacingInfo, StatusEffectViewBase, IIsRendering
    {
        /// <summary>
        /// Number of seconds to stay hidden after an effect with an icon is added. A value of 0 or
        /// less turns the pause off.
        /// </summary>
        [SerializeField]
        private float hideForDurationWhenNewEffectAdded;

        private bool isWaiting;
        private bool isShowing;
        private GameObject statusIconHolder;
        private GameObject durationIconHolder;
        private TextMeshPro durationText;
        private GameObject effectTextHolder;
        private TextMeshPro effectText;
        private SpriteRenderer statusEffectSpriteRenderer;
        private Vector3 originalTextPos;
        /// <summary>
        /// Counts as rendering only when the GameObject is active and Show has been called more
        /// recently than Hide.
        /// </summary>
        public bool IsRendering => gameObject.activeSelf && isShowing;

        public void Init(BoardPieceContext context)
        {
            statusIconHolder = Find.ChildByName(this, "StatusIcon");
            durationIconHolder = Find.ChildByName(this, statusIconHolder, "Turn");
            durationText = Find.ComponentOnChild<TextMeshPro>(this, statusIconHolder, "Text");
            statusEffectSpriteRenderer = Find.ComponentOnChild<SpriteRenderer>(this, statusIconHolder, "Sprite");
            
            effectTextHolder = Find.ChildByName(this, "EffectLabel");
            effectText = Find.ComponentOnChild<TextMeshPro>(this, effectTextHolder, "Text");

            // The position is kept so the duration text can be moved for MarkOfVerga and put back
            // for every other effect.
            originalTextPos = durationText.transform.localPosition;
            Hide();
        }

        protected override void InitializeView(Boardgame.BoardEntities.Piece piece, PieceAndTurnController pieceAndTurnController) { }

        public void SyncEffects(StatusEffectViewModel model)
        {
            if (model.VisibleEffectCount == 0)
            {
                Hide();
            }
        }

        public void OnStatusEffectCycleUpdated(StatusEffectViewModel model, int currentIndex)
        {
            if (isWaiting)
            {
                return;
            }

            VisualStatusEffectData effect = model.GetEffectAt(currentIndex);

            // Effects without an icon are skipped, so the previously shown effect stays on screen.
            if (!effect.HasImageIcon)
            {
                return;
            }

            Show();
            UpdateDurationText(effect);
            UpdateEffectText(effect.label);
            statusEffectSpriteRenderer.sprite = effect.image;
        }

        public void AddEffect(StatusEffectViewModel model, VisualStatusEffectData lastAddedEffect)
        {
            // Adding a null effect or one without an icon does not start the pause.
            if (lastAddedEffect == null || !lastAddedEffect.HasImageIcon)
            {
                return;
            }

            if (hideForDurationWhenNewEffectAdded > 0)
            {
                HideForDuration();
            }
        }

        public void RemoveEffect(StatusEffectViewModel model, VisualStatusEffectData lastRemovedEffect)
        {
            if (model.VisibleEffectCount == 0)
            {
                Hide();
            }
        }

        public void UpdateDuration(StatusEffectViewModel model, VisualStatusEffectData lastUpdatedEffect) { }

        private void UpdateDurationText(VisualStatusEffectData effect)
        {
            var duration = effect.duration;
            string durationStr;
            bool isTurnsIconShown;

            // MarkOfVerga shows its value with a leading plus and no turns icon, and its text is
            // moved to y 0.
            if (effect.effect == DataKeys.EffectStateType.MarkOfVerga)
            {
                durationStr = "+" + duration;
                isTurnsIconShown = false;
                var pos = originalTextPos;
                pos.y = 0;
                durationText.transform.localPosition = pos;
            }
            else
            {
                durationStr = duration.ToString();
                isTurnsIconShown = true;
                durationText.transform.localPosition = originalTextPos;
            }
            
            // Only durations from 1 to 998 are shown. A value such as 0, -1 or 999 hides both the
            // number and the turns icon.
            if (duration > 0 && duration < 999)
            {
                durationText.SetText(durationStr);
                durationIconHolder.SetActive(isTurnsIconShown);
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
            if (text != null)
            {
                // A null label hides the label holder, while an empty string still shows an empty
                // label.
                effectText.SetText(text.ToUpper());
                effectTextHolder.SetActive(true);
            }
            else
            {
                effectTextHolder.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            LeanTween.cancel(gameObject);
        }

        private void Show()
        {
            isShowing = true;
            effectTextHolder.SetActive(true);
            statusIconHolder.SetActive(true);
        }
        
        private void Hide()
        {
            isShowing = false;
            effectTextHolder.SetActive(false);
            statusIconHolder.SetActive(false);
        }

        private void HideForDuration()
        {
            isWaiting = true;
            Hide();

            // Only the flag is cleared after the delay. The view stays hidden until the next cycle
            // update calls Show.
            LeanTween.delayedCall(hideForDurationWhenNewEffectAdded, () =>
            {
                isWaiting = false;
            });
        }

        public override bool PollForChange(PieceAndTurnController pieceAndTurnController) => false;
    }
}
