/*
 * Inspector references and per-page content for the tutorial page, read by TutorialMenuPage.
 */
using Bowser.Interaction;
using TMPro;
using UnityEngine;

namespace Bowser.GameIntegration
{

    public class TutorialMenuPageData : MonoBehaviour, IPlayerMenuPageData
    {
        /// <summary>
        /// One tutorial page: textKey is the body text id, and textKey plus "Header" is the header
        /// id; controllerImages[i] is used for the controller at supportedControllers[i].
        /// </summary>
        [System.Serializable]
        public class TutorialPageContent
        {
            public string textKey;
            public Sprite defaultImage;
            public bool useControllerSpecificImage;
            /// <summary>
            /// When not None, this is used instead of the detected controller.
            /// </summary>
            public ControllerType debugEnforceController;
            public ControllerType[] supportedControllers;
            public Sprite[] controllerImages;
        }

        [Header("References")]
        public GameObject pageRoot;
        public TextMeshPro windowHeader;
        public TextMeshPro tutorialHeaderText;
        public TextMeshPro tutorialText;
        public SpriteRenderer tutorialImage;
        public Selectable3D nextPageSelectable;
        public Selectable3D previousPageSelectable;
        public TextMeshPro pageCounter;

        [Header("Content")]
        public TutorialPageContent[] tutorialPageContents;
    }
}
