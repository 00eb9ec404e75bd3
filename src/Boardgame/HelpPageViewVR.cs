/*
 * VR help view that switches between a section-selection screen and a page-content screen. Setup,
 * which runs once from Start or from the controller, turns the serialized VR buttons into the base
 * class's section and bookmark lists, then starts on the section screen. Opening a section shows
 * the content and navigation groups before the base class loads pages. Glyph insertion fills
 * template arguments in the help text with sprite tags chosen by platform.
 */
namespace Boardgame {
	using Fidelity.Localization;
	using UnityEngine;
	using Boardgame.NonVR;
	using Boardgame.PrefabRegistries;
	using TMPro;

    public class HelpPageViewVR : BaseHelpPageView {

        /// <summary>
        /// With currentPageGroup, this decides IsShowingPageContent, and so whether navigation does
        /// anything.
        /// </summary>
        private bool inContentView;

	#region Button Mappings
		[Header("View Display Groups")]
		[SerializeField] private GameObject pageContentObjectGroup;
		[SerializeField] protected GameObject sectionButtonGroup;
		[SerializeField] private GameObject navigationButtonGroup;

		[Header("Button Mappings - Sections")]
		public VRSectionButton[] vrSectionButtons;
		[Header("Button Mappings - Navigation")]
		public ClickableButton vrLeftButton;
		public ClickableButton vrRightButton, vrExitButton;
		public VRBookmarkButton[] vrBookmarkButtons;

        [System.Serializable]
		public struct VRSectionButton {
			public ClickableButton button;
			public HelpCategory category;
		}
		[System.Serializable]
		public struct VRBookmarkButton {
			public ClickableButton button;
			public int page;
		}
    #endregion

		[Header("Glyph Insertion")]
		[SerializeField] private LocalizedText helpTextLocalizer;

        private void Start() {
            Setup();
        }

        /// <summary>
        /// Called both from Start and from the HelpPageController constructor; alreadySetup keeps
        /// the buttons from being added twice.
        /// </summary>
        public override void Setup() {
            if (alreadySetup)
                return;
            alreadySetup = true;
            Init();

            leftButton = vrLeftButton;
            rightButton = vrRightButton;
            exitButton = vrExitButton;

            for (int i=0; i< vrSectionButtons.Length; ++i) {
				var target = vrSectionButtons[i];
				// Section buttons get no toggle target, so SetToggleState has no effect on them.
				this.sectionButtons.Add(new SectionButton(target.category, target.button));
			}
			for (int i = 0; i < vrBookmarkButtons.Length; i++)
			{
				var target = vrBookmarkButtons[i];
				this.bookmarkButtons.Add(new BookmarkButton(target.button, target.page));
			}

            // Begins on the section-selection screen with the page content hidden.
            CloseSectionView();
        }

        public override void OpenSectionView(HelpCategory category, bool keepSamePage = false) {
            // Must come before the base call, so that IsShowingPageContent is already true when
            // the base opens the first page.
            SetSectionView(true);
            base.OpenSectionView(category, keepSamePage);
        }

        public override void CloseSectionView() {
            currentPageGroup = null;  // Clear the page group so it can reference another group

            SetSectionView(false);
            SetHeaderVisibility(false);
        }

        private void SetSectionView(bool show) {
            inContentView = show;
            sectionButtonGroup.SetActive(!show);
            navigationButtonGroup.SetActive(show);
            pageContentObjectGroup.SetActive(show);
        }

        protected override bool IsShowingPageContent() {
            return inContentView && currentPageGroup != null;
        }

        /// <summary>
        /// Argument i gets a tinted sprite tag for glyph i. Only GameplaySkipTurn maps to a sprite
        /// name, and every other action gets an empty name.
        /// </summary>
        protected override void UpdateTextGlyphs(HelpPageGroup.HelpPageData pageData) {
            var glyphs = pageData.mainTextActionGlyphs;

            //get current color:
            var color = CommonRegistry.Instance.colorConfigs.DefaultColor;
            var spritePackageLocationBase = (MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.Presto) ? "GamepadGlyphs/PS" : "GamepadGlyphs/Xbox";

            //Set the template arguments on the help text to use the gamepad glyphs:
            for (int i = 0, count = glyphs.Length; i < count; ++i) {
                string glyphName = "";

                switch (glyphs[i]) {
                    case InputActionType.GameplaySkipTurn:
                        glyphName = "buttonSouth";
                        break;
                }

                helpTextLocalizer.SetTemplateArgument(
                    key: i,
                    val: "<color=#" + ColorUtility.ToHtmlStringRGB(color) + "><sprite=\"" + 
                        spritePackageLocationBase + "\" " +
                        "name=\"" + glyphName + "\" color=\"\" tint></color>");
            }
        }
    }
}
