/*
 * Serialized setup for book content: a canvas data prefab, an array pairing each BookId with its
 * content GameObjects, and an optional rate limit on content updates. On Awake it destroys any
 * Canvas component on the same GameObject, logging a message first.
 */
using UnityEngine;

namespace Bowser
{
    public class BookContentData : MonoBehaviour
    {
        public BookDynamicTextureCanvasData canvasDataPrefab;
        [Header("Manage Books & Content here")]
        public BookIdContentData[] bookReferences;

        [System.Serializable]
        public struct BookIdContentData
        {
            public BookId bookId;
            public GameObject[] content;
        }

        [Header("Settings")]
        [Tooltip("If enabled, book content can't update more often than the rate limit. However there is always a 1 frame wait between books, even if this is disabled.")]
        public bool limitBookContentUpdateEnabled = false;
        public float limitBookContentUpdateRate = 0.33f; //3 updates per second

        private void Awake()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                BowserLog.Log("BookContentData should not have a Canvas component on it at runtime, this will cost performance. Removing it now... (if you really need it, add one back)", this);
                // Unity destroys the component at the end of the current frame, not immediately.
                Destroy(canvas);
            }
        }
    }
}
