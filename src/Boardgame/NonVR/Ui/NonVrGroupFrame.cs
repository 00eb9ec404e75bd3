/*
 * Drives one party member's frame: health bar values and downed state, a pooled grid of
 * status-effect icons, active-turn indicators and an enlarge-on-select animation. Initialize must
 * run first, because it creates the icon list and records the default scale and size that
 * ScaleSelected works from. The StatusEffectViewBase callbacks keep displayedStatusEffectInfos in
 * step with the grid's icon objects. Each added icon is taken from the shared GameObjectPool
 * instance and its entry is appended. Each removal drops the entry and returns the object to the
 * pool. Hit testing and selection lookups read the same list.
 */
using System.Collections.Generic;
using Boardgame.BoardPiece;
using DataKeys;
using Boardgame.PrefabRegistries;
using Boardgame.Ui;
using Fidelity;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
	public class NonVrGroupFrame : NonVrPlayerFrameSimple, StatusEffectViewBase
	{
		/// <summary>
		/// Keeps the pool handle needed to release an icon together with its icon component, so
		/// lookups and releases need no GetComponent calls.
		/// </summary>
		private readonly struct DisplayedStatusEffectInfo
		{
			public readonly PooledGameObject pooledGameObject;
			public readonly NonVrStatusEffectIcon statusEffectIcon;

			public DisplayedStatusEffectInfo(PooledGameObject pooledGameObject, NonVrStatusEffectIcon statusEffectIcon)
			{
				this.pooledGameObject = pooledGameObject;
				this.statusEffectIcon = statusEffectIcon;
			}
		}


		[SerializeField] private Image glowImage;
		[SerializeField] private NonVrPlayerHealthBar healthBar;
		[SerializeField] private GridLayoutGroup statusEffectsGrid;
		[SerializeField] private GameObject statusEffectPrefab;
		[SerializeField] private Image turnMeterArrowTargetImage;
		[SerializeField] private GameObject[] activePlayerIndicators;
		[SerializeField] private GameObject[] inactivePlayerIndicators;
		public Transform popupLeftPlacement;

		/// <summary>
		/// One entry per shown icon, in the order the icons were added; it is created in
		/// Initialize, so nothing that reads it may run before that.
		/// </summary>
		private List<DisplayedStatusEffectInfo> displayedStatusEffectInfos;

		private RectTransform rectTransform;
		/// <summary>
		/// Captured in Initialize; ScaleSelected always scales from these defaults, so repeated
		/// selections never compound.
		/// </summary>
		private Vector3 defaultScale;
		private Vector2 defaultRectSize;
		private const float scaleMultiplier = 1.4f;
		
		//Convenience 
		public int DisplayedStatusCount => displayedStatusEffectInfos.Count;
		public int StatusRowCount => statusEffectsGrid.constraintCount;
		/// <summary>
		/// Uses the grid's constraintCount as the number of rows; for example, 5 icons with 2 rows
		/// give ceil(5 / 2) = 3 columns.
		/// </summary>
		public int StatusColumnCount => Mathf.CeilToInt((float)DisplayedStatusCount / (float)StatusRowCount);

		public override void Initialize(GameContext gameContext)
		{
			rectTransform = GetComponent<RectTransform>();
			defaultScale = transform.localScale;
			defaultRectSize = rectTransform.sizeDelta;
			
			base.Initialize(gameContext);

			// We don't really know how many status effects this Char will have at this point but we can guarantee that it will be <= 4 since every character only has two spells that can apply status effects.
			displayedStatusEffectInfos = new(4);
			// Only the image is hidden; its transform still serves as TurnMeterArrowTarget.
			turnMeterArrowTargetImage.enabled = false;
		}

		public NonVrStatusEffectIcon GetStatusEffectIconAtScreenPoint(Vector3 screenPoint,Camera camera)
		{
			// Walks backwards from the last added icon, so where icons overlap the most recently
			// added one wins; returns null when no icon contains the point.
			for(int i = DisplayedStatusCount-1;i >= 0;i--)
			{
				NonVrStatusEffectIcon statusEffectIcon = displayedStatusEffectInfos[i].statusEffectIcon;

				if(statusEffectIcon.ContainsScreenPoint(screenPoint,camera))
					return statusEffectIcon;
			}

			return null;
		}

		//Grid Layout: 0 -> 1 -> 2
		//             3 -> 4 -> 5
		public NonVrStatusEffectIcon GetStatusEffectIconFromSelectionCoordinate(int column,int row)
		{
			// Column-major index: with 2 rows, column 1 and row 3 give 1 * 2 + 3 % 2 = 3. Rows
			// wrap through the modulo, and a negative row can give a negative index, which the
			// range check below turns into null.
			var elementIndex = column * StatusRowCount + (row % StatusRowCount);
			
			if(elementIndex >= 0 && elementIndex < DisplayedStatusCount)
				return displayedStatusEffectInfos[elementIndex].statusEffectIcon;
			
			return null;
		}

		public void SetHealth(Ratio health)
		{
			healthBar.SetHealth(health);
		}

		public void SetArmor(Ratio armor)
		{
			healthBar.SetArmor(armor);
		}

		public void SetMagicArmor(Ratio armor)
		{
			healthBar.SetMagicArmor(armor);
		}

		public Transform TurnMeterArrowTarget => turnMeterArrowTargetImage.transform;

		public void SetIndicatorsForActivePayer(bool enable)
		{
			// Active and inactive indicators are always set to opposite states.
			foreach (GameObject go in activePlayerIndicators)
				go.SetActive(enable);
			foreach (GameObject go in inactivePlayerIndicators)
				go.SetActive(!enable);
		}

		public void ScaleSelected(bool isSelected,bool animateClose,System.Action onComplete)
		{
			// Before Initialize there is no RectTransform, and the call returns without invoking
			// onComplete.
			if (rectTransform == null)
				return;
			
			// A selected frame grows to 1.4 times its defaults, so a 100×50 frame becomes 140×70;
			// a deselected frame returns to the defaults.
			var scaleSize = isSelected ?  scaleMultiplier : 1f;
			
			var newScale = defaultScale * scaleSize;
			
			// Stops any running tween on this object, so a new call starts from wherever the
			// previous animation left the scale and size.
			LeanTween.cancel(gameObject);

			
			// Only the scale is compared; when it already matches the target, the callback runs at
			// once and no tween starts.
			if (newScale == transform.localScale)
			{
				onComplete?.Invoke();
				return;
			}

			var fromScale = transform.localScale;
			var fromRectSize = rectTransform.sizeDelta;
			
			var toRectSize = defaultRectSize * scaleSize;

			var parentRect = transform.parent.GetComponent<RectTransform>();
			
			if (isSelected)
			{
				// Over 0.1 seconds both localScale and sizeDelta are interpolated, so the parent
				// layout gives the larger frame room and does not only draw it bigger.
				LeanTween.value(gameObject, 0f, 1f, 0.1f)
					.setOnUpdate(time =>
						{
							transform.localScale = Vector3.LerpUnclamped(fromScale, newScale, time);
							rectTransform.sizeDelta = Vector2.LerpUnclamped(fromRectSize, toRectSize, time);
							
							//Rebuild the layout right away, otherwise we get jumpy changes
							LayoutRebuilder.ForceRebuildLayoutImmediate(parentRect);
						}).
					setOnComplete(() => onComplete?.Invoke());
			} else if (animateClose)
			{
				
				LeanTween.value(gameObject, 0f, 1f, 0.1f)
					.setOnUpdate(time =>
						{
							transform.localScale = Vector3.LerpUnclamped(fromScale, newScale, time);
							rectTransform.sizeDelta = Vector2.LerpUnclamped(fromRectSize,toRectSize,time);
							
							LayoutRebuilder.ForceRebuildLayoutImmediate(parentRect);
						}).
					setOnComplete(() => onComplete?.Invoke());
			}
			else
			{
				// Without animateClose, the frame snaps back to its defaults and the callback runs
				// synchronously.
				transform.localScale = newScale;
				rectTransform.sizeDelta = toRectSize;
				LayoutRebuilder.ForceRebuildLayoutImmediate(parentRect);
				onComplete?.Invoke();
			}
		}

		#region StatusEffectViewBase
		
		void StatusEffectViewBase.Init(BoardPieceContext boardPieceContext)
		{
		}

		void StatusEffectViewBase.AddEffect(StatusEffectViewModel model, VisualStatusEffectData lastAddedEffect)
		{
			if(lastAddedEffect == null) return;
			
			// Downed is shown through the health bar state rather than as an icon; other effects
			// without an image icon are ignored.
			if(lastAddedEffect.effect == EffectStateType.Downed)
			{
				healthBar.SetHealthBarState(NonVrHealthBarState.Downed);
			}
			else if(lastAddedEffect.HasImageIcon)
			{
				AddStatusEffectIcon(StartupSingleInstanceBehaviour<GameObjectPool>.Instance, lastAddedEffect);
			}
		}

		void StatusEffectViewBase.RemoveEffect(StatusEffectViewModel model, VisualStatusEffectData lastRemovedEffect)
		{
			if(lastRemovedEffect == null) return;
			
			// Mirrors AddEffect: removing Downed restores the normal bar, and only effects with an
			// image icon touch the grid.
			if(lastRemovedEffect.effect == EffectStateType.Downed)
			{
				healthBar.SetHealthBarState(NonVrHealthBarState.Alive);
			}
			else if(lastRemovedEffect.HasImageIcon)
			{
				RemoveStatusEffectIcon(StartupSingleInstanceBehaviour<GameObjectPool>.Instance, lastRemovedEffect);
			}
		}

		void StatusEffectViewBase.UpdateDuration(StatusEffectViewModel model, VisualStatusEffectData lastUpdatedEffect)
		{
			// Matches by effect type and updates the first displayed icon of that type; a type
			// with no icon is ignored.
			if(lastUpdatedEffect == null || lastUpdatedEffect.HasImageIcon == false) return;
			
			var index = FindDisplayedStatusEffectIndex(displayedStatusEffectInfos, lastUpdatedEffect.effect);
			if(index == -1)
			{
				return;
			}
			
			displayedStatusEffectInfos[index].statusEffectIcon.Duration = lastUpdatedEffect.duration;
		}

		void StatusEffectViewBase.SyncEffects(StatusEffectViewModel model)
		{
			GameObjectPool gameObjectPool = StartupSingleInstanceBehaviour<GameObjectPool>.Instance;
			
			// Clearing also resets the health bar to Alive, so a model with no visible effects
			// leaves the frame with no icons and a normal bar.
			ClearStatusEffectIcons(gameObjectPool);
			
			// I don't know why we would ever want to call SyncEffects if the character's currently visible statuseffects is 0...
			if (model.VisibleEffectCount == 0)
				return;
			
			List<VisualStatusEffectData> allVisibleEffects = model.GetAllVisibleEffects();
			// Rebuilds from scratch in the model's order, splitting Downed and icon effects the
			// same way AddEffect does.
			for (int i = 0, count = allVisibleEffects.Count; i < count; i++)
			{
				var statusEffectData = allVisibleEffects[i];
				
				if (statusEffectData.effect == EffectStateType.Downed)
				{
					healthBar.SetHealthBarState(NonVrHealthBarState.Downed);
				}
				else if(statusEffectData.HasImageIcon)
				{
					AddStatusEffectIcon(gameObjectPool, statusEffectData);
				}
			}
		}

		void StatusEffectViewBase.OnStatusEffectCycleUpdated(StatusEffectViewModel model, int currentIndex)
		{
		}
		
		private void ClearStatusEffectIcons(GameObjectPool gameObjectPool)
		{
			healthBar.SetHealthBarState(NonVrHealthBarState.Alive);
			
			//Remove the parent to avoid constant dirtying from the grid layout group
			statusEffectsGrid.transform.DetachChildren();
			
			// Every child of the grid has already been detached; the entries are released in
			// reverse order and the list is then emptied.
			for (int i = displayedStatusEffectInfos.Count-1;i >= 0 ;i--)
			{
				DisplayedStatusEffectInfo displayedStatusEffectInfo = displayedStatusEffectInfos[i];
				gameObjectPool.ReleaseGameObject(displayedStatusEffectInfo.pooledGameObject);
			}

			displayedStatusEffectInfos.Clear();
		}

		private void AddStatusEffectIcon(GameObjectPool gameObjectPool, VisualStatusEffectData effectData)
		{
			// The icon is parented to the grid, so the layout group positions it; the entry is
			// always appended, so a second effect of the same type gets its own icon.
			PooledGameObject pooledGameObject = gameObjectPool.AquireGameObject(statusEffectPrefab, statusEffectsGrid.transform, "");
			GameObject iconObject = pooledGameObject.gameObject;
			
			NonVrStatusEffectIcon statusEffectIcon = iconObject.GetComponent<NonVrStatusEffectIcon>();
			statusEffectIcon.SetFromVisualStatusEffectData(effectData);

			iconObject.name = effectData.label;

			displayedStatusEffectInfos.Add(new(pooledGameObject, statusEffectIcon));
		}

		private void RemoveStatusEffectIcon(GameObjectPool gameObjectPool, VisualStatusEffectData effectData)
		{
			// Only the first icon with this effect type is removed.
			int index = FindDisplayedStatusEffectIndex(displayedStatusEffectInfos, effectData.effect);
			if(index == -1)
			{
				return;
			}

			PooledGameObject pooledGameObject = displayedStatusEffectInfos[index].pooledGameObject;
			GameObject iconObject = pooledGameObject.gameObject;
			
			// We can't ever access DisplayedStatusEffectInfo.statusEffectIcon after this point!	
			displayedStatusEffectInfos.RemoveAt(index);
			
			//Remove the parent to avoid constant dirtying from the grid layout group
			iconObject.transform.SetParent(null, false);
			
			// Released only after the entry is gone and the object is unparented.
			gameObjectPool.ReleaseGameObject(pooledGameObject);
		}

		private static int FindDisplayedStatusEffectIndex(IReadOnlyList<DisplayedStatusEffectInfo> displayedStatusEffectInfos, EffectStateType effectStateType)
		{
			for(int i = 0, count = displayedStatusEffectInfos.Count; i < count; i++)
			{
				// Linear search on each icon's Effect; returns the first match, or -1 when there
				// is none or the list is empty.
				if(displayedStatusEffectInfos[i].statusEffectIcon.Effect == effectStateType)
					return i;
			}

			return -1;
		}
		#endregion
	}
}
