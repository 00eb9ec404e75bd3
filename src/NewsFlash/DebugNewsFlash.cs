/*
 * Debug component that, on Awake, wires a button so that each click clears the read-news list
 * through a PlayerPrefsReadNewsHandler.
 */
using UnityEngine;

namespace NewsFlash
{
    public class DebugNewsFlash : MonoBehaviour
    {
        [SerializeField]
        private ClickableButton clearReadNewsBtn;

        private PlayerPrefsReadNewsHandler readNewsHandler;

        private void Awake()
        {
            readNewsHandler = new PlayerPrefsReadNewsHandler();
            clearReadNewsBtn.clickCallback = () =>
            {
                readNewsHandler.ClearReadNewsList();
            };
        }
    }
}
