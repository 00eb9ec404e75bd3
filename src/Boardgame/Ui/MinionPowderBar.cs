/*
 * Shows a minion's experience as a fill bar and its level as an icon, and it is driven from two
 * sides. Each poll reads the experience value and passes it to OnPowderChanged only when it
 * differs from the last one. A boost effect pins the bar at 0.99. The status effect callbacks keep
 * only the four minion level effects, copying the matching effect into the icon and its color onto
 * the bar sprite. InitializeView has to run before polling, because it stores the piece the poll
 * reads.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Ui;
using DataKeys;
using Fidelity.UnityMisc;
using UnityEngine;

namespace Boardgame.Ui
{
	public class MinionPowderBar : PowderBarBase, StatusEffectViewBase
	{
		/// <summary>
		/// Effects counted as minion levels; any other effect passed to the view callbacks is
		/// ignored.
		/// </summary>
		private static readonly EffectStateType[] minionLevels = new[]
		{
			EffectStateType.MinionLevel1,
			EffectStateType.MinionLevel2,
			EffectStateType.MinionLevel3,
			EffectStateType.MinionLevelBoost
		};

		[SerializeField] private StatusEffectSmallIcon minionLevelIcon;
		[SerializeField] private SpriteRenderer progressBarSpriteRenderer;

		private Piece piece;

		private float oldValue;

		protected override void InitializeView(Piece piece, PieceAndTurnController pieceAndTurnController)
		{
			this.piece = piece;
			oldValue = MinionHelper.GetMinionExperiencePoints(piece, pieceAndTurnController);
			
			// The experience value goes straight into the fill's x scale, so 0.5 draws a
			// half-length bar.
			fillScalerTrans.localScale = new Vector3(oldValue, 1, 1);
			
			minionLevelIcon.Init();
		}

		public override bool PollForChange(PieceAndTurnController pieceAndTurnController)
		{
			// While boosted, the bar is held at 0.99 instead of showing the real experience.
			float newValue = minionLevelIcon.HasEffect(EffectStateType.MinionLevelBoost) ?
					0.99f :
					MinionHelper.GetMinionExperiencePoints(piece, pieceAndTurnController);

			// Only a changed value reaches OnPowderChanged; the base poll result is returned
			// either way.
			if (oldValue != newValue)
			{
				oldValue = newValue;
				OnPowderChanged(newValue);
			}

			return base.PollForChange(pieceAndTurnController);
		}

		public void Init(BoardPieceContext boardPieceContext) {}

		public void AddEffect(StatusEffectViewModel model, VisualStatusEffectData lastAddedEffect)
		{
			UpdateMinionLevelIconAndProgressBarColor(lastAddedEffect);
		}

		public void RemoveEffect(StatusEffectViewModel model, VisualStatusEffectData lastRemovedEffect) { }

		public void UpdateDuration(StatusEffectViewModel model, VisualStatusEffectData lastUpdatedEffect)
		{
			UpdateMinionLevelIconAndProgressBarColor(lastUpdatedEffect);
		}

		public void SyncEffects(StatusEffectViewModel model)
		{
			// With no visible effects the level icon is hidden and the bar keeps its last color.
			if (model.VisibleEffectCount == 0)
			{
				// Hide.
				minionLevelIcon.Hide();
				return;
			}
		
			foreach (var effect in model.StatusEffects)
			{
				// The first minion level effect in list order is applied and later ones are
				// skipped.
				if (UpdateMinionLevelIconAndProgressBarColor(effect))
				{
					break;
				}
			}
		}
		
		public void OnStatusEffectCycleUpdated(StatusEffectViewModel model, int currentIndex) { }

		/// <summary>
		/// Returns whether the effect was a minion level, which is what lets SyncEffects stop at
		/// the first match.
		/// </summary>
		private bool UpdateMinionLevelIconAndProgressBarColor(VisualStatusEffectData effectData)
		{
			if (!IsMinionLevel(effectData.effect))
				return false;

			minionLevelIcon.SetEffect(effectData, true);
			progressBarSpriteRenderer.color = effectData.color;
			return true;
		}

		private bool IsMinionLevel(EffectStateType effect)
		{
			foreach (var minionLevel in minionLevels)
			{
				if (effect == minionLevel)
				{
					return true;
				}
			}
			return false;
		}
	}
}
