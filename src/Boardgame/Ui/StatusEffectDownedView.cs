/*
 * Shows a downed indicator, a skull plus text, whenever the view model holds a Downed effect.
 * Adds, removals, duration updates and full syncs each react only to the Downed type. When shown,
 * the downed text appears first, and Update replaces it with a death-in countdown after a
 * configured time. The turns number is rewritten only when it changes. Init must run first to find
 * the child references.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using DarkTonic.MasterAudio.Examples;
using Fidelity.UnityMisc;
using TMPro;
using UnityEngine;

namespace Boardgame.Ui
{
    public class StatusEffectDownedView : PlayerFacingInfo, StatusEffectViewBase
    {
        /// <summary>
        /// Number of seconds the downed text stays up before the death-in countdown replaces it.
        /// </summary>
        [SerializeField]
        private float timeUntilSwitchingFromDownedToDeathText;

        private float timeLeftUntilTextSwitch;

        private GameObject deathInGo;
        private TextMeshPro deathInText;
        private TextMeshPro deathInTurnsText;
        private GameObject skullGo;

        private bool isShowingDownedEffect;
        private bool isShowingDownedText;
        private TextMeshPro downedText;

        private int currentTurnsLeft;

        public void Init(BoardPieceContext context)
        {
            deathInGo = Find.ChildByName(this, "DeathIn");
            deathInText = Find.ComponentOnChild<TextMeshPro>(this, deathInGo, "Text");
            deathInTurnsText = Find.ComponentOnChild<TextMeshPro>(this, deathInGo, "TurnsText");

            downedText = Find.ComponentOnChild<TextMeshPro>(this, "DownedText");
            skullGo = Find.ChildByName(this, "Skull");

            Hide();
        }

        protected override void InitializeView(Piece piece, PieceAndTurnController pieceAndTurnController) { }

        public void OnStatusEffectCycleUpdated(StatusEffectViewModel model, int currentIndex) { }

        public void AddEffect(StatusEffectViewModel model, VisualStatusEffectData lastAddedEffect)
        {
            if (IsEffectDowned(lastAddedEffect))
            {
                Show();
                UpdateTurns(lastAddedEffect.duration);
            }
        }

        public void RemoveEffect(StatusEffectViewModel model, VisualStatusEffectData removedEffect)
        {
            if (IsEffectDowned(removedEffect))
            {
                Hide();
            }
        }

        public void UpdateDuration(StatusEffectViewModel model, VisualStatusEffectData lastUpdatedEffect)
        {
            if (IsEffectDowned(lastUpdatedEffect))
            {
                UpdateTurns(lastUpdatedEffect.duration);
            }
        }

        public void SyncEffects(StatusEffectViewModel model)
        {
            // A sync with a Downed effect calls Show again, which restarts the text switch even
            // when the indicator is already showing.
            var downedEffect = model.GetEffectByType(DataKeys.EffectStateType.Downed, out var index);

            if (downedEffect == null)
            {
                Hide();
            }
            else
            {
                Show();
                UpdateTurns(downedEffect.duration);
            }
        }

        private bool IsEffectDowned(VisualStatusEffectData statusEffect)
        {
            return statusEffect != null && statusEffect.effect == DataKeys.EffectStateType.Downed;
        }

        private void UpdateTurns(int turnsLeft)
        {
            // Skips the write when the value is unchanged. Hide resets the stored value to -1, so
            // the next value other than -1 is always written.
            if (turnsLeft == currentTurnsLeft)
            {
                return;
            }

            currentTurnsLeft = turnsLeft;
            deathInTurnsText.text = currentTurnsLeft.ToString();
        }

        private void Show()
        {
            // Every Show starts the sequence again from the downed text.
            ResetTextSwitchTimer();
            isShowingDownedEffect = true;
            SwitchShownText(true);
            skullGo.SetActive(true);
        }

        private void Hide()
        {
            isShowingDownedEffect = false;
            isShowingDownedText = false;
            currentTurnsLeft = -1;

            deathInGo.SetActive(false);
            downedText.gameObject.SetActive(false);
            skullGo.SetActive(false);
        }

        private void SwitchShownText(bool showDownedText)
        {
            isShowingDownedText = showDownedText;
            deathInGo.SetActive(!isShowingDownedText);
            downedText.gameObject.SetActive(isShowingDownedText);
        }

        private void ResetTextSwitchTimer()
        {
            timeLeftUntilTextSwitch = timeUntilSwitchingFromDownedToDeathText;
        }

        private void Update()
        {
            // The timer runs only while the downed text is up. Once the switch happens, it stops
            // until Show resets it.
            if (!isShowingDownedEffect || !isShowingDownedText)
            {
                return;
            }

            timeLeftUntilTextSwitch -= Time.deltaTime;

            // For example, with 3 seconds configured, the switch happens on the first frame after
            // a total of 3 seconds has passed.
            if (timeLeftUntilTextSwitch <= 0)
            {
                SwitchShownText(false);
            }
        }

        public override bool PollForChange(PieceAndTurnController pieceAndTurnController) => false;
    }
}
