/*
 * Drives a paged help viewer. BaseHelpPageView keeps the current category, page index and page
 * count, and renders a page's images, texts, glyphs and "n/m" counter. Subclasses supply Setup,
 * closing and the rule for when content counts as showing. HelpPageController wires the view's
 * section, arrow, exit and bookmark buttons to its navigation methods, and on non-VR platforms it
 * also routes menu input to page changes with a haptic pulse. Init must run, through a subclass's
 * Setup, before any section is opened, because it loads the config the lookups use.
 */
namespace Boardgame {
	using Fidelity.Localization;
	using UnityEngine;
	using Boardgame.NonVR;
	using System.Collections.Generic;
	using Boardgame.PrefabRegistries;
	using TMPro;

	public abstract class BaseHelpPageView : MonoBehaviour {

		[System.Serializable]
		public class SectionButton {
			/// <summary>
			/// Pairs a clickable with the category it opens; the controller assigns its click
			/// callback.
			/// </summary>
			public readonly IClickCallback button;
			public readonly HelpCategory category;

			/// <summary>
			/// Optional object that SetToggleState turns on or off; when it is null, the call does
			/// nothing.
			/// </summary>
			private GameObject toggleTarget;

			public SectionButton(HelpCategory thisCategory, IClickCallback thisButton, GameObject thistoggleTarget = null) {
				this.category = thisCategory;
				this.button = thisButton;
				this.toggleTarget = thistoggleTarget;
			}

			public void SetToggleState(bool state) {
				if (toggleTarget != null) {
					toggleTarget.SetActive(state);
				}
			}
		}
		[System.Serializable]
		public class BookmarkButton {
			public readonly IClickCallback button;
			public readonly int page;

			public BookmarkButton(IClickCallback thisButton, int thisPage) {
				this.button = thisButton;
				this.page = thisPage;
			}
		}

		[Header("Content Page Display")]
		[SerializeField] private SpriteManagerBase pageImageSingle, pageImageDouble1, pageImageDouble2;
		[SerializeField] protected LocalizedText mainTextLocalizer, titleTextLocalizer;
		[SerializeField] private TMP_Text pageCounterText;

		[Header("Section Navigation")]
        [SerializeField] private TMP_Text sectionHeadingText;
        /// <summary>
        /// Found on the heading text's GameObject by Init; when it is null, header text updates are
        /// skipped.
        /// </summary>
        protected LocalizedText sectionHeadingTextLocalizer;

		/// <summary>
		/// Set by subclasses so that a repeated Setup call does nothing.
		/// </summary>
		protected bool alreadySetup;
        private HelpPageGroupConfig contentConfig;

		[Header("Page Navigation")]
		protected HelpPageGroup currentPageGroup;
		private HelpCategory currentPageCategory;
        /// <summary>
        /// currentPageIndex is kept between section opens, which lets keepSamePage reuse it.
        /// </summary>
        private int currentPageIndex, currentPageCount;

		public HelpCategory CurrentPageCategory => currentPageCategory;
		public List<SectionButton> GetSectionButtons() => sectionButtons;
		public List<BookmarkButton> GetBookmarkButtons() => bookmarkButtons;
		protected List<SectionButton> sectionButtons = new List<SectionButton>();
		protected List<BookmarkButton> bookmarkButtons = new List<BookmarkButton>();

		/// <summary>
		/// Assigned by subclasses in Setup; the controller wires only the ones that are not null.
		/// </summary>
		public IClickCallback leftButton;
		public IClickCallback rightButton;
		public IClickCallback exitButton;

		
        public abstract void Setup();
        public abstract void CloseSectionView();
        /// <summary>
        /// Gates all page navigation: prev, next and target-page calls do nothing while this
        /// returns false.
        /// </summary>
        protected abstract bool IsShowingPageContent();

		protected void Init() {
            if (sectionHeadingText != null) {
                sectionHeadingTextLocalizer = sectionHeadingText.gameObject.GetComponent<LocalizedText>();
            }

            // Must run before OpenSectionView, which reads contentConfig directly.
            contentConfig = PrefabRegistry.Instance.helpPageGroupConfig;
        }

		public enum HelpCategory {
            Basics,
			Cards,
			Interfaces,
            Controls,
			Other
        }

		/// <summary>
		/// If the config has no group for this category and scheme, only the category is recorded
		/// and nothing is displayed. With keepSamePage, the old index is reused and clamped to the
		/// new count by OpenTargetPage.
		/// </summary>
		public virtual void OpenSectionView(HelpCategory category, bool keepSamePage = false) {
            this.currentPageCategory = category;
            var pageGroup = contentConfig.GetHelpPageGroup(category);
            if (pageGroup != null) {
                currentPageGroup = pageGroup;
                currentPageCount = currentPageGroup.pages.Length;
                
                SetHeaderVisibility(true);
                UpdateHeaderText(currentPageGroup.headerTextID);

                OpenTargetPage(keepSamePage ? currentPageIndex : 0);
            }
        }

		/// <summary>
		/// Re-resolves the group for the stored category, so a change of platform scheme picks up
		/// that scheme's pages.
		/// </summary>
		protected void ReloadCurrentSectionView(bool keepSamePage = false) {
			OpenSectionView(currentPageCategory, keepSamePage);
		}

		protected SectionButton LookupSectionButton(HelpCategory category) {
            int count = sectionButtons.Count;
            for (int i = 0; i < count; i++) {
                var sb = sectionButtons[i];
                if (sb.category == category)
                    return sb;
            }
            return null;
        }

        protected void SetHeaderVisibility(bool state) {
			if (sectionHeadingText != null) {
                sectionHeadingText.enabled = state;
            }
        }

        private void UpdateHeaderText(string newTextID) {
            if (sectionHeadingTextLocalizer != null) {
                sectionHeadingTextLocalizer.ShowString(newTextID ?? "No text");
            }
        }

        /// <summary>
        /// Wraps around: with 4 pages, going back from index 0 moves to index 3.
        /// </summary>
        public void OpenPrevPage() {
            if (IsShowingPageContent()) {
                currentPageIndex--;
                if (currentPageIndex < 0) {
                    currentPageIndex = currentPageCount - 1;
                }
                UpdatePage();
            }
        }

        /// <summary>
        /// Wraps forward: with 4 pages, index 3 goes to 0. With 0 pages the index ends at 0 and
        /// UpdatePage returns early.
        /// </summary>
        public void OpenNextPage() {
            if (IsShowingPageContent()) {
                currentPageIndex++;
                if (currentPageIndex >= currentPageCount) {
                    currentPageIndex = 0;
                }
                UpdatePage();
            }
        }

		/// <summary>
		/// Negative pages are ignored. Pages past the end clamp to the last one: page 7 with 3
		/// pages shows index 2.
		/// </summary>
		public void OpenTargetPage(int page) {
			if (IsShowingPageContent()) {
				if (page < 0)
					return;

                // With 0 pages this stores -1, which is harmless because UpdatePage returns at
                // once for an empty group.
                currentPageIndex = Mathf.Min(page, currentPageCount - 1);
                UpdatePage();
            }
		}

        private void UpdatePage() {
            // An empty group leaves the previous page's display and counter unchanged.
            if (currentPageCount <= 0)
                return;

            var data = currentPageGroup.pages[currentPageIndex];
            var imageCount = data.images.Length;

            bool showSingle, showDoubles;
            // Unknown layout values are shown as OneImage.
            switch (data.layout) {
                case HelpPageGroup.HelpPageLayout.TextOnly:
                    showSingle = false;
                    showDoubles = false;
                    break;
                case HelpPageGroup.HelpPageLayout.TwoImages:
                    showSingle = false;
                    showDoubles = true;
                    break;
                case HelpPageGroup.HelpPageLayout.OneImage:
                default:
                    showSingle = true;
                    showDoubles = false;
                    break;
            }

#region Format display

            this.pageImageSingle.SetSpriteVisibility(showSingle);
			// A slot whose layout is shown but whose page has too few images stays visible and
			// keeps its previous sprite.
			if (showSingle && imageCount >= 1)
				this.pageImageSingle.UpdateSprite(data.images[0]);
			
			this.pageImageDouble1.SetSpriteVisibility(showDoubles);
			this.pageImageDouble2.SetSpriteVisibility(showDoubles);
			if (showDoubles && imageCount >= 2) {
				this.pageImageDouble1.UpdateSprite(data.images[0]);
				this.pageImageDouble2.UpdateSprite(data.images[1]);
			}
#endregion
			
			// mainTextLocalizer is required and is not null-checked, unlike the title localizer.
			this.mainTextLocalizer.ShowString(data.mainTextID);
			
			if (titleTextLocalizer != null)
				titleTextLocalizer.ShowString(data.titleTextID);

            this.UpdateTextGlyphs(data);

            UpdatePageNumber();
        }

        protected void UpdateTitleText(string newTextID) {
            
        }

        /// <summary>
        /// Does nothing in the base class; HelpPageViewVR overrides it to fill glyph template
        /// arguments.
        /// </summary>
        protected virtual void UpdateTextGlyphs(HelpPageGroup.HelpPageData pageData) { }

        private void UpdatePageNumber()
        {
            if (currentPageCount <= 0) {
                pageCounterText.text = "";
                return;
            }
            // Index 0 of 5 pages shows "1/5".
            pageCounterText.text = (currentPageIndex + 1).ToString() + "/" + currentPageCount.ToString();
        }
    }

    /// <summary>
    /// Connects a view's buttons and the desktop menu input to the view's navigation methods.
    /// </summary>
    public class HelpPageController {
        private BaseHelpPageView pageView;
        /// <summary>
        /// Static and shared by every controller; when it is null, page changes happen without
        /// haptics.
        /// </summary>
        private static Haptic.IHapticModule hapticModule;

        public static void InjectHapticModule(Haptic.IHapticModule hapticModule)
        {
            HelpPageController.hapticModule = hapticModule;
        }

        public HelpPageController(BaseHelpPageView view) {
            // With a null view nothing is wired, and pageView stays null.
            if (view == null) return;

            this.pageView = view;
            // Setup runs first because it fills the section and bookmark lists and the arrow
            // buttons that are wired below.
            pageView.Setup();

            var sectionButtons = view.GetSectionButtons();

			for (int i=0, count = sectionButtons.Count; i< count; ++i) {
				var sb = sectionButtons[i];
				// sb is declared inside the loop, so each closure captures its own button's
				// category.
				sb.button.clickCallback = () => { view.OpenSectionView(sb.category); };
			}

            if (pageView.leftButton != null) {
                pageView.leftButton.clickCallback = () => { view.OpenPrevPage(); };
            }

            if (pageView.rightButton != null) {
                pageView.rightButton.clickCallback = () => { view.OpenNextPage(); };
            }

            if (pageView.exitButton != null) {
                pageView.exitButton.clickCallback = () => { view.CloseSectionView(); };
            }

			var bookmarks = view.GetBookmarkButtons();
			for (int i=0, count = bookmarks.Count; i< count; ++i) {
				var bookmark = bookmarks[i];
				bookmark.button.clickCallback = () => { view.OpenTargetPage(bookmark.page); };
			}

            SetupDesktopInput();
		}

        public void SetupDesktopInput() {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
                // Subscribes on every construction and has no matching unsubscribe in this class.
                NonVrInput.Instance.InputSystem.Menu.changeSelection.performed += ChangePageFromTriggerInput;
                NonVrInput.Instance.InputSystem.Menu.navigate.performed += ChangePageFromNavigateInput;
            }
        }

        /// <summary>
        /// The horizontal axis is rounded to int, so a deflection past half pages.
        /// </summary>
        private void ChangePageFromNavigateInput(Vector2 input) {
            ChangePageFromDelta(Mathf.RoundToInt(input.x));
        }

        /// <summary>
        /// Only the sign of the trigger value matters: 0.3 and 1.0 both move one page forward, and
        /// 0 does nothing.
        /// </summary>
        private void ChangePageFromTriggerInput(float input) {
            int delta = 0;
            if (input > 0f) {
                delta = 1;

            } else if (input < 0f) {
                delta = -1;
            }
            ChangePageFromDelta(delta);
        }

        private void ChangePageFromDelta(int delta) {
            // Ignores input while the view's GameObject is inactive, so menu input elsewhere does
            // not turn help pages.
            if (!pageView.isActiveAndEnabled) {
                return;
            }

            // The PS5 pulse is used only on NonVrPlayStation5, and every other platform gets the
            // Xbox one.
            Haptic.HapticId hapticId = MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5
                ? Haptic.HapticId.MenuButtonPs5
                : Haptic.HapticId.MenuButtonXbox;
            // A delta of zero changes no page and plays no haptic.
            if (delta < 0) {
                pageView.OpenPrevPage();
                hapticModule?.Play(Boardgame.Haptic.HapticHand.Unspecified, hapticId);
            } else if (delta > 0) {
                pageView.OpenNextPage();
                hapticModule?.Play(Boardgame.Haptic.HapticHand.Unspecified, hapticId);
            }
        }
    }
}
