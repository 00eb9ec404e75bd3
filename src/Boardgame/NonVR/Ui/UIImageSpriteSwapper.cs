/*
 * Sets every image in the array to the default sprite, or to the swapped sprite when useDefault is
 * false; an empty array changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class UIImageSpriteSwapper : MonoBehaviour
    {
        [SerializeField] private Image[] images;
        [SerializeField] private Sprite defaultSprite;
        [SerializeField] private Sprite swappedSprite;

        public void Swap(bool useDefault)
        {
            foreach (var image in images)
                image.sprite = useDefault ? defaultSprite : swappedSprite;
        }
    }
}
