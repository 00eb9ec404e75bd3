/*
 * Drives a two-level cosmetics browser: a grid of category tiles and, once a category is chosen, a
 * grid of that category's unlocked cosmetics beside an info panel used for equipping.
 * InitProgressionView must run first, since it caches the context services, creates one unlocked
 * list per listed category, registers this view with the progression data controller and
 * subscribes to input. UpdateCosmeticsLists sorts unlocked cosmetics into those lists and rebuilds
 * the grids from pooled objects, padding rows with empty slots. SelectedCategory switches between
 * the two pages, and navigate and scroll input act on whichever page is showing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Fidelity;
using Fidelity.Localization;
using Boardgame.PrefabRegistries;
using Boardgame.NonVR.Ui;

namespace Boardgame.NonVR.Ui.Cosmetics
{
	public class NonVrCosmeticsViewController : ProgressionViewBase
	{
		[SerializeField]
		private NonVrCosmeticsArtConfig nonVrCosmeticsArtConfig = default;

		[SerializeField]
		private GameObject cosmeticCategoryPrefab = default;

		[SerializeField]
		private GameObject cosmeticItemPrefab = default;

		[SerializeField]
		private GameObject emptySlotPrefab = default;

		[SerializeField]
		private GameObject cosmeticCategoriesPage = default;

		[SerializeField]
		private GameObject cosmeticItemsPage = default;

		[SerializeField]
		private ScrollRect cosmeticCategoriesScroller = default;

		[SerializeField]
		private ScrollRect cosmeticItemsScroller = default;

		[SerializeField]
		private GridLayoutGroup cosmeticCategoriesGrid = default;

		[SerializeField]
		private GridLayoutGroup cosmeticItemsGrid = default;

		[SerializeField]
		private ToggleGroup cosmeticItemsToggleGroup = default;

		[SerializeField]
		private NonVrCosmeticItemInfo cosmeticItemInfo = default;

		[SerializeField]
		private NonVrButton backToCategoriesButton = default;

		[SerializeField]
		private LocalizedText cosmeticCategoryNameLocalizedText = default;

		/// <summary>
		/// Each entry places typeToInsert directly after typeToInsertAfter in the categories grid.
		/// Entries are matched strictly in array order.
		/// </summary>
		[SerializeField]
		private CategoryInsertion[] categoryOrderOverrides = default;

		[SerializeField]
		private GameObject selectControlPrompt = default;

		[SerializeField]
		private GameObject equipControlPrompt = default;

		[SerializeField]
		private DefaultSelection defaultCategorySelector = default;

		/// <summary>
		/// These delegates are created once in InitProgressionView, so the same instances can be
		/// subscribed there and unsubscribed in OnDestroy.
		/// </summary>
		private Action<NonVrCosmeticCategory> cosmeticCategorySelectedDelegate;
		private Action<NonVrCosmeticItem> cosmeticItemSelectedDelegate;
		private Action<NonVrCosmeticItem> cosmeticItemSubmittedDelegate;
		private Action backToCategoriesButtonClickedDelegate;
		private NonVrCosmeticItemInfo.EquipRequestedDelegate cosmeticItemInfoEquipRequestedDelegate;
		private ProgressionDataController progressionDataController;
		private CosmeticsArtConfig cosmeticsArtConfig;
		private GameObjectPool gameObjectPool;

		/// <summary>
		/// These lists hold every pooled object currently in each grid, in sibling order, real
		/// entries first and empty-slot padding after. They are released back to the pool before
		/// each rebuild.
		/// </summary>
		private List<PooledGameObject> pooledCosmeticCategoryGameObjects;
		private List<PooledGameObject> pooledCosmeticItemGameObjects;
		private IReadOnlyList<Enum> displayedCosmeticItems;
		private Enum displayedEquippedCosmetic;

		/// <summary>
		/// Holds one list per entry of CategoryPageTypes. A cosmetic whose category has no key here
		/// is never displayed.
		/// </summary>
		private Dictionary<PageType, List<Enum>> unlockedCosmeticsByCategory;

		/// <summary>
		/// These lists hold the Selectable objects of each grid in index order, with no padding
		/// slots. Keyboard and gamepad navigation indexes into them.
		/// </summary>
		private List<UnityEngine.GameObject> selectableCategories = new List<UnityEngine.GameObject>();
		private List<UnityEngine.GameObject> selectableItems = new List<UnityEngine.GameObject>();

		/// <summary>
		/// A null value means the categories page is showing.
		/// </summary>
		private PageType? selectedCategory;
		private int selectedCategoryIndex = 0;
		private int selectedItemIndex = 0;
		private NonVrInput input;
		private const float autoScrollTargetSizePadding = 10f;
		private const float manualScrollSpeedFactor = 0.4f;
		/// <summary>
		/// Holds every PageType except SkinSubCategory that IsListedCosmeticCategory accepts, in
		/// enum declaration order. This sets both the number of category tiles and their default
		/// order.
		/// </summary>
		private static readonly IReadOnlyList<PageType> CategoryPageTypes = ((PageType[])Enum.GetValues(typeof(PageType)))
			.Where(category => category != PageType.SkinSubCategory && IsListedCosmeticCategory(category))
			.ToArray();

		/// <summary>
		/// Undoes the subscriptions made in InitProgressionView. The input ones are removed only on
		/// the non-VR path where they were added, and only once input has been assigned.
		/// </summary>
		void OnDestroy()
		{
			cosmeticItemInfo.EquipRequested -= this.cosmeticItemInfoEquipRequestedDelegate;
			this.backToCategoriesButton.clickCallback -= this.backToCategoriesButtonClickedDelegate;
			this.defaultCategorySelector.onDefaultSelected -= this.ApplyDefaultCategorySelection;
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && this.input != null)
			{
				this.input.InputSystem.Menu.navigate.performed -= this.ChangeSelectedCategoryOrItem;
				this.input.InputSystem.Menu.scroll.performed -= this.HandleScrollInput;
				this.input.NavigationStyleResetsSelection -= this.ForceResetUiSelection;
			}
		}

		/// <summary>
		/// Each time the view is enabled it returns to the categories page and selects the first
		/// category. The lists are rebuilt only after InitProgressionView has set
		/// progressionDataController; before that, the grids are left as they are.
		/// </summary>
		private void OnEnable()
		{
			this.SelectedCategory = null;
			if (progressionDataController != null)
			{
				List<Enum> unlockedCosmetics = progressionDataController.GetUnlockedItems();
				this.UpdateCosmeticsLists(unlockedCosmetics);
			}
			this.selectedCategoryIndex = 0;
			StartCoroutine(ScrollToSelectedCategoryNextFrame());
		}

		public override void InitProgressionView(GameContext gameContext)
		{
			base.InitProgressionView(gameContext);
			input = NonVrInput.Instance;
			progressionDataController = gameContext.progressionDataController;
			cosmeticsArtConfig = gameContext.commonRegistry.cosmeticsArtConfigRegistry;
			gameObjectPool = gameContext.gameObjectPool;
			cosmeticCategorySelectedDelegate = this.OnCosmeticCategorySelected;
			cosmeticItemSelectedDelegate = this.OnCosmeticItemSelected;
			cosmeticItemSubmittedDelegate = this.OnCosmeticItemDirectEquipRequested;
			backToCategoriesButtonClickedDelegate = this.OnBackToCategoriesButtonClicked;
			cosmeticItemInfoEquipRequestedDelegate = this.OnCosmeticItemInfoEquipRequested;

			// The capacities 16 and 32 only preallocate; the lists grow as needed.
			this.pooledCosmeticCategoryGameObjects = new List<PooledGameObject>(16);
			this.pooledCosmeticItemGameObjects = new List<PooledGameObject>(32);
			this.displayedCosmeticItems = Array.Empty<Enum>();

			int pageTypeCount = CategoryPageTypes.Count;
			this.unlockedCosmeticsByCategory = new Dictionary<PageType, List<Enum>>(pageTypeCount);
			for (int i = 0; i < pageTypeCount; ++i)
			{
				PageType category = CategoryPageTypes[i];
				this.unlockedCosmeticsByCategory[category] = new List<Enum>(32);
			}

			this.cosmeticCategoriesPage.SetActive(true);
			this.cosmeticItemsPage.SetActive(false);
			this.cosmeticItemInfo.Initialize(this.cosmeticsArtConfig);
			this.cosmeticItemInfo.EquipRequested += this.cosmeticItemInfoEquipRequestedDelegate;
			this.backToCategoriesButton.clickCallback += backToCategoriesButtonClickedDelegate;

			// Initialize the correct info UI directly with whatever current unlocks we have
			// and wait for them to call back with `SetUnlock` if they change.
			if (this.viewContext == ViewContext.HandMenu && progressionDataController.handMenu == null)
			{
				progressionDataController.handMenu = this;
			}
			else if (progressionDataController.lobbyMenu == null)
			{
				progressionDataController.lobbyMenu = this;
			}

			List<Enum> unlockedCosmetics = progressionDataController.GetUnlockedItems();
			this.UpdateCosmeticsLists(unlockedCosmetics);

			// Since this screen can be accessed directly in the free version of the game without logging in, we need to check if we are running on a non-vr platform
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				NonVrInput.Instance.InputSystem.Menu.navigate.performed += this.ChangeSelectedCategoryOrItem;
				NonVrInput.Instance.InputSystem.Menu.scroll.performed += this.HandleScrollInput;

				this.defaultCategorySelector.onDefaultSelected += this.ApplyDefaultCategorySelection;

				this.input.NavigationStyleResetsSelection += this.ForceResetUiSelection;
			}
		}

		/// <summary>
		/// Syncs the navigation index with the object the default selector picked, so later delta
		/// moves start from it. An object not in the list is still scrolled to, but the old index
		/// is kept.
		/// </summary>
		private void ApplyDefaultCategorySelection(GameObject selectedObject)
		{
			int selectedIndex = this.selectableCategories.IndexOf(selectedObject);
			if (selectedIndex >= 0)
			{
				this.selectedCategoryIndex = selectedIndex;
			}
			ScrollToObject(this.cosmeticCategoriesScroller, this.cosmeticCategoriesGrid, selectedObject);
		}

		/// <summary>
		/// Does nothing while the view is inactive. Otherwise it puts the selection on index 0 of
		/// the page that is showing, using a delta of 0 so the normal select-and-scroll path runs.
		/// </summary>
		private void ForceResetUiSelection()
		{
			if (!isActiveAndEnabled)
			{
				return;
			}

			if (this.SelectedCategory == null)
			{
				this.selectedCategoryIndex = 0;
				this.ChangeCategorySelectionByDelta(0);
			}
			else
			{
				this.selectedItemIndex = 0;
				this.ChangeItemSelectionByDelta(0);
			}
		}

		private void UpdateControlPrompts()
		{
			bool selectingItemsInsteadOfCategories = this.IsViewingSubContent();
			this.selectControlPrompt.SetActive(!selectingItemsInsteadOfCategories);
			this.equipControlPrompt.SetActive(selectingItemsInsteadOfCategories);
		}

		/// <summary>
		/// Only rebuilds the items grid when the cosmetic belongs to the open category. With no
		/// category open, SelectedCategory is null and the comparison is false. Equip requests also
		/// come through here, so the equipped markers refresh after an equip.
		/// </summary>
		public override void SetUnlock(Enum cosmetic)
		{
			base.SetUnlock(cosmetic);

			// When unlocking a new cosmetic, update any relevant info the user is currently viewing/interacting with
			PageType unlockedCategory = GetCosmeticCategory(cosmetic);
			if (unlockedCategory == this.SelectedCategory)
			{
				this.UpdateCosmeticItemsGrid();
				this.cosmeticItemInfo.EquippedCosmetic = cosmetic;
			}
		}

		/// <summary>
		/// Every category list is cleared and refilled from scratch, and a duplicate in the input
		/// is added twice. The categories grid is always rebuilt; the items grid is rebuilt only
		/// while a category is open.
		/// </summary>
		public override void UpdateCosmeticsLists(IReadOnlyList<Enum> unlockedCosmetics)
		{
			foreach (KeyValuePair<PageType, List<Enum>> keyValuePair in this.unlockedCosmeticsByCategory)
			{
				keyValuePair.Value.Clear();
			}

			for (int i = 0, cosmeticCount = unlockedCosmetics.Count; i < cosmeticCount; ++i)
			{
				Enum unlockedCosmetic = unlockedCosmetics[i];
				PageType category = GetCosmeticCategory(unlockedCosmetic);

				if (this.unlockedCosmeticsByCategory.TryGetValue(category, out List<Enum> unlockedInCategory))
				{
					unlockedInCategory.Add(unlockedCosmetic);
				}
			}

			this.UpdateCosmeticCategoriesGrid();
			if (this.SelectedCategory != null)
			{
				this.UpdateCosmeticItemsGrid();
			}
		}

		private void UpdateCosmeticCategoriesGrid()
		{
			// Cleanup
			for (int i = this.pooledCosmeticCategoryGameObjects.Count - 1; i >= 0; i--)
			{
				PooledGameObject pooledGameObject = this.pooledCosmeticCategoryGameObjects[i];
				if (pooledGameObject.prefab != this.emptySlotPrefab)
				{
					NonVrCosmeticsViewController.TearDownCosmeticCategory(pooledGameObject.gameObject.GetComponent<NonVrCosmeticCategory>());
				}
				this.gameObjectPool.ReleaseGameObject(pooledGameObject);
			}
			this.pooledCosmeticCategoryGameObjects.Clear();

			// Spawn phase
			int pageTypeCount = CategoryPageTypes.Count;
			NonVrCosmeticsViewController.PopulateGrid(this.cosmeticCategoriesGrid, this.emptySlotPrefab, this.cosmeticCategoryPrefab, pageTypeCount, this.gameObjectPool, this.pooledCosmeticCategoryGameObjects);

			// Setup phase
			this.selectableCategories.Clear();
			int overrideIndex = 0;
			int insertionCount = 0;

			PageType previousCategory = PageType.ListCosmetics;		// Make sure this can never equal a dynamically set CategoryInsertion.typeToInsertAfter in the first iteration of the loop below
			// This loop merges the overrides into the default order. For example, with
			// CategoryPageTypes A, B, C, D and the single override "insert D after A", iteration 1
			// sees previousCategory A and yields D, then reads index i-1 for the rest, giving A,
			// D, B, C. Each insertion shifts the remaining default entries one slot later, so the
			// last default entry goes unvisited.
			for (int i = 0; i < pageTypeCount; ++i)
			{
				// If an insertion is necessary according to the current override, adjust which category we are setting up first
				PageType categoryType = CategoryPageTypes[i - insertionCount];
				// Only the next unused override is checked. Once all overrides are used,
				// previousCategory stops updating and the default order simply continues.
				if (overrideIndex < this.categoryOrderOverrides.Length)
				{
					CategoryInsertion currentOverride = this.categoryOrderOverrides[overrideIndex];
					if (previousCategory == currentOverride.typeToInsertAfter)
					{
						categoryType = currentOverride.typeToInsert;
						insertionCount += 1;
						overrideIndex += 1;
					}

					previousCategory = categoryType;
				}

				// typeToInsert must be a key from CategoryPageTypes, otherwise this dictionary
				// lookup throws.
				List<Enum> unlockedCosmeticsInCategory = this.unlockedCosmeticsByCategory[categoryType];

				// Index i is a real category tile because PopulateGrid adds all real entries
				// before any padding.
				GameObject cosmeticCategoryObject = this.pooledCosmeticCategoryGameObjects[i].gameObject;
				NonVrCosmeticCategory cosmeticCategory = cosmeticCategoryObject.GetComponent<NonVrCosmeticCategory>();
				// A category with nothing unlocked still gets a tile and still joins
				// selectableCategories, but it is marked not selectable.
				bool isSelectable = unlockedCosmeticsInCategory.Count > 0;
				NonVrCosmeticsViewController.SetUpCosmeticCategory(cosmeticCategory, categoryType, isSelectable, this.cosmeticCategorySelectedDelegate, this.cosmeticsArtConfig, this.nonVrCosmeticsArtConfig);

				this.selectableCategories.Add(cosmeticCategoryObject.GetComponentInChildren<Selectable>().gameObject);
			}
		}

		/// <summary>
		/// With no category open, the cosmetics list stays empty, so the grid ends up holding only
		/// padding slots.
		/// </summary>
		private void UpdateCosmeticItemsGrid()
		{
			IReadOnlyList<Enum> cosmeticsInCategory = Array.Empty<Enum>();
			Enum equippedCosmetic = null;
			if (this.SelectedCategory != null)
			{
				PageType selectedCategory = this.SelectedCategory.Value;
				DataKeys.PlayerCosmetics playerCosmetics = this.playerDataController.GetPlayerCosmetics();
				cosmeticsInCategory = this.unlockedCosmeticsByCategory[selectedCategory];
				equippedCosmetic = GetEquippedCosmeticForCategory(selectedCategory, in playerCosmetics);
			}

			this.selectableItems.Clear();
			// Cleanup
			for (int i = this.pooledCosmeticItemGameObjects.Count - 1; i >= 0; i--)
			{
				PooledGameObject pooledGameObject = this.pooledCosmeticItemGameObjects[i];
				if (pooledGameObject.prefab != this.emptySlotPrefab)
				{
					NonVrCosmeticsViewController.TearDownCosmeticItem(pooledGameObject.gameObject.GetComponent<NonVrCosmeticItem>());
				}
				this.gameObjectPool.ReleaseGameObject(pooledGameObject);
			}
			this.pooledCosmeticItemGameObjects.Clear();

			// Spawn phase
			int cosmeticCount = cosmeticsInCategory.Count;
			NonVrCosmeticsViewController.PopulateGrid(this.cosmeticItemsGrid, this.emptySlotPrefab, this.cosmeticItemPrefab, cosmeticCount, this.gameObjectPool, this.pooledCosmeticItemGameObjects);
			this.selectedItemIndex = 0;
			// Setup phase
			for (int i = 0; i < cosmeticCount; i++)
			{
				Enum cosmetic = cosmeticsInCategory[i];
				GameObject cosmeticItemObject = this.pooledCosmeticItemGameObjects[i].gameObject;
				NonVrCosmeticItem cosmeticItem = cosmeticItemObject.GetComponent<NonVrCosmeticItem>();
				// The static Equals returns false for every item when equippedCosmetic is null, so
				// no item is marked equipped.
				bool isEquipped = Equals(equippedCosmetic, cosmetic);
				NonVrCosmeticsViewController.SetUpCosmeticItem(cosmeticItem, cosmetic, isEquipped, this.cosmeticItemsToggleGroup, this.cosmeticItemSelectedDelegate, this.cosmeticItemSubmittedDelegate, this.cosmeticsArtConfig);

				if (isEquipped)
				{
					// If nothing in the category is equipped, selection starts at the first item.
					this.selectedItemIndex = i;
				}

				this.selectableItems.Add(cosmeticItemObject.GetComponentInChildren<Selectable>().gameObject);
			}

			// The info panel starts out showing the equipped cosmetic, or null if nothing is
			// equipped. OnCosmeticItemSelected later changes only the displayed one.
			this.displayedCosmeticItems = cosmeticsInCategory;
			this.displayedEquippedCosmetic = equippedCosmetic;
			this.cosmeticItemInfo.EquippedCosmetic = equippedCosmetic;
			this.cosmeticItemInfo.DisplayedCosmetic = equippedCosmetic;
		}

		/// <summary>
		/// Zero input and input while inactive are ignored. When both axes are nonzero the vertical
		/// axis wins, and it moves by a whole row, the grid's constraintCount. For example, with 4
		/// per row and input.y of 1, the delta is -4.
		/// </summary>
		private void ChangeSelectedCategoryOrItem(Vector2 input)
		{
			if (!this.isActiveAndEnabled || input == Vector2.zero)
			{
				return;
			}

			bool isChoosingCategory = this.SelectedCategory == null;
			int horizontalNavigationStride = isChoosingCategory ? this.cosmeticCategoriesGrid.constraintCount : this.cosmeticItemsGrid.constraintCount;
			int selectableIndexDelta;

			if (input.y != 0.0f)
			{
				// Adjusting vertical selection
				selectableIndexDelta = -horizontalNavigationStride * Mathf.RoundToInt(input.y); // The y axis is somehow backwards in the nonVr input system
			}
			else
			{
				// Adjusting horizontal selection
				selectableIndexDelta = Mathf.RoundToInt(input.x);
			}

			if (isChoosingCategory)
			{
				this.ChangeCategorySelectionByDelta(selectableIndexDelta);
			}
			else
			{
				this.ChangeItemSelectionByDelta(selectableIndexDelta);
			}
		}

		private void ChangeCategorySelectionByDelta(int delta)
		{
			int selectableCount = this.selectableCategories.Count;
			int horizontalNavigationStride = this.cosmeticCategoriesGrid.constraintCount;
			// This is the selectable count rounded upwards to a multiple of horizontalNavigationStride
			int wrappingIndexCount = (int)Mathf.Ceil((float)selectableCount/(float)horizontalNavigationStride)*horizontalNavigationStride;

			// Adding wrappingIndexCount keeps the sum non-negative for deltas down to minus one
			// full wrap. For example, index 0 with delta -1 gives 11, which lands in the gap past
			// the last real index.
			int nextIndex = (this.selectedCategoryIndex + delta + wrappingIndexCount)%wrappingIndexCount;
			// Continuing with 10 categories at 4 per row: from index 7, delta +4 gives 11, so
			// selection moves to 9. From index 9, delta +1 gives 10, and since 9 is the last index
			// it wraps to 0.
			if (nextIndex >= selectableCount)
			{
				// Adjust the next index to keep the shape of the grid by falling back to the following rules:
				//  - If we are already on the last index, wrap to the first index.
				//  - Otherwise, move to the last index.
				if (this.selectedCategoryIndex == selectableCount - 1) // Only true if we want to wrap across the last index
				{
					nextIndex = 0;
				}
				else
				{
					nextIndex = selectableCount - 1;
				}
			}
			this.selectedCategoryIndex = nextIndex;

			GameObject selectedObject = this.selectableCategories[this.selectedCategoryIndex];
			NonVrUiUtils.SetCurrentSelectedObject(selectedObject);
			ScrollToObject(this.cosmeticCategoriesScroller, this.cosmeticCategoriesGrid, selectedObject);
		}

		/// <summary>
		/// Works like the category version, but any overshoot past the end clamps to the last item
		/// with no wrap to 0. For example, with 5 items at 4 per row the wrap size is 8. From index
		/// 4, delta +1 gives 5, which clamps to 4, while delta +4 gives 0.
		/// </summary>
		private void ChangeItemSelectionByDelta(int delta)
		{
			int selectableCount = this.selectableItems.Count;
			if (selectableCount == 0)
			{
				return;
			}
			int horizontalNavigationStride = this.cosmeticItemsGrid.constraintCount;
			// This is the selectable count rounded upwards to a multiple of horizontalNavigationStride
			int wrappingIndexCount = (int)Mathf.Ceil((float)selectableCount/(float)horizontalNavigationStride)*horizontalNavigationStride;

			int nextIndex = (this.selectedItemIndex + delta + wrappingIndexCount)%wrappingIndexCount;
			if (nextIndex >= selectableCount)
			{
				nextIndex = selectableCount - 1;
			}
			this.selectedItemIndex = nextIndex;

			GameObject selectedObject = this.selectableItems[this.selectedItemIndex];
			NonVrUiUtils.SetCurrentSelectedObject(selectedObject);
			ScrollToObject(this.cosmeticItemsScroller, this.cosmeticItemsGrid, selectedObject);
		}

		private IEnumerator ScrollToSelectedCategoryNextFrame()
		{
			// We wait until the end of the frame, since the scroll element's velocity must be 0 to do an instant set of the position
			yield return new WaitForEndOfFrame();

			// The categories list is still empty if this runs before the grid has been built.
			if (this.selectableCategories.Count > 0)
			{
				ScrollToObject(cosmeticCategoriesScroller, cosmeticCategoriesGrid, this.selectableCategories[this.selectedCategoryIndex]);
			}
			yield return null;
		}

		/// <summary>
		/// Scrolls vertically only, using world-space corners, where corner 0 is bottom-left and
		/// corner 2 is top-right. targetTop holds the target's padded lower edge and targetBottom
		/// its padded upper edge. The first check therefore fires when the target sticks out below
		/// the viewport, and the second when it sticks out above it.
		/// </summary>
		private void ScrollToObject(ScrollRect scroller, GridLayoutGroup objectGrid, GameObject target)
		{
			Vector3[] cornerBuffer = new Vector3[4];

			RectTransform gridRT = objectGrid.GetComponent<RectTransform>();

			gridRT.GetWorldCorners(cornerBuffer);
			// Grid's bottom left corner
			float gridBottom = cornerBuffer[0].y;
			//Grid's height
			float gridHeight = cornerBuffer[2].y - gridBottom;

			scroller.viewport.GetWorldCorners(cornerBuffer);
			// Scroll area's bottom left corner
			float scrollerBottom = cornerBuffer[0].y;
			// Scroll area's top left corner
			float scrollerTop = cornerBuffer[2].y;
			// Scroll area's height
			float scrollerHeight = scrollerTop - scrollerBottom;

			target.GetComponent<RectTransform>().GetWorldCorners(cornerBuffer);
			// Target's bottom left corner vertical position
			float targetTop = cornerBuffer[0].y - NonVrCosmeticsViewController.autoScrollTargetSizePadding;
			// Target's top left corner vertical position
			float targetBottom = cornerBuffer[2].y + NonVrCosmeticsViewController.autoScrollTargetSizePadding;

			bool targetAboveScrollerView = targetTop < scrollerBottom;
			bool targetBelowScrollerView = targetBottom > scrollerTop;

			if (targetAboveScrollerView || targetBelowScrollerView)
			{
				// The scroll rect's current normalized position along the vertical axis
				float currentVerticalPosNormal = scroller.verticalNormalizedPosition;

				// This is the distance between the scroller and the target's lower than the top or the target's higher than the bottom of the scroller, whichever is negative
				float verticalDisplacement = targetAboveScrollerView ? targetTop - scrollerBottom : targetBottom - scrollerTop;

				// In order for 1 unit of displacement of the scrolling content to occur, the scroller position must change by this ratio
				float verticalPosDisplacementRatio = 1.0f / (gridHeight - scrollerHeight);

				// This new normalized position will ideally align the target with the visible scrolling area
				float newVerticalPosNormal = currentVerticalPosNormal + (verticalDisplacement * verticalPosDisplacementRatio);
				scroller.verticalNormalizedPosition = Mathf.Clamp(newVerticalPosNormal, 0.0f, 1.0f);
			}
		}

		/// <summary>
		/// The Floor test ignores positive input below 1, but any negative input floors to -1 or
		/// less and passes. For example, 0.5 is ignored, while -0.5 scrolls.
		/// </summary>
		private void HandleScrollInput(float input)
		{
			if (this.isActiveAndEnabled && Mathf.Floor(input) != 0.0f)
			{
				if (this.SelectedCategory == null)
				{
					this.ScrollByDelta(this.cosmeticCategoriesScroller, this.cosmeticCategoriesGrid, input);
				}
				else
				{
					this.ScrollByDelta(this.cosmeticItemsScroller, this.cosmeticItemsGrid, input);
				}
			}
		}

		/// <summary>
		/// Moves by delta * 0.4 world units, converted to normalized position as in ScrollToObject.
		/// It measures the ScrollRect's own rect rather than its viewport. For example, delta 1
		/// with a grid 1000 tall and a rect 400 tall shifts the position by about 0.00067.
		/// </summary>
		public void ScrollByDelta(ScrollRect scroller, GridLayoutGroup objectGrid, float delta)
		{
			Vector3[] cornerBuffer = new Vector3[4];

			RectTransform gridRT = objectGrid.GetComponent<RectTransform>();
			gridRT.GetWorldCorners(cornerBuffer);
			// Grid's bottom left corner
			float gridBottom = cornerBuffer[0].y;
			//Grid's height
			float gridHeight = cornerBuffer[2].y - gridBottom;

			scroller.GetComponent<RectTransform>().GetWorldCorners(cornerBuffer);
			// Scroll area's bottom left corner
			float scrollerBottom = cornerBuffer[0].y;
			// Scroll area's height
			float scrollerHeight = cornerBuffer[2].y - scrollerBottom;

			// The scroll rect's current normalized position along the vertical axis
			float currentVerticalPosNormal = scroller.verticalNormalizedPosition;

			scroller.verticalNormalizedPosition = Mathf.Clamp(currentVerticalPosNormal + delta * NonVrCosmeticsViewController.manualScrollSpeedFactor / (gridHeight - scrollerHeight), 0.0f, 1.0f);
		}

		private void OnCosmeticCategorySelected(NonVrCosmeticCategory cosmeticCategory)
		{
			this.SelectedCategory = cosmeticCategory.Category;
		}

		private void OnCosmeticItemSelected(NonVrCosmeticItem cosmeticItem)
		{
			this.cosmeticItemInfo.DisplayedCosmetic = cosmeticItem.Cosmetic;
		}

		private void OnBackToCategoriesButtonClicked()
		{
			this.SelectedCategory = null;
		}

		/// <summary>
		/// Equip requests from the info panel and from submitting an item both go through
		/// SetUnlock, which refreshes the grid and the panel's equipped cosmetic.
		/// </summary>
		private void OnCosmeticItemInfoEquipRequested(Enum cosmetic)
		{
			this.SetUnlock(cosmetic);
		}

		/// <summary>
		/// Setting the current value again does nothing, so reopening the open category does not
		/// rebuild it. Entering a category rebuilds the items grid and selects the equipped item,
		/// or the first one. Either way, the prompts are updated and the view scrolls to whatever
		/// is currently selected.
		/// </summary>
		private PageType? SelectedCategory
		{
			get => this.selectedCategory;
			set
			{
				if (value == this.selectedCategory)
				{
					return;
				}

				this.selectedCategory = value;
				bool showCategories = this.selectedCategory == null;
				if (showCategories)
				{
					this.cosmeticCategoriesPage.SetActive(true);
					this.cosmeticItemsPage.SetActive(false);
				}
				else
				{
					string categoryNameStringId = GetCosmeticCategoryNameStringId(this.selectedCategory.Value);
					this.cosmeticCategoriesPage.SetActive(false);
					this.cosmeticItemsPage.SetActive(true);
					this.cosmeticCategoryNameLocalizedText.ShowString(categoryNameStringId);
					this.UpdateCosmeticItemsGrid();
					if (this.selectableItems.Count > 0)
					{
						// selectedItemIndex was just set by UpdateCosmeticItemsGrid, and the count
						// check covers an empty category.
						NonVrUiUtils.SetCurrentSelectedObject(this.selectableItems[this.selectedItemIndex]);
					}
				}
				this.UpdateControlPrompts();

				// If the selection has been cleared in a cosmetics category page, we need to restore scrolling to the correct UI element
				GameObject currentObject = NonVrUiUtils.GetCurrentSelectedObject();
				if (currentObject != null)
				{
					if (showCategories)
					{
						ScrollToObject(this.cosmeticCategoriesScroller, this.cosmeticCategoriesGrid, currentObject);
					}
					else
					{
						ScrollToObject(this.cosmeticItemsScroller, this.cosmeticItemsGrid, currentObject);
					}
				}
			}
		}

		/// <summary>
		/// Appends itemCount real objects, then empty slots to fill the last row, plus one extra
		/// row when everything fits in a single row. With 4 per row, 5 items get 3 slots (8 total),
		/// 3 items get 1 + 4 slots (8 total), and 0 items get 4 slots. SetAsLastSibling keeps the
		/// child order the same as the list order.
		/// </summary>
		private static void PopulateGrid(GridLayoutGroup grid, GameObject emptySlotPrefab, GameObject itemPrefab, int itemCount, GameObjectPool gameObjectPool, List<PooledGameObject> pooledGameObjects)
		{
			Transform gridTransform = grid.transform;

			// Fill the grid with the desired item first
			for (int i = 0; i < itemCount; i++)
			{
				PooledGameObject pooledGameObject = gameObjectPool.AquireGameObject(itemPrefab, gridTransform);
				pooledGameObject.gameObject.transform.SetAsLastSibling();
				pooledGameObjects.Add(pooledGameObject);
			}

			// GridLayoutGroup only inserts placeholder elements when the children are a multiple of the padded
			// size of each node, and nodes are not rendered unless the grid is taller than the size of a node.
			// Check if this needs special handling
			int horizontalNodeMax = grid.constraintCount;
			int missingPlaceholders = Mathf.CeilToInt((float)itemCount/(float)horizontalNodeMax)*horizontalNodeMax - itemCount;
			if (itemCount <= horizontalNodeMax)
			{
				missingPlaceholders += horizontalNodeMax;
			}
			
			// Add any empty slots required for full row padding
			for (int i = 0; i < missingPlaceholders; i++)
			{
				PooledGameObject pooledGameObject = gameObjectPool.AquireGameObject(emptySlotPrefab, gridTransform);
				pooledGameObject.gameObject.transform.SetAsLastSibling();
				pooledGameObjects.Add(pooledGameObject);
			}
		}

		/// <summary>
		/// Title, description and normal sprite come from the shared art config, and only the
		/// highlighted sprite comes from the non-VR config.
		/// </summary>
		private static void SetUpCosmeticCategory(NonVrCosmeticCategory cosmeticCategory, PageType category, bool isSelectable, Action<NonVrCosmeticCategory> selectedCallback, CosmeticsArtConfig cosmeticsArtConfig, NonVrCosmeticsArtConfig nonVrCosmeticsArtConfig)
		{
			CosmeticsArtConfig.CosmeticsArt categoryArt = cosmeticsArtConfig.GetArtForCategory(category, true);
			Sprite highlightedImageSprite = nonVrCosmeticsArtConfig.GetHighlightedSpriteForCategory(category);

			cosmeticCategory.TitleText = categoryArt.titleID;
			cosmeticCategory.DescriptionText = categoryArt.description;
			cosmeticCategory.NormalImageSprite = categoryArt.sprite;
			cosmeticCategory.HighlightedImageSprite = highlightedImageSprite;
			cosmeticCategory.Category = category;
			cosmeticCategory.IsSelectable = isSelectable;
			cosmeticCategory.SelectedCallback = selectedCallback;
		}

		/// <summary>
		/// Clearing the callback leaves a released tile with no reference to this view's handler.
		/// </summary>
		private static void TearDownCosmeticCategory(NonVrCosmeticCategory cosmeticCategory)
		{
			cosmeticCategory.SelectedCallback = null;
		}

		private static void SetUpCosmeticItem(NonVrCosmeticItem cosmeticItem, Enum cosmetic, bool isEquipped, ToggleGroup toggleGroup, Action<NonVrCosmeticItem> selectedCallback, Action<NonVrCosmeticItem> submittedCallback, CosmeticsArtConfig cosmeticsArtConfig)
		{
			CosmeticsArtConfig.CosmeticsArt cosmeticArt = cosmeticsArtConfig.GetArtForCosmetic(cosmetic, false);

			cosmeticItem.TitleText = cosmeticArt.titleID;
			cosmeticItem.DescriptionText = cosmeticArt.description;
			cosmeticItem.NormalImageSprite = cosmeticArt.sprite;
			cosmeticItem.Cosmetic = cosmetic;
			cosmeticItem.IsNew = false;
			cosmeticItem.IsEquipped = isEquipped;
			// Each item starts selected exactly when it is equipped.
			cosmeticItem.IsSelected = isEquipped;
			cosmeticItem.ToggleGroup = toggleGroup;
			cosmeticItem.SelectedCallback = selectedCallback;
			cosmeticItem.SubmittedCallback = submittedCallback;
		}

		/// <summary>
		/// Clears the toggle group and callbacks so a released item keeps no link to this view.
		/// </summary>
		private static void TearDownCosmeticItem(NonVrCosmeticItem cosmeticItem)
		{
			cosmeticItem.ToggleGroup = null;
			cosmeticItem.SelectedCallback = null;
			cosmeticItem.SubmittedCallback = null;
		}

		private void OnCosmeticItemDirectEquipRequested(NonVrCosmeticItem item)
		{
			this.OnCosmeticItemInfoEquipRequested(item.Cosmetic);
		}

		public bool IsViewingSubContent()
		{
			return this.SelectedCategory != null;
		}

		/// <summary>
		/// selectedCategoryIndex is not changed while items are browsed, so focus returns to the
		/// category last chosen by navigation or default selection. Selection is restored only when
		/// the view is active, the grid has entries, it runs on non-VR, and the navigation style
		/// needs an initialized selection.
		/// </summary>
		public void CloseSubContent()
		{
			this.SelectedCategory = null;

			// Refresh selection
			if (this.isActiveAndEnabled && this.selectableCategories.Count > 0 && MotherbrainGlobalVars.IsRunningOnNonVRPlatform && this.input.CurrentNavigationStyleRequiresInitializedSelection())
			{
				NonVrUiUtils.SetCurrentSelectedObject(this.selectableCategories[this.selectedCategoryIndex]);
			}
		}

		/// <summary>
		/// Opens the category at the current navigation index. The stored object is the tile's
		/// Selectable child, so GetComponentInChildren finds a NonVrCosmeticCategory only on that
		/// object or below it. If none is found, nothing happens.
		/// </summary>
		public void ShowSelectedSubContent()
		{
			NonVrCosmeticCategory category = this.selectableCategories[this.selectedCategoryIndex].GetComponentInChildren<NonVrCosmeticCategory>();
			if (category != null)
			{
				OnCosmeticCategorySelected(category);
			}
		}

		/// <summary>
		/// A single reorder rule for the categories grid, consumed in array order by
		/// UpdateCosmeticCategoriesGrid.
		/// </summary>
		[Serializable]
		public struct CategoryInsertion
		{
			public PageType typeToInsert;
			public PageType typeToInsertAfter;
		}
	}
}
