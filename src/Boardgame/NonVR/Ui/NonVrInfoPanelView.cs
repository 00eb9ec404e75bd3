/*
 * Holds the references for a piece info panel and manages the objects it creates at runtime:
 * status effect panels instantiated from a prefab into the status effects grid, and empty spacer
 * rects inserted into the main grid. Both kinds are tracked so that ClearGrids can destroy them
 * before the panel is filled again. Position and parenting act on the panel's own transform, while
 * scale goes through a separate child transform.
 */
using System.Collections.Generic;
using DataKeys;
using UnityEngine;
using UnityEngine.UI;
using Fidelity.Localization;
using TMPro;


namespace Boardgame.NonVR.Ui
{
	public class NonVrInfoPanelView : MonoBehaviour
	{
		/// <summary>
		/// GetNewStatusEffectPanel does not add to this list, so ClearGrids destroys a panel only
		/// if the caller has added it here.
		/// </summary>
		public readonly List<NonVrStatusEffectPanel> statusEffectPanels = new List<NonVrStatusEffectPanel>();
		/// <summary>
		/// Maps each holder passed to AddSpacerForPanel to the spacers created for it; repeated
		/// calls for the same holder add more spacers to its list.
		/// </summary>
		public readonly Dictionary<Transform, List<Transform>> spacersForGrid = new Dictionary<Transform, List<Transform>>();

		public NonVrStatusEffectPanel statusEffectPanelPrefab;
		public GridLayoutGroup statusEffectsGrid;
		public GridLayoutGroup mainGrid;

		public TMP_Text pieceName;
		public LocalizedText attackDamageLocalizer;
		public LocalizedText critAttackDamageLocalizer;
		public LocalizedText moveRangeLocalizer;
		public TMP_Text abilitiesValues;
		public TMP_Text immunitiesValues;
		public Transform immunitiesPanel;
		public Transform abilitiesPanel;
		public Transform statusEffectsPanel;
		public CanvasGroup canvasGroup;
		public GameObject closeButton;

		public NonVrPlayerHealthBar healthBar;
		public RectTransform abilitiesListScalableCanvas;
		public RectTransform immunitiesListScalableCanvas;

		[SerializeField] private RectTransform pivotTransform;
		[SerializeField] private RectTransform scaleTransform;
		[SerializeField] private RectTransform critPanel;

		public NonVrStatusEffectPopup effectPopup;
		public GameObject background;
		public GameObject nameOnlyBackground;
		public GameObject statsTitle;

		public RectTransform Pivot => pivotTransform;
		/// <summary>
		/// Reads and writes scale on scaleTransform rather than this object, so the root position
		/// and the visual scale can change independently.
		/// </summary>
		public Vector3 LocalScale
		{
			get => scaleTransform.transform.localScale;
			set => scaleTransform.transform.localScale = value;
		}

		public Vector3 Position
		{
			get => transform.position;
			set => transform.position = value;
		}

		public Vector3 LocalPosition
		{
			get => transform.localPosition;
			set => transform.localPosition = value;
		}
		
		public Vector3 HealthBarLocalPosition
		{
			get => healthBar.transform.localPosition;
			set => healthBar.transform.localPosition = value;
		}

		public GameObject ScaleGO => scaleTransform.gameObject;

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			transform.SetParent(parent, worldPositionStays);
		}

		/// <summary>
		/// Destroys the spacers first, then the status panels, then empties both collections so the
		/// next fill starts from nothing.
		/// </summary>
		public void ClearGrids()
		{
			//remove all instantiated spacers
			foreach (var spacers in spacersForGrid)
				if (spacers.Value != null)
					ClearList(spacers.Value);

			ClearList(statusEffectPanels);
			spacersForGrid.Clear();
			statusEffectPanels.Clear();
		}

		/// <summary>
		/// Skips entries that are null or already destroyed (Unity's null check treats destroyed
		/// objects as null) and destroys each entry's whole GameObject, not just the component.
		/// </summary>
		private void ClearList<T>(List<T> list) where T : Component
		{
			foreach (var item in list)
			{
				if (item != null)
				{
					Destroy(item.gameObject);
				}
			}
			list.Clear();
		}

		public void AddSpacerForPanel(Transform holder)
		{
			// The spacer is created as the last child of mainGrid and then moved directly after
			// the holder; if the holder is also a child of mainGrid at index 2, its spacer lands
			// at index 3 and pushes later siblings down one.
			var siblingIndex = holder.GetSiblingIndex();
			var spacer = GetGridRowSpacer(mainGrid.transform, holder.name);
			spacer.SetSiblingIndex(siblingIndex + 1);

			if (!spacersForGrid.ContainsKey(holder))
				spacersForGrid.Add(holder, new List<Transform>());

			spacersForGrid[holder].Add(spacer);
		}

		private RectTransform GetGridRowSpacer(Transform parent, string nameSuffix = "")
		{
			// The spacer is an empty RectTransform with no graphics; parenting with
			// worldPositionStays false keeps its default local layout under the grid.
			var newRect = new GameObject("SpacerForImmunitiesGrid_" + nameSuffix, typeof(RectTransform)).transform as RectTransform;
			newRect.SetParent(parent, false);
			return newRect;
		}
		public NonVrStatusEffectPanel GetNewStatusEffectPanel()
		{
			return Instantiate(statusEffectPanelPrefab, statusEffectsGrid.transform);
		}

		public void EnableCritPanel(bool enable){
			critPanel.gameObject.SetActive(enable);
		}
	}
}
