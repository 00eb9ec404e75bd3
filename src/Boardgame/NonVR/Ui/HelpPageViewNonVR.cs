/*
 * Non-VR help page view that turns the serialized section and bookmark arrays into the base
 * class's SectionButton and BookmarkButton lists and tracks which section is toggled on. Setup
 * runs once, guarded by alreadySetup, and has to run before OnEnable opens the default category
 * and selects its button. While enabled, the view listens to NonVrInput's NavigationStyleChanged
 * event. Button navigation gets a selected section button back, while other styles clear the
 * selection.
 */
using Fidelity.Localization;
using Fidelity.Singleton;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class HelpPageViewNonVR : BaseHelpPageView
    {
        [Header("Default Settings")] [SerializeField]
        private HelpCategory defaultCategory;

        [Header("Button Mappings - Sections")] public NonVRSectionButton[] nonVrSectionButtons;

        [Header("Button Mappings - Navigation")]
        public NonVrButton nonVrLeftButton;

        public NonVrButton nonVrRightButton;
        public NonVRBookmarkButton[] nonVrBookmarkButtons;

        private SectionButton currentSectionButton;

        private ControlPromptGlyph[] mainTextGlyphs;

        /// <summary>
        /// Unity runs OnEnable before Start, so Setup normally runs from OnEnable and this call
        /// returns at once.
        /// </summary>
        private void Start()
        {
            Setup();
        }

        private void OnEnable()
        {
            Setup();
            // Subscribed here and removed in OnDisable, so a disabled view does not react to style
            // changes.
            NonVrInput.Instance.NavigationStyleChanged += HandleControllerTypeChange;
            // Each enable reopens the default category, so the view does not resume on the last
            // section after being hidden.
            OpenSectionView(defaultCategory);
            ApplyDefaultSelection();
        }

        private void OnDisable()
        {
            NonVrInput.Instance.NavigationStyleChanged -= HandleControllerTypeChange;
        }

        #region Controller Switching

        /// <summary>
        /// Button navigation needs a selected object to move from, so one is restored; any other
        /// style drops the selection. The current section view is reloaded in both cases.
        /// </summary>
        private void HandleControllerTypeChange(NavigationStyle newStyle)
        {
            if (newStyle == NavigationStyle.Buttons)
            {
                RestoreSelection();
            }
            else
            {
                NonVrUiUtils.ClearCurrentSelectedObjectIfViewActive(this);
            }

            ReloadCurrentSectionView(false);
        }

        #endregion

        public override void Setup()
        {
            if (alreadySetup)
                return;
            alreadySetup = true;

            Init();
            // The base class works through leftButton and rightButton, so the non-VR navigation
            // buttons are assigned to them.
            leftButton = nonVrLeftButton;
            rightButton = nonVrRightButton;

            for (int i = 0, iMax = nonVrSectionButtons.Length; i < iMax; i++)
            {
                var section = nonVrSectionButtons[i];
                // Each serialized entry becomes a base SectionButton that pairs its category with
                // its button and the object toggled when that section is open.
                var newButton = new SectionButton(section.category, section.button, section.toggleTarget);
                sectionButtons.Add(newButton);
            }

            for (int i = 0, iMax = nonVrBookmarkButtons.Length; i < iMax; i++)
            {
                var bookmark = nonVrBookmarkButtons[i];
                bookmarkButtons.Add(new BookmarkButton(bookmark.button, bookmark.page));
            }

            // The glyph components sit on the main text localizer's object, and UpdateTextGlyphs
            // fills them by index.
            mainTextGlyphs = mainTextLocalizer.GetComponents<ControlPromptGlyph>();

            // With no section buttons, the initial open is skipped.
            if (nonVrSectionButtons.Length > 0)
                OpenSectionView(defaultCategory, false);
        }

        private void ApplyDefaultSelection()
        {
            var button = GetSectionButtonByCategory(defaultCategory);
            NonVrUiUtils.SetCurrentSelectedObjectIfViewActive(this, button.gameObject);
        }

        /// <summary>
        /// Returns the first entry whose category matches, or null when no entry has that category.
        /// </summary>
        private NonVrButton GetSectionButtonByCategory(HelpCategory category)
        {
            for (int i = 0, iMax = nonVrSectionButtons.Length; i < iMax; i++)
            {
                var section = nonVrSectionButtons[i];
                if (section.category == category)
                    return section.button;
            }

            return null;
        }

        /// <summary>
        /// Does nothing while the view is inactive. With no section opened yet, it falls back to
        /// the default category's button; otherwise it selects the button of the open section.
        /// </summary>
        private void RestoreSelection()
        {
            if (!isActiveAndEnabled)
                return;
            if (currentSectionButton == null)
            {
                ApplyDefaultSelection();
                return;
            }

            var button = GetSectionButtonByCategory(currentSectionButton.category);
            if (button != null)
            {
                NonVrUiUtils.SetCurrentSelectedObject(button.gameObject);
            }
        }

        /// <summary>
        /// Untoggles the previous section before the base opens the new one, then toggles on and
        /// remembers the new section. An unknown category leaves currentSectionButton pointing at
        /// the old section, whose toggle is already off.
        /// </summary>
        public override void OpenSectionView(HelpCategory category, bool keepSamePage = false)
        {
            TryHideCurrentSelectionMarker();

            base.OpenSectionView(category, keepSamePage);

            SectionButton newSectionButton = LookupSectionButton(category);
            if (newSectionButton != null)
            {
                newSectionButton.SetToggleState(true);
                currentSectionButton = newSectionButton;
            }
        }

        private void TryHideCurrentSelectionMarker()
        {
            if (currentSectionButton != null)
                currentSectionButton.SetToggleState(false);
        }

        public override void CloseSectionView()
        {
            /* non vr doesnt have section view currently, this method is used to
             close the entire view in vr, but since we have always show the
             entire view on demand in nonVR we dont have to do this */
        }

        /// <summary>
        /// Page content counts as shown whenever a page group is loaded.
        /// </summary>
        protected override bool IsShowingPageContent()
        {
            return currentPageGroup != null;
        }
        
        protected override void UpdateTextGlyphs(HelpPageGroup.HelpPageData pageData)
        {
            if (mainTextGlyphs == null || pageData == null || pageData.mainTextActionGlyphs == null)
                return;
            
            // Only the shorter of the two arrays is used. For example, 3 glyph components and 2
            // page actions set glyphs 0 and 1 and leave glyph 2 unchanged.
            int totalGlyphs = Mathf.Min(mainTextGlyphs.Length, pageData.mainTextActionGlyphs.Length);
            for (int i = 0; i < totalGlyphs; i++)
            {
                mainTextGlyphs[i].SetAction(pageData.mainTextActionGlyphs[i], i);
            }
        }

        [System.Serializable]
        public struct NonVRBookmarkButton
        {
            public NonVrButton button;
            public int page;
        }

        [System.Serializable]
        public struct NonVRSectionButton
        {
            public NonVrButton button;
            public GameObject toggleTarget;
            public HelpCategory category;
        }
    }
}
