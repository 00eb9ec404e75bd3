/*
 * VR map vote button. Awake routes the ClickableButton click to onClicked, which the owning view
 * assigns after creating it, and Show writes the name and sprite.
 */
using System;
using TMPro;
using UnityEngine;

namespace Boardgame.PVP.MapVote
{
    public class MapVoteOptionVR : MonoBehaviour
    {
        [SerializeField] private ClickableButton selectButton;
        [SerializeField] private TextMeshPro nameText;
        [SerializeField] private SpriteRenderer image;

        public Action onClicked;

        private void Awake()
        {
            selectButton.clickCallback = () => onClicked?.Invoke();
        }

        public void Show(string name, Sprite sprite)
        {
            nameText.SetText(name);
            image.sprite = sprite;
        }
    }
}
