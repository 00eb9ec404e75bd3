/*
 * Applies small-screen adjustments to a UI element once, when it wakes: an optional fixed local
 * scale and an optional larger TextMeshPro maximum font size.
 */
using TMPro;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class NonVrUiScaler : MonoBehaviour
    {
        [Header("Transform local scale")]
        [SerializeField] private bool scaleOnSmallScreen = false;
        [SerializeField] private Vector3 newScale;

        [Space]

        [Header("Font max size")]
        [SerializeField] private bool increaseFontMaxSizeOnSmallScreen = false;
        [SerializeField] private int fontMaxSize = 24;

        void Awake()
        {
            // The check runs only in Awake, so a later change of screen size does not reapply or
            // undo these changes.
            if (!GlobalCanvasScalerController.IsSmallScreen())
                return;

            if (scaleOnSmallScreen)
                transform.localScale = newScale;

            if (increaseFontMaxSizeOnSmallScreen)
                GetComponent<TMP_Text>().fontSizeMax = fontMaxSize;
        }
    }
}
