/*
 * Asset holding one help category's pages: a header text ID plus an ordered array of pages. Each
 * page has title and main text IDs, images, action glyphs and a layout that tells the view which
 * image slots to use.
 */
namespace Boardgame {
	using Boardgame.NonVR;
	using UnityEngine;

    [CreateAssetMenu(fileName = "HelpPageGroup_GROUPNAME", menuName = "ScriptableObjects/HelpPageGroup", order = 1)]
    public class HelpPageGroup : ScriptableObject {
        public BaseHelpPageView.HelpCategory category;
        public HelpPageData[] pages;
        public string headerTextID = "No text";

		[System.Serializable]
        public class HelpPageData {
            public string titleTextID;

            public string mainTextID;
            public Sprite[] images;

            /// <summary>
            /// Entry i fills template argument i of the main text when HelpPageViewVR inserts
            /// glyphs.
            /// </summary>
            public InputActionType[] mainTextActionGlyphs;

            public HelpPageLayout layout = HelpPageLayout.OneImage;
        }

		public enum HelpPageLayout {
            TextOnly,
            OneImage,
            TwoImages
        }
    }
}
